/*
 * Declares the bindings this program uses to call two native libraries. P_LSV2.DLL does the
 * low-level framed transfers and file transfers; P_LSV2HN.DLL handles logins, directories, files,
 * memory, the clock and status. Every native call takes an int Com that names the link, and
 * results come back through return codes, ref parameters and caller-supplied byte arrays. Two
 * managed helpers turn raw buffers into objects. TLSV2_ERR reads an error code and text out of
 * received bytes. HN_SYSTEM_PARAMS fetches a 256-byte parameter block and maps it onto
 * _THNSYSPARS. No state is kept between calls except what those two helpers capture when they are
 * constructed.
 */
using System;
using System.Runtime.InteropServices;

namespace SYRAVIO.Comm
{
	public partial class SuperCom
	{
		public class PLSV2
		{

			/// <summary>
			/// Returns the library's version as a short; it needs no Com, so it can be called
			/// before any link is set up.
			/// </summary>
			[DllImport("P_LSV2.DLL",SetLastError=false,EntryPoint="RS_LSV2Version",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
			public static extern short RS_LSV2Version();

			/// <summary>
			/// ASCII control bytes DLE (16), ETX (3) and ENQ (5), kept as byte so they can be
			/// compared directly with buffer contents.
			/// </summary>
			public const byte DLE = 16;
			public const byte ETX = 3;
			public const byte ENQ = 5;

			/// <summary>
			/// Timer values meant for RS_SetTimeLSV2. Its parameters are ordered Ta, Tb, Tr, Tgz,
			/// Tz, which differs from the order here, so match each constant to the parameter with
			/// the same letters.
			/// </summary>
			public const int TIME_TA = 3000;
			public const int TIME_TB = 3000;
			public const int TIME_TGZ = 30000;
			public const int TIME_TR = 24000;
			public const int TIME_TZ = 200;

			/// <summary>
			/// Negative error codes in the -9000 range, kept apart from the HN_ERR_* (-1 to -21)
			/// and TNC_ERR_* (positive) values below. This lets a caller tell from the number alone
			/// which table a code belongs to.
			/// </summary>
			public const int ERRBUFFULL = -9002;
			public const int ERRCOUNT = -9003;
			public const int ERRNAK = -9010;
			public const int ERRMASTER = -9011;
			public const int ERRRETRY = -9012;

			/// <summary>
			/// Each BCC_* selector is paired with a MAXBUFFER_* size, and the two are meant to go
			/// together into RS_SetBCCType. All sizes are 128 or 256, which fit the short
			/// parameter.
			/// </summary>
			public const byte BCC_SINUMERIC = 0;
			public const short MAXBUFFER_SINUMERIC = 128;

			public const byte BCC_BYSTRONIC = 1;
			public const short MAXBUFFER_BYSTRONIC = 256;

			public const byte BCC_KUKA = 2;
			public const short MAXBUFFER_KUKA = 128;

			public const byte BCC_TPAD = 3;
			public const short MAXBUFFER_TPAD = 128;

			public const byte BCC_HEIDENHAIN = 4;
			public const short MAXBUFFER_HEIDENHAIN = 256;

			[DllImport("P_LSV2.DLL",SetLastError=false,EntryPoint="RS_SetBCCType",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
			public static extern void RS_SetBCCType(int Com,byte nBCCType,short wBufferSize);
			[DllImport("P_LSV2.DLL",SetLastError=false,EntryPoint="RS_SetTimeLSV2",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
			public static extern void RS_SetTimeLSV2(int Com, int Ta,int Tb,int Tr,int Tgz,int Tz);
			/// <summary>
			/// cRx is passed as a pointer to the array's own data, so the caller must size it for
			/// whatever the native side writes. wCount and ErrorCode are ref so the native side can
			/// write values back.
			/// </summary>
			[DllImport("P_LSV2.DLL",SetLastError=false,EntryPoint="RS_RXLSV2",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
			public static extern byte RS_RXLSV2(int Com,byte[] cRx,ref short wCount,ref short ErrorCode);
			[DllImport("P_LSV2.DLL",SetLastError=false,EntryPoint="RS_TXLSV2",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
			public static extern byte RS_TXLSV2(int Com,byte[] cTx,short wCount,ref short ErrorCode,byte Master);
			/// <summary>
			/// Same parameters as RS_TXLSV2 plus one extra byte, bLast.
			/// </summary>
			[DllImport("P_LSV2.DLL",SetLastError=false,EntryPoint="RS_TXLSV2_Ex",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
			public static extern byte RS_TXLSV2_Ex(int Com,byte[] cTx,short wCount,ref short ErrorCode,byte Master,byte bLast);
			[DllImport("P_LSV2.DLL",SetLastError=false,EntryPoint="RS_ResetLSV2",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
			public static extern void RS_ResetLSV2(int Com);
			[DllImport("P_LSV2.DLL",SetLastError=false,EntryPoint="RS_LSV2GetSetBufferSize",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
			public static extern short RS_LSV2GetSetBufferSize(int Com,short wNewMaxBufferSize);
			/// <summary>
			/// FName has no CharSet on the import, so it is marshalled as an ANSI string.
			/// ExactSpelling stops the runtime from looking for A/W-suffixed names.
			/// </summary>
			[DllImport("P_LSV2.DLL",SetLastError=false,EntryPoint="RS_RXFILE_LSV2",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
			public static extern byte RS_RXFILE_LSV2(int Com,string FName,ref short ErrorCode);
			[DllImport("P_LSV2.DLL",SetLastError=false,EntryPoint="RS_TXFILE_LSV2",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
			public static extern byte RS_TXFILE_LSV2(int Com,string FName,ref short ErrorCode);
			[DllImport("P_LSV2.DLL",SetLastError=false,EntryPoint="RS_BreakLSV2",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
			
			public static extern void RS_BreakLSV2(int Com);


			/// <summary>
			/// Parses one error record from a received buffer: a code byte followed by text bytes.
			/// </summary>
			public class TLSV2_ERR
			{
				private byte m_ErrCode;
				public byte ErrCode 
				{
					get {return m_ErrCode;}
				}
				public string ErrorText 
				{
					get {return m_ErrorText;}
				}
				private string m_ErrorText="";

				/// <summary>
				/// Reads the byte at offset. If it is 0, ErrCode stays 0 and ErrorText stays "".
				/// Otherwise that byte becomes ErrCode and the following bytes are added as
				/// characters until a 0 byte or until p reaches count. Because p is an absolute
				/// index, count works as an end position in cBuffer, not a length from offset.
				/// Example: {5,'A','B',0} with offset 0 and count 4 gives ErrCode 5 and text "AB".
				/// An offset outside the array throws IndexOutOfRangeException.
				/// </summary>
				public TLSV2_ERR(byte[] cBuffer,int offset,int count)
				{
					int p;
					p = offset;
					if (cBuffer[p]!=0x00)
					{
						m_ErrCode = Convert.ToByte(cBuffer[p++]);
						while (p < count && cBuffer[p] != 0x00)
						{
							// Convert.ToChar maps each byte to the char with the same code, so
							// bytes above 127 become Latin-1-range chars, not decoded text.
							m_ErrorText = m_ErrorText + Convert.ToChar(cBuffer[p]);
							p++;
						}
					}
				}
			}

			
			

			public class Heidenhain
			{
				#region CONST & ENUM
				/// <summary>
				/// Negative return codes from the wrapper library. HN_ERR_NONE and HN_NO_ERROR are
				/// both 0, so either can be used to test for success.
				/// </summary>
				public const int HN_ERR_NONE=0;
				public const int HN_NO_ERROR=0;
				public const int HN_ERR_NO_RESPONSE=-1;
				public const int HN_ERR_RESPONSE=-2;
				public const int HN_ERR_CANNOT_OVERWRITE=-5;
				public const int HN_ERR_NO_MEMORY=-10;
				public const int HN_ERR_NO_MORE_FILES=-11;
				public const int HN_ERR_FILE_NOT_FOUND=-12;
				public const int HN_ERR_FILE_READ=-13;
				public const int HN_ERR_FILE_WRITE=-14;
				public const int HN_ERR_NOT_SUPPORTED=-15;
				public const int HN_ERR_FILE_EMPTY=-16;
				public const int HN_ERR_NOT_FOUND_OR_PROTECTED=-17;
				public const int HN_ERR_DIR_NOT_EMPTY=-18;
				public const int HN_ERR_NO_INDEX=-19;
				public const int HN_ERR_USER=-20;
				public const int HN_ERR_WRONG_PARAM=-21;

				/// <summary>
				/// Positive codes in a separate range from the negative HN_ERR_* values. Not every
				/// number is used: 24 to 29 and 39 to 46 are missing.
				/// </summary>
				public const int TNC_ERR_BAD_DATA_FORMAT=20;
				public const int TNC_ERR_UNEXPECTED_DATA_PACKET=21;
				public const int TNC_ERR_UKNOWN_DATA_PACKET=22;
				public const int TNC_ERR_NO_PRIVILEGE=23;
    
				public const int TNC_ERR__FILE_BAD_LOGIN_KEY=30;
				public const int TNC_ERR_BAD_FILE_NAME=31;
				public const int TNC_ERR_FILE_DOES_NOT_EXISTS=32;
				public const int TNC_ERR_OPEN_FILE=33;
				public const int TNC_ERR_FILE_EXISTS=34;
				public const int TNC_ERR_BAD_FILE=35;
				public const int TNC_ERR_FILE_NO_DELETE=36;
				public const int TNC_ERR_FILE_NO_CREATE=37;
				public const int TNC_ERR_FILE_NO_CHANGE_ATTRIBUTE=38;
				public const int TNC_ERR_FILE_NO_CHANGE_DIR=47;
				public const int TNC_ERR_FILE_NO_RENAME=48;
    
				/// <summary>
				/// Bit positions, as taken by HN_ChangeFileAttr's AttrBitIndex. The HN_ATTR_* masks
				/// below equal 1 shifted left by these indexes: index 4 gives 16 (DIR) and index 5
				/// gives 32 (ARCHIVE). Keep the two tables in step when editing either one.
				/// </summary>
				public const byte HN_ATTR_INDEX_READONLY=0;
				public const byte HN_ATTR_INDEX_HIDDEN=1;
				public const byte HN_ATTR_INDEX_SYSTEM=2;
				public const byte HN_ATTR_INDEX_DIR=4;
				public const byte HN_ATTR_INDEX_ARCHIVE=5;
    
				/// <summary>
				/// Bit masks for testing the pdwAttr values filled by HN_FileExists and
				/// HN_FileAttr, e.g. (attr &amp; HN_ATTR_DIR) != 0.
				/// </summary>
				public const int HN_ATTR_READONLY=1;
				public const int HN_ATTR_HIDDEN=2;
				public const int HN_ATTR_SYSTEM=4;
				public const int HN_ATTR_DIR=16;
				public const int HN_ATTR_ARCHIVE=32;
    
				public const int HN_MAXTELEGRAM=256;
				public const int HN_MAXVERSION=16;
				public const int HN_MAXERROR=256;
				public const int HN_MAXPATH=80;
				public const int HN_MAXPASSWORD=16;
				public const int HN_MAXFILENAME=21;
				/// <summary>
				/// Equals the SizeConst of the cmd field in _THNSYSPARS.
				/// </summary>
				public const int HN_CMD_LENGTH=4;
    
				#endregion

				#region AREAS
				/// <summary>
				/// Area names for HN_LogIn and HN_LogOut. Those take byte[], so the caller converts
				/// the string to bytes. The marshaller appends nothing, so any terminator the
				/// native side needs must already be in the array.
				/// </summary>
				public const string AREA_INSPECT="INSPECT";
				public const string AREA_FILE="FILE";
				public const string AREA_DATA="DATA";
				public const string AREA_PLCDEBUG="PLCDEBUG";
				public const string AREA_DIAGNOSTICS="DIAGNOSTICS";
				public const string AREA_DNC="DNC";
				public const string AREA_DSP="DSP";
				#endregion

				#region CONFIG
				
				public const string HN_SET_MASTER="IsMASTER";
				public const string HN_SET_OPTIMIZE_BUFFER="IsML";
				public const string HN_SET_BUFFER="SetBuf";
				public const string HN_SET_TO_REPLY="TOReply";
				public const string HN_SET_FILE_MODE="FMODE";
				
				/// <summary>
				/// These are small selector codes, not byte counts: HN_BUFFERSIZE_512 is 1 and
				/// HN_BUFFERSIZE_4096 is 5, with 255 as a separate choice.
				/// </summary>
				public const int HN_BUFFERSIZE_512=1;
				public const int HN_BUFFERSIZE_1024=2;
				public const int HN_BUFFERSIZE_2048=3;
				public const int HN_BUFFERSIZE_3072=4;
				public const int HN_BUFFERSIZE_4096=5;
				public const int HN_BUFFERSIZE_BEST=255;

				/// <summary>
				/// Single-bit flags meant to be combined with OR. 0x0400 and 0x2000 have no
				/// constant here.
				/// </summary>
				public const int HN_ST_ENABLE_M_CR=0x0001;
				public const int HN_ST_ENABLE_MPXX=0x0002;
				public const int HN_ST_ENABLE_MP_TC=0x0004;
				public const int HN_ST_ENABLE_M_LB=0x0008;
				public const int HN_ST_ENABLE_X_PC=0x0010;
				public const int HN_ST_ENABLE_M_RI=0x0020;
				public const int HN_ST_ENABLE_M_TD=0x0040;
				public const int HN_ST_ENABLE_M_AD=0x0080;
				public const int HN_ST_ENABLE_M_DS=0x0100;
				public const int HN_ST_ENABLE_M_EV=0x0200;
				public const int HN_ST_ENABLE_M_PC=0x0800;
				public const int HN_ST_ENABLE_M_DV=0x1000;
				public const int HN_ST_ENABLE_PAL_C=0x4000;
				public const int HN_ST_ENABLE_M_SC=0x8000;
				
				public const int HN_SF_OVERWRITE=0x0001;
				
				#endregion

				#region HN COMMANDS
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_GetVersion",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern short HN_GetVersion();
				
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_GetSetMasterFlag",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern byte HN_GetSetMasterFlag(int Com, byte bIsMaster);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_SetConfig",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_SetConfig(int Com, byte[] pszHNConfig);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_SetBufferSize",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_SetBufferSize(int Com, int dwBufferSizeVal);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_Alive",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_Alive(int Com);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_GetLastError",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_GetLastError(int Com,byte[] pszErrorText,ref short pwErrorLen);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_LogIn",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_LogIn(int Com, byte[] pszArea);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_LogOut",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_LogOut(int Com,byte[] pszArea);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_GetTNCVersion",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_GetTNCVersion(int Com,byte[] pszVersion);
				
				/// <summary>
				/// Three overloads bind the same native entry point, differing only in how the
				/// caller supplies the destination: a ref _THNSYSPARS, a raw IntPtr, or a byte[]
				/// (the form HN_SYSTEM_PARAMS uses).
				/// </summary>
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_GetSystemParam",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				[CLSCompliant(false)]
				public static extern int HN_GetSystemParam(int Com,ref _THNSYSPARS pSysPar);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_GetSystemParam",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_GetSystemParam(int Com,IntPtr pSysPar);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_GetSystemParam",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_GetSystemParam(int Com,byte[] pSysPar);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_GetTNCStatus",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_GetTNCStatus(int Com, ref int pdwTNCStatus);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_SetTNCStatus",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_SetTNCStatus(int Com,int dwTNCStatus);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_GetCurrentDir",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_GetCurrentDir(int Com, byte[] pszCurrentDir,ref int pdwFreeSpace);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_ChangeDir",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_ChangeDir(int Com,byte[] pszTNCPath);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_MakeDir",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_MakeDir(int Com,byte[] pszTNCPath);
				/// <summary>
				/// Binds the same native HN_MakeDir entry point as the declaration above, so
				/// HN_CreateDir and HN_MakeDir behave the same.
				/// </summary>
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_MakeDir",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_CreateDir(int Com,byte[] pszTNCPath);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_RemoveDir",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_RemoveDir(int Com,byte[] pszTNCPath);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_FileExists",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_FileExists(int Com, byte[] pszFileName, ref int pdwFileSize, ref int pdwAttr, ref TFDATE pDate);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_DeleteFile",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_DeleteFile(int Com,byte[] pszFileName);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_RenameFile",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_RenameFile(int Com,byte[] pszFromFileName, byte[] pszToFileName);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_CopyFile",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_CopyFile(int Com,byte[] pszFromFileName, byte[] pszToFileName);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_SetFileTime",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_SetFileTime(int Com, byte[] pszFileName, ref TFDATE pDate);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_ChangeFileAttr",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_ChangeFileAttr(int Com, byte[] pszFileName, byte AttrBitIndex, byte bSetOrClear);
				/// <summary>
				/// HN_FileFirst through HN_FileClose all take the same pDir by ref, so the native
				/// side can set or update it. The caller keeps one IntPtr variable for a listing
				/// and passes it to each of these calls.
				/// </summary>
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_FileFirst",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_FileFirst(int Com, ref IntPtr pDir);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_FileNext",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_FileNext(int Com, ref IntPtr pDir);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_FileCount",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_FileCount(int Com,ref IntPtr pDir);
				/// <summary>
				/// The name is written into pszFileName; dwBufferLen should be the array's real
				/// length.
				/// </summary>
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_FileName",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_FileName(int Com, ref IntPtr pDir, int dwIndex, byte[] pszFileName, int dwBufferLen);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_FileAttr",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_FileAttr(int Com, ref IntPtr pDir, int dwIndex, ref int pdwAttr);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_FileSize",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_FileSize(int Com, ref IntPtr pDir, int dwIndex, ref int pdwFileSize);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_FileTime",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_FileTime(int Com, ref IntPtr pDir, int dwIndex, ref TFDATE pDate);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_FileClose",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_FileClose(int Com,ref IntPtr pDir);
				/// <summary>
				/// InfoProc is a raw pointer and can be IntPtr.Zero. If it comes from
				/// Marshal.GetFunctionPointerForDelegate, the delegate must be kept referenced
				/// until the call returns, or it may be collected.
				/// </summary>
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_SendFile",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_SendFile(int Com, byte[] pszSourceFileName, byte[] pszDestFileName, IntPtr InfoProc);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_SendFileEx",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_SendFileEx(int Com, byte[] pszSourceFileName, byte[] pszDestFileName, IntPtr InfoProc, int dwFlags);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_ReceiveFile",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_ReceiveFile(int Com,byte[] pszSourceFileName,byte[] pszDestFileName, IntPtr InfoProc);
				/// <summary>
				/// pdwLen is ref so the native side can report a length back; pRetBuffer must be
				/// allocated by the caller.
				/// </summary>
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_ReadMemory",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_ReadMemory(int Com,int dwAddress,byte[] pRetBuffer,ref int pdwLen);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_WriteMemory",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_WriteMemory(int Com, int dwAddress,byte[] pRetBuffer,int dwLen);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_GetTNCDateTime",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_GetTNCDateTime(int Com,ref TFDATE pDate);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_SetTNCDateTime",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_SetTNCDateTime(int Com,ref TFDATE pDate);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_ErrorFromResponse",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_ErrorFromResponse(byte[] pszResponse,int wResponseLen,byte[] pszErrorText,ref int pwErrorTextLen);				
				
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_SwapWord",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern short HN_SwapWord(short wVal);
				[DllImport("P_LSV2HN.DLL",SetLastError=false,EntryPoint="HN_SwapDWord",ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
				public static extern int HN_SwapDWord(int dwVal);

				#endregion
			
				#region HN STRUCTS
				/// <summary>
				/// Pack=1 removes padding, so the layout totals exactly 256 bytes. That is 4 (cmd)
				/// + 14 Int32 fields × 4 = 60, then StringLength and res1 bring it to 68. The eight
				/// single bytes give 76, the two Int16 fields give 80, res3 gives 100, the two
				/// version bytes give 102, and res4 gives 256. This matches HN_SYSTEM_PARAMS'
				/// 256-byte buffer, so adding or resizing a field breaks that match.
				/// </summary>
				[StructLayout(LayoutKind.Sequential,Pack=1)]  
				[CLSCompliant(false)]
				public struct _THNSYSPARS
				{
					[MarshalAs(UnmanagedType.ByValArray,SizeConst=4)] 
					public byte[]		 	cmd;
					public Int32			MarkerStart;
					public Int32		 	Markers;
					public Int32			InputStart;
					public Int32			Inputs;
					public Int32			OutputStart;
					public Int32			Outputs;
					public Int32			CounterStart;
					public Int32			Counters;
					public Int32			TimerStart;
					public Int32			Timers;
					public Int32			WordStart;
					public Int32			Words;
					public Int32			StringStart;
					public Int32		 	Strings;
					public byte			 	StringLength;
					[MarshalAs(UnmanagedType.ByValArray,SizeConst=7)]
					public byte[]			res1;		//for future use
					public byte				ScreenAnz;
					public byte				WinAnz;
					public byte				WindefAnz;
					public byte				PalAnz;
					public byte				PalColors;
					public byte				FontAnz;
					public byte				BorderColor;
					public byte				res2;		//for future use
					public Int16		 	ScreenMaxX;
					public Int16		 	ScreenMaxY;
					[MarshalAs(UnmanagedType.ByValArray,SizeConst=20)]
					public byte[]			res3;		//for future use
					public byte			 	LSV2Version;
					public byte			 	LSV2VersionIndex;
					[MarshalAs(UnmanagedType.ByValArray,SizeConst=154)]
					public byte[]		 	res4;		//for future use
				}
				
				/// <summary>
				/// Fetches the parameter block once, at construction, and exposes it with the
				/// native return code.
				/// </summary>
				[CLSCompliant(false)]
				public class HN_SYSTEM_PARAMS
				{
					private _THNSYSPARS m_SysPars;
					private int m_RetCode;

					[CLSCompliant(false)]
					public _THNSYSPARS Values 
					{
						get {return m_SysPars;}
					}
					public int RetCode 
					{
						get {return m_RetCode;}
					}
					
					/// <summary>
					/// Field initializers run before the constructor body, so this buffer exists by
					/// the time HN_GetSystemParam writes into it.
					/// </summary>
					byte[] szBuffer = new byte[256];
					/// <summary>
					/// The struct is filled from the buffer even when the native call fails, so
					/// check RetCode before trusting Values. Because of the fixed block, the
					/// project must allow unsafe code.
					/// </summary>
					unsafe public HN_SYSTEM_PARAMS(int Com)
					{
						this.m_RetCode = HN_GetSystemParam(Com,szBuffer);
						fixed(byte* p=szBuffer)
						{
							// PtrToStructure copies the 256 bytes into a new struct and allocates
							// new arrays for cmd and res1 to res4. After this, Values no longer
							// depends on szBuffer.
							m_SysPars = (_THNSYSPARS)Marshal.PtrToStructure((IntPtr)p,typeof(_THNSYSPARS));
						}
					}
				}
				#endregion

			}



		}
	}
}
