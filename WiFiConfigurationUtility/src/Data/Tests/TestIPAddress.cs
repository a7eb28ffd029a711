using System;
using System.Linq;
using Melretra.Pritenor.PATConsoleLib;

namespace WiFiConfigurationUtility.Data.Tests
{
    /// <summary>
    /// Summary description for TestIPAddress
    /// </summary>
    public class TestIPAddress : TestBase
    {
        public TestIPAddress()
        {
            // Clear out any existing test status.
            Clear();

            Name = "TestIPAddress";
            Description = Properties.Resources.TEST_DESCRIPTION_IPADDRESS;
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

                string WifiIPAddress = port.SendCommand("getmyip `findInterface`");
                WifiIPAddress = WifiIPAddress.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

                if ((WifiIPAddress != null) && (WifiIPAddress != string.Empty))
                {
                    string[] arrIP = WifiIPAddress.Split('.');
                    Passed = (arrIP.Length == 4);
                }
                else
                {
                    Passed = false;
                }

                if (Passed)
                    Results = Properties.Resources.TEST_SUCCESS;
                else
                    Results = Properties.Resources.TEST_FAIL_IPADDRESS;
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
