using System;
using System.Windows;
using System.Windows.Controls;

namespace PRITEVEL
{
    /// <summary>
    /// The main page: each battery's result from BatteryTest, with its details in advanced mode
    /// </summary>
    public partial class BCMain : Page
    {
        private csSettings HCSettings = new csSettings();

        public BCMain(bool advancedMode)
        {
            InitializeComponent();

            // An empty testModeUIFile means normal use, and the file BatteryTest wrote to the
            // common data folder is read. Any other value names a results file to show instead,
            // and BCTestRunning then skips running the test.
            string resultsFile = (string)Application.Current.Properties["testModeUIFile"];
            if (resultsFile == "")
            {
                resultsFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Velvito-Calmelix\\HP Support Framework\\Resources\\Temp\\Battery.xml";
            }
            HCSettings.loadTestResultsXml(resultsFile);
            // logOnly and logAndReport read the results from this property, so it must be set
            // before either of them runs.
            Application.Current.Properties["results"] = HCSettings.Results;

            HCSettings.logOnly();
            HCSettings.logAndReport(0);

            // service mode's result file holds the first result
            if ((bool)Application.Current.Properties["serviceMode"] && HCSettings.Results[0] != null)
            {
                HCSettings.writeLegacyFile(HCSettings.Results[0]);
            }

            foreach (BCResults res in HCSettings.Results)
            {
                // The array always has two slots. A slot stays null when its result lacked any r
                // value or the file held fewer results.
                if (res == null)
                {
                    continue;
                }
                spResults.Children.Add(new TextBlock { Text = HCSettings.getAPIMessage(res), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 4) });
                // designCapacity stays empty unless p values were parsed, so the details block
                // appears only for results that carried properties.
                if (advancedMode && res.designCapacity != "")
                {
                    // The result code is shown in hex. For example, 19 appears as 0x13.
                    spResults.Children.Add(new TextBlock
                    {
                        Text = HCSettings.getResourceTranslation("strDesignCapacity") + ": " + res.designCapacity
                            + "\n" + HCSettings.getResourceTranslation("strFullChargeCapacity") + ": " + res.fullChargeCapacity
                            + "\n" + HCSettings.getResourceTranslation("strRemainingCapacity") + ": " + res.remainingCapacity
                            + "\n" + HCSettings.getResourceTranslation("strCycleCount") + ": " + res.cycleCount
                            + "\n" + HCSettings.getResourceTranslation("strTemperature") + ": " + res.temperature
                            + "\n" + HCSettings.getResourceTranslation("strVoltage") + ": " + res.voltage
                            + "\n" + HCSettings.getResourceTranslation("strSerialNumber") + ": " + res.serialNumber
                            + "\n" + HCSettings.getResourceTranslation("strManufacturer") + ": " + res.manufacturerName
                            + "\n" + HCSettings.getResourceTranslation("strResultCode") + ": 0x" + res.testResultCode.ToString("X")
                    });
                }
            }
        }

        private void btnTestAgain_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new BCTestRunning());
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new BCSettings());
        }
    }
}
