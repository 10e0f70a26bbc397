/*
 * Drives product selection for a Revit document. OnProductSelected gets a token and a system
 * description from IFourFlyingInterface, converts it with FourFlyingToGarriria.ToSystem, and
 * raises ProductSelected with the product. Details from the document's project information go with
 * the request. Any exception is logged, shown in a message box, and reported as an event with a
 * null product. ActiveModel holds the currently shown child view model.
 */
using Garriria.RevitPlugin.Configuration.PluginConfiguration;
using Garriria.RevitPlugin.MVVM;
using Garriria.RevitPlugin.Model;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying.Mapping;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using Garriria.RevitPlugin.Properties;
using Garriria.RevitPlugin.Resources.Languages;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace Garriria.RevitPlugin.ViewModel.Selector
{
    /// <summary>
    /// Product is null when fetching or converting the system threw.
    /// </summary>
    internal class ProductSelectedEventArgs : EventArgs
    {
        public IGarririaSystem Product { get; set; } = null!;
    }

    internal class SelectorViewModel : ViewModelBase
    {
        /// <summary>
        /// Captured from the constructing thread.
        /// </summary>
        private System.Threading.SynchronizationContext context;
        private ViewModelBase? activeModel = null;
        private Autodesk.Revit.DB.Document? document;

        internal event EventHandler<ProductSelectedEventArgs>? ProductSelected;

        /// <summary>
        /// Nothing is fetched when there are no subscribers; the fetch runs synchronously on the
        /// calling thread.
        /// </summary>
        protected virtual void OnProductSelected(string productCode)
        {
            var handler = ProductSelected;
            var logger = ServiceLocator.Instance.Resolve<Serilog.ILogger>();
            if (handler != null)
            {
                try
                {
                    Trace.TraceInformation("getting token 4fl");
                    logger.Information("getting token 4fl");
                    // The token is fetched first and then passed to GetSystem below.
                    var token = ServiceLocator.Instance.GetInstance<IFourFlyingInterface>().GetToken();
                    logger.Information("fetchng system 4FL");
                    
                    var proj = new Model.ProjectInformation();
                    // Relies on the constructor having stored the document. When
                    // ProjectInformation is null, only ClientId is sent.
                    var revitProj = this.document!.ProjectInformation;

                    // ClientId comes from saved user settings whether or not project information
                    // exists.
                    proj.ClientId = Garriria.RevitPlugin.Properties.Settings.Default.UserCode;
                    if (revitProj != null)
                    {

                        proj.Address = revitProj.Address;
                        proj.Author = revitProj.Author;
                        proj.BuildingName = revitProj.BuildingName;
                        proj.ClientName = revitProj.ClientName;
                        proj.IssueDate = revitProj.IssueDate;
                        proj.Name = revitProj.Name;
                        proj.Number = revitProj.Number;
                        proj.OrganizationDescription = revitProj.OrganizationDescription;
                        proj.OrganizationName = revitProj.OrganizationName;
                        proj.Status = revitProj.Status;
                        // BuildingType is filled only if the document has energy data settings.
                        var settings = Autodesk.Revit.DB.Analysis.EnergyDataSettings.GetFromDocument(document);
                        if (settings != null)
                        {
                            proj.BuildingType = settings.BuildingType.ToString();
                        }
                    }

                    var result = ServiceLocator.Instance.GetInstance<IFourFlyingInterface>().GetSystem(productCode, token, proj);
                    // Material lookups go through result.FetchMaterial; the attributes argument is
                    // ignored.
                    var product = FourFlyingToGarriria.ToSystem(result, (y, attributes) => result.FetchMaterial(y));

                    // If conversion returns null, no event is raised, unlike the failure path
                    // below, which raises one with a null product.
                    if (product != null)
                    {
                        handler(this, new ProductSelectedEventArgs() { Product = product });
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.Message);
                    Trace.TraceError(e.StackTrace);
                    logger.Error(e.Message);
                    logger.Error(e.StackTrace);
                    // The message combines the localized JSON error text with the exception
                    // message.
                    MessageBox.Show((Resources.Languages.Resources.JsonError + "\n" + e.Message), Resources.Languages.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    // Subscribers are still notified so they can react to the failure, but they
                    // must handle a null product.
                    handler(this, new ProductSelectedEventArgs() { Product = null! });
                }
            }
        }

        public SelectorViewModel(Autodesk.Revit.DB.Document document) : base("Garriria") 
        {
            context = System.Threading.SynchronizationContext.Current!;
            this.document = document;
            var config = ServiceLocator.Instance.GetInstance<IGarririaConfigurationProvider>().LoadAvailableConfiguration();
            // Without a configuration the constructor stops here; the document is already stored.
            if (config == null)
                return;

            var available = config.AvailableDatabases.FirstOrDefault(X => string.Equals(X.DatabaseCode, Settings.Default.DatabaseCode));
        }

        /// <summary>
        /// Turns a child view model's close request into this view model's own close request.
        /// </summary>
        void Vm_CloseRequested(object sender, EventArgs e)
        {
            OnCloseRequested();
        }

        /// <summary>
        /// Returns null before the first assignment. The setter skips the same reference and raises
        /// Changing before and Changed after the swap.
        /// </summary>
        public ViewModelBase ActiveModel
        {
            get => activeModel!;
            set
            {
                if (this.activeModel == value)
                    return;

                OnPropertyChanging(() => ActiveModel);
                this.activeModel = value;
                OnPropertyChanged(() => ActiveModel);
            }
        }
    }
}
