/*
 * Backs the wizard step where the user picks a sample metadata file in XML, CSV or JSON and sets
 * the CSV options. ButtonBrowse stores the chosen path, infers the format from its extension, and
 * asks for a reload only when the path differs from the previous one. DoButtonNext checks the
 * inputs and, on reload, writes CSV or JSON out as a new XML file next to the source. It then
 * passes the XML path to the metadata page's view model, has it parse the file, and moves the main
 * screen to the metadata tab. In edit mode the file may be left empty, which clears the metadata
 * page's path instead.
 */
using DataImporterDAO;
using DICommon;
using DICommon.Helper;
using DICommon.Resources;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace DataImporterUI.ViewModels.Wizard
{
    public class GenericFileLoaderUCViewModel : PropertyChangedClass
    {
        private string _droppedFilePath;
        DIEnum.FileExtension _fileExtension;
        string _errMessage;
        private Visibility _CsvOptionVisibility = Visibility.Collapsed;
        /// <summary>
        /// Only the first character is used when converting, so ";;" acts as ';'.
        /// </summary>
        private string _CsvSeparator = ";";
        private bool _IsCsvWithHeader = true;

        /// <summary>
        /// Public field; writing to it directly skips the change notification that
        /// ErrSeparatorBorderThickness raises.
        /// </summary>
        public int _errSeparatorBorderThickness;
        private Visibility _errMessageVisibility = Visibility.Collapsed;
        private Visibility _displayReloadFile = Visibility.Collapsed;
        private bool _doReloadFile;

        public static ObservableCollection<Node> Nodes = new ObservableCollection<Node>();

        public GenericFileLoaderUCViewModel()
        {
            ButtonBrowseCommand = new RelayCommand<object>(ButtonBrowse);
        }

        public string DroppedFilePath
        {
            get { return _droppedFilePath; }
            set
            {
                if (_droppedFilePath != value)
                {
                    _droppedFilePath = value;
                    this.OnPropertyChanged("DroppedFilePath");
                    // InfoFilePathVisibility is raised here so the view re-reads it, though its
                    // value depends only on MainScreenViewModel.EditMode.
                    this.OnPropertyChanged("InfoFilePathVisibility");
                }
            }
        }

        /// <summary>
        /// Raises no change notification for itself; each set recomputes CsvOptionVisibility, so
        /// the CSV options are visible only for CSV.
        /// </summary>
        public DIEnum.FileExtension FileExtension
        {
            get { return _fileExtension; }
            set
            {
                if (_fileExtension != value)
                {
                    _fileExtension = value;
                }
                if (_fileExtension == DIEnum.FileExtension.CSV)
                {
                    CsvOptionVisibility = Visibility.Visible;
                }
                else
                {
                    CsvOptionVisibility = Visibility.Collapsed;
                }
            }
        }

        public Visibility CsvOptionVisibility
        {
            get { return _CsvOptionVisibility; }
            set
            {
                if (_CsvOptionVisibility != value)
                {
                    _CsvOptionVisibility = value;
                    this.OnPropertyChanged("CsvOptionVisibility");
                }
            }
        }

        public string CsvSeparator
        {
            get { return _CsvSeparator; }
            set
            {
                if (_CsvSeparator != value)
                {
                    _CsvSeparator = value;
                    this.OnPropertyChanged("CsvSeparator");
                }
            }
        }

        public bool IsCsvWithHeader
        {
            get { return _IsCsvWithHeader; }
            set
            {
                if (_IsCsvWithHeader != value)
                {
                    _IsCsvWithHeader = value;
                    this.OnPropertyChanged("IsCsvWithHeader");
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
            get { return _errMessageVisibility; }
            set
            {
                if (_errMessageVisibility != value)
                {
                    _errMessageVisibility = value;
                    this.OnPropertyChanged("ErrorMessageVisibility");
                    this.OnPropertyChanged("ErrBorderThickness");
                }
            }
        }

        public Visibility InfoFilePathVisibility
        {
            get
            {
                if (MainScreenViewModel.EditMode) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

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

        /// <summary>
        /// Set to 1 only when a CSV reload has no separator; browsing, a successful next and a
        /// failed load set it back to 0.
        /// </summary>
        public int ErrSeparatorBorderThickness
        {
            get { return _errSeparatorBorderThickness; }
            set
            {
                _errSeparatorBorderThickness = value;
                OnPropertyChanged("ErrSeparatorBorderThickness");
            }
        }

        public bool DoReloadFile
        {
            get { return _doReloadFile; }
            set
            {
                _doReloadFile = value;
                this.OnPropertyChanged("DoReloadFile");
            }
        }

        public Visibility DisplayReloadFile
        {
            get { return _displayReloadFile; }
            set
            {
                _displayReloadFile = value;
                OnPropertyChanged("DisplayReloadFile");
            }
        }

        public ICommand ButtonBrowseCommand { get; set; }


        public void DoButtonPrevious(object window, ref Configuration configuration)
        {
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabTypeEnabled = true;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabGenericFileLoaderEnabled = false;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabTypeSelected = true;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabGenericFileLoaderSelected = false;
        }

        /// <summary>
        /// doReload copies DoReloadFile at the start; later the local copy may be forced to true
        /// without changing the property.
        /// </summary>
        public void DoButtonNext(object window, ref Configuration configuration)
        {
            string metadataFile = DroppedFilePath;
            bool doReload = DoReloadFile;
            // A missing file is an error unless the wizard is in edit mode and no reload was
            // requested, so an existing configuration can be kept.
            if (string.IsNullOrEmpty(metadataFile))
            {
                if (!MainScreenViewModel.EditMode || DoReloadFile)
                {
                    ErrorMessage = string.Format("{0} {1}", Resource.DataImporterUI_Wizard_SelectConfigurationMetadataFile, Resource.DataImporter_FieldMandatory);
                    ErrorMessageVisibility = Visibility.Visible;
                    return;
                }
            }
            // The separator is checked only on a reload, because the CSV is converted only then.
            if ((FileExtension == DIEnum.FileExtension.CSV && string.IsNullOrEmpty(CsvSeparator)) && doReload)
            {
                ErrorMessage = string.Format("{0} {1}", Resource.DataImporter_Separator, Resource.DataImporter_FieldMandatory);
                ErrorMessageVisibility = Visibility.Visible;
                ErrSeparatorBorderThickness = 1;
                return;
            }

            try
            {
                if (!string.IsNullOrEmpty(metadataFile) && doReload)
                {
                    if (FileExtension == DIEnum.FileExtension.CSV)
                    {
                        // The new file goes in the source's folder, with a GUID added straight
                        // after the base name. Example: "C:\in\data.csv" becomes "C:\in\data" plus
                        // 32 hex digits in hyphenated groups, then ".xml". The file is not deleted
                        // in this code.
                        metadataFile = Path.Combine(Path.GetDirectoryName(DroppedFilePath), Path.GetFileNameWithoutExtension(DroppedFilePath) + Guid.NewGuid() + ".xml");
                        DIUtility.ConvertCsvtoXml(DroppedFilePath, CsvSeparator[0], IsCsvWithHeader, true).Save(metadataFile);
                    }
                    else if (FileExtension == DIEnum.FileExtension.JSON)
                    {
                        metadataFile = Path.Combine(Path.GetDirectoryName(DroppedFilePath), Path.GetFileNameWithoutExtension(DroppedFilePath) + Guid.NewGuid() + ".xml");
                        DIUtility.ConvertJsontoXml(DroppedFilePath).Save(metadataFile);
                    }
                }

                if (window is Pages.Wizard.MainScreen)
                {
                    MetadataUCViewModel metadataGrid = ((window as Pages.Wizard.MainScreen).configMS_Metadata.DataContext as MetadataUCViewModel);
                    // Turns null into "" in edit mode, so the checks below treat a never-chosen
                    // file as empty.
                    if (MainScreenViewModel.EditMode && DroppedFilePath == null)
                    {
                        DroppedFilePath = string.Empty;
                    }
                    // A new file is passed to the metadata page only when a path is set and a
                    // reload was requested; otherwise XML files are used in place.
                    if (!string.IsNullOrEmpty(DroppedFilePath) && doReload)
                    {
                        metadataGrid.XmlPath = metadataFile;
                    }
                    else
                    {
                        // In edit mode with no new file to load, a metadata path that is not ""
                        // (null included) is cleared and a parse is forced.
                        if (MainScreenViewModel.EditMode && metadataGrid.XmlPath != string.Empty)
                        {
                            metadataGrid.XmlPath = string.Empty;
                            doReload = true;
                        }
                    }

                    if (doReload)
                    {
                        // Parses whatever XmlPath was set above; an exception here skips the tab
                        // switch and lands in the catch.
                        metadataGrid.ParseXmlFile();
                    }
                }
                ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabGenericFileLoaderEnabled = false;
                ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMetadataEnabled = true;
                ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabGenericFileLoaderSelected = false;
                ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMetadataSelected = true;
                ErrorMessageVisibility = Visibility.Collapsed;
                ErrSeparatorBorderThickness = 0;
            }
            catch (Exception)
            {
                // Any failure in conversion, saving or parsing shows the invalid-file message and
                // leaves the wizard on this tab.
                ErrorMessage = Resource.DataImporterUI_Wizard_MetadatasXMLFileInvalid;
                ErrorMessageVisibility = Visibility.Visible;
                ErrSeparatorBorderThickness = 0;
            }
        }

        /// <summary>
        /// The window argument is not used.
        /// </summary>
        private void ButtonBrowse(object window)
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Filter = "Metadata files (*.xml, *.csv, *.json)|*.xml;*.csv;*.json";

            if (openDialog.ShowDialog() == true)
            {
                // Picking the same file again sets DoReloadFile to false, so DoButtonNext then
                // skips conversion and parsing.
                if (DroppedFilePath != openDialog.FileName)
                {
                    DoReloadFile = true;
                }
                else
                {
                    DoReloadFile = false;
                }

                DroppedFilePath = openDialog.FileName;
                // The extension is compared in lower case; any extension other than .csv or .json
                // is treated as XML.
                if (Path.GetExtension(_droppedFilePath).ToLower() == ".csv")
                {
                    FileExtension = DIEnum.FileExtension.CSV;
                }
                else if (Path.GetExtension(_droppedFilePath).ToLower() == ".json")
                {
                    FileExtension = DIEnum.FileExtension.JSON;
                }
                else
                {
                    FileExtension = DIEnum.FileExtension.XML;
                }

                ErrorMessage = string.Empty;
                ErrorMessageVisibility = Visibility.Collapsed;
                ErrSeparatorBorderThickness = 0;
            }
        }

        internal void LoadCsvOptionConfig(GenericConfig genericConfig)
        {
            // FileExtension is set first, so the CSV option panel is shown or hidden before the
            // saved options fill it.
            FileExtension = genericConfig.FileExtension;
            IsCsvWithHeader = genericConfig.IsCsvWithHeader;
            CsvSeparator = genericConfig.CsvSeparator;
        }
    }
}
