using System.Windows.Controls;

namespace Garriria.RevitPlugin.View.Rules
{
    /// <summary>
    /// Interaction logic for RulesSelectionView.xaml
    /// </summary>
    public partial class RulesSelectionView : UserControl
    {
        public RulesSelectionView()
        {
            // Loads the markup; controls are null until this call returns.
            InitializeComponent();
        }
    }
}
