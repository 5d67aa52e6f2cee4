using System.Windows.Controls;

namespace XmlViewerHPSFv2.Controls
{
    /// <summary>
    /// Interaction logic for MAMLPara.xaml: one paragraph of a MAML topic
    /// </summary>
    public partial class MAMLPara : UserControl
    {
        /// <summary>
        /// MamlParser creates a new instance for every paragraph, title, spacer and list marker.
        /// </summary>
        public MAMLPara()
        {
            InitializeComponent();
        }
    }
}
