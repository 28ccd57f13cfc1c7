/*
 * Runs one saved import inside the service. StartImport reads the serialized dashboard state,
 * marks the import RUNNING and waits for its configuration. It then picks an extracter and
 * importer pair by configuration type and starts three tasks that share one DashboardViewModel.
 * Extraction and import are tied to TokenSource, while a serializer tied to SerializerTokenSource
 * polls the database status every second and writes the view model back. When extraction and
 * import have both ended, StopImport cancels the serializer, which resets the UI state and exits.
 * Failures are retried with 30-second pauses, logged, and shown in a message box only in an
 * interactive session.
 */
using DataImporterDAO;
using DICommon;
using DICommon.Helper;
using DIExtraction;
using DIExtraction.GedFolderToQueue;
using DIExtraction.Download;
using DIExtraction.Synchronization;
using DIExtraction.Upload;
using DIImport;
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static DataImporterDAO.DIEnum;
using Resources = DICommon.Resources;

namespace DataImporterService
{
    /// <summary>
    /// Class manage import tasks
    /// </summary>
    public class DataImporterProcess
    {
        /// <summary>
        /// A successful start returns right after launching the tasks and does not wait for them.
        /// Each failed start attempt is retried after 30 s. The outer catch reports the final
        /// failure and stops the import.
        /// </summary>
        public static void StartImport(int importId)
        {
            LogManager.SetThreadContextId(Thread.CurrentThread.ManagedThreadId);

            DashboardViewModel dashboardVM = DIUtility.GetSerializedImport(importId);

            // With no saved dashboard for this ID, nothing is started or logged.
            if (null != dashboardVM)
            {
                int nbAttempts = 0;
                bool isStart = true;

                try
                {
                    while (isStart)
                    {
                        try
                        {
                            LogManager.Info($"Start Import ID: {importId}", typeof(DataImporterProcess));

                            // The import is marked RUNNING on every attempt, before its
                            // configuration is known.
                            DbAccess.UpdateImportStatus(importId, (int)ImportStatus.RUNNING);
                            // The run flags of the previous run are cleared; a pass prepared by
                            // "classify again" (SkipExtraction) has its extraction ended and its
                            // import started, as the skipped extraction would leave them.
                            dashboardVM.EndExtraction = dashboardVM.StartImport = dashboardVM.SkipExtraction;
                            // EndImport and ImportFinished are cleared on every pass, even when
                            // extraction is skipped.
                            dashboardVM.EndImport = dashboardVM.ImportFinished = false;
                            dashboardVM.BtnStopImportEnable = true;
                            dashboardVM.LabelTimeVisibility = Visibility.Visible;
                            dashboardVM.BtnStartImportTooltip = Resources.Resource.DataImporterUI_ButtonSuspendTooltip;
                            dashboardVM.BtnStartImportContent = Resources.Resource.DataImporterUI_ButtonSuspendContent;

                            // This is saved before the configuration is read, so the cleared flags
                            // and the suspend button text persist even if the start fails later.
                            DIUtility.UpdateSerializedImport(dashboardVM.ImportID, dashboardVM);


                            dashboardVM.DIExtractionMessages.Add(new DIMessage(ReportAction.LOG, string.Format(Resources.Resource.DataImporterUI_Message_LoadingConfigFile, DIConst.ConfigFile), "Black"));

                            Configuration config = new Configuration();
                            // The test reads 60, 59, ..., 0 before failing at -1, which allows up
                            // to 61 lookups. Each failed lookup is followed by 30 s, including the
                            // last, so the wait can reach about 30 minutes.
                            int nbRetries = 60;
                            while (config.ConfigID == 0 && (nbRetries-- >= 0))
                            {
                                config = DbAccess.GetConfigurationByImportID(dashboardVM.ImportID);

                                if (config.ConfigID == 0)
                                {
                                    LogManager.Error($"Error getting configuration for import with ID: {importId} (nbTriesLeft = {nbRetries})", typeof(DataImporterProcess));
                                    Thread.Sleep(30 * 1000);
                                }
                            }

                            if (config.ConfigID != 0)
                            {
                                // The tasks use the view model from this second read, not
                                // dashboardVM. The outer catch below stops dashboardVM.
                                DashboardViewModel currentDashboard = DIUtility.GetSerializedImport(importId);
                                // New token sources are made on each start, so a cancellation from
                                // an earlier run does not reach these tasks.
                                currentDashboard.TokenSource = new CancellationTokenSource();
                                currentDashboard.SerializerTokenSource = new CancellationTokenSource();

                                DataExtracter dataExtracter = null;
                                DataImporter dataImporter = null;

                                switch (config.ConfigType)
                                {
                                    case DIEnum.CONFIGTYPE_MIROVEL:
                                        dataExtracter = new MirovelDataExtracter();
                                        dataImporter = new MirovelDataImporter(config);
                                        break;
                                    case DIEnum.CONFIGTYPE_GENERIC:
                                        dataExtracter = new GenericDataExtracter();
                                        dataImporter = new GenericDataImporter(config);
                                        break;
                                    case DIEnum.CONFIGTYPE_FOLDERTOQUEUE:
                                        dataExtracter = new FolderToQueueDataExtracter();
                                        dataImporter = new FolderToQueueDataImporter(config);
                                        break;
                                    case DIEnum.CONFIGTYPE_UPLOAD:
                                        dataExtracter = new UploadDataExtracter(false);
                                        dataImporter = new UploadDataImporter(config, true, true);
                                        break;
                                    case DIEnum.CONFIGTYPE_DOWNLOAD:
                                        dataExtracter = new DownloadDataExtracter(false);
                                        dataImporter = new DownloadDataImporter(config, true, true);
                                        break;
                                    case DIEnum.CONFIGTYPE_SYNCHRONIZATION:
                                        dataExtracter = new SynchronizationDataExtracter();
                                        dataImporter = new SynchronizationDataImporter(config);
                                        break;

                                }

                                // Passing TokenSource.Token means a task that has not started by
                                // the time that source is cancelled never runs.
                                currentDashboard.ExtractionTask = Task.Factory.StartNew(() => ExtractionTask(dataExtracter, config, currentDashboard), currentDashboard.TokenSource.Token);
                                currentDashboard.ImportTask = Task.Factory.StartNew(() => ImportTask(dataImporter, DIConfig.DIConfigInstance, currentDashboard), currentDashboard.TokenSource.Token);
                                // The serializer has its own token source, so StopImport can end
                                // it apart from extraction and import.
                                currentDashboard.SerializerTask = Task.Factory.StartNew(() => SerializerTask(currentDashboard), currentDashboard.SerializerTokenSource.Token);

                                Task[] tasks = new Task[] { currentDashboard.ImportTask, currentDashboard.ExtractionTask };

                                // The continuation runs once both tasks have finished, whether
                                // normally or by fault. Because it also takes TokenSource.Token,
                                // cancelling that source first skips this StopImport.
                                Task.Factory.ContinueWhenAll(tasks, results =>
                                {
                                    StopImport(currentDashboard);
                                }, currentDashboard.TokenSource.Token);

                                // Leaving the retry loop here does not wait for the tasks to
                                // finish.
                                isStart = false;
                            }
                            else
                            {
                                // No configuration after every lookup: the start fails.
                                throw new Exception($"No configuration for import with ID: {importId}");
                            }
                        }
                        catch (Exception ex)
                        {
                            // The test reads 0 through 9 on the first ten failures, and each is
                            // retried after 30 s. The eleventh failure reads 10 and rethrows to
                            // the outer catch.
                            if(nbAttempts++ >= 10)
                            {
                                throw ex;
                            }
                            else
                            {
                                // The wait comes before the log line, so each error is logged 30 s
                                // after it happened.
                                Thread.Sleep(30 * 1000);

                                LogManager.Error($"Error starting import with ID: {importId} (nbAttempts = {nbAttempts})", typeof(DataImporterProcess), ex);
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // The type is compared exactly, so only an OperationCanceledException itself
                    // gets this line, not a derived type such as TaskCanceledException.
                    if (ex.GetType() == typeof(OperationCanceledException))
                    {
                        LogManager.Error($"Import with ID {importId} was canceled ", typeof(DataImporterProcess), ex);
                    }

                    dashboardVM.DIExtractionMessages.Add(new DIMessage(ReportAction.LOG, ex.Message, "Red"));

                    // The message box is shown only in an interactive session. A service run only
                    // logs.
                    if (Environment.UserInteractive)
                    {
                        MessageBox.Show(DIUtility.GetMessage(ex.Message),
                                                          Resources.Resource.DataImporterUI_Error,
                                                          MessageBoxButton.OK,
                                                          MessageBoxImage.Hand);
                    }

                    LogManager.Error("An error occurred", typeof(DataImporterProcess), ex);

                    StopImport(dashboardVM);
                }
            }
        }

        /// <summary>
        /// This does not stop extraction or import. With a serializer token it only requests
        /// cancellation, and the serializer loop then calls Utility.ResetUI and ends within about a
        /// second. A second Cancel on the same source has no further effect. Without a token, the
        /// UI state is reset here directly.
        /// </summary>
        public static void StopImport(DashboardViewModel dashboardViewModel)
        {
            LogManager.Info($"Stopping import with ID : {dashboardViewModel.ImportID}", typeof(DataImporterProcess));

            if (dashboardViewModel.SerializerTokenSource != null)
            {
                dashboardViewModel.SerializerTokenSource.Cancel();
            }
            else
            {
                Utility.ResetUI(dashboardViewModel, false);
            }
        }

        /// <summary>
        /// Import task
        /// </summary>
        private static void ImportTask(DataImporter dataImporter, DIConfig diConfig, DashboardViewModel dashboardVM)
        {
            try
            {
                // On cancellation, StopImport runs here only if extraction and import have both
                // ended. Other errors are logged and, in an interactive session, shown; the task
                // then ends normally.
                dataImporter.ImportDocuments(diConfig, dashboardVM);
            }
            catch (OperationCanceledException)
            {
                if (dashboardVM.EndExtraction && dashboardVM.EndImport)
                {
                    StopImport(dashboardVM);
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("An error occurred while importing documents", typeof(DataImporterProcess), ex);
                if (Environment.UserInteractive)
                {
                    MessageBox.Show(DIUtility.GetMessage(ex.Message),
                                          Resources.Resource.DataImporterUI_Error_Import,
                                          MessageBoxButton.OK,
                                          MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Extraction task
        /// </summary>
        private static void ExtractionTask(DataExtracter dataExtracter, Configuration configuration, DashboardViewModel dashboardVM)
        {
            // The timer and the in-progress state are set before any check, so even a skipped or
            // failing extraction shows as started.
            try
            {
                //Start extraction timer
                dashboardVM.Timer.Start();

                dashboardVM.ExtractionState = new DIMessage(ReportAction.GENERAL, Resources.Resource.DataImporterUI_Status_InProgress, "Black");

                // With SkipExtraction set, the method ends at once, after starting the timer and
                // setting the state. It holds for this pass only.
                bool skipExtraction = dashboardVM.SkipExtraction;
                dashboardVM.SkipExtraction = false;
                if (!skipExtraction)
                {
                    // The Mirovel checks run once, before the retry loop. A failure there ends
                    // extraction and stops the import without any retry.
                    if (DIEnum.CONFIGTYPE_MIROVEL == configuration.ConfigType)
                    {
                        try
                        {
                            // Filing categories and metadata are loaded from CSV into the database
                            // only when RestartImport is set.
                            if(dashboardVM.RestartImport)
                            {
                                dashboardVM.AddDIMessage(new DIMessage(ReportAction.LOG, Resources.Resource.DataImporterUI_Message_ImportFilingCategoriesAndMetadatas, "Black"));

                                DIExtraction.DataFiling.ImportFilingCategoriesAndMetadatasFromCSVFileIntoDB(dashboardVM.ImportID);
                            }

                            // If SerializedConfig is not a MirovelConfig, the cast gives null and
                            // the next access throws into the catch below.
                            MirovelConfig mirovelConfig = configuration.SerializedConfig as MirovelConfig;

                            // An empty RootPaths list is treated as a configuration error.
                            if (!mirovelConfig.RootPaths.Any())
                            {
                                throw new Exception(string.Format(Resources.Resource.DataImporter_DataExtracter_NoRootPathConfigured, String.Empty));
                            }
                        }
                        catch (Exception ex)
                        {
                            dashboardVM.AddDIMessage(new DIMessage(ReportAction.LOG, ex.Message, "Red"));
                            dashboardVM.AddDIMessage(new DIMessage(ReportAction.LOG, Resources.Resource.DataImporterUI_Message_EndExtraction, "Black"));
                            dashboardVM.EndExtraction = true;
                            dashboardVM.ExtractionState = new DIMessage(ReportAction.GENERAL, Resources.Resource.DataImporterUI_Status_Ended, "Black");

                            //FilingMetadataCheck error --> end import
                            StopImport(dashboardVM);
                            // The method returns without entering the extraction loop, with
                            // EndExtraction already set.
                            return;
                        }
                    }

                    // Logged before ExtractDocuments runs, and never for synchronization
                    // extraction (its extracter logs its own start).
                    if (!(dataExtracter is SynchronizationDataExtracter))
                    {
                        dashboardVM.AddDIMessage(new DIMessage(ReportAction.LOG, Resources.Resource.DataImporterUI_Message_StartExtraction, "Black"));
                    }

                    // The counter drops to 59 on the first failure and to 0 on the 60th, which
                    // rethrows. ExtractDocuments therefore runs at most 60 times, 30 s apart. The
                    // messages show the count before the decrement, so the first failure reports
                    // 60.
                    int nbAttempts = 60;
                    // The loop repeats while extractionPending is true. A call to
                    // ExtractDocuments that returns without throwing clears it.
                    bool extractionPending = true;
                    do
                    {
                        try
                        {
                            dataExtracter.ExtractDocuments(configuration, dashboardVM);
                            extractionPending = false;
                        }
                        catch (Exception ex)
                        {
                            // SuspendOrStopTreatement runs on every failed attempt, before the log
                            // lines and the wait.
                            dashboardVM.SuspendOrStopTreatement();

                            dashboardVM.AddDIMessage(new DIMessage(ReportAction.LOG, string.Format("Error while extracting documents, start new extraction in 30sec (nb tries left = {0})", nbAttempts), "Red"));

                            LogManager.Info($"Error while extracting documents (nb tries left = {nbAttempts}) - (ConfigID={configuration?.ConfigID}, ConfigName={configuration?.ConfigName})", typeof(DataImporterProcess));

                            if ((--nbAttempts) <= 0)
                            {
                                // The last exception goes to the outer handlers: an
                                // OperationCanceledException to the first, any other exception to
                                // the second.
                                throw ex;
                            }
                            else
                            {
                                Thread.Sleep(30 * 1000);
                            }
                        }
                    } while (extractionPending);
                }
            }
            catch (OperationCanceledException ocex)
            {
                // EndExtraction is set just before the final test, so whether StopImport runs here
                // depends on EndImport alone.
                LogManager.Info("Extraction is canceled", typeof(DataImporterProcess));

                dashboardVM.AddDIMessage(new DIMessage(ReportAction.LOG, ocex.Message, "Red"));
                dashboardVM.AddDIMessage(new DIMessage(ReportAction.LOG, Resources.Resource.DataImporterUI_Message_EndExtraction, "Black"));

                dashboardVM.EndExtraction = true;
                dashboardVM.ExtractionState = new DIMessage(ReportAction.GENERAL, Resources.Resource.DataImporterUI_Status_Ended, "Black");

                if (dashboardVM.EndExtraction && dashboardVM.EndImport)
                {
                    StopImport(dashboardVM);
                }
            }
            catch (Exception ex)
            {
                // Unlike the cancellation path, this one never calls StopImport itself.
                dashboardVM.AddDIMessage(new DIMessage(ReportAction.LOG, ex.Message, "Red"));
                dashboardVM.AddDIMessage(new DIMessage(ReportAction.LOG, Resources.Resource.DataImporterUI_Message_EndExtraction, "Black"));

                dashboardVM.EndExtraction = true;
                dashboardVM.ExtractionState = new DIMessage(ReportAction.GENERAL, Resources.Resource.DataImporterUI_Status_Ended, "Black");

                LogManager.Error($"An error occurred while extracting documents (ConfigID={configuration?.ConfigID}, ConfigName={configuration?.ConfigName})", typeof(DataImporterProcess), ex);

                if (Environment.UserInteractive)
                {
                    MessageBox.Show(DIUtility.GetMessage(ex.Message),
                                          Resources.Resource.DataImporterUI_Error_Extraction,
                                          MessageBoxButton.OK,
                                          MessageBoxImage.Hand);
                }
            }
        }

        private static void SerializerTask(DashboardViewModel dashboardViewModel)
        {
            // The loop runs once a second until its token source is cancelled or another error
            // occurs.
            LogManager.SetThreadContextId(Thread.CurrentThread.ManagedThreadId);

            try
            {
                while (true)
                {
                    //check db only, reduce application speed
                    int importStatus = DbAccess.GetStatusImport(dashboardViewModel.ImportID);

                    DbAccess.GetConfigurationByImportID(dashboardViewModel.ImportID);

                    // Cancellation is found by polling, so StopImport takes effect within about
                    // one second. The throw is caught below as the normal exit, after ResetUI has
                    // run.
                    if (dashboardViewModel.SerializerTokenSource.IsCancellationRequested)
                    {
                        Utility.ResetUI(dashboardViewModel, false);

                        throw new OperationCanceledException(Resources.Resource.DataImporter_OperationCanceledException, dashboardViewModel.SerializerTokenSource.Token);
                    }
                    else if (importStatus == (int)ImportStatus.STOPPED)
                    {
                        LogManager.Debug($"Import with ID : {dashboardViewModel.ImportID} is stopped ", typeof(DataImporterProcess));
                        // STOPPED is seen on every poll while it lasts. Until extraction and
                        // import have both ended, only the flag is set.
                        dashboardViewModel.StopImport = true;

                        if (dashboardViewModel.EndExtraction && dashboardViewModel.EndImport)
                        {
                            StopImport(dashboardViewModel);
                        }
                    }
                    else if (importStatus == (int)ImportStatus.SUSPENDED)
                    {
                        LogManager.Debug($"Import with ID : {dashboardViewModel.ImportID} is suspended ", typeof(DataImporterProcess));
                        // SUSPENDED and RESUMED only toggle SuspendImport. Any other status
                        // changes no flag.
                        dashboardViewModel.SuspendImport = true;
                    }
                    else if (importStatus == (int)ImportStatus.RESUMED)
                    {
                        LogManager.Debug($"Import with ID : {dashboardViewModel.ImportID} is resumed ", typeof(DataImporterProcess));
                        dashboardViewModel.SuspendImport = false;
                    }

                    LogManager.Debug($"serialization of import with ID : {dashboardViewModel.ImportID}", typeof(DataImporterProcess));
                    // An ImportID of 0 is never written back.
                    if (dashboardViewModel.ImportID != 0)
                    {
                        DIUtility.UpdateSerializedImport(dashboardViewModel.ImportID, dashboardViewModel);
                    }

                    Thread.Sleep(1000);
                }
            }
            catch (OperationCanceledException)
            {
                LogManager.Debug($"Serializer task is canceled", typeof(DataImporterProcess));
            }
            catch (Exception ex)
            {
                // After any other error the loop ends for good, and the status is no longer polled
                // or the view model saved.
                LogManager.Error($"Error when serializing dashboardVM with id: {dashboardViewModel.ImportID}", typeof(DataImporterProcess), ex);
            }
        }
    }
}
