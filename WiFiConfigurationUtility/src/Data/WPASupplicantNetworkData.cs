/*
 * Stores one network block as fourteen string values, each held in a private field and exposed
 * through a property whose setter stores the value and raises PropertyChanged only when it differs
 * from the stored one. The constructor calls Clear, and Clear assigns through those same setters,
 * so every instance starts with empty strings rather than nulls. No value is parsed, validated or
 * formatted here. Any string, including null, is kept exactly as given. Reading the values and
 * turning them into configuration text is left to callers.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;

namespace WiFiConfigurationUtility.Data
{
    /// <summary>
	/// WPA/EAP/IEEE 802.1X network block
	/// </summary>
    public class WPASupplicantNetworkData : INotifyPropertyChanged
    {
		// NOTE: Physical name of following property: supplicant.conf: ssid="<name of network>"
        private string m_ssid;

		//
		// Key management 
		//
		// Possible values: none (no keys), WPA-EAP (WPA/IEEE 802.1X/EAP authentication, 0.4+), 
		// WPA-PSK (WPA/WPA2 preshared key, 0.5+), IEEE8021X (IEEE 802.1X/EAP dynamic WEP), WPA-NONE (WPA-None, only for 
		// Ad-hoc network).
		// Only one option can be used. Multiple options can be defined by using a space between them (e.g. WPA-NONE WPA-PSK). 
		// When more than one key management type is set, wpa_supplicant will select one of them according to scan results and 
		// network configuration. Normally, user only sets one key type. 
		// NOTE: Physical name of following property: supplicant.conf: key_mgmt = <key management>
		private string m_key_mgmt;

		//
		// WPA/WPA2
		//
		// Possible values: WPA (WPA-PSK/WPA-NONE), RSN (WPA2-PSK)
		// Example: proto=RSN 
		// NOTE: Physical name of following property: supplicant.conf: proto = <<list of supported security protocols>
		private string m_proto;

		//
		// Pre-shared Key string for CCMP encryption
		//
		// Pre-shared keys for WPA-PSK and WPA2-PSK network configuration. Plaintext passphrase, hashed variant is not supported.  
		// Example: psk="hello world" 
		// NOTE: Physical name of following property: supplicant.conf: psk = <CCMP passphrase>
		private string  m_psk;

	// Static WEP key
    // Note: Keys are ignored if empty, SHOULD start with "0x".
    // Example: wep_key0=0123456789ABCDEF0123456789ABCDEF01FEDCBA987654320FEDCBA98765432101FEDCBA98765432101
	// Common possibilities:
	// 1. 104-bit WEP keys or 128-bit network WEP keys: The user's WEP keys are 26 ASCII characters, consisting of 
	// the upper- and lowercase letters a, b, c, d, e, f, and digits 0 through 9. The first 24 characters are the network WEP key, 
	// the remaining two characters are the user's local WEP key: the value of network key cannot be less by the one. 
	// For example: 03ab0afb3bf7a37c64324d8087. The ASCII strings need not be converted; 
	// they may be used exactly as input. 
	// 2. The "Hex String" is also acceptable: 26 hexadecimal characters, consisting of the digits 0 through 9 and 
	// the upper- and lowercase letters A, B, C, D, E, and F. The hex string value is not case sensitive and may be used exactly as input. 
	// For example: a123456789abcdef001928374bc. 
	// 
	// 3. 40-bit WEP keys or 64-bit network WEP keys: The user's WEP key is 5 ASCII characters, consisting of the 
	// upper- and lowercase letters, a, b, c, d, e, f, and digits 0 through 9 For example: Network-Key = "7b090". 
	// The ASCII strings need not be converted; they may be used exactly as input. 
	// The "Hex String" is also acceptable: 5 hexadecimal characters, consisting of the digits 0 through 9 and the 
	// upper- and lowercase letters A, B, C, D, E, and F. The hex string value is not case sensitive and may be used 
	// exactly as input. For example: 7b090. 
	// 
	// NOTE: the amount of hexadecimal digits depends on WEP key used (40-bit or 104-bit) 
	// NOTE: Physical name of following property: supplicant.conf: wep_key0 = <WEP key>
		private string m_wep_key;

	// If set, this network block is used for scanning for SSIDs. This is useful when configuring non-broadcast 
	// SSIDs. This can also be used to limit scans especially with drivers that provide excessive number of scan 
	// results (Atheros in particular). 
	//
	// Possible values: 0 (= disabled; default), 1 (= enabled)
    //
	// NOTE: Physical name of following property: supplicant.conf: scan_ssid = <1|0>
	// Example: scan_ssid=1
		private string m_scan_ssid;

	// IEEE 802.11 Operation Mode
	// This can be used to enable IBSS or AP mode. By default (mode is not included in the network block), the client is 
	// using BSS mode.
	// Possible values: 0 (BSS; default), 1 (IEEE ad hoc), 2 (AP) 
	// 
	// For example: network={ ssid="start-ibss" key_mgmt=WPA-NONE mode=1 }
	// 
	// NOTE: Many current IEEE 802.11 drivers (e.g., Prism54 USB), require that at least one network block is available
	// before entering IBSS and AP modes. For example, when IBSS should always be enabled in the configuration file (and
	// the network block for it is matched without scan results for faster startup), the network 
	// block should include mode=1 and if the AP is an open one (no WPA/WPA2/WEP enabled), 
	// scan_ssid=0.  This way, the driver is explicitly 
	// using start-up without scan (scan_ssid=0) and the IBSS (or AP; mode=2) will be started without full 
	// scan if no match is found from the driver's BSS table. 
	// 
	// NOTE: Physical name of following property: supplicant.conf: mode = <BSS | IEEE ad hoc | AP>
		private string m_mode;

        //
		// EAP method to use for authentication
		
			// The allowed values are:
				// TLS 		(RFC 2716) 
				// MD5 		(RFC 1321) 
				// MSCHAPv2 	(draft-kamath-pppext-eap-mschapv2-00.txt) 
				// PEAP 		(draft-josefsson-pppext-eap-tls-eap-05.txt) 
				// TTLS 		(draft-funk-eap-ttls-v0-00.txt) 
				// LEAP 		(RFC# unknown - but supported by Cisco products and drivers)
			
			// For the IEEE test builds of wpa_supplicant it is possible to configure more than one EAP method to be 
			// used in phase 1 
			// authentication (eapol_test). Do not use this for production systems since it is possible that serious 
			// security 
			//  issues are introduced by this. In addition, the interoperatibility with existing authentication 
			//  servers and 
			// supplicants is likely to suffer. 
			
		// NOTE: Physical name of following property: supplicant.conf: eap = <comma delimited list>	
		// Example: eap="PEAP"
		private string m_eap;

		//
		// "Identity" For EAP methods that use an identity ("anonymous", etc) - not all do 
		//
		// NOTE: Physical name of following property: supplicant.conf: identity = <username>
	 	// Example: identity="johnSmith"
		private string m_identity;
		

		//
		// Plaintext password (or any other string) for methods that need it
		//
		// NOTE: Physical name of following property: supplicant.conf: password = <password>	
		// Example: password = "supersecret_PASSWORD"
		private string m_password; 

        //
		// Private key - This can be selected automatically when the certificate is installed in the Internet Settings or certificate manager
		//
		// NOTE: Physical name of following property: supplicant.conf: private_key = <filename | reg:<hkey_value>>
		// Example: private_key="SOMEFILENAME"
		//			private_key="reg:hkey_local_machine\System\$REGOEM$\WirelessRegistrySettings\RegistrySettings\Modules\$MODULE$_CertificateName\Certificates\My_WiFiRoot\1"
		private string m_private_key;

		// Password for private key. If empty, no password is used.
		// NOTE: Physical name of following property: supplicant.conf: private_key_passwd = <string>
		// Example: private_key_passwd="somePassword"
		private string m_private_key_passwd;

		// Used to specify a third party .pfx certificate to be installed on the device for SSL (EAP-TLS) authentication.
		// NOTE: Physical name of following property: supplicant.conf: ca_cert = <filename | reg:<hkey_value>>
		// Example: ca_cert="SomeFileName.pfx"
		//			ca_cert="reg:hkey_local_machine\System\$REGOEM$\WirelessRegistrySettings\RegistrySettings\Modules\$MODULE$_CertificateName\Certificates\My_WiFiRoot\1"
		// NOTE: two backslashes are occuring in one line, not three - as seen in wpa_supplicant.conf-sample, line 448
		private string m_ca_cert;


		// Used to specify a third party .pfx certificate to be installed on the device for SSL (EAP-TLS) authentication.
		// NOTE: Physical name of following property: supplicant.conf: client_cert = <filename>
		// Example: client_cert="SomeFileName.pfx"
		//			ca_cert="reg:hkey_local_machine\System\$REGOEM$\WirelessRegistrySettings\RegistrySettings\Modules\$MODULE$_CertificateName\Certificates\My_WiFiRoot\1"
		// NOTE: two backslashes are occuring in one line, not three - as seen in wpa_supplicant.conf-sample, line 448
		private string m_client_cert;

		/// <summary>
		/// Handlers receive only the property name, never the value, so a bound view reads the
		/// property back to get the new value. Bindings match by this name, so renaming a property
		/// means changing the literal passed in its setter too.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
			// When nothing is subscribed the notification is skipped. This is always the case
			// during construction, so the Clear run from the constructor stores values without
			// raising any event.
			if (PropertyChanged != null)
            {
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
		/// <summary>
		/// After construction all fourteen values are empty strings. Without the Clear call they
		/// would stay null, and views bound to them would show nothing rather than an empty string.
		/// </summary>
		public WPASupplicantNetworkData()
		{
            Clear();
			return;
		}

        /// <summary>
        /// Clears all settings.
        /// </summary>
		public void Clear()
		{
            // Each assignment goes through its property setter rather than the field. Bound views
            // are therefore told about every value that was not already empty, and they are told
            // in the order of these lines. For example, if only ssid is "home" and psk is
            // "secret", Clear raises "psk" first and then "ssid". Values that are already empty
            // raise nothing.
            key_mgmt = string.Empty; 
		    proto = string.Empty;
		    psk = string.Empty;
		    ssid = string.Empty;
		    wep_key = string.Empty;
			scan_ssid = string.Empty;
			mode = string.Empty;
			eap = string.Empty;
			identity = string.Empty;
			password = string.Empty;
			private_key = string.Empty;
			private_key_passwd = string.Empty;
			ca_cert = string.Empty;
			client_cert = string.Empty;
		} 


		/// <summary>
		/// Value to use for "ssid"
		/// </summary>
		/// <returns></returns>
		public string ssid 
		{
			// Returns the stored value unchanged. It is empty after Clear, but it can be null if a
			// caller has assigned null.
			get 
			{
				return m_ssid;
			}
			set 
			{
                // String inequality compares content and is case-sensitive. Assigning "home" when
                // "home" is stored raises nothing, but "Home" counts as a change. Null and empty
                // are different, so assigning null after Clear stores null and notifies.
                if (m_ssid != value)
                {
                    m_ssid = value;
                    // The notification comes after the field is written, so a handler that reads
                    // ssid inside the event already sees the new value.
                    OnPropertyChanged("ssid");
                }
            }
		}
		/// <summary>
		/// The whole value is one string. A list such as "WPA-PSK WPA-EAP" is neither split nor
		/// checked against the allowed types.
		/// </summary>
		public string key_mgmt 
		{
			get 
			{
				return m_key_mgmt;
			}
			set 
			{
                if (m_key_mgmt != value)
                {
                    m_key_mgmt = value;
                    OnPropertyChanged("key_mgmt");
                }
            }
        }

		/// <summary>
		/// Same store-then-notify pattern as ssid. Any text is accepted, not only WPA or RSN.
		/// </summary>
		public string proto 
		{
			get 
			{
				return m_proto;
			}
			set 
			{
                if (m_proto != value)
                {
                    m_proto = value;
                    OnPropertyChanged("proto");
                }
            }
        }

		/// <summary>
		/// The passphrase is kept as plain text in memory, and the getter returns it unchanged.
		/// </summary>
		public string psk 
		{
			get 
			{
				return m_psk;
			}
			set 
			{
                if (m_psk != value)
                {
                    m_psk = value;
                    OnPropertyChanged("psk");
                }
            }
        }
		/// <summary>
		/// No length, character or prefix check is made. A 5-character key, a 26-character key and
		/// a key without "0x" are all stored as given.
		/// </summary>
		public string wep_key 
		{
			get 
			{
				return m_wep_key;
			}
			set 
			{
                if (m_wep_key != value)
                {
                    m_wep_key = value;
                    OnPropertyChanged("wep_key");
                }
            }
        }
 		/// <summary>
 		/// Kept as text, not a number. "1" and " 1" count as different values and both are
 		/// accepted, and Clear leaves it empty rather than "0".
 		/// </summary>
 		public string scan_ssid
		{
			get 
			{
				return m_scan_ssid;
			}
			set 
			{
                if (m_scan_ssid != value)
                {
                    m_scan_ssid = value;
                    OnPropertyChanged("scan_ssid");
                }
            }
        }

		/// <summary>
		/// The numeric modes are not enforced. Any string is accepted and stored as given.
		/// </summary>
		public string mode
		{
			get 
			{
				return m_mode;
			}
			set 
			{
                if (m_mode != value)
                {
                    m_mode = value;
                    OnPropertyChanged("mode");
                }
            }
        }

		/// <summary>
		/// A comma-delimited list of methods is stored as one string. Method names are not checked.
		/// </summary>
		public string eap
		{
			get 
			{
				return m_eap;
			}
			set 
			{
                if (m_eap != value)
                {
                    m_eap = value;
                    OnPropertyChanged("eap");
                }
            }
        }

		/// <summary>
		/// Same store-then-notify pattern as ssid. An empty value is accepted, like every other
		/// string.
		/// </summary>
		public string identity
		{
			get 
			{
				return m_identity;
			}
			set 
			{
                if (m_identity != value)
                {
                    m_identity = value;
                    OnPropertyChanged("identity");
                }
            }
        }

		/// <summary>
		/// Kept as plain text, like psk. Clear sets it to empty, not null.
		/// </summary>
		public string password
		{
			get 
			{
				return m_password;
			}
			set 
			{
                if (m_password != value)
                {
                    m_password = value;
                    OnPropertyChanged("password");
                }
            }
        }

		/// <summary>
		/// Holds either a file name or a "reg:" path as given. Neither form is told apart or
		/// checked to exist.
		/// </summary>
		public string private_key
		{
			get 
			{
				return m_private_key;
			}
			set 
			{
                if (m_private_key != value)
                {
                    m_private_key = value;
                    OnPropertyChanged("private_key");
                }
            }
        }

		/// <summary>
		/// After Clear this is empty, which the field's comment treats as no password.
		/// </summary>
		public string private_key_passwd
		{
			get 
			{
				return m_private_key_passwd;
			}
			set 
			{
                if (m_private_key_passwd != value)
                {
                    m_private_key_passwd = value;
                    OnPropertyChanged("private_key_passwd");
                }
            }
        }

		/// <summary>
		/// Backslashes in a "reg:" path are kept exactly as typed. No escaping or unescaping
		/// happens when the value is set or read.
		/// </summary>
		public string ca_cert
		{
			get 
			{
				return m_ca_cert;
			}
			set 
			{
                if (m_ca_cert != value)
                {
                    m_ca_cert = value;
                    OnPropertyChanged("ca_cert");
                }
            }
        }
		/// <summary>
		/// This is the last of the fourteen properties. A new value needs a field, a property whose
		/// setter passes its own name, and a line in Clear. Without the Clear line, new instances
		/// would start with null for that value.
		/// </summary>
		public string client_cert
		{
			get 
			{
				return m_client_cert;
			}
			set 
			{
                if (m_client_cert != value)
                {
                    m_client_cert = value;
                    OnPropertyChanged("client_cert");
                }
            }
        }
    }
}
