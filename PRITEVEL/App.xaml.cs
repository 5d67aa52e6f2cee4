using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;

namespace PRITEVEL
{
    /// <summary>
    /// Battery Check's start: PRITEVEL.exe [-test=results file] [-service]
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Options match case-insensitively, and unknown arguments are ignored. The -test= value
        /// keeps its case and may be empty. When an option repeats, the last one wins.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            csSettings settings = new csSettings();

            Properties["testModeUIFile"] = "";
            Properties["serviceMode"] = false;
            foreach (string arg in e.Args)
            {
                if (arg.ToLower().StartsWith("-test="))
                    Properties["testModeUIFile"] = arg.Substring(6);
                else if (arg.ToLower() == "-service")
                    Properties["serviceMode"] = true;
            }

            // the mode BCSettings saved in modeFlag.txt
            bool advancedMode = false;
            // A missing file, or text other than true/false, leaves advancedMode false because
            // TryParse sets it to false on failure.
            string modeFlag = settings.getProgDataPath() + "modeFlag.txt";
            if (File.Exists(modeFlag))
                bool.TryParse(File.ReadAllText(modeFlag).Trim(), out advancedMode);
            Properties["advancedMode"] = advancedMode;

            Properties["version"] = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Properties["reportingName"] = "BatteryCheck";

            settings.setTranslationFiles();
            new NavigationWindow { Title = "Battery Check", Width = 640, Height = 480, Content = new BCTestRunning() }.Show();
        }
    }
}
