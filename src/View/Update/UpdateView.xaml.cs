using System.Windows.Controls;

namespace Garriria.RevitPlugin.View.Update
{
    /// <summary>
    /// Interaction logic for UpdateView.xaml
    /// </summary>
    public partial class UpdateView : UserControl
    {
        public UpdateView()
        {
            // Loads the markup; controls are null until this call returns.
            InitializeComponent();
        }
    }
}
