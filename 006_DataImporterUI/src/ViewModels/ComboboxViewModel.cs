/*
 * Drives the dashboard's configuration and import selectors. LoadConfigurations reads every
 * configuration from the database, deserializes each one by type, fills ConfigurationsList and
 * selects a configuration. Selecting a configuration reloads ImportsList and selects its first
 * import. Selecting an import loads that import's stored dashboard state into the UctDashboard
 * given to the constructor, shows the loading overlay and starts the refresh timer. The lists and
 * both selection backing fields are static, so all instances share them. Messenger notifications
 * refresh the selected import or the import list, and the rename and delete commands write single
 * imports to the database.
 */
using DataImporterDAO;
using DataImporterUI.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DICommon;
using DICommon.Helper;

namespace DataImporterUI.ViewModels
{
    public class ComboboxViewModel : ViewModelBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Dashboard whose view model, loading overlay and refresh timer the SelectedImport setter
        /// drives; when it is null, selecting an import only stores the field.
        /// </summary>
        private UctDashboard _uctDashboard;
        /// <summary>
        /// One-shot preferred configuration ID. LoadConfigurations uses it once if it matches a
        /// loaded configuration, then resets it to null.
        /// </summary>
        public static int? idConfigurationSelectedFromConfigurationScreen;
        /// <summary>
        /// Created in LoadConfigurations; the SelectedConfig setter and UpdateImportList clear it,
        /// so it must exist before either runs.
        /// </summary>
        public static ObservableCollection<Import> ImportsList { get; set; }

        public static ObservableCollection<Configuration> ConfigurationsList { get; set; }

        /// <summary>
        /// Static, so a newly created view model starts with the selection left by any earlier
        /// instance.
        /// </summary>
        private static Configuration _selectedConfig;
        public Configuration SelectedConfig
        {
            get
            {
                return _selectedConfig;
            }

            set
            {
                // Null and re-assigning the same instance skip the reload, but PropertyChanged is
                // still raised below.
                if (value != null && _selectedConfig != value)
                {
                    _selectedConfig = value;
                    var listImportByConfig = DbAccess.GetImportsByConfig(_selectedConfig.ConfigID, Utility.MySqlConnectionInstance);
                    ImportsList.Clear();

                    foreach (var imp in listImportByConfig)
                    {
                        imp.Configuration = _selectedConfig;
                        // Imports without a name get the localized default name, and
                        // IsDefaultImportName is set so they can be told apart from user-given
                        // names.
                        if (string.IsNullOrEmpty(imp.ImportName))
                        {
                            imp.ImportName = DICommon.Resources.Resource.DataImporterUI_Wizard_NewImport;
                            imp.IsDefaultImportName = true;
                        }
                        ImportsList.Add(imp);
                    }
                    // Assigning through the property, not the field, runs the dashboard loading in
                    // the SelectedImport setter; a configuration with no imports selects null.
                    SelectedImport = ImportsList.FirstOrDefault();
                }
                this.OnPropertyChanged("SelectedConfig");
            }
        }

        private static Import _selectedImport;
        public Import SelectedImport
        {
            get
            {
                return _selectedImport;
            }

            set
            {
                // Reference comparison: an equal import held in another object counts as a new
                // selection and reloads the dashboard.
                if (value != _selectedImport)
                {
                    _selectedImport = value;
                    if (_selectedImport != null)
                    {
                        if (_uctDashboard != null)
                        {
                            _uctDashboard.SelectedImportModified = true;
                            // Replaces the dashboard's view model with the state stored for this
                            // import ID; if none comes back, the visibility, overlay and timer
                            // steps below are skipped.
                            _uctDashboard.dashboardViewModel = DIUtility.GetSerializedImport(_selectedImport.ImportID);

                            if (_uctDashboard.dashboardViewModel != null)
                            {
                                _uctDashboard.dashboardViewModel.ImportID = _selectedImport.ImportID;
                                                                
                                // Only the import with the highest ImportID in the list gets the
                                // start/stop button; for IDs 3, 7 and 5, only import 7 shows it.
                                if (_selectedImport == ImportsList.OrderByDescending(x => x.ImportID).FirstOrDefault())
                                {
                                    _uctDashboard.dashboardViewModel.BtnStartStopVisibilty = Visibility.Visible;
                                }
                                else
                                {
                                    _uctDashboard.dashboardViewModel.BtnStartStopVisibilty = Visibility.Hidden;
                                }

                                _uctDashboard.gridLoading.Visibility = Visibility.Visible;
                                _uctDashboard.labelLoading.Text = DICommon.Resources.Resource.DataImporterUI_LoadImportText;

                                // Written back after ImportID and the button visibility are set,
                                // so the stored state carries both.
                                DIUtility.UpdateSerializedImport(_uctDashboard.dashboardViewModel.ImportID, _uctDashboard.dashboardViewModel);

                                _uctDashboard.refreshTimer.Start();
                            }
                        }
                    }
                }

                // Runs on every assignment, including null or unchanged values: an open details
                // window on the main window is closed, and any failure is logged rather than
                // thrown.
                try
                {
                    ImportDetailsWindow historicDetailsWnd = ((DataImporterUI.MainWindow)Application.Current.MainWindow)?.DetailsWindow;
                    if (historicDetailsWnd?.IsVisible == true)
                    {
                        historicDetailsWnd.Close();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Error("Error closing historic window", typeof(ComboboxViewModel), ex);
                }
                this.OnPropertyChanged("SelectedImport");
            }
        }

        // we need to attach the button event to the constructor
        public ComboboxViewModel(UctDashboard uctDashboard)
        {
            _uctDashboard = uctDashboard;
            // Both commands take the bound Import as parameter; the delete command's CanExecute
            // also sets that item's delete button visibility.
            RenameImportCommand = new RelayCommand<Import>(DoRenameImportCommand, RenameImportCommandVisibility);
            DeleteImportCommand = new RelayCommand<Import>(DoDeleteImportCommand, SetDeleteButtonVisibility);
            // Only the two notification strings below are handled; any other NotificationMessage
            // is ignored.
            Messenger.Default.Register<NotificationMessage>(this, (message) =>
            {
                string notification = message.Notification;
                switch (notification)
                {
                    case "UpdateSelectedImportName":
                        UpdateSelectedImportName();
                        break;
                    case "UpdateImportList":
                        UpdateImportList();
                        break;
                }
            });
        }

        public void LoadConfigurations()
        {
            try
            {
                LogManager.Debug("Start loading configurations", typeof(ComboboxViewModel));

                var configurations = DbAccess.GetConfigurations(Utility.MySqlConnectionInstance);
                // A new collection is created on each load instead of clearing the old one.
                ConfigurationsList = new ObservableCollection<Configuration>();

                foreach (Configuration config in configurations)
                {
                    // Each known type deserializes ByteArrayConfig into its own config class and
                    // builds a bracketed label; the generic label adds the lower-cased file
                    // extension, for example "[<short name> - csv]". Other types are still listed,
                    // with neither field set.
                    switch (config.ConfigType)
                    {
                        case ((int)DIEnum.ConfigurationType.Mirovel):
                            config.SerializedConfig = ObjectXMLSerializer<MirovelConfig>.Deserialize(config.ByteArrayConfig);
                            config.ConfigurationTypeName = string.Format("[{0}]", DICommon.Resources.Resource.DataImporterUI_TypeConfiguration_Mirovel);
                            break;
                        case ((int)DIEnum.ConfigurationType.Generic):
                            config.SerializedConfig = ObjectXMLSerializer<GenericConfig>.Deserialize(config.ByteArrayConfig);
                            config.ConfigurationTypeName = string.Format("[{0} - {1}]", DICommon.Resources.Resource.DataImporterUI_TypeConfiguration_GenericShort, ((GenericConfig)config.SerializedConfig).FileExtension.ToString().ToLower());
                            break;
                        case ((int)DIEnum.ConfigurationType.FolderToQueue):
                            config.SerializedConfig = ObjectXMLSerializer<FolderToQueueConfig>.Deserialize(config.ByteArrayConfig);
                            config.ConfigurationTypeName = string.Format("[{0}]", DICommon.Resources.Resource.DataImporterUI_TypeConfiguration_FolderToQueue);
                            break;
                        case ((int)DIEnum.ConfigurationType.Upload):
                            config.SerializedConfig = ObjectXMLSerializer<UploadConfig>.Deserialize(config.ByteArrayConfig);
                            config.ConfigurationTypeName = string.Format("[{0}]", DICommon.Resources.Resource.DataImporterUI_TypeConfiguration_Upload);
                            break;
                        case ((int)DIEnum.ConfigurationType.Synchronization):
                            config.SerializedConfig = ObjectXMLSerializer<SynchronizationConfig>.Deserialize(config.ByteArrayConfig);
                            config.ConfigurationTypeName = string.Format("[{0}]", DICommon.Resources.Resource.DataImporterUI_TypeConfiguration_Synchronization);
                            break;
                    }

                    ConfigurationsList.Add(config);
                }
            
                // Must be created before SelectedConfig is assigned below, because that setter
                // clears it.
                ImportsList = new ObservableCollection<Import>();

                // With no configurations nothing is selected and ImportsList stays empty.
                if (configurations.Any())
                {
                    Configuration intermediaryConf = null;

                    if (idConfigurationSelectedFromConfigurationScreen.HasValue)
                    {
                        intermediaryConf = ConfigurationsList.Where(x => x.ConfigID == idConfigurationSelectedFromConfigurationScreen).FirstOrDefault();
                        // Cleared whether or not a match was found, so the next load falls back to
                        // the first configuration.
                        idConfigurationSelectedFromConfigurationScreen = null;
                    }

                    if (intermediaryConf != null)
                    {
                        SelectedConfig = intermediaryConf;
                    }
                    else
                    {
                        SelectedConfig = ConfigurationsList.FirstOrDefault();
                    }
                }
            }
            catch(Exception ex)
            {
                LogManager.Error("Error when loading configurations", typeof(ComboboxViewModel), ex);
                MessageBox.Show(ex.Message, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Copies the start and end dates from a fresh database read onto the selected import and
        /// re-raises SelectedImport so bound dates refresh; the name is only logged.
        /// </summary>
        private void UpdateSelectedImportName()
        {
            try
            {
                LogManager.Debug("start update selected import name", typeof(ComboboxViewModel));
                if (SelectedImport != null) {

                    Import importById = DbAccess.GetImportById(SelectedImport.ImportID);
                    SelectedImport.ImportStartDate = importById.ImportStartDate;
                    SelectedImport.ImportEndDate = importById.ImportEndDate;

                    LogManager.Debug($"New name of import id: {SelectedImport.ImportID} is: {SelectedImport.ImportName}", typeof(ComboboxViewModel));
                    OnPropertyChanged("SelectedImport");
                }
            }
            catch(Exception ex)
            {
                LogManager.Error("Error when updating import name", typeof(ComboboxViewModel), ex);
            }
        }

        /// <summary>
        /// Reloads imports for the current configuration, so _selectedConfig and ImportsList must
        /// already be set. It then reselects the import whose ID matches the dashboard's current
        /// view model, giving null when none matches. The list holds new objects, so the
        /// SelectedImport setter reloads the dashboard even for the same ID.
        /// </summary>
        private void UpdateImportList()
        {
            var importList = DbAccess.GetImportsByConfig(_selectedConfig.ConfigID, Utility.MySqlConnectionInstance);
            ImportsList.Clear();

            foreach (var imp in importList)
            {
                if (string.IsNullOrEmpty(imp.ImportName))
                {
                    imp.ImportName = DICommon.Resources.Resource.DataImporterUI_Wizard_NewImport;
                    imp.IsDefaultImportName = true;
                }
                imp.Configuration = _selectedConfig;
                ImportsList.Add(imp);
            }

            if (_uctDashboard.dashboardViewModel != null)
            {
                SelectedImport = ImportsList.Where(i => i.ImportID == _uctDashboard.dashboardViewModel.ImportID).FirstOrDefault();
            }            
        }

        public bool RenameImportCommandVisibility(Import import)
        {
            return true;
        }
        public void DoRenameImportCommand(Import import)
        {
            try
            {
                // A cancelled or empty prompt leaves the import untouched; otherwise the in-memory
                // import is renamed first and the database second.
                var title = PromptDialog.Prompt(DICommon.Resources.Resource.DataImporter_NewImportName, "");
                if (!string.IsNullOrEmpty(title))
                {
                    import.IsDefaultImportName = false;
                    import.ImportName = title;
                    DbAccess.UpdateImportName(import.ImportID, title);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(DIUtility.GetMessage(ex.Message), DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                LogManager.Error("Error DoRenameImportCommand", this.GetType(), ex);
            }
        }
        public ICommand RenameImportCommand { get; set; }

        /// <summary>
        /// Used as the CanExecute of delete but always returns true. Its real effect is the
        /// visibility of the delete button on the item. The button is hidden for the selected
        /// import and for any import that has started. With no import selected, only the status
        /// counts. The status is read from the database on every evaluation.
        /// </summary>
        public bool SetDeleteButtonVisibility(Import import)
        {
            if (import != null)
            {
                Visibility visibility = Visibility.Visible;
                int status = DbAccess.GetStatusImport(import.ImportID);
                // Statuses outside these four leave the button visible unless the import is the
                // selected one.
                if(
                    ((SelectedImport?.ImportID == import.ImportID)
                    || status == (int)DIEnum.StatusImport.Error
                    || status == (int)DIEnum.StatusImport.Running
                    || status == (int)DIEnum.StatusImport.Success
                    || status == (int)DIEnum.StatusImport.Stopped))
                {
                    visibility = Visibility.Hidden;
                }

                import.VisibilityDeleteImportCommand = visibility;
            }
            return true;
        }

        public void DoDeleteImportCommand(Import import)
        {
            try
            {
                // Status is read again at click time, and the same four statuses block deletion
                // with an error message.
                int status = DbAccess.GetStatusImport(import.ImportID);

                if (status == (int)DIEnum.StatusImport.Error
                    || status == (int)DIEnum.StatusImport.Running
                    || status == (int)DIEnum.StatusImport.Success
                    || status == (int)DIEnum.StatusImport.Stopped)
                {
                    MessageBox.Show(DICommon.Resources.Resource.DataImporter_Configuration_ErrorImportInProgress, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Only Yes deletes; No and Cancel leave the import as it is.
                var result = MessageBox.Show(String.Format(DICommon.Resources.Resource.DataImporter_DeleteImportQuestion, import.ImportName), DICommon.Resources.Resource.DataImporterUI_MessageBoxTitleConfirmation, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    DbAccess.DeleteImport(import.ImportID);
                    // The stored dashboard state file is named by import ID, for example 42.json
                    // for import 42, and is removed after the database row.
                    Utility.DeleteFile(Path.Combine(DIConst.ImportsDataFolder, import.ImportID + ".json"));

                    // Removed by ID rather than by reference, so a reloaded copy of the import is
                    // also found.
                    ImportsList.Remove(ImportsList.FirstOrDefault(x => x.ImportID == import.ImportID));
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(DICommon.Resources.Resource.DataImporter_ErrorDeletingImport, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                LogManager.Error("Error DoDeleteImportCommand", this.GetType(), ex);
            }
        }
        public ICommand DeleteImportCommand { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event declared in this class.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
