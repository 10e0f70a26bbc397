using System;
using System.Collections.Generic;
using System.IO;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Garriria.RevitPlugin.Commands;
using Garriria.RevitPlugin.Configuration;
using Garriria.RevitPlugin.Configuration.PluginConfiguration;
using Garriria.RevitPlugin.Controllers;
using Garriria.RevitPlugin.EventManager;
using Garriria.RevitPlugin.Model;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying;
using Garriria.RevitPlugin.Model.Materials;
using Garriria.RevitPlugin.Model.SharedParameters;
using Garriria.RevitPlugin.Model.Translations;
using Garriria.RevitPlugin.Ribbon;
using Garriria.RevitPlugin.Utils;
using Garriria.RevitPlugin.Utils.EntityGuards;

using Serilog;

namespace Garriria.RevitPlugin
{
    /// <summary>
    /// The add-in's entry point, named in Garriria.addin: Revit creates it and calls OnStartup,
    /// which registers the services and builds the ribbon.
    /// </summary>
    public class AddinBase : IExternalApplication
    {
        private readonly List<IDisposable> started = new List<IDisposable>();

        private CommandContainer commands;

        public Result OnStartup(UIControlledApplication application)
        {
            RegisterServices(application, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Garriria"));

            var dispatcher = new ThreadDispatcher();
            started.Add(dispatcher);
            ServiceLocator.Instance.RegisterServiceByInstance<IThreadDispatcher>(dispatcher);
            // Built here, on Revit's thread, whose dispatcher it keeps.
            ServiceLocator.Instance.RegisterServiceByInstance<IExternalEventManager>(new ExternalEventManager("Garriria"));

            commands = new CommandContainer(this);
            commands.BuildRibbon(application);
            // The saved language applies from the start; a Save applies a new one at once.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.Language)) ServiceLocator.Instance.GetInstance<ITranslator>().TranslateRibbon(Properties.Settings.Default.Language);
            application.ViewActivated += GarririaLodComboBox.ViewActivated;
            application.EnableDisableNeutral(ServiceLocator.Instance.GetInstance<IGarririaConfigurationProvider>().GetSelectedDatabase()?.SupportsNeutral == true);
            return Result.Succeeded;
        }

        /// <summary>
        /// Registers the services that need no window: the log, the stored settings, the shared
        /// parameter file and the configuration providers.
        /// </summary>
        internal void RegisterServices(UIControlledApplication application, string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            var logger = new LoggerConfiguration().MinimumLevel.Debug()
                .WriteTo.File(Path.Combine(dataFolder, "Garriria.log")).CreateLogger();
            started.Add(logger);
            ServiceLocator.Instance.RegisterServiceByInstance<ILogger>(logger);

            var settings = new EntityGuard<GarririaMainSettings>(typeof(ProjectInfo), application);
            var settingsV2 = new EntityGuard<GarririaMainSettingsV2Store>(typeof(ProjectInfo), application);
            started.Add(settings);
            started.Add(settingsV2);
            ServiceLocator.Instance.RegisterServiceByInstance<IEntityGuard<GarririaMainSettings>>(settings);
            ServiceLocator.Instance.RegisterServiceByInstance<IEntityGuard<GarririaMainSettingsV2Store>>(settingsV2);

            ServiceLocator.Instance.RegisterServiceByInstance<ISharedParameters>(
                new SharedParameters(new FileInfo(Path.Combine(dataFolder, "GarririaSharedParameters.txt")), application));
            ServiceLocator.Instance.RegisterServiceByInstance<IGarririaConfigurationProvider>(new GarririaConfigurationProvider());
            ServiceLocator.Instance.RegisterServiceByInstance<IGarririaParameterMappingProvider>(new GarririaParameterMappingProvider());
            ServiceLocator.Instance.RegisterServiceByInstance<IFourFlyingInterface>(new FourFlyingInterface());
            application.ViewActivated += (s, e) => { if (e.PreviousActiveView?.Document != e.Document) ServiceLocator.Instance.GetInstance<IMaterialLib>().ClearCache(); };
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            ServiceLocator.Instance.GetInstance<IBaseLogicController>().CloseSocket();
            application.ViewActivated -= GarririaLodComboBox.ViewActivated;
            commands?.Dispose();
            started.ForEach(X => X.Dispose());
            started.Clear();
            return Result.Succeeded;
        }
    }
}
