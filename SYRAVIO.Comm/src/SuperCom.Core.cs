using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace SYRAVIO.Comm
{
	/// <summary>
	/// Core of the wrapper: the imports of the communication library that TSCom, SerialPort, T9BIT,
	/// TSComS7, CTermVideo and the event wrappers call, the types they pass to it, and the small
	/// managed helpers they share. The library is a Windows DLL; elsewhere every import throws
	/// DllNotFoundException.
	/// </summary>
	public partial class SuperCom
	{
		/// <summary>
		/// The tree does not name the core library's file; the name follows the SCOMM_ prefix of its
		/// own constants (FIFOControl).
		/// </summary>
		public const string DLLNAME = "SCOMM.DLL";

		/// <summary>
		/// Direction argument of ComBufCount, ComHWBufCount and ComBufClear (T9BIT passes 1 for
		/// the transmit side).
		/// </summary>
		public const int RS_RXD = 0;
		public const int RS_TXD = 1;

		/// <summary>
		/// Added to an event kind (0x80 for terminal events) to address the slot that holds a
		/// callback pointer; ComDelegate with a zero pointer clears that slot.
		/// </summary>
		public const int ExtraBitsForDelegates = 0x100;

		#region Types passed to and from the library
		/// <summary>
		/// Callback of terminal events: port, action code, a short parameter and a pointer to the
		/// screen position (followed by the message bytes of a user action).
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate int PTERMPROC(byte Com, byte Action, Int16 wParam, IntPtr pParam);

		/// <summary>
		/// Callback of the other event kinds (comm, file, plug, connect, data packet); same
		/// arguments as PTERMPROC.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate int PEVENTPROC(byte Com, byte Action, Int16 wParam, IntPtr pParam);

		public enum TTERMTYPE
		{
			TT_VT52,
			TT_ANSI
		}

		/// <summary>
		/// Cursor position exchanged with the terminal callback.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct TSCRPOS
		{
			public short X;
			public short Y;
		}

		/// <summary>
		/// Action codes of VT52 terminal events. The tree does not give the numbers; they follow
		/// the order the handler lists them.
		/// </summary>
		public enum TVT52ACTION
		{
			cfVT52GETXY = 1,
			cfVT52GOTOXY,
			cfVT52CHECKXY,
			cfVT52CLEAREOS,
			cfVT52CLEAREOL,
			cfVT52USER
		}

		/// <summary>
		/// Action codes of ANSI terminal events, numbered like TVT52ACTION.
		/// </summary>
		public enum TANSIACTION
		{
			cfANSIGETXY = 1,
			cfANSIGOTOXY,
			cfANSICHECKXY,
			cfANSICLEARSCR,
			cfANSICLEAREOL,
			cfANSIDELCHAR,
			cfANSIDELLINE,
			cfANSIINSCHAR,
			cfANSIINSLINE,
			cfSCROLLDOWN,
			cfSCROLLUP,
			cfANSIUSER
		}

		/// <summary>
		/// File date and time as the file functions of the library read and write it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct TFDATE
		{
			public short Year;
			public short Month;
			public short Day;
			public short Hour;
			public short Minute;
			public short Second;
		}
		#endregion

		#region Imports of the core library
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComInit",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComInit(int Com, int ComType, IntPtr hWindowHandle);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComReset",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComReset(int Com);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComValid",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComValid(int Com);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComPortPresent",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComPortPresent(int Com);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComSetState",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComSetState(int Com, int BaudRate, byte DataBits, byte StopBits, byte Parity, int Handshake);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComSetDataStopParity",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComSetDataStopParity(int Com, byte DataBits, byte StopBits, byte Parity);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComSetRThreshold",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComSetRThreshold(int Com, int Count);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComSetEventMask",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComSetEventMask(int Com, int Mask);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComSetTrigger",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComSetTrigger(int Com, int Action);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComBufCount",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComBufCount(int Com, int Dir);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComHWBufCount",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComHWBufCount(int Com, int Dir);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComBufClear",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComBufClear(int Com, int Dir);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComSetBreak",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComSetBreak(int Com, int OnOff);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComStateDCD",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComStateDCD(int Com);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComStateDSR",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComStateDSR(int Com);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComStateDTR",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComStateDTR(int Com);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComStateRTS",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComStateRTS(int Com);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComDTROn",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComDTROn(int Com);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComDTROff",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComDTROff(int Com);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComRTSOn",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComRTSOn(int Com);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComRTSOff",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComRTSOff(int Com);
		/// <summary>
		/// Time one character takes on the line at the current settings, in 1/10000 ms (T9BIT
		/// divides count * time by 10000 to get milliseconds).
		/// </summary>
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComGetCharTime",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComGetCharTime(int Com);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComWrite",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComWrite(int Com, byte Data);
		/// <summary>
		/// Sends one byte, waiting up to TimeOut ms for room in the buffer; 1 when it was sent.
		/// </summary>
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="RS_TXInTime",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int RS_TXInTime(int Com, byte Data, int TimeOut);
		/// <summary>
		/// Receives one byte, waiting up to TimeOut ms; 1 when a byte arrived.
		/// </summary>
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="RS_RXInTime",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int RS_RXInTime(int Com, ref byte Data, int TimeOut);
		/// <summary>
		/// Sends a file with the given protocol as a job of the port; progress comes as file events.
		/// </summary>
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="RS_TXFile",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int RS_TXFile(int Com, byte[] FileName, int Protocol, int InTimeOut, int OutTimeOut);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComConnect",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComConnect(int Com, byte[] Address, int TimeOut, int Mode);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComDisconnect",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComDisconnect(int Com);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComConnected",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComConnected(int Com);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComJobProcessing",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComJobProcessing(int Com);
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComJobAbort",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComJobAbort(int Com);
		/// <summary>
		/// Sets (or with a zero pointer clears) the callback of one event kind of a port; 1 when
		/// the library took it.
		/// </summary>
		[DllImport(DLLNAME,SetLastError=false,EntryPoint="ComDelegate",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		public static extern int ComDelegate(int Com, int EventKind, IntPtr hWindowHandle, IntPtr Proc);

		public class S7ISOonTCP
		{
			[DllImport(DLLNAME,SetLastError=false,EntryPoint="RS_S7OpenSession",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
			public static extern int RS_S7OpenSession(int Com);
			[DllImport(DLLNAME,SetLastError=false,EntryPoint="RS_S7CloseSession",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
			public static extern int RS_S7CloseSession(int Com);
			[DllImport(DLLNAME,SetLastError=false,EntryPoint="RS_S7Ready",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
			public static extern int RS_S7Ready(int Com);
			[DllImport(DLLNAME,SetLastError=false,EntryPoint="RS_S7GetSetConfig",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
			public static extern int RS_S7GetSetConfig(int Com, byte[] Config);
		}
		#endregion

		#region Managed helpers
		/// <summary>
		/// Registers Proc for an event kind of the port and returns it, or IntPtr.Zero when the
		/// library refused it.
		/// </summary>
		public static IntPtr GetCallBackPtr(int Com, int EventKind, IntPtr hWindowHandle, IntPtr Proc)
		{
			if (ComDelegate(Com, EventKind + ExtraBitsForDelegates, hWindowHandle, Proc) == 1)
				return Proc;
			return IntPtr.Zero;
		}

		/// <summary>
		/// Reads up to count bytes into buffer at offset: the first byte may take up to TimeOut ms,
		/// the rest only what has already arrived. Returns the number read, 0 on a timeout.
		/// </summary>
		public static int ReadBuffer(int Com, byte[] buffer, int offset, int TimeOut, int count)
		{
			int n = 0;
			byte b = 0;
			while (n < count && RS_RXInTime(Com, ref b, n == 0 ? TimeOut : 0) == 1)
			{
				buffer[offset + n] = b;
				n++;
			}
			return n;
		}

		/// <summary>
		/// Writes count bytes from buffer at offset, each within TimeOut ms; returns the number sent.
		/// </summary>
		public static int WriteBuffer(int Com, byte[] buffer, int offset, int TimeOut, int count)
		{
			int n = 0;
			while (n < count && RS_TXInTime(Com, buffer[offset + n], TimeOut) == 1)
				n++;
			return n;
		}

		public static bool ToBool(int Value)
		{
			return Value != 0;
		}

		/// <summary>
		/// One byte per character (character codes 0 to 255), the way the ports carry text.
		/// </summary>
		public static byte[] StringToByteArray(string Text)
		{
			byte[] buffer = new byte[Text.Length];
			for (int i = 0; i < Text.Length; i++)
				buffer[i] = (byte)Text[i];
			return buffer;
		}

		public static byte[] CopyStringToZeroTerminatedBuffer(string Text)
		{
			byte[] buffer = new byte[Text.Length + 1];
			Array.Copy(StringToByteArray(Text), buffer, Text.Length);
			return buffer;
		}

		/// <summary>
		/// Value of Key in a "Key=value;Key=value;" settings string, or "" when it is absent:
		/// GetStrVal("IP=host;Port=102;", "Port=") gives "102".
		/// </summary>
		public static string GetStrVal(string Config, string Key)
		{
			foreach (string part in Config.Split(';'))
			{
				string item = part.Trim();
				if (item.StartsWith(Key, StringComparison.OrdinalIgnoreCase))
					return item.Substring(Key.Length);
			}
			return "";
		}

		public static void ThreadDelay(int Milliseconds)
		{
			Thread.Sleep(Milliseconds);
		}

		/// <summary>
		/// Millisecond clock for ComGetElapsedTime.
		/// </summary>
		public static int ComGetSysTime()
		{
			return Environment.TickCount;
		}

		public static int ComGetElapsedTime(int SysTime)
		{
			return Environment.TickCount - SysTime;
		}
		#endregion
	}
}
