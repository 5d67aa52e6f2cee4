/*
 * A glyph control exposing a string Color dependency property. DataContext is set to itself, so
 * source-less bindings resolve against Color.
 */
using System.Windows;
using System.Windows.Controls;

namespace XmlViewerHPSFv2.Glyphs
{
  public partial class Glyph_Back : UserControl
  {
    public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof (Color), typeof (string), typeof (Glyph_Back));

    public string Color
    {
      get => (string) this.GetValue(ColorProperty);
      set => this.SetValue(ColorProperty, value);
    }

    public Glyph_Back()
    {
      this.InitializeComponent();
      this.DataContext = this;
    }
  }
}
