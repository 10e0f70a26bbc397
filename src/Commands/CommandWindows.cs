namespace Garriria.RevitPlugin.Commands
{
    using System;

    using Garriria.RevitPlugin.Utils;

    using Serilog;

    /// <summary>
    /// What the ribbon commands share to open their windows, as the Neutraal command does it.
    /// </summary>
    internal static class CommandWindows
    {
        public static bool HasOpenWindow()
        {
            return ServiceLocator.Instance.IsRegistered<IWindowController>() && ServiceLocator.Instance.Resolve<IWindowController>().HasOpenWindow();
        }

        /// <summary>
        /// Runs show on the window thread and waits for it; the window controller is registered
        /// on first use, and errors are only logged.
        /// </summary>
        public static void Show(Action<IWindowController> show)
        {
            var log = ServiceLocator.Instance.Resolve<ILogger>();
            ServiceLocator.Instance.Resolve<IThreadDispatcher>().Context.Send(x =>
            {
                try
                {
                    if (!ServiceLocator.Instance.IsRegistered<IWindowController>())
                        ServiceLocator.Instance.RegisterServiceByInstance<IWindowController>(
                            new WindowController(() => new Garriria.RevitPlugin.View.ContentWindow()));
                    PluginApplication.Init();
                    show(ServiceLocator.Instance.Resolve<IWindowController>());
                }
                catch (Exception e)
                {
                    log.Debug(e.Message);
                    log.Debug(e.StackTrace);
                }
            }, null);
        }
    }
}
