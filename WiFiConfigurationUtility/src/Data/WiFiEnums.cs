namespace WiFiConfigurationUtility.Data
{
    /// <summary>
    /// Security of a network, as read from the scan flags and written as key_mgmt to
    /// wpa_supplicant.conf.
    /// </summary>
    public enum WIFI_SECURITY
    {
        NONE,
        WEP,
        WPA_WPA2,
        WPA_EAP
    }

    /// <summary>
    /// Infrastructure network or ad-hoc (mode=0 / mode=1 in wpa_supplicant.conf).
    /// </summary>
    public enum WIFI_MODE
    {
        MANAGED,
        ADHOC
    }

    /// <summary>
    /// The "type" line of pat.ifconfig: dynamic, static or local.
    /// </summary>
    public enum IP_METHOD
    {
        DYNAMIC,
        STATIC,
        LOCAL
    }

    /// <summary>
    /// The unit's country_code file holds the number, written as printf "0x%X" and read back with
    /// Int32Converter. The numbers are the regulatory domain codes of IEEE 802.11 for the six
    /// regions whose tags WriteRegionCode passes to setCtryCode.
    /// </summary>
    public enum WIFI_REGION_CODE
    {
        US = 0x10,
        CANADA = 0x20,
        EUROPE = 0x30,
        SPAIN = 0x31,
        FRANCE = 0x32,
        JAPAN = 0x40
    }

    /// <summary>
    /// The unit's Discovery setting in patSensor.conf: "SSDP" (UPnP) or "UDP" (broadcast).
    /// </summary>
    public enum DISCOVERY_MODE
    {
        SSDP,
        UDP
    }
}
