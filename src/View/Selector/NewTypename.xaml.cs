using System.Windows.Controls;

namespace Garriria.RevitPlugin.View.Selector
{
    /// <summary>
    /// Interaction logic for NewTypename.xaml
    /// </summary>
    public partial class NewTypename : UserControl
    {
        public NewTypename()
        {
            // Loads the markup; controls are null until this call returns.
            InitializeComponent();
        }
    }
}
