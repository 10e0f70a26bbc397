using System.Windows.Controls;

namespace Garriria.RevitPlugin.View.Selector
{
    /// <summary>
    /// Interaction logic for SelectorView.xaml
    /// </summary>
    public partial class SelectorView : UserControl
    {
        public SelectorView()
        {
            // Loads the markup; controls are null until this call returns.
            InitializeComponent();
        }
    }
}
