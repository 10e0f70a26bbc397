using System.Windows.Controls;

namespace Garriria.RevitPlugin.View.Lod
{
    /// <summary>
    /// Interaction logic for LodActionView.xaml
    /// </summary>
    public partial class LodActionView : UserControl
    {
        public LodActionView()
        {
            // Loads the markup; controls are null until this call returns.
            InitializeComponent();
        }
    }
}
