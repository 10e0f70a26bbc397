using System.Windows;

namespace Garriria.RevitPlugin.View
{
    /// <summary>
    /// Interaction logic for ContentWindow.xaml
    /// </summary>
    public partial class ContentWindow : Window
    {
        public ContentWindow()
        {
            // Loads the window markup; named elements exist only after this.
            InitializeComponent();
        }
    }
}
