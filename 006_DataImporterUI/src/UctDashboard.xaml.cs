/*
 * Shows the progress of one import and lets the user start, suspend, resume, stop or replace it,
 * plus a way to open its details window. The button handlers write a new status or date to the
 * database through DbAccess, and a background service then reacts to it. A one-second timer that
 * fires once per Start reloads the serialized dashboard view model for ImportID on the UI thread
 * and rebinds the view to a clone of it. The timer restarts itself until it reads a success or
 * cancel-error status. The handlers and the timer share dashboardViewModel, the two start flags
 * and the timer. ComboboxViewModel is kept in step through MVVM Light messages.
 */
using DataImporterDAO;
using DICommon;
using DICommon.Helper;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace DataImporterUI
{
    /// <summary>
    /// Interaction logic for UctDashboard.xaml
    /// </summary>
    public partial class UctDashboard : UserControl
    {
        #region Properties
        /// <summary>
        /// The import shown here; its ImportID is the key for every database call in this control.
        /// The start paths and every refresh replace the whole object. After a refresh it is no
        /// longer the DataContext, because the view is bound to a separate clone.
        /// </summary>
        public DashboardViewModel dashboardViewModel;
        /// <summary>
        /// StartImport sets this to true. UpdateDataContext clears it once the serialized Start
        /// button text differs from the current one. While it is true, a refresh does not hide the
        /// loading overlay through the SelectedImportModified branch.
        /// </summary>
        public Boolean IsButtonStartPressed { get; set; }
        /// <summary>
        /// When this is true, the next refresh that finds serialized data copies both graphs' steps
        /// from the view model, and then clears the flag.
        /// </summary>
        public bool SelectedImportModified;
        #endregion

        #region Constructors
        public UctDashboard()
        {
            this.dashboardViewModel = new DashboardViewModel();

            DIUtility.InitLog4net();
            InitializeComponent();
            this.DataContext = this.dashboardViewModel;

            // On this newly created timer the removal does nothing. The pair makes sure exactly
            // one handler is attached.
            refreshTimer.Elapsed -= new ElapsedEventHandler(RefreshDashboardEvent);
            refreshTimer.Elapsed += new ElapsedEventHandler(RefreshDashboardEvent);
            // Each Start gives one Elapsed event. RefreshDashboardEvent decides whether to start
            // the timer again, so ticks never queue up behind a slow refresh.
            refreshTimer.AutoReset = false;

            DataImporterUI.ViewModels.ComboboxViewModel uctComboboxVM= new DataImporterUI.ViewModels.ComboboxViewModel(this);
            // The lists are loaded first: the combo boxes read them when the DataContext is set.
            uctComboboxVM.LoadConfigurations();
            this.uctCombobox.DataContext = uctComboboxVM;

            // Polling begins only after both DataContexts are set. If ImportID is still 0 when the
            // first tick fires, that tick does not restart the timer. Polling then stays off until
            // StartImport, or a failed start, starts it again.
            refreshTimer.Start();
        }
        #endregion

        #region Events

        /// <summary>
        /// Utility.StartService runs first. The status read from the database then chooses one of
        /// three paths. Processing or ExtractionInProgress becomes Paused. Paused becomes
        /// ExtractionInProgress, if the shared-folder check passes. Any other status goes through
        /// the start path. A DataImporterNotRunningException shows only a message box. Any other
        /// exception is also added in red to the extraction messages, logged, and followed by a UI
        /// reset and a timer restart.
        /// </summary>
        private void BtnStartImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Utility.StartService();

                // The one button toggles suspend, resume or start depending on the import status.
                int importStatus = DbAccess.GetStatusImport(this.dashboardViewModel.ImportID);
                if (importStatus == (int)DIEnum.ImportStatus.Processing || importStatus == (int)DIEnum.ImportStatus.ExtractionInProgress)
                {
                    // Suspend
                    LogManager.Info("Suspend Import ID: " + this.dashboardViewModel.ImportID, typeof(UctDashboard));
                    // The overlay stays up until UpdateDataContext sees the serialized Start
                    // button text change, which happens after the service has acted on the new
                    // status.
                    gridLoading.Visibility = Visibility.Visible;
                    labelLoading.Text = DICommon.Resources.Resource.DataImporterUI_SuspendImportText;
                    // Only the status changes here. The timer keeps running, so the next refreshes
                    // pick up the paused state.
                    DbAccess.UpdateImportStatus(this.dashboardViewModel.ImportID, (int)DIEnum.ImportStatus.Paused);
                }
                else if (importStatus == (int)DIEnum.ImportStatus.Paused)
                {
                    // Resume
                    LogManager.Info("Resume Import ID: " + this.dashboardViewModel.ImportID, typeof(UctDashboard));
                    Configuration configuration = DbAccess.GetConfigurationByImportID(this.dashboardViewModel.ImportID);
                    // With no configuration for this import, the click does nothing and shows no
                    // message.
                    if (configuration != null)
                    {
                        int configurationType = configuration.ConfigType;
                        bool canStartConfiguration = true;
                        // Only LAN and FILESYSTEM configurations go through the shared-folder
                        // check. Every other type may resume without it.
                        if (configurationType == (int)DIEnum.ConfigurationsType.LAN || configurationType == (int)DIEnum.ConfigurationsType.FILESYSTEM)
                        {
                            canStartConfiguration = Utility.CanStartConfiguration(configuration);
                        }

                        if (canStartConfiguration)
                        {
                            gridLoading.Visibility = Visibility.Visible;
                            labelLoading.Text = DICommon.Resources.Resource.DataImporterUI_ResumeImportText;
                            // Resume writes ExtractionInProgress directly instead of calling
                            // StartImport. The start date, the flags and the serialized view model
                            // are left as they are.
                            DbAccess.UpdateImportStatus(this.dashboardViewModel.ImportID, (int)DIEnum.ImportStatus.ExtractionInProgress);
                        }
                        else
                        {
                            MessageBox.Show(DICommon.Resources.Resource.DataImporterError_StartImportWithSameSharedFolder, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Stop);
                        }
                        
                    }
                }
                else // Start
                {
                    Configuration configuration = DbAccess.GetConfigurationByImportID(this.dashboardViewModel.ImportID);
                    if (configuration != null)
                    {
                        int configurationType = configuration.ConfigType;
                        bool canStartConfiguration = true;
                        if (configurationType == (int)DIEnum.ConfigurationsType.LAN || configurationType == (int)DIEnum.ConfigurationsType.FILESYSTEM)
                        {
                            canStartConfiguration = Utility.CanStartConfiguration(configuration);
                        }

                        if (canStartConfiguration)
                        {
                            // The timer is stopped so that no new tick replaces dashboardViewModel
                            // while it is rebuilt below. StartImport restarts it on success, and
                            // the catch block restarts it on failure.
                            this.refreshTimer.Stop();
                            // This stays null when a non-FOLDER import already has a start date,
                            // and StartImport passes that null on to UpdateImportDatesAndStatus.
                            string importStartDate = null;
                            // Each FOLDER start gets a fresh view model that keeps only ImportID
                            // and a new start date, so figures from the previous run are dropped.
                            if (configurationType == (int)DIEnum.ConfigurationsType.FOLDER)
                            {
                                int importId = this.dashboardViewModel.ImportID;

                                this.dashboardViewModel = new DashboardViewModel();
                                this.dashboardViewModel.ImportID = importId;

                                // The string form goes to the database and ImportStartDate holds
                                // the DateTime. The two separate DateTime.Now calls can differ by
                                // a few milliseconds.
                                importStartDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                this.dashboardViewModel.ImportStartDate = DateTime.Now;
                                // To avoid having statistics not updated: {4/4 Documents} & {18/6 Metadatas}
                                // Verified document and metadata = 0 should(!) be updated once import finish
                                if (DbAccess.GetImportById(this.dashboardViewModel.ImportID).ImportEndDate != null)
                                {
                                    this.dashboardViewModel.RestartImport = false;
                                }
                            }
                            else if (!this.dashboardViewModel.ImportStartDate.HasValue)
                            {
                                importStartDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                this.dashboardViewModel.ImportStartDate = DateTime.Now;
                            }

                            StartImport(importStartDate);
                        }
                        else
                        {
                            MessageBox.Show(DICommon.Resources.Resource.DataImporterError_StartImportWithSameSharedFolder, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Stop);
                        }
                    }
                }
            }
            catch (DataImporterNotRunningException dc)
            {
                // This exception only produces the message box. Nothing is logged, the UI is not
                // reset, and the timer is not restarted.
                MessageBox.Show(DIUtility.GetMessage(dc.Message), DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            catch (Exception ex)
            {
                this.dashboardViewModel.DIExtractionMessages.Add(new DIMessage(DIEnum.ReportAction.ERROR, ex.Message, "Red"));
                MessageBox.Show(DIUtility.GetMessage(ex.Message), DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Stop);
                LogManager.Error("An error occurred", typeof(UctDashboard), ex);
                // The false argument is passed through to Utility.ResetUI together with the
                // current view model.
                Utility.ResetUI(this.dashboardViewModel, false);
                // The start path stops the refresh timer; it is restarted here when the start fails.
                refreshTimer.Start();
            }
        }
        /// <summary>
        /// The steps run in order. StopImport is cleared. The status is set to ToStart with the
        /// given start date and a null end date. The view model is serialized so the refresh ticks,
        /// which read that serialized copy, begin from this state. ComboboxViewModel is told to
        /// update the selected import's name. The flags are set and polling restarts. If any step
        /// throws, the later steps are skipped and the exception reaches the caller.
        /// </summary>
        private void StartImport(string importStartDate)
        {
            try
            {
                // RESET
                this.dashboardViewModel.StopImport = false;

                gridLoading.Visibility = Visibility.Visible;
                labelLoading.Text = DICommon.Resources.Resource.DataImporterUI_StartImportText;
                
                
                DbAccess.UpdateImportDatesAndStatus(this.dashboardViewModel.ImportID, importStartDate, null, (int)DIEnum.ImportStatus.ToStart);                
                // This has to come after the view model changes made by the caller, or the first
                // refresh would load the old state back.
                DIUtility.UpdateSerializedImport(this.dashboardViewModel.ImportID, this.dashboardViewModel);

                // Only ComboboxViewModel recipients get this message. The notification text is the
                // enum name UpdateSelectedImportName.
                Messenger.Default.Send<GalaSoft.MvvmLight.Messaging.NotificationMessage, DataImporterUI.ViewModels.ComboboxViewModel>(new GalaSoft.MvvmLight.Messaging.NotificationMessage(DIEnum.NotificationType.UpdateSelectedImportName.ToString()));

                this.SelectedImportModified = true;
                this.IsButtonStartPressed = true;
                refreshTimer.Start();
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Replaces the current import with a new one for the same configuration. LAN and
        /// FILESYSTEM configurations must first pass the shared-folder check. The request is
        /// refused while any import of the configuration is still active. Any failure, including a
        /// rethrow from AddAndStartNewImport, is logged and shown as one generic message.
        /// </summary>
        private void BtnStartNewImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Configuration config = DbAccess.GetConfigurationByImportID(this.dashboardViewModel.ImportID);

                if (config != null)
                {
                    if (config.ConfigType == (int)DIEnum.ConfigurationsType.LAN || config.ConfigType == (int)DIEnum.ConfigurationsType.FILESYSTEM)
                    {
                        bool canStartConfiguration = Utility.CanStartConfiguration(config);
                        if (!canStartConfiguration)
                        {
                            MessageBox.Show(DICommon.Resources.Resource.DataImporterError_StartImportWithSameSharedFolder, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Stop);
                            return;
                        }
                    }

                    List<Import> imports = DbAccess.GetImportsByConfig(config.ConfigID, Utility.MySqlConnectionInstance);
                    // An import counts as active unless its status is ImportSuccesful or
                    // CancelImportError. The displayed import is part of this list, so it must
                    // itself be finished or cancelled with an error. For example, statuses
                    // {ImportSuccesful, Paused} block the request because of the Paused one.
                    Import activeImport = imports.Where(import => import.ImportStatus != (int)DIEnum.ImportStatus.ImportSuccesful && import.ImportStatus != (int)DIEnum.ImportStatus.CancelImportError).FirstOrDefault();
                    if (activeImport != null)
                    {
                        // The name shown comes from the combo box items, not from the database. If
                        // no item has the active ImportID, a null name is passed to the format.
                        var import = this.uctCombobox?.ComboImports?.ItemsSource.Cast<DataImporterDAO.Import>().Select(item => item).ToList().Where(imp => imp.ImportID == activeImport?.ImportID).FirstOrDefault();

                        MessageBox.Show(string.Format(DICommon.Resources.Resource.DataImporterUI_ActifImportMsgBoxInformation, import?.ImportName), DICommon.Resources.Resource.DataImporter_MessageBoxTitleInformation, MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    AddAndStartNewImport(config);
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("An error occurred", typeof(UctDashboard), ex);
                MessageBox.Show(DICommon.Resources.Resource.DataImporterUI_ErrorStartNewImport, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        #endregion

        #region Methods & Functions

        

        /// <summary>
        /// Runs only when the current import still exists in the database. Inside one MySQL
        /// transaction it adds an import for the configuration, seeds categories and metadata
        /// according to the configuration type, and deletes the old import if it ended in
        /// CancelImportError. After the commit it switches the dashboard to the new import, asks
        /// the combo box to reload its list, disposes the old import and starts the new one. Errors
        /// are logged and rethrown.
        /// </summary>
        private void AddAndStartNewImport(Configuration configuration)
        {
            try
            {
                Import oldImport = DbAccess.GetImportById(this.dashboardViewModel.ImportID);
                if (oldImport != null)
                {
                    LogManager.Debug(string.Format("Start adding new import for configuration {0}", configuration.ConfigName), typeof(UctDashboard));
                    
                    // Begin a MySQL transaction to be able to erase everything in case of failure
                    MySql.Data.MySqlClient.MySqlTransaction transaction = Utility.MySqlConnectionInstance.BeginTransaction();
                    // This is declared outside the try block because its ImportID is still needed
                    // after the commit.
                    Import newImport = null;
                    try
                    {
                        // Add the new import to the database
                        newImport = Utility.AddImport(configuration);

                        // Only copy categories and metadatas for LAN configurations
                        if (configuration.ConfigType == (int)DIEnum.ConfigurationsType.LAN)
                        {
                            // LAN imports copy their category and metadata mapping from the import
                            // being replaced, whose ImportID is still the current one here.
                            AddImportFcAndMetadatas(this.dashboardViewModel.ImportID, newImport.ImportID);
                        }
                        if (configuration.ConfigType == (int)DIEnum.ConfigurationsType.FILESYSTEM)
                        {
                            AddImportFcAndMetadatasForFolderToQueue(newImport.ImportID);
                        }
                        if (configuration.ConfigType == (int)DIEnum.ConfigurationsType.SYNCHRONIZATION)
                        {
                            AddImportFcAndMetadatasForSynchronization(newImport.ImportID);
                        }
                        // Upload and download types are compared with DIEnum constants, not with
                        // the ConfigurationsType enum, and MainScreenViewModel seeds them.
                        if (configuration.ConfigType == DIEnum.CONFIGTYPE_UPLOAD || configuration.ConfigType == DIEnum.CONFIGTYPE_DOWNLOAD)
                        {
                            ViewModels.Wizard.MainScreenViewModel.AddImportFcAndMetadatas(configuration.ConfigType, newImport.ImportID, null);
                        }

                        // The old import is removed only when it was cancelled with an error. Any
                        // other old import stays in the database.
                        if (oldImport.ImportStatus == (int)DIEnum.ImportStatus.CancelImportError)
                        {
                            // Delete old import
                            DbAccess.DeleteImport(this.dashboardViewModel.ImportID);
                        }

                        // Transaction complete : commit
                        transaction.Commit();
                    }
                    catch
                    {
                        // Rollback if any error
                        transaction.Rollback();
                        // The rethrow lets the outer catch log the configuration name before the
                        // click handler shows its message.
                        throw;
                    }

                    // The new view model carries only the new ImportID. Nothing from the replaced
                    // import's figures is carried over.
                    this.dashboardViewModel = new DashboardViewModel();
                    this.dashboardViewModel.ImportID = newImport.ImportID;
                    Messenger.Default.Send<GalaSoft.MvvmLight.Messaging.NotificationMessage, DataImporterUI.ViewModels.ComboboxViewModel>(new GalaSoft.MvvmLight.Messaging.NotificationMessage(DIEnum.NotificationType.UpdateImportList.ToString()));
                    oldImport.Dispose();

                    // A replacement import always gets a fresh start date, unlike the non-FOLDER
                    // path in BtnStartImport_Click.
                    string importStartDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    this.dashboardViewModel.ImportStartDate = DateTime.Now;
                    StartImport(importStartDate);
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(string.Format("Error adding new import for configuration {0}", configuration.ConfigName), typeof(UctDashboard), ex);
                throw;
            }
        }

        /// <summary>
        /// Rebuilds a LAN mapping for newImportId from copyFromImportId. The indexing category
        /// reuses the IdDMS of the first category the query returns, so the source import needs at
        /// least one. The document category gets a new GUID, and the two are mapped. Metadata is
        /// read ordered by Id and taken in pairs: the even index is indexing-side, the odd one is
        /// document-side. For example, Ids 5,6,7,8 give the pairs (5,6) and (7,8), so two mappings.
        /// The list must hold an even count.
        /// </summary>
        private void AddImportFcAndMetadatas(int copyFromImportId, int newImportId)
        {
            try
            {
                int fcIndexing = DbAccess.InsertFilingCategory(DbAccess.GetFilingCategories(copyFromImportId, Utility.MySqlConnectionInstance)[0].IdDMS, newImportId, Utility.MySqlConnectionInstance);
                int fcDocument = DbAccess.InsertFilingCategory(Guid.NewGuid().ToString(), newImportId, Utility.MySqlConnectionInstance);
                DbAccess.InsertMappingFilingCategory(fcDocument, fcIndexing, Utility.MySqlConnectionInstance);

                List<Metadata> metadatas = DbAccess.GetAllMetadatas(copyFromImportId, Utility.MySqlConnectionInstance).OrderBy(m => m.Id).ToList();
                for (int i = 0; i < metadatas.Count; i += 2)
                {
                    // The indexing side keeps only IdDMS and gets an empty XPath. The XPath and
                    // the settings type are copied only for the document side.
                    int mdIndexing = DbAccess.InsertMetadata(metadatas[i].IdDMS, fcIndexing.ToString(), isMandatory: null, metadataXPath: "", newImportId, Utility.MySqlConnectionInstance);
                    int mdDocument = DbAccess.InsertMetadata(metadatas[i + 1].IdDMS, fcDocument.ToString(), isMandatory: null, metadatas[i + 1].MetadataXPath, newImportId, Utility.MySqlConnectionInstance, metadatas[i + 1].MetadataSettings?.Type);

                    // Settings rows are copied only when the document metadata has settings that
                    // IsNullOrEmpty does not report as empty.
                    if (metadatas[i + 1].MetadataSettings != null && !metadatas[i + 1].MetadataSettings.IsNullOrEmpty())
                    {
                        DbAccess.InsertMetadataSettings(mdDocument, metadatas[i + 1].MetadataSettings.DateFormat, metadatas[i + 1].MetadataSettings.DecimalSeparator, metadatas[i + 1].MetadataSettings.GroupNumeric, Utility.MySqlConnectionInstance);
                    }

                    DbAccess.InsertMappingMetadata(mdIndexing, mdDocument, Utility.MySqlConnectionInstance);
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(string.Format("Error adding filing categories and metadatas for import {0}", newImportId), typeof(UctDashboard), ex);
                throw;
            }
        }

        /// <summary>
        /// Seeds a fixed structure for FILESYSTEM imports. It creates an indexing category named by
        /// a random GUID and a document category named FilingToQueue, then one mapped metadata
        /// pair: a random-GUID indexing metadata and a Login document metadata with a null XPath.
        /// </summary>
        private void AddImportFcAndMetadatasForFolderToQueue(int newImportId)
        {
            try
            {
                int fcIndexing = DbAccess.InsertFilingCategory(Guid.NewGuid().ToString(), newImportId, Utility.MySqlConnectionInstance);
                int fcDocument = DbAccess.InsertFilingCategory("FilingToQueue", newImportId, Utility.MySqlConnectionInstance);
                DbAccess.InsertMappingFilingCategory(fcDocument, fcIndexing, Utility.MySqlConnectionInstance);

                int mdIndexing = DbAccess.InsertMetadata(Guid.NewGuid().ToString(), fcIndexing.ToString(), isMandatory: null, metadataXPath: "", newImportId, Utility.MySqlConnectionInstance);
                int mdDocument = DbAccess.InsertMetadata("Login", fcDocument.ToString(), isMandatory: null, metadataXPath: null, newImportId, Utility.MySqlConnectionInstance);

                DbAccess.InsertMappingMetadata(mdIndexing, mdDocument, Utility.MySqlConnectionInstance);
            }
            catch (Exception ex)
            {
                LogManager.Error(string.Format("Error adding filing categories and metadatas for import {0}", newImportId), typeof(UctDashboard), ex);
                throw;
            }
        }

        /// <summary>
        /// Seeds the same fixed structure as the folder-to-queue case. The document category is
        /// named Synchronization and the document metadata is named Type.
        /// </summary>
        private void AddImportFcAndMetadatasForSynchronization(int newImportId)
        {
            try
            {
                int fcIndexing = DbAccess.InsertFilingCategory(Guid.NewGuid().ToString(), newImportId, Utility.MySqlConnectionInstance);
                int fcDocument = DbAccess.InsertFilingCategory("Synchronization", newImportId, Utility.MySqlConnectionInstance);
                DbAccess.InsertMappingFilingCategory(fcDocument, fcIndexing, Utility.MySqlConnectionInstance);

                int mdIndexing = DbAccess.InsertMetadata(Guid.NewGuid().ToString(), fcIndexing.ToString(), isMandatory: null, metadataXPath: "", newImportId, Utility.MySqlConnectionInstance);
                int mdDocument = DbAccess.InsertMetadata("Type", fcDocument.ToString(), isMandatory: null, metadataXPath: null, newImportId, Utility.MySqlConnectionInstance);

                DbAccess.InsertMappingMetadata(mdIndexing, mdDocument, Utility.MySqlConnectionInstance);
            }
            catch (Exception ex)
            {
                LogManager.Error(string.Format("Error adding filing categories and metadatas for import {0}", newImportId), typeof(UctDashboard), ex);
                throw;
            }
        }

        /// <summary>
        /// Utility.StartService runs before the confirmation dialog. On Yes, only the status
        /// ToCancel is written and the overlay is shown. If the import later reaches
        /// CancelImportError, the refresh loop reads that status and stops polling.
        /// </summary>
        private void BtnStopImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Utility.StartService();

                LogManager.Debug("Stop Import", typeof(UctDashboard));
                if (MessageBox.Show(DICommon.Resources.Resource.DataImporterUI_StopImportMsgBoxQuestion, DICommon.Resources.Resource.DataImporterUI_MessageBoxTitleConfirmation, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    DbAccess.UpdateImportStatus(this.dashboardViewModel.ImportID, (int)DIEnum.ImportStatus.ToCancel);
                    gridLoading.Visibility = Visibility.Visible;
                    labelLoading.Text = DICommon.Resources.Resource.DataImporterUI_StopImportText;
                }
                LogManager.Debug("End StopImport", typeof(UctDashboard));
            }
            catch (Exception ex)
            {
                MessageBox.Show(DIUtility.GetMessage(ex.Message), DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Stop);
                LogManager.Error("Error when stopping import", typeof(UctDashboard), ex);
            }
        }
        /// <summary>
        /// Keeps a single details window on MainWindow. A new one is created only when none exists
        /// or the stored one is hidden, and only for a non-zero ImportID. Whatever window is stored
        /// afterwards is restored from minimized and activated.
        /// </summary>
        private void ButtonDetails_Click(object sender, RoutedEventArgs e)
        {

            if (((MainWindow)Application.Current.MainWindow).DetailsWindow == null || !((MainWindow)Application.Current.MainWindow).DetailsWindow.IsVisible)
            {
                if (this.dashboardViewModel.ImportID != 0)
                {
                    ((MainWindow)Application.Current.MainWindow).DetailsWindow = new Windows.ImportDetailsWindow(this.dashboardViewModel.ImportID);
                    ((MainWindow)Application.Current.MainWindow).DetailsWindow.Show();
                }
                else
                {
                    MessageBox.Show(DICommon.Resources.Resource.DataImporterUI_SelectImportMessage, DICommon.Resources.Resource.DataImporter_MessageBoxTitleInformation, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            if (((MainWindow)Application.Current.MainWindow).DetailsWindow != null)
            {
                if (((MainWindow)Application.Current.MainWindow).DetailsWindow.WindowState == WindowState.Minimized)
                {
                    ((MainWindow)Application.Current.MainWindow).DetailsWindow.WindowState = WindowState.Normal;
                }
                ((MainWindow)Application.Current.MainWindow).DetailsWindow.Activate();
            }
        }

        /// <summary>
        /// 1000 ms interval. With no SynchronizingObject set, System.Timers.Timer raises Elapsed on
        /// a thread-pool thread, which is why every UI change below goes through the Dispatcher.
        /// </summary>
        public System.Timers.Timer refreshTimer = new System.Timers.Timer(1000);

        /// <summary>
        /// Runs off the UI thread. The timer is started again only when the guard passes and the
        /// import status is neither ImportSuccesful nor CancelImportError, so statuses such as
        /// Paused or ToCancel keep the polling going. On success it updates the combo box name,
        /// refreshes once more so the final figures are shown, hides the overlay and lets polling
        /// end.
        /// </summary>
        private void RefreshDashboardEvent(Object source, ElapsedEventArgs e)
        {
            refreshTimer.Stop();

            // Tags the log entries with this thread-pool thread's id, since each tick can run on a
            // different thread.
            LogManager.SetThreadContextId(Thread.CurrentThread.ManagedThreadId);
            LogManager.Debug("Start Refresh Dashboard Event", typeof(UctDashboard));

            // If the guard fails, for example with no Application during shutdown or an ImportID
            // of 0, the timer stays stopped.
            if (this.dashboardViewModel != null && dashboardViewModel.ImportID != 0 && Environment.UserInteractive && Application.Current != null)
            {
                UpdateDataContext();
                // This database read runs on the timer thread, outside the Dispatcher call.
                Import currentImport = DbAccess.GetImportById(this.dashboardViewModel.ImportID);
                if (currentImport.ImportStatus == (int)DIEnum.ImportStatus.ImportSuccesful)
                {
                    Messenger.Default.Send<GalaSoft.MvvmLight.Messaging.NotificationMessage, DataImporterUI.ViewModels.ComboboxViewModel>(new GalaSoft.MvvmLight.Messaging.NotificationMessage(DIEnum.NotificationType.UpdateSelectedImportName.ToString()));
                    UpdateDataContext();
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                        delegate
                        {
                            this.gridLoading.Visibility = Visibility.Collapsed;
                        }
                    ));
                }
                else if (currentImport.ImportStatus != (int)DIEnum.ImportStatus.CancelImportError)
                {
                    refreshTimer.Start();
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread through Dispatcher.Invoke, blocking the timer thread
        /// until it finishes. It loads the serialized view model for ImportID and does nothing when
        /// there is none. dashboardViewModel becomes one clone and DataContext a second, separate
        /// clone, after which the loaded instance is disposed.
        /// </summary>
        private void UpdateDataContext()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
          delegate
          {
              DashboardViewModel dashbord = DIUtility.GetSerializedImport(this.dashboardViewModel.ImportID);

              if (dashbord != null)
              {
                  // A change in the Start button text is the signal that the service has acted on
                  // the last button press. That change hides the overlay and clears
                  // IsButtonStartPressed.
                  if (dashbord.BtnStartImportContent != this.dashboardViewModel.BtnStartImportContent)
                  {
                      this.gridLoading.Visibility = Visibility.Collapsed;
                      this.IsButtonStartPressed = false;
                  }

                  // Clone Dashboard to new instance that will be deserialized
                  this.dashboardViewModel = dashbord.Clone() as DashboardViewModel;

                  if (this.SelectedImportModified && !this.IsButtonStartPressed)
                  {
                      // Traced: with SelectedImportModified true, the steps are set to 100000
                      // here, and the check below, which is also true through that flag,
                      // immediately sets them to ExtractionStep and ImportStep.
                      this.ExtractionGraph.LabelsStep = 100000;
                      this.ExtractionGraph.TicksStep = 100000;
                      this.ImportGraph.LabelsStep = 100000;
                      this.ImportGraph.TicksStep = 100000;

                      this.gridLoading.Visibility = Visibility.Collapsed;
                  }

                  this.DataContext = dashbord.Clone();

                  // Steps are also copied whenever either graph's LabelsStep differs from the view
                  // model. For example, a LabelsStep of 10 against an ExtractionStep of 20 resets
                  // both graphs.
                  if (this.SelectedImportModified || this.ExtractionGraph.LabelsStep != this?.dashboardViewModel?.ExtractionStep || this.ImportGraph.LabelsStep != this?.dashboardViewModel?.ImportStep)
                  {
                      this.ExtractionGraph.LabelsStep = this.dashboardViewModel.ExtractionStep;
                      this.ExtractionGraph.TicksStep = this.dashboardViewModel.ExtractionStep;
                      this.ImportGraph.LabelsStep = this.dashboardViewModel.ImportStep;
                      this.ImportGraph.TicksStep = this.dashboardViewModel.ImportStep;
                  }

                  // The flag is cleared only on a refresh that found serialized data, so a refresh
                  // that loads nothing leaves it set for the next one.
                  this.SelectedImportModified = false;
                  dashbord.Dispose();
              }
          }
      ));
        }

#region Form Events
        /// <summary>
        /// Runs only when the configuration list has been loaded and is empty; a null list does
        /// nothing. After the message it navigates the main frame to the configuration page and
        /// updates the left menu layout to match.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //Start Wizard
            if (DataImporterUI.ViewModels.ComboboxViewModel.ConfigurationsList != null && DataImporterUI.ViewModels.ComboboxViewModel.ConfigurationsList.Count == 0)
            {
                MessageBox.Show(DICommon.Resources.Resource.DataImporterUI_NoImports, DICommon.Resources.Resource.DataImporterUI_Wizard_Information, MessageBoxButton.OK, MessageBoxImage.Information);
                ((MainWindow)Application.Current.MainWindow).mainFrame.NavigationService.Navigate(new Uri("Views/Pages/Configuration.xaml", UriKind.RelativeOrAbsolute));
                ((MainWindow)Application.Current.MainWindow).leftmenuViewModel.DoUpdateConfigurationLayoutCommand("Views/Pages/Configuration.xaml");
            }
        }
#endregion
        #endregion
    }

    /// <summary>
    /// BtnStartImport_Click catches this type on its own and only shows its message, without the
    /// logging and UI reset used for other exceptions.
    /// </summary>
    public class DataImporterNotRunningException : Exception
    {
        public DataImporterNotRunningException(string message) : base(message)
        {
        }
    }
}
