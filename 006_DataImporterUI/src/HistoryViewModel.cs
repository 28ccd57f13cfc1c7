/*
 * Backs a paged grid showing the import history of one import. It loads the import's
 * configuration, turns the bound filter fields into a FilterObject and loads one page of
 * DocumentHistory rows from the database on a background worker. Paging, search, sorting and the
 * children-of-a-document view all change shared state: the filter fields, CurrentSortColumn,
 * AscendingSort, NumSelectedPage and SelectedFilterIdParent. Each then goes through
 * RefreshHistory, which starts the worker or queues one more run if the worker is busy. Checked
 * rows can be set back to not classified, or filed into a folder picked in a DMS explorer window,
 * and each outcome is written to the database and to the import's serialized summary. The filtered
 * history can also be exported to CSV on a separate thread, 5000 rows per query.
 */
using DataImporterDAO;
using static DataImporterDAO.DIEnum;
using DataImporterUI.Windows.ExploreDMS;
using DICommon;
using DICommon.DMS;
using DICommon.Helper;
using Resources = DICommon.Resources;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace DataImporterUI
{
    /// <summary>
    /// Shows the history of one import. The import ID given to the constructor keys every database
    /// call and summary update, and nothing here changes it afterwards.
    /// </summary>
    class HistoryViewModel : ViewModelBase, INotifyPropertyChanged, IDisposable
    {
        private int _currentImportID;
        /// <summary>
        /// Column key read by SortHistoryItems; a value it does not match, null included, sorts by
        /// import date. These are plain public fields, so writing one raises no notification and
        /// does not reload the grid; a RefreshHistory or FillDataGridHistory call has to follow.
        /// </summary>
        public string CurrentSortColumn;
        public string PreviousSortColumn;
        /// <summary>
        /// False, the default, gives a descending sort.
        /// </summary>
        public bool AscendingSort;
        /// <summary>
        /// Saved by DoDisplayChildrenDetailsCommand before it switches to a document's versions,
        /// and put back by DoButtonReturnCommand.
        /// </summary>
        public bool PreviousAscendingSort;
        public int PreviousNumSelectedPage;
        public DataGrid HistoryDataGrid;

        /// <summary>
        /// Both are filled by BgWorkerMoveDocumentsToFolder_DoWork on the worker thread and read
        /// afterwards in its RunWorkerCompleted handler, which decides from them whether to show
        /// the collected errors.
        /// </summary>
        private StringBuilder _sb;
        private bool _errorOnMove;

        /// <summary>
        /// Loaded once in the constructor and may be null, which is why most reads use the
        /// null-conditional operator.
        /// </summary>
        private Configuration configuration;

        #region Filter 
        /// <summary>
        /// Snapshot of the filter fields built by GetFilterObject and passed to the database
        /// queries; it is null when no criterion is set.
        /// </summary>
        private FilterObject _filter;
        /// <summary>
        /// Parent document whose versions are listed; DoButtonReturnCommand puts it back to 0 when
        /// leaving that view.
        /// </summary>
        private int _selectedFilterIdParent;
        /// <summary>
        /// Key of the chosen ListStatus entry, where 0 is the entry for all statuses.
        /// </summary>
        private int _selectedFilterStatus;
        private string _selectedFilterIdIntern;
        private string _selectedFilterIdDmsSource;
        private string _selectedFilterNbVersions;
        private string _selectedFilterNumVersion;
        private string _selectedFilterIdPortal;
        private string _selectedFilterDocument;
        private string _selectedFilterMetadata;
        private List<string> _errorMessagesList;
        /// <summary>
        /// Together with the text and tooltip flag below, these feed the import date filter's
        /// tooltip (see the tooltip property's own summary).
        /// </summary>
        private DateTime? _selectedFilterImportDate;
        private string _selectedFilterImportDateText;
        private bool _selectedFilterImportDateTooltipVisibility;
        #endregion Filter 

        #region Children ViewModel 
        private string _childrenViewParentFileName;
        private Visibility _displayFilters;
        /// <summary>
        /// Stays collapsed until a document's versions are opened, so the return button is hidden
        /// on the main list.
        /// </summary>
        private Visibility _displayButtonReturnVisibility = Visibility.Collapsed;
        #endregion Children ViewModel

        #region RefreshGrid
        private Visibility _gridRefreshErrorVisibility = Visibility.Collapsed;
        private Visibility _gridRefreshVisibility = Visibility.Collapsed;
        #endregion RefreshGrid

        #region Pagination
        /// <summary>
        /// Page sizes offered in the page size picker; the default of 25 below is one of them.
        /// </summary>
        private ObservableCollection<int> _listNbItemsPerPage = new ObservableCollection<int> { 10, 25, 50, 100, 1000 };
        private int _nbItemsPerPage = 25;
        /// <summary>
        /// The page number starts at 1. TotalNbPages never goes below 1, so "1/1" is shown when
        /// there are no rows.
        /// </summary>
        private int _numSelectedPage = 1;
        private int _totalNbPages = 1;
        private Visibility _paginationVisibility = Visibility.Collapsed;
        private string _pagination = "";
        #endregion Pagination

        private ObservableCollection<DocumentHistory> _historyItemModels = new ObservableCollection<DocumentHistory>();

        /// <summary>
        /// Filled lazily by the ListStatus getter the first time it is read.
        /// </summary>
        private Dictionary<int, string> _listStatus = new Dictionary<int, string>();
        private Visibility isMetadataColumnVisible;
        /// <summary>
        /// Cleared by the export thread while it runs and set again in its finally block, so
        /// CanExportCommand disables the export button during an export.
        /// </summary>
        private bool canExportCommand = true;

        public HistoryViewModel(int importID)
        {
            _currentImportID = importID;
            // A null result is allowed: the metadata column check at the end of the constructor
            // and MetadataOrUserColumnName both fall back to their defaults, visible and the
            // metadata title.
            configuration = DbAccess.GetConfigurationByImportID(_currentImportID);
            RefreshCommand = new RelayCommand(DoRefreshCommand);
            // MoveToFolder and Classify share one CanExecute, so both are enabled only while
            // canClassifyCommand, set by the two checkbox commands, is true.
            MoveToFolderCommand = new RelayCommand(DoMoveToFolderCommand, CanClassifyCommand);
            ClassifyCommand = new RelayCommand(DoClassifyCommand, CanClassifyCommand);
            CheckErrorsCommand = new RelayCommand<bool>(DoCheckErrorsCommand, CanCheckErrorsCommand);
            CheckErrorCommand = new RelayCommand<bool>(DoCheckErrorCommand, CanCheckErrorCommand);
            ExportCommand = new RelayCommand(DoExportCommand, CanExportCommand);
            CancelFilterCommand = new RelayCommand(DoCancelFilterCommand);
            GoToFirstPageCommand = new RelayCommand(DoGoToFirstPageCommand, CanGoToFirstPageCommand);
            GoToNextPageCommand = new RelayCommand(DoGoToNextPageCommand, CanGoToNextPageCommand);
            GoToPreviousPageCommand = new RelayCommand(DoGoToPreviousPageCommand, CanGoToPreviousPageCommand);
            GoToLastPageCommand = new RelayCommand(DoGoToLastPageCommand, CanGoToLastPageCommand);
            SearchCommand = new RelayCommand(DoSearchCommand, CanSearchCommand);
            DisplayChildrenDetailsCommand = new RelayCommand<object>(DoDisplayChildrenDetailsCommand);
            ButtonReturnCommand = new RelayCommand(DoButtonReturnCommand);

            if (_backgroundWorkerRefresh != null)
            {
                _backgroundWorkerRefresh.DoWork -= new DoWorkEventHandler(_backgroundWorkerRefresh_DoWork);
                _backgroundWorkerRefresh.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(_backgroundWorkerRefresh_RunWorkerCompleted);
            }

            // Starts the first load on the refresh worker. The constructor returns before the rows
            // arrive and the grid shows the loading indicator until then.
            RefreshHistory();


            // Queue-to-folder and indexation configurations hide the metadata column; any other
            // type, or no configuration, shows it.
            if (configuration?.ConfigType == (int)SharedFolder.DataImportConfigType.QueueToFolder || configuration?.ConfigType == (int)SharedFolder.DataImportConfigType.Indexation)
            {
                IsMetadataColumnVisible = Visibility.Collapsed;
            }
            else
            {
                IsMetadataColumnVisible = Visibility.Visible;
            }
        }

        /// <summary>
        /// The setter raises no notification; Filter is an internal query input and is rebuilt by
        /// GetFilterObject before each query that uses the current fields.
        /// </summary>
        public FilterObject Filter
        {
            get { return _filter; }
            set { if (_filter != value) { _filter = value; } }
        }

        /// <summary>
        /// Like most filter setters below, this one raises PropertyChanged even when the value is
        /// unchanged. Changing a filter does not reload the grid; the Search command does that.
        /// </summary>
        public int SelectedFilterIdParent
        {
            get { return _selectedFilterIdParent; }
            set
            {
                if (_selectedFilterIdParent != value)
                {
                    _selectedFilterIdParent = value;
                }
                OnPropertyChanged("SelectedFilterIdParent");
            }
        }

        /// <summary>
        /// InitFilterObject resets this to the first key of ListStatus.
        /// </summary>
        public int SelectedFilterStatus
        {
            get { return _selectedFilterStatus; }
            set
            {
                if (_selectedFilterStatus != value)
                {
                    _selectedFilterStatus = value;
                }
                OnPropertyChanged("SelectedFilterStatus");
            }
        }

        public string SelectedFilterIdIntern
        {
            get { return _selectedFilterIdIntern; }
            set
            {
                if (_selectedFilterIdIntern != value)
                {
                    _selectedFilterIdIntern = value;
                }
                OnPropertyChanged("SelectedFilterIdIntern");
            }
        }

        public string SelectedFilterIdDmsSource
        {
            get { return _selectedFilterIdDmsSource; }
            set
            {
                if (_selectedFilterIdDmsSource != value)
                {
                    _selectedFilterIdDmsSource = value;
                }
                OnPropertyChanged("SelectedFilterIdDmsSource");
            }
        }

        public string SelectedFilterNbVersions
        {
            get { return _selectedFilterNbVersions; }
            set
            {
                if (_selectedFilterNbVersions != value)
                {
                    _selectedFilterNbVersions = value;
                }
                OnPropertyChanged("SelectedFilterNbVersions");
            }
        }

        public string SelectedFilterNumVersion
        {
            get { return _selectedFilterNumVersion; }
            set
            {
                if (_selectedFilterNumVersion != value)
                {
                    _selectedFilterNumVersion = value;
                }
                OnPropertyChanged("SelectedFilterNumVersion");
            }
        }

        public string SelectedFilterIdPortal
        {
            get { return _selectedFilterIdPortal; }
            set
            {
                if (_selectedFilterIdPortal != value)
                {
                    _selectedFilterIdPortal = value;
                }
                OnPropertyChanged("SelectedFilterIdPortal");
            }
        }

        public string SelectedFilterDocument
        {
            get { return _selectedFilterDocument; }
            set
            {
                if (_selectedFilterDocument != value)
                {
                    _selectedFilterDocument = value;
                }
                OnPropertyChanged("SelectedFilterDocument");
            }
        }

        /// <summary>
        /// Its value is stored in _selectedFilterMetadata and goes into FilterObject.ErrorMessage.
        /// </summary>
        public string SelectedFilterErrorMessage
        {
            get { return _selectedFilterMetadata; }
            set
            {
                if (_selectedFilterMetadata != value)
                {
                    _selectedFilterMetadata = value;
                }
                OnPropertyChanged("SelectedFilterErrorMessage");
            }
        }

        /// <summary>
        /// Unlike the other setters, this one assigns and notifies unconditionally with no
        /// comparison.
        /// </summary>
        public List<string> ErrorMessagesList
        {
            get
            {
                return _errorMessagesList;
            }
            set
            {
                _errorMessagesList = value;
                OnPropertyChanged("ErrorMessagesList");
            }
        }

        public DateTime? SelectedFilterImportDate
        {
            get
            {
                // Raises a tooltip notification when the stored tooltip flag disagrees with the
                // date. For example, this happens with no date and the flag true, or with a date
                // and the flag false. The flag changes only through the tooltip property's setter.
                if (!_selectedFilterImportDate.HasValue == _selectedFilterImportDateTooltipVisibility)
                {
                    OnPropertyChanged("SelectedFilterImportDateTooltipVisibility");
                }
                return _selectedFilterImportDate;
            }
            set
            {
                if (_selectedFilterImportDate != value)
                {
                    _selectedFilterImportDate = value;
                }
                OnPropertyChanged("SelectedFilterImportDateTooltipVisibility");
                OnPropertyChanged("SelectedFilterImportDate");
            }
        }

        /// <summary>
        /// Also notifies SelectedFilterImportDate, so that the date getter runs again and its
        /// tooltip check with it.
        /// </summary>
        public string SelectedFilterImportDateText
        {
            get { return _selectedFilterImportDateText; }
            set
            {
                if (_selectedFilterImportDateText != value)
                {
                    _selectedFilterImportDateText = value;
                }
                OnPropertyChanged("SelectedFilterImportDateText");
                OnPropertyChanged("SelectedFilterImportDate");
            }
        }

        /// <summary>
        /// Proprety used for tooltip, it could not be bound by a simple OneTime Binding Converter (it actually failed) because tooltip of the label always had the default greyish appearance
        /// </summary>
        public bool SelectedFilterImportDateTooltipVisibility
        {
            get
            {
                // Derived from the date text, not from the backing flag. For example, any
                // non-blank text gives true and an empty or whitespace text gives false. The
                // setter only changes the flag read by the date getter.
                return !String.IsNullOrWhiteSpace(SelectedFilterImportDateText);
            }
            set
            {
                if (_selectedFilterImportDateTooltipVisibility != value)
                {
                    _selectedFilterImportDateTooltipVisibility = value;
                }
                OnPropertyChanged("SelectedFilterImportDateTooltipVisibility");
            }
        }

        /// <summary>
        /// Set by DoDisplayChildrenDetailsCommand to the Name of the document whose versions are
        /// being listed.
        /// </summary>
        public string ChildrenViewParentFileName
        {
            get { return _childrenViewParentFileName; }
            set
            {
                if (_childrenViewParentFileName != value)
                {
                    _childrenViewParentFileName = value;
                }
                OnPropertyChanged("ChildrenViewParentFileName");
            }
        }

        public Visibility DisplayButtonReturnVisibility
        {
            get { return _displayButtonReturnVisibility; }
            set
            {
                if (_displayButtonReturnVisibility != value)
                {
                    _displayButtonReturnVisibility = value;
                }
                OnPropertyChanged("DisplayButtonReturnVisibility");
            }
        }

        public Visibility DisplayFilters
        {
            get { return _displayFilters; }
            set
            {
                if (_displayFilters != value)
                {
                    _displayFilters = value;
                }
                OnPropertyChanged("DisplayFilters");
            }
        }

        /// <summary>
        /// Unlike the filter setters, this setter and the next one return early when the value is
        /// unchanged, so no redundant notification is raised.
        /// </summary>
        public Visibility GridRefreshErrorVisibility
        {
            get { return _gridRefreshErrorVisibility; }
            set
            {
                if (_gridRefreshErrorVisibility == value) return;
                _gridRefreshErrorVisibility = value;
                OnPropertyChanged("GridRefreshErrorVisibility");
            }
        }

        /// <summary>
        /// Made visible while a refresh or a move to folder runs, and collapsed by their completion
        /// handlers.
        /// </summary>
        public Visibility GridRefreshVisibility
        {
            get { return _gridRefreshVisibility; }
            set
            {
                if (_gridRefreshVisibility == value) return;
                _gridRefreshVisibility = value;
                OnPropertyChanged("GridRefreshVisibility");
            }
        }

        public Visibility IsMetadataColumnVisible
        {
            get
            {
                return isMetadataColumnVisible;
            }
            set
            {
                if (isMetadataColumnVisible != value)
                {
                    isMetadataColumnVisible = value;
                    OnPropertyChanged(nameof(IsMetadataColumnVisible));
                }
            }
        }

        public ObservableCollection<int> ListNbItemsPerPage
        {
            get { return _listNbItemsPerPage; }
        }

        /// <summary>
        /// Any assignment, even of the same value, goes back to page 1 and reloads. For example,
        /// switching from 25 to 100 rows while on page 4 shows page 1 of the new paging.
        /// </summary>
        public int NbItemsPerPage
        {
            get
            {
                return _nbItemsPerPage;
            }
            set
            {
                if (_nbItemsPerPage != value)
                {
                    _nbItemsPerPage = value;
                }
                NumSelectedPage = 1;
                RefreshHistory();
                OnPropertyChanged("NbItemsPerPage");
            }
        }

        /// <summary>
        /// The setter has no range check; the Can* page commands and the TotalNbPages setter keep
        /// the value between 1 and the page count. Pagination is notified too because its getter
        /// rebuilds the text from this field.
        /// </summary>
        public int NumSelectedPage
        {
            get
            {
                return _numSelectedPage;
            }
            set
            {
                if (_numSelectedPage != value)
                {
                    _numSelectedPage = value;
                }
                OnPropertyChanged("NumSelectedPage");
                OnPropertyChanged("Pagination");
            }
        }

        /// <summary>
        /// Values below 1 are stored as 1, and a current page beyond the new count is pulled down
        /// to it. For example, a count of 0 while on page 3 stores 1 and moves to page 1. The clamp
        /// runs only when the value differs from the stored one, and the notifications are raised
        /// either way.
        /// </summary>
        public int TotalNbPages
        {
            get
            {
                return _totalNbPages;
            }
            set
            {
                if (_totalNbPages != value)
                {
                    if (value < 1)
                    {
                        _totalNbPages = 1;
                    }
                    else
                    {
                        _totalNbPages = value;
                    }
                    if (_totalNbPages < NumSelectedPage)
                    {
                        NumSelectedPage = _totalNbPages;
                    }
                }
                OnPropertyChanged("TotalNbPages");
                OnPropertyChanged("Pagination");
                OnPropertyChanged("PaginationVisibility");
            }
        }

        public Visibility PaginationVisibility
        {
            get
            {
                // Hidden on a single page. The getter does not read _paginationVisibility, so the
                // setter only raises the notification.
                if (TotalNbPages <= 1)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            set
            {
                _paginationVisibility = value;
                OnPropertyChanged("PaginationVisibility");
            }
        }

        public string Pagination
        {
            get
            {
                // Rebuilt on every read; for example, page 2 of 7 gives "2/7". A value set through
                // the setter is replaced at the next read.
                _pagination = _numSelectedPage + "/" + _totalNbPages;
                return _pagination;
            }
            set
            {
                if (_pagination != value)
                {
                    _pagination = value;
                }
                OnPropertyChanged("Pagination");
            }
        }

        /// <summary>
        /// The refresh worker replaces the whole collection, so the setter has to notify for the
        /// grid to rebind. FillDataGridHistory clears it in place instead.
        /// </summary>
        public ObservableCollection<DocumentHistory> HistoryItemModels
        {
            get { return _historyItemModels; }
            set
            {
                _historyItemModels = value;
                OnPropertyChanged("HistoryItemModels");
            }
        }


        public Dictionary<int, string> ListStatus
        {
            get
            {
                // Key 0 serves as the marker that the entries were added. Adding "All" first makes
                // it the first key, which is the one InitFilterObject resets to.
                if (!_listStatus.ContainsKey(0))
                {
                    _listStatus.Add(0, Resources.Resource.DataImporterUI_All);
                    _listStatus.Add(99, Resources.Resource.DataImporterUI_ComboboxStatus_Waiting);
                    _listStatus.Add(1, Resources.Resource.DataImporterUI_ComboboxStatus_InProgress); // Dépôt en cours
                    _listStatus.Add(2, Resources.Resource.DataImporterUI_ComboboxStatus_Success); // Dépot réussi
                    _listStatus.Add(3, Resources.Resource.DataImporterUI_ComboboxStatus_Error); // Erreur lors du dépôt
                }
                return _listStatus;
            }
            set
            {
                _listStatus = value;
                OnPropertyChanged("ListStatus");
            }
        }

        /// <summary>
        /// Title of the second column (after the import status column)
        /// Is usually 'Metadata', but it is 'User' for import from folder to queue tool
        /// </summary>
        public string MetadataOrUserColumnName
        {
            get
            {
                if (configuration?.ConfigType == (int)SharedFolder.DataImportConfigType.FolderToQueue)
                {
                    return Resources.Resource.DataImporterUI_User;
                }

                // Sync configurations get a third title, the sync type.
                if (configuration?.ConfigType == (int)SharedFolder.DataImportConfigType.Sync)
                {
                    return Resources.Resource.DataImporterUI_SyncType;
                }

                return Resources.Resource.DataImporterUI_Metadata;
            }
        }

        #region commands

        public RelayCommand GoToFirstPageCommand { get; set; }
        /// <summary>
        /// Goes to page 1 and reloads with the current filter fields, which the worker reads again.
        /// </summary>
        public void DoGoToFirstPageCommand()
        {
            try
            {
                NumSelectedPage = 1;
                RefreshHistory();
            }
            catch (Exception ex)
            {
                LogManager.Error("", GetType(), ex);
            }

        }
        /// <summary>
        /// Disabled on page 1; the previous page check below uses the same test.
        /// </summary>
        public bool CanGoToFirstPageCommand()
        {
            if (NumSelectedPage <= 1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public RelayCommand GoToNextPageCommand { get; set; }
        public void DoGoToNextPageCommand()
        {
            try
            {
                // Relies on CanGoToNextPageCommand to stay within the page count. For example, on
                // page 3 of 3 the command is disabled and this line is not reached.
                NumSelectedPage++;
                RefreshHistory();
            }
            catch (Exception ex)
            {
                LogManager.Error("", GetType(), ex);
            }

        }
        /// <summary>
        /// Enabled only while the current page is below the count; for example, page 2 of 5 is
        /// enabled and page 5 of 5 is not.
        /// </summary>
        public bool CanGoToNextPageCommand()
        {
            if (TotalNbPages <= 0)
            {
                return false;
            }

            if (NumSelectedPage < TotalNbPages)
            {
                return true;
            }

            return false;
        }

        public RelayCommand GoToPreviousPageCommand { get; set; }
        public void DoGoToPreviousPageCommand()
        {
            try
            {
                // Relies on CanGoToPreviousPageCommand to stop at page 1.
                NumSelectedPage--;
                RefreshHistory();
            }
            catch (Exception ex)
            {
                LogManager.Error("", GetType(), ex);
            }
        }
        public bool CanGoToPreviousPageCommand()
        {
            if (NumSelectedPage <= 1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public RelayCommand GoToLastPageCommand { get; set; }
        public void DoGoToLastPageCommand()
        {
            try
            {
                // Uses the page count from the last refresh; the refresh below recounts, and the
                // TotalNbPages setter lowers the page if the count has shrunk.
                NumSelectedPage = TotalNbPages;
                RefreshHistory();
            }
            catch (Exception ex)
            {
                LogManager.Error("", GetType(), ex);
            }

        }
        public bool CanGoToLastPageCommand()
        {
            if (TotalNbPages <= 0)
            {
                return false;
            }
            else
            {
                if (NumSelectedPage < TotalNbPages)
                {
                    return true;
                }

            }
            return false;
        }
        public RelayCommand SearchCommand { get; set; }

        /// <summary>
        /// Applies the filter fields, which the refresh worker turns into a FilterObject. The page
        /// number is left as it is, and the worker clamps it if the new result has fewer pages.
        /// </summary>
        public void DoSearchCommand()
        {
            try
            {
                RefreshHistory();
            }
            catch (Exception ex)
            {
                LogManager.Error("", GetType(), ex);
            }
        }
        public bool CanSearchCommand()
        {
            return true;
        }

        public RelayCommand RefreshCommand { get; set; }
        /// <summary>
        /// No try block is needed here because RefreshHistory catches and logs its own errors.
        /// </summary>
        public void DoRefreshCommand()
        {
            RefreshHistory();
        }

        public RelayCommand ExportCommand { get; set; }
        public bool CanExportCommand()
        {
            return canExportCommand;
        }

        public void DoExportCommand()
        {
            // Runs on a new thread, so the grid stays responsive during a long export.
            // IsBackground is set so that this thread does not keep the process alive on exit.
            new Thread(() =>
            {
                try
                {
                    LogManager.Debug("Start exporting history", GetType());
                    Thread.CurrentThread.IsBackground = true;

                    // Rows per database query; the file is written in chunks of this size.
                    int fetchCount = 5000;

                    canExportCommand = false;
                    // Writes the shared Filter field as the refresh worker does, from the current
                    // filter fields. The export therefore follows the filters as they are now, not
                    // the last search.
                    Filter = GetFilterObject();
                    var nbPages = DbAccess.GetNumberOfPages(fetchCount, _currentImportID, Filter, Utility.MySqlConnectionInstance);
                    var fileName = DateTime.Now.ToString("yyyy-MM-dd HHmmss") + ".csv";
                    if (nbPages > 0)
                    {
                        var sortQuery = SortHistoryItems();

                        // The in-progress notice appears only from five 5000-row pages up.
                        // MessageBox.Show blocks this thread, so the export waits until the user
                        // closes the notice.
                        if (nbPages >= 5)
                        {
                            // Affichage des notifications
                            var text = string.Format(Resources.Resource.DataImporterUI_ExportCSVInProgress, nbPages, DIConst.ImportsDataFolderTemp + fileName);
                            MessageBox.Show(text, Resources.Resource.DataImporterUI_MessageBoxTitleConfirmation, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }

                        // Export du résultat dans un CSV (par format de 5000 documents)
                        for (int i = 1; i <= nbPages; i++)
                        {
                            // Pages are numbered from 1 up to nbPages, and each query uses the
                            // same sort clause as the grid.
                            var documentHistories = DbAccess.GetHistoryDocuments(fetchCount, i, _currentImportID, Filter, sortQuery, Utility.MySqlConnectionInstance, DIConfig.DIConfigInstance.PortalConfig, false);
                            var docLights = documentHistories.Select(x => new DocumentHistoryLight(x)).ToList();
                            // Each chunk is reordered by Id before it is written, so the file is
                            // in Id order within each 5000-row chunk. The i == 1 argument marks
                            // only the first chunk, so that ExportListToCsv can treat it apart
                            // from the ones that follow.
                            DIUtility.ExportListToCsv(docLights.OrderBy(x => x.Id), DIConst.ImportsDataFolderTemp, fileName, i == 1);
                        }

                        LogManager.Debug("End exporting history", GetType());

                        // Fin du traitement
                        var replyText = string.Format(Resources.Resource.DataImporterUI_ExportCSVSuccessfullyCreated, DIConst.ImportsDataFolderTemp + fileName);
                        // The success message is only reached when there was at least one page; an
                        // empty result writes no file and shows nothing.
                        MessageBox.Show(replyText, Resources.Resource.DataImporterUI_MessageBoxTitleConfirmation, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Error("Error exporting history", GetType(), ex);
                    MessageBox.Show(Resources.Resource.DataImporter_ErrorExportingCsv, Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // Runs on success and on failure, so a failed export does not leave the button
                    // disabled.
                    canExportCommand = true;
                }
            }).Start();
        }

        public RelayCommand<bool> CheckErrorsCommand { get; set; }
        public bool CanCheckErrorsCommand(bool isChecked)
        {
            return true;
        }

        public void DoCheckErrorsCommand(bool isChecked)
        {
            // Header checkbox: for example, with isChecked true this selects the unchecked rows
            // whose status is Error and checks them. Only the rows of the loaded page are
            // affected.
            var docsItemCheckedFalse = HistoryItemModels.Where(x => x.IsItemChecked == !isChecked && x.ImportStatus == Convert.ToString((int)DocumentHistory.ImportStatusList.Error));
            foreach (var docItemCheckedFalse in docsItemCheckedFalse)
            {
                docItemCheckedFalse.IsItemChecked = isChecked;
            }

            // Only rows whose checkbox is visible count, so hidden checked rows cannot enable
            // Classify or Move.
            canClassifyCommand = HistoryItemModels.Where(x => x.IsItemChecked && x.CheckboxVisibility == Visibility.Visible).Any();
        }

        public RelayCommand<bool> CheckErrorCommand { get; set; }
        public bool CanCheckErrorCommand(bool isChecked)
        {
            return true;
        }

        /// <summary>
        /// The parameter is not read; the flag is recomputed from the rows' IsItemChecked values.
        /// </summary>
        public void DoCheckErrorCommand(bool isChecked)
        {
            canClassifyCommand = HistoryItemModels.Where(x => x.IsItemChecked && x.CheckboxVisibility == Visibility.Visible).Any();
        }

        public RelayCommand MoveToFolderCommand { get; set; }

        private ExploreDMSUserWindow SelectFolderWindow { get; set; }

        /// <summary>
        /// FolderSelectedId is passed to the DMS when each document is filed, and
        /// FolderSelectedPath goes into the message recorded for each moved document.
        /// </summary>
        public string FolderSelectedId { get; set; }
        public string FolderSelectedPath { get; set; }

        /// <summary>
        /// Only the "SelectedRootFolder" notification acts. It stores the folder, closes the
        /// dialog, which ends ShowDialog in DoMoveToFolderCommand, and starts the move on a new
        /// worker.
        /// </summary>
        private void ListnerSelectedFolder()
        {
            Messenger.Default.Register<NotificationMessage<FolderPortal>>(this, (message) =>
            {
                switch (message.Notification)
                {
                    case "SelectedRootFolder":
                        // A message with no content leaves both values null.
                        FolderSelectedId = message.Content?.FolderId;
                        FolderSelectedPath = message.Content?.FolderName;

                        SelectFolderWindow.Close();

                        Application.Current.Dispatcher.Invoke(
                            System.Windows.Threading.DispatcherPriority.Background,
                            new Action(() =>
                            {
                                GridRefreshVisibility = Visibility.Visible;
                                GridRefreshErrorVisibility = Visibility.Collapsed;
                            }));

                        // A new worker is created for each move. Its DoWork reads
                        // HistoryItemModels and configuration off the UI thread.
                        BackgroundWorker bgWorkerMoveDocumentsToFolder = new BackgroundWorker();
                        bgWorkerMoveDocumentsToFolder.DoWork += BgWorkerMoveDocumentsToFolder_DoWork;
                        bgWorkerMoveDocumentsToFolder.RunWorkerCompleted += BgWorkerMoveDocumentsToFolder_RunWorkerCompleted;
                        bgWorkerMoveDocumentsToFolder.RunWorkerAsync();
                        break;
                }
            });
        }

        /// <summary>
        /// Files every checked, visible row of the loaded page into the selected folder. The child
        /// versions go first, in version order, then the document itself. Each success is marked in
        /// the database and on the row, and a failure is recorded in _sb without stopping the other
        /// documents.
        /// </summary>
        private void BgWorkerMoveDocumentsToFolder_DoWork(object sender, DoWorkEventArgs e)
        {
            var type = configuration?.ConfigType;

            var documentsServerPath = string.Empty;
            bool useRemoteFolder = false;
            RemoteFolderParams remoteFolderParams = null;
            var sharedFoldersList = new List<SharedFolder>();

            // Where the source files are found depends on the configuration type. Mirovel and
            // QueueToFolder set the paths and remote settings here, and Generic resolves them per
            // document in the loop. Other types keep an empty server path and no remote folder.
            if (type == (int)SharedFolder.DataImportConfigType.Mirovel)
            {
                // The as casts assume SerializedConfig matches the config type.
                var dmlConfig = configuration.SerializedConfig as MirovelConfig;
                documentsServerPath = dmlConfig.DocumentsServerPath;
                useRemoteFolder = dmlConfig.UseRemoteFolder;
                remoteFolderParams = dmlConfig.RemoteFolderParams;
            }

            if (type == (int)SharedFolder.DataImportConfigType.Generic)
            {
                sharedFoldersList = (configuration.SerializedConfig as GenericConfig).SharedFolders;
            }

            if (type == (int)SharedFolder.DataImportConfigType.QueueToFolder)
            {
                remoteFolderParams = (configuration.SerializedConfig as UploadConfig).SharedFolder.RemoteFolderSettings;
                useRemoteFolder = (configuration.SerializedConfig as UploadConfig).SharedFolder.UseRemoteFolder;
            }

            // The summary is read once here and written back once at the end, after NbDocsImported
            // has been increased by one for each document that succeeded.
            var xmlSummary = DIUtility.GetSerializedImport(_currentImportID);
            var docHistories = HistoryItemModels.Where(x => x.IsItemChecked && x.CheckboxVisibility == Visibility.Visible).ToList();

            // Opens a connection of its own for the version lookup and for the error messages, and
            // closes it after the loop. UpdateDocument in AddDocument uses the shared
            // Utility.MySqlConnectionInstance instead.
            var conn = DbAccess.MySqlConnection(DIConfig.DIConfigInstance.DbConfig);
            DbAccess.OpenConnection(conn);
            var documentVersionLookup = new List<Document>();

            // Queue-to-folder imports skip the version lookup, so their documents are filed
            // without children.
            if (type != (int)SharedFolder.DataImportConfigType.QueueToFolder)
            {
                documentVersionLookup = DbAccess.GetDocumentVersions(_currentImportID, conn, docHistories.Select(x => x.Id).ToList());
            }

            // The folder path is formatted into this text. After a successful move the same text
            // is stored as the document's message in the database and shown on the row.
            var errorMessage = string.Format(Resources.Resource.DataImporter_ErrorMovedToFolderError, FolderSelectedPath);

            _sb = new StringBuilder();
            _sb.AppendLine(Resources.Resource.DataImporter_ErrorWhileClassifyFromHistory);

            // Reset at each run, so the completion handler reports only this move's failures.
            _errorOnMove = false;
            foreach (var doc in docHistories)
            {
                try
                {
                    if (configuration.SerializedConfig is GenericConfig)
                    {
                        // For a generic configuration, the remote settings are looked up from the
                        // document name among the configured shared folders, and a match turns
                        // remote folder use on.
                        remoteFolderParams = DIUtility.GetRemoteFolderParamsForGenericConf(sharedFoldersList, doc.Name);

                        if (remoteFolderParams != null)
                        {
                            useRemoteFolder = true;
                        }
                    }
                    // Children are matched on ParentId. Each path joins the server path, the
                    // child's Path and its Name plus Extension.
                    var childDocs = documentVersionLookup.Where(x => x.ParentId == doc.Id).OrderBy(x => x.Version);
                    foreach (var childDoc in childDocs.ToList())
                    {
                        AddDocument(childDoc.Id, doc.Name, errorMessage, conn, Path.Combine(documentsServerPath, childDoc.Path, childDoc.Name + childDoc.Extension), useRemoteFolder, remoteFolderParams);
                    }

                    // Folder-to-queue files are looked up in the processed folder by the
                    // "{Id}_{name without extension}_*" pattern with the same extension, compared
                    // case-insensitively. For example, document 42 named "report.pdf" matches
                    // "42_report_a.PDF". If no file matches, the path is null.
                    var docParameter = Path.Combine(documentsServerPath, doc.Name);
                    if (configuration.SerializedConfig is FolderToQueueConfig)
                    {
                        var searchPattern = $"{doc.Id}_{Path.GetFileNameWithoutExtension(doc.Name)}_*";
                        docParameter = Directory.GetFiles(DIConst.ImportToQueueProcessedFolder, searchPattern).Where(f => Path.GetExtension(f)?.ToLower() == Path.GetExtension(doc.Name)?.ToLower()).FirstOrDefault();
                    }
                    var idPortal = AddDocument(doc.Id, doc.Name, errorMessage, conn, docParameter, useRemoteFolder, remoteFolderParams);

                    // The row is updated in memory after the database so that the grid shows the
                    // new status, portal ID and preview link without a reload, and its checkbox is
                    // cleared.
                    doc.ImportStatus = Convert.ToString((int)DocumentHistory.ImportStatusList.Success);
                    doc.IsItemChecked = false;
                    doc.DocumentErrors = errorMessage;
                    doc.IdPortal = Convert.ToString(idPortal);
                    doc.URLPreviewPortal = DIUtility.ConstructURLDocumentPreviewPortal(doc.IdPortal);

                    // Counted only after both the children and the document have been filed.
                    xmlSummary.NbDocsImported++;
                }
                catch (Exception ex)
                {
                    _errorOnMove = true;
                    _sb.AppendLine($"- ID={doc.Id} - {ex.Message}");

                    LogManager.Error("Error moving documents to Portal folder", GetType(), ex);
                }
            }
            DbAccess.CloseConnection(conn);
            DIUtility.UpdateSerializedImport(_currentImportID, xmlSummary);
        }

        /// <returns> Return idPortal </returns>
        public int AddDocument(int idDocument, string documentName, string errorMessage, MySqlConnection mysqlConnection, string documentsServerPath, bool useRemoteFolder, RemoteFolderParams remoteFolderParams)
        {
            // Id du document dans la collection Portal
            int idPortal = DMSHelper.AddDocumentToFolder(DIConfig.DIConfigInstance, documentsServerPath, documentName, FolderSelectedId, new Document() { Id = idDocument }, useRemoteFolder, remoteFolderParams);

            // Marks the document as a success and stores its portal ID, using the shared
            // connection.
            DbAccess.UpdateDocument(idDocument,
             (short)DocumentHistory.ImportStatusList.Success,
             _currentImportID,
             Utility.MySqlConnectionInstance,
             idPortal);

            // The old messages are deleted before the new one is inserted, so that only the
            // message given by the caller remains.
            DbAccess.DeleteErrorMessagesForDocument(idDocument);
            DbAccess.InsertErrorMessage(idDocument, errorMessage, mysqlConnection);
            return idPortal;
        }

        private void BgWorkerMoveDocumentsToFolder_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Hides the loading indicator whether or not the move failed.
            Application.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                {
                    GridRefreshVisibility = Visibility.Collapsed;
                }));

            // Shows the header line and one "- ID=... - message" line per failed document, only
            // when at least one failed.
            if (_errorOnMove)
            {
                Helper.CustomMessageBox.Show(_sb.ToString(), Resources.Resource.DataImporterUI_Error, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The listener has to be registered before ShowDialog, which blocks until the window is
        /// closed, either by a folder choice or by the user. Unregistering afterwards keeps later
        /// folder messages from starting another move on this instance.
        /// </summary>
        public void DoMoveToFolderCommand()
        {
            try
            {
                LogManager.Debug("Start documents in error to Portal folder", GetType());

                SelectFolderWindow = new ExploreDMSUserWindow();
                ListnerSelectedFolder();
                SelectFolderWindow.ShowDialog();
                Messenger.Default.Unregister<NotificationMessage<FolderPortal>>(this);

                LogManager.Debug("End documents in error to Portal folder", GetType());
            }
            catch (Exception ex)
            {
                LogManager.Error("Error DoMoveToFolderCommand", GetType(), ex);
                MessageBox.Show(Resources.Resource.DataImporter_ErrorWhileClassifyFromHistory, Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Error);

                Application.Current.Dispatcher.Invoke(
                                System.Windows.Threading.DispatcherPriority.Background,
                                new Action(() =>
                                {
                                    GridRefreshVisibility = Visibility.Collapsed;
                                }));
                // Rethrown after the user has been told and the indicator hidden, so the exception
                // goes on to the caller of the command.
                throw;
            }

        }

        public RelayCommand ClassifyCommand { get; set; }
        /// <summary>
        /// Written only by the two checkbox commands.
        /// </summary>
        private bool canClassifyCommand;
        public bool CanClassifyCommand()
        {
            return canClassifyCommand;
        }

        /// <summary>
        /// Runs synchronously on the calling thread. It puts each checked, visible row back to not
        /// classified in the database and on the row, and reopens a finished import so that those
        /// documents are processed again.
        /// </summary>
        public void DoClassifyCommand()
        {
            try
            {
                LogManager.Debug("Start reclassify documents", GetType());
                var xmlSummary = DIUtility.GetSerializedImport(_currentImportID);
                var type = configuration?.ConfigType;
                var docsToReclassify = HistoryItemModels.Where(x => x.IsItemChecked && x.CheckboxVisibility == Visibility.Visible).ToList();
                foreach (var doc in docsToReclassify)
                {
                    // For queue-to-folder and indexation imports, the status is set on the latest
                    // version. A maximum version of 0 means the document has no version rows, so
                    // the document row itself is updated.
                    if (type == (int)SharedFolder.DataImportConfigType.QueueToFolder || type == (int)SharedFolder.DataImportConfigType.Indexation)
                    {
                        // get the max version of the document
                        var versionNumber = DbAccess.GetMaxVersionNumber(doc.Id, Utility.MySqlConnectionInstance);
                        if (versionNumber == 0)
                        {
                            DbAccess.UpdateDocument(doc.Id, (int)DocumentHistory.ImportStatusList.NotClassified, _currentImportID, Utility.MySqlConnectionInstance);
                        }
                        else
                        {
                            DbAccess.UpdateDocumentVersion(doc.Id, (int)DocumentHistory.ImportStatusList.NotClassified, _currentImportID, versionNumber, Utility.MySqlConnectionInstance);
                        }

                    }
                    else
                    {
                        int? idPortal = null;
                        if (!string.IsNullOrEmpty(doc.IdPortal))
                        {
                            // A non-numeric IdPortal throws here. The catch below shows the error
                            // and rethrows, and the rows already processed keep their new status.
                            idPortal = int.Parse(doc.IdPortal);
                        }
                        DbAccess.UpdateDocument(doc.Id, (int)DocumentHistory.ImportStatusList.NotClassified, _currentImportID, Utility.MySqlConnectionInstance, idPortal);
                    }

                    // always delete the original error message
                    DbAccess.DeleteErrorMessagesForDocument(doc.Id);

                    doc.ImportStatus = Convert.ToString((int)DocumentHistory.ImportStatusList.NotClassified);
                    doc.IsItemChecked = false;

                    // Move file in error to process import folder
                    if (type == (int)SharedFolder.DataImportConfigType.FolderToQueue)
                    {
                        MoveFileToProcessImportFolder(doc);
                    }
                }

                // If import still end and docs are being reclassified
                if (DbAccess.GetStatusImport(_currentImportID) == (int)ImportStatus.REALLY_FINISHED && docsToReclassify.Any())
                {
                    xmlSummary.SkipExtraction = true;
                    xmlSummary.EndExtraction = true;
                    DIUtility.UpdateSerializedImport(_currentImportID, xmlSummary);
                    DbAccess.UpdateImportStatus(_currentImportID, (int)ImportStatus.EXTRACTION_IN_PROGRESS);
                }
                LogManager.Debug("End reclassify documents", GetType());
            }
            catch (Exception ex)
            {
                LogManager.Error("Error reclassify documents", GetType(), ex);
                MessageBox.Show(Resources.Resource.DataImporter_ErrorWhileClassifyFromHistory, Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                throw;
            }
        }

        public RelayCommand CancelFilterCommand { get; set; }
        /// <summary>
        /// Clears every filter field, sets the status to its first entry, and reloads.
        /// </summary>
        public void DoCancelFilterCommand()
        {
            InitFilterObject();
            RefreshHistory();
        }

        public RelayCommand<object> DisplayChildrenDetailsCommand { get; set; }

        public void DoDisplayChildrenDetailsCommand(object historyItemModel)
        {
            // Only DocumentHistory rows are handled, and any other parameter is ignored.
            DocumentHistory docHistory = historyItemModel as DocumentHistory;

            if (docHistory != null)
            {
                ChildrenViewParentFileName = docHistory.Name;

                DisplayButtonReturnVisibility = Visibility.Visible;
                DisplayFilters = Visibility.Collapsed;

                // Save state of grid before sorting on versions
                PreviousSortColumn = CurrentSortColumn;
                PreviousAscendingSort = AscendingSort;
                PreviousNumSelectedPage = NumSelectedPage;

                // Sort Children of selected document.
                NumSelectedPage = 1;
                // Versions are shown in ascending version order, starting on page 1.
                CurrentSortColumn = "VersionNumber";
                AscendingSort = true;

                // The version count filter is cleared and the parent ID is set, so that the query
                // returns the versions of this document.
                SelectedFilterNbVersions = null;
                SelectedFilterIdParent = docHistory.Id;
                // Filter is set here because FillDataGridHistory counts pages with it before the
                // refresh worker rebuilds it.
                Filter = GetFilterObject();

                FillDataGridHistory();
            }
        }

        public bool CanDisplayChildrenDetailsCommand()
        {
            return true;
        }

        public RelayCommand ButtonReturnCommand { get; set; }

        public void DoButtonReturnCommand()
        {
            DisplayButtonReturnVisibility = Visibility.Collapsed;
            DisplayFilters = Visibility.Visible;

            // Puts back the sort and page saved when the version view was opened.
            CurrentSortColumn = PreviousSortColumn;
            AscendingSort = PreviousAscendingSort;
            NumSelectedPage = PreviousNumSelectedPage;

            SelectedFilterIdParent = 0;
            // Passes false so that FillDataGridHistory does not clamp the restored page itself;
            // the TotalNbPages setter can still lower it when the count changes.
            FillDataGridHistory(false);
        }

        #endregion commands

        #region method

        private void InitFilterObject()
        {
            SelectedFilterDocument = null;
            SelectedFilterErrorMessage = null;
            SelectedFilterIdDmsSource = null;
            SelectedFilterIdIntern = null;
            SelectedFilterIdPortal = null;
            SelectedFilterNbVersions = null;
            SelectedFilterNumVersion = null;
            SelectedFilterImportDate = null;
            // Clearing SelectedFilterImportDate also notifies its tooltip.
            SelectedFilterStatus = ListStatus.FirstOrDefault().Key;
        }

        /// <summary>
        /// Created on the first RefreshHistory call and reused for every refresh after that.
        /// </summary>
        BackgroundWorker _backgroundWorkerRefresh;
        /// <summary>
        /// A single flag, so any number of requests made while the worker is busy lead to one extra
        /// run.
        /// </summary>
        bool _refreshPending;
        /// <summary>
        /// Runs off the UI thread. TotalNbPages is set before the rows are fetched, so its setter
        /// has already clamped the page. For example, if a narrower filter leaves 2 pages while
        /// page 5 is shown, page 2 is fetched. A count of 0 fetches nothing and gives an empty
        /// collection.
        /// </summary>
        private void _backgroundWorkerRefresh_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The filter is rebuilt from the fields at the start of each run.
                Filter = GetFilterObject();
                int nbPages = DbAccess.GetNumberOfPages(NbItemsPerPage, _currentImportID, Filter, Utility.MySqlConnectionInstance);
                List<DocumentHistory> col = new List<DocumentHistory>();
                TotalNbPages = nbPages;

                if (nbPages > 0)
                {
                    //Sort Result
                    var sortQuery = SortHistoryItems();

                    col = DbAccess.GetHistoryDocuments(NbItemsPerPage, NumSelectedPage, _currentImportID, Filter, sortQuery, Utility.MySqlConnectionInstance, DIConfig.DIConfigInstance.PortalConfig, true);
                }
                HistoryItemModels = new ObservableCollection<DocumentHistory>(col);
            }
            catch (Exception ex)
            {
                LogManager.Error("", typeof(DbAccess), ex);
                throw ex;
            }
        }

        private void _backgroundWorkerRefresh_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed refresh shows the error indicator and an empty grid.
            if (e.Error != null)
            {
                GridRefreshErrorVisibility = Visibility.Visible;
                HistoryItemModels = new ObservableCollection<DocumentHistory>();
            }
            Application.Current.Dispatcher.Invoke(
           System.Windows.Threading.DispatcherPriority.Background,
               new Action(() =>
               {
                   GridRefreshVisibility = Visibility.Collapsed;
               }));

            // A request made while this refresh ran is run now, with the current filter and page.
            if (_refreshPending)
            {
                _refreshPending = false;
                RefreshHistory();
            }
        }

        private void RefreshHistory()
        {
            try
            {
                // The indicator is set through the dispatcher because RefreshHistory is also
                // called from the completion handlers.
                Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        GridRefreshVisibility = Visibility.Visible;
                        GridRefreshErrorVisibility = Visibility.Collapsed;
                    }));

                if (_backgroundWorkerRefresh == null)
                {
                    _backgroundWorkerRefresh = new BackgroundWorker();
                    _backgroundWorkerRefresh.WorkerReportsProgress = false;
                    _backgroundWorkerRefresh.WorkerSupportsCancellation = true;
                }
                // A request made while a refresh is running is queued once and run when it
                // ends. The running refresh keeps the filter and page it read when it started.
                if (!_backgroundWorkerRefresh.IsBusy)
                {
                    // Removing each handler before adding it again keeps the reused worker from
                    // running DoWork or the completion handler twice.
                    _backgroundWorkerRefresh.DoWork -= new DoWorkEventHandler(_backgroundWorkerRefresh_DoWork);
                    _backgroundWorkerRefresh.DoWork += new DoWorkEventHandler(_backgroundWorkerRefresh_DoWork);
                    _backgroundWorkerRefresh.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(_backgroundWorkerRefresh_RunWorkerCompleted);
                    _backgroundWorkerRefresh.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_backgroundWorkerRefresh_RunWorkerCompleted);
                    _backgroundWorkerRefresh.RunWorkerAsync();
                }
                else
                {
                    _refreshPending = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("End Gethistory Documents", typeof(DbAccess), ex);
                GridRefreshVisibility = Visibility.Collapsed;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the PropertyChanged event declared above. Setters called from the refresh or move
        /// workers raise it on those threads.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns null when every field is empty according to IsNullFilterObject, or when building
        /// the object fails. Callers hand that null on to DbAccess as the filter.
        /// </summary>
        private FilterObject GetFilterObject()
        {
            FilterObject filterObject = null;
            try
            {
                // Create Filter Object. The values reach the query as parameters, so an apostrophe
                // is kept as typed: doubling it would make "l'acte" match nothing.
                filterObject = new FilterObject()
                {
                    IdParent = SelectedFilterIdParent.ToString(),
                    Status = SelectedFilterStatus.ToString(),
                    IdIntern = SelectedFilterIdIntern,
                    IdDmsSource = SelectedFilterIdDmsSource,
                    NbVersions = SelectedFilterNbVersions,
                    NumVersion = SelectedFilterNumVersion,
                    IdPortal = SelectedFilterIdPortal,
                    Document = SelectedFilterDocument,
                    ErrorMessage = SelectedFilterErrorMessage,
                };

                // Add import date if is has a correct value
                if (DateTime.TryParse(SelectedFilterImportDate.ToString(), out DateTime date))
                {
                    filterObject.ImportDate = date;
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("An error occurred while getting Filter Object", GetType(), ex);
                filterObject = null;
            }

            // Clear filterObject if nothning in fields
            if (filterObject != null && filterObject.IsNullFilterObject())
            {
                filterObject = null;
            }

            return filterObject;
        }

        /// <summary>
        /// Oracle can't select data with ' in DB. So we need to replace it by another character on oracle request
        /// </summary>
        /// <param name="value">string with potential '</param>
        /// <returns>value with potential '</returns>
        private string ReplaceApostrophes(string value)
        {
            if (!String.IsNullOrWhiteSpace(value))
            {
                return value.Replace("'", "''");
            }

            return value;
        }

        /// <summary>
        /// Builds the ORDER BY clause from CurrentSortColumn. For example, "Id" with AscendingSort
        /// gives " Order By  Doc_Id   ASC ". Only the fixed column names below reach the clause,
        /// and CurrentSortColumn itself is never inserted.
        /// </summary>
        private string SortHistoryItems()
        {
            // Empty SQL query to sort historyitems
            string sortQuery = " Order By {0} {1}";
            // Sorting on asc or desc
            string orderQuery = AscendingSort ? " ASC " : " DESC ";

            try
            {
                switch (CurrentSortColumn)
                {
                    case "Status":
                        sortQuery = string.Format(sortQuery, " Doc_ImportStatusId ", orderQuery);
                        break;
                    case "Id":
                        sortQuery = string.Format(sortQuery, " Doc_Id ", orderQuery);
                        break;
                    case "IdDmsSource":
                        sortQuery = string.Format(sortQuery, " Doc_IdSource ", orderQuery);
                        break;
                    case "NbVersions":
                        sortQuery = string.Format(sortQuery, " NbVersions ", orderQuery);
                        break;
                    case "VersionNumber":
                        // Versions with no number sort as 0.
                        sortQuery = string.Format(sortQuery, " IFNULL(doc_versionnumber, 0) ", orderQuery);
                        break;
                    case "IdPortal":
                        sortQuery = string.Format(sortQuery, " Doc_IdPortal ", orderQuery);
                        break;
                    case "Document":
                        // Document sorts by path and then by name, both in the same direction. The
                        // pieces fill both placeholders, which is why the direction is formatted
                        // into each one.
                        string pathOrder = string.Format("Doc_Path {0}, ", orderQuery);
                        string nameOrder = string.Format("Doc_name {0}", orderQuery);
                        sortQuery = string.Format(sortQuery, pathOrder, nameOrder);
                        break;
                    case "ImportDate":
                        sortQuery = string.Format(sortQuery, " Doc_ImportDate ", orderQuery);
                        break;
                    default:
                        sortQuery = string.Format(sortQuery, " Doc_ImportDate ", orderQuery);
                        break;
                }
            }
            catch (Exception ex)
            {
                sortQuery = string.Format(sortQuery, "  ", orderQuery);

                LogManager.Error("An error occurred while preparing the sort", GetType(), ex);
            }
            return sortQuery;
        }

        /// <summary>
        /// Clears the rows at once and counts pages on the calling thread with the current Filter,
        /// so the page can be clamped before the worker runs. The worker then recounts with a
        /// filter rebuilt from the fields.
        /// </summary>
        internal void FillDataGridHistory(bool updateNumSelectedPage = true)
        {
            try
            {
                //Get Number of items Query
                HistoryItemModels.Clear();
                TotalNbPages = DbAccess.GetNumberOfPages(NbItemsPerPage, _currentImportID, Filter, Utility.MySqlConnectionInstance);

                // With updateNumSelectedPage true, a page beyond a non-zero count moves to the
                // last page; for example, page 6 with 4 pages goes to page 4.
                if (TotalNbPages > 0 && TotalNbPages < NumSelectedPage && updateNumSelectedPage)
                    NumSelectedPage = TotalNbPages;

                RefreshHistory();
            }
            catch (Exception ex)
            {
                LogManager.Error("", GetType(), ex);
            }
        }
        #endregion method

        /// <summary>
        /// Releases nothing; the Messenger registration is removed in DoMoveToFolderCommand.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Moves a folder-to-queue file from the processed folder back to the to-process folder,
        /// renamed with IdSource in place of Id. For example, Id 42, IdSource "A7" and "scan.pdf"
        /// turn "42_scan_x.pdf" into "A7_scan.pdf".
        /// </summary>
        private void MoveFileToProcessImportFolder(DocumentHistory docHistory)
        {
            try
            {
                var searchFilenamePattern = $"{docHistory.Id}_{Path.GetFileNameWithoutExtension(docHistory.Name)}_*";
                var fileFullPathInProcessedFolder = Directory.GetFiles(DIConst.ImportToQueueProcessedFolder, searchFilenamePattern).Where(f => Path.GetExtension(f)?.ToLower() == Path.GetExtension(docHistory.Name)?.ToLower()).FirstOrDefault();

                var outputfullPath = Path.Combine(DIConst.ImportToQueueToProcessFolder, $"{docHistory.IdSource}_{Path.GetFileNameWithoutExtension(docHistory.Name)}{Path.GetExtension(docHistory.Name)}");

                // Errors are only logged, so a missing file does not stop the reclassification of
                // the other documents.
                Utility.MoveFile(fileFullPathInProcessedFolder, outputfullPath);

            }
            catch (Exception ex)
            {
                LogManager.Error("", GetType(), ex);
            }
        }


    }
}
