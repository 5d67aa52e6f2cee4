/*
 * Code-behind with no logic of its own; the constructor only loads the content defined in its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace XmlViewerHPSFv2.Controls
{
    /// <summary>
    /// Interaction logic for MAMLTable.xaml
    /// </summary>
    public partial class MAMLTable : UserControl
    {
        public MAMLTable()
        {
            InitializeComponent();
        }

      

    }
}
