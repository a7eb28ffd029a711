using System;
using System.Linq;
using Melretra.Pritenor.PATConsoleLib;

namespace WiFiConfigurationUtility.Data.Tests
{
    /// <summary>
    /// Summary description for TestSerialNumber
    /// </summary>
    public class TestSerialNumber : TestBase
    {
        public TestSerialNumber()
        {
            // Clear out any existing test status.
            Clear();

            Name = "TestSerialNumber";
            Description = Properties.Resources.TEST_DESCRIPTION_SERIAL_NUMBER;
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

                string SerialNumber = port.SendCommand("cat etc/patsn");
                SerialNumber = SerialNumber.Split(new char[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

                Passed = SerialNumber.Length > 0;

                if (Passed)
                    Results = Properties.Resources.TEST_SUCCESS;
                else
                    Results = Properties.Resources.TEST_FAILURE;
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
