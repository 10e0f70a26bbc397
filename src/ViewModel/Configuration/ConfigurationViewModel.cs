/*
 * Backs the configuration dialog. The constructor loads the plugin configuration through the
 * service locator and wraps each available database in a DatabaseViewmodel. It exposes those
 * databases through a sorted view, then restores the saved database, language and user code from
 * application settings. Only one database stays selected: each database's PropertyChanged is
 * watched, and the others are cleared whenever one becomes selected. Saving writes the settings
 * back, translates the ribbon into the chosen language and asks the view to close. Both the error
 * interfaces and the save command's enablement read from a single dictionary that maps each
 * property name to its messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.UI;
using Garriria.RevitPlugin.Configuration.PluginConfiguration;
using Garriria.RevitPlugin.Model.Translations;
using Garriria.RevitPlugin.MVVM;
using System.Windows.Data;
using System.Windows.Input;
using System.Diagnostics;

namespace Garriria.RevitPlugin.ViewModel.Configuration
{
    internal class ConfigurationViewModel : ViewModelBase, IDataErrorInfo, INotifyDataErrorInfo
    {
        #region formatting
        /// <summary>
        /// Maps a property name to its messages. HasErrors, Error, the indexer and GetErrors all
        /// read only this dictionary.
        /// </summary>
        private Dictionary<string, List<string>> OpenErrors = new Dictionary<string, List<string>>();
        private ObservableCollection<DatabaseViewmodel> databases = new ObservableCollection<DatabaseViewmodel>();
        private string version;
        private IGarririaPluginConfiguration pluginConfiguration;
        /// <summary>
        /// The dialog binds to this sorted view, not to the collection itself.
        /// </summary>
        private ICollectionView roDatabases;
        private DatabaseViewmodel selectedDatabase;
        private string username;
        private bool allowGarririaToShareDetails;
        private bool hasMultipleDatabases;
        private RelayCommand commandSave;
        private RelayCommand commandHelp;
        private UIApplication application;

        /// <summary>
        /// Leaves the configuration, the view and the selection null, so Databases returns null.
        /// </summary>
        public ConfigurationViewModel()
        {

        }

        public ConfigurationViewModel(UIApplication application) : base("Configuration")
        {
            this.application = application;

            // When no configuration is available the constructor stops here. Databases then stays
            // null, no settings are loaded, and Version is null.
            this.pluginConfiguration = ServiceLocator.Instance.GetInstance<IGarririaConfigurationProvider>().LoadAvailableConfiguration();
            if (this.pluginConfiguration == null)
            {
                return;
            }

            // Initialise has to run first, because LoadSettings looks for the saved database among
            // the wrappers that Initialise creates.
            this.Initialise();

            this.LoadSettings();

            this.version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void Initialise()
        {
            this.pluginConfiguration.AvailableDatabases.ForEach(x =>
            {
                databases.Add(new DatabaseViewmodel(x));
            });

            databases.ToList().ForEach(x =>
            {
                // The handlers are attached only after every wrapper exists, so the
                // single-selection rule covers them all.
                x.PropertyChanged += Database_PropertyChanged;
            });

            this.roDatabases = (new CollectionViewSource() { Source = this.databases }).View;
            // The sort path is resolved on each DatabaseViewmodel through its Database property.
            this.roDatabases.SortDescriptions.Add(new SortDescription("Database.DatabaseLabel", ListSortDirection.Ascending));

            // The default is the first database in configuration order, not the first in the
            // sorted view.
            this.SelectedDatabase = this.databases.FirstOrDefault();
            this.selectedDatabase.IsSelected = true;
        }



        /// <summary>
        /// Acts only when the sender is now selected. For example, if A is selected and B becomes
        /// selected, this clears A and makes B the SelectedDatabase. A's own change event re-enters
        /// this handler but returns early, because A is no longer selected.
        /// </summary>
        private void Database_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DatabaseViewmodel db = sender as DatabaseViewmodel;
            if (db == null)
                return;

            if (!db.IsSelected)
                return;

            this.databases.Where(X => X.IsSelected).Where(X => X != db).ToList().ForEach(X => X.IsSelected = false);

            this.SelectedDatabase = db;

        }

        #endregion formatting
        #region Properties

        public bool AllowGarririaToShareDetails
        {
            get { return this.allowGarririaToShareDetails; }
            set
            {
                // Like the other setters here, it does nothing when the value is unchanged;
                // otherwise it raises Changing before the assignment and Changed after it.
                if (this.allowGarririaToShareDetails == value) { return; }

                OnPropertyChanging(() => this.AllowGarririaToShareDetails);

                this.allowGarririaToShareDetails = value;

                OnPropertyChanged(() => this.AllowGarririaToShareDetails);
            }
        }
        public string UserName
        {
            get { return this.username; }
            set
            {
                // The static String.Equals also treats two nulls as equal.
                if (String.Equals(this.username, value)) { return; }

                OnPropertyChanging(() => this.UserName);

                this.username = value;

                OnPropertyChanged(() => this.UserName);
            }
        }
        public DatabaseViewmodel SelectedDatabase
        {
            get
            {
                return selectedDatabase;
            }
            set
            {
                // Compares by reference, so only a different wrapper instance raises
                // notifications.
                if (this.selectedDatabase == value) { return; }

                OnPropertyChanging(() => this.SelectedDatabase);

                this.selectedDatabase = value;

                OnPropertyChanged(() => this.SelectedDatabase);
            }
        }
        public string Version { get { return this.version; } }
        public ICollectionView Databases
        {
            get
            {
                return this.roDatabases;
            }
        }

        #endregion Properties
        #region Commands
        public ICommand CommandSave
        {
            get
            {
                // The command is created on first access. It is disabled whenever HasErrors is
                // true.
                return this.commandSave ?? (this.commandSave = new RelayCommand(X => this.GoSave(X), X => this.CanSave(X)));
            }
        }

        private bool CanSave(object x)
        {
            return !this.HasErrors;
        }

        private void GoSave(object x)
        {
            this.SaveSettings();

            // The close request comes only after the settings are saved and the ribbon has been
            // translated.
            OnCloseRequested();
        }

        public ICommand CommandHelp
        {
            get
            {
                return this.commandHelp ?? (this.commandHelp = new RelayCommand(X => this.GoHelp(), X => true));
            }
        }

        private void GoHelp()
        {
            string helpUrl = Resources.Languages.Resources.OpenHelp;
            // Culture names use a hyphen and language codes here use an underscore, so "fr-FR"
            // becomes "fr_FR" before comparing. Before any language is applied there is no culture.
            var language = Resources.Languages.Resources.Culture?.Name.Replace("-", "_");
            var helpPageUrl = "";

            // The break leaves only the inner loop. If no language code matches, the help page of
            // the language selected in the dialog is opened.
            foreach (var db in this.pluginConfiguration.AvailableDatabases.Where(z => z.DatabaseCode == this.SelectedDatabase.Database.DatabaseCode))
            {
                foreach (var l in db.Languages)
                {
                    if (l.Code == language)
                    {
                        helpPageUrl = l.HelpUrl;
                        break;
                    }
                }
            }

            if (helpPageUrl == "")
                helpPageUrl = this.SelectedDatabase.Database.Languages.FirstOrDefault(l => l.Code == this.SelectedDatabase.SelectedLanguage)?.HelpUrl;

            // With UseShellExecute, the URL opens through the system's default handler rather than
            // as an executable.
            Process.Start(new ProcessStartInfo(helpPageUrl) { UseShellExecute = true });
        }
        #endregion Commands
        #region Settings
        private void LoadSettings()
        {
            var dbCode = Properties.Settings.Default.DatabaseCode;
            var language = Properties.Settings.Default.Language;
            var userCode = Properties.Settings.Default.UserCode;
            // Assigns the field directly, so no change notification is raised for the user name.
            this.username = userCode;
            // If the saved code matches no database (first run, say), the default chosen in
            // Initialise stays selected.
            var savedDatabase = this.databases.ToList().FirstOrDefault(X => String.Equals(X.Database.DatabaseCode, dbCode));
            if (savedDatabase != null)
            {
                this.SelectedDatabase = savedDatabase;
                // If the saved language is not among this database's languages, the code is still
                // stored but no language item is marked selected.
                this.selectedDatabase.SelectedLanguage = language;
                // This fires Database_PropertyChanged, which clears the default chosen in
                // Initialise. For example, if default A was selected and the saved database is B,
                // A ends up unselected.
                this.SelectedDatabase.IsSelected = true;
            }
        }

        private void SaveSettings()
        {
            // With no selected database, both the database code and the language are saved as
            // empty strings.
            Properties.Settings.Default.DatabaseCode = this.SelectedDatabase == null ? "" : this.SelectedDatabase.Database.DatabaseCode;
            Properties.Settings.Default.Language = this.SelectedDatabase == null ? "" : this.SelectedDatabase.SelectedLanguage;
            Properties.Settings.Default.UserCode = this.username;
            Properties.Settings.Default.Save();

            string language = this.SelectedDatabase == null ? "" : this.SelectedDatabase.SelectedLanguage;
            ITranslator translator = ServiceLocator.Instance.GetInstance<ITranslator>();
            // The ribbon is translated into the language just saved, or "" when no database is
            // selected.
            translator.TranslateRibbon(language);
        }

        #endregion Settings
        #region Errors
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        protected virtual void OnErrorsChanged(DataErrorsChangedEventArgs e)
        {
            // Copying the handler to a local first means an unsubscribe between the null check and
            // the call cannot leave it null.
            EventHandler<DataErrorsChangedEventArgs> handler = this.ErrorsChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnErrorsChanged(System.String property)
        {
            this.OnErrorsChanged(new DataErrorsChangedEventArgs(property));
        }

        #endregion Errors

        #region IDataErrorInfo Members

        #region Error
        public string Error
        {
            // Only non-blank messages decide whether there is an error, but the join includes
            // blank ones too. For example, {"A": ["", "x"]} gives an empty line followed by "x".
            get { return OpenErrors.SelectMany(X => X.Value).Where(X => !string.IsNullOrWhiteSpace(X)).Count() > 0 ? String.Join(Environment.NewLine, OpenErrors.SelectMany(X => X.Value)) : string.Empty; }
        }
        #endregion Error

        #region HasErrors
        public bool HasErrors
        {
            get
            {
                // Keys whose lists are empty or hold only whitespace messages do not count as
                // errors.
                return OpenErrors.SelectMany(X => X.Value).Where(X => !string.IsNullOrWhiteSpace(X)).Count() > 0;
            }
        }
        #endregion HasErrors

        #region this[string columnName]
        public string this[string columnName]
        {
            get
            {
                // An unknown property gives an empty string; a known one gives its messages joined
                // by newlines.
                if (!OpenErrors.ContainsKey(columnName))
                    return String.Empty;

                return String.Join(Environment.NewLine, OpenErrors[columnName]);
            }
        }
        #endregion this[string columnName]
        #endregion IDataErrorInfo Members

        #region INotifyDataErrorInfo members
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            // Being an iterator, it reads the dictionary only when enumerated, and yields nothing
            // for an unknown name.
            if (OpenErrors.ContainsKey(propertyName))
                foreach (var s in OpenErrors[propertyName])
                {
                    yield return s;
                }

        }
        #endregion

    }

}
