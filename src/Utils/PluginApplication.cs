/*
 * Makes sure a WPF Application exists in the process and, when this code creates it, stops it from
 * shutting down by itself.
 */
using System.Windows;

namespace Garriria.RevitPlugin.Utils
{
    public static class PluginApplication
    {
        private static System.Windows.Application application;

        public static void Init()
        {
            if (Application.Current == null)
            {
                if (application == null)
                    application = new Application();

                // A new Application becomes Application.Current, and with OnExplicitShutdown
                // closing its last window does not end it.
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            }
        }
    }

}
