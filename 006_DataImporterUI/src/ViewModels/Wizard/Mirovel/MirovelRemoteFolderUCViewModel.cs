/*
 * Backs the Mirovel remote-folder step of the import wizard: the documents folder path, optional
 * domain credentials, and the check that the folder can be reached. IsRemoteFolderValid is the
 * single validation path. It rebuilds the public RemoteFolderParams, which the parameters step
 * later reads to check its root paths, so it must run before that step validates. DoButtonNext and
 * DoButtonPrevious call it and then switch tab flags on the MainScreenViewModel behind the window.
 * LoadConfig refills the fields from the saved MirovelConfig.
 */
using DICommon;
using DICommon.Helper;
using DICommon.Resources;
using DataImporterDAO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Security;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace DataImporterUI.ViewModels.Wizard.Mirovel
{
    #region Mirovel Remote Folders platform view model.
    public class MirovelRemoteFolderUCViewModel : ViewModelBase
    {
        #region "Global properties"

        /// <summary>
        /// Null when RequiresAuthentication was false at the last validation; otherwise it holds
        /// the domain, login and password entered at that time.
        /// </summary>
        public RemoteFolderParams RemoteFolderParams;
        private string _documentsPath;
        private string _userName;
        private string _domain;
        private string _password;
        private bool _needsAuthentication;
        private string _errMessage;
        private Visibility _documentsPathErrorMessageVisibility = Visibility.Collapsed;
        private Visibility _errMessageVisibility = Visibility.Collapsed;
        #endregion


        #region Constructors
        public MirovelRemoteFolderUCViewModel()
        {
            // Command binding
            ButtonBrowseCommand = new RelayCommand<object>(DoButtonBrowse);
        }
        #endregion

        #region Documents path
        public string DocumentsPath
        {
            get { return _documentsPath; }

            set
            {
                if (_documentsPath != value)
                {
                    _documentsPath = value;
                }

                // Notification is raised on every set, even when the value is unchanged. UserName,
                // Domain and Password do the same.
                RaisePropertyChanged(() => DocumentsPath);
            }
        }
        public Visibility DocumentsPathErrorMessageVisibility
        {
            get
            {
                return _documentsPathErrorMessageVisibility;
            }
            set
            {

                if (_documentsPathErrorMessageVisibility != value)
                {
                    _documentsPathErrorMessageVisibility = value;
                    RaisePropertyChanged(() => DocumentsPathErrorMessageVisibility);
                    // DocumentsPathBorderThickness is derived from this visibility, so it is
                    // notified as well.
                    RaisePropertyChanged(() => DocumentsPathBorderThickness);
                }
            }
        }
        public int DocumentsPathBorderThickness
        {
            get
            {
                return DocumentsPathErrorMessageVisibility == Visibility.Visible ? 1 : 0;
            }
        }
        #endregion

        #region Authentication
        public string UserName
        {
            get { return _userName; }

            set
            {
                if (_userName != value)
                {
                    _userName = value;
                }
                RaisePropertyChanged(() => UserName);
            }
        }
        public string Domain
        {
            get { return _domain; }

            set
            {
                if (_domain != value)
                {
                    _domain = value;
                }
                RaisePropertyChanged(() => Domain);
            }
        }
        public string Password
        {
            get { return _password; }

            set
            {
                if (_password != value)
                {
                    _password = value;
                }
                RaisePropertyChanged(() => Password);
            }
        }

        public bool RequiresAuthentication
        {
            get { return _needsAuthentication; }

            set
            {
                if (_needsAuthentication != value)
                {
                    _needsAuthentication = value;
                    RaisePropertyChanged(() => RequiresAuthentication);
                    // AuthenticationVisibility is derived from this flag, so it is notified as
                    // well, which shows or hides the credential fields.
                    RaisePropertyChanged(() => AuthenticationVisibility);
                }
            }
        }
        public Visibility AuthenticationVisibility
        {
            get
            {
                return RequiresAuthentication == true ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion

        #region Error message
        public string ErrorMessage
        {
            get { return _errMessage; }

            set
            {
                if (_errMessage != value)
                {
                    _errMessage = value;
                    RaisePropertyChanged("ErrorMessage");
                }

            }
        }
        public Visibility ErrorMessageVisibility
        {
            get
            {
                return _errMessageVisibility;
            }
            set
            {

                if (_errMessageVisibility != value)
                {
                    _errMessageVisibility = value;
                    RaisePropertyChanged("ErrorMessageVisibility");
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged Members
        // Create the OnPropertyChanged method to raise the event 
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Binding commands 
        public ICommand ButtonBrowseCommand { get; set; }


        /// <summary>
        /// Save Browse directory
        /// </summary>
        /// <param name="obj"></param>
        private void DoButtonBrowse(object obj)
        {
            // The path is replaced only when the dialog returns OK with a non-blank selection;
            // cancelling leaves DocumentsPath as it was.
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                DialogResult result = dlg.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    if (!String.IsNullOrWhiteSpace(dlg.SelectedPath))
                    {
                        DocumentsPath = dlg.SelectedPath;
                    }
                }
            }
        }
        #endregion

        #region Buttons events
        /// <summary>
        /// Back to the Mirovel database connection
        /// </summary>
        /// <param name="configuration"></param>
        public void DoButtonPrevious(object window, ref Configuration configuration)
        {
            // In edit mode an invalid folder keeps the user on this step. The method returns
            // nothing, so the only feedback is the error shown by IsRemoteFolderValid.
            if (MainScreenViewModel.MirovelEditMode)
            {
                if (IsRemoteFolderValid())
                {
                    GoBack(window);
                }
            }
            else
            {
                GoBack(window);
            }
        }

        /// <summary>
        /// Enables and selects the database tab. This tab stays enabled only in edit mode.
        /// </summary>
        private void GoBack(object window)
        {
            ((window as DataImporterUI.Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMirovelDBEnabled = true;

            ((window as DataImporterUI.Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMirovelRemoteFolderEnabled = MainScreenViewModel.MirovelEditMode;

            ((window as DataImporterUI.Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMirovelDBSelected = true;

            ((window as DataImporterUI.Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMirovelRemoteFolderSelected = false;
        }

        /// <summary>
        /// Go to the next wizard step
        /// </summary>
        /// <param name="window"></param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public bool DoButtonNext(object window, ref Configuration configuration)
        {
            // On failure no tab flags change and false is returned. On success the parameters tab
            // is enabled and selected, and this tab stays enabled only in edit mode.
            var canContinue = false;
            if (IsRemoteFolderValid())
            {
                ((window as DataImporterUI.Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMirovelRemoteFolderEnabled = MainScreenViewModel.MirovelEditMode;
                ((window as DataImporterUI.Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMirovelParametersEnabled = true;

                ((window as DataImporterUI.Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMirovelRemoteFolderSelected = false;
                ((window as DataImporterUI.Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMirovelParametersSelected = true;
                canContinue = true;
            }

            return canContinue;
        }
        #endregion

        #region External methods
        /// <summary>
        /// Requires MainScreenViewModel.Configuration.ByteArrayConfig to hold a serialized
        /// MirovelConfig.
        /// </summary>
        public void LoadConfig()
        {
            var conf = ObjectXMLSerializer<MirovelConfig>.Deserialize(MainScreenViewModel.Configuration.ByteArrayConfig);

            DocumentsPath = conf.DocumentsServerPath;


            RequiresAuthentication = conf.UseRemoteFolder;
            // Credentials are copied only when the saved config uses a remote folder; otherwise
            // Domain, UserName and Password keep their current values.
            if (RequiresAuthentication)
            {
                // Get credentials
                Domain = conf.RemoteFolderParams.Domain;
                UserName = conf.RemoteFolderParams.Login;
                Password = conf.RemoteFolderParams.Password;
            }
        }

        /// <summary>
        /// Returns true only when DocumentsPath is non-blank and Utility.CheckFolderAccess returns
        /// true without throwing. The step-wide error is cleared first and set again on failure.
        /// </summary>
        public bool IsRemoteFolderValid()
        {
            // Check inputs
            ErrorMessageVisibility = Visibility.Collapsed;
            ErrorMessage = string.Empty;

            if (String.IsNullOrWhiteSpace(DocumentsPath))
            {
                DocumentsPathErrorMessageVisibility = Visibility.Visible;
                // A blank path returns here, before RemoteFolderParams is rebuilt, so that field
                // keeps its value from the last call. Only the field-level marker is shown.
                return false;
            }
            else
            {
                DocumentsPathErrorMessageVisibility = Visibility.Collapsed;
            }

            // Credentials are taken from the current field values at the time of validation, not
            // from LoadConfig.
            if (RequiresAuthentication)
            {
                RemoteFolderParams = new RemoteFolderParams()
                {
                    Domain = Domain,
                    Login = UserName,
                    Password = Password
                };
            }
            else
            {
                RemoteFolderParams = null;
            }

            // check remote folder (DocumentsPath) access.
            try
            {
                // A false result and an exception are both turned into the step-wide error, which
                // is all the return value below looks at.
                if (!Utility.CheckFolderAccess(DocumentsPath, RequiresAuthentication, RemoteFolderParams))
                {
                    ErrorMessage = string.Format(Resource.DataImporter_RemoteFolderAccessError, DocumentsPath);
                    ErrorMessageVisibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                ErrorMessageVisibility = Visibility.Visible;
            }
            // The error visibility doubles as the result: it is Collapsed at the start, and only a
            // failed or throwing access check makes it Visible.
            return ErrorMessageVisibility != Visibility.Visible;
        }
        #endregion
    }
    #endregion
}
