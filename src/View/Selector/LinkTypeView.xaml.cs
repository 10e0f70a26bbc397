using System.Windows.Controls;

namespace Garriria.RevitPlugin.View.Selector
{
    /// <summary>
    /// Interaction logic for LinkTypeView.xaml
    /// </summary>
    public partial class LinkTypeView : UserControl
    {
        public LinkTypeView()
        {
            // Loads the markup; controls are null until this call returns.
            InitializeComponent();
        }
    }
}
