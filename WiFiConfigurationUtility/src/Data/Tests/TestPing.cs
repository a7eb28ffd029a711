using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Melretra.Pritenor.PATConsoleLib;

namespace WiFiConfigurationUtility.Data.Tests
{
    /// <summary>
    /// Summary description for TestPing
    /// </summary>
    public class TestPing : TestBase
    {
        public TestPing()
        {
            // Clear out any existing test status.
            Clear();

            Name = "TestPing";
            Description = Properties.Resources.TEST_DESCRIPTION_PING;
        }

        public override bool Run(PATConsolePort port)
        {
            // Save the read timeout, so it can be set back to the original value.
            int prevReadTimeout = port.ReadTimeout;
            try
            {
                //Open the serial port if it's not already open
                if (!port.IsOpen)
                    port.Open();

                // Flush to get rid of anything that is still in the buffer.
                port.Flush();

                // Background and Terminal process may be running on the same command line.
                // So these commands will ensure our command is executed independently.
                port.SendCommandNoParse("");

                // Attempt to ping the PAT. First remove the possible ARP entry from 
                // a possible prior connection while not roaming on wifi
                string WifiIPAddress = port.SendCommand("getmyip `findInterface`");
                WifiIPAddress = WifiIPAddress.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

                // Only a well-formed address is passed on to the arp command line.
                IPAddress parsedIPAddress;
                string arpAddress = IPAddress.TryParse(WifiIPAddress, out parsedIPAddress) ? parsedIPAddress.ToString() : string.Empty;

                Results = Properties.Resources.TEST_RUNNING_REMOVE_ARP;
                StreamReader sr = ExecuteCommandLine("arp", String.Format("-d {0}", arpAddress));
                string soutput = sr.ReadToEnd();
                sr.Close();

                // Now ping the PAT.
                Results = Properties.Resources.TEST_RUNNING_PING;
                Ping pingPAT = new Ping();
                PingReply pingReply = pingPAT.Send(WifiIPAddress);

                // If the first ping failed, retry once.                
                if (pingReply.Status != IPStatus.Success)
                    pingReply = pingPAT.Send(WifiIPAddress);

                Passed = (pingReply.Status == IPStatus.Success);

                if (Passed)
                {
                    Results = Properties.Resources.TEST_SUCCESS;
                }
                else
                {
                    // Check if the ping failed because the PAT has turned Wifi off.
                    // Remove the possible ARP entry from a possible prior connection while not 
                    // roaming on wifi.
                    Results = Properties.Resources.TEST_RUNNING_REMOVE_ARP;
                    sr = ExecuteCommandLine("arp", String.Format("-d {0}", arpAddress));
                    soutput = sr.ReadToEnd();
                    sr.Close();

                    // Ping the PAT from the host as the PAT can figure out the WiFi is off.
                    Results = Properties.Resources.TEST_RUNNING_PING_REVERSE;

                    port.ReadTimeout = 5000;
                    IPAddress WifiIPAddressHost = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);

                    string pingOutput = port.SendCommand(String.Format("ping -c 1 -w 3 {0}", WifiIPAddressHost));
                    bool bSucceeded = (pingOutput.IndexOf("100% packet loss") < 0);

                    // Check if the ARP table has the expected entry.
                    Results = Properties.Resources.TEST_RUNNING_CHECK_ARP;
                    sr = ExecuteCommandLine("arp", String.Format("-a {0}", arpAddress));
                    soutput = sr.ReadToEnd();
                    sr.Close();

                    bool bARPSuceeded = (soutput.IndexOf(WifiIPAddress) >= 0);
                    Results = (bARPSuceeded) ? "ARP Entry found" : "Error: no ARP entry";
                    if (bSucceeded || bARPSuceeded)
                    {
                        Results = Properties.Resources.TEST_FAIL_SLEEPY_PAT;
                    }
                    else
                    {
                        Results = Properties.Resources.TEST_FAIL_PING;
                    }
                }
            }
            catch (Exception ex)
            {
                Passed = false;
                Results = String.Format("{0} {1}", Properties.Resources.TEST_FAILURE, ex.Message);
            }


            // Set the read timeout back to the original value.
            port.ReadTimeout = prevReadTimeout;

            if (port.IsOpen)
                port.Close();
            return Passed;
        }
    }
}
