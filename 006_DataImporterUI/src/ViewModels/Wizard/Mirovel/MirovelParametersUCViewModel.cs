/*
 * Backs the Mirovel parameters step of the import wizard: editable lists of root-path and
 * document-path rows, an optional import date range, and validation before the wizard moves on.
 * Both row lists are static, so every row object and every instance of this view model share the
 * same two collections. LoadConfig fills the rows and dates from the configuration XML held by
 * MainScreenViewModel. DoButtonNext and DoButtonPrevious validate the root paths against the
 * documents folder and credentials from the remote-folder step. In edit mode, going back also
 * requires that check to pass, and the tab flags on MainScreenViewModel are then switched.
 */
using DICommon;
using DICommon.Helper;
using DICommon.Resources;
using DataImporterDAO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace DataImporterUI.ViewModels.Wizard.Mirovel
{
    #region  Mirovel Parameters Step view model
    public class MirovelParametersUCViewModel : ViewModelBase
    {
        #region Global properties
        /// <summary>
        /// Tells a row which of the two static collections it belongs to and which kind of row its
        /// Add command creates.
        /// </summary>
        public enum ParameterType
        {
            DocPath,
            RootPath
        }
        private DateTime? _startDate;
        private DateTime? _endDate;
        private string _errMessage;
        private Visibility _errMessageVisibility = Visibility.Collapsed;

        #endregion
        #region Constructors
        /// <summary>
        /// Each construction replaces both static collections with new ones holding a single empty
        /// row. A fresh collection is always empty, so the Any() checks never skip the Add.
        /// </summary>
        public MirovelParametersUCViewModel()
        {
            RootPathsConfigurations = new ObservableCollection<DocPathDocRootsConfiguration>();
            if (!RootPathsConfigurations.Any())
            {
               RootPathsConfigurations.Add(new DocPathDocRootsConfiguration(ParameterType.RootPath));
            }

            DocPathsConfigurations = new ObservableCollection<DocPathDocRootsConfiguration>();
            if (!DocPathsConfigurations.Any())
            {
               DocPathsConfigurations.Add(new DocPathDocRootsConfiguration(ParameterType.DocPath));
            }
        }
        #endregion

        /// <summary>
        /// Fills the description resource with the two CSV mapping paths from DIConst, in that
        /// order.
        /// </summary>
        public string TextConfigureMappingDescription
        {
            get { return string.Format(Resource.DataImporterUI_Wizard_MirovelConfigureMappingDescription, DIConst.CSV_MAPPING_FILING_CATEGORIES_PATH, DIConst.CSV_MAPPING_METADATA_FOLDER_PATH); }
        }
        /// <summary>
        /// Static and shared by every instance, and read by
        /// DocPathDocRootsConfiguration.Collection. Replacing the instance here changes the target
        /// of every row's Add and Delete commands.
        /// </summary>
        public static ObservableCollection<DocPathDocRootsConfiguration> RootPathsConfigurations
        {
            get;
            set;
        }


        public static ObservableCollection<DocPathDocRootsConfiguration> DocPathsConfigurations
        {
            get;
            set;
        }

        /// <summary>
        /// Combines the current culture's short date pattern and long time pattern with a space;
        /// for en-US this gives "M/d/yyyy h:mm:ss tt".
        /// </summary>
        public string FormatDateTimeHour
        {
            get
            {
                return string.Format("{0} {1}", CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern);
            }
        }

        #region param
        public DateTime? StartDate
        {
            get { return _startDate; }

            set
            {
                if (_startDate != value)
                {
                    _startDate = value;
                }
                // Notification is raised on every set, even when the value is unchanged. EndDate
                // does the same.
                RaisePropertyChanged(() => StartDate);
            }
        }
        public DateTime? EndDate
        {
            get { return _endDate; }

            set
            {
                if (_endDate != value)
                {
                    _endDate = value;
                }
                RaisePropertyChanged(() => EndDate);
            }
        }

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
        /// <summary>
        /// Raises only this class's own PropertyChanged event. The properties above notify through
        /// ViewModelBase.RaisePropertyChanged instead.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Buttons events

        /// <summary>
        /// Back to the Mirovel Folders and connection View.
        /// </summary>
        /// <param name="configuration"></param>
        public bool DoButtonPrevious(object window, ref Configuration configuration)
        {
            // In edit mode the step may be left backwards only if its root paths still validate.
            // Outside edit mode it goes back with no check.
            if (MainScreenViewModel.MirovelEditMode)
            {
                // Validates against the remote-folder step's DocumentsPath and RemoteFolderParams,
                // which that step set during its last IsRemoteFolderValid call.
                if (DoButtonNext(ref MainScreenViewModel.Configuration, ((window as DataImporterUI.Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).MirovelRFUCViewModel.DocumentsPath, ((window as DataImporterUI.Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).MirovelRFUCViewModel.RemoteFolderParams))
                {
                    GoBack(window);
                }
                else
                {
                    // Validation failed: the tabs stay as they are, and the row and step error
                    // messages stay visible.
                    return false;
                }
            }
            else
            {
                GoBack(window);
            }

            return true;
        }

        /// <summary>
        /// Enables and selects the remote-folder tab. The parameters tab stays enabled only in edit
        /// mode, so outside edit mode it must be reached again through the next button.
        /// </summary>
        private void GoBack(object window)
        {
            ((window as DataImporterUI.Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMirovelRemoteFolderEnabled = true;

            ((window as DataImporterUI.Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMirovelParametersEnabled = MainScreenViewModel.MirovelEditMode;

            ((window as DataImporterUI.Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMirovelRemoteFolderSelected = true;

            ((window as DataImporterUI.Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMirovelParametersSelected = false;
        }


        /// <summary>
        /// Pass to the Supplementary parameters step.
        /// </summary>
        /// <param name="configuration"></param>
        public bool DoButtonNext(ref Configuration configuration, string documentsPath, RemoteFolderParams remoteFolderParams)
        {
            // Clears the step-wide error first, so a message left over from an earlier attempt is
            // not shown after a later pass.
            ErrorMessage = string.Empty;
            ErrorMessageVisibility = Visibility.Collapsed;

            // Only the root-path rows are marked here; each empty one gets the mandatory-field
            // message, and each filled one has its old message cleared.
            foreach (var path in RootPathsConfigurations)
            {
                if (string.IsNullOrEmpty(path.FolderPath))
                {
                    path.ErrorMessage = string.Format("{0} {1}", Resource.DataImporter_Field, Resource.DataImporter_FieldMandatory);
                    path.ErrorMessageVisibility = Visibility.Visible;
                }
                else
                {
                    path.ErrorMessage = string.Empty;
                    path.ErrorMessageVisibility = Visibility.Collapsed;
                }
            }

            // Both checks must pass. For example, with rows "" and "\\srv\docs\a", the second row
            // passes CheckRootPaths, but the empty first row still makes the result false.
            if (CheckRootPaths(documentsPath, remoteFolderParams))
            {
                return !RootPathsConfigurations.Any(p => String.IsNullOrEmpty(p.FolderPath));
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Requires MainScreenViewModel.Configuration.ByteArrayConfig to hold a serialized
        /// MirovelConfig.
        /// </summary>
        public void LoadConfig()
        {
            var conf = ObjectXMLSerializer<MirovelConfig>.Deserialize(MainScreenViewModel.Configuration.ByteArrayConfig);

            // Rows are replaced only when the saved list has entries. An empty saved list keeps
            // the current rows, such as the single empty row made by the constructor.
            if (conf.RootPaths.Any())
            {
                RootPathsConfigurations.Clear();
            }
            foreach (var path in conf.RootPaths)
            {
                RootPathsConfigurations.Add(new DocPathDocRootsConfiguration(ParameterType.RootPath) { FolderPath = path.Path });
            }

            if (conf.DocPaths.Any())
            {
                DocPathsConfigurations.Clear();
            }
            foreach (var path in conf.DocPaths)
            {
                // Only the exact string "true" checks the box; "True" or null leaves it unchecked.
                DocPathsConfigurations.Add(new DocPathDocRootsConfiguration(ParameterType.DocPath) { FolderPath = path.Value, OptionCheckbox = path.StartWith == "true" });
            }
            if (!string.IsNullOrEmpty(conf.ImportFromDate))
            {
                // The dates are saved in the invariant culture. When parsing fails, the date stays
                // unset.
                DateTime tryDateTime;
                if (DateTime.TryParse(conf.ImportFromDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out tryDateTime))
                    StartDate = tryDateTime;
            }

            if (!string.IsNullOrEmpty(conf.ImportToDate))
            {
                DateTime tryDateTime;
                if (DateTime.TryParse(conf.ImportToDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out tryDateTime))
                    EndDate = tryDateTime;
            }
        }

        #region CheckRootPaths
        private bool CheckRootPaths(string documentsPath, RemoteFolderParams remoteFolderParams)
        {
            var isFine = true;

            try
            {
                // The remote-folder step sets RemoteFolderParams to null when no authentication is
                // needed, so null here means no credentials are used.
                var requiresAuthentication = remoteFolderParams != null;
                // check if each root path is included in documents path (mirovel root docs folder)
                List<RootPath> rootPaths = new List<RootPath>();
                // Empty rows are left out, since DoButtonNext already flags them on their own.
                foreach (var path in RootPathsConfigurations.Where(p => !String.IsNullOrEmpty(p.FolderPath)))
                {
                    rootPaths.Add(new RootPath() { Path = path.FolderPath });
                }

                // Delegates the inclusion test, and any access with credentials, to
                // MirovelConfig.CheckRootPaths; a false result shows one step-wide message naming
                // the documents path.
                if (!MirovelConfig.CheckRootPaths(documentsPath, rootPaths, requiresAuthentication, remoteFolderParams))
                {
                    ErrorMessage = string.Format(Resource.DataImporter_ErrorRootPaths, documentsPath);
                    ErrorMessageVisibility = Visibility.Visible;
                    isFine = false;
                }

            }
            catch (Exception ex)
            {
                // Any exception from the check is shown as its message and counts as a failed
                // check rather than propagating.
                ErrorMessage = ex.Message;
                ErrorMessageVisibility = Visibility.Visible;
                isFine = false;
            }

            return isFine;
        }
        #endregion



    }
    #endregion
    #region Item of configuration objects

    /// <summary>
    /// One editable folder row, shared by the root-path and document-path lists. It carries its own
    /// validation message and commands that add or remove rows in the list it belongs to.
    /// </summary>
    public class DocPathDocRootsConfiguration : PropertyChangedClass
    {
        public MirovelParametersUCViewModel.ParameterType ParamType;

        /// <summary>
        /// Resolved on every access, so the row always acts on whichever static collection is
        /// current for its ParamType.
        /// </summary>
        public ObservableCollection<DocPathDocRootsConfiguration> Collection
        {
            get
            {
                if (ParamType == MirovelParametersUCViewModel.ParameterType.DocPath)
                {
                    return MirovelParametersUCViewModel.DocPathsConfigurations;
                }

                return MirovelParametersUCViewModel.RootPathsConfigurations;
            }
        }

        private string _folderPath;
        private bool _optionCheckbox;
        private string _errMessage = string.Empty;
        private Visibility _errMessageVisibility = Visibility.Collapsed;

        public DocPathDocRootsConfiguration(MirovelParametersUCViewModel.ParameterType paramType)
        {
            ParamType = paramType;
            //Command binding
            ButtonAddSharedFolderCommand = new RelayCommand<object>(DoAddSharedFolder);
            // Deleting is allowed only while the list holds more than one row.
            ButtonDeleteSharedFolderCommand = new RelayCommand<object>(DoDeleteSharedFolder, CanDeleteSharedFolder);
        }

        public string FolderPath
        {
            get { return _folderPath; }
            set
            {
                if (_folderPath != value)
                {
                    _folderPath = value;
                    this.OnPropertyChanged("FolderPath");
                }
            }
        }
        public bool OptionCheckbox
        {
            get { return _optionCheckbox; }
            set
            {
                if (_optionCheckbox != value)
                {
                    _optionCheckbox = value;
                    this.OnPropertyChanged("OptionCheckbox");
                }
            }
        }

        public string ErrorMessage
        {
            get { return _errMessage; }

            set
            {
                if (_errMessage != value)
                {
                    _errMessage = value;
                    this.OnPropertyChanged("ErrorMessage");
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
                    this.OnPropertyChanged("ErrorMessageVisibility");
                    // ErrBorderThickness is derived from the visibility, so it is notified
                    // together with it.
                    this.OnPropertyChanged("ErrBorderThickness");
                }
            }
        }
        public int ErrBorderThickness
        {
            get
            {
                return ErrorMessageVisibility == Visibility.Visible ? 1 : 0;
            }
        }

        // Binding commands
        public ICommand ButtonDeleteSharedFolderCommand { get; set; }
        /// <summary>
        /// This method deletes the Shared Folder
        /// </summary>
        /// <param name="obj"></param>
        private void DoDeleteSharedFolder(object obj)
        {
            // Removes the row passed as the command parameter. A parameter that is not a row
            // becomes null through the cast, and nothing is removed. The last remaining row is
            // kept, and a message is shown instead.
            if (Collection.Count(p => true) > 1)
            {
                Collection.Remove(obj as DocPathDocRootsConfiguration);
            }
            else
            {
                MessageBox.Show(Resource.DataImporterUI_Wizard_FolderUC_AtLeastOneFolderMessage);
            }
        }
        public ICommand ButtonAddSharedFolderCommand { get; set; }
        private void DoAddSharedFolder(object obj)
        {
            // The new row has the same ParamType, so it lands in the same list as the row whose
            // button was pressed.
            Collection.Add(new DocPathDocRootsConfiguration(ParamType));
        }
        /// <summary>
        /// With one row this returns false, so a bound delete button is disabled;
        /// DoDeleteSharedFolder still checks the count itself.
        /// </summary>
        private bool CanDeleteSharedFolder(object arg)
        {
            return Collection.Count > 1;
        }

    }
    #endregion
}
