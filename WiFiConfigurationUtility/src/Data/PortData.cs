using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using WiFiConfigurationUtility.Properties;

namespace WiFiConfigurationUtility.Data
{
    /// <summary>
    /// The ports the Port menu offers and the one selected. The list always starts with the
    /// automatic entry, named Resources.AUTO_PORT, followed by the serial ports of the computer.
    /// </summary>
    public class PortData
    {
        private ObservableCollection<PortInfo> m_PortNames = new ObservableCollection<PortInfo>();

        public PortData()
        {
            PopulatePortNames();
        }

        public ObservableCollection<PortInfo> PortNames
        {
            get { return m_PortNames; }
        }

        public PortInfo SelectedPort { get; set; }

        public void PopulatePortNames()
        {
            m_PortNames.Clear();
            m_PortNames.Add(new PortInfo(Resources.AUTO_PORT, true));
            foreach (string portName in SerialPort.GetPortNames().OrderBy(name => name))
            {
                m_PortNames.Add(new PortInfo(portName, false));
            }
        }
    }
}
