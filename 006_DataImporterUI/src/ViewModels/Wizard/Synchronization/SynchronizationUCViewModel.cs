/*
 * Backs the wizard's synchronization step by holding three pieces of input: a portal folder chosen
 * in a modal selection window, a local or network shared folder held in the nested
 * CustomSharedFolderConfiguration, and an optional automatic-synchronization frequency. The portal
 * folder arrives over the MvvmLight Messenger. The browse command registers a listener, shows
 * ExploreDMSUserWindow modally and unregisters once the dialog returns. LoadConfig fills these
 * values from a saved SynchronizationConfig, and DoButtonNext validates them in the order portal
 * folder, shared folder, frequency. Each failure is shown by switching a Visibility property to
 * Visible, and each such property has a paired border thickness of 1 or 0 for the bound input.
 */
using DataImporterDAO;
using DataImporterUI.Windows.ExploreDMS;
using DICommon;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using DICommon.Resources;
using DICommon.Helper;
using DataImporterDAO.Utility;

namespace DataImporterUI.ViewModels.Wizard.Synchronization
{
    public class SynchronizationUCViewModel : ViewModelBase, INotifyPropertyChanged
    {
        private string portalFolderPath;
        private bool isChecked = false;
        private string portalFolderId;
        /// <summary>
        /// frequencyValue and frequencyValueStr start in step at 30. Only the FrequencyValueStr
        /// setter re-derives the number from the text, so setting FrequencyValue directly leaves
        /// the text unchanged.
        /// </summary>
        private int frequencyValue = 30;
        private string frequencyValueStr = "30";
        private string frequencyType = "Minutes";
        /// <summary>
        /// Both error indicators start collapsed, so nothing shows until a validation in
        /// DoButtonNext fails.
        /// </summary>
        private Visibility frequencyErrorMessageVisibility = Visibility.Collapsed;
        private Visibility errorMessageForPortalFolderVisibility = Visibility.Collapsed;

        /// <summary>
        /// Kept so the messenger handler can close the selection window once a folder is picked,
        /// which ends the modal ShowDialog call in DoButtonBrowse.
        /// </summary>
        private ExploreDMSUserWindow SelectFolderWindow { get; set; }

        public string PortalFolderPath
        {
            get
            {
                return this.portalFolderPath;
            }
            set
            {
                // Acts only on a real change. A new path also hides the portal-folder error, so a
                // message from a failed Next does not stay after the user picks a folder.
                if (this.portalFolderPath != value)
                {
                    this.portalFolderPath = value;
                    this.ErrorMessageForPortalFolderVisibility = System.Windows.Visibility.Collapsed;
                    OnPropertyChanged("PortalFolderPath");
                }
            }
        }

        /// <summary>
        /// Numeric frequency read by DoButtonNext; its setter raises no PropertyChanged, so a
        /// binding to it is not refreshed when it changes.
        /// </summary>
        public int FrequencyValue
        {
            get { return frequencyValue; }
            set { frequencyValue = value; }
        }

        public string FrequencyValueStr
        {
            get { return frequencyValueStr; }
            set
            {
                frequencyValueStr = value;
                // int.TryParse writes 0 when parsing fails, so "45" gives 45 but "", "abc" or an
                // out-of-range "99999999999" give 0. That 0 then fails the "< 1" check in
                // DoButtonNext while automatic synchronization is checked.
                int.TryParse(value, out this.frequencyValue);
                OnPropertyChanged("FrequencyValueStr");
            }
        }

        public string FrequencyType
        {
            get
            {
                return this.frequencyType;
            }
            set
            {
                this.frequencyType = value;
                OnPropertyChanged("FrequencyType");
            }
        }

        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }
            set
            {
                this.isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }
        
        public System.Windows.Visibility FrequencyErrorMessageVisibility
        {
            get
            {
                return this.frequencyErrorMessageVisibility;
            }
            set
            {
                // The border thickness is derived from this value, so both names are raised
                // together or the border would keep its old width.
                if (this.frequencyErrorMessageVisibility != value)
                {
                    this.frequencyErrorMessageVisibility = value;
                    OnPropertyChanged("FrequencyErrorMessageVisibility");
                    OnPropertyChanged("FrequencyErrorBorderThickness");
                }
            }
        }

        public int FrequencyErrorBorderThickness
        {
            // 1 only when the error is Visible; Collapsed or Hidden give 0.
            get { return FrequencyErrorMessageVisibility != System.Windows.Visibility.Visible ? 0 : 1; }
        }

        public string PortalFolderId
        {
            get
            {
                return this.portalFolderId;
            }
            set
            {
                if (this.portalFolderId != value)
                {
                    this.portalFolderId = value;
                    OnPropertyChanged("PortalFolderId");
                }
            }
        }

        public System.Windows.Visibility ErrorMessageForPortalFolderVisibility
        {
            get
            {
                return this.errorMessageForPortalFolderVisibility;
            }
            set
            {
                // Raises ErrBorderThicknessPortalFolder as well, since that getter reads this
                // property.
                if (this.errorMessageForPortalFolderVisibility != value)
                {
                    this.errorMessageForPortalFolderVisibility = value;
                    OnPropertyChanged("ErrorMessageForPortalFolderVisibility");
                    OnPropertyChanged("ErrBorderThicknessPortalFolder");
                }
            }
        }
        public int ErrBorderThicknessPortalFolder
        {
            get { return ErrorMessageForPortalFolderVisibility != System.Windows.Visibility.Visible ? 0 : 1; }
        }

        /// <summary>
        /// Shared folder settings and their own validation and error state; the view binds to its
        /// members through this property.
        /// </summary>
        public CustomSharedFolderConfiguration LocalFolder { get; set; }

        /// <summary>
        /// LocalFolder is created here, so LoadConfig and DoButtonNext can use it without a null
        /// check.
        /// </summary>
        public SynchronizationUCViewModel()
        {
            ButtonBrowseCommand = new RelayCommand<object>(DoButtonBrowse);
            LocalFolder = new CustomSharedFolderConfiguration();
        }

        private void DoButtonBrowse(object obj)
        {
            // The listener has to exist before ShowDialog, because ShowDialog blocks until the
            // window closes and the selection message is sent while the window is open.
            ListnerSelectedFolder();
            SelectFolderWindow = new ExploreDMSUserWindow();

            SelectFolderWindow.ShowDialog();
            // Unregistering after the dialog returns limits the handler to this one dialog; the
            // next browse registers a fresh handler and creates a fresh window.
            Messenger.Default.Unregister<NotificationMessage<FolderPortal>>(this);
        }

        public ICommand ButtonBrowseCommand { get; set; }

        /// <summary>
        /// Returns true only when every check passes. It stops at the first failure, so later
        /// checks do not run and their error indicators keep whatever state they already had.
        /// </summary>
        public bool DoButtonNext(object window)
        {
           // A path of "/" (set when the selection message had no content) is not blank and passes
           // this check.
           if(string.IsNullOrWhiteSpace(this.PortalFolderPath))
            {
                this.ErrorMessageForPortalFolderVisibility = System.Windows.Visibility.Visible;
                return false;
            }

            // The shared-folder check sets and shows its own message, so nothing more is needed
            // here on failure.
            if (!LocalFolder.IsConfigurationValid())
                return false;

            // Hidden before the test, so an error shown on an earlier Next clears once the value
            // is corrected.
            FrequencyErrorMessageVisibility = System.Windows.Visibility.Collapsed;
            // The frequency is checked only while automatic synchronization is enabled;
            // FrequencyType is not checked. Example: text "0" or "abc" gives FrequencyValue 0,
            // which is below 1 and shows the error.
            if (isChecked && FrequencyValue < 1)
            {
                FrequencyErrorMessageVisibility = System.Windows.Visibility.Visible;
                return false;
            }


            return true;
        }

        /// <summary>
        /// Sends the wizard back from this step: it disables and deselects the synchronization tab
        /// and selects and enables the type tab. window must be a Pages.Wizard.MainScreen whose
        /// DataContext is a MainScreenViewModel; otherwise the as-casts yield null and each line
        /// throws NullReferenceException.
        /// </summary>
        public void DoButtonPrevious(object window)
        {
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabSynchronizationEnabled = false;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabSynchronizationSelected = false;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabTypeSelected = true;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabTypeEnabled = true;
        }

        /// <summary>
        /// Registers this instance for NotificationMessage&lt;FolderPortal&gt;. It reacts only to
        /// the "SelectedRootFolder" notification and ignores any other text.
        /// </summary>
        private void ListnerSelectedFolder()
        {
            Messenger.Default.Register<NotificationMessage<FolderPortal>>(this, (message) =>
            {
                //Closure started when button "Select root folder" is pressed on portal folder select window
                switch (message.Notification)
                {
                    case "SelectedRootFolder":
                        {
                            // Example: FolderName "Reports" gives "/Reports". A null Content gives
                            // "/" and a null id, because "/" + null concatenates to "/".
                            PortalFolderPath = "/" + message.Content?.FolderName;
                            PortalFolderId = message.Content?.FolderId;
                            // Closing the window returns control to DoButtonBrowse after its
                            // ShowDialog call, which then unregisters this handler.
                            SelectFolderWindow.Close();
                            break;
                        }
                }
            });
        }

        /// <summary>
        /// Restores this step from a saved configuration. Values go through the property setters,
        /// so the bindings update and the portal and folder error indicators are hidden.
        /// </summary>
        public void LoadConfig(SynchronizationConfig synchronizationConfig)
        {
            // Looks up the import id for the current configuration and stores it on the shared
            // MainScreenViewModel.WizardConfiguration before any field of this step is set.
            int ImportId = DbAccess.GetImportIdByConfiguration(MainScreenViewModel.Configuration.ConfigID);
            MainScreenViewModel.WizardConfiguration.ImportId = ImportId;

            PortalFolderPath = synchronizationConfig.PortalFolder;
            PortalFolderId = synchronizationConfig.IdPortalFolder;

            LocalFolder.FolderPath = synchronizationConfig.SharedFolder.Value;
            LocalFolder.ConnectToNetworkFolder = synchronizationConfig.SharedFolder.UseRemoteFolder;
            LocalFolder.NetworkConfigDomain = synchronizationConfig.SharedFolder.RemoteFolderSettings.Domain;
            LocalFolder.NetworkConfigUsername = synchronizationConfig.SharedFolder.RemoteFolderSettings.Login;
            // The saved password is decrypted with Encryption.Decrypt before it reaches
            // LocalFolder, which holds the value used by the access check.
            LocalFolder.NetworkConfigPassword = Encryption.Decrypt(synchronizationConfig.SharedFolder.RemoteFolderSettings.Password, "<encryption-key>");
            // Assigned as text so that the FrequencyValueStr setter fills both the string and the
            // number; e.g. 15 becomes "15" and parses back to 15.
            FrequencyValueStr = synchronizationConfig.AutomaticSynchronization.FrequencyValue.ToString();
            FrequencyType = synchronizationConfig.AutomaticSynchronization.FrequencyType;
            IsChecked = synchronizationConfig.AutomaticSynchronization.IsEnabled;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this class's PropertyChanged only when a handler is attached; every notifying
        /// setter in the outer class goes through here.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Shared folder settings: a folder path, an optional network connection with domain, user
        /// and password, and the error state that IsConfigurationValid sets. Its setters raise
        /// change notifications only when the value actually changes.
        /// </summary>
        public class CustomSharedFolderConfiguration : PropertyChangedClass
        {
            private bool connectToNetworkFolder;
            private string networkConfigDomain;
            private string networkConfigUsername;
            private string networkConfigPassword;
            private string folderPath;
            /// <summary>
            /// Messages start empty and both error indicators and the network settings panel start
            /// collapsed.
            /// </summary>
            private string errorMessageForConnexion = string.Empty;
            private string errorMessageForFolder = string.Empty;
            private System.Windows.Visibility networkConfigVisibility = System.Windows.Visibility.Collapsed;
            private System.Windows.Visibility errMessageVisibility = System.Windows.Visibility.Collapsed;
            private System.Windows.Visibility errorMessageForFolderVisibility = System.Windows.Visibility.Collapsed;


            public bool ConnectToNetworkFolder
            {
                get
                {
                    return this.connectToNetworkFolder;
                }
                set
                {
                    if (this.connectToNetworkFolder != value)
                    {
                        this.connectToNetworkFolder = value;
                        OnPropertyChanged("ConnectToNetworkFolder");
                    }
                }
            }
            public string NetworkConfigDomain
            {
                get
                {
                    return this.networkConfigDomain;
                }
                set
                {
                    if (this.networkConfigDomain != value)
                    {
                        this.networkConfigDomain = value;
                        OnPropertyChanged("NetworkConfigDomain");
                    }
                }
            }
            public string NetworkConfigUsername
            {
                get
                {
                    return this.networkConfigUsername;
                }
                set
                {
                    if (this.networkConfigUsername != value)
                    {
                        this.networkConfigUsername = value;
                        OnPropertyChanged("NetworkConfigUsername");
                    }
                }
            }
            public string NetworkConfigPassword
            {
                get
                {
                    return this.networkConfigPassword;
                }
                set
                {
                    if (this.networkConfigPassword != value)
                    {
                        this.networkConfigPassword = value;
                        OnPropertyChanged("NetworkConfigPassword");
                    }
                }
            }
            public string FolderPath
            {
                get
                {
                    return this.folderPath;
                }
                set
                {
                    if (this.folderPath != value)
                    {
                        // A new path also hides the folder error. Re-entering the same path does
                        // not reach this line, so an error shown for it stays visible.
                        this.folderPath = value;
                        this.ErrorMessageForFolderVisibility = System.Windows.Visibility.Collapsed;
                        OnPropertyChanged("FolderPath");
                    }
                }
            }
            public string ErrorMessageForConnexion
            {
                get
                {
                    return this.errorMessageForConnexion;
                }
                set
                {
                    if (this.errorMessageForConnexion != value)
                    {
                        this.errorMessageForConnexion = value;
                        OnPropertyChanged("ErrorMessageForConnexion");
                    }
                }
            }
            public string ErrorMessageForFolder
            {
                get
                {
                    return this.errorMessageForFolder;
                }
                set
                {
                    if (this.errorMessageForFolder != value)
                    {
                        this.errorMessageForFolder = value;
                        OnPropertyChanged("ErrorMessageForFolder");
                    }
                }
            }
            public System.Windows.Visibility NetworkConfigVisibility
            {
                get
                {
                    return this.networkConfigVisibility;
                }
                set
                {
                    if (this.networkConfigVisibility != value)
                    {
                        this.networkConfigVisibility = value;
                        OnPropertyChanged("NetworkConfigVisibility");
                    }
                }
            }
            public System.Windows.Visibility ErrorMessageForConnexionVisibility
            {
                get
                {
                    return this.errMessageVisibility;
                }
                set
                {
                    if (this.errMessageVisibility != value)
                    {
                        this.errMessageVisibility = value;
                        OnPropertyChanged("ErrorMessageForConnexionVisibility");
                    }
                }
            }

            public System.Windows.Visibility ErrorMessageForFolderVisibility
            {
                get
                {
                    return this.errorMessageForFolderVisibility;
                }
                set
                {
                    if (this.errorMessageForFolderVisibility != value)
                    {
                        this.errorMessageForFolderVisibility = value;
                        OnPropertyChanged("ErrorMessageForFolderVisibility");
                        // ErrBorderThickness is derived from this value and must be raised with
                        // it.
                        OnPropertyChanged("ErrBorderThickness");
                    }
                }
            }
            public int ErrBorderThickness
            {
                // 1 only when the folder error is Visible, else 0.
                get { return errorMessageForFolderVisibility != System.Windows.Visibility.Visible ? 0 : 1 ; }
            }

            public ICommand ButtonConfigureNetworkFolder { get; set; }
            public ICommand ButtonBrowseCommand { get; set; }

            /// <summary>
            /// Wires the folder picker and the show/hide toggle for the network settings.
            /// </summary>
            public CustomSharedFolderConfiguration()
            {

                ButtonBrowseCommand = new RelayCommand<object>(DoButtonBrowse);
                ButtonConfigureNetworkFolder = new RelayCommand(DoButtonConfigureNetworkFolder);
            }

            private void DoButtonConfigureNetworkFolder()
            {
                // Collapsed switches to Visible; any other state, Visible or Hidden, switches to
                // Collapsed.
                if (NetworkConfigVisibility == Visibility.Collapsed)
                {
                    NetworkConfigVisibility = Visibility.Visible;
                }
                else
                {
                    NetworkConfigVisibility = Visibility.Collapsed;
                }
            }

            private void DoButtonBrowse(object obj)
            {
                // A Windows Forms FolderBrowserDialog; the using block disposes it after the
                // choice is read.
                using (var fbd = new FolderBrowserDialog())
                {
                    DialogResult result = fbd.ShowDialog();

                    // Only OK with a non-blank path updates FolderPath; Cancel leaves the previous
                    // path in place.
                    if (result == DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                    {
                        this.FolderPath = fbd.SelectedPath;
                    }
                }
            }

            /// <summary>
            /// Validates in order: a non-blank path, then access through Utility.CheckFolderAccess.
            /// Each failure sets ErrorMessageForFolder, shows it and returns false.
            /// </summary>
            internal bool IsConfigurationValid()
            {
                // Hidden first, so a valid configuration clears an error left from an earlier
                // attempt.
                ErrorMessageForFolderVisibility = Visibility.Collapsed;
                if (String.IsNullOrWhiteSpace(FolderPath))
                {
                    ErrorMessageForFolder = Resource.DataImporterUI_Wizard_FolderUC_EmpTyFolerMessage;
                    ErrorMessageForFolderVisibility = Visibility.Visible;
                    return false;
                }

                // The credentials are built whether or not ConnectToNetworkFolder is set; the flag
                // is passed separately to CheckFolderAccess.
                var resRFP = new RemoteFolderParams()
                {
                    Domain = networkConfigDomain,
                    Login = NetworkConfigUsername,
                    Password = NetworkConfigPassword
                };

                try
                {
                    if (!Utility.CheckFolderAccess(FolderPath, ConnectToNetworkFolder,resRFP))
                    {
                        // The resource message is formatted with the path as its first argument.
                        ErrorMessageForFolder = string.Format(Resource.DataImporter_RemoteFolderAccessError,FolderPath);
                        ErrorMessageForFolderVisibility = Visibility.Visible;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the access check is turned into a false result, with its
                    // message shown to the user.
                    ErrorMessageForFolder = ex.Message;
                    ErrorMessageForFolderVisibility = Visibility.Visible;
                    return false;
                }
                return true;
            }

        }
    }
}
