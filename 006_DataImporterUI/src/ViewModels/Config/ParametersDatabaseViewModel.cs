/*
 * Backs the database settings page of the importer's configuration. It loads the MySQL connection
 * settings from the shared DIConfig instance, decrypting the stored password, and exposes them as
 * bindable properties with one error flag per field. Saving validates the fields, replaces
 * DbConfig on that shared instance and checks that the database exists, offering to create it. It
 * then persists the config and moves the main window either to the menu or to the portal page. A
 * Messenger subscription lets the MySQL installation window send back a port and root password,
 * which fill the form and close that window.
 */
using DataImporterDAO.Utility;
using DICommon;
using DICommon.Resources;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Input;

namespace DataImporterUI.ViewModels.Config
{
    public class ParametersDatabaseViewModel : ViewModelBase, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Used as the port only when no database configuration has been loaded yet.
        /// </summary>
        private const int defaultPortMySQL = 3306;
        /// <summary>
        /// Same key for decrypting the stored password in the constructor and encrypting it in
        /// DoSaveConfiguration, so both sides must keep using this value.
        /// </summary>
        private const string encryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
        private Visibility _serverNameErrorMessageVisibility = Visibility.Collapsed;
        private Visibility _usernameErrorMessageVisibility = Visibility.Collapsed;
        private Visibility _passwordErrorMessageVisibility = Visibility.Collapsed;
        private Visibility _portErrorMessageVisibility = Visibility.Collapsed;
        private bool useSamePortalDB;
        private string _serverName;
        private string _userName;
        private string _password;
        private int? _port;
        /// <summary>
        /// The OK indicator starts collapsed, while the KO and install fields start at the enum
        /// default, Visibility.Visible, until the constructor sets them.
        /// </summary>
        private Visibility isConfigurationOK = Visibility.Collapsed;
        private Visibility isConfigurationKO;
        private Visibility _installMySQLVisibility;
        /// <summary>
        /// Set only while DoCreateMySQLServer's modal dialog is open, so UpdateUI can close it;
        /// null at all other times.
        /// </summary>
        private Window mysqlConfigurationWindows;

        public ParametersDatabaseViewModel()
        {
            try
            {
                // Runs before the saved settings are applied, because assigning UseSamePortalDB
                // below may override this with Hidden.
                InstallMySQLVisibility = IsMySQLInstalled() ? Visibility.Hidden : Visibility.Visible;
                // Any List<string> sent through the default messenger reaches UpdateUI; messages
                // without exactly two items are ignored there.
                Messenger.Default.Register<List<string>>(this, UpdateUI);

                if (DIConfig.DIConfigInstance != null && DIConfig.DIConfigInstance.DbConfig != null)
                {
                    ServerName = DIConfig.DIConfigInstance.DbConfig.ServerName;
                    UseSamePortalDB = DIConfig.DIConfigInstance.DbConfig.UseSamePortalDB;
                    Port = DIConfig.DIConfigInstance.DbConfig.Port;
                    UserName = DIConfig.DIConfigInstance.DbConfig.UserName;
                    // The stored value is the Base64 text written by DoSaveConfiguration,
                    // decrypted with the same key.
                    Password = Encryption.Decrypt(DIConfig.DIConfigInstance.DbConfig.Password, encryptionKey);
                }
                else
                {
                    Port = defaultPortMySQL;
                }

                // Determine if configuration is valid and user can continue
                DisplayIfDatabaseConnectionValid();

                // The commands are created last, after the fields are filled.
                SaveConfiguration = new RelayCommand(DoSaveConfiguration, CanSaveConfiguration);
                ConfigureMySQLServer = new RelayCommand(DoConfigureMysql, CanConfigureMysql);
                CreateMySQLServer = new RelayCommand(DoCreateMySQLServer);
            }
            catch (Exception ex)
            {
                LogManager.Error("An error occurred while loading database information from configuration file", GetType(), ex);
                // Failures are logged and reported to the user, and construction continues, so the
                // page still opens.
                MessageBox.Show(Resource.DataImporter_ErrorLoadingConfiguration, Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Handles the installer's reply: item 0 is the port as text and item 1 the root password.
        /// For example ["3307", "pw"] gives localhost:3307, user root, password pw. A port that
        /// int.Parse rejects throws, is logged, and leaves the window open, with the fields before
        /// the port already changed.
        /// </summary>
        private void UpdateUI(List<string> parameters)
        {
            if (parameters.Count == 2)
            {
                try
                {
                    LogManager.Debug("update UI", typeof(ParametersDatabaseViewModel));
                    InstallMySQLVisibility = Visibility.Collapsed;
                    ServerName = "localhost";
                    Port = int.Parse(parameters[0]);
                    UserName = "root";
                    Password = parameters[1];
                    // Null-conditional because a matching message can arrive when no installation
                    // dialog is open.
                    mysqlConfigurationWindows?.Close();
                }
                catch (Exception e)
                {
                    LogManager.Error("Error when updating UI", typeof(ParametersDatabaseViewModel), e);
                }
            }
        }

        /// <summary>
        /// Detects a local MySQL install by a Windows service whose display name matches, ignoring
        /// case; ToList never returns null, so the result is simply whether any match was found.
        /// </summary>
        private bool IsMySQLInstalled()
        {
            List<ServiceController> services = ServiceController.GetServices().Where(service1 => service1.DisplayName.Equals("MySQLDataImporterService", StringComparison.InvariantCultureIgnoreCase)).ToList();
            return services?.Count > 0;
        }

        /// <summary>
        /// Selecting the portal database hides the install button and the credential fields,
        /// because DoSaveConfiguration then supplies fixed portal credentials.
        /// </summary>
        public bool UseSamePortalDB
        {
            get => useSamePortalDB;
            set
            {
                if (useSamePortalDB != value)
                {
                    useSamePortalDB = value;
                    if (useSamePortalDB)
                    {
                        InstallMySQLVisibility = Visibility.Hidden;
                    }
                    else if (!IsMySQLInstalled())
                    {
                        // Switching back shows the install button again only if the service is
                        // still missing; otherwise it keeps its current value.
                        InstallMySQLVisibility = Visibility.Visible;
                    }

                    // Prefills the server from the portal address only when the field is empty, so
                    // a server name the user typed is kept.
                    if (string.IsNullOrEmpty(ServerName) && UseSamePortalDB && DIConfig.DIConfigInstance.PortalConfig != null)
                    {
                        ServerName = DIConfig.DIConfigInstance.PortalConfig.Address;
                    }
                }

                // These notifications are raised even when the value did not change, which also
                // refreshes the dependent UsernamePasswordVisibility.
                OnPropertyChanged("UseSamePortalDB");
                OnPropertyChanged("ServerName");
                OnPropertyChanged("UsernamePasswordVisibility");
                OnPropertyChanged("InstallMySQLVisibility");
            }
        }

        /// <summary>
        /// Derived from UseSamePortalDB; it has no field and relies on the UseSamePortalDB setter
        /// to announce its changes.
        /// </summary>
        public Visibility UsernamePasswordVisibility
        {
            get
            {
                if (UseSamePortalDB)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public string ServerName
        {
            get => _serverName;
            set
            {
                // The change notification below fires on every assignment, not only when the value
                // differs; UserName, Password and Port behave the same way.
                if (_serverName != value)
                {
                    _serverName = value;
                }

                OnPropertyChanged("ServerName");
            }
        }

        /// <summary>
        /// Unlike the field setters, the error-flag setters notify only on a real change, and also
        /// announce the matching border thickness, which derives from this flag.
        /// </summary>
        public Visibility ServerNameErrorMessageVisibility
        {
            get => _serverNameErrorMessageVisibility;
            set
            {
                if (_serverNameErrorMessageVisibility != value)
                {
                    _serverNameErrorMessageVisibility = value;
                    OnPropertyChanged("ServerNameErrorMessageVisibility");
                    OnPropertyChanged("ServerNameBorderThickness");
                }
            }
        }

        /// <summary>
        /// Highlights the field with a 1-unit border only when its error message is Visible; Hidden
        /// and Collapsed both give 0. UsernameBorderThickness, PasswordBorderThickness and
        /// PortBorderThickness follow the same rule.
        /// </summary>
        public int ServerNameBorderThickness
        {
            get
            {
                if (ServerNameErrorMessageVisibility != Visibility.Visible)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

        public string UserName
        {
            get => _userName;
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                }

                OnPropertyChanged("UserName");
            }
        }

        public Visibility UsernameErrorMessageVisibility
        {
            get => _usernameErrorMessageVisibility;
            set
            {
                if (_usernameErrorMessageVisibility != value)
                {
                    _usernameErrorMessageVisibility = value;
                    OnPropertyChanged("UsernameErrorMessageVisibility");
                    OnPropertyChanged("UsernameBorderThickness");
                }
            }
        }

        public int UsernameBorderThickness
        {
            get
            {
                if (UsernameErrorMessageVisibility != Visibility.Visible)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                if (_password != value)
                {
                    _password = value;
                }

                OnPropertyChanged("Password");
            }
        }

        public Visibility PasswordErrorMessageVisibility
        {
            get => _passwordErrorMessageVisibility;
            set
            {
                if (_passwordErrorMessageVisibility != value)
                {
                    _passwordErrorMessageVisibility = value;
                    OnPropertyChanged("PasswordErrorMessageVisibility");
                    OnPropertyChanged("PasswordBorderThickness");
                }
            }
        }

        public int PasswordBorderThickness
        {
            get
            {
                if (PasswordErrorMessageVisibility != Visibility.Visible)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// Nullable so an empty or unparsable entry can be held as no value, which
        /// DoSaveConfiguration reports as a port error.
        /// </summary>
        public int? Port
        {
            get => _port;
            set
            {
                if (_port != value)
                {
                    _port = value;
                }

                OnPropertyChanged("Port");
            }
        }

        public Visibility PortErrorMessageVisibility
        {
            get => _portErrorMessageVisibility;
            set
            {
                if (_portErrorMessageVisibility != value)
                {
                    _portErrorMessageVisibility = value;
                    OnPropertyChanged("PortErrorMessageVisibility");
                    OnPropertyChanged("PortBorderThickness");
                }
            }
        }

        public int PortBorderThickness
        {
            get
            {
                if (PortErrorMessageVisibility != Visibility.Visible)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// Shown together with its opposite IsConfigurationKO; DisplayIfDatabaseConnectionValid
        /// always sets the two to opposite values.
        /// </summary>
        public Visibility IsConfigurationOK
        {
            get => isConfigurationOK;
            set
            {
                isConfigurationOK = value;
                OnPropertyChanged("IsConfigurationOK");
            }
        }

        public Visibility IsConfigurationKO
        {
            get => isConfigurationKO;
            set
            {
                isConfigurationKO = value;
                OnPropertyChanged("IsConfigurationKO");
            }
        }

        public Visibility InstallMySQLVisibility
        {
            get => _installMySQLVisibility;
            set
            {
                _installMySQLVisibility = value;
                OnPropertyChanged("InstallMySQLVisibility");
            }
        }

        /// <summary>
        /// Hides the base class event. Because this class lists INotifyPropertyChanged itself,
        /// bindings that subscribe through the interface receive this event, and OnPropertyChanged
        /// raises only this one.
        /// </summary>
        public new event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public ICommand SaveConfiguration { get; set; }

        public bool CanSaveConfiguration()
        {
            return true;
        }

        /// <summary>
        /// Validates, builds and stores the database settings. Each field's error flag is set on
        /// its own so that all missing fields show at once, and the settings are written to disk
        /// only when the database already exists or was created here.
        /// </summary>
        public void DoSaveConfiguration()
        {
            try
            {
                string encryptedPassword = string.Empty;
                if (UseSamePortalDB)
                {
                    // In portal mode the typed credentials are replaced by fixed portal constants,
                    // so the username check below always uses the portal login.
                    UserName = DIConst.PortalDBLogin;
                    encryptedPassword = Convert.ToBase64String(Encryption.Encrypt(DIConst.PortalDBPassword, encryptionKey));
                }
                else if (!string.IsNullOrEmpty(Password))
                {
                    // Only an empty password is rejected; a whitespace-only password is still
                    // encrypted and accepted.
                    encryptedPassword = Convert.ToBase64String(Encryption.Encrypt(Password, encryptionKey));
                }

                //chack mandadory parameters
                if (string.IsNullOrWhiteSpace(ServerName))
                {
                    ServerNameErrorMessageVisibility = Visibility.Visible;
                }
                else
                {
                    ServerNameErrorMessageVisibility = Visibility.Collapsed;
                }

                if (!Port.HasValue)
                {
                    PortErrorMessageVisibility = Visibility.Visible;
                }
                else
                {
                    PortErrorMessageVisibility = Visibility.Collapsed;
                }

                if (string.IsNullOrWhiteSpace(UserName))
                {
                    UsernameErrorMessageVisibility = Visibility.Visible;
                }
                else
                {
                    UsernameErrorMessageVisibility = Visibility.Collapsed;
                }

                // The check uses the encrypted text, so in portal mode the password error never
                // shows, whatever the hidden password field holds.
                if (string.IsNullOrEmpty(encryptedPassword))
                {
                    PasswordErrorMessageVisibility = Visibility.Visible;
                }
                else
                {
                    PasswordErrorMessageVisibility = Visibility.Collapsed;
                }

                if (!string.IsNullOrWhiteSpace(ServerName) && Port.HasValue && !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrEmpty(encryptedPassword))
                {
                    DIConfig diConfig = DIConfig.DIConfigInstance;
                    // The shared configuration is replaced before the existence check, so the
                    // in-memory DbConfig keeps these values even when the user declines creation
                    // and Save is not reached.
                    diConfig.DbConfig = new DbConfig
                    {
                        UseSamePortalDB = UseSamePortalDB,
                        ServerName = ServerName,
                        Port = Port ?? 0,
                        UserName = UserName,
                        Password = encryptedPassword,
                        Database = "dataimporter",
                        DataBaseType = DataImporterDAO.DIEnum.DatabaseType.MySQL,
                    };

                    bool isDBCreationOK = false;
                    try
                    {
                        //if db does not exist, ask to user to create db and table
                        if (!DbAccess.DoesDatabaseExist(DIConfig.DIConfigInstance.DbConfig, true))
                        {
                            // Declining leaves isDBCreationOK false, so nothing is saved and no
                            // confirmation appears.
                            if (MessageBox.Show(Resource.DataImporter_DatabaseCreationQuestion, Resource.DataImporter_DatabaseCreationQuestionTitle,
                                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                DbAccess.CreateDatabaseAndTables(DIConfig.DIConfigInstance.DbConfig);
                                isDBCreationOK = true;
                                //Clear import jason folder
                                DICommon.Helper.Utility.ClearFolder(DIConst.ImportsDataFolder);
                            }
                        }
                        else
                        {
                            isDBCreationOK = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Connection or creation errors are handled here with the exception text
                        // appended, so they never reach the outer catch or its generic error
                        // message.
                        MessageBox.Show(Resource.DataImporter_TestDBConnectionFailed + ex.Message, Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Stop);
                    }

                    if (isDBCreationOK)
                    {
                        // Persisting comes before the indicator refresh and the navigation, so
                        // both see the saved configuration.
                        DIConfig.DIConfigInstance.Save();
                        DisplayIfDatabaseConnectionValid();

                        string messageBoxText = Resource.DataImporter_ConfigurationSuccessufulySaved;
                        // The next step depends on the portal settings: a valid portal unlocks the
                        // left menu, otherwise the main window navigates to the portal parameters
                        // page.
                        if (DIConfig.IsPortalConnectionValid())
                        {
                            //Portal configuration is OK
                            ((DataImporterUI.MainWindow)Application.Current.MainWindow).leftmenuViewModel.IsMenuVisible = Visibility.Visible;
                        }
                        else
                        {
                            //Portal configuration is KO, display ParametersPortal.xaml view
                            ((DataImporterUI.MainWindow)Application.Current.MainWindow).leftmenuViewModel.DoUpdateConfigurationLayoutCommand(@"Views/Pages/Config/ParametersPortal.xaml");
                            // Adds a hint about configuring the portal to the same confirmation
                            // message, so the user sees a single dialog.
                            messageBoxText += "\n\n" + Resource.DataImporter_ConfigurePortal;
                        }
                        //Display confirmation message
                        MessageBox.Show(messageBoxText, Resource.DataImporterUI_MessageBoxTitleConfirmation, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything outside the inner try, such as encryption failures, a null
                // configuration instance, or the main-window cast.
                LogManager.Error("An error occurred while saving database configuration", GetType(), ex);
                MessageBox.Show(Resource.DataImporter_ConfigurationSavingError, Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        public ICommand ConfigureMySQLServer { get; set; }

        public bool CanConfigureMysql()
        {
            return true;
        }

        /// <summary>
        /// Opens the MySQL installation help page with the system's default handler; failures are
        /// only logged.
        /// </summary>
        public void DoConfigureMysql()
        {
            try
            {
                System.Diagnostics.Process.Start("https://help.vendor.example/data-importer/administrator-guide/configuration/installation-mysql/");
            }
            catch (Exception ex)
            {
                LogManager.Error("Exception configuring MySQL", typeof(ParametersDatabaseViewModel), ex);
            }
        }

        public ICommand CreateMySQLServer { get; set; }

        /// <summary>
        /// Opens the MySQL installation window. UpdateUI fills the page from it and closes it once
        /// the server is installed.
        /// </summary>
        public void DoCreateMySQLServer()
        {
            try
            {
                mysqlConfigurationWindows = new Views.Windows.ParametersMySQL { Owner = Application.Current.MainWindow };
                // Blocks until the dialog closes; while it is open, UpdateUI may run through the
                // messenger and close it.
                mysqlConfigurationWindows.ShowDialog();
                // Cleared afterward so a later message does not try to close a window that is
                // already closed.
                mysqlConfigurationWindows = null;
            }
            catch (Exception ex)
            {
                LogManager.Error("Exception opening the MySQL installation window", typeof(ParametersDatabaseViewModel), ex);
            }
        }

        /// <summary>
        /// Switches the OK and KO indicators according to whether the database in the current
        /// DbConfig exists.
        /// </summary>
        private void DisplayIfDatabaseConnectionValid()
        {
            if (DbAccess.DoesDatabaseExist(DIConfig.DIConfigInstance.DbConfig, false))
            {
                IsConfigurationOK = Visibility.Visible;
                IsConfigurationKO = Visibility.Collapsed;
            }
            else
            {
                IsConfigurationOK = Visibility.Collapsed;
                IsConfigurationKO = Visibility.Visible;
            }
        }
    }
}
