/*
 * Describes one wireless network for display and editing: name, hardware address, flags, signal,
 * channel, security, mode and hidden/known state. Every property setter compares the new value
 * with the stored one, and only on a difference stores it and raises PropertyChanged with the
 * property's own name, so bound screens refresh just that field. Clear resets the values through
 * those setters, and the constructor calls it so the strings start empty instead of null.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace WiFiConfigurationUtility.Data
{
    /// <summary>
    /// Data associated with a wireless network.
    /// </summary>
    public class NetworkData : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until a binding subscribes, so the reset done by the constructor raises no
        /// notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // Skips raising when nobody listens, because invoking a null event would throw
            // NullReferenceException.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public NetworkData()
        {
            // Turns the null string fields into empty strings; the int and bool fields already
            // hold 0 and false, so assigning those again does not count as a change.
            this.Clear();
        }

        /// <summary>
        /// Clears all data.
        /// </summary>
        public void Clear()
        {
            // Because these assignments go through the setters, calling Clear on a populated
            // network raises a notification for every field that differed. For example, a network
            // with Channel 6 and Signal 70 raises Name, Channel, Signal and so on, while fields
            // already at their reset value stay silent.
            this.Name = string.Empty;
            this.BSSID = string.Empty;
            this.Channel = 0;
            this.Signal = 0;
            this.Flags = string.Empty;
            // Mode and Security go back to MANAGED and NONE; whether this raises a notification
            // depends on whether the stored value already equals them.
            this.Mode = WIFI_MODE.MANAGED;
            this.Security = WIFI_SECURITY.NONE;
            this.Hidden = false;
            this.IsKnown = false;
        }

        private string m_Name;
        /// <summary>
        /// Network name.
        /// </summary>
        public string Name
        {
            get { return this.m_Name; }
            set
            {
                if (this.m_Name != value)
                {
                    this.m_Name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        private string m_BSSID;
        /// <summary>
        /// Network BSSID.
        /// </summary>
        public string BSSID
        {
            get { return this.m_BSSID; }
            set
            {
                if (this.m_BSSID != value)
                {
                    this.m_BSSID = value;
                    this.OnPropertyChanged("BSSID");
                }
            }
        }

        private string m_Flags;
        /// <summary>
        /// Network flags.
        /// </summary>
        public string Flags
        {
            get { return this.m_Flags; }
            set
            {
                if (this.m_Flags != value)
                {
                    this.m_Flags = value;
                    this.OnPropertyChanged("Flags");
                }
            }
        }
        
        private int m_Signal;
        /// <summary>
        /// Signal quality.
        /// </summary>
        public int Signal
        {
            get { return this.m_Signal; }
            set
            {
                // This is a plain integer comparison: setting Signal from 70 to 70 raises nothing,
                // while setting it from 70 to 65 raises Signal once.
                if (this.m_Signal != value)
                {
                    this.m_Signal = value;
                    this.OnPropertyChanged("Signal");
                }
            }
        }

        private int m_Channel;
        /// <summary>
        /// Channel.
        /// </summary>
        public int Channel
        {
            get { return this.m_Channel; }
            set
            {
                if (this.m_Channel != value)
                {
                    this.m_Channel = value;
                    this.OnPropertyChanged("Channel");
                }
            }
        }

        private WIFI_SECURITY m_Security;
        /// <summary>
        /// Encryption and authentication mode.
        /// </summary>
        public WIFI_SECURITY Security
        {
            get { return this.m_Security; }
            set
            {
                // Enum values compare by their underlying number, so only a different member
                // raises Security.
                if (this.m_Security != value)
                {
                    this.m_Security = value;
                    this.OnPropertyChanged("Security");
                }
            }
        }

        private WIFI_MODE m_Mode;
        /// <summary>
        /// Point-to-point or point-to-multipoint.
        /// </summary>
        public WIFI_MODE Mode
        {
            get { return this.m_Mode; }
            set
            {
                if (this.m_Mode != value)
                {
                    this.m_Mode = value;
                    this.OnPropertyChanged("Mode");
                }
            }
        }

        private bool m_Hidden;
        /// <summary>
        /// Is SSID not broadcast.
        /// </summary>
        public bool Hidden
        {
            get { return this.m_Hidden; }
            set
            {
                if (this.m_Hidden != value)
                {
                    this.m_Hidden = value;
                    this.OnPropertyChanged("Hidden");
                }
            }
        }

        private bool m_IsKnown;
        /// <summary>
        /// Is network known to system.
        /// </summary>
        public bool IsKnown
        {
            get { return this.m_IsKnown; }
            set
            {
                if (this.m_IsKnown != value)
                {
                    this.m_IsKnown = value;
                    // The field is stored before the event is raised, so handlers that read
                    // IsKnown inside the notification already see the new value.
                    this.OnPropertyChanged("IsKnown");
                }
            }
        }
    }
}
