/*
 * Declares the numeric codes passed to and from the comm classes: connection types, data-filter
 * flags, FIFO levels, connect modes, file-transfer options and handshake modes. The numbers matter
 * more than the names, since for example SerialPort.Handshake converts by a plain numeric cast.
 */
using System.IO;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// Values are not in declaration order, and COMTYPE_INVALID is 0xff rather than a negative
    /// number.
    /// </summary>
    public enum ComType
    {
        COMTYPE_INVALID = 0xff,
        COMTYPE_RS232 = 0,
        COMTYPE_RS485 = 1,
        COMTYPE_ISDN = 10,
        COMTYPE_TAPI = 2,
        COMTYPE_WINSOCK_SERVER = 21,
        COMTYPE_WINSOCK_CLIENT = 22
    }

    /// <summary>
    /// Each value is a separate high-order bit, so several filters can be combined with OR.
    /// </summary>
    public enum DataFilter
    {
        FLAG_DATA_FILTER_RX_STRIP_NULL = 0x01000000,
        FLAG_DATA_FILTER_TX_STRIP_NULL = 0x02000000,
        FLAG_DATA_FILTER_TX_ADD_NULL = 0x04000000,
        FLAG_DATA_FILTER_TX_DOUBLE_FF = 0x08000000,
        FLAG_DATA_FILTER_RX_STRIP_FF = 0x10000000
    }

    public enum FIFOControl
    {
        SCOMM_FIFO_OFF = 0,
        SCOMM_FIFO_LOW = 1,
        SCOMM_FIFO_MEDIUM = 2,
        SCOMM_FIFO_HIGH = 3
    }

    public enum ConnectMode
    {
      NonBlocking = 0,
      Blocking = 1 
    }

    /// <summary>
    /// FO_XMODEM_REQ_FILE and FO_KERMIT_REQ_FILE share the value 0x3000. The FO_ZM_RX_ values 1 to
    /// 8 form a plain sequence, not bit flags.
    /// </summary>
    public enum FileOptions
    {
        FO_HONOR_DIR = 0x10,
        FO_HONOR_OPTIONS = 0x20,
        FO_ZM_RESUME = 0x40,
        FO_ZM_SKIP_IF_ABSENT = 0x80,
        FO_ZM_TXNORZ = 0x100,
        FO_XMODEM_REQ_FILE_INFO = 0x1000,
        FO_XMODEM_REQ_FILE = 0x3000,
        FO_KERMIT_REQ_FILE = 0x3000,
        FO_ZM_RX_NEWER_OR_LONGER = 1,
        FO_ZM_RX_IF_CRC = 2,
        FO_ZM_RX_APPEND = 3,
        FO_ZM_RX_REPLACE = 4,
        FO_ZM_RX_NEWER = 5,
        FO_ZM_RX_IF_DIFFERENT = 6,
        FO_ZM_RX_IF_ABSENT = 7,
        FO_ZM_RX_CHANGE_NAME = 8
    }

    public enum Handshake
    {
        None = 0,
        RequestToSend = 16,
        RequestToSendXOnXOff = 128
    }
}
