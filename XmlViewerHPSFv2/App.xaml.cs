/*
 * Starts the viewer only when a file name is passed on the command line. It ends other viewer
 * processes, parses the file into a new MamlWindow with an optional second-argument context, and
 * shows that window modally. With no arguments the process exits at once.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Xml;

namespace XmlViewerHPSFv2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void on_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args != null && e.Args.Length > 0)
            {
                killPreviousTask();

                MamlWindow winMain = new MamlWindow();
                Application.Current.Properties["mainWindow"] = winMain;

                String strFileName = e.Args[0];
                String strContext = "";

                if (e.Args.Length > 1)
                {
                    strContext = e.Args[1];
                }

                MamlParser mp = new MamlParser(strFileName, strContext);

                // The cast means this line throws unless Properties["xmlDoc"] holds an XmlDocument
                // once the parser has been created.
                mp.parseMAML(-1, winMain, ((XmlDocument)Application.Current.Properties["xmlDoc"]).DocumentElement);

                winMain.ShowDialog();
            }
            else
            {
                Environment.Exit(0);
            }
        }

        private void killPreviousTask()
        {
            try
            {
                int nCurrProc = System.Diagnostics.Process.GetCurrentProcess().Id;
                // The name prefix match is case-sensitive. An exception from any process, such as
                // access denied, ends the loop and is swallowed.
                foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcesses())
                {
                    if (p.Id != nCurrProc && p.ProcessName.StartsWith("XMLViewerHPSF"))
                    {
                        p.Kill();
                    }
                }
            }
            catch { }
        }       
    }
}
