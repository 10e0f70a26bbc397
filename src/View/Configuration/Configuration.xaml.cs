using System.Windows.Controls;

namespace Garriria.RevitPlugin.View.Configuration
{
    /// <summary>
    /// Interaction logic for Configuration.xaml
    /// </summary>
    public partial class Configuration : UserControl
    {
        public Configuration()
        {
            // Loads the markup; controls are null until this call returns.
            InitializeComponent();
        }
    }
}
