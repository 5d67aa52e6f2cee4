// Stand-in for HelpPane, Windows' Help Pane (a host component): the viewer hands it mshelp:// tasks to show.
// It writes the task to the trace listeners.
namespace HelpPane
{
    public class HxHelpPaneClass
    {
        public void DisplayTask(string bstrTaskURL)
        {
            System.Diagnostics.Trace.WriteLine("Help Pane task: " + bstrTaskURL);
        }
    }
}
