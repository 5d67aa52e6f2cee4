using System.Windows.Controls;

namespace PRITEVEL.Controls
{
    /// <summary>
    /// The progress shown while BatteryTest runs
    /// </summary>
    public partial class DialogProgress : UserControl
    {
        public DialogProgress()
        {
            // Loads the layout from XAML; the control has no behavior of its own.
            InitializeComponent();
        }
    }
}
