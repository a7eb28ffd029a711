using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Melretra.Pritenor.PATConsoleLib;

namespace WiFiConfigurationUtility.Data.Tests
{
    /// <summary>
    /// Summary description for TestDiscovery
    /// </summary>
    public class TestDiscovery : TestBase
    {
        public TestDiscovery()
        {
            // Clear out any existing test status.
            Clear();

            Name = "TestDiscovery";
            Description = Properties.Resources.TEST_DESCRIPTION_DISCOVERY;
        }

        public override bool Run(PATConsolePort port)
        {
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

                // Set the read timeout.
                port.ReadTimeout = 3000;

                // Get the IP address of the PAT, this address is used when coping 
                // with UDP messages coming from different interfaces.
                string PATIPAddress = port.SendCommand("getmyip `findInterface`");
                PATIPAddress = PATIPAddress.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                if (PATIPAddress == null || PATIPAddress.Split('.').Length != 4)
                {
                    Passed = false;
                    Results = Properties.Resources.TEST_FAIL_IPADDRESS;
                    port.Close();
                    return false;
                }

                IPAddress ipPAT = IPAddress.Parse(PATIPAddress);

                // When systems have multiple IP interfaces the PAT may send responses from
                // either. So, control when you will wait for a response.
                bool bGotUPNP = false;
                bool bGotUPNPEvent = false;
                bool bGotUdpBroadcast = false;

                // Start a background thread to listen for the response to the UPnP Discovery test.
                {
                    Results = Properties.Resources.TEST_RUNNING_UPNP;
                    bool bWaitForUPNP = true;
                    Thread upnpThread = new Thread(delegate()
                    {
                        const int listenPort = 1900;
                        UdpClient client = new UdpClient();

                        // UPnP devices work via multicast traffic, set the UPnP Discovery 
                        // Multicast address.
                        IPAddress multicastAddr = IPAddress.Parse("239.255.255.250");

                        try
                        {
                            // Any IP address arriving on port 1900 will be received.
                            IPEndPoint groupEP = new IPEndPoint(IPAddress.Any, listenPort);

                            // Set the bindings and join the multicast group.
                            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                            client.Client.Bind((EndPoint)groupEP);
                            client.EnableBroadcast = true;
                            client.JoinMulticastGroup(multicastAddr);

                            // Set the callback needed to get MultiCast UDP message from PAT.
                            bool bWaitingForMessage = false;
                            while (bWaitForUPNP)
                            {
                                if (!bWaitingForMessage)
                                {
                                    bWaitingForMessage = true;
                                    client.BeginReceive(
                                        new AsyncCallback((IAsyncResult x) =>
                                        {
                                            try
                                            {
                                                if (client.Client == null)
                                                    return;

                                                byte[] rcvBuffer = client.EndReceive(x, ref groupEP);
                                                string returnData = Encoding.ASCII.GetString(rcvBuffer);

                                                if (groupEP.Address.ToString() == ipPAT.ToString())
                                                {
                                                    bGotUPNP = true;
                                                    bWaitForUPNP = false;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }

                                            bWaitingForMessage = false;
                                        }), null);
                                }
                                Thread.Sleep(100);
                            } // end while waiting for message
                        }
                        catch (Exception) { }
                        finally
                        {
                            try { client.DropMulticastGroup(multicastAddr); } catch (Exception) { }
                            client.Close();
                        }
                    }); // end Thread listening for UPnP Discovery message
                    upnpThread.IsBackground = true;
                    upnpThread.Start();
                    port.SendCommandNoParse("simpleNotifier -m SENDADV");
                    if (!upnpThread.Join(5000))
                    {
                        bWaitForUPNP = false;
                        upnpThread.Join();
                    }
                }

                // Start a background thread to listen for the response to the UPnP Eventing test.
                {
                    Results = Properties.Resources.TEST_RUNNING_UPNP_EVENT;
                    bool bWaitForUPNPEvent = true;
                    Thread upnpeventThread = new Thread(delegate()
                    {
                        const int listenPort = 7900;
                        UdpClient client = new UdpClient();

                        // UPnP devices work via multicast traffic, set the UPnP Eventing 
                        // Multicast address.
                        IPAddress multicastAddr = IPAddress.Parse("239.255.255.246");

                        try
                        {
                            // Any IP address arriving on port 7900 will be received.
                            IPEndPoint groupEP = new IPEndPoint(IPAddress.Any, listenPort);

                            // Set the bindings and join the multicast group.
                            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                            client.Client.Bind((EndPoint)groupEP);
                            client.EnableBroadcast = true;
                            client.JoinMulticastGroup(multicastAddr);

                            // Set the callback needed to get MultiCast UDP message from PAT.
                            bool bWaitingForMessage = false;
                            while (bWaitForUPNPEvent)
                            {
                                if (!bWaitingForMessage)
                                {
                                    bWaitingForMessage = true;
                                    client.BeginReceive(
                                        new AsyncCallback((IAsyncResult x) =>
                                        {
                                            try
                                            {
                                                if (client.Client == null)
                                                    return;

                                                byte[] rcvBuffer = client.EndReceive(x, ref groupEP);
                                                string returnData = Encoding.ASCII.GetString(rcvBuffer);
                                                bWaitingForMessage = false;

                                                if (groupEP.Address.ToString() == ipPAT.ToString())
                                                {
                                                    bGotUPNPEvent = true;
                                                    bWaitForUPNPEvent = false;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                            bWaitingForMessage = false;
                                        }), null);
                                }
                                Thread.Sleep(100);
                            } // end while waiting for message
                        }
                        catch (Exception) { }
                        finally
                        {
                            try { client.DropMulticastGroup(multicastAddr); } catch (Exception) { }
                            client.Close();
                        }
                    }); // end Thread listening for UPnP Eventing message
                    upnpeventThread.IsBackground = true;
                    upnpeventThread.Start();

                    // On Gladius, 2 commands are needed to get notifications to a host (legacy system).
                    port.SendCommand("simpleNotifier -m SENDADV");
                    port.SendCommand("simpleNotifier -m SENDXMLFILE:/home/httpd/xml_file.xml");

                    if (!upnpeventThread.Join(5000))
                    {
                        bWaitForUPNPEvent = false;
                        upnpeventThread.Join();
                    }
                }
                
                
                // Start a background thread to listen for the response to the UDP Discovery test.
                {
                    bool bWaitForUDP = true;
                    Thread udpThread = new Thread(delegate()
                    {
                        const int listenPort = 55005;
                        UdpClient client = new UdpClient();

                        // UDP devices work via Broadcast traffic, set the UDP Discovery 
                        // Broadcast address.
                        IPAddress broadcastAddr = IPAddress.Parse("255.255.255.255");

                        try
                        {
                            // Any IP address arriving on port 55005 will be received.
                            IPEndPoint groupEP = new IPEndPoint(IPAddress.Any, listenPort);
                            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                            client.Client.Bind((EndPoint)groupEP);
                            client.EnableBroadcast = true;

                            // Set the callback needed to get MultiCast UDP message from PAT.
                            bool bWaitingForMessage = false;
                            while (bWaitForUDP)
                            {
                                if (!bWaitingForMessage)
                                {
                                    bWaitingForMessage = true;
                                    client.BeginReceive(
                                        new AsyncCallback((IAsyncResult x) =>
                                        {
                                            try
                                            {
                                                if (client.Client == null)
                                                    return;

                                                byte[] rcvBuffer = client.EndReceive(x, ref groupEP);
                                                string returnData = Encoding.ASCII.GetString(rcvBuffer);

                                                if (groupEP.Address.ToString() == ipPAT.ToString())
                                                {
                                                    bGotUdpBroadcast = true;
                                                    bWaitForUDP = false;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }

                                            bWaitingForMessage = false;
                                        }), null);
                                }
                                Thread.Sleep(100);
                            } // end while waiting for message
                        }
                        catch (Exception) { }
                        finally
                        {
                            client.Close();
                        }
                    });
                    udpThread.IsBackground = true;
                    udpThread.Start();
                    port.SendCommand("simpleBroadcaster -m SENDADV");

                    if (!udpThread.Join(5000))
                    {
                        bWaitForUDP = false;
                        udpThread.Join();
                    }
                }

                Passed = (bGotUPNP && bGotUPNPEvent) || (bGotUdpBroadcast);
                if (Passed)
                    Results = Properties.Resources.TEST_SUCCESS;

                if (Passed)
                    Results = Properties.Resources.TEST_SUCCESS;
                else
                    Results = Properties.Resources.TEST_FAIL_DISCOVERY;
            }
            catch (Exception ex)
            {
                Passed = false;
                Results = String.Format("{0} {1}", Properties.Resources.TEST_FAILURE, ex.Message);
            }

            port.ReadTimeout = 500;
            if (port.IsOpen)
                port.Close();
            return Passed;
        }
    }
}
