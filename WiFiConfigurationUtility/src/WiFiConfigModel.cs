/*
 * Configures a device over a serial console from a WPF client: each operation sends shell commands
 * through one shared console port, parses the text replies, and publishes the results as
 * change-notifying properties and observable collections. ReadAllProperties picks the port and
 * then runs the individual reads in a fixed order, because the scan read marks and appends known
 * networks from the supplicant entries read just before it. The write methods rebuild device files
 * such as /etc/wpa_supplicant.conf and /etc/pat.ifconfig with printf and copy them under
 * /mnt/flash/config so they are kept across a reboot. Most operations open the port on demand,
 * flush and interrupt it, close it when finished, and turn exceptions into Status text.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Melretra.Pritenor.PATConsoleLib;

using WiFiConfigurationUtility.Data;
using WiFiConfigurationUtility.Properties;

namespace WiFiConfigurationUtility
{
    public class WiFiConfigModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The single console connection that the operations here share. Each operation opens it if
        /// it is closed and closes it when done, so operations must run one after another, or one
        /// would close the port under another. ReadAllProperties sets its ComPort, and
        /// InstallCertificate parses it.
        /// </summary>
        private PATConsolePort m_PATConsole = new PATConsolePort();
        /// <summary>
        /// These collections are changed through the application dispatcher in the scan and
        /// certificate reads, or replaced whole through their property setters, so change
        /// notifications reach the UI thread.
        /// </summary>
        private ObservableCollection<NetworkData> m_NetworkCollection = new ObservableCollection<NetworkData>();
        private ObservableCollection<WPASupplicantNetworkData> m_WPASupplicantNetworks = new ObservableCollection<WPASupplicantNetworkData>();
        private IPConfigData m_IPConfig = new IPConfigData();
        private PortData m_PortData = new PortData();
        private ObservableCollection<string> m_Certificates = new ObservableCollection<string>();
        private CredentialsData m_Credentials = new CredentialsData();
        /// <summary>
        /// These are the starting values before any read. ReadRegionCode also falls back to US when
        /// the device has no stored code or the read fails.
        /// </summary>
        private WIFI_REGION_CODE m_RegionCode = WIFI_REGION_CODE.US;
        private DISCOVERY_MODE m_DiscoveryMode = DISCOVERY_MODE.SSDP;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name. The strings passed by the setters must match
        /// the property names exactly, or bound views won't refresh.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns the same port field that the operations in this class use.
        /// </summary>
        public PATConsolePort ConsolePort { get { return m_PATConsole; } }

        private string m_PATSerialNumber;
        public string PATSerialNumber
        {
            get { return m_PATSerialNumber; }
            set
            {
                // Setters in this class assign and notify only when the value differs, so
                // assigning the same value again raises no PropertyChanged. For the collection and
                // data-object properties the test compares references unless the type overloads
                // the operator.
                if (m_PATSerialNumber != value)
                {
                    m_PATSerialNumber = value;
                    OnPropertyChanged("PATSerialNumber");
                }
            }
        }

        private string m_PATFriendlyName;
        public string PATFriendlyName
        {
            get { return m_PATFriendlyName; }
            set
            {
                if (m_PATFriendlyName != value)
                {
                    m_PATFriendlyName = value;
                    OnPropertyChanged("PATFriendlyName");
                }
            }
        }

        /// <summary>
        /// Wifi networks the pat is capapble of joining
        /// </summary>
        public ObservableCollection<NetworkData> AvailableNetworks
        {
            get { return m_NetworkCollection; }
            set
            {
                if (m_NetworkCollection != value)
                {
                    m_NetworkCollection = value;
                    OnPropertyChanged("AvailableNetworks");
                }
            }
        }

        private NetworkData m_SelectedNetwork = null;
        public NetworkData SelectedNetwork
        {
            get { return m_SelectedNetwork; }
            set
            {
                if (m_SelectedNetwork != value)
                {
                    m_SelectedNetwork = value;
                    // Credentials are looked up before SelectedNetwork is announced, so handlers
                    // of that notification already see the matching credentials. Setting null
                    // yields an empty CredentialsData rather than null.
                    Credentials = GetKnownCredentialsForNetwork(m_SelectedNetwork);
                    OnPropertyChanged("SelectedNetwork");
                }
            }
        }

        //<summary>
        // WifiNetworks that were in the wpa_supplicant.conf file
        // Contains known network name and security settings
        // More than one entry may represent the same network but be different security settings
        // the following information is stored for each wifi network
        // ssid:wep,key="abcdef"
        // ssid:wpa-psk,key="SharedKeyPassPhrase
        // ssid:wpa2-psk,key="SharedKeyPassPhrase
        // ssid:wpa-eap,user="FirstName LastName"
        // ssid:wpa2-eap,user="FirstName LastName"
        // 
        // wifi network names are used for the network list that allow the user to remove networks
        // wifi security that is used for inidicating status of connection
        //</summary>
        public ObservableCollection<WPASupplicantNetworkData> WPASupplicantNetworks
        {
            get { return m_WPASupplicantNetworks; }
            set
            {
                if (m_WPASupplicantNetworks != value)
                {
                    m_WPASupplicantNetworks = value;
                    OnPropertyChanged("WPASupplicantNetworks");
                }
            }
        }

        private bool m_WPASupplicantIsConnected = false;
        public bool WPASupplicantIsConnected
        {
            get { return m_WPASupplicantIsConnected; }
            // The setter is private. Only the WPA read methods set this, from the wpa_state reply,
            // and the write and reset methods clear it.
            private set
            {
                if (m_WPASupplicantIsConnected != value)
                {
                    m_WPASupplicantIsConnected = value;
                    OnPropertyChanged("WPASupplicantIsConnected");
                }
            }
        }

        private string m_WPASupplicantConnectedSSID = string.Empty;
        public string WPASupplicantConnectedSSID
        {
            get { return m_WPASupplicantConnectedSSID; }
            set
            {
                if (m_WPASupplicantConnectedSSID != value)
                {
                    m_WPASupplicantConnectedSSID = value;
                    OnPropertyChanged("WPASupplicantConnectedSSID");
                }
            }
        }

        /// <summary>
        /// Compares the ssid of each supplicant entry in turn, exactly and case-sensitively; an
        /// empty list returns false. Example: "Home" matches an entry with ssid "Home" but not one
        /// with "home".
        /// </summary>
        public bool IsNetworkKnown(string ssid)
        {
            bool bIsKnown = false;

            foreach (WPASupplicantNetworkData wpaNet in WPASupplicantNetworks)
            {
                if (wpaNet.ssid == ssid)
                {
                    bIsKnown = true;
                    break;
                }
            }

            return bIsKnown;
        }

        public IPConfigData IPConfig
        {
            get { return m_IPConfig; }
            set
            {
                if (m_IPConfig != value)
                {
                    m_IPConfig = value;
                    OnPropertyChanged("IPConfig");
                }
            }
        }

        private string m_Status = string.Empty;
        /// <summary>
        /// Each operation sets this at its start and replaces it with the ready text or a formatted
        /// error message at its end.
        /// </summary>
        public string Status
        {
            get { return m_Status; }
            set
            {
                if (m_Status != value)
                {
                    m_Status = value;
                    OnPropertyChanged("Status");
                }
            }
        }

        private bool m_IsWaitingForConnect = false;
        public bool IsWaitingForConnect
        {
            get { return m_IsWaitingForConnect; }
            set
            {
                if (m_IsWaitingForConnect != value)
                {
                    m_IsWaitingForConnect = value;
                    OnPropertyChanged("IsWaitingForConnect");
                }
            }
        }

        private bool m_IsPortReady = false;
        public bool IsPortReady
        {
            get { return m_IsPortReady; }
            set
            {
                if (m_IsPortReady != value)
                {
                    m_IsPortReady = value;
                    OnPropertyChanged("IsPortReady");
                }
            }
        }

        public PortData PortData
        {
            get { return m_PortData; }
            set
            {
                if (m_PortData != value)
                {
                    m_PortData = value;
                    OnPropertyChanged("PortData");
                }
            }
        }

        public ObservableCollection<string> Certificates
        {
            get { return m_Certificates; }
            set
            {
                if (m_Certificates != value)
                {
                    m_Certificates = value;
                    OnPropertyChanged("Certificates");
                }
            }
        }

        public CredentialsData Credentials
        {
            get { return m_Credentials; }
            set
            {
                if (m_Credentials != value)
                {
                    m_Credentials = value;
                    OnPropertyChanged("Credentials");
                }
            }
        }

        public WIFI_REGION_CODE RegionCode
        {
            get { return m_RegionCode; }
            set
            {
                if (m_RegionCode != value)
                {
                    m_RegionCode = value;
                    OnPropertyChanged("RegionCode");
                }
            }
        }

        public DISCOVERY_MODE DiscoveryMode
        {
            get { return m_DiscoveryMode; }
            set
            {
                if (m_DiscoveryMode != value)
                {
                    m_DiscoveryMode = value;
                    OnPropertyChanged("DiscoveryMode");
                }
            }
        }

        /// <summary>
        /// Builds credentials for a network from the supplicant entries that have the same ssid. A
        /// null input or an empty Name returns an empty CredentialsData. Values read from the file
        /// keep their surrounding quotes, so each one is trimmed of '"' here.
        /// </summary>
        public CredentialsData GetKnownCredentialsForNetwork(NetworkData networkData)
        {
            CredentialsData cred = new CredentialsData();

            if (networkData != null && networkData.Name != string.Empty)
            {
                foreach (WPASupplicantNetworkData wpaNet in WPASupplicantNetworks)
                {
                    // The loop doesn't stop at a match, so when several entries share the ssid,
                    // the last one in the list supplies the credentials.
                    if (wpaNet.ssid == networkData.Name)
                    {
                        // The Wi-Fi password comes from wep_key when the scanned network is WEP
                        // and from psk otherwise. An unquoted 64-character hex psk passes through
                        // unchanged.
                        cred.WiFiPassword = (networkData.Security == WIFI_SECURITY.WEP ? wpaNet.wep_key : wpaNet.psk).Trim('"');
                        cred.Identity = wpaNet.identity.Trim('"');
                        cred.Password = wpaNet.password.Trim('"');
                        cred.PrivateKeyPassword = wpaNet.private_key_passwd.Trim('"');

                        // Certificate paths are stored in the file with this directory prefix.
                        // Removing it leaves the bare file names that the Certificates listing
                        // holds, and WriteWPASupplicantNetwork adds the prefix back when it
                        // writes. Example: "/mnt/flash/config/certs/ca.pem" becomes "ca.pem".
                        string strCertPath = "/mnt/flash/config/certs/";
                        cred.PrivateKey = wpaNet.private_key.Trim('"').Replace(strCertPath, "");
                        cred.CACertificate = wpaNet.ca_cert.Trim('"').Replace(strCertPath, "");
                        cred.ClientCertificate = wpaNet.client_cert.Trim('"').Replace(strCertPath, "");
                    }
                }
            }

            return cred;
        }

        /// <summary>
        /// Full refresh of the model. If the chosen port is Auto, the console port is asked to find
        /// one. A failure there sets an error Status and returns before any state is touched.
        /// </summary>
        public void ReadAllProperties()
        {
            Status = Resources.STATUS_READ_PAT;

            try
            {
                string strPortName = PortData.SelectedPort.Name;
                if (PortData.SelectedPort.IsAuto)
                {
                    strPortName = m_PATConsole.FindFirstFTDIComPort();
                }

                // An empty result from the search keeps the current ComPort, and an unchanged name
                // is not assigned again.
                if (strPortName != string.Empty && strPortName != m_PATConsole.ComPort)
                {
                    m_PATConsole.ComPort = strPortName;
                }
            }
            catch (Exception e)
            {
                Status = string.Format(Resources.STATUS_ERROR, e.Message);
                return;
            }

            // Cached device values are cleared before reading, so a failed read leaves them empty
            // rather than showing the previous device's values. IsPortReady stays false until
            // every read has run.
            IsWaitingForConnect = false;
            IPConfig.Clear();
            WPASupplicantConnectedSSID = string.Empty;
            WPASupplicantIsConnected = false;
            PATSerialNumber = string.Empty;
            PATFriendlyName = string.Empty;
            IsPortReady = false;

            // Order matters here. ReadWPASupplicantNetwork must run before ReadAvailableNetworks,
            // which uses the supplicant entries to set IsKnown and to add known networks missing
            // from the scan. Each read catches exceptions from its own console work, so a failure
            // in one doesn't stop the others.
            ReadPATSerialNumber();
            ReadRegionCode();
            ReadIPConfigInfo();
            ReadWPASupplicantNetwork();
            ReadAvailableNetworks();
            ReadCertificates();
            // This is set even when some reads reported errors, and Status then reflects only the
            // last read.
            IsPortReady = true;
        }

        /// <summary>
        /// Scans on the device and rebuilds AvailableNetworks from scan_results, then appends
        /// supplicant entries that the scan didn't find. Returns the collection count; after an
        /// error, that is whatever had been added before it.
        /// </summary>
        public int ReadAvailableNetworks()
        {
            Status = Resources.STATUS_READ_NETWORKS;

            Dispatcher dispatcher = Application.Current.Dispatcher;
            // The collection is cleared and filled through the application dispatcher, so its
            // change notifications are raised on the UI thread.
            dispatcher.Invoke(() => AvailableNetworks.Clear());

            try
            {
                if (!m_PATConsole.IsOpen)
                {
                    m_PATConsole.Open();
                }

                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Flush();

                    // flush the aruba prompt that we may have sent
                    // interrupt any existing commands
                    m_PATConsole.SendCommandNoParse("");
                    m_PATConsole.ReadTimeout = 3000; // wait for a while while we are doing wifi scan

                    // perform a scan
                    m_PATConsole.SendCommand("wpa_cli -i`findInterface` scan");

                    // read available networks
                    string ssid = m_PATConsole.SendCommand("cat /etc/wpa_supplicant.conf | grep \"^ssid\" | awk -F= '{printf $2}'").Trim('"');
                    // Only the first non-empty line is kept, so only the first ssid in the file is
                    // compared when marking a network hidden.
                    ssid = ssid.Split('\r', '\n').Where((s) => s.Length != 0).FirstOrDefault<string>();

                    // The same applies to scan_ssid; a value of "1" marks that first network as
                    // hidden.
                    string hidden = m_PATConsole.SendCommand("cat /etc/wpa_supplicant.conf | grep \"^scan_ssid\" | awk -F= '{printf $2}'").Trim('"');
                    hidden = hidden.Split('\r', '\n').Where((s) => s.Length != 0).FirstOrDefault<string>();

                    // grep -v drops the header line of the scan_results table.
                    string rawNetworks = m_PATConsole.SendCommand("wpa_cli -i`findInterface` scan_results | grep -v \"bssid / frequency\"");

					string[] networks = rawNetworks.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string network in networks)
                    {
                        // Each scan_results row is tab-separated as bssid, frequency, signal,
                        // flags and ssid, and rows with fewer than five fields are skipped.
                        // Example: "aa:bb:cc:dd:ee:ff\t2437\t-52\t[WPA2-PSK-CCMP][ESS]\tHome"
                        // gives Name "Home", Signal -52, Channel 6, Security WPA_WPA2 and Mode
                        // MANAGED.
                        string[] parts = network.Split('\t');
                        if (parts.Length >= 5)
                        {
                            NetworkData net = new NetworkData();
                            net.Name = parts[4];
                            net.Flags = parts[3];
                            // A signal field that isn't an integer throws, and the catch below
                            // then ends the whole scan.
                            net.Signal = Int32.Parse(parts[2]);
                            net.Channel = ConvertFrequencyToChannel(parts[1]);
                            net.BSSID = parts[0];

                            net.Security = WIFI_SECURITY.NONE;
                            // EAP is tested first because EAP flags such as [WPA2-EAP-CCMP] also
                            // contain "WPA". Flags with none of the three tokens mean an open
                            // network.
                            if (net.Flags.Contains("EAP"))
                                net.Security = WIFI_SECURITY.WPA_EAP;
                            else if (net.Flags.Contains("WPA"))
                                net.Security = WIFI_SECURITY.WPA_WPA2;
                            else if (net.Flags.Contains("WEP"))
                                net.Security = WIFI_SECURITY.WEP;

                            net.Mode = WIFI_MODE.MANAGED;
                            // [IBSS] in the flags marks an ad-hoc cell.
                            if (net.Flags.Contains("[IBSS]"))
                                net.Mode = WIFI_MODE.ADHOC;

                            // Hidden is set only when the file's first network has scan_ssid=1 and
                            // the same name as this row.
                            if (hidden == "1" && ssid == net.Name)
                            {
                            	net.Hidden = true;
                            }

                            // IsKnown is taken from the supplicant entries already read, and rows
                            // with an empty ssid are not added.
                            net.IsKnown = IsNetworkKnown(net.Name);
                            if (net.Name != string.Empty)
                                dispatcher.Invoke(() => AvailableNetworks.Add(net));
                        }
                    }

                    // The 3000 ms timeout used during the scan is set back to 500 ms before the
                    // port closes.
                    m_PATConsole.ReadTimeout = 500;
                    m_PATConsole.Close();

                    // Known networks absent from the scan are appended with IsKnown set and with
                    // only the name, hidden flag, mode and security filled in.
                    foreach (WPASupplicantNetworkData wpaNet in WPASupplicantNetworks)
                    {
                        // The ssid is copied into a local before the lambda captures it.
                        string ssid_thread_value = wpaNet.ssid;
                        if (!AvailableNetworks.Any((net) => { return net.Name == ssid_thread_value; }))
                        {
                            NetworkData knownNet = new NetworkData();
                            knownNet.Name = wpaNet.ssid;
                            knownNet.IsKnown = true;
                            knownNet.Hidden = wpaNet.scan_ssid == "1";
                            knownNet.Mode = wpaNet.mode == "1" ? WIFI_MODE.ADHOC : WIFI_MODE.MANAGED;
                            // Security is inferred from key_mgmt. WPA-EAP is tested before the
                            // broader WPA prefix, and NONE counts as WEP only when a wep_key0
                            // value was read. Example: key_mgmt "WPA-PSK" gives WPA_WPA2; mode "1"
                            // means ad-hoc.
                            if (wpaNet.key_mgmt.StartsWith("WPA-EAP"))
                                knownNet.Security = WIFI_SECURITY.WPA_EAP;
                            else if (wpaNet.key_mgmt.StartsWith("WPA"))
                                knownNet.Security = WIFI_SECURITY.WPA_WPA2;
                            else if (wpaNet.key_mgmt.StartsWith("NONE") && wpaNet.wep_key.Length > 0)
                                knownNet.Security = WIFI_SECURITY.WEP;
                            else
                                knownNet.Security = WIFI_SECURITY.NONE;

                            dispatcher.Invoke(() => AvailableNetworks.Add(knownNet));
                        }
                    }

                    Status = Resources.STATUS_READY;
                }
            }
            catch (Exception e)
            {
                Status = string.Format(Resources.STATUS_ERROR, e.Message);
                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Close();
                }
            }

            return AvailableNetworks.Count;
        }

        /// <summary>
        /// Fills IPConfig with the live address from getmyip, the interface MAC address in upper
        /// case, and the configured address, netmask and method from /etc/pat.ifconfig.
        /// </summary>
        public void ReadIPConfigInfo()
        {
            Status = Resources.STATUS_READ_IPCONFIG;

            try
            {
                if (!m_PATConsole.IsOpen)
                {
                    m_PATConsole.Open();
                }

                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Flush();

                    // flush the aruba prompt that we may have sent
                    m_PATConsole.SendCommandNoParse(""); // interrupt any existing commands

                    IPConfig.CurrentIPAddress = m_PATConsole.SendCommand("getmyip `findInterface`");
                    // The reply may contain line breaks, so the first non-empty line is taken as
                    // the value; an empty reply gives null.
                    IPConfig.CurrentIPAddress = IPConfig.CurrentIPAddress.Split('\r', '\n').Where((s) => s.Length != 0).FirstOrDefault<string>();

                    string macAddress = m_PATConsole.SendCommand("cat /sys/class/net/`findInterface`/address");
                    // An empty MAC reply leaves the previous MACAddress in place.
                    if (macAddress != string.Empty)
                        IPConfig.MACAddress = macAddress.Split('\r', '\n').Where((s) => s.Length != 0).FirstOrDefault<string>().ToUpper();

                    // awk printf adds no trailing newline, and stderr is discarded, so a missing
                    // file yields empty values.
                    IPConfig.IPAddress = m_PATConsole.SendCommand("cat /etc/pat.ifconfig 2>/dev/null | grep ipaddr | awk '{ printf $2 }'");
                    IPConfig.NetMask = m_PATConsole.SendCommand("cat /etc/pat.ifconfig 2>/dev/null | grep netmask | awk '{ printf $2 }'");
                    string strIPMethod = m_PATConsole.SendCommand("cat /etc/pat.ifconfig 2>/dev/null | grep type | awk '{ printf $2 }'");
                    // Any type other than "static" or "local", including an empty reply from a
                    // missing file, is treated as DYNAMIC. WriteIPConfigInfo writes these same
                    // words.
                    if (strIPMethod == "static")
                        IPConfig.IPMethod = IP_METHOD.STATIC;
                    else if (strIPMethod == "local")
                        IPConfig.IPMethod = IP_METHOD.LOCAL;
                    else
                        IPConfig.IPMethod = IP_METHOD.DYNAMIC;

                    m_PATConsole.Close();
                }

                Status = Resources.STATUS_READY;
            }
            catch (Exception e)
            {
                Status = string.Format(Resources.STATUS_ERROR, e.Message);
                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Close();
                }
            }
        }

        /// <summary>
        /// Parses /etc/wpa_supplicant.conf into WPASupplicantNetworks, refreshes the IsKnown flags
        /// on AvailableNetworks, and reads the current connection state from wpa_cli status.
        /// </summary>
        public void ReadWPASupplicantNetwork()
        {
            Status = Resources.STATUS_READ_WPA;

            try
            {
                if (!m_PATConsole.IsOpen)
                {
                    m_PATConsole.Open();
                }

                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Flush();

                    // flush the aruba prompt that we may have sent
                    m_PATConsole.SendCommandNoParse(""); // interrupt any existing commands

                    string strSupplicantConfig = m_PATConsole.SendCommand("cat /etc/wpa_supplicant.conf");

                    // The list is rebuilt from scratch. Every scanned network is first marked
                    // unknown, so only names still present in the file are marked known again
                    // below.
                    WPASupplicantNetworks.Clear();

                    foreach(NetworkData network in AvailableNetworks)
                        network.IsKnown = false;

                    // Both CRLF and LF line endings are accepted, and blank lines are dropped.
                    string[] rawArray = strSupplicantConfig.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < rawArray.Length; i++)
                    {
                        string networkLine = rawArray[i];
                        // The match is case-insensitive. Each such line starts a block that the
                        // inner loop reads up to its closing "}".
                        if (networkLine.StartsWith("network=", true, null))
                        {
                            WPASupplicantNetworkData wpaNet = new WPASupplicantNetworkData();
                            do
                            {
                                // The index is advanced inside the block, so the outer loop
                                // resumes after the closing brace.
                                networkLine = rawArray[++i];
                                // Splitting at the first '=' only keeps values that contain '='
                                // intact. Example: psk="a=b" gives the key psk and the value "a=b"
                                // with its quotes. Keys are matched exactly, so an indented line
                                // such as "\tssid=x" matches none of them; the file written by
                                // WriteWPASupplicantNetwork has no indentation. Unrecognised keys
                                // are ignored.
                                string[] parts = networkLine.Split(new[] { '=' }, 2);
                                // The closing brace commits the entry and marks matching scanned
                                // networks as known. Only ssid is unquoted here; other values keep
                                // their quotes and are trimmed where they are used.
                                if (networkLine.StartsWith("}"))
                                {
                                    WPASupplicantNetworks.Add(wpaNet);

                                    foreach (NetworkData network in AvailableNetworks)
                                    {
                                        if (network.Name == wpaNet.ssid)
                                        {
                                            network.IsKnown = true;
                                        }
                                    }
                                    break;
                                }
                                else if (parts.Length > 1 && parts[0] == "ssid")
                                    wpaNet.ssid = parts[1].Trim('"');
                                else if (parts.Length > 1 && parts[0] == "proto")
                                    wpaNet.proto = parts[1];
                                else if (parts.Length > 1 && parts[0] == "key_mgmt")
                                    wpaNet.key_mgmt = parts[1];
                                else if (parts.Length > 1 && parts[0] == "psk")
                                    wpaNet.psk = parts[1];
                                else if (parts.Length > 1 && parts[0] == "wep_key0")
                                    wpaNet.wep_key = parts[1];
                                else if (parts.Length > 1 && parts[0] == "scan_ssid")
                                    wpaNet.scan_ssid = parts[1];
                                else if (parts.Length > 1 && parts[0] == "mode")
                                    wpaNet.mode = parts[1];
                                else if (parts.Length > 1 && parts[0] == "eap")
                                    wpaNet.eap = parts[1];
                                else if (parts.Length > 1 && parts[0] == "identity")
                                    wpaNet.identity = parts[1];
                                else if (parts.Length > 1 && parts[0] == "password")
                                    wpaNet.password = parts[1];
                                else if (parts.Length > 1 && parts[0] == "private_key")
                                    wpaNet.private_key = parts[1];
                                else if (parts.Length > 1 && parts[0] == "private_key_passwd")
                                    wpaNet.private_key_passwd = parts[1];
                                else if (parts.Length > 1 && parts[0] == "ca_cert")
                                    wpaNet.ca_cert = parts[1];
                                else if (parts.Length > 1 && parts[0] == "client_cert")
                                    wpaNet.client_cert = parts[1];

                            } while (i < rawArray.Length);
                        }
                    }

                    // The interface status supplies the connected ssid. A wpa_state of COMPLETED
                    // is the wpa_supplicant state for a finished association, and any other state
                    // counts as not connected.
                    string strConnectedSSID = m_PATConsole.SendCommand("wpa_cli -i `findInterface` status | grep \"^ssid\"  | awk -F= '{printf $2}'");
                    strConnectedSSID = strConnectedSSID.Split('\r', '\n').Where((s) => s.Length != 0).FirstOrDefault<string>();

                    string strWPASupplicantConnected = m_PATConsole.SendCommand("wpa_cli status | grep wpa_state | awk -F= '{printf $2}'");
                    strWPASupplicantConnected = strWPASupplicantConnected.Split('\r', '\n').Where((s) => s.Length != 0).FirstOrDefault<string>();

                    WPASupplicantIsConnected = (strWPASupplicantConnected == "COMPLETED");
                    WPASupplicantConnectedSSID = strConnectedSSID;

                    m_PATConsole.Close();
                }

                Status = Resources.STATUS_READY;
            }
            catch (Exception e)
            {
                Status = string.Format(Resources.STATUS_ERROR, e.Message);
                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Close();
                }
            }
        }

        /// <summary>
        /// A lighter refresh of only the connection state and the current IP address, leaving the
        /// network lists, certificates and the rest of IPConfig untouched.
        /// </summary>
        public void ReadNetworkStatus()
        {
            Status = Resources.STATUS_READ_WPA;

            try
            {
                if (!m_PATConsole.IsOpen)
                {
                    m_PATConsole.Open();
                }

                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Flush();

                    // flush the aruba prompt that we may have sent
                    m_PATConsole.SendCommandNoParse(""); // interrupt any existing commands

                    string strConnectedSSID = m_PATConsole.SendCommand("wpa_cli -i `findInterface` status | grep \"^ssid\"  | awk -F= '{printf $2}'");
                    strConnectedSSID = strConnectedSSID.Split('\r', '\n').Where((s) => s.Length != 0).FirstOrDefault<string>();

                    string strWPASupplicantConnected = m_PATConsole.SendCommand("wpa_cli status | grep wpa_state | awk -F= '{printf $2}'");
                    strWPASupplicantConnected = strWPASupplicantConnected.Split('\r', '\n').Where((s) => s.Length != 0).FirstOrDefault<string>();

                    WPASupplicantIsConnected = (strWPASupplicantConnected == "COMPLETED");
                    WPASupplicantConnectedSSID = strConnectedSSID;

                    IPConfig.CurrentIPAddress = m_PATConsole.SendCommand("getmyip `findInterface`");
                    IPConfig.CurrentIPAddress = IPConfig.CurrentIPAddress.Split('\r', '\n').Where((s) => s.Length != 0).FirstOrDefault<string>();

                    m_PATConsole.Close();
                }

                Status = Resources.STATUS_READY;
            }
            catch (Exception e)
            {
                Status = string.Format(Resources.STATUS_ERROR, e.Message);
                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Close();
                }
            }
        }

        /// <summary>
        /// Reads the serial number and the PatName and Discovery settings from /etc/patSensor.conf,
        /// then returns the serial number. On any exception the serial number is cleared and an
        /// empty string is returned.
        /// </summary>
        public string ReadPATSerialNumber()
        {
            Status = Resources.STATUS_READ_PAT;

            try
            {
                if (!m_PATConsole.IsOpen)
                {
                    m_PATConsole.Open();
                }

                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Flush();

                    // flush the aruba prompt that we may have sent
                    m_PATConsole.SendCommandNoParse(""); // interrupt any existing commands

                    PATSerialNumber = m_PATConsole.SendCommand("cat etc/patsn");
                    PATSerialNumber = PATSerialNumber.Split('\r', '\n').Where((s) => s.Length != 0).FirstOrDefault<string>();

                    // grep anchors on the key at line start, and cut keeps only the field between
                    // the first and second '='.
                    PATFriendlyName = m_PATConsole.SendCommand("grep -e '^PatName\\s*=' /etc/patSensor.conf | cut -d'=' -f2");
                    PATFriendlyName = PATFriendlyName.Split('\r', '\n').Where((s) => s.Length != 0).FirstOrDefault<string>();

                    string strDiscovery = m_PATConsole.SendCommand("grep -e '^Discovery\\s*=' /etc/patSensor.conf | cut -d'=' -f2");
                    strDiscovery = strDiscovery.Split('\r', '\n').Where((s) => s.Length != 0).FirstOrDefault<string>();
                    // Only an exact "UDP" selects UDP; any other value gives SSDP.
                    DiscoveryMode = strDiscovery.CompareTo("UDP") == 0 ? DISCOVERY_MODE.UDP : DISCOVERY_MODE.SSDP;

                    m_PATConsole.Close();
                }

                Status = Resources.STATUS_READY;
            }
            catch (Exception e)
            {
                PATSerialNumber = string.Empty;
                Status = string.Format(Resources.STATUS_ERROR, e.Message);
                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Close();
                }
            }

            return PATSerialNumber;
        }

        /// <summary>
        /// Lists the file names in /mnt/flash/config/certs. The old list is emptied first, so it
        /// stays empty when the read fails.
        /// </summary>
        public void ReadCertificates()
        {
            Status = Resources.STATUS_READ_CERTIFICATES;

            Dispatcher dispatcher = Application.Current.Dispatcher;
            dispatcher.Invoke(() => Certificates.Clear());
            
            try
            {
                if (!m_PATConsole.IsOpen)
                {
                    m_PATConsole.Open();
                }

                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Flush();

                    // flush the aruba prompt that we may have sent
                    m_PATConsole.SendCommandNoParse(""); // interrupt any existing commands

                    // The && test skips ls when the directory is missing. -1 gives one name per
                    // line, and --color=never keeps terminal colour codes out of the names.
                    string strFileList = m_PATConsole.SendCommand("[ -d /mnt/flash/config/certs ] && ls -1 --color=never /mnt/flash/config/certs");
                    string[] resultArray = strFileList.Split(new char[]{'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
                    // The collection is replaced rather than filled, so a single Certificates
                    // property change is raised.
                    dispatcher.Invoke(() => Certificates = new ObservableCollection<string>(resultArray));

                    m_PATConsole.Close();
                }

                Status = Resources.STATUS_READY;
            }
            catch (Exception e)
            {
                // On error, the list is left empty.
                dispatcher.Invoke(() => Certificates.Clear());
                Status = string.Format(Resources.STATUS_ERROR, e.Message);
                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Close();
                }
            }
        }

        /// <summary>
        /// Deletes each named file from the certificate directory, then reloads Certificates from a
        /// fresh listing.
        /// </summary>
        public void RemoveCertificates(string[] certificates)
        {
            Status = Resources.STATUS_REMOVING_CERTIFICATES;

            Dispatcher dispatcher = Application.Current.Dispatcher;

            try
            {
                if (!m_PATConsole.IsOpen)
                {
                    m_PATConsole.Open();
                }

                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Flush();

                    // flush the aruba prompt that we may have sent
                    m_PATConsole.SendCommandNoParse(""); // interrupt any existing commands

                    foreach (string cert in certificates)
                    {
                        // Each name is wrapped in single quotes, and any embedded quote becomes
                        // '\'' (close, escaped quote, reopen). Example: a'b.pem gives rm
                        // '/mnt/flash/config/certs/a'\''b.pem'.
                        string strCmd = string.Format("rm '/mnt/flash/config/certs/{0}'", cert.Replace("'", "'\\''"));
                        m_PATConsole.SendCommand(strCmd);
                    }

                    // Reloading from the device, rather than removing the names locally, keeps the
                    // list matching what actually remains.
                    string strFileList = m_PATConsole.SendCommand("[ -d /mnt/flash/config/certs ] && ls -1 --color=never /mnt/flash/config/certs");
                    string[] resultArray = strFileList.Split(new char[]{'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
                    dispatcher.Invoke(() => Certificates = new ObservableCollection<string>(resultArray));

                    m_PATConsole.Close();
                }

                Status = Resources.STATUS_READY;
            }
            catch (Exception e)
            {
                Status = string.Format(Resources.STATUS_ERROR, e.Message);
                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Close();
                }
            }
        }

        /// <summary>
        /// Uploads a local certificate file over the same serial line with a FileTransfer object,
        /// then moves it into the certificate directory on the device. Only the file-name part of
        /// the local path is used on the device side.
        /// </summary>
        public void InstallCertificate(string fullPathToUpload, FileTransfer.FileInfoDelegate onFileInfoDelegate)
        {
            Status = Resources.STATUS_INSTALLING_CERTIFICATES;

            FileTransfer ftFileTransfer = null;
            string fileName = Path.GetFileName(fullPathToUpload); //strip directories

            try
            {
                // The console port is closed first because the transfer object opens the same COM
                // port number itself.
                m_PATConsole.Close();
                // The port number is parsed by removing "COM" from the port name. Example: "COM7"
                // gives 7. A name that leaves no number throws, and the error is reported through
                // Status.
                int iPort = Int32.Parse(m_PATConsole.ComPort.Replace("COM", ""));
                ftFileTransfer = new FileTransfer(iPort, null);

                ftFileTransfer.CommPort = iPort;
                ftFileTransfer.PortOpen = true;
                ftFileTransfer.OnFileInfo = onFileInfoDelegate; 
                ftFileTransfer.Protocol = SYRAVIO.Comm.Protocol.FbZModExMY; 
                ftFileTransfer.FileName = fullPathToUpload; 
                ftFileTransfer.FileTransmit = true;

                // wait for the file to be "queued" up for download on the aruba device
                // this is detected by the status of the comStatus
                DateTime dtTimeout = DateTime.Now + new TimeSpan(0, 0, 30);     //timeout in 30 seconds
                // Polls every 100 ms for up to 30 seconds until the transfer reports the expected
                // status string. On timeout, JobProcessing is turned off and the loop ends without
                // raising an error, so the steps below still run.
                while (ftFileTransfer.m_comStatus != "acQUEUFIN")
                {
                    if (DateTime.Now > dtTimeout)
                    {
                        ftFileTransfer.JobProcessing = false;
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }

                // Transmission is stopped before the move command is sent.
                ftFileTransfer.FileTransmit = false;
                ftFileTransfer.JobProcessing = false;

                //wait for file transfer to completely finish
                while (ftFileTransfer.JobProcessing == true)
                {
                    System.Threading.Thread.Sleep(100);     //make sure the fileTransfer thread is totally finished 
                }

                //NOW TRANSFER THE FILE TO flash (file now in /tmp/)
                ftFileTransfer.OutputString = string.Format("mkdir /mnt/flash/config/certs/; mv '{0}' /mnt/flash/config/certs/\r\n", fileName.Replace("'", "'\\''")); 

                // By this point the move command has been written to the device shell. It moves
                // the file by its bare name, so the name resolves against the shell's current
                // directory. The transfer port is then closed and its callback detached.
                ftFileTransfer.PortOpen = false;
                ftFileTransfer.OnFileInfo = null;
                ftFileTransfer = null; //recycle

                // ReadCertificates opens the console port again and refreshes the list, so the
                // installed file shows up there.
                ReadCertificates();

                Status = Resources.STATUS_READY;
            }
            catch (Exception e)
            {
                Status = string.Format(Resources.STATUS_ERROR, e.Message);
                // Only the transfer's own port is closed here; the console port stays closed until
                // the next operation opens it.
                if (ftFileTransfer != null)
                {
                    ftFileTransfer.JobProcessing = false;
                    ftFileTransfer.PortOpen = false;
                }
            }
        }

        /// <summary>
        /// Reads the stored code from /mnt/flash/config/country_code. A missing file, an empty
        /// reply or an exception leaves the result as US. Whatever value results is stored in
        /// RegionCode after the try/catch.
        /// </summary>
        public WIFI_REGION_CODE ReadRegionCode()
        {
            Status = Resources.STATUS_READ_REGION_CODE;
            WIFI_REGION_CODE eCode = WIFI_REGION_CODE.US;

            try
            {
                if (!m_PATConsole.IsOpen)
                {
                    m_PATConsole.Open();
                }

                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Flush();

                    // flush the aruba prompt that we may have sent
                    m_PATConsole.SendCommandNoParse(""); // interrupt any existing commands

                    string strResult = m_PATConsole.SendCommand("[ -f /mnt/flash/config/country_code ] && cat /mnt/flash/config/country_code");
                    strResult = strResult.Split('\r', '\n').Where((s) => s.Length != 0).FirstOrDefault<string>();

                    // Int32Converter accepts the "0x" hex form that WriteRegionCode writes.
                    // Example: a stored 0x10 gives the enum value 16. The number is cast without
                    // checking that such a member exists.
                    if (strResult != null && strResult.Length > 0)
                        eCode = (WIFI_REGION_CODE)new Int32Converter().ConvertFromString(strResult);

                    m_PATConsole.Close();
                }

                Status = Resources.STATUS_READY;
            }
            catch (Exception e)
            {
                eCode = WIFI_REGION_CODE.US;
                Status = string.Format(Resources.STATUS_ERROR, e.Message);
                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Close();
                }
            }

            RegionCode = eCode;

            return eCode;
        }

        /// <summary>
        /// Saves RegionCode to the country_code file as hex. For the six regions in the switch, it
        /// also applies a two-letter country code to the wireless interface with iwpriv.
        /// </summary>
        public void WriteRegionCode()
        {
            Status = Resources.STATUS_WRITE_REGION_CODE;

            try
            {
                if (!m_PATConsole.IsOpen)
                {
                    m_PATConsole.Open();
                }

                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Flush();

                    // flush the aruba prompt that we may have sent
                    m_PATConsole.SendCommandNoParse(""); // interrupt any existing commands

                    // printf "0x%X" writes the enum's integer value in hex. Example: a value of 16
                    // is stored as 0x10, which ReadRegionCode parses back.
                    string strWrite = "printf \"0x%X\" " + (int)RegionCode + " > /mnt/flash/config/country_code\r\n";
                    m_PATConsole.SendCommandNoWait(strWrite);

                    string strTag = string.Empty;
                    switch (RegionCode)
                    {
                        case WIFI_REGION_CODE.US: strTag = "US"; break;
                        case WIFI_REGION_CODE.CANADA: strTag = "CA"; break;
                        case WIFI_REGION_CODE.EUROPE: strTag = "EU"; break;
                        case WIFI_REGION_CODE.SPAIN: strTag = "SP"; break;
                        case WIFI_REGION_CODE.FRANCE: strTag = "FR"; break;
                        case WIFI_REGION_CODE.JAPAN: strTag = "JA"; break;
                    }
                    // A region missing from the switch still has its file written but gets no
                    // iwpriv call.
                    if (strTag.Length > 0)
                    {
                        strWrite = "iwpriv `findInterface` setCtryCode " + strTag;
                        m_PATConsole.SendCommandNoWait(strWrite);
                    }
                }

                Status = Resources.STATUS_READY;
            }
            catch (Exception e)
            {
                Status = string.Format(Resources.STATUS_ERROR, e.Message);
            }

            // The port is closed after the try/catch, so it also closes after an exception.
            if (m_PATConsole.IsOpen)
            {
                m_PATConsole.Close();
            }
        }

        /// <summary>
        /// Writes the discovery setting through patClient, tells simpleNotifier and
        /// simpleBroadcaster to quit, and then starts configure_wifi.
        /// </summary>
        public void WriteDiscoveryMode()
        {
            Status = Resources.STATUS_WRITE_DISCOVERY_METHOD;

            try
            {
                if (!m_PATConsole.IsOpen)
                {
                    m_PATConsole.Open();
                }

                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Flush();

                    // flush the aruba prompt that we may have sent
                    m_PATConsole.SendCommandNoParse(""); // interrupt any existing commands

                    string discoveryMech = DiscoveryMode == DISCOVERY_MODE.UDP ? "UDP" : "SSDP";
                    // discoveryMech is only ever "UDP" or "SSDP", so the XML contains no single
                    // quote that could end the quoted echo argument.
                    string configurationXML = string.Format("<ConfigurationSettings><Category name=\"General\"><Setting name=\"Discovery\">{0}</Setting></Category></ConfigurationSettings>", discoveryMech);
                    string strWrite = "echo '" + configurationXML + "' | patClient -S -w";

                    m_PATConsole.SendCommand(strWrite);
                    m_PATConsole.SendCommand("simpleNotifier -m QUIT");
                    m_PATConsole.SendCommand("simpleBroadcaster -m QUIT");
                    // The trailing & runs configure_wifi in the background of the device shell.
                    m_PATConsole.SendCommandNoWait("configure_wifi&");
                }

                Status = Resources.STATUS_READY;
            }
            catch (Exception e)
            {
                Status = string.Format(Resources.STATUS_ERROR, e.Message);
            }

            if (m_PATConsole.IsOpen)
            {
                m_PATConsole.Close();
            }
        }

        /// <summary>
        /// Maps a 2.4 GHz frequency in MHz to its channel using upper bounds 5 MHz apart, from 2412
        /// (channel 1) to 2472 (channel 13), with anything up to 2484 as channel 14. Values at or
        /// below 2412 give 1, and values above 2484, such as 5 GHz frequencies, give 0. Example:
        /// 2437 fails every test up to 2432 and gives 6; 2440 gives 7.
        /// </summary>
        private int ConvertFrequencyToChannel(string freq)
        {
            int iChannel = 0;

            // Int16.Parse throws on non-numeric text or on values above 32767, and the caller's
            // catch then ends the scan.
            int iFreq = Int16.Parse(freq);
            if (iFreq <= 2412)
                iChannel = 1;
            else
                if (iFreq <= 2417)
                    iChannel = 2;
                else
                    if (iFreq <= 2422)
                        iChannel = 3;
                    else
                        if (iFreq <= 2427)
                            iChannel = 4;
                        else
                            if (iFreq <= 2432)
                                iChannel = 5;
                            else
                                if (iFreq <= 2437)
                                    iChannel = 6;
                                else
                                    if (iFreq <= 2442)
                                        iChannel = 7;
                                    else
                                        if (iFreq <= 2447)
                                            iChannel = 8;
                                        else
                                            if (iFreq <= 2452)
                                                iChannel = 9;
                                            else
                                                if (iFreq <= 2457)
                                                    iChannel = 10;
                                                else
                                                    if (iFreq <= 2462)
                                                        iChannel = 11;
                                                    else
                                                        if (iFreq <= 2467)
                                                            iChannel = 12;
                                                        else
                                                            if (iFreq <= 2472)
                                                                iChannel = 13;
                                                            else
                                                                if (iFreq <= 2484)
                                                                    iChannel = 14;

            return iChannel;
        }

        /// <summary>
        /// Deletes the persistent supplicant, IP, certificate and country-code files under
        /// /mnt/flash/config, reboots the device, and clears the matching local state.
        /// </summary>
        public void ResetFactoryDefaults()
        {
            Status = Resources.STATUS_RESET_DEFAULTS;

            try
            {
                if (!m_PATConsole.IsOpen)
                {
                    m_PATConsole.Open();
                }

                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Flush();

                    // flush the aruba prompt that we may have sent
                    m_PATConsole.SendCommandNoParse(""); // interrupt any existing commands

                    // rm -rf on certs removes the whole directory, which InstallCertificate
                    // recreates with mkdir.
                    m_PATConsole.SendCommand("rm -rf /mnt/flash/config/wpa_supplicant.conf");
                    m_PATConsole.SendCommand("rm -rf /mnt/flash/config/pat.ifconfig");
                    m_PATConsole.SendCommand("rm -rf /mnt/flash/config/certs");
                    m_PATConsole.SendCommand("rm -rf /mnt/flash/config/country_code");
                    m_PATConsole.SendCommandNoWait("reboot");

                    Status = Resources.STATUS_REBOOTING;
                    // Local lists and connection state are cleared once reboot has been sent, so
                    // no old settings are shown until the next read.
                    WPASupplicantNetworks.Clear();
                    WPASupplicantConnectedSSID = string.Empty;
                    WPASupplicantIsConnected = false;
                    IPConfig.Clear(); 

                    m_PATConsole.Close();
                }
            }
            catch (Exception e)
            {
                Status = string.Format(Resources.STATUS_ERROR, e.Message);
            }

            if (m_PATConsole.IsOpen)
            {
                m_PATConsole.Close();
            }
        }

        /// <summary>
        /// Escapes a value for a printf format that sits inside a double-quoted shell argument. The
        /// shell removes one level of escaping and printf removes another. Null becomes an empty
        /// string.
        /// </summary>
        private string EscapeStringForPrintf(string inputString)
        {
            if (inputString == null)
                return string.Empty;

            string outString = inputString;

            // Backslashes are handled first, so the backslashes added by the later replacements
            // are not doubled. One backslash becomes four; the shell reduces them to two and
            // printf to one.
            outString = outString.Replace("\\", "\\\\\\\\");
            // $ and ` are escaped so that, inside double quotes, the shell neither expands
            // variables nor runs command substitution.
            outString = outString.Replace("$", "\\$");
            outString = outString.Replace("'", "\\'");
            outString = outString.Replace("`", "\\`");
            // A double quote becomes \\\", which the shell turns into \" and printf prints as a
            // plain ". Example: my"net ends up in the file as my"net.
            outString = outString.Replace("\"", "\\\\\\\"");
            // % is doubled so printf prints it literally instead of reading it as a conversion.
            // Example: 50% becomes 50%%.
            outString = outString.Replace("%", "%%");

            return outString;
        }

        /// <summary>
        /// Rebuilds the whole supplicant file: the header, then the new network's block when one is
        /// given, then the remaining supplicant entries except those with the new network's ssid,
        /// which the new block replaces. The file is written with printf, wpa_supplicant is
        /// reloaded, and the file is copied to flash when reconfigure answers OK. Called with null
        /// network and credentials, it writes only the existing entries.
        /// </summary>
        public void WriteWPASupplicantNetwork(NetworkData network, CredentialsData credentials)
        {
            Status = Resources.STATUS_WRITE_WPA;

            // The file always starts with ctrl_interface, which names the socket directory that
            // wpa_cli uses.
            string wpa_config = "ctrl_interface=/var/run/wpa_supplicant\n\n";

            if (network != null && network.Name != string.Empty)
            {
                // ap_scan=2 is added for ad-hoc networks. It is a global line, so it comes before
                // any network block.
                if(network.Mode == WIFI_MODE.ADHOC)
                    wpa_config += "ap_scan=2\n";

                switch (network.Security)
                {
                    case WIFI_SECURITY.WPA_EAP:
                        string proto = "WPA";
                        // Flags containing "[WPA2" select proto WPA2; otherwise proto is WPA.
                        if (network.Flags.IndexOf("[WPA2") != -1)
                            proto = "WPA2";

                        string strCertPath = "/mnt/flash/config/certs/";
                        try
                        {// EAP_PEAP
                            // Missing optional credential fields are set to empty strings so the
                            // Length tests below can decide which lines to write. This changes the
                            // caller's CredentialsData object. Identity is always written.
                            if (credentials.Password == null)
                                credentials.Password = string.Empty;
                            if (credentials.PrivateKey == null)
                                credentials.PrivateKey = string.Empty;
                            if (credentials.PrivateKeyPassword == null)
                                credentials.PrivateKeyPassword = string.Empty;
                            if (credentials.CACertificate == null)
                                credentials.CACertificate = string.Empty;
                            if (credentials.ClientCertificate == null)
                                credentials.ClientCertificate = string.Empty;

                            // Key and certificate names get the certificate directory prefix back,
                            // reversing GetKnownCredentialsForNetwork. Example: CACertificate
                            // "ca.pem" becomes ca_cert="/mnt/flash/config/certs/ca.pem" in the
                            // file. Quoted values use \" so the shell leaves a plain quote.
                            wpa_config += "network={\n" +
                                "mode=" + (network.Mode == WIFI_MODE.ADHOC ? "1\n" : "0\n") +
                                "scan_ssid=" + (network.Hidden ? "1\n" : "0\n") +
                                "ssid=\\\"" + EscapeStringForPrintf(network.Name) + "\\\"\n" +
                                "proto=" + proto + "\n" +
                                "key_mgmt=WPA-EAP\n" +
                                "pairwise=CCMP TKIP\n" +
                                "group=CCMP TKIP\n" +
                                "identity=\\\"" + EscapeStringForPrintf(credentials.Identity) + "\\\"\n" +
                                (credentials.Password.Length == 0 ? "" : "password=\\\"" + EscapeStringForPrintf(credentials.Password) + "\\\"\n") +
                                (credentials.PrivateKey.Length == 0 ? "" : "private_key=\\\"" + strCertPath + EscapeStringForPrintf(credentials.PrivateKey) + "\\\"\n") +
                                (credentials.PrivateKeyPassword.Length == 0 ? "" : "private_key_passwd=\\\"" + EscapeStringForPrintf(credentials.PrivateKeyPassword) + "\\\"\n") +
                                (credentials.CACertificate.Length == 0 ? "" : "ca_cert=\\\"" + strCertPath + EscapeStringForPrintf(credentials.CACertificate) + "\\\"\n") +
                                (credentials.ClientCertificate.Length == 0 ? "" : "client_cert=\\\"" + strCertPath + EscapeStringForPrintf(credentials.ClientCertificate) + "\\\"\n") +
                                "priority=5\n}\n";

                        }
                        catch (Exception e)
                        {
                            // If building the block throws, the status records the failure, the
                            // block is left out, and the rest of the file is still written.
                            Status = string.Format("{0} {1}", Resources.TEST_FAILURE, e.Message);
                        }

                        break;
                    case WIFI_SECURITY.WPA_WPA2:
                        string proto2 = "WPA";
                        // WPA2 is chosen only when the flags show WPA2 and no "[WPA-" entry, so a
                        // mixed-mode network with both gets WPA.
                        if ((network.Flags.IndexOf("[WPA-") == -1) && network.Flags.IndexOf("[WPA2") != -1)
                            proto2 = "WPA2";

                        string pskKey = credentials.WiFiPassword;
                        int pskKeyLength = pskKey.Length;
                        string usePassPhrase = EscapeStringForPrintf(pskKey); // assume that we are not using asci
                        // A 64-character key is written bare as a hex PSK. Keys of 8 to 63
                        // characters are wrapped in \" as a passphrase, and any other length is
                        // written bare after escaping. Example: "mypassword" (10 characters) ends
                        // up as psk="mypassword".
                        switch (pskKeyLength)
                        {
                            case 64:
                                //do not use ascii-encoded data
                                usePassPhrase = EscapeStringForPrintf(pskKey);
                                break;
                            default:
                                if (pskKeyLength < 64 && pskKeyLength >= 8)
                                    usePassPhrase = "\\\"" + EscapeStringForPrintf(pskKey) + "\\\"";
                                break;
                        }
                        wpa_config += "network={\n" +
                            "mode=" + (network.Mode == WIFI_MODE.ADHOC ? "1\n" : "0\n") +
                            "scan_ssid=" + (network.Hidden ? "1\n" : "0\n") +
                            "ssid=\\\"" + EscapeStringForPrintf(network.Name) + "\\\"\n" +
                            "proto=" + proto2 + "\n" +
                            "key_mgmt=WPA-PSK\n" +
                            "pairwise=CCMP TKIP\n" +
                            "group=CCMP TKIP WEP104 WEP40\n" +
                            "psk=" + usePassPhrase + "\n" +
                            "priority=5\n}\n";
                        break;
                    case WIFI_SECURITY.WEP:
                        string wepKey = credentials.WiFiPassword;
                        int wepKeyLength = wepKey.Length;
                        string useWepKey = EscapeStringForPrintf(wepKey);
                        // Keys of length 10, 26 and 32 are written bare as hex keys, and keys of
                        // length 5, 13 and 16 are written in quotes as text keys; other lengths
                        // are written bare. The same key fills all four WEP slots.
                        switch (wepKeyLength)
                        {
                            case 32:
                            case 26:
                            case 10:
                                // ASCII-encoded data
                                useWepKey = EscapeStringForPrintf(wepKey);
                                break;
                            case 16:
                            case 13:
                            case 5:
                                // Plaintext
                                useWepKey = "\\\"" + EscapeStringForPrintf(wepKey) + "\\\"";
                                break;
                        }
                        wpa_config += "network={\n" +
                                "mode=" + (network.Mode == WIFI_MODE.ADHOC ? "1\n" : "0\n") +
                                "scan_ssid=" + (network.Hidden ? "1\n" : "0\n") +
                                "ssid=\\\"" + EscapeStringForPrintf(network.Name) + "\\\"\n" +
                                "key_mgmt=NONE\n" +
                                "wep_key0=" + useWepKey + "\n" +
                                "wep_key1=" + useWepKey + "\n" +
                                "wep_key2=" + useWepKey + "\n" +
                                "wep_key3=" + useWepKey + "\n" +
                                "priority=5\n}\n";
                        break;
                    case WIFI_SECURITY.NONE:
                        // Open networks get key_mgmt=NONE and no key lines. Every new block has
                        // priority 5.
                        wpa_config += "network={\n" +
                                "mode=" + (network.Mode == WIFI_MODE.ADHOC ? "1\n" : "0\n") +
                                "scan_ssid=" + (network.Hidden ? "1\n" : "0\n") +
                                "ssid=\\\"" + EscapeStringForPrintf(network.Name) + "\\\"\n" +
                                "key_mgmt=NONE\n" +
                                "priority=5\n}\n";
                        break;
                    default:
                        break;
                }
            }

            // Existing entries are rewritten from the parsed fields, each optional line only when
            // its value is non-empty. An entry whose ssid equals the new network's name is dropped
            // so that the new block replaces it.
            foreach (WPASupplicantNetworkData wpaNet in WPASupplicantNetworks)
            {
                if (network == null || wpaNet.ssid != network.Name)
                {
                    wpa_config += "\nnetwork={\n";
                    wpa_config += "ssid=\\\"" + EscapeStringForPrintf(wpaNet.ssid) + "\\\"\n";
                    if (wpaNet.mode.Length > 0)
                        wpa_config += "mode=" + EscapeStringForPrintf(wpaNet.mode) + "\n";
                    if (wpaNet.scan_ssid.Length > 0)
                        wpa_config += "scan_ssid=" + EscapeStringForPrintf(wpaNet.scan_ssid) + "\n";
                    if (wpaNet.proto.Length > 0)
                        wpa_config += "proto=" + EscapeStringForPrintf(wpaNet.proto) + "\n";
                    
                    if (wpaNet.psk.Length > 0)
                    {
                        // A quoted psk is a passphrase and is re-quoted with \", while an unquoted
                        // psk is a hex key and stays bare.
                        if (wpaNet.psk.Contains("\""))
                            wpa_config += "psk=\\\"" + EscapeStringForPrintf(wpaNet.psk.Trim('"')) + "\\\"\n";
                        else
                            wpa_config += "psk=" + EscapeStringForPrintf(wpaNet.psk) + "\n";
                    }

                    if (wpaNet.key_mgmt.Length > 0)
                        wpa_config += "key_mgmt=" + EscapeStringForPrintf(wpaNet.key_mgmt) + "\n";
                    if (wpaNet.wep_key.Length > 0)
                    {
                        string wepValue = EscapeStringForPrintf(wpaNet.wep_key);
                        wpa_config += "wep_key0=" + wepValue + "\nwep_key1=" + wepValue + "\nwep_key2=" + wepValue + "\nwep_key3=" + wepValue + "\n";
                    }
                    if (wpaNet.identity.Length > 0)
                        wpa_config += "identity=\\\"" + EscapeStringForPrintf(wpaNet.identity.Trim('"')) + "\\\"\n";
                    if (wpaNet.password.Length > 0)
                        wpa_config += "password=\\\"" + EscapeStringForPrintf(wpaNet.password.Trim('"')) + "\\\"\n";
                    // Stored key and certificate paths already carry their directory from the
                    // file, so no prefix is added here.
                    if (wpaNet.private_key.Length > 0)
                        wpa_config += "private_key=\\\"" + EscapeStringForPrintf(wpaNet.private_key.Trim('"')) + "\\\"\n";
                    if (wpaNet.private_key_passwd.Length > 0)
                        wpa_config += "private_key_passwd=\\\"" + EscapeStringForPrintf(wpaNet.private_key_passwd.Trim('"')) + "\\\"\n";
                    if (wpaNet.ca_cert.Length > 0)
                        wpa_config += "ca_cert=\\\"" + EscapeStringForPrintf(wpaNet.ca_cert.Trim('"')) + "\\\"\n";
                    if (wpaNet.client_cert.Length > 0)
                        wpa_config += "client_cert=\\\"" + EscapeStringForPrintf(wpaNet.client_cert.Trim('"')) + "\\\"\n";

                    // The parser doesn't keep cipher lines, so they are regenerated for any entry
                    // whose proto starts with WPA.
                    if (wpaNet.proto.StartsWith("WPA"))
                        wpa_config += "pairwise=CCMP TKIP\ngroup=CCMP TKIP WEP104 WEP40\n";

                    wpa_config += "priority=5\n}\n";
                }
            }

            try
            {
                if (!m_PATConsole.IsOpen)
                {
                    m_PATConsole.Open();
                }

                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Flush();

                    // flush the aruba prompt that we may have sent
                    m_PATConsole.SendCommandNoParse(""); // interrupt any existing commands

                    // The whole config goes inside one double-quoted printf argument, which is why
                    // every value above passes through EscapeStringForPrintf. The real newline
                    // characters in the string become the file's line breaks.
                    string strCmd = "printf \"" + wpa_config + "\" > /etc/wpa_supplicant.conf";
                    m_PATConsole.SendCommand(strCmd);

                    // The timeout is raised to 5000 ms for the disconnect, reconfigure and
                    // reconnect commands below.
                    m_PATConsole.ReadTimeout = 5000; // wait for a long time while we are doing wifi ops

                    m_PATConsole.SendCommand("wpa_cli -i `findInterface` disconnect");
                    // iwconfig switches the interface mode only when a network was given; on
                    // removal the mode is left as it is.
                    if (network != null)
                        m_PATConsole.SendCommand("iwconfig `findInterface` mode " + (network.Mode == WIFI_MODE.ADHOC ? "Ad-Hoc" : "Managed"));

                    // select_network 0 picks the first block in the file, which is the new network
                    // when one was given.
                    string strResult = m_PATConsole.SendCommand("wpa_cli -i `findInterface` reconfigure");
                    
                    // select the network right after reconfigure so that with hidden ssid's
                    // reconnecting takes much less time, about 2 seconds instead of 15 seconds
                    m_PATConsole.SendCommand("wpa_cli -i `findInterface` select_network 0");
                    m_PATConsole.SendCommand("wpa_cli -i `findInterface` reconnect");
                    
                    m_PATConsole.ReadTimeout = 500; // restore to previous read timeout

                    // The file is copied to flash only when reconfigure's reply contains OK;
                    // otherwise the new config stays only in /etc.
                    if (strResult.Contains("OK"))
                    {
                        m_PATConsole.SendCommand("cp /etc/wpa_supplicant.conf /mnt/flash/config/wpa_supplicant.conf");
                    }

                    // Local supplicant state is cleared so the next read reloads it from the file
                    // just written.
                    WPASupplicantNetworks.Clear();
                    WPASupplicantConnectedSSID = string.Empty;
                    WPASupplicantIsConnected = false; 
                }

                Status = Resources.STATUS_READY;
            }
            catch (Exception e)
            {
                Status = string.Format(Resources.STATUS_ERROR, e.Message);
            }

            if (m_PATConsole.IsOpen)
            {
                m_PATConsole.Close();
            }
        }

        /// <summary>
        /// Writes type, ipaddr and netmask lines for IPConfig to pat.ifconfig and copies
        /// /etc/pat.ifconfig to flash. The method words match the ones ReadIPConfigInfo parses.
        /// </summary>
        public void WriteIPConfigInfo()
        {
            Status = Resources.STATUS_WRITE_IPCONFIG;

            try
            {
                if (!m_PATConsole.IsOpen)
                {
                    m_PATConsole.Open();
                }

                if (m_PATConsole.IsOpen)
                {
                    m_PATConsole.Flush();

                    // flush the aruba prompt that we may have sent
                    m_PATConsole.SendCommandNoParse(""); // interrupt any existing commands

                    string strIPMethod = "dynamic";
                    if (IPConfig.IPMethod == IP_METHOD.STATIC)
                        strIPMethod = "static";
                    else if (IPConfig.IPMethod == IP_METHOD.LOCAL)
                        strIPMethod = "local";

                    // The address and netmask pass through EscapeStringForPrintf because they sit
                    // inside a double-quoted printf format.
                    string strIFConfig = "printf \"type " + strIPMethod + "\nipaddr " + EscapeStringForPrintf(IPConfig.IPAddress) + "\nnetmask " + EscapeStringForPrintf(IPConfig.NetMask) + "\n\" > etc/pat.ifconfig\r\n";
                    m_PATConsole.SendCommand(strIFConfig);
                    m_PATConsole.SendCommand("cp /etc/pat.ifconfig /mnt/flash/config/pat.ifconfig");

                    // IPConfig is cleared so the next ReadIPConfigInfo fills it from the device.
                    IPConfig.Clear(); // force refresh
                }

                Status = Resources.STATUS_READY;
            }
            catch (Exception e)
            {
                Status = string.Format(Resources.STATUS_ERROR, e.Message);
            }

            if (m_PATConsole.IsOpen)
            {
                m_PATConsole.Close();
            }
        }

        /// <summary>
        /// Removes a known network. A null network or an empty Name returns at once without
        /// touching Status.
        /// </summary>
        public void RemoveWPASupplicantNetwork(NetworkData network)
        {
            if (network == null || network.Name == string.Empty)
                return;

            Status = Resources.STATUS_WRITE_WPA;

            try
            {
                string ssid = network.Name;
                // First throws when no entry has this ssid, and the catch reports that through
                // Status. Only the first matching entry is removed; any others with the same ssid
                // stay in the list and are written back.
                WPASupplicantNetworkData wpaData = WPASupplicantNetworks.First((wpaNet) => wpaNet.ssid == ssid);
                if (wpaData != null)
                {
                    WPASupplicantNetworks.Remove(wpaData);
                    network.IsKnown = false;
                    // Passing null for both arguments rewrites the file from the remaining entries
                    // only and reloads wpa_supplicant. That call also clears
                    // WPASupplicantNetworks, so a later read is needed to fill it again.
                    WriteWPASupplicantNetwork(null, null);
                }
            }
            catch (Exception e)
            {
                Status = string.Format(Resources.STATUS_ERROR, e.Message);
            }

            // Status is set to ready after the try/catch.
            Status = Resources.STATUS_READY;
        }
    }
}
