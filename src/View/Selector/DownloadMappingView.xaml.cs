/*
 * Code-behind for the DownloadMappingView user control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Garriria.RevitPlugin.View.Selector
{
    /// <summary>
    /// Interaction logic for DownloadMappingView.xaml
    /// </summary>
    public partial class DownloadMappingView : UserControl
    {
        public DownloadMappingView()
        {
            InitializeComponent();
        }
    }
}
