using System;
using Melretra.Pritenor.PATConsoleLib;

namespace WiFiConfigurationUtility.Data.Tests
{
    /// <summary>
    /// Summary description for TestConsolePort
    /// </summary>
    public class TestConsolePort : TestBase
    {
        public TestConsolePort()
        {
            // Clear out any existing test status.
            Clear();

            Name = "TestConsolePort";
            Description = Properties.Resources.TEST_DESCRIPTION_CONSOLE_PORT;
        }

        public override bool Run(PATConsolePort port)
        {
            try
            {
                Passed = port.IsFTDIAvailable();
                if (Passed == true)
                {
                    // If the already connected port is the good one just keep it.
                    if (port.ComPort != port.FindFirstFTDIComPort())
                    {
                        // If it's not, set the good one by accessing the proprty ComPort.
                        port.ComPort = port.FindFirstFTDIComPort();
                    }

                    // Open the serial connection.
                    if (!port.IsOpen)
                        port.Open();
                    Passed = port.IsOpen;

                    // Close the serial connection.
                    port.Close();
                }

                if (Passed)
                    Results = Properties.Resources.TEST_SUCCESS;
                else
                    Results = Properties.Resources.TEST_FAIL_CONSOLE_PORT;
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
