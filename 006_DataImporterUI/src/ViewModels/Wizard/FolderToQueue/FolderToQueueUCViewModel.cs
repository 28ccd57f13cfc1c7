/*
 * Backs a wizard step where the user lists one or more shared folders, each with portal
 * credentials, and must validate every row before moving on. One static observable collection
 * holds a CustomSharedFolderConfiguration per row, and every row owns its own commands and
 * validation state, while its add and delete commands act on that shared collection. Validation
 * first checks the folder path, then authenticates either with an API key (encrypted, then matched
 * in the portal config to fetch a user name) or with a login and password (sent through a cloned
 * portal config to fetch an API key). The result colors the row gray, green or red, DoButtonNext
 * passes only when all rows are valid, and LoadConfig rebuilds the rows from a saved
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DICommon;
using DICommon.DMS;
using DICommon.Resources;
using DataImporterDAO;
using DataImporterDAO.Utility;
using DataImporterUI.Pages.Wizard;
using GalaSoft.MvvmLight.CommandWpf;
using MessageBox = System.Windows.MessageBox;

namespace DataImporterUI.ViewModels.Wizard.FolderToQueue
{
    /// <summary>
    /// View model for the folder-to-queue step; the per-row logic lives in the nested
    /// CustomSharedFolderConfiguration class and the row list in the static FolderConfigurations
    /// property.
    /// </summary>
    public class FolderToQueueUCViewModel : GalaSoft.MvvmLight.ViewModelBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Set to true only at the end of LoadConfig; nothing in this class sets it back to false.
        /// </summary>
        public bool IsConfigLoaded;

        /// <summary>
        /// Expects window to be a MainScreen whose DataContext is a MainScreenViewModel; it
        /// disables and deselects this step's tab, then selects and re-enables the type tab.
        /// </summary>
        public void DoButtonPrevious(object window)
        {
            ((window as MainScreen).DataContext as MainScreenViewModel).TabFolderToQueueEnabled = false;
            ((window as MainScreen).DataContext as MainScreenViewModel).TabFolderToQueueSelected = false;

            ((window as MainScreen).DataContext as MainScreenViewModel).TabTypeSelected = true;
            ((window as MainScreen).DataContext as MainScreenViewModel).TabTypeEnabled = true;
        }

        /// <returns> False : not possible to go to the next tab </returns>
        public bool DoButtonNext(object window)
        {
            //chack that all folders are valid
            return FolderConfigurations.All(x=>x.IsConfigurationValid);
        }

        /// <summary>
        /// A standalone row instance that is not added to FolderConfigurations, so DoButtonNext and
        /// HasDuplicateFolder do not see it.
        /// </summary>
        public CustomSharedFolderConfiguration SharedFolder = new CustomSharedFolderConfiguration();
        /// <summary>
        /// One folder row: its path, optional network-share credentials, portal credentials in
        /// either API-key or login/password mode, and the visible validation state (color, tooltip,
        /// error messages) that DoValidateConnection computes.
        /// </summary>
        public class CustomSharedFolderConfiguration : PropertyChangedClass
        {
            private bool connectToNetworkFolder;
            private string apiKey;
            private bool isApiKeyMode;
            private string userNameApikey;
            private string userName;
            private string password;
            private string networkConfigDomain;
            private string networkConfigUsername;
            private string networkConfigPassword;
            private string folderPath;
            /// <summary>
            /// Starts false, so a freshly added row blocks DoButtonNext until it is validated.
            /// </summary>
            private bool isConfigurationValid;
            /// <summary>
            /// Gray means not yet validated; the validate methods set green or red, and TextChanged
            /// returns it to gray.
            /// </summary>
            private SolidColorBrush validateColor = new SolidColorBrush(Colors.Gray);
            private string toolTipState = Resource.DataImporter_Validate;

            /// <summary>
            /// Starts true so that no connection error is shown before the first validation.
            /// </summary>
            private bool isAuthenticationValid = true;
            private string errorMessageForConnexion = string.Empty;
            private string errorMessageForFolder = string.Empty;
            private Visibility networkConfigVisibility = Visibility.Collapsed;
            private Visibility errMessageVisibility = Visibility.Collapsed;
            private Visibility errorMessageForFolderVisibility = Visibility.Collapsed;

            /// <summary>
            /// Every row gets its own command instances; the delete command's can-execute check
            /// reads the shared static collection, not this row.
            /// </summary>
            public CustomSharedFolderConfiguration()
            {
                ButtonBrowseCommand = new RelayCommand<object>(DoButtonBrowse);
                ButtonConfigureNetworkFolder = new RelayCommand(DoButtonConfigureNetworkFolder);
                ButtonAddSharedFolderCommand = new RelayCommand<object>(DoAddSharedFolder);
                ButtonDeleteSharedFolderCommand = new RelayCommand<object>(DoDeleteSharedFolder, CanDeleteSharedFolder);
                ButtonValidateAuthentificationCommand = new RelayCommand(DoValidateConnection);
                TextChangedCommandChanged = new RelayCommand(TextChanged);
            }

            public bool ConnectToNetworkFolder
            {
                get { return connectToNetworkFolder; }
                set
                {
                    if (connectToNetworkFolder != value)
                    {
                        connectToNetworkFolder = value;
                        OnPropertyChanged("ConnectToNetworkFolder");
                    }
                }
            }
            /// <summary>
            /// Unlike the other setters there is no equality check, so every assignment raises a
            /// notification; callers assign a new brush each time.
            /// </summary>
            public SolidColorBrush ValidateColor
            {
                get { return validateColor; }
                set
                {
                    validateColor = value;
                    OnPropertyChanged("ValidateColor");
                }
            }
            public string ApiKey
            {
                get { return apiKey; }
                set
                {
                    if (apiKey != value)
                    {
                        apiKey = value;
                        OnPropertyChanged("ApiKey");
                    }
                }
            }
            public string ToolTipState
            {
                get { return toolTipState; }
                set
                {
                    if (toolTipState != value)
                    {
                        toolTipState = value;
                        OnPropertyChanged("ToolTipState");
                    }
                }
            }
            /// <summary>
            /// The setter keeps ErrorMessageForConnexionVisibility in step with the flag: valid
            /// hides the connection error and invalid shows it. Through that property it also
            /// refreshes ErrBorderThickness.
            /// </summary>
            public bool IsAuthenticationValid
            {
                get
                {
                    return isAuthenticationValid;
                }
                set
                {
                    isAuthenticationValid = value;
                    if (IsAuthenticationValid)
                    {
                        ErrorMessageForConnexionVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ErrorMessageForConnexionVisibility = Visibility.Visible;
                    }
                    OnPropertyChanged("IsAuthenticationValid");
                }
            }
            /// <summary>
            /// Switching between API-key and login/password mode hides both error messages, so a
            /// result from the other mode is not left on screen.
            /// </summary>
            public bool IsApiKeyMode
            {
                get { return isApiKeyMode; }
                set
                {
                    if (isApiKeyMode != value)
                    {
                        isApiKeyMode = value;
                        ErrorMessageForConnexionVisibility = Visibility.Collapsed;
                        // Writes the backing field directly, so no IsAuthenticationValid
                        // notification is raised here; the visibility change on the line above is
                        // the part that gets notified.
                        isAuthenticationValid = true;
                        ErrorMessageForFolderVisibility = Visibility.Collapsed;

                        OnPropertyChanged("IsApiKeyMode");
                    }
                }
            }
            public string UsernameApikey
            {
                get { return userNameApikey; }
                set
                {
                    if (userNameApikey != value)
                    {
                        userNameApikey = value;
                        OnPropertyChanged("UsernameApikey");
                    }
                }
            }
            public string UserName
            {
                get { return userName; }
                set
                {
                    if (userName != value)
                    {
                        userName = value;
                        OnPropertyChanged("UserName");
                    }
                }
            }
            public string Password
            {
                get { return password; }
                set
                {
                    if (password != value)
                    {
                        password = value;
                        OnPropertyChanged("Password");
                    }
                }
            }
            public String NetworkConfigDomain
            {
                get { return networkConfigDomain; }
                set
                {
                    if (networkConfigDomain != value)
                    {
                        networkConfigDomain = value;
                        OnPropertyChanged("NetworkConfigDomain");
                    }
                }
            }
            public String NetworkConfigUsername
            {
                get { return networkConfigUsername; }
                set
                {
                    if (networkConfigUsername != value)
                    {
                        networkConfigUsername = value;
                        OnPropertyChanged("NetworkConfigUsername");
                    }
                }
            }
            public String NetworkConfigPassword
            {
                get { return networkConfigPassword; }
                set
                {
                    if (networkConfigPassword != value)
                    {
                        networkConfigPassword = value;
                        OnPropertyChanged("NetworkConfigPassword");
                    }
                }
            }
            public string FolderPath
            {
                get { return folderPath; }
                set
                {
                    if (folderPath != value)
                    {
                        folderPath = value;
                        OnPropertyChanged("FolderPath");
                    }
                }
            }
            public string ErrorMessageForConnexion
            {
                get { return errorMessageForConnexion; }
                set
                {
                    if (errorMessageForConnexion != value)
                    {
                        errorMessageForConnexion = value;
                        OnPropertyChanged("ErrorMessageForConnexion");
                    }
                }
            }
            public string ErrorMessageForFolder
            {
                get { return errorMessageForFolder; }
                set
                {
                    if (errorMessageForFolder != value)
                    {
                        errorMessageForFolder = value;
                        OnPropertyChanged("ErrorMessageForFolder");
                    }
                }
            }

            public bool  IsConfigurationValid
            {
                get { return isConfigurationValid; }
                set
                {
                    if (isConfigurationValid != value)
                    {
                        isConfigurationValid = value;
                        OnPropertyChanged("IsConfigurationValid");
                    }
                }
            }

            public Visibility NetworkConfigVisibility
            {
                get
                {
                    return networkConfigVisibility;
                }
                set
                {
                    if (networkConfigVisibility != value)
                    {
                        networkConfigVisibility = value;
                        OnPropertyChanged("NetworkConfigVisibility");
                    }
                }
            }
            /// <summary>
            /// Both visibility setters also notify ErrBorderThickness, because that computed
            /// property has no setter of its own to raise the event.
            /// </summary>
            public Visibility ErrorMessageForConnexionVisibility
            {
                get { return errMessageVisibility; }
                set
                {
                    if (errMessageVisibility != value)
                    {
                        errMessageVisibility = value;
                        OnPropertyChanged("ErrorMessageForConnexionVisibility");
                        OnPropertyChanged("ErrBorderThickness");
                    }
                }
            }
            public Visibility ErrorMessageForFolderVisibility
            {
                get { return errorMessageForFolderVisibility; }
                set
                {
                    if (errorMessageForFolderVisibility != value)
                    {
                        errorMessageForFolderVisibility = value;
                        OnPropertyChanged("ErrorMessageForFolderVisibility");
                        OnPropertyChanged("ErrBorderThickness");
                    }
                }
            }
            /// <summary>
            /// Reads only the connection error: for example, a folder error shown on its own gives
            /// 0, and a visible connection error gives 1 whatever the folder error shows.
            /// </summary>
            public int ErrBorderThickness
            {
                get
                {
                    if (ErrorMessageForConnexionVisibility != Visibility.Visible)
                        return 0;
                    return 1;
                }
            }



            public ICommand ButtonConfigureNetworkFolder { get; set; }
            public ICommand ButtonBrowseCommand { get; set; }
            public ICommand ButtonDeleteSharedFolderCommand { get; set; }
            public ICommand ButtonAddSharedFolderCommand { get; set; }
            public ICommand ButtonValidateAuthentificationCommand { get; set; }
            public RelayCommand TextChangedCommandChanged { get; set; }

            /// <summary>
            /// Toggles the network-share settings panel between shown and hidden on each click.
            /// </summary>
            private void DoButtonConfigureNetworkFolder()
            {
                if (NetworkConfigVisibility == Visibility.Collapsed)
                {
                    NetworkConfigVisibility = Visibility.Visible;
                }
                else
                {
                    NetworkConfigVisibility = Visibility.Collapsed;
                }
            }
            /// <summary>
            /// Runs the folder check before authentication because both validate methods read
            /// ErrorMessageForFolder to choose between green and red. For example, an empty path
            /// with a good API key gives valid authentication but a red, invalid row.
            /// </summary>
            public void DoValidateConnection()
            {
                try
                {
                    // The wait cursor is cleared in the finally block, so it is restored even when
                    // validation throws.
                    Mouse.OverrideCursor = Cursors.Wait;
                    if (string.IsNullOrEmpty(FolderPath))
                    {
                        ErrorMessageForFolderVisibility = Visibility.Visible;
                        ErrorMessageForFolder = string.Format("{0} {1}", Resource.DataImporterUI_Wizard_Folder, Resource.DataImporter_FieldMandatory);
                    }
                    else
                    {
                        ErrorMessageForFolderVisibility = Visibility.Collapsed;
                        ErrorMessageForFolder = string.Empty;
                    }
                    // Without a loaded config or portal config only the folder check runs, and
                    // IsConfigurationValid and the color keep their previous values.
                    if (DIConfig.DIConfigInstance != null && DIConfig.DIConfigInstance.PortalConfig != null)
                    {
                        if (IsApiKeyMode)
                        {
                            ValidateApiKeyConnection();
                        }
                        else
                        {
                            ValidateUserPasswordConnection();
                        }
                    }
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }

            private void DoButtonBrowse(object obj)
            {
                // A WinForms dialog, disposed by the using block; if the user cancels or picks a
                // blank path, FolderPath keeps its old value.
                using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
                {
                    var result = dlg.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(dlg.SelectedPath))
                    {
                        FolderPath = dlg.SelectedPath;
                    }
                }
            }
            /// <summary>
            /// Appends a fresh, unvalidated row to the shared collection no matter which row's
            /// button fired; the tooltip reset applies to the row that fired, not to the new one.
            /// </summary>
            private void DoAddSharedFolder(object obj)
            {
                FolderConfigurations.Add(new CustomSharedFolderConfiguration());
                ToolTipState = Resource.DataImporter_Validate;
            }
            /// <summary>
            /// obj is expected to be the row to remove. When only one row remains, a message is
            /// shown instead, so the list never becomes empty through this command. If obj is not a
            /// row in the collection, nothing is removed.
            /// </summary>
            private void DoDeleteSharedFolder(object obj)
            {
                if (FolderConfigurations.Count > 1)
                {
                    FolderConfigurations.Remove(obj as CustomSharedFolderConfiguration);
                }
                else
                {
                    MessageBox.Show(Resource.DataImporterUI_Wizard_FolderUC_AtLeastOneFolderMessage);
                }
            }
            /// <summary>
            /// Can-execute for delete: it disables the button once a single row is left, matching
            /// the guard in DoDeleteSharedFolder.
            /// </summary>
            private bool CanDeleteSharedFolder(object arg)
            {
                return FolderConfigurations.Count > 1;
            }
            /// <summary>
            /// Any edit made after a successful validation drops the row back to unvalidated and
            /// gray, so DoButtonNext blocks until the user validates again. A row that is already
            /// invalid keeps its red state.
            /// </summary>
            private void TextChanged()
            {
                if (IsConfigurationValid)
                {
                    IsConfigurationValid = false;
                    ToolTipState = Resource.DataImporter_Validate;
                    ValidateColor = new SolidColorBrush(Colors.Gray);
                }
            }

            /// <summary>
            /// API-key mode: an empty key fails at once with a mandatory-field message. Otherwise
            /// the key is encrypted and Base64-encoded, the matching portal config is looked up,
            /// and the portal is asked for the user name behind it.
            /// </summary>
            private void ValidateApiKeyConnection()
            {
                if (string.IsNullOrEmpty(ApiKey))
                {
                    ErrorMessageForConnexion = string.Format("{0} {1}", Resource.DataImporter_ApiKey, Resource.DataImporter_FieldMandatory);
                    ErrorMessageForConnexionVisibility = Visibility.Visible;
                    IsAuthenticationValid = false;
                    return;
                }

                // encryption
                var apiKeyEncrypted = Convert.ToBase64String(Encryption.Encrypt(ApiKey, "ENCRYPTION_KEY_PLACEHOLDER"));
                // get portal config
                var portalConfig = DIConfig.DIConfigInstance.PortalConfig.GetPortalConfigByApiKey(apiKeyEncrypted);
                // Only the user-name call and the steps after it are inside this try; the
                // encryption and the portal-config lookup above run before it.
                try
                {
                    {
                        // The fetched user name is displayed in UsernameApikey; if the call
                        // throws, the catch below clears it and marks the row red.
                        UsernameApikey = DMSHelper.GetUserName(portalConfig, DIConfig.DIConfigInstance.ProxyConfig);
                        ErrorMessageForConnexion = string.Empty;
                        IsAuthenticationValid = true;
                        // Authentication alone does not make the row valid; a folder error left by
                        // DoValidateConnection still turns it red.
                        if (string.IsNullOrEmpty(ErrorMessageForFolder))
                        {
                            IsConfigurationValid = true;
                            ValidateColor = new SolidColorBrush(Colors.Green);
                            ToolTipState = Resource.DataImporter_ValidConfig;
                        }
                        else
                        {
                            IsConfigurationValid = false;
                            ValidateColor = new SolidColorBrush(Colors.Red);
                            ToolTipState = Resource.DataImporter_InvalidConfig;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On failure the exception message becomes the connection error, and the row
                    // is marked both unauthenticated and invalid.
                    UsernameApikey = string.Empty;

                    ErrorMessageForConnexion = ex.Message;
                    ErrorMessageForConnexionVisibility = Visibility.Visible;
                    IsAuthenticationValid = false;

                    IsConfigurationValid = false;
                    ValidateColor = new SolidColorBrush(Colors.Red);
                    ToolTipState = Resource.DataImporter_InvalidConfig;
                }
            }
            /// <summary>
            /// Login/password mode: the entered credentials are put on a copy of the portal config
            /// and used to fetch an API key, which is then stored in this row's ApiKey.
            /// </summary>
            private void ValidateUserPasswordConnection()
            {
                try
                {

                    // Works on a clone so the login and password set below do not change the
                    // shared portal config in DIConfig.
                    PortalConfig temporaryPortalConfig = DIConfig.DIConfigInstance.PortalConfig.Clone() as PortalConfig;
                    {
                        temporaryPortalConfig.Login = UserName;
                        temporaryPortalConfig.Password = Password;
                        // On this copy the API key is emptied, so it carries only the entered
                        // login and password.
                        temporaryPortalConfig.ApiKey = string.Empty;
                        UsernameApikey = UserName;
                        // The returned key replaces ApiKey. When it is empty, none of the state
                        // below is changed and the row keeps its previous color and validity.
                        ApiKey = DMSHelper.GetApiKey(temporaryPortalConfig, DIConfig.DIConfigInstance.ProxyConfig);
                        if (!string.IsNullOrEmpty(ApiKey))
                        {
                            IsAuthenticationValid = true;
                            if (string.IsNullOrEmpty(ErrorMessageForFolder))
                            {
                                IsConfigurationValid = true;
                                ValidateColor = new SolidColorBrush(Colors.Green);
                                // The connection error text is cleared only on this green path;
                                // the red path leaves any earlier text in place.
                                ErrorMessageForConnexion = string.Empty;
                                ToolTipState = Resource.DataImporter_ValidConfig;
                            }
                            else
                            {
                                IsConfigurationValid = false;
                                ValidateColor = new SolidColorBrush(Colors.Red);
                                ToolTipState = Resource.DataImporter_InvalidConfig;
                            }

                        }
                    }
                }
                catch (Exception ex)
                {

                    // The exception message is shown as the connection error, and the row is set
                    // invalid and red.
                    ErrorMessageForConnexion = ex.Message;
                    ErrorMessageForConnexionVisibility = Visibility.Visible;
                    IsAuthenticationValid = false;
                    IsConfigurationValid = false;
                    ValidateColor = new SolidColorBrush(Colors.Red);
                    ToolTipState = Resource.DataImporter_InvalidConfig;
                }
            }
        }

        /// <summary>
        /// Static, so every instance of the view model and every row's add and delete commands
        /// share one list of rows.
        /// </summary>
        public static ObservableCollection<CustomSharedFolderConfiguration> FolderConfigurations { get; set; }
        /// <summary>
        /// Each construction replaces the static list with a new empty one, so any rows held by an
        /// earlier instance are dropped.
        /// </summary>
        public FolderToQueueUCViewModel()
        {
            FolderConfigurations = new ObservableCollection<CustomSharedFolderConfiguration>();
            // The new list is empty here, so the step starts with one blank row.
            if (FolderConfigurations.Count == 0)
            {
                FolderConfigurations.Add(new CustomSharedFolderConfiguration());
            }
        }

        /// <returns> True : is duplicates | False : no duplicates </returns>
        public bool HasDuplicateFolder()
        {
            // Blank paths are skipped and paths are compared case-insensitively through ToLower.
            // For example, "C:\In" and "c:\in" count as a duplicate, while two blank rows do not.
            if (FolderConfigurations.Where(f => !string.IsNullOrEmpty(f.FolderPath)).GroupBy(f => f.FolderPath.ToLower()).Any(g => g.Count() > 1))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks up the import id for the current configuration and stores it on the wizard
        /// configuration, then replaces all rows with one per saved folder.
        /// </summary>
        public void LoadConfig(FolderToQueueConfig folderToQueueConfig)
        {
            int importId = DbAccess.GetImportIdByConfiguration(MainScreenViewModel.Configuration.ConfigID);
            MainScreenViewModel.WizardConfiguration.ImportId = importId;
            FolderConfigurations.Clear();

            foreach (ConfigurationFolder configurationFolder in folderToQueueConfig.Configurations)
            {
                // Loaded rows are marked valid and green without calling DoValidateConnection, and
                // they use API-key mode. IsApiKeyMode is assigned first in the initializer, and
                // its setter hides both error messages. The stored API key and network password
                // are decrypted for display and editing.
                FolderConfigurations.Add(new CustomSharedFolderConfiguration()
                {
                    IsApiKeyMode = true,
                    IsConfigurationValid = true,
                    ValidateColor = new SolidColorBrush(Colors.Green),
                    ToolTipState = Resource.DataImporter_ValidConfig,
                    FolderPath = configurationFolder.SharedFolder.Value,
                    UserName = configurationFolder.Login,
                    ApiKey = Encryption.Decrypt(configurationFolder.ApiKey, "ENCRYPTION_KEY_PLACEHOLDER"),
                    UsernameApikey = configurationFolder.Login,
                    ConnectToNetworkFolder = configurationFolder.SharedFolder.UseRemoteFolder,
                    NetworkConfigDomain = configurationFolder.SharedFolder.RemoteFolderSettings.Domain,
                    NetworkConfigUsername = configurationFolder.SharedFolder.RemoteFolderSettings.Login,
                    NetworkConfigPassword = Encryption.Decrypt(configurationFolder.SharedFolder.RemoteFolderSettings.Password, "<encryption-key>")
                });
            }

            // Set only after every saved folder has been added, so a call that throws partway
            // leaves the flag unchanged.
            IsConfigLoaded = true;
        }
    }
}
