/*
 * Runs a Windows service that polls for new imports on a dedicated worker thread and purges
 * processed documents on a daily timer. OnStart starts Execute on that thread and arms a one-shot
 * one-second timer whose tick sets _processEvent. It also starts a second timer for deletions.
 * Execute first returns active imports to a resumable state, retrying on errors, then loops: each
 * process signal runs Process, which starts new imports up to five at a time. OnStop raises the
 * stopping flag and waits for the worker to set _shutdownEvent, disposing the timers only if that
 * wait times out.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using System.ServiceProcess;
using System.Threading;
using System.Diagnostics;
using System.Xml.Serialization;
using DICommon;
using DataImporterDAO;
using System.Threading.Tasks;
using DIImport;
using System.Timers;
using DICommon.DMS;

namespace DataImporterService
{
    public partial class DataImporterService : ServiceBase
    {
        /// <summary>
        /// Set by the worker once it sees the stopping flag after a pass; OnStop waits on it and
        /// Execute's loop returns when it is set.
        /// </summary>
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Set by the start timer's tick and reset by Execute after each pass, so it gates one
        /// polling pass at a time.
        /// </summary>
        private ManualResetEvent _processEvent = new ManualResetEvent(false);
        private System.Threading.Thread _mainThread;
        /// <summary>
        /// Written by OnStop on the service-control thread and read by the worker after each pass.
        /// </summary>
        private bool stopping;
        private System.Timers.Timer _startTimer;
        private System.Timers.Timer deleteProcessedDocsTimer;
        /// <summary>
        /// Earliest local time at which the next deletion may run.
        /// </summary>
        private DateTime nextDeleteDate;

        public DataImporterService()
        {
            InitializeComponent();
            CanShutdown = true;
            ServiceName = "OBDataImporterService";
            DIUtility.InitLog4net();            
            // Raises the per-endpoint limit on concurrent HTTP connections, which parallel imports
            // may need.
            System.Net.ServicePointManager.DefaultConnectionLimit = DIConst.DefaultConnectionLimit;
        }

        protected override void OnStart(string[] args)
        {
            try
            {                
                LogManager.Info("Starting " + ServiceName, typeof(DataImporterService), null);
                DIUtility.CheckConfigurationFiles();
                DIUtility.SetLanguage();
                // Set before the worker thread starts, so every import pass sees the comparison of
                // the configured DMS version against 6.11.4.
                DMSHelper.DmsVersion = DIUtility.CompareVersions(DMSHelper.GetDmsVersion(DIConfig.DIConfigInstance), "6.11.4");
                stopping = false;
                _mainThread = new System.Threading.Thread(Execute);
                // A foreground thread keeps the process alive until Execute returns.
                _mainThread.IsBackground = false;
                _mainThread.Start();
                // AutoReset is false, so each tick triggers exactly one pass; Execute restarts the
                // timer after the pass.
                _startTimer = new System.Timers.Timer(1000);
                _startTimer.AutoReset = false;
                _startTimer.Elapsed += (sender, e) => 
                {
                        _processEvent.Set();
                };
                _startTimer.Start();                
                // AutoReset keeps its default of true, so this timer repeats; its first tick comes
                // after one second, and the handler then stretches the interval to 24 hours.
                deleteProcessedDocsTimer = new System.Timers.Timer();
                deleteProcessedDocsTimer.Interval = 1000;
                deleteProcessedDocsTimer.Elapsed += DeleteProcessedDocsTimer_Elapsed;
                nextDeleteDate = DateTime.MinValue;
                deleteProcessedDocsTimer.Start();
            }
            catch (Exception ex)
            {
                LogManager.Error("[Service] Error starting service", typeof(DataImporterService), ex);
                // The start fails, so the service is not reported running without its worker.
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                LogManager.Info("Stopping " + ServiceName, typeof(DataImporterService), null);
                stopping = true;
                // Blocks for up to DIConst.ServiceTimeout while the current pass finishes. If the
                // worker signals in time, the timers are left running here.
                if (!_shutdownEvent.WaitOne(DIConst.ServiceTimeout))
                {
                    LogManager.Info("Requested " + ServiceName + " stop thread timeout ", typeof(DataImporterService), null);
                    _startTimer.Stop();
                    _startTimer.Dispose();
                    deleteProcessedDocsTimer.Stop();
                    deleteProcessedDocsTimer.Dispose();
                }                
            }
            catch (Exception ex)
            {
                LogManager.Error("[Service] Error stopping service", typeof(DataImporterService), ex);
            }
        }

        private void Execute()
        {
            try
            {
                // Shutdown sits at index 0, so when both events are set, WaitAny reports shutdown
                // first.
                WaitHandle[] waitHandles = new WaitHandle[] { _shutdownEvent, _processEvent };

                // Waiting for Actif status to be set, handle silent update.
                bool retry = true;
                // The do body runs once, then again while the post-decrement check passes, so
                // there are up to 21 attempts, each failure followed by a 30-second sleep. When
                // they are used up, the main loop starts anyway.
                var maxRetry = 20;
                do
                {
                    try
                    {                        
                        // The using covers only the following if statement; it queries this
                        // service's own status.
                        using (System.ServiceProcess.ServiceController ctl = new ServiceController("OBDataImporterService"))
                        
                        if (!String.IsNullOrEmpty(DIConfig.DIConfigInstance.DbConfig.ServerName))
                        {                            
                            // We don't want to reset imports status when service is being stop.
                            if (!ctl.Status.Equals(ServiceControllerStatus.StopPending))
                            {
                                // Item1 of each returned tuple is the import id used for every
                                // lookup below.
                                foreach (var actifImportId in DbAccess.GetActifImports(true))
                                {                                    
                                    // Temporary = -1 the process is taken care by itself.
                                    int importStatus = DbAccess.GetStatusImport(actifImportId.Item1);
                                    // Imports found in any of these five states are set back to
                                    // Waiting with null dates; every other active import has its
                                    // UI state reset from its serialized form instead.
                                    if (importStatus == (int)DIEnum.ImportStatus.Executing || importStatus == (int)DIEnum.ImportStatus.Exporting || importStatus == (int)DIEnum.ImportStatus.ExportInError 
                                        || importStatus == (int)DIEnum.ImportStatus.Importing || importStatus == (int)DIEnum.ImportStatus.ImportInError)
                                    {
                                        DbAccess.UpdateImportDatesAndStatus(actifImportId.Item1, null, null, (int)DIEnum.ImportStatus.Waiting);
                                    }
                                    else
                                    {
                                        DICommon.Helper.Utility.ResetUI(DIUtility.GetSerializedImport(actifImportId.Item1), false);
                                    }
                                }
                            }
                        }
                        retry = false;
                    }
                    catch (Exception ex)
                    {
                        var seconds = 30;
                        LogManager.Error($"Error getting actif imports, trying again in {seconds} seconds. {maxRetry} attempts left.", typeof(DataImporterService), ex);
                        System.Threading.Thread.Sleep(seconds * 1000);
                    }

                    if (!retry)
                    {
                        break;
                    }

                } while (maxRetry-- > 0);
                

                while (true)
                {
                    // Blocks the worker until OnStop's path sets shutdown or the start timer sets
                    // the process event.
                    int signal = WaitHandle.WaitAny(waitHandles);

                    if (signal == 0)
                        return;
                    else if (signal == 1)
                    {
                        // Reset comes after the pass and before the one-shot timer restarts, so
                        // the next Set always lands after this Reset. Passes never overlap, and
                        // the next one starts about a second after this one ends. Once stopping,
                        // the loop ends instead: OnStop may have disposed the timer.
                        Process();
                        _processEvent.Reset();
                        if (stopping)
                            _shutdownEvent.Set();
                        else
                            _startTimer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("[Service] Error Execute", typeof(DataImporterService), ex);
                throw;
            }
        }

        /// <summary>
        /// Runs one polling pass. It does not return until every started import call has finished.
        /// </summary>
        private void Process()
        {
            try
            {               

                // At most five imports run at once. Any exception thrown by StartImport surfaces
                // after the loop and is handled by the catch below.
                Parallel.ForEach(DbAccess.GetImportByStatus((int)DIEnum.ImportStatus.New), new ParallelOptions() { MaxDegreeOfParallelism = 5 }, (importID) =>
                {
                    DataImporterProcess.StartImport(importID);
                });

                // Lets OnStop's wait end as soon as this pass completes.
                if (stopping)
                {
                    LogManager.Info("Stopping " + ServiceName + " Process thread", typeof(DataImporterService), null);
                    _shutdownEvent.Set();
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("[Service] Error in Process thread", typeof(DataImporterService), ex);
                // A failed pass ends Execute's loop only when the service is stopping; otherwise
                // the next pass polls again.
                if (stopping)
                    _shutdownEvent.Set();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread for each timer tick.
        /// </summary>
        private void DeleteProcessedDocsTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {                
                LogManager.Debug($"Start DeleteProcessedDocsTimer_Elapsed from {DIConst.ImportToQueueProcessedFolder} - NbDaysToKeepProcessedDocuments = {DIConfig.DIConfigInstance.NbDaysKeepDocs}", typeof(DataImporterService), null);
                // Reassigned on every tick; only the first change has an effect, turning the
                // one-second startup delay into a daily period.
                deleteProcessedDocsTimer.Interval = (TimeSpan.FromHours(24).TotalMilliseconds);
                // nextDeleteDate starts at MinValue, so the first tick always deletes. A deletion
                // blocks any other run until midnight, so the next daily tick deletes again.
                if (DateTime.Now < nextDeleteDate)
                {
                    return;
                }
                // Example: a deletion at 10:00 sets tomorrow at 00:00, so the next tick at about
                // 10:00 tomorrow passes the check.
                nextDeleteDate = DateTime.Today.AddDays(1);
                DIUtility.DeleteProcessedDocuments();
            }
            catch (Exception ex)
            {
                // Errors are only logged; the timer keeps running and the next daily tick tries
                // again.
                LogManager.Error("Error on DeleteProcessedDocsTimer_Elapsed", this.GetType(), ex);
            }
            finally
            {
                LogManager.Debug($"End DeleteProcessedDocsTimer_Elapsed from {DIConst.ImportToQueueProcessedFolder}", typeof(DataImporterService), null);
            }

        }
    }

    static class Program
    {
        /// <summary>
        /// ServiceBase.Run blocks until the service control manager stops the service.
        /// </summary>
        static void Main(string[] args)
        {
            // Standard run 
            ServiceBase.Run(new DataImporterService());
        }

    }
}
