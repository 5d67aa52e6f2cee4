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

            string resultsFile = (string)Application.Current.Properties["testModeUIFile"];
            if (resultsFile == "")
            {
                resultsFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Velvito-Calmelix\\HP Support Framework\\Resources\\Temp\\Battery.xml";
            }
            HCSettings.loadTestResultsXml(resultsFile);
            Application.Current.Properties["results"] = HCSettings.Results;

            HCSettings.logOnly();
            HCSettings.logAndReport(0);

            foreach (BCResults res in HCSettings.Results)
            {
                if (res == null)
                {
                    continue;
                }
                if ((bool)Application.Current.Properties["serviceMode"])
                {
                    HCSettings.writeLegacyFile(res);
                }
                spResults.Children.Add(new TextBlock { Text = HCSettings.getAPIMessage(res), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 4) });
                if (advancedMode && res.designCapacity != null)
                {
                    spResults.Children.Add(new TextBlock
                    {
                        Text = "Design capacity: " + res.designCapacity + "\nFull charge capacity: " + res.fullChargeCapacity
                            + "\nRemaining capacity: " + res.remainingCapacity + "\nCycle count: " + res.cycleCount
                            + "\nTemperature: " + res.temperature + "\nVoltage: " + res.voltage + "\nSerial number: " + res.serialNumber
                            + "\nManufacturer: " + res.manufacturerName + "\nResult code: 0x" + res.testResultCode.ToString("X")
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
