/*
 * Runs the self-tests on a background thread and turns the Start button back on when they finish.
 * The window creates its own WiFiTestModel as its data context. The view binds its Tests list.
 * Each click first marks every test as not passed and not run. It then runs the tests in order
 * against the model's ConsolePort and stops at the first Run that returns false, so the tests
 * after it keep the not-run text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using WiFiConfigurationUtility.Data.Tests;
using System.Threading;
using WiFiConfigurationUtility.Properties;

namespace WiFiConfigurationUtility
{
    /// <summary>
    /// Interaction logic for WiFiTestWindow.xaml
    /// </summary>
    public partial class WiFiTestWindow : Window
    {
        private WiFiTestModel m_WiFiTestModel;
        private WiFiConfigWindow m_wifiConfigWindow;

        public WiFiTestWindow(WiFiConfigWindow wifiConfigWindow)
        {
            InitializeComponent();
            // May be null, and it is used only to copy the configured culture onto the test
            // thread.
            m_wifiConfigWindow = wifiConfigWindow;
            m_WiFiTestModel = new WiFiTestModel();
            this.DataContext = m_WiFiTestModel;

        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;
            // The button stays off for the whole run so a second click cannot start another thread
            // over the same tests and port.
            btnStart.IsEnabled = false;
            Thread testThread = new Thread(new ThreadStart(() =>
                {
                    if (m_wifiConfigWindow != null)
                    {
                        // Culture is set per thread, so the new thread sets it again. Otherwise
                        // the resource strings it writes into Results would not match the UI
                        // language.
                        m_wifiConfigWindow.SetApplicationCulture();
                    }
                    foreach (TestBase test in m_WiFiTestModel.Tests)
                    {
                        test.Passed = false;
                        test.Results = Properties.Resources.TEST_NOT_RUN;
                    }
                    foreach (TestBase test in m_WiFiTestModel.Tests)
                    {
                        test.Results = Properties.Resources.TEST_RUNNING;
                        if (!test.Run(m_WiFiTestModel.ConsolePort))
                            break;
                    }
                    // The button belongs to the UI thread, so it is turned back on through the
                    // dispatcher captured before the thread started.
                    dispatcher.Invoke(new ThreadStart(() =>
                        {
                            btnStart.IsEnabled = true;
                        }));
                }));
            // As a background thread, a test that never returns does not keep the process alive
            // after the windows close.
            testThread.IsBackground = true;
            testThread.Start();
        }
    }
}
