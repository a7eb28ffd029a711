using System.Collections.ObjectModel;
using Melretra.Pritenor.PATConsoleLib;
using WiFiConfigurationUtility.Data.Tests;

namespace WiFiConfigurationUtility
{
    /// <summary>
    /// Data context of WiFiTestWindow: the self-tests in the order they run, and the console port
    /// they share.
    /// </summary>
    public class WiFiTestModel
    {
        private PATConsolePort m_ConsolePort = new PATConsolePort();
        private ObservableCollection<TestBase> m_Tests = new ObservableCollection<TestBase>
        {
            new TestConsolePort(),
            new TestIPAddress(),
            new TestSerialNumber(),
            new TestWiFiNetwork(),
            new TestHostProtocol(),
            new TestDiscovery(),
            new TestPing()
        };

        public PATConsolePort ConsolePort
        {
            get { return m_ConsolePort; }
        }

        public ObservableCollection<TestBase> Tests
        {
            get { return m_Tests; }
        }
    }
}
