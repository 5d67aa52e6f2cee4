/*
 * Small user control that exposes a string Color dependency property and makes itself its own
 * DataContext, so bindings in its markup can read Color without naming a source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace XmlViewerHPSFv2.Glyphs
{
    public partial class Glyph_Printer : UserControl
    {

        public string Color
        {
            get { return (string)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(string), typeof(Glyph_Printer));

        public Glyph_Printer()
        {
            InitializeComponent();
            this.DataContext = this;
        }
    }
}
