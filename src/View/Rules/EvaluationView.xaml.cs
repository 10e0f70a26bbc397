using System.Windows.Controls;

namespace Garriria.RevitPlugin.View.Rules
{
    /// <summary>
    /// Interaction logic for EvaluationView.xaml
    /// </summary>
    public partial class EvaluationView : UserControl
    {
        public EvaluationView()
        {
            // Loads the markup; controls are null until this call returns.
            InitializeComponent();
        }
    }
}
