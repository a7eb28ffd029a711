/*
 * Lets the user pick a file and passes it to the model's InstallCertificate on a worker thread,
 * posting progress back to the UI. RemoveCertificates receives the list's selected names. The
 * window shares the caller's model as its data context.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace WiFiConfigurationUtility
{
    /// <summary>
    /// Lists the certificates in the unit's certificate folder, installs a file from the computer
    /// (ZMODEM over the console port, on a worker thread since it waits for the transfer) and
    /// removes the selected ones.
    /// </summary>
    public partial class WiFiManageCertificates : Window
    {
        private WiFiConfigModel m_WiFiConfigModel;

        public WiFiManageCertificates(WiFiConfigModel model)
        {
            InitializeComponent();
            m_WiFiConfigModel = model;
            DataContext = m_WiFiConfigModel;
        }

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.CheckFileExists = true;
            // Cancelling the dialog returns before either button is disabled.
            if (dlg.ShowDialog(this) != true)
                return;

            string fileName = dlg.FileName;
            // The file name and dispatcher are captured on the UI thread, because the worker must
            // not touch the dialog or window.
            Dispatcher dispatcher = Dispatcher;
            btnInstall.IsEnabled = false;
            btnRemove.IsEnabled = false;
            Thread thread = new Thread(new ThreadStart(() =>
                {
                    // Progress is formatted as a whole percentage, so 0.5 shows as 50 %.
                    // BeginInvoke posts the update without waiting for it.
                    m_WiFiConfigModel.InstallCertificate(fileName, (status, progress) =>
                        dispatcher.BeginInvoke(new Action(() =>
                            txtProgress.Text = string.Format("{0} {1:P0}", status, progress))));
                    // The buttons are re-enabled only after InstallCertificate returns.
                    dispatcher.Invoke(new Action(() =>
                        {
                            btnInstall.IsEnabled = true;
                            btnRemove.IsEnabled = true;
                        }));
                }));
            thread.IsBackground = true;
            thread.Start();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            string[] certificates = listCertificates.SelectedItems.Cast<string>().ToArray();
            // With nothing selected, the model is not called.
            if (certificates.Length > 0)
                m_WiFiConfigModel.RemoveCertificates(certificates);
        }
    }
}
