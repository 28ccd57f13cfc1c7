/*
 * Represents one configuration row in a list, with its name, a bracketed kind label,
 * button-enabled flags and an active flag whose setter also swaps the on/off tooltip. The
 * constructor derives the active flag from the status of the configuration's import and wires four
 * commands to private handlers. Each handler casts its command parameter back to
 * ConfigurationItem, so the view has to pass the item itself as the parameter. Turning a
 * configuration on or off goes through OnOff, which can veto a start, and then OnOffConfiguration,
 * which writes the last import's status to the database and, in some branches, its serialized JSON
 * copy. Delete and edit are refused while the item is active.
 */
using DataImporterUI.Helper;
using DataImporterUI.Views.Pages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DataImporterUI.ViewModels.MainWindow;
using System.IO;
using DataImporterDAO;

namespace DataImporterUI.ViewModels
{
    /// <summary>
    /// Properties of an element in the ConfigurationsListView listview.
    /// </summary>
    public class ConfigurationItem : PropertyChangedClass
    {
        /// <summary>
        /// Backing fields for the notifying properties below; each setter raises a change
        /// notification only when the new value differs from the stored one.
        /// </summary>
        private string _configurationName;
        private bool _isButtonEditEnabled;
        private bool _isButtonDeleteEnabled;
        private bool _isConfigurationActive;
        private string _tooltipConfiguration;

        
        /// <summary>
        /// Constructor.
        /// </summary>
        public ConfigurationItem(int configurationID, string configurationName, int configurationType, int importStatus, DIEnum.FileExtension fileExtension)
        {
            // Each command routes to a private handler in this class and receives the item as its
            // parameter.
            ButtonDeleteCommand = new RelayCommand<object>(DoButtonDelete);
            OnOffCommand = new RelayCommand<object>(OnOff);
            ButtonDisplayDashboardCommand = new RelayCommand<object>(DoButtonDashboard);
            ButtonEditCommand = new RelayCommand<object>(DoButtonEdit);
            ConfigurationID = configurationID;
            ConfigurationName = configurationName;
            // ConfigurationName goes through its notifying setter. The active flag assigned below
            // also goes through its setter, which sets TooltipConfiguration as a side effect even
            // when the flag stays at its default of false.
            ConfigurationType = configurationType;

            // habilitar el boton de off si el estado del import asociado a la configuracion no es ni cancelado, ni detenido, ni en error critico
            IsConfigurationActive = (importStatus != (int)DIEnum.ImportStatus.CanceledImport && importStatus != (int)DIEnum.ImportStatus.StoppedImport && importStatus != (int)DIEnum.ImportStatus.CriticalErrorImport) ? true : false;
            IsButtonDeleteEnabled = true;
            IsButtonEditEnabled = true;
            // Builds the bracketed label from the kind. For example, the classic kind with an
            // extension whose enum name is Csv gives "[<generic short text> - csv]", because the
            // enum name is lowercased. A kind not listed here leaves ConfigurationTypeName null.
            switch(configurationType)
            {
                case (int)DIEnum.ConfigurationKind.CLASSIC_CONFIG:
                    ConfigurationTypeName = string.Concat("[", DICommon.Resources.Resource.DataImporterUI_TypeConfiguration_GenericShort,
                        " - ", fileExtension.ToString().ToLower(), "]");
                    break;

                // The remaining kinds show only their resource text in brackets, with no file
                // extension.
                case (int)DIEnum.ConfigurationKind.MIROVEL_CONFIG:
                    ConfigurationTypeName = string.Concat("[", DICommon.Resources.Resource.DataImporterUI_TypeConfiguration_Mirovel, "]");
                    break;

                case (int)DIEnum.ConfigurationKind.DIRECTORY_CONFIG:
                    ConfigurationTypeName = string.Concat("[", DICommon.Resources.Resource.DataImporterUI_TypeConfiguration_FolderToQueueShort, "]");
                    break;

                case (int)DIEnum.ConfigurationKind.UPLOAD_CONFIG:
                    ConfigurationTypeName = string.Concat("[", DICommon.Resources.Resource.DataImporterUI_TypeConfiguration_UploadShort, "]");
                    break;

                case (int)DIEnum.ConfigurationKind.DOWNLOAD_CONFIG:
                    ConfigurationTypeName = string.Concat("[", DICommon.Resources.Resource.DataImporterUI_TypeConfiguration_DownloadShort, "]");
                    break;

                case (int)DIEnum.ConfigurationKind.SYNCHRONIZATION_CONFIG:
                    ConfigurationTypeName = string.Concat("[", DICommon.Resources.Resource.DataImporterUI_TypeConfiguration_Synchronization, "]");
                    break;
            }
        }

        /// <summary>
        /// Plain auto-property: assigning it after construction raises no change notification, so
        /// bound views are not refreshed.
        /// </summary>
        public int ConfigurationID { get; set; }

        public string ConfigurationName
        {
            get
            {
                return _configurationName;
            }
            set
            {
                if (_configurationName != value)
                {
                    _configurationName = value;
                    OnPropertyChanged("ConfigurationName");
                }
            }
        }

        public int ConfigurationType { get; set; }

        /// <summary>
        /// Set once in the constructor. Like ConfigurationID it does not notify, so a later change
        /// is not reflected in the view.
        /// </summary>
        public string ConfigurationTypeName { get; set; }

        public bool IsButtonEditEnabled
        {
            get
            {
                return _isButtonEditEnabled;
            }
            set
            {
                if (_isButtonEditEnabled != value)
                {
                    _isButtonEditEnabled = value;
                    OnPropertyChanged("IsButtonEditEnabled");
                }
            }
        }

        public bool IsButtonDeleteEnabled
        {
            get
            {
                return _isButtonDeleteEnabled;
            }
            set
            {
                if (_isButtonDeleteEnabled != value)
                {
                    _isButtonDeleteEnabled = value;
                    OnPropertyChanged("IsButtonDeleteEnabled");
                }
            }
        }

        public bool IsConfigurationActive
        {
            get
            {
                return _isConfigurationActive;
            }
            // The tooltip is refreshed on every assignment, even when the flag does not change. It
            // picks the disable-tooltip resource when the flag is true and the enable-tooltip
            // resource when it is false.
            set
            {
                if (_isConfigurationActive != value)
                {
                    _isConfigurationActive = value;
                    OnPropertyChanged("IsConfigurationActive");
                }

                if (value == true)
                {
                    TooltipConfiguration = DICommon.Resources.Resource.DataImporter_DisableConfigurationTooltip;
                }
                else
                {
                    TooltipConfiguration = DICommon.Resources.Resource.DataImporter_EnableConfigurationTooltip;
                }
            }
        }

        public string TooltipConfiguration
        {
            get
            {
                return _tooltipConfiguration;
            }
            set
            {
                if (_tooltipConfiguration != value)
                {
                    _tooltipConfiguration = value;
                    OnPropertyChanged("TooltipConfiguration");
                }
            }
        }

        public ICommand ButtonActiveConfigurationCommand { get; set; }

        public ICommand ButtonDisplayDashboardCommand { get; set; }

        public ICommand ButtonEditCommand { get; set; }

        public ICommand ButtonDeleteCommand { get; set; }

        public ICommand OnOffCommand { get; set; }

        #region COMMAND ON / OFF
        /// <summary>
        /// Handler for OnOffCommand. It does not toggle the flag: it applies whatever
        /// IsConfigurationActive holds when the command runs. Only the classic and directory kinds
        /// that are being turned on are checked for a shared-folder clash. The check reloads all
        /// configurations, picks this one by ID, and passes it to CanStartConfiguration.
        /// </summary>
        private void OnOff(object obj)
        {
            // obj must be a ConfigurationItem. Any other parameter makes the cast null, and
            // reading the property then throws NullReferenceException, which this handler does not
            // catch.
            int configType = (obj as ConfigurationItem).ConfigurationType;
            // si la configuración es de tipo "carpeta" y está activa no se puede hacer un start 
            // otra configuración, existente o nueva, de tipo "carpeta" 
            // compartida con la de la configuración activa y actual 
            if ((configType == (int)DIEnum.ConfigurationKind.CLASSIC_CONFIG || configType == (int)DIEnum.ConfigurationKind.DIRECTORY_CONFIG) && IsConfigurationActive == true)
            {
                if (DICommon.Helper.Utility.CanStartConfiguration(DICommon.DbAccess.GetConfigurations(DICommon.Helper.Utility.MySqlConnectionInstance).Where(c => c.ConfigID == ConfigurationID).FirstOrDefault()) == false)
                {
                    // se vuelve a poner la configuracion en off y se muestra un mensaje de error
                    IsConfigurationActive = false;
                    // Before this dialog, the flag is reset to false, which turns the bound toggle
                    // off and restores the enable tooltip. The return below skips
                    // OnOffConfiguration, so no status is written to the database.
                    MessageBox.Show(DICommon.Resources.Resource.DataImporterError_StartImportWithSameSharedFolder, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }
            }
            // ...y el On/Off queda de la siguiente manera:
            OnOffConfiguration(IsConfigurationActive, configType);
        }
        #endregion


        #region COMMAND DELETE
        /// <summary>
        /// Handler for ButtonDeleteCommand, refused while the item is active. After a Yes answer,
        /// it collects the configuration's import IDs and removes the configuration from the
        /// database. It then removes the row from the list and deletes each import's JSON file; for
        /// example, imports 12 and 15 give 12.json and 15.json in the imports data folder.
        /// </summary>
        private void DoButtonDelete(object obj)
        {
            // Stays 0 if a failure happens before the ID is read, so the error log then reports
            // configuration 0.
            int configId = 0;
            try
            {
                if (!(obj as ConfigurationItem).IsConfigurationActive)
                {
                   
                    if (MessageBox.Show(DICommon.Resources.Resource.DataImporterUI_Configuration_DeleteConfigurationConfirmationQuestion, DICommon.Resources.Resource.DataImporterUI_Configuration_DeleteConfigurationConfirmation, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // fetch config id
                        configId = (obj as ConfigurationItem).ConfigurationID;
                        
                        // The import IDs are requested before RemoveConfiguration runs, and the
                        // file names are built from them afterwards.
                        IEnumerable<int> impIds = DICommon.DbAccess.GetImportsByConfig(configId, DICommon.Helper.Utility.MySqlConnectionInstance).Select(x => x.ImportID);

                        // delete config from stat database
                        DICommon.DbAccess.RemoveConfiguration(configId);

                        // remove configuration in listview
                        ConfigurationViewModel.ConfigurationsList.Remove(obj as ConfigurationItem);

                        foreach (int impId in impIds)
                        {
                            DICommon.Helper.Utility.DeleteFile(Path.Combine(DICommon.DIConst.ImportsDataFolder, impId + ".json"));
                        }

                        DICommon.LogManager.Info($"Configuration successufully deleted (ID='{configId}', name='{(obj as ConfigurationItem).ConfigurationName}')", GetType(), null);
                    }
                }
                else
                {
                    
                    MessageBox.Show(DICommon.Resources.Resource.DataImporter_Configuration_ErrorConfigurationActive, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Warning);
                    
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether a bad cast, a database error or a file error, is logged and
                // shown. Steps already completed, such as the database delete or the list removal,
                // are not undone.
                DICommon.LogManager.Error($"An error occurred while deleting configuration {configId}", GetType(), ex);
                MessageBox.Show(DICommon.Resources.Resource.DataImporterUI_Configuration_ErrorWhileDeletingConfiguration, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }
        #endregion


        #region COMMAND DASHBOARD

        /// <summary>
        /// Handler for ButtonDisplayDashboardCommand. The selected ID is stored in a static field
        /// before navigating. Navigation goes through the main window's
        /// LeftMenuViewModel.DoNavigateCommand, so the menu flags are reset and the Dashboard
        /// button is disabled before LoadPageEvent loads the page. The configuration is then loaded
        /// by ID into the static Wizard.MainScreenViewModel.Configuration.
        /// </summary>
        private void DoButtonDashboard(object obj)
        {
            int configId = 0;
            try
            {
                // get config id
                configId = (obj as ConfigurationItem).ConfigurationID;

                // store the configuration ID of the selected configuration to populate the ComboBox in the 
                // dashboard.xaml page with a configuration chosen in page configuration.xaml
                ComboboxViewModel.idConfigurationSelectedFromConfigurationScreen = configId;

                // show dashboard for this config
                (System.Windows.Application.Current.MainWindow as DataImporterUI.MainWindow).leftmenuViewModel.DoNavigateCommand(LeftMenuViewModel.pageDashboard);

                // send the Config to next navigation, needed to display the PageTitle and the ReimportButtons
                Wizard.MainScreenViewModel.Configuration = DICommon.DbAccess.GetConfigurationById(configId);
            }
            catch (Exception ex)
            {
                DICommon.LogManager.Error($"An error occurred while displaying dashboard for configuration {configId}", GetType(), ex);
                MessageBox.Show(DICommon.Resources.Resource.DataImporterUI_Configuration_ErrorWhileEditingConfiguration, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }
        #endregion


        #region COMMAND EDIT
        /// <summary>
        /// Handler for ButtonEditCommand, refused while the item is active. It navigates the main
        /// frame straight to the wizard page without going through LeftMenuViewModel, so menu
        /// expansion, underlines and button states are left as they were. It then loads the
        /// configuration by ID into the static Wizard.MainScreenViewModel.Configuration.
        /// </summary>
        private void DoButtonEdit(object obj)
        {
            int configId = 0;
            try
            {
                if (!(obj as ConfigurationItem).IsConfigurationActive)
                {
                    // get config id
                    configId = (obj as ConfigurationItem).ConfigurationID;
                    (System.Windows.Application.Current.MainWindow as DataImporterUI.MainWindow).mainFrame.NavigationService.Navigate(new Uri(LeftMenuViewModel.pageWizard, UriKind.RelativeOrAbsolute));

                    // send the Config to next navigation
                    Wizard.MainScreenViewModel.Configuration = DICommon.DbAccess.GetConfigurationById(configId);
                }
                else
                {
                    MessageBox.Show(DICommon.Resources.Resource.DataImporter_Configuration_ErrorConfigurationActive, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                DICommon.LogManager.Error($"An error occurred while editing configuration {configId}", GetType(), ex);
                MessageBox.Show(DICommon.Resources.Resource.DataImporterUI_Configuration_ErrorWhileEditingConfiguration, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        #endregion
        }

        #region publish Functions

        /// <summary>
        /// Applies the given state to the configuration's last import. Activating sets that
        /// import's status to RunningImport, and deactivating sets it to StoppedImport. Nothing is
        /// written when the configuration has no last import. Exceptions are only logged, so
        /// neither the caller nor IsConfigurationActive learns of a failure.
        /// </summary>
        public void OnOffConfiguration(bool activate, int configType)
        {
            try
            {
             
                if (activate)
                {
                    DICommon.LogManager.Debug($"Activate configurtion with id {ConfigurationID}", typeof(ConfigurationViewModel), null);

                    //Check if service start is enable
                    DICommon.Helper.Utility.StartService();

                    // StartService has already been called at this point, so activating a
                    // configuration that has no import yet still runs it.
                    Import lastImport = DICommon.Helper.Utility.GetLastImport(ConfigurationID);

                    if (lastImport != null)
                    {
                        string startDate = null;

                        DICommon.DashboardViewModel import = null;
                        // In this branch, the serialized import is overwritten with a new
                        // DashboardViewModel that carries only the ID, a new start date and
                        // StopImport set to false. RestartImport is set to false only when the
                        // database import already has an end date.
                        if (configType == (int)DIEnum.ConfigurationKind.MIROVEL_CONFIG)
                        {
                            import = DICommon.DIUtility.GetSerializedImport(lastImport.ImportID);

                            import = new DICommon.DashboardViewModel
                            {
                                ImportID = lastImport.ImportID
                            };

                            // Local time in the "yyyy-MM-dd HH:mm:ss" pattern with a 24-hour
                            // clock. startDate is set only where a new start date should be
                            // written and stays null otherwise.
                            startDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            import.ImportStartDate = DateTime.Now;

                            if (DICommon.DbAccess.GetImportById(import.ImportID).ImportEndDate.HasValue)
                            {
                                import.RestartImport = false;
                            }
                            
                            import.StopImport = false;

                            DICommon.DIUtility.UpdateSerializedImport(import.ImportID, import);
                        }
                        else
                        {
                            // For the other kinds, a start date is set only on an import that has
                            // never started. An import that has already started keeps its date,
                            // and startDate stays null.
                            if (lastImport.ImportStartDate == null)
                            {
                                startDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                                import = DICommon.DIUtility.GetSerializedImport(lastImport.ImportID);

                                if (import != null)
                                {
                                    import.ImportStartDate = DateTime.Now;
                                    // The JSON copy is updated only when one exists. The database
                                    // row below is updated either way.
                                    DICommon.DIUtility.UpdateSerializedImport(import.ImportID, import);
                                }
                            }
                        }


                        // Every branch with a last import ends here with RunningImport. The start
                        // date is null when none was chosen above, and the end date is always
                        // passed as null.
                        DICommon.DbAccess.UpdateImportDatesAndStatus(lastImport.ImportID, startDate, null, (int)DIEnum.ImportStatus.RunningImport);
                    }
                }
                else
                {
                    DICommon.LogManager.Debug($"Deactivate configurtion with id {ConfigurationID}", typeof(ConfigurationViewModel), null); 

                    //Stop import
                    Import lastImport = DICommon.Helper.Utility.GetLastImport(ConfigurationID);

                    if (lastImport != null)
                    {
                        // Only the status changes; the dates and the serialized JSON import are
                        // left as they are.
                        DICommon.DbAccess.UpdateImportStatus(lastImport.ImportID, (int)DIEnum.ImportStatus.StoppedImport);
                    }

                    // This info line is written even when there was no import to stop.
                    DICommon.LogManager.Info("Stop imports from configuration with id: " + ConfigurationID, typeof(ConfigurationViewModel), null);
                }
            }
            catch (Exception ex)
            {
                // The log category is the ConfigurationViewModel type, the same as for the debug
                // lines above.
                DICommon.LogManager.Error($"Error when activating configurtion with id {ConfigurationID}", typeof(ConfigurationViewModel), ex);
            }
        }
        #endregion
    }
}
