/*
 * Checks a device over its console port by asking it for its IP address, then opening a TCP
 * connection to that address on port 55000. Passed and Results record the outcome, and the port is
 * closed before returning.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using Melretra.Pritenor.PATConsoleLib;

namespace WiFiConfigurationUtility.Data.Tests
{
    public class TestHostProtocol : TestBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TestHostProtocol()
        {
            Clear();
            Name = "TestHostProtocol";
            Description = WiFiConfigurationUtility.Properties.Resources.TEST_DESCRIPTION_HOST_PROTOCOL;
        }

        /// <summary>
        /// Overridden to execute the Host Protocol Checking
        /// </summary>
        public override bool Run(PATConsolePort port)
        {
            try
            {
                if (!port.IsOpen)
                {
                    port.Open();
                }

                port.Flush();

                //ensure no trailing data left
                port.SendCommandNoParse("");
                // Allows up to 3000 ms for the address query; set back to 500 after the test.
                port.ReadTimeout = 3000;

                string response = port.SendCommand("getmyip `findInterface`");

                //split on new lines, take first value
                response = response.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

                //ensure an ip address exists
                if (response == null || response.Split(new char[] { '.' }).Length != 4)
                {
                    Passed = false;
                    Results = WiFiConfigurationUtility.Properties.Resources.TEST_FAIL_IPADDRESS;
                    port.Close();
                    return false;
                }

                //ip address found
                IPAddress.Parse(response);

                //running with proper port
                Results = WiFiConfigurationUtility.Properties.Resources.TEST_RUNNING_PAIR_55000;

                //try connection
                int port2 = 55000;

                // Connection errors are swallowed here, so Passed keeps whatever value it had
                // before the attempt and the outcome comes down to that.
                try
                {
                    using (TcpClient clientSocket = new TcpClient())
                    {
                        // Connects to the address the device reported, not a fixed host.
                        clientSocket.Connect(response, port2);
                        Passed = clientSocket.Connected;
                        clientSocket.Close();
                    }
                }
                catch (Exception) { }

                //set results
                Results = (Passed ?
                           WiFiConfigurationUtility.Properties.Resources.TEST_SUCCESS :
                           WiFiConfigurationUtility.Properties.Resources.TEST_FAIL_PAIR);
            }
            catch (Exception e)
            {
                // Reached when opening, sending or IPAddress.Parse throws; for example "a.b.c.d"
                // passes the four-part check but fails parsing. The exception message is appended
                // to the failure text.
                Passed = false;
                Results = string.Format("{0} {1}", WiFiConfigurationUtility.Properties.Resources.TEST_FAILURE, e.Message);
            }
            port.ReadTimeout = 500;

            //cleanup
            if (port.IsOpen)
            {
                port.Close();
            }

            return Passed;
        }
    }
}
