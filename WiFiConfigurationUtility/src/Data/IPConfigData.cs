/*
 * Keeps one device's network settings as string and enum properties that raise PropertyChanged so
 * bound screens can refresh. Each setter stores and notifies only when the new value differs from
 * the stored one. Clear resets everything through those setters, so listeners hear about each
 * value that actually changes. The current address also drives a computed validity flag, which
 * gets its own notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WiFiConfigurationUtility.Data
{
    public class IPConfigData : INotifyPropertyChanged
    {
        #region Declarations

        /// <summary>
        /// Backing delegate for the event; it is null while nobody is subscribed.
        /// </summary>
        private PropertyChangedEventHandler propertyChangedEventHandler;

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls
            // cannot lose each other's Combine or Remove result.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                propertyChangedEventHandler = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                propertyChangedEventHandler = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler, value);
            }
        }

        /// <summary>
        /// Fires the PropertyChanged event installed by the control's container
        /// </summary>
        /// <param name="propertyName">Name of property that has chanaged</param>
        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers nothing is raised, so setters may run before any view is
            // attached.
            if (propertyChangedEventHandler != null)
            {
                propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Constructors
        public IPConfigData()
        {
            // No listener can be attached yet, so this only turns the string fields from null into
            // empty strings and sets the method to DYNAMIC.
            Clear();
        }

        #endregion Constructors

        /// <summary>
        /// When called after construction, each property that is not already empty or DYNAMIC
        /// raises its own change notification.
        /// </summary>
        public void Clear()
        {
            CurrentIPAddress = String.Empty;
            MACAddress = String.Empty;
            IPAddress = String.Empty;
            NetMask = String.Empty;
            IPMethod = IP_METHOD.DYNAMIC;
        }

        #region Properties

        private string m_CurrentIPAddress;
        /// <summary>
        /// Current IP address for the subject device
        /// </summary>
        public string CurrentIPAddress
        {
            get { return m_CurrentIPAddress; }
            set
            {
                // String inequality compares contents, so assigning an equal string raises
                // nothing, while null versus empty counts as a change.
                if (this.m_CurrentIPAddress != value)
                {
                    this.m_CurrentIPAddress = value;
                    this.OnPropertyChanged("CurrentIPAddress");
                    // IsCurrentIPValid has no setter and is computed from CurrentIPAddress, so
                    // views bound to it only re-read it when told here.
                    this.OnPropertyChanged("IsCurrentIPValid");
                }
            }
        }

        /// <summary>
        /// Flag that denotes if this is a valid IPv4 address.  
        /// Content isn't important, but if there are not 4 dot-separated fields, it cannot be valid.
        /// </summary>
        public bool IsCurrentIPValid
        {
            get
            {
                // Must not be null or empty
                if (this.CurrentIPAddress == null || this.CurrentIPAddress == String.Empty)
                    return false;

                // If we're using IPv4, the string must be split into 4 fields via dot '.' separator
                string[] split = this.CurrentIPAddress.Split('.');

                // # of fields must be 4
                return (split.Length == 4);
            }
        }

        private string m_MACAddress;
        /// <summary>
        /// MAC address for the subject device
        /// </summary>
        public string MACAddress
        {
            get { return m_MACAddress; }
            set
            {
                if (this.m_MACAddress != value)
                {
                    this.m_MACAddress = value;
                    this.OnPropertyChanged("MACAddress");
                }
            }
        }
 
        private string m_IPAddress;
        /// <summary>
        /// IP address for the subject device
        /// </summary>
        public string IPAddress
        {
            get { return m_IPAddress; }
            set
            {
                if (this.m_IPAddress != value)
                {
                    this.m_IPAddress = value;
                    this.OnPropertyChanged("IPAddress");
                }
            }
        }

        private string m_NetMask;
        public string NetMask
        {
            get { return m_NetMask; }
            set
            {
                if (this.m_NetMask != value)
                {
                    this.m_NetMask = value;
                    this.OnPropertyChanged("NetMask");
                }
            }
        }

        private IP_METHOD m_IPMethod;
        public IP_METHOD IPMethod
        {
            get { return m_IPMethod; }
            set
            {
                // Same guard as the string setters: an unchanged method raises nothing.
                if (this.m_IPMethod != value)
                {
                    this.m_IPMethod = value;
                    this.OnPropertyChanged("IPMethod");
                }
            }
        }

        #endregion
    }
}
