using System;
using System.Linq;
using Melretra.Pritenor.PATConsoleLib;

namespace WiFiConfigurationUtility.Data.Tests
{
    /// <summary>
    /// Summary description for TestWiFiNetwork
    /// </summary>
    public class TestWiFiNetwork : TestBase
    {
        public TestWiFiNetwork()
        {
            // Clear out any existing test status.
            Clear();

            Name = "TestWiFiNetwork";
            Description = Properties.Resources.TEST_DESCRIPTION_WIFI_NETWORK;
        }

        public override bool Run(PATConsolePort port)
        {
            try
            {
                //Open the serial port if it's not already open
                if (!port.IsOpen)
                    port.Open();

                // Flush to get rid of anything that is still in the buffer.
                port.Flush();

                // Background and Terminal process may be running on the same command line.
                // So these commands will ensure our command is executed independently.
                port.SendCommandNoParse("");

                string state = port.SendCommand("wpa_cli status | grep wpa_state | awk -F= '{printf $2}'");
                state = state.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                Passed = (state == "COMPLETED");

                if (Passed)
                    Results = Properties.Resources.TEST_SUCCESS;
                else
                    Results = Properties.Resources.TEST_FAIL_WIFI_NETWORK;
            }
            catch (Exception ex)
            {
                Passed = false;
                Results = String.Format("{0} {1}", Properties.Resources.TEST_FAILURE, ex.Message);
            }

            if (port.IsOpen)
                port.Close();
            return Passed;
        }
    }
}
