using System.Windows;
using System.Windows.Controls;

namespace XmlViewerHPSFv2.Glyphs
{
  public partial class Glyph_Application : UserControl
  {
    public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof (Color), typeof (string), typeof (Glyph_Application));

    public string Color
    {
      get => (string) this.GetValue(Glyph_Application.ColorProperty);
      set => this.SetValue(Glyph_Application.ColorProperty, (object) value);
    }

    public Glyph_Application()
    {
      this.InitializeComponent();
      this.DataContext = (object) this;
    }
  }
}
