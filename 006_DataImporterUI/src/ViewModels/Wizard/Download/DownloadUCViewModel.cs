/*
 * Backs the download step of the import wizard. It holds the portal folder picked in a modal
 * browse window, a local or network shared folder with optional credentials, and an
 * automatic-download frequency, plus visibility and border-thickness values that show validation
 * errors. LoadConfig fills these from a saved DownloadConfig through the property setters, so
 * bindings refresh and old errors clear. The portal folder arrives as a Messenger message that is
 * listened for only while the browse window is open. DoButtonNext checks the portal folder, then
 * the nested shared-folder configuration, then the frequency, and stops at the first failure.
 */
using DataImporterDAO;
using DataImporterUI.Pages.Wizard;
using DataImporterUI.Windows.ExploreDMS;
using DICommon;
using DICommon.Helper;
using DICommon.Resources;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataImporterDAO.Utility;
using static DataImporterUI.ViewModels.Wizard.Download.DownloadUCViewModel;

namespace DataImporterUI.ViewModels.Wizard.Download
{
    /// <summary>
    /// View model for the download page. It raises its own PropertyChanged event through
    /// OnPropertyChanged, and the nested CustomSharedFolderConfiguration raises its own
    /// notifications through its base class.
    /// </summary>
    public class DownloadUCViewModel : ViewModelBase, System.ComponentModel.INotifyPropertyChanged
    {
        private string portalFolderPath;
        private bool isChecked;
        private bool isMetadataExported;
        private string portalFolderId;
        /// <summary>
        /// The frequency defaults to 30 Minutes, and the int and string fields start in agreement
        /// so that FrequencyValue matches the text before any edit.
        /// </summary>
        private int frequencyValue = 30;
        private string frequencyValueStr = "30";
        private string frequencyType = "Minutes";

        /// <summary>
        /// Both error messages start hidden and appear only when DoButtonNext finds a problem.
        /// </summary>
        private Visibility frequencyErrorMessageVisibility = System.Windows.Visibility.Collapsed;
        private Visibility errorMessageForPortalFolderVisibility = System.Windows.Visibility.Collapsed;

        public DownloadUCViewModel()
        {
            ButtonBrowseCommand = new RelayCommand<object>(DoButtonBrowse);
            LocalFolder = new CustomSharedFolderConfiguration();
        }

        /// <summary>
        /// Kept in a property so that the Messenger handler can close the same window that
        /// DoButtonBrowse opened.
        /// </summary>
        private ExploreDMSUserWindow SelectFolderWindow { get; set; }

        public string PortalFolderPath
        {
            get => portalFolderPath;
            set
            {
                // The equality guard means that assigning the current value neither raises a
                // notification nor hides an error that is showing.
                if (portalFolderPath != value)
                {
                    portalFolderPath = value;
                    // Any edit of the portal path hides the "missing folder" error that
                    // DoButtonNext showed.
                    ErrorMessageForPortalFolderVisibility = System.Windows.Visibility.Collapsed;
                    OnPropertyChanged(nameof(PortalFolderPath));
                }
            }
        }

        /// <summary>
        /// The FrequencyValueStr setter writes the backing field directly. Setting this property
        /// does not change FrequencyValueStr and raises no notification.
        /// </summary>
        public int FrequencyValue { get => frequencyValue; set => frequencyValue = value; }

        public string FrequencyValueStr
        {
            get => frequencyValueStr; set
            {
                frequencyValueStr = value;
                // The parse result is ignored, and a failed parse sets frequencyValue to 0. For
                // example, "45" gives 45, while "abc" or "" give 0 and the text stays as typed.
                // With automatic download on, a 0 then fails the frequency check in DoButtonNext.
                int.TryParse(value, out frequencyValue);
                OnPropertyChanged(nameof(FrequencyValueStr));
            }
        }

        public string FrequencyType { get => frequencyType; set { frequencyType = value; OnPropertyChanged(nameof(FrequencyType)); } }
        /// <summary>
        /// LoadConfig fills this from AutomaticDownload.IsEnabled, and DoButtonNext checks the
        /// frequency only while it is true.
        /// </summary>
        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }


        public bool IsMetadataExported { get { return isMetadataExported; } set { isMetadataExported = value; OnPropertyChanged(nameof(IsMetadataExported)); } }

        public Visibility FrequencyErrorMessageVisibility
        {
            get => frequencyErrorMessageVisibility;
            set
            {
                if (frequencyErrorMessageVisibility != value)
                {
                    frequencyErrorMessageVisibility = value;
                    OnPropertyChanged(nameof(FrequencyErrorMessageVisibility));
                    // FrequencyErrorBorderThickness is computed from this visibility, so it is
                    // announced as changed too and the border follows the message.
                    OnPropertyChanged(nameof(FrequencyErrorBorderThickness));
                }
            }
        }

        /// <summary>
        /// Gives 1 only when the error is Visible. Collapsed or Hidden both give 0.
        /// </summary>
        public int FrequencyErrorBorderThickness
        {
            get
            {
                if (FrequencyErrorMessageVisibility != System.Windows.Visibility.Visible)
                {
                    return 0;
                }

                return 1;
            }
        }

        public string PortalFolderId { get { return portalFolderId; } set { if (portalFolderId != value) { portalFolderId = value; OnPropertyChanged(nameof(PortalFolderId)); } } }

        public Visibility ErrorMessageForPortalFolderVisibility
        {
            get => errorMessageForPortalFolderVisibility;
            set
            {
                if (errorMessageForPortalFolderVisibility != value)
                {
                    errorMessageForPortalFolderVisibility = value;
                    OnPropertyChanged(nameof(ErrorMessageForPortalFolderVisibility));
                    // The portal border thickness is derived from this value, so bindings to it
                    // also need a notification.
                    OnPropertyChanged(nameof(ErrBorderThicknessPortalFolder));
                }
            }
        }

        /// <summary>
        /// Gives 1 while the portal-folder error is Visible and 0 otherwise.
        /// </summary>
        public int ErrBorderThicknessPortalFolder
        {
            get
            {
                if (ErrorMessageForPortalFolderVisibility != System.Windows.Visibility.Visible)
                {
                    return 0;
                }

                return 1;
            }
        }

        /// <summary>
        /// Created in the constructor. LoadConfig writes into it and DoButtonNext validates it.
        /// </summary>
        public CustomSharedFolderConfiguration LocalFolder { get; set; }

        private void DoButtonBrowse(object obj)
        {
            // Registration has to happen before ShowDialog, because ShowDialog blocks until the
            // window closes and the selection message arrives while it is open.
            ListnerSelectedFolder();
            SelectFolderWindow = new ExploreDMSUserWindow();
            SelectFolderWindow.ShowDialog();
            // Runs after the dialog returns, whether the handler closed it or the user did. The
            // handler therefore lives only while the window is open, and the next browse registers
            // again.
            Messenger.Default.Unregister<NotificationMessage<FolderPortal>>(this);
        }

        public System.Windows.Input.ICommand ButtonBrowseCommand { get; set; }

        /// <summary>
        /// Returns true when the page may advance. A failed check shows its own error and returns
        /// false right away, so later checks are skipped.
        /// </summary>
        public bool DoButtonNext(object window)
        {
            if (string.IsNullOrWhiteSpace(PortalFolderPath))
            {
                ErrorMessageForPortalFolderVisibility = System.Windows.Visibility.Visible;
                return false;
            }

            // Runs only once a portal path is present. It may check folder access on disk or on
            // the network and sets its own error text and visibility.
            if (!LocalFolder.IsConfigurationValid())
            {
                return false;
            }

            // Hidden first, so an earlier frequency error goes away once the value is fixed or
            // automatic download is turned off.
            FrequencyErrorMessageVisibility = System.Windows.Visibility.Collapsed;
            // For example, with automatic download on and FrequencyValueStr "0" or "x",
            // FrequencyValue is 0, the error shows and the method returns false. With automatic
            // download off, any value passes.
            if (isChecked && FrequencyValue < 1)
            {
                FrequencyErrorMessageVisibility = System.Windows.Visibility.Visible;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Goes back to the type step: it casts the window to MainScreen, disables and deselects
        /// the download tab, and selects and enables the type tab on the main view model.
        /// </summary>
        public void DoButtonPrevious(object window)
        {
            ((window as MainScreen).DataContext as MainScreenViewModel).TabDownloadEnabled = false;
            ((window as MainScreen).DataContext as MainScreenViewModel).TabDownloadSelected = false;
            ((window as MainScreen).DataContext as MainScreenViewModel).TabTypeSelected = true;
            ((window as MainScreen).DataContext as MainScreenViewModel).TabTypeEnabled = true;
        }

        private void ListnerSelectedFolder()
        {
            Messenger.Default.Register<NotificationMessage<FolderPortal>>(this,
                (message) =>
                {
                    // The notification string picks the action, and notifications other than
                    // "SelectedRootFolder" are ignored.
                    var action = message.Notification;

                    switch (action)
                    {

                        case "SelectedRootFolder":
                            {
                                // The path is the folder name with a leading slash, for example
                                // "Reports" becomes "/Reports". A null Content gives "/" and a
                                // null id.
                                PortalFolderPath = "/" + message.Content?.FolderName;
                                PortalFolderId = message.Content?.FolderId;
                                // Closing the window ends the ShowDialog call in DoButtonBrowse,
                                // which then unregisters this handler.
                                SelectFolderWindow.Close();
                                break;
                            }
                    }
                });
        }

        /// <summary>
        /// Fills the page from a saved download configuration. Every value goes through its
        /// property setter, so bindings update, and the portal and folder errors are hidden by
        /// their setters.
        /// </summary>
        public void LoadConfig(DownloadConfig downloadConfig)
        {

            // Looks up the import id in the database by the current configuration's ConfigID and
            // stores it on the shared wizard configuration.
            var importId = DbAccess.GetImportIdByConfiguration(MainScreenViewModel.Configuration.ConfigID);
            MainScreenViewModel.WizardConfiguration.ImportId = importId;

            PortalFolderPath = downloadConfig.PortalFolder;
            PortalFolderId = downloadConfig.IdPortalFolder;
            IsMetadataExported = downloadConfig.IsMetadataExported;

            LocalFolder.FolderPath = downloadConfig.SharedFolder.Value;
            LocalFolder.ConnectToNetworkFolder = downloadConfig.SharedFolder.UseRemoteFolder;
            LocalFolder.NetworkConfigDomain = downloadConfig.SharedFolder.RemoteFolderSettings.Domain;
            LocalFolder.NetworkConfigUsername = downloadConfig.SharedFolder.RemoteFolderSettings.Login;
            // The stored password is decrypted with Encryption.Decrypt and a fixed key string.
            // IsConfigurationValid passes this plain value on to the folder access check.
            LocalFolder.NetworkConfigPassword = DataImporterDAO.Utility.Encryption.Decrypt(downloadConfig.SharedFolder.RemoteFolderSettings.Password, "ENCRYPTION_KEY_PLACEHOLDER");

            // Goes through the string setter so that both the displayed text and the parsed
            // FrequencyValue are updated.
            FrequencyValueStr = downloadConfig.AutomaticDownload.FrequencyValue.ToString();
            FrequencyType = downloadConfig.AutomaticDownload.FrequencyType;
            IsChecked = downloadConfig.AutomaticDownload.IsEnabled;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises this class's PropertyChanged event only when a handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Holds the shared-folder path, the option to connect to it as a network folder with
        /// domain, user and password, and the error state for that folder. IsConfigurationValid is
        /// the check the outer view model calls.
        /// </summary>
        public class CustomSharedFolderConfiguration : PropertyChangedClass
        {
            private bool connectToNetworkFolder;
            private string networkConfigDomain;
            private string networkConfigUsername;
            private string networkConfigPassword;
            private string folderPath;
            /// <summary>
            /// Error texts start as empty strings, not null, so bindings show nothing until a check
            /// fails.
            /// </summary>
            private string errorMessageForConnexion = string.Empty;
            private string errorMessageForFolder = string.Empty;

            private Visibility networkConfigVisibility = System.Windows.Visibility.Collapsed;
            private Visibility errMessageVisibility = System.Windows.Visibility.Collapsed;
            private Visibility errorMessageForFolderVisibility = System.Windows.Visibility.Collapsed;

            public CustomSharedFolderConfiguration()
            {
                ButtonBrowseCommand = new RelayCommand<object>(DoButtonBrowse);
                ButtonConfigureNetworkFolder = new RelayCommand(DoButtonConfigureNetworkFolder);
            }

            public bool ConnectToNetworkFolder
            {
                get => connectToNetworkFolder;
                set
                {
                    if (connectToNetworkFolder != value)
                    {
                        connectToNetworkFolder = value;
                        OnPropertyChanged(nameof(ConnectToNetworkFolder));
                    }
                }
            }

            public string NetworkConfigDomain
            {
                get => networkConfigDomain;
                set
                {
                    if (networkConfigDomain != value)
                    {
                        networkConfigDomain = value;
                        OnPropertyChanged(nameof(NetworkConfigDomain));
                    }
                }
            }

            public string NetworkConfigUsername
            {
                get => networkConfigUsername;
                set
                {
                    if (networkConfigUsername != value)
                    {
                        networkConfigUsername = value;
                        OnPropertyChanged(nameof(NetworkConfigUsername));
                    }
                }
            }

            public string NetworkConfigPassword
            {
                get => networkConfigPassword;
                set
                {
                    if (networkConfigPassword != value)
                    {
                        networkConfigPassword = value;
                        OnPropertyChanged(nameof(NetworkConfigPassword));
                    }
                }
            }


            public string FolderPath
            {
                get => folderPath;
                set
                {
                    if (folderPath != value)
                    {
                        folderPath = value;
                        // Choosing or typing a new path hides the folder error from the previous
                        // validation.
                        ErrorMessageForFolderVisibility = System.Windows.Visibility.Collapsed;
                        OnPropertyChanged(nameof(FolderPath));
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
                        OnPropertyChanged(nameof(ErrorMessageForConnexion));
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
                        OnPropertyChanged(nameof(ErrorMessageForFolder));
                    }
                }
            }

            public Visibility NetworkConfigVisibility
            {
                get => networkConfigVisibility;
                set
                {
                    if (networkConfigVisibility != value)
                    {
                        networkConfigVisibility = value;
                        OnPropertyChanged(nameof(NetworkConfigVisibility));
                    }
                }
            }

            public Visibility ErrorMessageForConnexionVisibility
            {
                get => errMessageVisibility;
                set
                {
                    if (errMessageVisibility != value)
                    {
                        errMessageVisibility = value;
                        OnPropertyChanged(nameof(ErrorMessageForConnexionVisibility));
                    }
                }
            }

            public Visibility ErrorMessageForFolderVisibility
            {
                get => errorMessageForFolderVisibility;
                set
                {
                    if (errorMessageForFolderVisibility != value)
                    {
                        errorMessageForFolderVisibility = value;
                        OnPropertyChanged(nameof(ErrorMessageForFolderVisibility));
                        // ErrBorderThickness depends on this visibility and has no setter of its
                        // own, so it is announced here.
                        OnPropertyChanged(nameof(ErrBorderThickness));
                    }
                }
            }

            /// <summary>
            /// Gives 1 while the folder error is Visible and 0 otherwise.
            /// </summary>
            public int ErrBorderThickness
            {
                get
                {
                    if (errorMessageForFolderVisibility != System.Windows.Visibility.Visible)
                    {
                        return 0;
                    }

                    return 1;
                }

            }

            public System.Windows.Input.ICommand ButtonConfigureNetworkFolder { get; set; }

            public System.Windows.Input.ICommand ButtonBrowseCommand { get; set; }

            private void DoButtonConfigureNetworkFolder()
            {
                // Toggles the network credentials panel. Any state other than Collapsed, Hidden
                // included, collapses it.
                if (NetworkConfigVisibility == System.Windows.Visibility.Collapsed)
                {
                    NetworkConfigVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    NetworkConfigVisibility = System.Windows.Visibility.Collapsed;
                }
            }

            private void DoButtonBrowse(object obj)
            {
                // The WinForms dialog is disposed by the using block once a choice is made.
                using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
                {
                    System.Windows.Forms.DialogResult result = fbd.ShowDialog();

                    // A cancelled dialog or a blank selection leaves FolderPath, and so any error
                    // that is showing, unchanged.
                    if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                    {
                        FolderPath = fbd.SelectedPath;
                    }
                }
            }

            internal bool IsConfigurationValid()
            {
                // Hidden first, so a successful check leaves no old error on screen.
                ErrorMessageForFolderVisibility = System.Windows.Visibility.Collapsed;
                // An empty or whitespace path fails before any access check is tried.
                if (string.IsNullOrWhiteSpace(FolderPath))
                {
                    ErrorMessageForFolder = DICommon.Resources.Resource.DataImporterUI_Wizard_FolderUC_EmpTyFolerMessage;
                    ErrorMessageForFolderVisibility = System.Windows.Visibility.Visible;
                    return false;
                }

                // The credentials are bundled even when ConnectToNetworkFolder is false.
                // CheckFolderAccess receives that flag along with them.
                var remoteFolderSettings = new RemoteFolderParams { Domain = networkConfigDomain, Login = NetworkConfigUsername, Password = NetworkConfigPassword };
                try
                {
                    var isFolderExists = DICommon.Helper.Utility.CheckFolderAccess(FolderPath, ConnectToNetworkFolder, remoteFolderSettings);
                    if (!isFolderExists)
                    {
                        // The resource text is formatted with the folder path, so the message
                        // names the folder that could not be reached.
                        ErrorMessageForFolder = string.Format(Resource.DataImporter_RemoteFolderAccessError, FolderPath);
                        ErrorMessageForFolderVisibility = System.Windows.Visibility.Visible;
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the access check counts as failure, and its message is
                    // shown as the folder error.
                    ErrorMessageForFolder = e.Message;
                    ErrorMessageForFolderVisibility = System.Windows.Visibility.Visible;
                    return false;
                }
                return true;
            }
        }
    }
}
