using System.Windows.Controls;

namespace Garriria.RevitPlugin.View.Selector
{
    /// <summary>
    /// Interaction logic for NotificationView.xaml
    /// </summary>
    public partial class NotificationView : UserControl
    {
        public NotificationView()
        {
            // Loads the markup; controls are null until this call returns.
            InitializeComponent();
        }
    }
}
