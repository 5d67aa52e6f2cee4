/*
 * Code-behind for a vector battery image; the constructor only loads XAML.
 */
namespace PRITEVEL.Controls
{
    public partial class batteryRed
    {
        public batteryRed()
        {
            InitializeComponent();
        }
    }
}
