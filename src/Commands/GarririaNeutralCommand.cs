/*
 * Runs the ribbon command that flips the document's DisplayNonNeutral setting and opens the
 * neutral window. Execute gates on CanExec and reads the stored GarririaMainSettings through an
 * entity guard. It then does all UI and model work inside one synchronous Send on the dispatcher's
 * SynchronizationContext. That work shows the window, flips the flag, updates the ribbon and
 * writes the settings back into the document. Errors there are logged at debug level, and the
 * command still returns Succeeded.
 */
namespace Garriria.RevitPlugin.Commands
{
    using System;

    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    using Garriria.RevitPlugin.Configuration.PluginConfiguration;
    using Garriria.RevitPlugin.Model;
    using Garriria.RevitPlugin.Ribbon;
    using Garriria.RevitPlugin.Utils;
    using Garriria.RevitPlugin.Utils.EntityGuards;
    using Garriria.RevitPlugin.ViewModel.Neutral;

    using Serilog;

    /// <summary>
    /// Manual mode means Revit opens no transaction for this command, so saving the settings below
    /// starts its own Transaction.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    [Button("addins", "DorraVel Garriria", "Neutraal", "Neutraal",
        Image = "Resources.Garriria_Neutraal_Merkloos_16.png", LargeImage = "Resources.Garriria_Neutraal_Merkloos_32.png",
        PanelIndex = 3)]
    public class GarririaNeutralCommand : IExternalCommand
    {

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!CanExec(commandData.Application))
            {
                return Result.Cancelled;
            }
            
            var context = ServiceLocator.Instance.Resolve<IThreadDispatcher>();
            var settingsGuard = ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettings>>();
            var settings = settingsGuard.GetEntity(commandData.Application.ActiveUIDocument.Document);
            var log = ServiceLocator.Instance.Resolve<ILogger>();
            // A document with no stored settings starts from a new GarririaMainSettings, which is
            // then written back at the end.
            if (settings == null)
                settings = new GarririaMainSettings();
            // Captured before the flip, so the view model gets the old value. Example: stored
            // false builds the window with false, stores true, and calls ActivateDeactivateNeutral
            // with false.
            var displayNonNeutral = settings.DisplayNonNeutral;
            
            context.Context.Send(x =>
            {
                try
                {
                    // Registered once on first use, then reused by later runs and by the
                    // open-window check in CanExec.
                    if (!ServiceLocator.Instance.IsRegistered<IWindowController>())
                        ServiceLocator.Instance.RegisterServiceByInstance<IWindowController>(
                            new WindowController(() => new Garriria.RevitPlugin.View.ContentWindow()));
                    PluginApplication.Init();
                    var wc = ServiceLocator.Instance.Resolve<IWindowController>();
                    var vm = new NeutralViewModel(displayNonNeutral);
                    wc.ShowWindow(vm);



                    settings.DisplayNonNeutral = !settings.DisplayNonNeutral;
                    GUIConfigurationChanges.ActivateDeactivateNeutral(commandData.Application,
                        !settings.DisplayNonNeutral);
                    using (var t = new Transaction(commandData.Application.ActiveUIDocument.Document, "Garriria Settings stored"))
                    {
                        t.Start();
                        settingsGuard.SetEntity(settings, commandData.Application.ActiveUIDocument.Document);
                        t.Commit();
                    }
                }
                catch (Exception e)
                {
                    // An exception skips the remaining steps, so a failure in ShowWindow leaves
                    // the flag unflipped and nothing stored.
                    log.Debug(e.Message);
                    log.Debug(e.StackTrace);
                    if (e.InnerException != null)
                        log.Debug(e.InnerException.Message);
                }
            }, null);
            return Result.Succeeded;
            
        }

        private bool CanExec(UIApplication applicationData)
        {
            if (applicationData.ActiveUIDocument?.Document == null)
            {
                return false;
            }

            if (ServiceLocator.Instance.IsRegistered<IWindowController>() && ServiceLocator.Instance.Resolve<IWindowController>().HasOpenWindow())
            {
                return false;
            }

            // Language and DatabaseCode must both be non-blank; null, empty or whitespace in
            // either disables the command.
            return !(string.IsNullOrWhiteSpace(Properties.Settings.Default.Language) || string.IsNullOrWhiteSpace(Properties.Settings.Default.DatabaseCode));
        }
    }
}
