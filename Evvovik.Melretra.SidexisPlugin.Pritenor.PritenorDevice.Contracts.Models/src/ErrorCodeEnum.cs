/*
 * Lists result codes as an enum whose members the XML serializer reads and writes as their numeric
 * text, so an element holding "-4" becomes PritenorErrorResponseHeaderTimeout. Zero is the only
 * success value and every other member is negative.
 */
namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models
{
    using System.Xml.Serialization;

    public enum ErrorCodeEnum
    {
        /// <summary>
        /// Because of XmlEnum, text outside these exact strings, such as "-15" or "+4", makes XML
        /// deserialization fail rather than map to a number.
        /// </summary>
        [XmlEnum("0")]
        PritenorErrorOk = 0,

        [XmlEnum("-1")]
        PritenorErrorInvalidForwardSocket = -1,

        [XmlEnum("-2")]
        PritenorErrorInvalidReverseSocket = -2,

        [XmlEnum("-3")]
        PritenorErrorInvalidMemoryBuffer = -3,

        [XmlEnum("-4")]
        PritenorErrorResponseHeaderTimeout = -4,

        [XmlEnum("-5")]
        PritenorErrorResponseHeaderEmpty = -5,

        [XmlEnum("-6")]
        PritenorErrorResponseHeaderWSAEConnReset = -6,

        [XmlEnum("-7")]
        PritenorErrorResponseDataTimeout = -7,

        [XmlEnum("-8")]
        PritenorErrorResponseDataError = -8,

        [XmlEnum("-9")]
        PritenorErrorResponseHeaderInvalid = -9,

        [XmlEnum("-10")]
        PritenorErrorResponseDataLengthZero = -10,

        [XmlEnum("-11")]
        PritenorErrorResponseDataCollectionNotComplete = -11,

        [XmlEnum("-12")]
        PritenorErrorResponseDataCollectionFail = -12,

        [XmlEnum("-13")]
        PritenorErrorResponsePATNotReady = -13,

        [XmlEnum("-14")]
        PritenorErrorResponseNoImageInBuffer = -14,
    }
}
