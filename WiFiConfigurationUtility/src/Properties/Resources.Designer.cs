namespace WiFiConfigurationUtility.Properties
{
    using System.Resources;

    /// <summary>
    /// The texts of Resources.resx, looked up for the thread's UI culture.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("WiFiConfigurationUtility.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static string AUTO_PORT
        {
            get { return ResourceManager.GetString("AUTO_PORT"); }
        }

        internal static string ERROR_INVALID_WEP_PASSWORD
        {
            get { return ResourceManager.GetString("ERROR_INVALID_WEP_PASSWORD"); }
        }

        internal static string ERROR_INVALID_WPA_PASSWORD
        {
            get { return ResourceManager.GetString("ERROR_INVALID_WPA_PASSWORD"); }
        }

        internal static string PROMPT_FORGET_NETWORK
        {
            get { return ResourceManager.GetString("PROMPT_FORGET_NETWORK"); }
        }

        internal static string PROMPT_RESET_DEFAULTS
        {
            get { return ResourceManager.GetString("PROMPT_RESET_DEFAULTS"); }
        }

        internal static string STATUS_ERROR
        {
            get { return ResourceManager.GetString("STATUS_ERROR"); }
        }

        internal static string STATUS_INCORRECT_PASSWORD
        {
            get { return ResourceManager.GetString("STATUS_INCORRECT_PASSWORD"); }
        }

        internal static string STATUS_INSTALLING_CERTIFICATES
        {
            get { return ResourceManager.GetString("STATUS_INSTALLING_CERTIFICATES"); }
        }

        internal static string STATUS_INSTALLING_FIRMWARE
        {
            get { return ResourceManager.GetString("STATUS_INSTALLING_FIRMWARE"); }
        }

        internal static string STATUS_INVALID_IP
        {
            get { return ResourceManager.GetString("STATUS_INVALID_IP"); }
        }

        internal static string STATUS_LOADING_FILE
        {
            get { return ResourceManager.GetString("STATUS_LOADING_FILE"); }
        }

        internal static string STATUS_READY
        {
            get { return ResourceManager.GetString("STATUS_READY"); }
        }

        internal static string STATUS_READ_CERTIFICATES
        {
            get { return ResourceManager.GetString("STATUS_READ_CERTIFICATES"); }
        }

        internal static string STATUS_READ_IPCONFIG
        {
            get { return ResourceManager.GetString("STATUS_READ_IPCONFIG"); }
        }

        internal static string STATUS_READ_NETWORKS
        {
            get { return ResourceManager.GetString("STATUS_READ_NETWORKS"); }
        }

        internal static string STATUS_READ_PAT
        {
            get { return ResourceManager.GetString("STATUS_READ_PAT"); }
        }

        internal static string STATUS_READ_REGION_CODE
        {
            get { return ResourceManager.GetString("STATUS_READ_REGION_CODE"); }
        }

        internal static string STATUS_READ_WPA
        {
            get { return ResourceManager.GetString("STATUS_READ_WPA"); }
        }

        internal static string STATUS_REBOOTING
        {
            get { return ResourceManager.GetString("STATUS_REBOOTING"); }
        }

        internal static string STATUS_REMOVING_CERTIFICATES
        {
            get { return ResourceManager.GetString("STATUS_REMOVING_CERTIFICATES"); }
        }

        internal static string STATUS_RESET_DEFAULTS
        {
            get { return ResourceManager.GetString("STATUS_RESET_DEFAULTS"); }
        }

        internal static string STATUS_SUCCESS
        {
            get { return ResourceManager.GetString("STATUS_SUCCESS"); }
        }

        internal static string STATUS_WRITE_DISCOVERY_METHOD
        {
            get { return ResourceManager.GetString("STATUS_WRITE_DISCOVERY_METHOD"); }
        }

        internal static string STATUS_WRITE_IPCONFIG
        {
            get { return ResourceManager.GetString("STATUS_WRITE_IPCONFIG"); }
        }

        internal static string STATUS_WRITE_REGION_CODE
        {
            get { return ResourceManager.GetString("STATUS_WRITE_REGION_CODE"); }
        }

        internal static string STATUS_WRITE_WPA
        {
            get { return ResourceManager.GetString("STATUS_WRITE_WPA"); }
        }

        internal static string STR_ERR_COM_NOT_RS232
        {
            get { return ResourceManager.GetString("STR_ERR_COM_NOT_RS232"); }
        }

        internal static string STR_ERR_EXCEPTION
        {
            get { return ResourceManager.GetString("STR_ERR_EXCEPTION"); }
        }

        internal static string STR_ERR_NO_FIRMW_FILE_SEL
        {
            get { return ResourceManager.GetString("STR_ERR_NO_FIRMW_FILE_SEL"); }
        }

        internal static string STR_ERR_NO_FTDI_PORT
        {
            get { return ResourceManager.GetString("STR_ERR_NO_FTDI_PORT"); }
        }

        internal static string STR_ERR_NO_PRITENOR_PROMPT
        {
            get { return ResourceManager.GetString("STR_ERR_NO_PRITENOR_PROMPT"); }
        }

        internal static string STR_ERR_PAT_CNOT_CONNECTED
        {
            get { return ResourceManager.GetString("STR_ERR_PAT_CNOT_CONNECTED"); }
        }

        internal static string STR_ERR_PORT_NOT_OPEN
        {
            get { return ResourceManager.GetString("STR_ERR_PORT_NOT_OPEN"); }
        }

        internal static string STR_ERR_WIFI_CONFIG_IS_NULL
        {
            get { return ResourceManager.GetString("STR_ERR_WIFI_CONFIG_IS_NULL"); }
        }

        internal static string TEST_DESCRIPTION_CONSOLE_PORT
        {
            get { return ResourceManager.GetString("TEST_DESCRIPTION_CONSOLE_PORT"); }
        }

        internal static string TEST_DESCRIPTION_DISCOVERY
        {
            get { return ResourceManager.GetString("TEST_DESCRIPTION_DISCOVERY"); }
        }

        internal static string TEST_DESCRIPTION_HOST_PROTOCOL
        {
            get { return ResourceManager.GetString("TEST_DESCRIPTION_HOST_PROTOCOL"); }
        }

        internal static string TEST_DESCRIPTION_IPADDRESS
        {
            get { return ResourceManager.GetString("TEST_DESCRIPTION_IPADDRESS"); }
        }

        internal static string TEST_DESCRIPTION_PING
        {
            get { return ResourceManager.GetString("TEST_DESCRIPTION_PING"); }
        }

        internal static string TEST_DESCRIPTION_SERIAL_NUMBER
        {
            get { return ResourceManager.GetString("TEST_DESCRIPTION_SERIAL_NUMBER"); }
        }

        internal static string TEST_DESCRIPTION_WIFI_NETWORK
        {
            get { return ResourceManager.GetString("TEST_DESCRIPTION_WIFI_NETWORK"); }
        }

        internal static string TEST_FAILURE
        {
            get { return ResourceManager.GetString("TEST_FAILURE"); }
        }

        internal static string TEST_FAIL_CONSOLE_PORT
        {
            get { return ResourceManager.GetString("TEST_FAIL_CONSOLE_PORT"); }
        }

        internal static string TEST_FAIL_DISCOVERY
        {
            get { return ResourceManager.GetString("TEST_FAIL_DISCOVERY"); }
        }

        internal static string TEST_FAIL_IPADDRESS
        {
            get { return ResourceManager.GetString("TEST_FAIL_IPADDRESS"); }
        }

        internal static string TEST_FAIL_PAIR
        {
            get { return ResourceManager.GetString("TEST_FAIL_PAIR"); }
        }

        internal static string TEST_FAIL_PING
        {
            get { return ResourceManager.GetString("TEST_FAIL_PING"); }
        }

        internal static string TEST_FAIL_SLEEPY_PAT
        {
            get { return ResourceManager.GetString("TEST_FAIL_SLEEPY_PAT"); }
        }

        internal static string TEST_FAIL_WIFI_NETWORK
        {
            get { return ResourceManager.GetString("TEST_FAIL_WIFI_NETWORK"); }
        }

        internal static string TEST_NOT_RUN
        {
            get { return ResourceManager.GetString("TEST_NOT_RUN"); }
        }

        internal static string TEST_RUNNING
        {
            get { return ResourceManager.GetString("TEST_RUNNING"); }
        }

        internal static string TEST_RUNNING_CHECK_ARP
        {
            get { return ResourceManager.GetString("TEST_RUNNING_CHECK_ARP"); }
        }

        internal static string TEST_RUNNING_PAIR_55000
        {
            get { return ResourceManager.GetString("TEST_RUNNING_PAIR_55000"); }
        }

        internal static string TEST_RUNNING_PING
        {
            get { return ResourceManager.GetString("TEST_RUNNING_PING"); }
        }

        internal static string TEST_RUNNING_PING_REVERSE
        {
            get { return ResourceManager.GetString("TEST_RUNNING_PING_REVERSE"); }
        }

        internal static string TEST_RUNNING_REMOVE_ARP
        {
            get { return ResourceManager.GetString("TEST_RUNNING_REMOVE_ARP"); }
        }

        internal static string TEST_RUNNING_UPNP
        {
            get { return ResourceManager.GetString("TEST_RUNNING_UPNP"); }
        }

        internal static string TEST_RUNNING_UPNP_EVENT
        {
            get { return ResourceManager.GetString("TEST_RUNNING_UPNP_EVENT"); }
        }

        internal static string TEST_SUCCESS
        {
            get { return ResourceManager.GetString("TEST_SUCCESS"); }
        }
    }
}
