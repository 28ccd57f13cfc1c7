/*
 * Backs the wizard's upload step by holding three pieces of input: a local or network shared
 * folder in the nested CustomSharedFolderConfiguration, a portal folder picked in a modal
 * ExploreDMSUserWindow, and an optional automatic-upload frequency. The portal folder is delivered
 * through the MvvmLight Messenger. The browse command registers a listener, shows the window
 * modally and unregisters when it returns. LoadConfig restores these values from a saved
 * UploadConfig, and DoButtonNext validates them in the order shared folder, portal folder,
 * frequency. Errors are shown by switching Visibility properties, each paired with a border
 * thickness of 1 when visible and 0 otherwise.
 */
using DataImporterDAO;
using DICommon;
using DataImporterUI.Windows.ExploreDMS;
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

namespace DataImporterUI.ViewModels.Wizard.Upload
{
    public class UploadUCViewModel : ViewModelBase, INotifyPropertyChanged
    {
        private string portalFolderPath;
        private string portalFolderId;
        private bool isChecked = false;
        /// <summary>
        /// frequencyValue and frequencyValueStr both start at 30. Afterwards only the
        /// FrequencyValueStr setter derives the number from the text; setting FrequencyValue leaves
        /// the text as it was.
        /// </summary>
        private int frequencyValue = 30;
        private string frequencyValueStr = "30";
        private string frequencyType = "Minutes";
        /// <summary>
        /// Both error indicators start collapsed and only become visible after a failed
        /// DoButtonNext.
        /// </summary>
        private Visibility frequencyErrorMessageVisibility = Visibility.Collapsed;
        private Visibility errorMessageForPortalFolderVisibility = Visibility.Collapsed;

        /// <summary>
        /// Held so the messenger handler can close the selection window after a pick, which ends
        /// the blocking ShowDialog in DoButtonBrowse.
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
                // Only a real change is applied. It also hides the portal-folder error, so a
                // message from a failed Next clears once a folder is chosen.
                if (this.portalFolderPath != value)
                {
                    this.portalFolderPath = value;
                    this.ErrorMessageForPortalFolderVisibility = System.Windows.Visibility.Collapsed;
                    OnPropertyChanged("PortalFolderPath");
                }
            }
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

        public int FrequencyValue
        {
            get { return frequencyValue; }
            // Raises FrequencyValue but not FrequencyValueStr, so text bound to the string keeps
            // its old value.
            set { frequencyValue = value; OnPropertyChanged("FrequencyValue"); }
        }

        public string FrequencyValueStr
        {
            get { return frequencyValueStr; }
            set
            {
                frequencyValueStr = value;
                // int.TryParse leaves 0 on failure: "20" gives 20, while "", "x1" or an
                // overflowing "99999999999" give 0. With automatic upload checked, that 0 fails
                // the "< 1" test in DoButtonNext. This path sets the field directly, so no
                // FrequencyValue notification is raised.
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
                // FrequencyErrorBorderThickness reads this value, so both names are raised when it
                // changes.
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
            // 1 when the frequency error is Visible, 0 for Collapsed or Hidden.
            get { return FrequencyErrorMessageVisibility != System.Windows.Visibility.Visible ? 0 : 1; }
        }

        public System.Windows.Visibility ErrorMessageForPortalFolderVisibility
        {
            get
            {
                return this.errorMessageForPortalFolderVisibility;
            }
            set
            {
                // Also raises ErrBorderThicknessPortalFolder, which is derived from this property.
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
        /// Shared folder settings with their own validation and error state; the view binds to its
        /// members through this property.
        /// </summary>
        public CustomSharedFolderConfiguration LocalFolder { get; set; }

        /// <summary>
        /// Creating LocalFolder here lets LoadConfig and DoButtonNext use it without a null check.
        /// </summary>
        public UploadUCViewModel()
        {
            ButtonBrowseCommand = new RelayCommand<object>(DoButtonBrowse);
            LocalFolder = new CustomSharedFolderConfiguration();
        }

        private void DoButtonBrowse(object obj)
        {
            // The listener is registered first because ShowDialog blocks, and the selection
            // message is sent while the window is still open.
            ListnerSelectedFolder();
            SelectFolderWindow = new ExploreDMSUserWindow();

            SelectFolderWindow.ShowDialog();
            // Unregistering here ties the handler to this one dialog; each browse registers again
            // and opens a new window.
            Messenger.Default.Unregister<NotificationMessage<FolderPortal>>(this);
        }

        public ICommand ButtonBrowseCommand { get; set; }

        /// <summary>
        /// Returns true only if every check passes, stopping at the first failure. Later checks
        /// then do not run, and their error indicators keep their previous state.
        /// </summary>
        public bool DoButtonNext(object window)
        {

            // The shared folder is checked first; on failure it has already set and shown its own
            // message.
            if (!LocalFolder.IsConfigurationValid())
                return false;

            // A path of "/" from a selection message without content is not blank and passes.
            if (string.IsNullOrWhiteSpace(this.PortalFolderPath))
            {
                this.ErrorMessageForPortalFolderVisibility = System.Windows.Visibility.Visible;
                return false;
            }

            // Hidden before the test, so a previous frequency error clears once the value is
            // valid.
            FrequencyErrorMessageVisibility = System.Windows.Visibility.Collapsed;
            // The frequency is checked only when automatic upload is enabled, and FrequencyType is
            // not checked. Example: text "abc" gives FrequencyValue 0, which is below 1 and shows
            // the error.
            if (IsChecked && FrequencyValue < 1)
            {
                FrequencyErrorMessageVisibility = System.Windows.Visibility.Visible;
                return false;
            }


            return true;
        }

        /// <summary>
        /// Steps the wizard back: it disables and deselects the upload tab and selects and enables
        /// the type tab. window must be a Pages.Wizard.MainScreen with a MainScreenViewModel
        /// DataContext, or the as-casts yield null and the assignments throw
        /// NullReferenceException.
        /// </summary>
        public void DoButtonPrevious(object window)
        {
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabUploadEnabled = false;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabUploadSelected = false;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabTypeSelected = true;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabTypeEnabled = true;
        }

        /// <summary>
        /// Subscribes this instance to NotificationMessage&lt;FolderPortal&gt;; only the
        /// "SelectedRootFolder" notification is handled and any other text is ignored.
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
                            // Example: FolderName "Invoices" gives "/Invoices". With null Content
                            // the path becomes "/" and the id null.
                            PortalFolderPath = "/" + message.Content?.FolderName;
                            PortalFolderId = message.Content?.FolderId;
                            // Closing the window lets ShowDialog in DoButtonBrowse return, and
                            // that method then unregisters this handler.
                            SelectFolderWindow.Close();
                            break;
                        }
                }
            });
        }

        /// <summary>
        /// Restores the step from a saved configuration through the property setters, so the
        /// bindings refresh and the portal and folder error indicators are hidden.
        /// </summary>
        public void LoadConfig(UploadConfig uploadConfig)
        {
            // The import id for the current configuration is looked up and written to the shared
            // MainScreenViewModel.WizardConfiguration first.
            int ImportId = DbAccess.GetImportIdByConfiguration(MainScreenViewModel.Configuration.ConfigID);
            MainScreenViewModel.WizardConfiguration.ImportId = ImportId;

            PortalFolderPath = uploadConfig.PortalFolder;
            PortalFolderId = uploadConfig.PortalFolderId;

            LocalFolder.FolderPath = uploadConfig.SharedFolder.Value;
            LocalFolder.ConnectToNetworkFolder = uploadConfig.SharedFolder.UseRemoteFolder;
            LocalFolder.NetworkConfigDomain = uploadConfig.SharedFolder.RemoteFolderSettings.Domain;
            LocalFolder.NetworkConfigUsername = uploadConfig.SharedFolder.RemoteFolderSettings.Login;
            // The stored password is passed through Encryption.Decrypt before LocalFolder receives
            // it for the access check.
            LocalFolder.NetworkConfigPassword = Encryption.Decrypt(uploadConfig.SharedFolder.RemoteFolderSettings.Password, "<encryption-key>");
            // Set as text so the FrequencyValueStr setter updates both forms; e.g. 60 becomes "60"
            // and parses back to 60.
            FrequencyValueStr = uploadConfig.AutomaticUpload.FrequencyValue.ToString();
            FrequencyType = uploadConfig.AutomaticUpload.FrequencyType;
            IsChecked = uploadConfig.AutomaticUpload.IsEnabled;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this class's PropertyChanged when a handler is attached; the outer notifying
        /// setters all call it.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Shared folder settings with an optional network connection (domain, user, password) plus
        /// the messages and indicators that IsConfigurationValid sets. Each setter raises a change
        /// notification only when the value differs.
        /// </summary>
        public class CustomSharedFolderConfiguration : PropertyChangedClass
        {
            private bool connectToNetworkFolder;
            private string networkConfigDomain;
            private string networkConfigUsername;
            private string networkConfigPassword;
            private string folderPath;
            /// <summary>
            /// Messages start empty, and the network panel and both error indicators start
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
                        // A changed path also hides the folder error. Picking the same path again
                        // skips this block, so its error remains visible.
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
                        // ErrBorderThickness depends on this value and is raised alongside it.
                        OnPropertyChanged("ErrBorderThickness");
                    }
                }
            }
            public int ErrBorderThickness
            {
                // 1 only while the folder error is Visible.
                get { return errorMessageForFolderVisibility != System.Windows.Visibility.Visible ? 0 : 1; }
            }

            public ICommand ButtonConfigureNetworkFolder { get; set; }
            public ICommand ButtonBrowseCommand { get; set; }

            /// <summary>
            /// Binds the folder picker and the toggle for the network settings panel.
            /// </summary>
            public CustomSharedFolderConfiguration()
            {

                ButtonBrowseCommand = new RelayCommand<object>(DoButtonBrowse);
                ButtonConfigureNetworkFolder = new RelayCommand(DoButtonConfigureNetworkFolder);
            }

            private void DoButtonConfigureNetworkFolder()
            {
                // Collapsed becomes Visible; Visible or Hidden becomes Collapsed.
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
                // Windows Forms FolderBrowserDialog, disposed by the using block after the result
                // is read.
                using (var fbd = new FolderBrowserDialog())
                {
                    DialogResult result = fbd.ShowDialog();

                    // Only an OK result with a non-blank path replaces FolderPath; Cancel keeps
                    // the current path.
                    if (result == DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                    {
                        this.FolderPath = fbd.SelectedPath;
                    }
                }
            }
            /// <summary>
            /// Checks, in order, that the path is not blank and that Utility.CheckFolderAccess
            /// reports access. Any failure sets ErrorMessageForFolder, makes it visible and returns
            /// false.
            /// </summary>
            internal bool IsConfigurationValid()
            {
                // Hidden first, so a now-valid configuration clears an error left from a previous
                // attempt.
                ErrorMessageForFolderVisibility = Visibility.Collapsed;
                if (String.IsNullOrWhiteSpace(FolderPath))
                {
                    ErrorMessageForFolder = Resource.DataImporterUI_Wizard_FolderUC_EmpTyFolerMessage;
                    ErrorMessageForFolderVisibility = Visibility.Visible;
                    return false;
                }

                // The credentials are assembled even when ConnectToNetworkFolder is false; the
                // flag is passed to CheckFolderAccess on its own.
                var resRFP = new RemoteFolderParams()
                {
                    Domain = networkConfigDomain,
                    Login = NetworkConfigUsername,
                    Password = NetworkConfigPassword
                };

                try
                {
                    if (!Utility.CheckFolderAccess(FolderPath, ConnectToNetworkFolder, resRFP))
                    {
                        // The access-error resource is formatted with the folder path as argument
                        // 0.
                        ErrorMessageForFolder = string.Format(Resource.DataImporter_RemoteFolderAccessError, FolderPath);
                        ErrorMessageForFolderVisibility = Visibility.Visible;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception thrown by the access check is shown by its message, and
                    // validation fails instead of the exception propagating.
                    ErrorMessageForFolder = ex.Message;
                    ErrorMessageForFolderVisibility = Visibility.Visible;
                    return false;
                }
                return true;
            }
        }
    }
}
