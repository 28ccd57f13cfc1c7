/*
 * Backs the portal connection settings page. The constructor copies the portal and proxy sections
 * of DIConfig.DIConfigInstance into bindable properties. The SaveConfiguration command then
 * validates those properties, rebuilds both configuration objects from them, requests an API key
 * with the new settings and saves the file. Portal fields mark errors with a Visibility from which
 * a border thickness is derived, while proxy fields set integer thicknesses directly.
 * IsConfigurationOK and IsConfigurationKO are set opposite by DisplayPortalConnectionValid, which
 * runs once after loading and again after each successful save. The proxy mode is stored as an
 * integer Type and shown as one of two resource strings.
 */
using DICommon;
using DICommon.DMS;
using DICommon.Resources;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace DataImporterUI.ViewModels.Config
{
    /// <summary>
    /// Holds an editable copy of the portal and proxy settings. Setters only change this view
    /// model, and DIConfig is written only by DoSaveConfiguration after validation passes, when
    /// both configuration objects are replaced whole.
    /// </summary>
    internal class ParametersPortalViewModel : ViewModelBase
    {
        #region Constants
        /// <summary>
        /// The protocol is compared by exact, case-sensitive equality against this value. Any other
        /// protocol, null included, is treated as HTTPS both for the default port and for UseSSL.
        /// </summary>
        private const string protocolHttp = "http";
        private const string protocolHttps = "https";
        /// <summary>
        /// These defaults are applied every time SelectedProtocol is assigned; a Port set
        /// afterwards overrides them.
        /// </summary>
        private const int defaultPortHttp = 8000;
        private const int defaultPortHttps = 443;
        #endregion

        #region Properties
        private string _serverName;
        /// <summary>
        /// Nullable so an empty port box can be told apart from a number. Validation rejects only
        /// null, never a particular range.
        /// </summary>
        private int? _port;
        private string _userName;
        private string _passwordPortal;
        private string _selectedProtocol;
        /// <summary>
        /// isConfigurationOK starts Collapsed, while isConfigurationKO keeps the enum default,
        /// which is Visibility.Visible. The constructor's DisplayPortalConnectionValid call
        /// replaces both.
        /// </summary>
        private Visibility isConfigurationOK = Visibility.Collapsed;
        private Visibility isConfigurationKO;
        /// <summary>
        /// Portal field error markers: each Visibility drives a message and also a read-only border
        /// thickness of 1 or 0 computed from it.
        /// </summary>
        private Visibility _portalAddressErrorMessageVisibility = Visibility.Collapsed;
        private Visibility _usernameErrorMessageVisibility = Visibility.Collapsed;
        private Visibility _passwordErrorMessageVisibility = Visibility.Collapsed;
        private Visibility _portErrorMessageVisibility = Visibility.Collapsed;

        //-----proxy configuration
        private bool _isProxyConfigurationEnabled;
        private string _proxyConfiguration;
        private string _proxyAddress;
        private bool _isProxyAuthenticationEnabled;
        private string _proxyUserName;
        private int? _proxyport;
        private string _passwordProxy;
        /// <summary>
        /// Proxy field markers hold the border thickness itself, 1 for an error and 0 otherwise,
        /// with no message visibility behind them.
        /// </summary>
        private int _proxylAddressErrorBorderThickness = 0;
        private int _proxyPortErrorBorderThickness = 0;
        private int _proxyUserNameErrorBorderThickness = 0;
        private int _passwordProxyErrorBorderThickness = 0;
        #endregion

        #region Getters / Setters
        public string ServerName
        {
            get
            {
                return _serverName;
            }
            // The field is stored only when the value differs, but the notification is raised on
            // every assignment, including a repeat of the same value.
            set
            {
                if (_serverName != value)
                {
                    _serverName = value;
                }
                OnPropertyChanged(nameof(ServerName));
            }
        }
        
        public int? Port
        {
            get
            {
                return _port;
            }
            set
            {
                if (_port != value)
                {
                    _port = value;
                }
                // Notifies through the base class's RaisePropertyChanged, whereas most
                // neighbouring setters go through the local OnPropertyChanged.
                this.RaisePropertyChanged("Port");
            }
        }
        
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                }
                OnPropertyChanged(nameof(UserName));
            }
        }
        
        public string PasswordPortal
        {
            get
            {
                return _passwordPortal;
            }
            set
            {
                if (_passwordPortal != value)
                {
                    _passwordPortal = value;
                }
                OnPropertyChanged(nameof(PasswordPortal));
            }
        }
        
        public string SelectedProtocol 
        {
            get
            {
                return _selectedProtocol;
            }
            set 
            {
                _selectedProtocol = value;
                // Every assignment resets Port, even when the protocol is unchanged. "http" gives
                // 8000, and anything else, null included, gives 443, discarding whatever port was
                // typed before.
                if (_selectedProtocol == protocolHttp)
                {
                    Port = defaultPortHttp;
                }
                else 
                {
                    Port = defaultPortHttps;
                }
                OnPropertyChanged(nameof(SelectedProtocol));
            }
        }
        
        public Visibility IsConfigurationOK
        {
            get
            {
                return isConfigurationOK;
            }
            set
            {
                // Set with no equality check. DisplayPortalConnectionValid and the save error path
                // set it together with IsConfigurationKO to the opposite value.
                isConfigurationOK = value;
                this.RaisePropertyChanged(() => IsConfigurationOK);
            }
        }
        
        public Visibility IsConfigurationKO
        {
            get
            {
                return isConfigurationKO;
            }
            set
            {
                isConfigurationKO = value;
                this.RaisePropertyChanged(() => IsConfigurationKO);
            }
        }
        
        public Visibility PortalAddressErrorMessageVisibility
        {
            get
            {
                return _portalAddressErrorMessageVisibility;
            }
            set
            {
                // Notifies only on a real change. It also notifies
                // PortalAddressErrorBorderThickness, which has no setter and is computed from this
                // value, so the border would otherwise not refresh.
                if (_portalAddressErrorMessageVisibility != value)
                {
                    _portalAddressErrorMessageVisibility = value;
                    this.RaisePropertyChanged(() => PortalAddressErrorMessageVisibility);
                    this.RaisePropertyChanged(() => PortalAddressErrorBorderThickness);
                }
            }
        }
        public int PortalAddressErrorBorderThickness
        {
            get
            {
                // 1 while the address error is Visible, and 0 for Collapsed or Hidden. It changes
                // only through the notification raised by PortalAddressErrorMessageVisibility.
                return PortalAddressErrorMessageVisibility == Visibility.Visible ? 1 : 0;
            }
        }
        
        public Visibility UsernameErrorMessageVisibility
        {
            get
            {
                return _usernameErrorMessageVisibility;
            }
            set
            {
                // Same pattern as the address marker: change-only notification plus the derived
                // UsernameErrorBorderThickness.
                if (_usernameErrorMessageVisibility != value)
                {
                    _usernameErrorMessageVisibility = value;
                    this.RaisePropertyChanged(() => UsernameErrorMessageVisibility);
                    this.RaisePropertyChanged(() => UsernameErrorBorderThickness);
                }
            }
        }
        
        public int UsernameErrorBorderThickness
        {
            get
            {
                return UsernameErrorMessageVisibility == Visibility.Visible ? 1 : 0;
            }
        }
        
        public Visibility PasswordErrorMessageVisibility
        {
            get
            {
                return _passwordErrorMessageVisibility;
            }
            set
            {
                // Same pattern; PasswordErrorBorderThickness is derived from this value.
                if (_passwordErrorMessageVisibility != value)
                {
                    _passwordErrorMessageVisibility = value;
                    this.RaisePropertyChanged(() => PasswordErrorMessageVisibility);
                    this.RaisePropertyChanged(() => PasswordErrorBorderThickness);
                }
            }
        }
        
        public int PasswordErrorBorderThickness
        {
            get
            {
                return PasswordErrorMessageVisibility == Visibility.Visible ? 1 : 0;
            }
        }
        
        public Visibility PortErrorMessageVisibility
        {
            get
            {
                return _portErrorMessageVisibility;
            }
            set
            {
                // Same pattern. ValidatePortalParams sets this only for a missing port, never for
                // an out-of-range number.
                if (_portErrorMessageVisibility != value)
                {
                    _portErrorMessageVisibility = value;
                    this.RaisePropertyChanged(() => PortErrorMessageVisibility);
                    this.RaisePropertyChanged(() => PortErrorBorderThickness);
                }
            }
        }
        
        public int PortErrorBorderThickness
        {
            get
            {
                return PortErrorMessageVisibility == Visibility.Visible ? 1 : 0;
            }
        }

        //-----Proxy properties
        public bool IsProxyConfigurationEnabled
        {
            get
            {
                return _isProxyConfigurationEnabled;
            }
            set
            {
                // Also notifies IsProxyUserNameAndPasswordEnabled, because that property is
                // computed from this flag and IsProxyAuthenticationEnabled and raises nothing of
                // its own.
                if (_isProxyConfigurationEnabled != value)
                {
                    _isProxyConfigurationEnabled = value;
                }
                this.RaisePropertyChanged("IsProxyConfigurationEnabled");
                this.RaisePropertyChanged("IsProxyUserNameAndPasswordEnabled");
            }
        }

        public string ProxyConfiguration
        {
            get
            {
                // Holds one of the two proxy-mode resource texts, or null. The mode is recovered
                // only by comparing against those localized strings, so any other text counts as
                // neither mode.
                return _proxyConfiguration;
            }
            set
            {
                if (_proxyConfiguration != value)
                {
                    _proxyConfiguration = value;
                }
                OnPropertyChanged(nameof(ProxyConfiguration));
            }
        }

        public string ProxyAddress
        {
            get
            {
                return _proxyAddress;
            }
            set
            {
                if (_proxyAddress != value)
                {
                    _proxyAddress = value;
                }
                OnPropertyChanged(nameof(ProxyAddress));
            }
        }

        public bool IsProxyAuthenticationEnabled
        {
            get
            {
                return _isProxyAuthenticationEnabled;
            }
            set
            {
                // Like IsProxyConfigurationEnabled, this also notifies the derived
                // IsProxyUserNameAndPasswordEnabled.
                if (_isProxyAuthenticationEnabled != value)
                {
                    _isProxyAuthenticationEnabled = value;
                }
                this.RaisePropertyChanged("IsProxyAuthenticationEnabled");
                this.RaisePropertyChanged("IsProxyUserNameAndPasswordEnabled");
            }
        }

        public bool IsProxyUserNameAndPasswordEnabled
        {
            get
            {
                // True only when both flags are on. For example, authentication on with the proxy
                // disabled gives false.
                return this.IsProxyAuthenticationEnabled && this.IsProxyConfigurationEnabled;
            }
        }

        public string ProxyUserName
        {
            get
            {
                // Required, and checked with IsNullOrEmpty, only when manual mode and
                // authentication are both enabled.
                return _proxyUserName;
            }
            set
            {
                if (_proxyUserName != value)
                {
                    _proxyUserName = value;
                }
                OnPropertyChanged(nameof(ProxyUserName));
            }
        }

        public int? ProxyPort
        {
            get
            {
                // Null is accepted outside manual mode, and SetProxyConfig then saves it as 0.
                return _proxyport;
            }
            set
            {
                if (_proxyport != value)
                {
                    _proxyport = value;
                }
                OnPropertyChanged(nameof(ProxyPort));
            }
        }

        public string PasswordProxy
        {
            get
            {
                // Checked under the same conditions as ProxyUserName. SetProxyConfig copies it
                // from the field even when authentication is off.
                return _passwordProxy;
            }
            set
            {
                if (_passwordProxy != value)
                {
                    _passwordProxy = value;
                }
                OnPropertyChanged(nameof(PasswordProxy));
            }
        }
        
        public int ProxyAddressErrorBorderThickness
        {
            get
            {
                return _proxylAddressErrorBorderThickness;
            }
            set
            {
                // Set by ValidatePortalParams to 1 on error and 0 otherwise. Notifies only when
                // the value changes, like the three proxy thicknesses below.
                if (_proxylAddressErrorBorderThickness != value)
                {
                    _proxylAddressErrorBorderThickness = value;
                    this.RaisePropertyChanged(nameof(ProxyAddressErrorBorderThickness));
                }
            }
        }
        
        public int ProxyPortErrorBorderThickness
        {
            get
            {
                return _proxyPortErrorBorderThickness;
            }
            set
            {
                if (_proxyPortErrorBorderThickness != value)
                {
                    _proxyPortErrorBorderThickness = value;
                    this.RaisePropertyChanged(nameof(ProxyPortErrorBorderThickness));
                }
            }
        }

        public int ProxyUserNameErrorBorderThickness
        {
            get
            {
                return _proxyUserNameErrorBorderThickness;
            }
            set
            {
                if (_proxyUserNameErrorBorderThickness != value)
                {
                    _proxyUserNameErrorBorderThickness = value;
                    this.RaisePropertyChanged(nameof(ProxyUserNameErrorBorderThickness));
                }
            }
        }

        public int PasswordProxyErrorBorderThickness
        {
            get
            {
                return _passwordProxyErrorBorderThickness;
            }
            set
            {
                if (_passwordProxyErrorBorderThickness != value)
                {
                    _passwordProxyErrorBorderThickness = value;
                    this.RaisePropertyChanged(nameof(PasswordProxyErrorBorderThickness));
                }
            }
        }


        /// <summary>
        /// Declared with the same name as the event inherited from ViewModelBase, so within this
        /// class it hides the inherited one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Raises the event declared above, and only when it has at least one subscriber; with
            // none, the call does nothing.
            if (PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ParametersPortalViewModel()
        {
            // Loading failures are logged and reported in a message box rather than propagated, so
            // construction still completes.
            try
            {
                // Loading configuration
                if (DIConfig.DIConfigInstance != null && DIConfig.DIConfigInstance.PortalConfig != null)
                {
                    // The portal and proxy sections are loaded independently; a missing section
                    // leaves its properties at their field defaults.
                    ServerName = DIConfig.DIConfigInstance.PortalConfig.Address;
                    // Protocol must be set before Port. The SelectedProtocol setter overwrites
                    // Port with 8000 or 443, and the next line restores the stored port; in the
                    // reverse order, the default port would always be shown.
                    SelectedProtocol = DIConfig.DIConfigInstance.PortalConfig.UseSSL ? protocolHttps : protocolHttp;
                    Port = DIConfig.DIConfigInstance.PortalConfig.Port;
                    UserName = DIConfig.DIConfigInstance.PortalConfig.Login;
                    PasswordPortal = DIConfig.DIConfigInstance.PortalConfig.Password;
                }

                if (DIConfig.DIConfigInstance != null && DIConfig.DIConfigInstance.ProxyConfig != null)
                {
                    ProxyAddress = DIConfig.DIConfigInstance.ProxyConfig.Address;
                    ProxyPort = DIConfig.DIConfigInstance.ProxyConfig.Port;
                    ProxyUserName = DIConfig.DIConfigInstance.ProxyConfig.Login;
                    IsProxyAuthenticationEnabled = DIConfig.DIConfigInstance.ProxyConfig.Authentification;
                    // Any nonzero Type enables the proxy, but only 1 and 2 pick a mode below. Any
                    // other value enables the proxy and leaves ProxyConfiguration null.
                    IsProxyConfigurationEnabled = DIConfig.DIConfigInstance.ProxyConfig.Type != 0;
                    PasswordProxy = DIConfig.DIConfigInstance.ProxyConfig.Password;

                    // Type 1 selects the auto-detect text and Type 2 the manual text, the inverse
                    // of the mapping in SetProxyConfig.
                    if (DIConfig.DIConfigInstance.ProxyConfig.Type == 1)
                    {
                        ProxyConfiguration = global::DICommon.Resources.Resource.DataImporterProxyAutoDetect;
                    }
                    // Configure manually
                    else if (DIConfig.DIConfigInstance.ProxyConfig.Type == 2)
                    {
                        ProxyConfiguration = global::DICommon.Resources.Resource.DataImporterProxyConfigureManually;
                    }
                }

                // Replaces the initial indicator values with the result of
                // DIConfig.IsPortalConnectionValid.
                DisplayPortalConnectionValid();

                // Initialize SaveConfiguration command
                SaveConfiguration = new RelayCommand<object>(DoSaveConfiguration, CanSaveConfiguration);
            }
            catch (Exception ex)
            {
                LogManager.Error("An error occurred while loading Portal information from configuration file", GetType(), ex);
                MessageBox.Show(DICommon.Resources.Resource.DataImporter_ErrorLoadingConfiguration);
            }
        }
        #endregion

        #region SaveConfigurationCommand
        /// <summary>
        /// Command for saving configuration to file
        /// </summary>
        public ICommand SaveConfiguration { get; set; }

        /// <summary>
        /// Can save configuration to file
        /// </summary>
        /// <param name="tag">not used</param>
        /// <returns>true</returns>
        public bool CanSaveConfiguration(object tag)
        {
            // Always true, so the command is never disabled; all checks run inside
            // DoSaveConfiguration.
            return true;
        }

        /// <summary>
        /// Saves configuration to file
        /// </summary>
        /// <param name="parameter">callback parameter passed by RelayCommand (null here)</param>
        public void DoSaveConfiguration(object parameter)
        {
            // Exceptions from building the configs, requesting the API key or saving are caught
            // below and switch the indicators to KO.
            try
            {
                // Validate all fields
                if (ValidatePortalParams())
                {
                    // Set config
                    SetPortalConfig();
                    // Both configs must be rebuilt before GetApiKey, which reads them from
                    // DIConfig.DIConfigInstance, so the key is requested with the settings just
                    // typed.
                    SetProxyConfig();

                    // Set API key
                    var apiKey = DMSHelper.GetApiKey(DIConfig.DIConfigInstance.PortalConfig, DIConfig.DIConfigInstance.ProxyConfig);
                    // If GetApiKey or this call throws, DIConfig already holds the new portal and
                    // proxy objects in memory, but Save has not run.
                    DIConfig.DIConfigInstance.PortalConfig.SetApiKeyAndEncryptIt(apiKey);
                    // The password is cleared only after GetApiKey has used it and the key has
                    // been handed to PortalConfig. PasswordPortal in this view model still holds
                    // the typed text.
                    DIConfig.DIConfigInstance.PortalConfig.Password = string.Empty;

                    // Save config to configuration file
                    DIConfig.DIConfigInstance.Save();

                    // Rechecks the connection against the new configuration so the indicators
                    // match what was saved.
                    DisplayPortalConnectionValid();

                    var message = global::DICommon.Resources.Resource.DataImporter_ConfigurationSuccessufulySaved;

                    //If DI database already exists -> Display left menu
                    if (global::DICommon.DbAccess.DoesDatabaseExist(DIConfig.DIConfigInstance.DbConfig, false))
                    {
                        (System.Windows.Application.Current.MainWindow as DataImporterUI.MainWindow).leftmenuViewModel.IsMenuVisible = Visibility.Visible;
                    }
                    else   //Else -> update middle view page
                    {
                        (System.Windows.Application.Current.MainWindow as DataImporterUI.MainWindow).leftmenuViewModel.DoUpdateConfigurationLayoutCommand("Views/Pages/Config/ParametersDatabase.xaml");
                        // With no database yet, the middle view switches to the database page and
                        // the message asks the user to configure it; otherwise the left menu is
                        // made visible.
                        message += "\n\n" + DICommon.Resources.Resource.DataImporter_ConfigureDatabase;
                    }

                    MessageBox.Show(message, DICommon.Resources.Resource.DataImporterUI_MessageBoxTitleConfirmation, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                // Only the indicators change here. Field markers and any DIConfig objects already
                // replaced stay as they are.
                IsConfigurationOK = Visibility.Collapsed;
                IsConfigurationKO = Visibility.Visible;
                LogManager.Error("An error occurred while saving Portal configuration", GetType(), ex);
                MessageBox.Show(DICommon.Resources.Resource.DataImporter_ErrorConnectionPortal, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Validate portal and proxy parameters
        /// </summary>
        private bool ValidatePortalParams()
        {
            // Check Portal address
            var result = true;

            // Each check runs without an early return, so every invalid field is marked in one
            // pass, and each valid field clears its marker. A whitespace-only address such as "  "
            // counts as missing.
            if (string.IsNullOrWhiteSpace(ServerName))
            {
                PortalAddressErrorMessageVisibility = Visibility.Visible;
                result = false;
            }
            else
            {
                PortalAddressErrorMessageVisibility = Visibility.Collapsed;
            }

            // Check Port
            if (!Port.HasValue)
            {
                // Only presence is tested, so 0 or a negative port passes.
                PortErrorMessageVisibility = Visibility.Visible;
                result = false;
            }
            else
            {
                PortErrorMessageVisibility = Visibility.Collapsed;
            }

            // Check UserName
            if (string.IsNullOrWhiteSpace(UserName))
            {
                UsernameErrorMessageVisibility = Visibility.Visible;
                result = false;
            }
            else
            {
                UsernameErrorMessageVisibility = Visibility.Collapsed;
            }

            // Check Password
            if (string.IsNullOrEmpty(PasswordPortal))
            {
                // Uses IsNullOrEmpty, so unlike the address and user name, a whitespace-only
                // password passes.
                PasswordErrorMessageVisibility = Visibility.Visible;
                result = false;
            }
            else
            {
                PasswordErrorMessageVisibility = Visibility.Collapsed;
            }

            //---------------------------------------Check proxy configuration
            if (IsProxyConfigurationEnabled)
            {
                // Proxy fields are checked only in manual mode. Auto-detect and a disabled proxy
                // clear all four proxy markers and add no failures.
                if (ProxyConfiguration == global::DICommon.Resources.Resource.DataImporterProxyConfigureManually)
                {
                    // Check proxy address
                    if (string.IsNullOrEmpty(ProxyAddress))
                    {
                        ProxyAddressErrorBorderThickness = 1;
                        result = false;
                    }
                    else
                    {
                        ProxyAddressErrorBorderThickness = 0;
                    }

                    // Check proxy port
                    if (!ProxyPort.HasValue)
                    {
                        ProxyPortErrorBorderThickness = 1;
                        result = false;
                    }
                    else
                    {
                        ProxyPortErrorBorderThickness = 0;
                    }

                    // Authentification required
                    if (IsProxyAuthenticationEnabled)
                    {
                        // Check proxy UserName
                        if (string.IsNullOrEmpty(ProxyUserName))
                        {
                            ProxyUserNameErrorBorderThickness = 1;
                            result = false;
                        }
                        else
                        {
                            ProxyUserNameErrorBorderThickness = 0;
                        }

                        // Check propxy Password
                        if (string.IsNullOrEmpty(PasswordProxy))
                        {
                            PasswordProxyErrorBorderThickness = 1;
                            result = false;
                        }
                        else
                        {
                            PasswordProxyErrorBorderThickness = 0;
                        }
                    }
                    else
                    {
                        // Without authentication the credentials are not required, so their
                        // markers are cleared.
                        ProxyUserNameErrorBorderThickness = 0;
                        PasswordProxyErrorBorderThickness = 0;
                    }
                }
                else
                {
                    ProxyAddressErrorBorderThickness = 0;
                    ProxyPortErrorBorderThickness = 0;
                    ProxyUserNameErrorBorderThickness = 0;
                    PasswordProxyErrorBorderThickness = 0;
                }
            }
            else
            {
                ProxyAddressErrorBorderThickness = 0;
                ProxyPortErrorBorderThickness = 0;
                ProxyUserNameErrorBorderThickness = 0;
                PasswordProxyErrorBorderThickness = 0;
            }

            // False when any checked field failed. DoSaveConfiguration then changes no
            // configuration and shows no message, leaving the markers as the only feedback.
            return result;
        }

        /// <summary>
        /// Set PortalConfig object
        /// </summary>
        private void SetPortalConfig()
        {
            // Replaces PortalConfig with a new object, so any property not set here takes its
            // default. Port falls back to 0 only when null, which validation rules out when called
            // from DoSaveConfiguration. UseSSL is true for every protocol except exactly "http".
            DIConfig.DIConfigInstance.PortalConfig = new DataImporterDAO.PortalConfig
            {
                Address = ServerName,
                Port = Port ?? 0,
                UseSSL = SelectedProtocol != protocolHttp,
                Login = this.UserName,
                Password = this._passwordPortal
            };
        }

        /// <summary>
        /// Set ProxyConfig object
        /// </summary>
        private void SetProxyConfig()
        {
            // Proxy fields are copied into the new ProxyConfig even when the proxy is disabled. An
            // empty proxy port, possible outside manual mode, becomes 0.
            DIConfig.DIConfigInstance.ProxyConfig = new ProxyConfig
            {
                Address = ProxyAddress,
                Port = ProxyPort ?? 0,
                Login =  ProxyUserName,
                Password = _passwordProxy,
                Authentification = IsProxyAuthenticationEnabled,
            };

            // The enabled flag plus the exact resource text decide Type: enabled with auto-detect
            // gives 1, enabled with manual gives 2, and a disabled proxy or any other text, null
            // included, gives 0.
            if (this.IsProxyConfigurationEnabled && this.ProxyConfiguration == global::DICommon.Resources.Resource.DataImporterProxyAutoDetect)
            {
                DIConfig.DIConfigInstance.ProxyConfig.Type = 1;
            }
            // Configure manually
            else if (this.IsProxyConfigurationEnabled && this.ProxyConfiguration == global::DICommon.Resources.Resource.DataImporterProxyConfigureManually)
            {
                DIConfig.DIConfigInstance.ProxyConfig.Type = 2;
            }
            else
            {
                DIConfig.DIConfigInstance.ProxyConfig.Type = 0;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Display Portal configuration valid or not
        /// </summary>
        private void DisplayPortalConnectionValid()
        {
            // The two indicators are set to opposite values in both branches.
            if (DIConfig.IsPortalConnectionValid())
            {
                this.IsConfigurationOK = Visibility.Visible;
                this.IsConfigurationKO = Visibility.Collapsed;
            }
            else
            {
                this.IsConfigurationOK = Visibility.Collapsed;
                this.IsConfigurationKO = Visibility.Visible;
            }
        }
        #endregion
    }
}
