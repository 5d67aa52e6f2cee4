/*
 * A glyph control with a string Color dependency property. It sets its DataContext to itself, so
 * bindings without an explicit source resolve against Color.
 */
using System.Windows;
using System.Windows.Controls;

namespace XmlViewerHPSFv2.Glyphs
{
  public partial class Glyph___Circle_X : UserControl
  {
    public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof (Color), typeof (string), typeof (Glyph___Circle_X));

    public string Color
    {
      get => (string) this.GetValue(ColorProperty);
      set => this.SetValue(ColorProperty, value);
    }

    public Glyph___Circle_X()
    {
      this.InitializeComponent();
      this.DataContext = this;
    }
  }
}
