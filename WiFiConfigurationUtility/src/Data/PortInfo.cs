namespace WiFiConfigurationUtility.Data
{
    /// <summary>
    /// One entry of the Port menu: a COM port name, or the automatic entry (IsAuto) that stands
    /// for the first FTDI port found.
    /// </summary>
    public class PortInfo
    {
        public PortInfo(string name, bool isAuto)
        {
            Name = name;
            IsAuto = isAuto;
        }

        public string Name { get; private set; }

        public bool IsAuto { get; private set; }
    }
}
