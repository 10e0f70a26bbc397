using System.Windows.Controls;

namespace Garriria.RevitPlugin.View.Neutral
{
    /// <summary>
    /// Interaction logic for NeutralView.xaml
    /// </summary>
    public partial class NeutralView : UserControl
    {
        public NeutralView()
        {
            // Loads the markup; controls are null until this call returns.
            InitializeComponent();
        }
    }
}
