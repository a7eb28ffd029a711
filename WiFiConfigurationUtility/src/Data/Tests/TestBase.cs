using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Melretra.Pritenor.PATConsoleLib;

namespace WiFiConfigurationUtility.Data.Tests
{
    /// <summary>
    /// One self-test of the test window. Run performs it over the console port, sets Passed and
    /// Results and returns Passed. Results changes while a test runs on the worker thread, and the
    /// window's list follows it through PropertyChanged.
    /// </summary>
    public abstract class TestBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private string m_Name = string.Empty;
        public string Name
        {
            get { return m_Name; }
            set
            {
                if (m_Name != value)
                {
                    m_Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private string m_Description = string.Empty;
        public string Description
        {
            get { return m_Description; }
            set
            {
                if (m_Description != value)
                {
                    m_Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        private bool m_Passed;
        public bool Passed
        {
            get { return m_Passed; }
            set
            {
                if (m_Passed != value)
                {
                    m_Passed = value;
                    OnPropertyChanged("Passed");
                }
            }
        }

        private string m_Results = string.Empty;
        public string Results
        {
            get { return m_Results; }
            set
            {
                if (m_Results != value)
                {
                    m_Results = value;
                    OnPropertyChanged("Results");
                }
            }
        }

        /// <summary>
        /// Back to not passed and not run.
        /// </summary>
        public void Clear()
        {
            Passed = false;
            Results = Properties.Resources.TEST_NOT_RUN;
        }

        public abstract bool Run(PATConsolePort port);

        /// <summary>
        /// Starts a program of the host without a window and returns its standard output, for the
        /// caller to read to the end and close.
        /// </summary>
        protected StreamReader ExecuteCommandLine(string fileName, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;
            return Process.Start(startInfo).StandardOutput;
        }
    }
}
