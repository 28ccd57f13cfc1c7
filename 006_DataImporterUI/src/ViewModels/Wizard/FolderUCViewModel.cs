/*
 * Backs the wizard step where the user lists the folders to import from and chooses how each
 * imported document's path is found. FolderUCViewModel keeps the folder rows in one static
 * collection, so each SharedFolderConfiguration row's add and delete commands change the same list
 * that the page shows and validates. Building a new FolderUCViewModel replaces that list with a
 * single empty row. DoButtonNext runs both validations and moves the main screen to the mapping
 * tab only when every row and the document-path settings pass. LoadConfig rebuilds the rows and
 * the document-path selection from a saved GenericConfig.
 */
using DataImporterDAO;
using DICommon;
using DICommon.Helper;
using DICommon.Resources;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Utility = DICommon.Helper.Utility;
using MessageBox = System.Windows.MessageBox;
using Cursors = System.Windows.Input.Cursors;

namespace DataImporterUI.ViewModels.Wizard
{
    public class FolderUCViewModel : PropertyChangedClass
    {
        /// <summary>
        /// Static, so every instance and every row's commands share it; each FolderUCViewModel
        /// constructor swaps in a fresh collection, and older references then point at a list the
        /// page no longer uses.
        /// </summary>
        public static ObservableCollection<SharedFolderConfiguration> FolderConfigurations { get; set; }

        /// <summary>
        /// Set to true at the end of LoadConfig; nothing in this file sets it back to false.
        /// </summary>
        public bool IsConfigLoaded;

        private bool deleteImportedFile;
        /// <summary>
        /// Switching to same-name mode marks the document path valid at once, because
        /// DocumentPathValidation skips its checks in that mode. MetadataFolderVisibility is raised
        /// too, because it is computed from this flag.
        /// </summary>
        public bool UseSameName { get => useSameName; set { useSameName = value;
                if (useSameName)
                    DocumentPathConfiguration.IsValid = true;
                OnPropertyChanged(nameof(UseSameName)); OnPropertyChanged(nameof(MetadataFolderVisibility));
            } }

        /// <summary>
        /// Collapsed while UseSameName is true, which hides the separate document-path settings.
        /// </summary>
        public Visibility MetadataFolderVisibility => UseSameName ? Visibility.Collapsed : Visibility.Visible;
        /// <summary>
        /// Starts as true, so a fresh page needs no identifier or value until the user turns this
        /// off.
        /// </summary>
        private bool useSameName = true;
        private MetadataConfiguration documentPathConfiguration = new MetadataConfiguration();

        public MetadataConfiguration DocumentPathConfiguration { get => documentPathConfiguration; set
            {
                documentPathConfiguration = value;
                OnPropertyChanged(nameof(DocumentPathConfiguration));
            } }
        /// <summary>
        /// The setter raises the change notification even when the value is unchanged.
        /// </summary>
        public bool DeleteImportedFile
        {
            get
            {
                return deleteImportedFile;
            }
            set
            {
                if (deleteImportedFile != value)
                {
                    deleteImportedFile = value;
                }
                OnPropertyChanged(nameof(DeleteImportedFile));
            }
        }


        /// <summary>
        /// The collection is new here, so the count check always passes and the page starts with
        /// exactly one empty row.
        /// </summary>
        public FolderUCViewModel()
        {
            FolderConfigurations = new ObservableCollection<SharedFolderConfiguration>();
            if (FolderConfigurations.Count == 0)
            {
                FolderConfigurations.Add(new SharedFolderConfiguration());
            }
        }

        /// <summary>
        /// Goes back to the mapping tab without validating anything; the window must be a
        /// MainScreen whose DataContext is a MainScreenViewModel, or the casts yield null and the
        /// first assignment throws.
        /// </summary>
        public void DoButtonPrevious(object window)
        {
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMappingEnabled = true;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabFolderEnabled = false;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMappingSelected = true;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabFolderSelected = false;
        }

        /// <summary>
        /// Returns true only when all rows and the document path are valid, and in that case also
        /// switches the tabs; the wait cursor is reset in finally even when validation throws.
        /// </summary>
        public bool DoButtonNext(object window)
        {
            bool result = false;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Both validations run before the combined check, so every failing row and the
                // document path all get their error messages in one pass.
                SharedFoldersValidation();
                DocumentPathValidation();
                // Example: rows "C:\a" and "c:\a\" make the second row invalid, so result is false
                // and the tabs stay as they are.
                result = FolderConfigurations.All(config => config.IsValid) && DocumentPathConfiguration.IsValid;
                if (result)
                {
                    ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabFolderEnabled = false;
                    ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMappingEnabled = true;
                    ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabFolderSelected = false;
                    ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMappingSelected = true;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Null hands cursor control back to WPF.
                Mouse.OverrideCursor = null;
            }
            return result;
        }

        /// <summary>
        /// A missing identifier or value makes the document path invalid; with both present it is
        /// valid again.
        /// </summary>
        private void DocumentPathValidation()
        {
            // The identifier and value checks apply only when the document path comes from
            // metadata rather than from the file name.
            if (UseSameName == false)
            {
                LogManager.Debug("Start validation Document Path", typeof(FolderUCViewModel), null);
                // The identifier is checked first, so when both are missing only the
                // missing-identifier message is shown.
                if (DocumentPathConfiguration.SelectedIdentifier == null)
                {
                    DocumentPathConfiguration.IsValid = false;
                    DocumentPathConfiguration.ErrorMessage = Resource.DataImporterUI_Wizard_FolderUC_EmptyIdentifierMessage;
                }
                else if (DocumentPathConfiguration.SelectedValue == null)
                {
                    DocumentPathConfiguration.IsValid = false;
                    DocumentPathConfiguration.ErrorMessage = Resource.DataImporterUI_Wizard_FolderUC_EmptyValueMessage;
                }
                else
                {
                    DocumentPathConfiguration.IsValid = true;
                }
                LogManager.Debug("End validation Document Path", typeof(FolderUCViewModel), null);
            }
            else
            {
                DocumentPathConfiguration.IsValid = true;
            }
        }

        /// <summary>
        /// A row is invalid if its path is empty, or if an earlier row has the same path. The match
        /// ignores case and a trailing separator, so "C:\a" and "c:\a\" are the same folder. The
        /// first row can only fail on the empty check.
        /// </summary>
        private void SharedFoldersValidation()
        {
            LogManager.Debug("Start validation shared folders", typeof(FolderUCViewModel), null);
            for (int i = 0; i < FolderConfigurations.Count; i++)
            {
                var config = FolderConfigurations[i];
                // Only null or "" count as empty; a path of spaces goes on to the duplicate check.
                if (string.IsNullOrEmpty(config.FolderPath))
                {
                    config.IsValid = false;
                    config.ErrorMessage = Resource.DataImporterUI_Wizard_FolderUC_EmpTyFolerMessage;
                    config.ErrorMessageVisibility = Visibility.Visible;
                }
                else if (i > 0 && i < FolderConfigurations.Count)
                {
                    bool alreadyExists = false;
                    // Each row is compared only with the rows above it, so in a pair of duplicates
                    // the earlier row stays valid and only the later one is flagged. Example: rows
                    // "D:\in", "E:\x", "d:\IN/" flag row 2 only.
                    for (int j = 0; j < i; j++)
                    {
                        // An earlier row with a null path gives null after the ?. and never equals
                        // this row's non-null trimmed path.
                        if (string.Equals(FolderConfigurations[j].FolderPath?.TrimEnd('\\', '/'), config.FolderPath.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
                        {
                            config.IsValid = false;
                            config.ErrorMessage = Resource.DataImporterUI_Wizard_FolderUC_FolderAlreadyConfiguredMessage;
                            config.ErrorMessageVisibility = Visibility.Visible;
                            alreadyExists = true;
                            break;
                        }
                    }

                    if (alreadyExists == false)
                    {
                        config.IsValid = true;
                        config.ErrorMessage = string.Empty;
                        config.ErrorMessageVisibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    config.IsValid = true;
                    config.ErrorMessage = string.Empty;
                    config.ErrorMessageVisibility = Visibility.Collapsed;
                }
            }
            LogManager.Debug("End validation shared folders", typeof(FolderUCViewModel), null);
        }

        /// <summary>
        /// Replaces the whole row list with the saved folders; when genericConfig.SharedFolders is
        /// empty the page is left with no rows, since the default row is added only in the
        /// constructor. Each saved folder must carry RemoteFolderSettings, which is read without a
        /// null check.
        /// </summary>
        public void LoadConfig(GenericConfig genericConfig)
        {
            FolderConfigurations.Clear();
            foreach (var sharedFolder in genericConfig.SharedFolders)
            {
                FolderConfigurations.Add(new SharedFolderConfiguration
                {
                    FolderPath = sharedFolder.Value,
                    IncludeSubfolder = sharedFolder.IncludeSubFolders,
                    ConnectToNetworkFolder = sharedFolder.UseRemoteFolder,
                    NetworkConfigDomain = sharedFolder.RemoteFolderSettings.Domain,
                    NetworkConfigUsername = sharedFolder.RemoteFolderSettings.Login,
                    NetworkConfigPassword = sharedFolder.RemoteFolderSettings.Password
                });
            }
            // Goes through the property, so a true value also marks the document path valid.
            UseSameName = genericConfig.UseSameName;
            if (UseSameName == false)
            {
                this.DocumentPathConfiguration.MetatadataXPath = genericConfig.FileXPath;
                // For each node in the global collection, searches that same collection for a node
                // whose text is FileXName and whose metadata query against the current item gives
                // FileXPath; the first match found ends the loop.
                foreach (var item in GlobalNodes.Instance.NodesCollection)
                {
                    this.DocumentPathConfiguration.SelectedIdentifier = GlobalNodes.Instance.NodesCollection.Where(n => Utility.QueryMetadataValue(n, item) == genericConfig.FileXPath && n.Text == genericConfig.FileXName).FirstOrDefault();
                    if (this.DocumentPathConfiguration.SelectedIdentifier != null)
                        break;
                }
                // Reads the static xmlDocument of MetadataUCViewModel, so the metadata file has to
                // be loaded before this runs; FileXPath is evaluated as an XPath expression there.
                var valueNode = MetadataUCViewModel.xmlDocument.SelectSingleNode(genericConfig.FileXPath);
                // The value is the first node in ValidNodesCollection whose Text equals the inner
                // text found at FileXPath; when no node is found or the collection is empty,
                // SelectedValue keeps its earlier value.
                if (valueNode != null && this.DocumentPathConfiguration.ValidNodesCollection != null && this.DocumentPathConfiguration.ValidNodesCollection.Any())
                    this.DocumentPathConfiguration.SelectedValue = this.DocumentPathConfiguration.ValidNodesCollection.Where(n => n.Text == valueNode.InnerText).FirstOrDefault();
                // The restored identifier and value nodes are marked IsEnabled = false.
                if (this.DocumentPathConfiguration.SelectedIdentifier != null)
                    this.DocumentPathConfiguration.SelectedIdentifier.IsEnabled = false;
                if (this.DocumentPathConfiguration.SelectedValue != null)
                    this.DocumentPathConfiguration.SelectedValue.IsEnabled = false;
            }
            DeleteImportedFile = genericConfig.DeleteImportedFile;
            IsConfigLoaded = true;
        }
    }

    /// <summary>
    /// One folder row: its path, the subfolder flag, optional network credentials, its validation
    /// state and the commands that act on the shared folder list.
    /// </summary>
    public class SharedFolderConfiguration : PropertyChangedClass
    {
        private bool _connectToNetworkFolder;
        private string _networkConfigDomain;
        private string _networkConfigUsername;
        private string _networkConfigPassword;
        private string _folderPath;
        private bool _includeSubfolder;
        /// <summary>
        /// Starts as true, so a new row shows no error until SharedFoldersValidation runs.
        /// </summary>
        private bool isValid = true;
        private string _errMessage = string.Empty;
        private Visibility _networkConfigVisibility = Visibility.Collapsed;
        private Visibility _errMessageVisibility = Visibility.Collapsed;



        /// <summary>
        /// Each row gets its own command instances; the delete command's can-execute check reads
        /// the shared list count.
        /// </summary>
        public SharedFolderConfiguration()
        {
            ButtonBrowseCommand = new RelayCommand<object>(DoButtonBrowse);
            ButtonConfigureNetworkFolder = new RelayCommand(DoButtonConfigureNetworkFolder);
            ButtonAddSharedFolderCommand = new RelayCommand<object>(DoAddSharedFolder);
            ButtonDeleteSharedFolderCommand = new RelayCommand<object>(DoDeleteSharedFolder, CanDeleteSharedFolder);
        }

        public bool ConnectToNetworkFolder
        {
            get
            {
                return _connectToNetworkFolder;
            }
            set
            {
                if (_connectToNetworkFolder != value)
                {
                    _connectToNetworkFolder = value;
                    OnPropertyChanged("ConnectToNetworkFolder");
                }
            }
        }

        public string NetworkConfigDomain
        {
            get
            {
                return _networkConfigDomain;
            }
            set
            {
                if (_networkConfigDomain != value)
                {
                    _networkConfigDomain = value;
                    OnPropertyChanged("NetworkConfigDomain");
                }
            }
        }

        public string NetworkConfigUsername
        {
            get
            {
                return _networkConfigUsername;
            }
            set
            {
                if (_networkConfigUsername != value)
                {
                    _networkConfigUsername = value;
                    OnPropertyChanged("NetworkConfigUsername");
                }
            }
        }

        public string NetworkConfigPassword
        {
            get
            {
                return _networkConfigPassword;
            }
            set
            {
                if (_networkConfigPassword != value)
                {
                    _networkConfigPassword = value;
                    OnPropertyChanged("NetworkConfigPassword");
                }
            }
        }

        public string FolderPath
        {
            get
            {
                return _folderPath;
            }
            set
            {
                if (_folderPath != value)
                {
                    _folderPath = value;
                    OnPropertyChanged("FolderPath");
                }
            }
        }

        public bool IncludeSubfolder
        {
            get
            {
                return _includeSubfolder;
            }
            set
            {
                if (_includeSubfolder != value)
                {
                    _includeSubfolder = value;
                    OnPropertyChanged("IncludeSubfolder");
                }
            }
        }

        /// <summary>
        /// Keeps ErrorMessageVisibility in step: valid hides the message and invalid shows it. The
        /// change notification fires on every set, even when the value is unchanged.
        /// </summary>
        public bool IsValid
        {
            get => isValid;
            set
            {
                isValid = value;
                if (IsValid)
                {
                    this.ErrorMessageVisibility = Visibility.Collapsed;
                }
                else
                {
                    this.ErrorMessageVisibility = Visibility.Visible;
                }
                OnPropertyChanged(nameof(IsValid));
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
                    OnPropertyChanged("ErrorMessage");
                }
            }
        }

        public Visibility NetworkConfigVisibility
        {
            get { return _networkConfigVisibility; }
            set
            {

                if (_networkConfigVisibility != value)
                {
                    _networkConfigVisibility = value;
                    OnPropertyChanged("NetworkConfigVisibility");
                }
            }
        }

        /// <summary>
        /// ErrBorderThickness is raised as well, because its value is computed from this property.
        /// </summary>
        public Visibility ErrorMessageVisibility
        {
            get { return _errMessageVisibility; }
            set
            {
                if (_errMessageVisibility != value)
                {
                    _errMessageVisibility = value;
                    OnPropertyChanged("ErrorMessageVisibility");
                    OnPropertyChanged("ErrBorderThickness");
                }
            }
        }

        /// <summary>
        /// Gives 1 while the error is visible and 0 otherwise, for the row's error border.
        /// </summary>
        public int ErrBorderThickness
        {
            get
            {
                if (ErrorMessageVisibility != Visibility.Visible)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

        public ICommand ButtonConfigureNetworkFolder { get; set; }
        public ICommand ButtonBrowseCommand { get; set; }
        public ICommand ButtonDeleteSharedFolderCommand { get; set; }
        public ICommand ButtonAddSharedFolderCommand { get; set; }

        /// <summary>
        /// Each call flips the network settings panel between shown and collapsed.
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
        /// Uses the WinForms folder dialog; FolderPath changes only on OK with a non-blank
        /// selection, so cancelling keeps the old path.
        /// </summary>
        private void DoButtonBrowse(object obj)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
                {
                    FolderPath = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// The command argument is ignored; the new empty row is appended to the end of the shared
        /// list.
        /// </summary>
        private void DoAddSharedFolder(object obj)
        {
            FolderUCViewModel.FolderConfigurations.Add(new SharedFolderConfiguration());
        }

        /// <summary>
        /// The argument must be the row to remove; when it is not a row in the list, Remove changes
        /// nothing. When only one row is left, a message is shown and nothing is removed.
        /// </summary>
        private void DoDeleteSharedFolder(object obj)
        {
            if (FolderUCViewModel.FolderConfigurations.Count() > 1)
                FolderUCViewModel.FolderConfigurations.Remove(obj as SharedFolderConfiguration);
            else MessageBox.Show(Resource.DataImporterUI_Wizard_FolderUC_AtLeastOneFolderMessage);
        }

        /// <summary>
        /// Disables delete while the list holds a single row, which matches the guard in
        /// DoDeleteSharedFolder.
        /// </summary>
        private bool CanDeleteSharedFolder(object arg)
        {
            return FolderUCViewModel.FolderConfigurations.Count() > 1;
        }
    }
}
