/*
 * Dialog for joining a WiFi network or entering a new one. The model's dotted IP address and
 * netmask are split into four boxes each. If a network with a name is already selected, saved
 * passwords are filled in; otherwise the name, security and mode controls are enabled and the
 * model gets fresh network and credentials objects. On Connect, the WiFi password is checked
 * against the selected security. The boxes are then joined back into dotted strings and the
 * passwords are copied into the credentials. Finally the IP settings are written before the
 * supplicant network entry, and the dialog closes with true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WiFiConfigurationUtility
{
    /// <summary>
    /// Interaction logic for WiFiConnectWindow.xaml
    /// </summary>
    public partial class WiFiConnectWindow : Window
    {
        WiFiConfigModel m_WiFiConfigModel;
        public WiFiConnectWindow(WiFiConfigModel model)
        {
            InitializeComponent();
            m_WiFiConfigModel = model;
            DataContext = m_WiFiConfigModel;

            // Only the first four parts fill boxes. With fewer parts, such as "192.168.1", the
            // fourth box keeps whatever it already had; extra parts are ignored.
            string[] arrIPAddress = m_WiFiConfigModel.IPConfig.IPAddress.Split('.');
            if (arrIPAddress.Length > 0)
            {
                textBox_ip1.Text = arrIPAddress[0];
            }

            if (arrIPAddress.Length > 1)
            {
                textBox_ip2.Text = arrIPAddress[1];
            }

            if (arrIPAddress.Length > 2)
            {
                textBox_ip3.Text = arrIPAddress[2];
            }

            if (arrIPAddress.Length > 3)
            {
                textBox_ip4.Text = arrIPAddress[3];
            }

            string[] arrNetMask = m_WiFiConfigModel.IPConfig.NetMask.Split('.');
            if (arrNetMask.Length > 0)
            {
                textBox_mask1.Text = arrNetMask[0];
            }

            if (arrNetMask.Length > 1)
            {
                textBox_mask2.Text = arrNetMask[1];
            }

            if (arrNetMask.Length > 2)
            {
                textBox_mask3.Text = arrNetMask[2];
            }

            if (arrNetMask.Length > 3)
            {
                textBox_mask4.Text = arrNetMask[3];
            }

            // A null network or an empty name counts as a new network. The else branch then
            // replaces SelectedNetwork and Credentials in the model itself, not just in this
            // dialog.
            if (model.SelectedNetwork != null && model.SelectedNetwork.Name != string.Empty)
            {
                txtPassword.Focus();
                // When no credentials exist, the password boxes stay empty.
                if (model.Credentials != null)
                {
                    txtPassword.Password = model.Credentials.WiFiPassword;
                    txtEAPPassword.Password = model.Credentials.Password;
                    txtEAPCertPassword.Password = model.Credentials.PrivateKeyPassword;
                }
            }
            else
            {
                comboSecurity.IsEnabled = true;
                comboMode.IsEnabled = true;
                txtName.IsEnabled = true;
                chkHiddenNetwork.Visibility = System.Windows.Visibility.Visible;
                txtName.Focus();

                m_WiFiConfigModel.SelectedNetwork = new Data.NetworkData();
                m_WiFiConfigModel.Credentials = new Data.CredentialsData();
            }
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // Only the WiFi password is validated here; the EAP and certificate passwords are
            // saved without any check.
            PasswordValidationRule val = new PasswordValidationRule();
            val.Security = m_WiFiConfigModel.SelectedNetwork.Security;
            System.Windows.Controls.ValidationResult result = val.Validate(txtPassword.Password, null);
            if (!result.IsValid)
            {
                MessageBox.Show(result.ErrorContent.ToString());
                return;
            }

            this.Cursor = Cursors.Wait;
            // The boxes are joined as they are, so an empty fourth box gives "192.168.1." with an
            // empty last part.
            m_WiFiConfigModel.IPConfig.IPAddress = string.Format("{0}.{1}.{2}.{3}",
                textBox_ip1.Text, textBox_ip2.Text, textBox_ip3.Text, textBox_ip4.Text);

            m_WiFiConfigModel.IPConfig.NetMask = string.Format("{0}.{1}.{2}.{3}",
                textBox_mask1.Text, textBox_mask2.Text, textBox_mask3.Text, textBox_mask4.Text);

            m_WiFiConfigModel.Credentials.WiFiPassword = txtPassword.Password;
            m_WiFiConfigModel.Credentials.Password = txtEAPPassword.Password;
            m_WiFiConfigModel.Credentials.PrivateKeyPassword = txtEAPCertPassword.Password;

            // Setting DialogResult closes the dialog, so it is set only after both writes have
            // returned.
            m_WiFiConfigModel.WriteIPConfigInfo();

            m_WiFiConfigModel.WriteWPASupplicantNetwork(m_WiFiConfigModel.SelectedNetwork, m_WiFiConfigModel.Credentials);

            DialogResult = true;

        }

        private void btnManageCerts_Click(object sender, RoutedEventArgs e)
        {
            WiFiManageCertificates wfmc = new WiFiManageCertificates(m_WiFiConfigModel);
            wfmc.Owner = this;
            wfmc.ShowDialog();
        }

        /// <summary>
        /// One handler serves three clear buttons and tells them apart by sender. Any other sender
        /// changes nothing.
        /// </summary>
        private void btnClearCert_Click(object sender, RoutedEventArgs e)
        {
            if (sender == btnClearPrivateKey)
            {
                m_WiFiConfigModel.Credentials.PrivateKey = string.Empty;
            }
            else if (sender == btnClearCACert)
            {
                m_WiFiConfigModel.Credentials.CACertificate = string.Empty;
            }
            else if (sender == btnClearClientCert)
            {
                m_WiFiConfigModel.Credentials.ClientCertificate = string.Empty;
            }
        }
    }

    #region Validation rules
    public class PasswordValidationRule : System.Windows.Controls.ValidationRule
    {
        WiFiConfigurationUtility.Data.WIFI_SECURITY m_Security;
        public WiFiConfigurationUtility.Data.WIFI_SECURITY Security
        {
            get { return m_Security; }
            set { m_Security = value; }
        }

        /// <summary>
        /// With a null value the password is treated as empty, so WEP and WPA_WPA2 reject it while
        /// NONE accepts it. A security value without a case below also passes.
        /// </summary>
        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            System.Windows.Controls.ValidationResult result = new System.Windows.Controls.ValidationResult(true, null);

            String passValue = (value ?? string.Empty).ToString();

            switch (Security)
            {
                // Exactly six lengths are accepted: 5, 10, 13, 16, 26 and 32. For example, a
                // 12-character password fails.
                case Data.WIFI_SECURITY.WEP:
                    // WEP passwords must be 40 or 128 bit
                    if ((passValue.Length != 10) && (passValue.Length != 26) && (passValue.Length != 32) &&
                        (passValue.Length != 5) && (passValue.Length != 13) && (passValue.Length != 16))
                    {
                        result = new System.Windows.Controls.ValidationResult(false, Properties.Resources.ERROR_INVALID_WEP_PASSWORD);
                    }
                    break;
                // Both bounds are inclusive, so 8 and 64 characters pass, while 7 or 65 fail.
                case Data.WIFI_SECURITY.WPA_WPA2:
                    // WPA passwords must be 8-64 characters
                    if ((passValue.Length < 8) || (passValue.Length > 64))
                    {
                        result = new System.Windows.Controls.ValidationResult(false, Properties.Resources.ERROR_INVALID_WPA_PASSWORD);
                    }
                    break;
                case Data.WIFI_SECURITY.NONE:
                    // no password required.
                    break;
            }

            return result;
        }
    }
    #endregion
}
