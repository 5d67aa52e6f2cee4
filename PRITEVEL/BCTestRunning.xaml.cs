/*
 * Page shown while a battery test runs. On load it starts a BackgroundWorker that sets the
 * "testRunning" property, deletes any previous result file and runs BatteryTest.exe hidden with
 * "-debug", making up to two timed attempts. The external run is skipped whenever "testModeUIFile"
 * is not an empty string. On completion, unless cancelTest was called, "testRunning" is cleared
 * and the page navigates to BCMain.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace PRITEVEL
{
    public partial class BCTestRunning
    {
        /// <summary>
        /// Set only through cancelTest and read only at completion, so it stops the navigation but
        /// not the running test.
        /// </summary>
        private bool testCancelled;
        private BackgroundWorker bgRunBC;
        private csSettings HCSettings = new csSettings();

        public BCTestRunning()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (HCSettings.isBidirectionalLanguage())
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            bgRunBC = new BackgroundWorker();
            bgRunBC.DoWork += bgRunBC_DoWork;
            bgRunBC.RunWorkerCompleted += bgRunBC_RunWorkerCompleted;
            bgRunBC.RunWorkerAsync();
        }

        private void bgRunBC_DoWork(object sender, DoWorkEventArgs e)
        {
            Application.Current.Properties["testRunning"] = true;
            try
            {
                // A missing key yields null, which also differs from "", so the run is skipped
                // then too.
                if ((string)Application.Current.Properties["testModeUIFile"] != "")
                {
                    return;
                }

                deleteTestFile();

                bool finished = false;
                int attempt = 0;
                // At most two runs. For example, if the first run exceeds 60000 ms, it is killed
                // and attempt becomes 1. If the second run then exits in time, finished is true
                // and the loop ends.
                while (!finished && attempt < 2)
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = HCSettings.getAppPath() + "\\BatteryTest.exe";
                    startInfo.Arguments = "-debug";
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    Process testProcess = new Process();
                    testProcess.StartInfo = startInfo;
                    testProcess.Start();
                    // WaitForExit returns false on timeout, and the process is then killed before
                    // disposal.
                    finished = testProcess.WaitForExit(60000);
                    if (!finished)
                        testProcess.Kill();
                    testProcess.Dispose();
                    attempt++;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes the previous result file before the run; any error is ignored.
        /// </summary>
        private void deleteTestFile()
        {
            try
            {
                string commonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                File.Delete(commonData + "\\Velvito-Calmelix\\HP Support Framework\\Resources\\Temp\\Battery.xml");
            }
            catch
            {
            }
        }

        /// <summary>
        /// The worker is created on the UI thread, so this handler runs there and can navigate.
        /// After a cancel, "testRunning" stays true.
        /// </summary>
        private void bgRunBC_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (testCancelled)
            {
                return;
            }

            Application.Current.Properties["testRunning"] = false;
            bool advancedMode = (bool)Application.Current.Properties["advancedMode"];
            NavigationService.Navigate(new BCMain(advancedMode));
        }

        public void cancelTest()
        {
            testCancelled = true;
        }
    }
}
