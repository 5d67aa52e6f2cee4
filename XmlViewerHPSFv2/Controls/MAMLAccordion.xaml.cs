/*
 * Ties the visibility of MAMLAnswer to the expander state. Collapsing hides it and frees its
 * layout space (Collapsed, not Hidden), and expanding shows it again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace XmlViewerHPSFv2.Controls
{
    /// <summary>
    /// Interaction logic for MAMLAccordion.xaml
    /// </summary>
    public partial class MAMLAccordion : UserControl
    {
        public MAMLAccordion()
        {
            InitializeComponent();
        }

        private void MAMLExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            MAMLAnswer.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void MAMLExpander_Expanded(object sender, RoutedEventArgs e)
        {
            MAMLAnswer.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
