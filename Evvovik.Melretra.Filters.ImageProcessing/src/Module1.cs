/*
 * Declares native entry points in a shared native library and wraps them in blur and weighted-sum
 * dispatchers for byte, 16-bit and double images. The entry points cover loop scheduling, thread
 * counts, memory, exception objects and row/column pipeline filtering. The Apply* methods either
 * forward straight to a Run* method or use useIpp to choose between a plain path and an
 * Ipp-suffixed one. The Reset* methods have empty bodies. The box and sigma Run* methods each size
 * a kernel of 2*radius+1 doubles, get it from AllocateBuffer, fill it, convolve with it and hand
 * it back to ReleaseBuffer. The Init* methods store a scale or sigma in the first field of a
 * context block, and the sigma Run* methods overwrite that stored sigma whenever they are given a
 * positive one.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
	/// <summary>
	/// Takes a loop start, limit and increment plus a scheduling argument, and writes a local start
	/// and a local limit through the two int pointers, so both pointers must refer to writable int
	/// storage.
	/// </summary>
	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#387", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void _vcomp_for_static_simple_init(int loopStart, int loopLimit, int loopIncrement, nint schedulingSteal, int* outLocalLoopStart, int* outLocalLoopLimit);

	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#400", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _vcomp_for_static_end();

	/// <summary>
	/// Receives exception_ptr storage as an untyped pointer; DestroyExceptionPtr is the wrapper
	/// that passes it in.
	/// </summary>
	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#391", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __ExceptionPtrDestroy(void* retval);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void @delete(void* _Block, ulong _Size);

	/// <summary>
	/// Copies from the _From block into the _To block, so _To must point to writable
	/// __std_exception_data storage.
	/// </summary>
	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#390", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __std_exception_copy(__std_exception_data* _From, __std_exception_data* _To);

	/// <summary>
	/// The destination comes first and the source second, and AssignExceptionPtr keeps that order
	/// when it forwards t and _Rhs.
	/// </summary>
	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#394", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __ExceptionPtrCopy(void* _To, void* _From);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SizedDeallocate(void* _Block, ulong _Size);

	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#392", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __std_exception_destroy(__std_exception_data* _Data);

	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#402", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int omp_get_thread_num();

	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#401", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int omp_get_max_threads();

	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#397", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void free(void* pointer);

	/// <summary>
	/// Returns a pointer to the error value rather than the value itself, so callers read or set it
	/// through that pointer.
	/// </summary>
	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#403", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int* _errno();

	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#398", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _invalid_parameter_noinfo();

	/// <summary>
	/// The size is an unsigned 64-bit byte count.
	/// </summary>
	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#409", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* malloc(ulong _size);

	/// <summary>
	/// Takes the object to raise and a pointer to its _s__ThrowInfo description.
	/// </summary>
	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#388", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void _CxxThrowException(void* pExceptionObject, _s__ThrowInfo* pThrowInfo);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReleaseBuffer(void* _Block);

	/// <summary>
	/// The Run* kernel methods call this with a byte count that saturates to ulong.MaxValue instead
	/// of wrapping, and cast the result to double*. Each such call is paired with a ReleaseBuffer
	/// in the same method.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* AllocateBuffer(ulong _Size);

	/// <summary>
	/// ppSrc is an array of row pointers to 16-bit values, and the result is written as bytes into
	/// pDst, advancing dstStep bytes per row. The kernel is given as a short pointer and its
	/// length, and pBuffer is caller-provided scratch memory.
	/// </summary>
	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#165", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe IppStatus ippiFilterColumnPipeline_16s8u_C1R(short** ppSrc, byte* pDst, int dstStep, IppiSize dstRoiSize, short* pKernel, int kernelSize, int anchor, byte* pBuffer);

	/// <summary>
	/// Reads 8-bit rows from pSrc at srcStep bytes apart and writes 16-bit rows through the ppDst
	/// pointer array. It takes both an _IppiBorderType and a separate int border argument, as well
	/// as a byte border value.
	/// </summary>
	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#255", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe IppStatus ippiFilterRowBorderPipeline_8u16s_C1R(byte* pSrc, int srcStep, short** ppDst, IppiSize dstRoiSize, short* pKernel, int kernelSize, int anchor, _IppiBorderType border, byte borderValue, int borderType, byte* pBuffer);

	/// <summary>
	/// Writes the required scratch size through pBufferSize rather than returning it; the IppStatus
	/// result reports the outcome.
	/// </summary>
	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#83", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe IppStatus ippiFilterColumnPipelineGetBufferSize_16s8u_C1R(IppiSize roiSize, int kernelSize, int* pBufferSize);

	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#257", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe IppStatus ippiFilterRowBorderPipelineGetBufferSize_8u16s_C1R(IppiSize dstRoiSize, int kernelSize, int* pBufferSize);

	/// <summary>
	/// Returns the image pointer and writes the row step in bytes through pStepBytes.
	/// </summary>
	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#93", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe short* ippiMalloc_16s_C1(int widthPixels, int heightPixels, int* pStepBytes);

	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#106", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe short* ippsMalloc_16s(int len);

	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#217", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ippFree(void* ptr);

	/// <summary>
	/// The 16u variant uses ushort for the source rows, the destination and the kernel, so no type
	/// narrowing happens between input and output.
	/// </summary>
	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#163", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe IppStatus ippiFilterColumnPipeline_16u_C1R(ushort** ppSrc, ushort* pDst, int dstStep, IppiSize dstRoiSize, ushort* pKernel, int kernelSize, int anchor, byte* pBuffer);

	/// <summary>
	/// len counts 16-bit elements, not bytes.
	/// </summary>
	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#318", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe IppStatus ippsCopy_16s(short* pSrc, short* pDst, int len);

	/// <summary>
	/// The parameter names are swapped compared with the 8u16s row import: here the enum is called
	/// borderType and the int is called border.
	/// </summary>
	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#253", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe IppStatus ippiFilterRowBorderPipeline_16u_C1R(ushort* pSrc, int srcStep, ushort** ppDst, IppiSize dstRoiSize, ushort* pKernel, int kernelSize, int anchor, _IppiBorderType borderType, ushort borderValue, int border, byte* pBuffer);

	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#75", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe IppStatus ippiFilterColumnPipelineGetBufferSize_16u_C1R(IppiSize roiSize, int kernelSize, int* pBufferSize);

	/// <summary>
	/// len is a count of bytes.
	/// </summary>
	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#96", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe byte* ippsMalloc_8u(int len);

	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#251", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe IppStatus ippiFilterRowBorderPipelineGetBufferSize_16u_C1R(IppiSize dstRoiSize, int kernelSize, int* pBufferSize);

	/// <summary>
	/// Like ippiMalloc_16s_C1, it writes the row step in bytes through pStepBytes.
	/// </summary>
	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#103", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe ushort* ippiMalloc_16u_C1(int widthPixels, int heightPixels, int* pStepBytes);

	[DllImport("Evvovik.Api.Common.V2.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true, EntryPoint = "#112", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe ushort* ippsMalloc_16u(int len);

	internal static unsafe void DestroyExceptionPtr(std.exception_ptr* t)
	{
		// Hands the exception_ptr storage to the native destroy routine without any null check
		// here.
		__ExceptionPtrDestroy(t);
	}

	[SpecialName]
	internal static unsafe std.exception_ptr* AssignExceptionPtr(std.exception_ptr* t, std.exception_ptr* _Rhs)
	{
		// Copies _Rhs into t and returns t, so the call can be chained the way an assignment is.
		__ExceptionPtrCopy(t, _Rhs);
		return t;
	}

	internal static unsafe void InitIteratorBase(std._Iterator_base12* t, std._Container_base12* _Parent)
	{
		// A non-null parent has its first 8 bytes copied into the iterator's first 8 bytes; a null
		// parent leaves that field zeroed instead of being dereferenced.
		if (_Parent != null)
		{
			*(long*)t = *(long*)_Parent;
		}
		else
		{
			*(long*)t = 0L;
		}
	}

	internal static unsafe void ApplyBlurBytes(BlurByteContext* t, byte* pDst, byte* pSrc, int width, int height, int stride, int radiusVar, int radiusBlur, double weight, double sigma, double gammaVar, int subSample, [MarshalAs(UnmanagedType.U1)] bool useIpp)
	{
		// All arguments go to RunBlurBytes unchanged, including useIpp, which is passed on rather
		// than tested here.
		RunBlurBytes(t, pDst, pSrc, width, height, stride, radiusVar, radiusBlur, weight, sigma, gammaVar, subSample, useIpp);
	}

	/// <summary>
	/// The body is empty, so calling it has no effect on t.
	/// </summary>
	internal static unsafe void ResetBlurBytes(BlurByteContext* t)
	{
	}

	internal static unsafe void ApplyBlurShorts(NativeBlock4A* t, ushort* pDst, ushort* pSrc, int width, int height, int stride, int radiusVar, int radiusBlur, double weight, double sigma, double gammaVar, int subSample, [MarshalAs(UnmanagedType.U1)] bool useIpp)
	{
		// Forwards to RunBlurShorts in the same way ApplyBlurBytes forwards the byte case.
		RunBlurShorts(t, pDst, pSrc, width, height, stride, radiusVar, radiusBlur, weight, sigma, gammaVar, subSample, useIpp);
	}

	internal static unsafe void ResetBlurShorts(NativeBlock4A* t)
	{
	}

	internal static unsafe void ApplyBoxBlurBytes(NativeBlock24A* t, byte* pDst, byte* pSrc, int width, int height, int stride, int radius, [MarshalAs(UnmanagedType.U1)] bool useIpp)
	{
		// false runs the plain kernel path and true runs RunBoxBlurBytesIpp; both get the same
		// arguments.
		if (!useIpp)
		{
			RunBoxBlurBytes(t, pDst, pSrc, width, height, stride, radius);
		}
		else
		{
			RunBoxBlurBytesIpp(t, pDst, pSrc, width, height, stride, radius);
		}
	}

	internal static unsafe void ResetBoxBlurBytes(NativeBlock24A* t)
	{
	}

	internal static unsafe void ApplyBoxBlurShorts(NativeBlock24B* t, ushort* pDst, ushort* pSrc, int width, int height, int stride, int radius, [MarshalAs(UnmanagedType.U1)] bool useIpp)
	{
		// Same selection as ApplyBoxBlurBytes, for 16-bit samples.
		if (!useIpp)
		{
			RunBoxBlurShorts(t, pDst, pSrc, width, height, stride, radius);
		}
		else
		{
			RunBoxBlurShortsIpp(t, pDst, pSrc, width, height, stride, radius);
		}
	}

	internal static unsafe void ResetBoxBlurShorts(NativeBlock24B* t)
	{
	}

	internal static unsafe void RunBoxBlurBytes(NativeBlock24A* t, byte* pDst, byte* pSrc, int width, int height, int stride, int radius)
	{
		int i;
		ulong num;

		// Gives the kernel length. For example, radius 3 gives i = 7 and a 56-byte request, while
		// radius 0 gives a single tap.
		i = radius * 2 + 1;
		num = (ulong)i;
		ulong num2;
		// Keeps num * 8 from wrapping. A negative radius such as -1 makes i = -1, which casts to
		// ulong.MaxValue; that fails this test, so the request saturates to ulong.MaxValue.
		if (num <= ulong.MaxValue / 8)
		{
			num2 = num * 8UL;
		}
		else
		{
			num2 = ulong.MaxValue;
		}
		double* ptr = (double*)AllocateBuffer(num2);
		// The kernel has to be filled before ConvolveBoxBytes reads it, and both calls take the
		// same length i.
		FillBoxKernelBytes(t, ptr, i, radius);
		ConvolveBoxBytes(t, pDst, pSrc, width, height, stride, ptr, i);
		// The kernel goes back through ReleaseBuffer, the counterpart of AllocateBuffer, not
		// through free or ippFree.
		ReleaseBuffer(ptr);
	}

	internal static unsafe void RunBoxBlurShorts(NativeBlock24B* t, ushort* pDst, ushort* pSrc, int width, int height, int stride, int radius)
	{
		int i;
		ulong num;

		// Uses the same 2*radius+1 sizing and overflow guard as RunBoxBlurBytes, but passes the
		// 16-bit context and pixels.
		i = radius * 2 + 1;
		num = (ulong)i;
		ulong num2;
		if (num <= ulong.MaxValue / 8)
		{
			num2 = num * 8UL;
		}
		else
		{
			num2 = ulong.MaxValue;
		}
		double* ptr = (double*)AllocateBuffer(num2);
		FillBoxKernelShorts(t, ptr, i, radius);
		ConvolveBoxShorts(t, pDst, pSrc, width, height, stride, ptr, i);
		ReleaseBuffer(ptr);
	}

	internal static unsafe void ApplyGaussianShorts(NativeBlock4B* t, ushort* pDst, ushort* pSrc, int width, int height, int stride, int radius, double weight, double sigma, [MarshalAs(UnmanagedType.U1)] bool useIpp)
	{
		// Forwards everything to RunGaussianShorts unchanged, including useIpp.
		RunGaussianShorts(t, pDst, pSrc, width, height, stride, radius, weight, sigma, useIpp);
	}

	internal static unsafe void ResetGaussianShorts(NativeBlock4B* t)
	{
	}

	internal static unsafe double ComputeWeightedSumShort(NativeBlock4D* t, double* pDst, ushort* pSrc, int width, int height, int radius, int subSample, [MarshalAs(UnmanagedType.U1)] bool useIpp)
	{
		// A subSample of zero or less selects the full pass, and any positive value is handed to
		// the sampled variant. useIpp is not tested on either branch.
		if (subSample <= 0)
		{
			return ComputeWeightedSumShortFull(t, pDst, pSrc, width, height, radius);
		}
		return ComputeWeightedSumShortSampled(t, pDst, pSrc, width, height, radius, subSample);
	}

	internal static unsafe void ResetWeightedSumShort(NativeBlock4D* t)
	{
	}

	/// <summary>
	/// Stores maxScale in the first int of t and returns t. For example, 1000 stays 1000, while 0
	/// becomes 65535, the largest ushort value.
	/// </summary>
	internal static unsafe NativeBlock4D* InitWeightedSumShort(NativeBlock4D* t, int maxScale)
	{
		*(int*)t = maxScale;
		int maxScale2;
		if (maxScale != 0)
		{
			// Reads back the value just stored, so a non-zero maxScale is kept unchanged.
			maxScale2 = *(int*)t;
		}
		else
		{
			maxScale2 = 65535;
		}
		*(int*)t = maxScale2;
		return t;
	}

	internal static unsafe void ApplyGaussianBytes(GaussianByteContext* t, byte* pDst, byte* pSrc, int width, int height, int stride, int radius, double weight, double sigma, [MarshalAs(UnmanagedType.U1)] bool useIpp)
	{
		// Forwards everything to RunGaussianBytes unchanged, including useIpp.
		RunGaussianBytes(t, pDst, pSrc, width, height, stride, radius, weight, sigma, useIpp);
	}

	internal static unsafe void ResetGaussianBytes(GaussianByteContext* t)
	{
	}

	internal static unsafe double ComputeWeightedSumByte(NativeBlock4C* t, double* pDst, byte* pSrc, int width, int height, int radius, int subSample, [MarshalAs(UnmanagedType.U1)] bool useIpp)
	{
		// Chooses the same way as ComputeWeightedSumShort: subSample of zero or less goes to the
		// full pass, anything positive to the sampled pass.
		if (subSample <= 0)
		{
			return ComputeWeightedSumByteFull(t, pDst, pSrc, width, height, radius);
		}
		return ComputeWeightedSumByteSampled(t, pDst, pSrc, width, height, radius, subSample);
	}

	internal static unsafe void ResetWeightedSumByte(NativeBlock4C* t)
	{
	}

	/// <summary>
	/// Same scheme as InitWeightedSumShort, except that a zero maxScale becomes 255, the largest
	/// byte value.
	/// </summary>
	internal static unsafe NativeBlock4C* InitWeightedSumByte(NativeBlock4C* t, int maxScale)
	{
		*(int*)t = maxScale;
		int maxScale2;
		if (maxScale != 0)
		{
			maxScale2 = *(int*)t;
		}
		else
		{
			maxScale2 = 255;
		}
		*(int*)t = maxScale2;
		return t;
	}

	internal static unsafe void ApplySigmaBlurBytes(NativeBlock8B* t, byte* pDst, byte* pSrc, int width, int height, int stride, int radius, double newSigma, [MarshalAs(UnmanagedType.U1)] bool useIpp)
	{
		// false runs RunSigmaBlurBytes, which builds its kernel from the sigma stored in t, and
		// true runs RunSigmaBlurBytesIpp with the same arguments.
		if (!useIpp)
		{
			RunSigmaBlurBytes(t, pDst, pSrc, width, height, stride, radius, newSigma);
		}
		else
		{
			RunSigmaBlurBytesIpp(t, pDst, pSrc, width, height, stride, radius, newSigma);
		}
	}

	internal static unsafe void ResetSigmaBlurBytes(NativeBlock8B* t)
	{
	}

	/// <summary>
	/// Puts sig in the first double of t. That is the value RunSigmaBlurBytes keeps when it is
	/// later called with a newSigma of zero or less.
	/// </summary>
	internal static unsafe NativeBlock8B* InitSigmaBytes(NativeBlock8B* t, double sig)
	{
		*(double*)t = sig;
		return t;
	}

	internal static unsafe void ApplySigmaBlurDoubles(NativeBlock8A* t, double* pDst, double* pSrc, int width, int height, int stride, int radius, double newSigma, [MarshalAs(UnmanagedType.U1)] bool useIpp)
	{
		// Both branches end in RunSigmaBlurDoubles, because when useIpp is true
		// ApplySigmaBlurDoublesManaged simply forwards to it.
		if (!useIpp)
		{
			RunSigmaBlurDoubles(t, pDst, pSrc, width, height, stride, radius, newSigma);
		}
		else
		{
			ApplySigmaBlurDoublesManaged(t, pDst, pSrc, width, height, stride, radius, newSigma);
		}
	}

	internal static unsafe void ResetSigmaBlurDoubles(NativeBlock8A* t)
	{
	}

	/// <summary>
	/// Puts sig in the first double of t, which is where RunSigmaBlurDoubles reads and updates
	/// sigma.
	/// </summary>
	internal static unsafe NativeBlock8A* InitSigmaDoubles(NativeBlock8A* t, double sig)
	{
		*(double*)t = sig;
		return t;
	}

	internal static unsafe void ApplySigmaBlurShorts(NativeBlock8C* t, ushort* pDst, ushort* pSrc, int width, int height, int stride, int radius, double newSigma, [MarshalAs(UnmanagedType.U1)] bool useIpp)
	{
		// false runs RunSigmaBlurShorts and true runs RunSigmaBlurShortsIpp, both with the same
		// arguments.
		if (!useIpp)
		{
			RunSigmaBlurShorts(t, pDst, pSrc, width, height, stride, radius, newSigma);
		}
		else
		{
			RunSigmaBlurShortsIpp(t, pDst, pSrc, width, height, stride, radius, newSigma);
		}
	}

	internal static unsafe void ResetSigmaBlurShorts(NativeBlock8C* t)
	{
	}

	/// <summary>
	/// Puts sig in the first double of t, which is where RunSigmaBlurShorts reads and updates
	/// sigma.
	/// </summary>
	internal static unsafe NativeBlock8C* InitSigmaShorts(NativeBlock8C* t, double sig)
	{
		*(double*)t = sig;
		return t;
	}

	internal static unsafe void RunSigmaBlurBytes(NativeBlock8B* t, byte* pDst, byte* pSrc, int width, int height, int stride, int radius, double newSigma)
	{
		int i;
		ulong num;

		// Sizes the kernel the same way as the box methods. For example, radius 2 gives 5 taps and
		// a 40-byte buffer.
		i = radius * 2 + 1;
		num = (ulong)i;
		ulong num2;
		if (num <= ulong.MaxValue / 8)
		{
			num2 = num * 8UL;
		}
		else
		{
			num2 = ulong.MaxValue;
		}
		double* ptr = (double*)AllocateBuffer(num2);
		// Only a positive newSigma replaces the stored sigma; zero or a negative value keeps the
		// one from InitSigmaBytes or an earlier call. Because the update is written into t, it
		// stays in effect for later calls.
		if (newSigma > 0.0)
		{
			*(double*)t = newSigma;
		}
		// The kernel is filled after the sigma update, so it reflects any new sigma that was
		// passed in.
		FillGaussianKernelBytes(t, ptr, i, radius);
		ConvolveSigmaBytes(t, pDst, pSrc, width, height, stride, ptr, i);
		ReleaseBuffer(ptr);
	}

	internal static unsafe void RunSigmaBlurDoubles(NativeBlock8A* t, double* pDst, double* pSrc, int width, int height, int stride, int radius, double newSigma)
	{
		int i;
		ulong num;

		// Uses the same 2*radius+1 sizing and saturation as the other kernel builders, but works
		// on the double image context.
		i = radius * 2 + 1;
		num = (ulong)i;
		ulong num2;
		if (num <= ulong.MaxValue / 8)
		{
			num2 = num * 8UL;
		}
		else
		{
			num2 = ulong.MaxValue;
		}
		double* ptr = (double*)AllocateBuffer(num2);
		// A positive newSigma is written into t before FillGaussianKernelDoubles runs; otherwise
		// the stored sigma is used.
		if (newSigma > 0.0)
		{
			*(double*)t = newSigma;
		}
		FillGaussianKernelDoubles(t, ptr, i, radius);
		ConvolveSigmaDoubles(t, pDst, pSrc, width, height, stride, ptr, i);
		ReleaseBuffer(ptr);
	}

	internal static unsafe void RunSigmaBlurShorts(NativeBlock8C* t, ushort* pDst, ushort* pSrc, int width, int height, int stride, int radius, double newSigma)
	{
		int i;
		ulong num;

		// Uses the same sizing, sigma update and fill-convolve-release order as RunSigmaBlurBytes,
		// for ushort pixels.
		i = radius * 2 + 1;
		num = (ulong)i;
		ulong num2;
		if (num <= ulong.MaxValue / 8)
		{
			num2 = num * 8UL;
		}
		else
		{
			num2 = ulong.MaxValue;
		}
		double* ptr = (double*)AllocateBuffer(num2);
		// A positive newSigma is kept in t for later calls, and a value of zero or less leaves the
		// earlier sigma in place.
		if (newSigma > 0.0)
		{
			*(double*)t = newSigma;
		}
		FillGaussianKernelShorts(t, ptr, i, radius);
		ConvolveSigmaShorts(t, pDst, pSrc, width, height, stride, ptr, i);
		ReleaseBuffer(ptr);
	}

	internal static unsafe void ApplySigmaBlurDoublesManaged(NativeBlock8A* t, double* pDst, double* pSrc, int width, int height, int stride, int radius, double newSigma)
	{
		// Forwards every argument unchanged to RunSigmaBlurDoubles, the same routine the non-Ipp
		// branch of ApplySigmaBlurDoubles calls.
		RunSigmaBlurDoubles(t, pDst, pSrc, width, height, stride, radius, newSigma);
	}
}
