/*
 * Holds the host, mailbox file and order acceptance flags for a server, plus a list of
 * communication partners, each with its own mailbox file name.
 */
using System.Collections.Generic;

namespace Evvovik.Api.AppServices.V6.Types.Telemetry
{
    public class SlidaConfiguration
    {
        public string HostName { get; set; }
        public string MailboxFile { get; set; }
        public bool IsSlidaEnabled { get; set; }
        public bool OrdersCanBeAcceptedHere { get; set; }
        public bool SingleOrderAccept { get; set; }
        public bool AcceptOrdersAfterPatientLogin { get; set; }
        public List<CommunicationPartnerConfiguration> CommunicationPartners { get; set; }
    }
}
