/*
 * Keeps the seven login values for a network (Wi-Fi password, 802.1X identity, password, private
 * key, key passphrase and two certificates) as strings, each behind a property whose setter stores
 * a new value and raises PropertyChanged only when it differs from the stored one. Clear resets
 * every value through those setters, so bound screens hear about each value that actually changed.
 * The constructor reuses Clear, so a fresh object starts with empty strings rather than null.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WiFiConfigurationUtility.Data
{
    /// <summary>
    /// Data associated with network credentials.
    /// </summary>
    public class CredentialsData : INotifyPropertyChanged
    {
        /// <summary>
        /// Bindings subscribe to this event; it stays null until a handler is attached, so changes
        /// made before then, such as the reset in the constructor, notify no one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, and invoking it would throw
            // NullReferenceException, so the check lets a change happen silently when nobody
            // listens.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CredentialsData()
        {
            // The fields start as null; running them through Clear makes every property an empty
            // string, so readers never see null right after construction.
            this.Clear();
        }

        /// <summary>
        /// Clears all data.
        /// </summary>
        public void Clear()
        {
            // Each assignment goes through its setter, so a later call raises one PropertyChanged
            // for each property that was not already empty; on an object that is already cleared
            // it raises none.
            this.CACertificate = string.Empty;
            this.ClientCertificate = string.Empty;
            this.Identity = string.Empty;
            this.Password = string.Empty;
            this.PrivateKey = string.Empty;
            this.PrivateKeyPassword = string.Empty;
            this.WiFiPassword = string.Empty;
        }

        private string m_WiFiPassword;
        /// <summary>
        /// Wi-Fi password.
        /// </summary>
        public string WiFiPassword
        {
            get { return this.m_WiFiPassword; }
            set 
            {
                // String inequality compares content, so assigning an equal string does nothing
                // and raises nothing, while assigning null over a non-null value counts as a
                // change.
                if (this.m_WiFiPassword != value)
                {
                    this.m_WiFiPassword = value;
                    // The name passed must match the property name exactly, or bound screens will
                    // not refresh this value; every other setter in the class follows the same
                    // compare, store, notify pattern.
                    this.OnPropertyChanged("WiFiPassword");
                }
            }
        }

        private string m_Identity;
        /// <summary>
        /// 802.1X identity.
        /// </summary>
        public string Identity
        {
            get { return this.m_Identity; }
            set
            {
                if (this.m_Identity != value)
                {
                    this.m_Identity = value;
                    this.OnPropertyChanged("Identity");
                }
            }
        }

        private string m_Password;
        /// <summary>
        /// 802.1X password.
        /// </summary>
        public string Password
        {
            get { return this.m_Password; }
            set
            {
                if (this.m_Password != value)
                {
                    this.m_Password = value;
                    this.OnPropertyChanged("Password");
                }
            }
        }

        private string m_PrivateKey;
        /// <summary>
        /// 802.1X private key.
        /// </summary>
        public string PrivateKey
        {
            get { return this.m_PrivateKey; }
            set
            {
                if (this.m_PrivateKey != value)
                {
                    this.m_PrivateKey = value;
                    this.OnPropertyChanged("PrivateKey");
                }
            }
        }

        private string m_PrivateKeyPassword;
        /// <summary>
        /// 802.1X private key passphrase.
        /// </summary>
        public string PrivateKeyPassword
        {
            get { return this.m_PrivateKeyPassword; }
            set
            {
                if (this.m_PrivateKeyPassword != value)
                {
                    this.m_PrivateKeyPassword = value;
                    this.OnPropertyChanged("PrivateKeyPassword");
                }
            }
        }

        private string m_CACertificate;
        /// <summary>
        /// 802.1X CA certificate.
        /// </summary>
        public string CACertificate
        {
            get { return this.m_CACertificate; }
            set
            {
                if (this.m_CACertificate != value)
                {
                    this.m_CACertificate = value;
                    this.OnPropertyChanged("CACertificate");
                }
            }
        }

        private string m_ClientCertificate;
        /// <summary>
        /// 802.1X client certificate.
        /// </summary>
        public string ClientCertificate
        {
            get { return this.m_ClientCertificate; }
            set
            {
                if (this.m_ClientCertificate != value)
                {
                    this.m_ClientCertificate = value;
                    this.OnPropertyChanged("ClientCertificate");
                }
            }
        }
    }
}
