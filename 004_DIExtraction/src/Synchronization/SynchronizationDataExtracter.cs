/*
 * Runs a synchronization on a background task as a download extraction followed by an upload
 * extraction, either once or repeatedly on a timer. ExtractDocuments stores the dashboard and the
 * cast configuration. The task then builds one DownloadDataExtracter and one UploadDataExtracter
 * from the same synchronization settings and reuses both on every pass. The two halves hand over
 * through dashboard flags: EndExtraction marks a finished half, and the upload half waits until
 * StartSynchronizationUploadExtraction is set. SuspendOrStopTreatement is polled between steps and
 * inside every wait, and an OperationCanceledException ends the task through the outer catch.
 */
using DataImporterDAO;
using System;
using DICommon;
using DIExtraction.Download;
using DIExtraction.Upload;
using DIEnum = DataImporterDAO.DIEnum;
using Resources = DICommon.Resources;

namespace DIExtraction.Synchronization
{
    public class SynchronizationDataExtracter : DataExtracter
    {
        /// <summary>
        /// Set from the configuration in ExtractDocuments and read by the task. If the
        /// configuration is not a SynchronizationConfig, the `as` cast yields null and the task
        /// fails into the outer catch's error branch.
        /// </summary>
        SynchronizationConfig syncConfig;

        /// <summary>
        /// Returns as soon as the task is queued. The token only keeps the task from starting if it
        /// is already cancelled; during the run, the body relies on the SuspendOrStopTreatement
        /// checks.
        /// </summary>
        public override void ExtractDocuments(Configuration configuration, DashboardViewModel dashboardViewModel)
        {
            LogManager.SetThreadContextId(System.Threading.Thread.CurrentThread.ManagedThreadId);
            currentDashboardViewModel = dashboardViewModel;
            syncConfig = configuration.SerializedConfig as SynchronizationConfig;

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ExtractFilesTask();
            }, dashboardViewModel.TokenSource.Token);
        }

        private void ExtractFilesTask()
        {
            try
            {
                currentDashboardViewModel.SuspendOrStopTreatement();

                // The true flag makes the upload half label its per-document start messages as
                // upload and add "Upload" metadata to each document it extracts.
                var uploadExtractor = new UploadDataExtracter(true);
                // Both extractors get the same shared folder, portal folder, portal folder id and
                // schedule, so both halves work on the same pair of locations.
                uploadExtractor.currentUploadConfig = new UploadConfig
                {
                    AutomaticUpload = new AutomaticUploadConfig
                    {
                        FrequencyType = syncConfig.AutomaticSynchronization.FrequencyType
                    ,
                        FrequencyValue = syncConfig.AutomaticSynchronization.FrequencyValue
                    ,
                        IsEnabled = syncConfig.AutomaticSynchronization.IsEnabled
                    },
                    PortalFolder = syncConfig.PortalFolder,
                    SharedFolder = syncConfig.SharedFolder,
                    PortalFolderId = syncConfig.IdPortalFolder
                };
                uploadExtractor.currentDashboardViewModel = currentDashboardViewModel;

                currentDashboardViewModel.SuspendOrStopTreatement();

                var downloadExtractor = new DownloadDataExtracter(true);
                downloadExtractor.currentDownloadConfig = new DownloadConfig
                {
                    AutomaticDownload = new AutomaticDownloadConfig
                    {
                        FrequencyType = syncConfig.AutomaticSynchronization.FrequencyType
                    ,
                        FrequencyValue = syncConfig.AutomaticSynchronization.FrequencyValue
                    ,
                        IsEnabled = syncConfig.AutomaticSynchronization.IsEnabled
                    },
                    IdPortalFolder = syncConfig.IdPortalFolder,
                    PortalFolder = syncConfig.PortalFolder,
                    SharedFolder = syncConfig.SharedFolder
                };
                downloadExtractor.currentDashboardViewModel = currentDashboardViewModel;

                currentDashboardViewModel.SuspendOrStopTreatement();

                // With automatic synchronization off there is exactly one pass. Any error from it
                // goes straight to the outer catch, with no retry.
                if (!syncConfig.AutomaticSynchronization.IsEnabled)
                {
                    StartUploadAndDownloadExtraction(uploadExtractor, downloadExtractor);
                    currentDashboardViewModel.EndExtraction = true;
                    currentDashboardViewModel.ExtractionState = new DIMessage(DIEnum.ReportAction.Undefined, Resources.Resource.DataImporterUI_Status_Ended, "Black");
                    LogManager.Info(string.Format("End of documents extraction for import id {0}", currentDashboardViewModel.ImportID), typeof(DataExtracter));
                }
                else
                {
                    int frequency = syncConfig.AutomaticSynchronization.FrequencyValue;
                    // Hours are turned into minutes: FrequencyType hours with FrequencyValue 2
                    // gives 120 minutes, and the countdown below then runs 7200 one-second sleeps.
                    if (syncConfig.AutomaticSynchronization.FrequencyType == Resources.Resource.DataImporter_Hours)
                        frequency = frequency * 60;
                    while (true)
                    {
                        // Cleared at the start of each pass so the dashboard shows extraction in
                        // progress again.
                        currentDashboardViewModel.EndExtraction = false;
                        // Reset on every pass, so one failure only skips the wait for that pass.
                        bool isEndWithError = false;
                        try
                        {
                            StartUploadAndDownloadExtraction(uploadExtractor, downloadExtractor);
                        }
                        catch (Exception ex)
                        {
                            // A stop is not an extraction error: the outer catch ends the task with it.
                            if (ex.GetType() == typeof(OperationCanceledException))
                            {
                                throw;
                            }
                            // Any other failure, including a subclass of
                            // OperationCanceledException (the test above compares exact types), is
                            // logged and reported. The loop then carries on to the countdown.
                            LogManager.Error("An error encountred on Extract Files for synchronization data extracter", GetType(), ex);
                            isEndWithError = true;
                            currentDashboardViewModel.AddDIMessage(new DIMessage(DIEnum.ReportAction.DataImportReport, Resources.Resource.DataImporter_ErrorWhileExtraction, "Red"));
                        }
                        currentDashboardViewModel.EndExtraction = true;

                        // Polls once a second until the import side sets ImportFinished. It is
                        // skipped after an error, so a failed pass goes straight to the countdown.
                        while (currentDashboardViewModel.ImportFinished == false && !isEndWithError)
                        {
                            System.Threading.Thread.Sleep(1000);
                            currentDashboardViewModel.SuspendOrStopTreatement();
                        }
                        // Reset so that the next pass waits for its own import to finish.
                        currentDashboardViewModel.ImportFinished = false;
                        // The next date is measured from the end of the import, not from the start
                        // of the pass. The real interval is therefore the frequency plus the time
                        // the pass took.
                        DateTime nextExtractionDate = DateTime.Now.AddMinutes(frequency);
                        AddNextExtractionDateMessage(currentDashboardViewModel, nextExtractionDate);
                        LogManager.Info(string.Format("Next extraction on {0}", nextExtractionDate), GetType());

                        // Sleeps in one-second steps so a pause or stop is noticed within about a
                        // second rather than after the whole interval.
                        for (int i = 0; i < (frequency * 60); i++)
                        {
                            System.Threading.Thread.Sleep(1000);
                            currentDashboardViewModel.SuspendOrStopTreatement();
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Only the exact OperationCanceledException type takes this branch: it reports the
                // exception's message and does not call StopTreatement. Every other error reports
                // the generic extraction message and calls StopTreatement.
                if (e.GetType() == typeof(OperationCanceledException))
                {
                    LogManager.Error("Operation canceled", typeof(DownloadDataExtracter), e);
                    AddEndErrorMessageAndUpdatStatus(currentDashboardViewModel, e.Message);
                }
                else
                {
                    LogManager.Error("An error encountred on Extract Files for portal to folder data extracter", typeof(DownloadDataExtracter), e);
                    AddEndErrorMessageAndUpdatStatus(currentDashboardViewModel, Resources.Resource.DataImporter_ErrorWhileExtraction);
                    currentDashboardViewModel.StopTreatement();
                }
            }
        }

        /// <summary>
        /// The download half always runs first. The upload half starts only once
        /// StartSynchronizationUploadExtraction is set, so the order of the two halves is fixed.
        /// </summary>
        private void StartUploadAndDownloadExtraction(UploadDataExtracter uploadExtractor, DownloadDataExtracter downloadExtractor)
        {
            LogManager.Info("Extracting documents (Download)", typeof(DownloadDataExtracter));
            currentDashboardViewModel.AddDIMessage(new DIMessage(DIEnum.ReportAction.DataImportReport, Resources.Resource.DataImporterUI_Message_StartExtractionDownload, "Black"));

            downloadExtractor.ExtractFiles();

            currentDashboardViewModel.AddDIMessage(new DIMessage(DIEnum.ReportAction.DataImportReport, Resources.Resource.DataImporterUI_Message_EndExtractionDownload, "Black"));
            // Marks the download half as done while the method waits on the flag below.
            currentDashboardViewModel.EndExtraction = true;

            // This wait has no timeout; a pause holds it and a stop ends it.
            while (!currentDashboardViewModel.StartSynchronizationUploadExtraction)
            {
                LogManager.Debug("Waiting for download import to finish", typeof(SynchronizationDataExtracter));
                System.Threading.Thread.Sleep(2000);
                currentDashboardViewModel.SuspendOrStopTreatement();
            }

            // Before the upload half starts, EndExtraction and StartImport are cleared.
            // UploadDataExtracter.ExtractFiles raises StartImport again at its first extracted
            // document or at its end. StartSynchronizationUploadImport is raised for the upload
            // half.
            currentDashboardViewModel.EndExtraction = false;
            currentDashboardViewModel.StartImport = false;
            currentDashboardViewModel.StartSynchronizationUploadImport = true;

            LogManager.Info("Extracting documents (Upload)", typeof(DownloadDataExtracter));
            currentDashboardViewModel.AddDIMessage(new DIMessage(DIEnum.ReportAction.DataImportReport, Resources.Resource.DataImporterUI_Message_StartExtractionUpload, "Black"));

            uploadExtractor.ExtractFiles();

            currentDashboardViewModel.AddDIMessage(new DIMessage(DIEnum.ReportAction.DataImportReport, Resources.Resource.DataImporterUI_Message_EndExtractionUpload, "Black"));
            // Marks the whole pass's extraction as done. In the scheduled loop, the caller then
            // waits on ImportFinished.
            currentDashboardViewModel.EndExtraction = true;
        }
    }
}
