namespace Garriria.RevitPlugin.Commands
{
    using System.Collections.Generic;
    using System.Linq;

    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Events;

    using Garriria.RevitPlugin.Configuration.PluginConfiguration;
    using Garriria.RevitPlugin.Model;
    using Garriria.RevitPlugin.Model.SystemConstants;
    using Garriria.RevitPlugin.Ribbon;
    using Garriria.RevitPlugin.Utils.EntityGuards;
    using Garriria.RevitPlugin.ViewModel.Lod;

    /// <summary>
    /// The LOD combo: choosing a LOD offers the changes it allows, or makes it the document's
    /// standard LOD straight away; activating a view shows that document's LOD.
    /// </summary>
    [ComboBox(TabName = "addins", PanelName = "DorraVel Garriria", Name = "LOD", PanelIndex = 5)]
    public class GarririaLodComboBox
    {
        // Kept from the last activated view, since the combo's own event carries no document.
        private static UIApplication application;

        // Set while the combo is made to show the document's LOD, so that is not taken as a choice.
        private static bool showingDocumentLod;

        public static List<string> Options()
        {
            return ServiceLocator.Instance.GetInstance<ILodProvider>().GetAvailableLODs().Select(X => X.DisplayName).ToList();
        }

        public static void CurrentChanged(object sender, ComboBoxCurrentChangedEventArgs e)
        {
            var doc = application?.ActiveUIDocument?.Document;
            if (showingDocumentLod || doc == null)
                return;
            if (CommandWindows.HasOpenWindow())
                return;

            var lod = ServiceLocator.Instance.GetInstance<ILodProvider>().GetAvailableLODs().FirstOrDefault(X => X.DisplayName == e.NewValue?.Name);
            if (lod == null)
                return;

            var vm = new LodActionViewModel(lod);
            vm.Initialise(doc);
            if (!vm.ShouldShowForm)
            {
                if (vm.CommandChangeStandardLod.CanExecute(null))
                    vm.CommandChangeStandardLod.Execute(null);
                return;
            }

            CommandWindows.Show(wc => wc.ShowWindow(vm));
        }

        /// <summary>
        /// Hooked to ViewActivated at start-up, after the entity guards, which by then track the
        /// document; without stored settings the default LOD is shown.
        /// </summary>
        internal static void ViewActivated(object sender, ViewActivatedEventArgs e)
        {
            application = sender as UIApplication;
            var settings = ServiceLocator.Instance.GetInstance<IEntityGuard<GarririaMainSettings>>().GetEntity(e.Document) ?? new GarririaMainSettings();
            showingDocumentLod = true;
            try
            {
                application.SetVisualLod(settings.LOD);
            }
            finally
            {
                showingDocumentLod = false;
            }
        }
    }
}
