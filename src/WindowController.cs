using System;
using System.Windows;

using Garriria.RevitPlugin.ViewModel;

namespace Garriria.RevitPlugin
{
    /// <summary>
    /// Shows each view model in a window made by the factory; the window closes when its model
    /// asks to, and counts as open until it has closed.
    /// </summary>
    internal class WindowController : IWindowController
    {
        private readonly Func<Window> windowFactory;
        private Window openWindow;

        public WindowController(Func<Window> windowFactory)
        {
            this.windowFactory = windowFactory;
        }

        /// <summary>
        /// Shown modeless, so the caller returns at once and Revit stays free to run the work the
        /// model queues.
        /// </summary>
        public void ShowWindow(ViewModelBase vm)
        {
            var window = windowFactory();
            window.DataContext = vm;
            window.Title = vm.Title;

            EventHandler close = (s, e) => window.Close();
            vm.CloseRequested += close;
            // Closing the window by hand unhooks the model, so a later request cannot close it
            // twice.
            window.Closed += (s, e) =>
            {
                vm.CloseRequested -= close;
                if (openWindow == window)
                    openWindow = null;
            };

            openWindow = window;
            window.Show();
        }

        public bool HasOpenWindow()
        {
            return openWindow != null;
        }
    }
}
