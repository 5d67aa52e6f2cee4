/*
 * A glyph control with a string Color dependency property. It sets its DataContext to itself, so
 * bindings without an explicit source resolve against Color.
 */
using System.Windows;
using System.Windows.Controls;

namespace XmlViewerHPSFv2.Glyphs
{
  public partial class Glyph_Application : UserControl
  {
    public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof (Color), typeof (string), typeof (Glyph_Application));

    public string Color
    {
      get => (string) this.GetValue(ColorProperty);
      set => this.SetValue(ColorProperty, value);
    }

    public Glyph_Application()
    {
      this.InitializeComponent();
      this.DataContext = this;
    }
  }
}
