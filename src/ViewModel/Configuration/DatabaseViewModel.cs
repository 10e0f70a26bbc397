/*
 * Wraps one configured database for the dialog and builds a LanguageViewmodel for each of its
 * languages, exposed through a view sorted by label. SelectedLanguage, a language code, and the
 * IsSelected flags of the language items are kept in sync both ways. Setting the code marks the
 * matching item, and an item becoming selected clears the others and sets the code. IsSelected on
 * the database itself is what the parent view model watches to keep a single database selected.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Garriria.RevitPlugin.Configuration.PluginConfiguration;
using Garriria.RevitPlugin.MVVM;
using System.Windows.Data;

namespace Garriria.RevitPlugin.ViewModel.Configuration
{
    internal class DatabaseViewmodel : ViewModelBase
    {
        #region formatting
        private ObservableCollection<LanguageViewmodel> languages = new ObservableCollection<LanguageViewmodel>();
        private IGarririaPluginConfigurationDatabase database;
        private ICollectionView roLanguages;
        private string selectedLanguage;
        private bool hasMultipleLanguages;
        private bool isSelected;

        public DatabaseViewmodel()
        {
            // Starts from a new, empty database object made by the registered factory instead of a
            // configured one.
            this.database = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<IGarririaPluginConfigurationDatabase>();

            this.Initialise();
        }

        public DatabaseViewmodel(IGarririaPluginConfigurationDatabase database)
        {
            this.database = database;

            this.Initialise();
        }

        private void Initialise()
        {
            this.database.Languages.ForEach(X =>
            {
                this.languages.Add(new LanguageViewmodel(X));
            });

            this.languages.ToList().ForEach(X =>
            {
                // The handlers are attached after all items exist, so each language takes part in
                // the single-selection rule.
                X.PropertyChanged += this.Language_PropertyChanged;
            });

            this.roLanguages = (new CollectionViewSource() { Source = this.languages }).View;
            this.roLanguages.SortDescriptions.Add(new SortDescription("Language.Label", ListSortDirection.Ascending));

            // Selects the first language in configuration order through the setter, which also
            // marks that item. With no languages the value is null, which equals the initial
            // field, so nothing happens.
            this.SelectedLanguage = this.languages.Select(X => X.Language.Code).FirstOrDefault();
            this.hasMultipleLanguages = true;
        }

        /// <summary>
        /// When an item becomes selected, the other selected items are cleared and its code becomes
        /// SelectedLanguage. For example, selecting "en" while "fr" is selected clears "fr" and
        /// sets SelectedLanguage to "en".
        /// </summary>
        private void Language_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LanguageViewmodel lang = sender as LanguageViewmodel;
            if (lang == null)
                return;

            if (!lang.IsSelected)
                return;

            foreach (LanguageViewmodel item in this.languages.Where(X => X.IsSelected).Where(X => X != lang).ToList())
            {
                item.IsSelected = false;
            }

            this.SelectedLanguage = lang.Language.Code;

        }

        #endregion formatting
        #region Properties
        public IGarririaPluginConfigurationDatabase Database { get { return this.database; } }
        public ICollectionView Languages
        {
            get
            {
                return this.roLanguages;
            }
        }
        public bool HasMultipleLanguages
        {
            get
            {
                return this.hasMultipleLanguages;
            }
        }
        public string SelectedLanguage
        {
            get
            {
                return this.selectedLanguage;
            }
            set
            {
                if (String.Equals(this.selectedLanguage, value))
                {
                    return;
                }

                this.OnPropertyChanging(() => this.SelectedLanguage);

                this.selectedLanguage = value;

                // The field is assigned before the item is marked. The handler triggered by
                // marking it then sets the same code, finds it equal and returns, which ends the
                // round trip. A code that matches no item marks nothing and leaves the other flags
                // as they were.
                LanguageViewmodel selectedLanguage = this.languages.FirstOrDefault(X => String.Equals(X.Language.Code, value));
                if (selectedLanguage != null)
                {
                    selectedLanguage.IsSelected = true;
                }

                this.OnPropertyChanged(() => this.SelectedLanguage);
            }
        }
        /// <summary>
        /// ConfigurationViewModel listens to this property's change event to clear the other
        /// databases.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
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
