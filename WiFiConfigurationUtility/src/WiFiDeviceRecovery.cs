/*
 * Runs a serial recovery sequence from a WPF window: the user picks an image file, then Start
 * drives the device console through a PATConsolePort, hands the serial line to a FileTransfer
 * object for a Kermit upload, and reopens the console to check, erase, write and boot. The
 * window's DataContext is the FileTransfer, and a one-second DispatcherTimer advances its
 * m_transferProgress by m_stepIncrement during the long flash steps. The erase, write and boot
 * commands each run on a background thread while the UI thread pumps messages until a completion
 * flag is set, and any exception captured there is rethrown into the handler's single catch.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Melretra.Pritenor.PATConsoleLib;
using SYRAVIO.Comm;
using WiFiConfigurationUtility.Properties;

namespace WiFiConfigurationUtility
{
    /// <summary>
    /// Interaction logic for WiFiDeviceRecovery.xaml
    /// </summary>
    public partial class WiFiDeviceRecovery : Window
    {
        public FileTransfer m_fileTransfer;
        DispatcherTimer m_dispatcherTimer;
        /// <summary>
        /// Progress added per timer tick; worker threads set it before starting the timer, and
        /// dispatcherTimer_Tick reads it.
        /// </summary>
        double m_stepIncrement;
        WiFiConfigModel m_wifiConfig;

        public WiFiDeviceRecovery(WiFiConfigModel wifiConfig)
        {
            InitializeComponent();
            m_fileTransfer = new FileTransfer(5, null);
            // Bindings in the window resolve against the transfer object whose status and progress
            // fields this class updates.
            DataContext = m_fileTransfer;
            m_wifiConfig = wifiConfig;
            // DispatcherTimer setup
            m_dispatcherTimer = new DispatcherTimer();
            m_dispatcherTimer.Tick += new System.EventHandler(dispatcherTimer_Tick);
            // One tick per second, so a step increment of 0.014 moves the progress by 1.4 percent
            // each second.
            m_dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        }
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Progress only grows while below 0.985. From 0 with a step of 0.014, 70 ticks reach
            // 0.98, the 71st gives 0.994, and it then stays there until code sets it directly.
            if (m_fileTransfer.m_transferProgress < 0.985)
            {
                m_fileTransfer.m_transferProgress = m_fileTransfer.m_transferProgress + m_stepIncrement;
            }
        }

        /// <summary>
        /// Runs the whole recovery on the UI thread in order: find the port, reach the console
        /// prompt, start a binary load, upload the file, then verify, erase, write and boot; each
        /// failure path shows a message and re-enables the buttons.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            PATConsolePort port = new PATConsolePort();
            if (m_wifiConfig == null)
            {
                MessageBox.Show(Properties.Resources.STR_ERR_WIFI_CONFIG_IS_NULL);
                return;
            }
            String comPort = m_wifiConfig.PortData.SelectedPort.Name;
            if (m_wifiConfig.PortData.SelectedPort.IsAuto)
            {
                // With automatic selection, the first FTDI port found replaces the name from the
                // configuration.
                comPort = port.FindFirstFTDIComPort();
            }
            // The console port keeps its own default unless a non-empty name different from it was
            // found.
            if(comPort != String.Empty)
            {
                if (comPort != port.ComPort)
                {
                    port.ComPort = comPort;
                }
            }
            bool ftdiAvailable = port.IsFTDIAvailable();
            if (!ftdiAvailable)
            {
                MessageBox.Show(Properties.Resources.STR_ERR_NO_FTDI_PORT);
                return;
            }
            byte commPort = 0;
            String comPortNoString = comPort;
            // Expects a name of the form COMn: "COM12" leaves "12", which is parsed and narrowed
            // to the byte 12 for FileTransfer.CommPort.
            comPortNoString = comPortNoString.Substring(3, (comPortNoString.Length - 3));
            commPort = (byte)Int32.Parse(comPortNoString);
            try
            {
                // Both buttons stay disabled for the whole sequence, and every exit path below
                // re-enables them.
                btnStart.IsEnabled = false;
                btnSelectFile.IsEnabled = false;
                port.Open();
                if (port.IsOpen)
                {
                    // clear buffer  ( flush buffer )
                    port.Flush();
                    port.ReadTimeout = 1000;
                    port.Prompt = "pritenor> ";
                    String response = port.ReadCurrentPrompt();
                    // If the console prompt is not already showing, the device is rebooted and
                    // interrupted before it boots on its own.
                    if (response != "pritenor> ")
                    {
                        // clear buffer  ( flush buffer )
                        port.Flush();
                        port.ReadTimeout = 15000;
                        // Prompt and ReadTimeout are set before each send, pairing every command
                        // with the text expected back and how long to wait for it.
                        port.Prompt = "utoboot";
                        ///send reboot
                        String command = "reboot";
                        port.SendCommand(command);
                        // clear buffer  ( flush buffer )
                        port.Flush();
                        port.ReadTimeout = 10000;
                        port.Prompt = "pritenor>";
                        try
                        {
                            // Character 27 is ESC; any exception from sending it is ignored, and
                            // the prompt check that follows decides whether the interruption
                            // worked.
                            String escChar = Convert.ToChar(27).ToString();
                            port.SendCommand(escChar);
                        }
                        catch (Exception eEcs) { }
                        response = port.ReadCurrentPrompt();
                        if (response != "pritenor> ")
                        {
                            MessageBox.Show(Properties.Resources.STR_ERR_NO_PRITENOR_PROMPT);
                            port.Close();
                            btnStart.IsEnabled = true;
                            btnSelectFile.IsEnabled = true;
                            return;
                        }
                    }
                    port.Prompt = "press ENTER ...";


                    // clear buffer  ( flush buffer )
                    port.Flush();
                    // Starts a binary load on the device at 460800 baud, the same rate the
                    // transfer object switches to below.
                    String loadCommand = "loadb 0x1000000 460800";
                    port.SendCommand(loadCommand);
                    // The console port is closed before m_fileTransfer is given the same port
                    // number for the upload.
                    port.Close();
                }
                m_fileTransfer.PortOpen = false;
                m_fileTransfer.CommPort = commPort;
                m_fileTransfer.ComType = ComType.COMTYPE_RS232;
                if (m_fileTransfer.ComType != ComType.COMTYPE_RS232)
                {
                    MessageBox.Show(Properties.Resources.STR_ERR_COM_NOT_RS232);
                    btnStart.IsEnabled = true;
                    btnSelectFile.IsEnabled = true;
                    return;
                }


                // The line is first set to 57600 baud, then switched to 460800 for the transfer,
                // and set back through Settings once the upload has finished.
                m_fileTransfer.BaudRate = (int)57600;
                m_fileTransfer.DataBits = (byte)8;
                m_fileTransfer.StopBits = StopBits.One;
                m_fileTransfer.Parity = Parity.None;
                m_fileTransfer.Handshaking = Handshaking.None;
                m_fileTransfer.PortOpen = true;

                m_fileTransfer.OutTimeOut = (int)1000;
                m_fileTransfer.InTimeOut = (int)1000;



                if (!m_fileTransfer.PortOpen)
                {
                    MessageBox.Show(Properties.Resources.STR_ERR_PORT_NOT_OPEN);
                    btnStart.IsEnabled = true;
                    btnSelectFile.IsEnabled = true;
                    return;
                }

                if (m_fileTransfer.PortOpen)
                {
                    // Sets only the lowest bit of the event mask and keeps any bits already set.
                    m_fileTransfer.EventMask |= 1;
                }
                // start up wifi download file transfer
                // set baud rate to 460800

                m_fileTransfer.BaudRate = (int)460800;
                m_fileTransfer.DataBits = (byte)8;
                m_fileTransfer.StopBits = StopBits.One;
                m_fileTransfer.Parity = Parity.None;
                object fileName = null;
                fileName = editSelectFile.Text.ToString();
                if (fileName == null)
                {
                    MessageBox.Show(Properties.Resources.STR_ERR_NO_FIRMW_FILE_SEL);
                    btnStart.IsEnabled = false;
                    return;
                }

                m_fileTransfer.TriggerAction = TriggerAction.InQueuechar;
                m_fileTransfer.OutTimeOut = (int)1000;
                m_fileTransfer.InTimeOut = (int)1000;

                m_fileTransfer.Protocol = Protocol.Kermit;
                if (fileName == null)
                {
                    MessageBox.Show(Properties.Resources.STR_ERR_NO_FIRMW_FILE_SEL);
                    m_fileTransfer.JobProcessing = false;
                    m_fileTransfer.PortOpen = false;
                    return;
                }
                // Setting FileTransmit after the file name and Kermit protocol starts the upload.
                m_fileTransfer.FileName = fileName.ToString();
                // Now file transfer
                m_fileTransfer.FileTransmit = true;

                // Status is set to the loading text first, so the loop below cannot exit until the
                // transfer object replaces it with the string that ends the wait; DoEvents keeps
                // the window responsive meanwhile.
                m_fileTransfer.m_comStatus = Properties.Resources.STATUS_LOADING_FILE;
                while (m_fileTransfer.m_comStatus != "acQUEUFIN" || m_fileTransfer.m_comStatus == null) 
                {
                    System.Windows.Forms.Application.DoEvents();
                }

                m_fileTransfer.Settings = "57600,N,8,1";
                if (m_fileTransfer != null)
                {
                    m_fileTransfer.JobProcessing = false;
                    m_fileTransfer.PortOpen = false;

                }
                // The console port is reopened after the transfer object has released the line.
                port.Open();
                if (port.IsOpen)
                {
                    // clear buffer  ( flush buffer )
                    port.ReadTimeout = 3000;
                    port.Prompt = "pritenor> ";
                    port.Flush();
                    String escChar = Convert.ToChar(27).ToString();
                    String response = null;
                    try
                    {
                        // ESC is sent again to get back to the console prompt; if that send
                        // throws, it is tried once more, and a second failure goes to the outer
                        // catch.
                        response = port.SendCommand(escChar);
                    }
                    catch (Exception e1)
                    {
                        response = port.SendCommand(escChar);
                    }
                    port.ReadTimeout = 15000;
                    // The image check waits up to 15 seconds for its success line.
                    port.Prompt = "Verifying Checksum ... OK";
                    port.Flush();
                    // Verify Checksum
                    String iminfoCmd = "iminfo";
                    response = port.SendCommand(iminfoCmd);

                    port.ReadTimeout = 1000;
                    port.Prompt = "pritenor> ";
                    port.Flush();
                    String sfProbeCmd = "sf probe 1";
                    response = port.SendCommand(sfProbeCmd);

                    // erase flash
                    bool bEraseComplete = false;
                    Exception eraseError = null;
                    Dispatcher dispatcherErase = Application.Current.Dispatcher;
                    // Erase runs on a background thread so the UI thread can keep pumping and the
                    // timer can advance the bar; the flag is set through the dispatcher, so it is
                    // written on the same thread that polls it.
                    Thread thErase = new Thread(delegate ()
                    {
                        try
                        {
                            
                            port.ReadTimeout = 120000;
                            // The bar restarts at 0 for the erase; the write below keeps whatever
                            // value the erase left.
                            m_fileTransfer.m_transferProgress = 0;
                            m_stepIncrement = 0.014;
                            // Start progress bar timer
                            m_dispatcherTimer.Start();

                            // The erase may take up to the 120-second timeout set above.
                            String eraseCmd = "sf erase 0x100000 0x700000";
                            response = port.SendCommand(eraseCmd);
                            port.ReadTimeout = 1000;
                        }
                        catch (Exception e5) { eraseError = e5; }
                        dispatcherErase.Invoke(new ThreadStart(() =>
                        {
                            bEraseComplete = true;
                            // Stop progress bar timer
                            m_dispatcherTimer.Stop();
                        }));
                    });
                    thErase.IsBackground = true;
                    thErase.Start();

                    m_fileTransfer.m_comStatus = Properties.Resources.STATUS_INSTALLING_FIRMWARE;

                    // Blocks this handler, while still processing messages, until the worker has
                    // finished, whether it succeeded or not.
                    while (bEraseComplete == false)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                    if (eraseError != null)
                    {
                        // Rethrowing on the UI thread sends a worker failure to the catch below,
                        // which reports it and resets the buttons.
                        throw eraseError;
                    }

                    // write flash
                    bool bWriteComplete = false;
                    Exception writeError = null;
                    Dispatcher dispatcherWrite = Application.Current.Dispatcher;
                    Thread thWrite = new Thread(delegate ()
                    {
                        try
                        {
                            port.ReadTimeout = 70000;
                            m_stepIncrement = 0.014;
                            // Start progress bar timer
                            m_dispatcherTimer.Start();
                            // The $(...) names are left for the device console to expand; nothing
                            // here substitutes them.
                            String loadCmd = "sf write $(loadaddr) 0x100000 $(filesize)";
                            response = port.SendCommand(loadCmd);
                            port.ReadTimeout = 1000;
                        }
                        catch (Exception e5) { writeError = e5; }
                        dispatcherWrite.Invoke(new ThreadStart(() =>
                        {
                            bWriteComplete = true;
                            // Stop progress bar timer
                            m_dispatcherTimer.Stop();
                        }));
                    });
                    thWrite.IsBackground = true;
                    thWrite.Start();

                    while (bWriteComplete == false)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                    if (writeError != null)
                    {
                        throw writeError;
                    }
                    // run bootcmd
                    m_fileTransfer.m_transferProgress = 1;
                    // After the write, the bar is set to full and the boot command runs with the
                    // same thread, flag and rethrow pattern.
                    bool bRunBootcmd = false;
                    Exception bootError = null;
                    Dispatcher dispatcher = Application.Current.Dispatcher;
                    Thread th = new Thread(delegate ()
                    {
                        try
                        {
                            String cmd = "run bootcmd";
                            // Boot success is judged by the text "root" arriving within 120
                            // seconds; the success status is only set if no exception occurred
                            // first.
                            port.Prompt = "root";
                            port.ReadTimeout = 120000;
                            response = port.SendCommand(cmd);
                            port.Close();
                            m_fileTransfer.m_comStatus = Properties.Resources.STATUS_SUCCESS;
                         }
                        catch (Exception e6) { bootError = e6; }
                        dispatcherWrite.Invoke(new ThreadStart(() =>
                        {
                            bRunBootcmd = true;
                        }));
                    });
                    th.IsBackground = true;
                    th.Start();

                    while (bRunBootcmd == false)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                    if (bootError != null)
                    {
                        throw bootError;
                    }

                    btnStart.IsEnabled = true;
                    btnSelectFile.IsEnabled = true;
                }

            }
            catch (Exception ex)
            {
                // The message joins the generic error text, the exception message and the
                // not-connected text, and the console port is closed before the buttons are
                // enabled again.
                string response = string.Format("{0} {1} {2}", Properties.Resources.STR_ERR_EXCEPTION, ex.Message, Properties.Resources.STR_ERR_PAT_CNOT_CONNECTED);
                MessageBox.Show(response);
                port.Close();
                btnStart.IsEnabled = true;
                btnSelectFile.IsEnabled = true;
            }
        }

        /// <summary>
        /// Lets the user pick any existing file; Start is enabled only after a path is chosen.
        /// </summary>
        private void btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            dlg.Filter = "UImage Files (*.*)|*.*";
            var dlgResult = dlg.ShowDialog();
            if (dlgResult == System.Windows.Forms.DialogResult.OK)
            {
                var fileName = dlg.FileName;
                editSelectFile.Text = fileName.ToString();
                btnStart.IsEnabled = true;
            }
            dlg = null;
        }
    }
}
