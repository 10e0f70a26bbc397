/*
 * Wraps one configured language together with its selection flag for the dialog. IsSelected raises
 * change notifications only on a real change. The owning DatabaseViewmodel relies on those
 * notifications to clear the other languages and update its selected code.
 */
using Garriria.RevitPlugin.Configuration.PluginConfiguration;
using Garriria.RevitPlugin.MVVM;

namespace Garriria.RevitPlugin.ViewModel.Configuration
{
    internal class LanguageViewmodel : ViewModelBase
    {
        #region formatting
        private IGarririaPluginConfigurationDatabaseLanguage language;
        private bool isSelected;
        public LanguageViewmodel()
        {
            // Starts from a new language object made by the registered factory, not from
            // configuration.
            this.language = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<IGarririaPluginConfigurationDatabaseLanguage>();
        }

        public LanguageViewmodel(IGarririaPluginConfigurationDatabaseLanguage language)
        {
            this.language = language;
        }

        #endregion formatting
        #region Properties
        public IGarririaPluginConfigurationDatabaseLanguage Language
        {
            get { return this.language; }
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                // Returning on an unchanged value means a reset to the same value raises no event,
                // so the owner's handler does not run again.
                if (this.isSelected == value)
                {
                    return;
                }

                OnPropertyChanging(() => this.IsSelected);

                this.isSelected = value;

                OnPropertyChanged(() => this.IsSelected);
            }
        }
        #endregion Properties
    }
}
