using System.Windows;
using System.Windows.Controls;

namespace XmlViewerHPSFv2.Glyphs
{
  public partial class Glyph_Back : UserControl
  {
    public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof (Color), typeof (string), typeof (Glyph_Back));

    public string Color
    {
      get => (string) this.GetValue(Glyph_Back.ColorProperty);
      set => this.SetValue(Glyph_Back.ColorProperty, (object) value);
    }

    public Glyph_Back()
    {
      this.InitializeComponent();
      this.DataContext = (object) this;
    }
  }
}
