using System.Windows;

using Garriria.RevitPlugin.ViewModel;

namespace Garriria.RevitPlugin
{
    /// <summary>
    /// Shows plugin windows and tracks whether one is still open.
    /// </summary>
    internal interface IWindowController
    {
        void ShowWindow(ViewModelBase vm);

        /// <summary>
        /// Checks whether there is a window that should be active
        /// </summary>
        bool HasOpenWindow();
    }
}
