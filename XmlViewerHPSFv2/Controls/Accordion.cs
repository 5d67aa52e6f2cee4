/*
 * Collapses the other Expander items whenever one expands. When the template is applied, it
 * subscribes to Expanded on each item that is an Expander, and the handler closes every other
 * Expander in Items. Items added after that point get no handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace XmlViewerHPSFv2.Controls
{
    public class Accordion : ItemsControl
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            foreach (object child in Items)
            {
                System.Windows.Controls.Expander expander = child as Expander; 
                if (expander != null)
                {
                    expander.Expanded += new RoutedEventHandler(expander_Expanded);
                }
            }
        }

        void expander_Expanded(object sender, RoutedEventArgs e)
        {
            foreach (object child in Items)
            {
                System.Windows.Controls.Expander expander = child as Expander;
                if (expander != null && expander != sender)
                {
                    expander.IsExpanded = false;
                }
            }
        }
    }
}
