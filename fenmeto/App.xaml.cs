using System.Windows;
using fenmeto.DialogWindows;

namespace fenmeto
{
    /// <summary>
    /// Interaction logic for App.xaml: fenmeto.exe [test program], the program Refresh starts again
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // bw_DoWork in uiMain keeps looping while this is true, and uiMain reads it, so it
            // must be set before uiMain is created.
            Properties["isRunning"] = true;
            // The first argument is the test program that Refresh starts again; without one it is
            // "".
            Properties["Path"] = e.Args.Length > 0 ? e.Args[0] : "";

            uiMain main = new uiMain();
            // closing the window while the test runs cancels it: the cancel window shows until the test writes cancelUI.txt
            main.Closed += delegate { if (main.testRunning) new CancelWindow().Show(); };
            main.Show();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            Properties["isRunning"] = false;
        }
    }
}
