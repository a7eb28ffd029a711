/*
 * Pairs a partner name with its mailbox file name.
 */
namespace Evvovik.Api.AppServices.V6.Types.Telemetry
{
    public class CommunicationPartnerConfiguration
    {
        public string PartnerName { get; set; }
        public string MailboxFilename { get; set; }
    }
}
