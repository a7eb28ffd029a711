/*
 * Main window that reads and writes the device's WiFi settings through a WiFiConfigModel, which is
 * also its data context. Full reads and the discovery-mode write run on background threads, so the
 * device round trips do not block the UI. After a connect, new network or forget, a one-shot
 * DispatcherTimer polls the model. It stops when the supplicant reports connected with a valid IP
 * or when a deadline passes, then gives the outcome as a status message. Connect, new network,
 * reset and cancel stop any running poll first, so one deadline at a time drives the checks.
 */
using System;
using System.Linq;
using System.Windows;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WiFiConfigurationUtility.Data;

namespace WiFiConfigurationUtility
{
    /// <summary>
    /// Interaction logic for WiFiConfigWindow.xaml
    /// </summary>
    public partial class WiFiConfigWindow : Window
    {
        /// <summary>
        /// For example, a poll started at time t gives up on the first tick after t+30 s that still
        /// finds status ready and the link not up.
        /// </summary>
        const int NETWORK_POLL_TIMEOUT = 30; // SECONDS TO WAIT FOR CONNECTION AFTER STATUS IS READY

        private WiFiConfigModel m_WiFiConfigModel; // MAIN DATA CONTEXT
        /// <summary>
        /// Raises Tick on the UI thread. Each tick stops it, and only the background re-read starts
        /// it again, so ticks never overlap a slow read.
        /// </summary>
        private  DispatcherTimer m_timerNetworkStatus = new DispatcherTimer();
        
        // This is set to the future point in time when the network polling timer should give up and quit polling.
        // Set this when we transition the status to ready then increment it in the status change loop until it expires
        private DateTime m_timeNetworkTimeout;    

        /// <summary>
        /// Reads a culture name from the registry under HKLM and uses en-US when the value is
        /// missing. If the key is absent, GetValue returns null. The CultureInfo constructor then
        /// throws, and like an unknown name this is swallowed, so the thread keeps its current
        /// cultures.
        /// </summary>
        public void SetApplicationCulture()
        {
			string region = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Melretra Technologies, Inc.\CDR\Language", "Culture", "en-US");
            try
            {
                // Sets both the UI culture, which resource lookup uses, and the formatting
                // culture. This affects only the calling thread, which is why each worker thread
                // calls this again.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(region);
                Thread.CurrentThread.CurrentCulture = new CultureInfo(region);
            }
            catch
            {
            }
        }

        public WiFiConfigWindow()
        {
            // Runs before the model and the XAML are built, so the resource strings they read use
            // the configured culture.
            SetApplicationCulture();
            m_WiFiConfigModel = new WiFiConfigModel();    
            InitializeComponent();
            this.DataContext = m_WiFiConfigModel;
            string strDefaultPortName = Properties.Resources.AUTO_PORT;
            // First throws when no port entry has the auto name, so the port list must always
            // contain that entry.
            m_WiFiConfigModel.PortData.SelectedPort =
                m_WiFiConfigModel.PortData.PortNames.First(x => x.Name == strDefaultPortName);

            m_timerNetworkStatus.Tick += new EventHandler(this.NetworkStatus_Timer_Tick);
            // The normal one-second spacing between polls. StartNetworkStatusTimer replaces it
            // with zero for the first tick.
            m_timerNetworkStatus.Interval = new TimeSpan(0, 0, 1);
            m_timeNetworkTimeout = new DateTime();
        }

        private void StartNetworkStatusTimer()
        {
            // Deadline is now plus NETWORK_POLL_TIMEOUT seconds. The tick compares against it only
            // while status reads ready.
            m_timeNetworkTimeout = DateTime.Now + new TimeSpan(0, 0, NETWORK_POLL_TIMEOUT);
            m_WiFiConfigModel.IsWaitingForConnect = true;
            // A zero interval makes the first check run as soon as the dispatcher is free rather
            // than one second later.
            m_timerNetworkStatus.Interval = new TimeSpan(0, 0, 0);
            m_timerNetworkStatus.Start();
        }

        private void StopNetworkStatusTimer()
        {
            // Setting the deadline to now makes any stray tick count as expired until the next
            // start.
            m_timeNetworkTimeout = DateTime.Now;
            m_WiFiConfigModel.IsWaitingForConnect = false;
            m_timerNetworkStatus.Stop();
        }
        
        // Get status just prior to setting status to ready (radio off-on), then detect transition to "ready".
        // Now we know that the radio is going through "re-scanning" and "reconnect".
        // What we're waiting for is for that transition to finish (when we're not ready or not have an ip)
        // OR, if we don't see the transition to "not ready" first, then we wait until everything is ok before stopping
        //    OR raising an error.

        private void NetworkStatus_Timer_Tick(object sender, EventArgs e)
        {
            // Stopping here makes the timer one-shot. It runs again only when the background
            // re-read restarts it.
            m_timerNetworkStatus.Stop();

            // Stop and cancel clear this flag, so a tick that was already queued then does
            // nothing.
            if (m_WiFiConfigModel.IsWaitingForConnect)
            {
                // These are the values cached by the last read. When both are good, the wait
                // simply ends.
                if (!m_WiFiConfigModel.WPASupplicantIsConnected || !m_WiFiConfigModel.IPConfig.IsCurrentIPValid)
                {
                    // For any status other than ready, nothing restarts the timer, so polling ends
                    // here and IsWaitingForConnect stays as it was.
                    if (m_WiFiConfigModel.Status == Properties.Resources.STATUS_READY)
                    {
                        // TIMEOUT
                        if (m_timeNetworkTimeout < DateTime.Now)
                        {
                            StopNetworkStatusTimer();

                            // The supplicant check comes first, so when both checks fail, the
                            // message reported is the incorrect-password one naming the selected
                            // network.
                            if (!m_WiFiConfigModel.WPASupplicantIsConnected)
                            {
                                m_WiFiConfigModel.Status = String.Format(Properties.Resources.STATUS_INCORRECT_PASSWORD, m_WiFiConfigModel.SelectedNetwork.Name);
                            }
                            else if (!m_WiFiConfigModel.IPConfig.IsCurrentIPValid)
                            {
                                m_WiFiConfigModel.Status = Properties.Resources.STATUS_INVALID_IP;
                            }
                        }
                        else
                        {
                            // WE MAY HAVE MISSED THE MID TRANSITION
                            Thread thread = new Thread(new ThreadStart(() =>
                            {
                                // These device reads run off the UI thread. Their fresh values
                                // decide whether to poll again.
                                m_WiFiConfigModel.ReadWPASupplicantNetwork();
                                m_WiFiConfigModel.ReadIPConfigInfo();
                                if (!m_WiFiConfigModel.WPASupplicantIsConnected || !m_WiFiConfigModel.IPConfig.IsCurrentIPValid)
                                {
                                    // After the zero-delay first tick, later ticks come one second
                                    // apart, so the 30-second deadline allows roughly thirty
                                    // re-reads.
                                    m_timerNetworkStatus.Interval = new TimeSpan(0, 0, 1);
                                    m_timerNetworkStatus.Start();
                                }
                                else
                                {
                                    // Success only clears the flag and sets no status message.
                                    m_WiFiConfigModel.IsWaitingForConnect = false;
                                }
                            }));
                            thread.IsBackground = true;
                            thread.Start();

                        }
                    }
                }
                else
                {
                    m_WiFiConfigModel.IsWaitingForConnect = false;
                }
            }
        }
 
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ReadAllProperties();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            ReadAllProperties();
        }

        private void ReadAllProperties()
        {
            // Used both on load and on refresh. The culture is set on the worker thread before the
            // model reads, so the text it produces is localized.
            Thread thread = new Thread(new ThreadStart(() =>
                {
                    SetApplicationCulture();
                    m_WiFiConfigModel.ReadAllProperties();
                }));
            thread.IsBackground = true;
            thread.Start();
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (m_WiFiConfigModel.SelectedNetwork != null)
            {
                try
                {
                    // Any earlier poll is stopped before the dialog opens, so its deadline cannot
                    // report on the old attempt.
                    StopNetworkStatusTimer();
                    WiFiConnectWindow wifiConnectWindow = new WiFiConnectWindow(m_WiFiConfigModel);
                    wifiConnectWindow.Owner = this;
                    // ShowDialog returns true only when the dialog sets DialogResult to true.
                    // Closing or cancelling leaves polling off.
                    if (wifiConnectWindow.ShowDialog() == true)
                    {
                        StartNetworkStatusTimer();
                    }
                }
                catch (Exception ex)
                {
                    m_WiFiConfigModel.Status = String.Format("{0} {1}", Properties.Resources.TEST_FAILURE, ex.Message);
                }
            }
        }

        private void menuQuit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void menuReset_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is reset unless the user answers Yes. The poll is stopped first so it does
            // not report on a device being reset.
            if (MessageBoxResult.Yes == MessageBox.Show(Properties.Resources.PROMPT_RESET_DEFAULTS, Title, MessageBoxButton.YesNo))
            {
                StopNetworkStatusTimer();
                m_WiFiConfigModel.ResetFactoryDefaults();
            }
        }

        private void NetworksView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Passes null event args, which btnConnect_Click never reads.
            btnConnect_Click(sender, null);
        }

        private void menuCreateNetwork_Click(object sender, RoutedEventArgs e)
        {
            StopNetworkStatusTimer();

            // Cleared before the dialog opens, so no network is selected while the new one is set
            // up.
            m_WiFiConfigModel.SelectedNetwork = null;
            WiFiConnectWindow wifiConnectWindow = new WiFiConnectWindow(m_WiFiConfigModel);
            wifiConnectWindow.Owner = this;
            if (wifiConnectWindow.ShowDialog() == true)
            {
                StartNetworkStatusTimer();
            }
        }
       
        private void btnCancelConnect_Click(object sender, RoutedEventArgs e)
        {
            StopNetworkStatusTimer();
        }

        private void menuRunTests_Click(object sender, RoutedEventArgs e)
        {
            WiFiTestWindow testWindow = new WiFiTestWindow(this);
            testWindow.Owner = this;
            testWindow.ShowDialog();
        }

        private void menuAbout_Click(object sender, RoutedEventArgs e)
        {
            WiFiAboutWindow wifiAboutWindow = new WiFiAboutWindow();
            wifiAboutWindow.Owner = this;
            wifiAboutWindow.ShowDialog();
        }

        private void menuSelectPort_Click(object sender, RoutedEventArgs e)
        {
            // Clicks on the generated port items bubble to this handler. Only a MenuItem source is
            // acted on.
            MenuItem srcTarget = e.OriginalSource as MenuItem;
            if (srcTarget != null)
            {
                // Each generated item carries its PortInfo as DataContext. Selecting it is
                // followed by a full re-read through the new port.
                PortInfo portInfo = srcTarget.DataContext as PortInfo;
                m_WiFiConfigModel.PortData.SelectedPort = portInfo;
                btnRefresh_Click(sender, e);
            }
            // Marked handled so the click stops bubbling further up the menu.
            e.Handled = true;
        }

        private void menuSelectPort_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // The ports are listed again each time the submenu opens, so a port attached after
            // start-up shows up.
            m_WiFiConfigModel.PortData.PopulatePortNames();
            e.Handled = true;
        }


        private void btnForget_Click(object sender, RoutedEventArgs e)
        {
            if (m_WiFiConfigModel.SelectedNetwork != null)
            {
                string strPrompt = String.Format(Properties.Resources.PROMPT_FORGET_NETWORK, m_WiFiConfigModel.SelectedNetwork.Name);
                MessageBoxResult result = 
                    MessageBox.Show(strPrompt, Title, MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    // The removal runs on the UI thread. A poll then follows the device as it
                    // settles on a remaining network.
                    m_WiFiConfigModel.RemoveWPASupplicantNetwork(m_WiFiConfigModel.SelectedNetwork);
                    StartNetworkStatusTimer();
                }
                e.Handled = true;
            }

        }

        private void menuRunRecovery_Click(object sender, RoutedEventArgs e)
        {
            WiFiDeviceRecovery wifiDeviceRecovery = new WiFiDeviceRecovery(m_WiFiConfigModel);
            wifiDeviceRecovery.Owner = this;
            wifiDeviceRecovery.ShowDialog();
        }

        private void comboRegionCode_DropDownClosed(object sender, EventArgs e)
        {
            // Written on the UI thread, while the discovery mode below is written on a worker
            // thread.
            m_WiFiConfigModel.WriteRegionCode();
        }

        private void menuHelpConfigUtility_Click(object sender, RoutedEventArgs e)
        {
            string helpFile = string.Empty;
            // The help file is looked for in the directory taken from the executing assembly's
            // CodeBase.
            helpFile = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            helpFile += @"\WiFiConfig.chm";
            System.Windows.Forms.Help.ShowHelp(null, helpFile);
        }

        private void comboDiscoveryMode_DropDownClosed(object sender, EventArgs e)
        {
            // A worker thread keeps the device write from blocking the combo box.
            Thread thread = new Thread(new ThreadStart(() =>
                {
                    m_WiFiConfigModel.WriteDiscoveryMode();
                }));
            thread.IsBackground = true;
            thread.Start();
        }
       
    }
}
