/*
 * Watches the shared folders listed in a folder-to-queue configuration and records each new file
 * as a document in the import database. ExtractDocuments clones the configuration and starts a
 * background Watcher loop. Every five seconds the loop scans each configured folder, sets aside
 * files whose names match the ignore regexes, and passes the rest to ExtractFilesMetadatas. Each
 * valid file is moved into the to-process folder under a GUID-prefixed name, then ExtractDocument
 * inserts the document and its metadata in one MySQL transaction. Counters and messages on the
 * shared dashboard view model track progress and errors.
 */
using DICommon;
using DICommon.Helper;
using DICommon.Resources;
using DataImporterDAO;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using static DataImporterDAO.DIEnum;

namespace DIExtraction.GedFolderToQueue
{
    public class FolderToQueueDataExtracter : DataExtracter
    {
        /// <summary>
        /// Holds the clone made in ExtractDocuments; the watcher reads its folder list from here,
        /// not from the configuration object passed in.
        /// </summary>
        private FolderToQueueConfig currentFolderToQueueConfig;

        /// <summary>
        /// Returns as soon as the task is queued; the token given to StartNew only decides whether
        /// the task starts, while the running loop checks pause and stop through
        /// SuspendOrStopTreatement.
        /// </summary>
        public override void ExtractDocuments(Configuration configuration, DashboardViewModel dashboardViewModel)
        {
            LogManager.SetThreadContextId(Thread.CurrentThread.ManagedThreadId);
            LogManager.Info("Start folder to queue documents extraction ", typeof(FolderToQueueDataExtracter));
            currentDashboardViewModel = dashboardViewModel;
            var folderToQueueConfig = configuration.SerializedConfig as FolderToQueueConfig;
            // The as-cast yields null when the serialized config is of another type, so this check
            // comes before Clone is called on it.
            CheckNullConfiguration(folderToQueueConfig);
            currentFolderToQueueConfig = folderToQueueConfig.Clone() as FolderToQueueConfig;
            Task.Factory.StartNew(() => Watcher(), dashboardViewModel.TokenSource.Token);
        }

        /// <summary>
        /// filePath is the file's location before the move, and idSourceDocument is the GUID also
        /// used as the moved file's name prefix, linking the row to the queued file.
        /// </summary>
        private void ExtractDocument(string filePath, string login, string idSourceDocument, string creationDate)
        {
            LogManager.Debug("Start ExtractDocument " + filePath, typeof(FolderToQueueDataExtracter));
            // The connection is closed in the finally block after every call, whether the
            // transaction was committed or rolled back.
            var trans = MysqlConnection.BeginTransaction();
            int idDocumentInserted = 0;
            try
            {
                currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Extraction, string.Format(Resource.DataImporterUI_StartExtractionDocument, filePath), "Black"));
                LogManager.Info($"Extracting file {filePath}", typeof(FolderToQueueDataExtracter));
                var filingCategory = DbAccess.GetsourceFilingCategory(currentDashboardViewModel.ImportID, MysqlConnection);
                LogManager.Info($"GetsourceFilingCategory - FCId = {filingCategory?.Id}", GetType());
                // Id is read without a null check, so a missing filing category throws here before
                // any insert and ends in the rollback branch.
                string idFilingCategory = filingCategory.Id.ToString();
                // Takes the first metadata whose FilingCategoryId matches; with no match,
                // FirstOrDefault on int gives 0.
                int metadataId = ((from x in Metadatas.Where(x => x.FilingCategoryId == filingCategory.Id).ToList() select x.Id)).FirstOrDefault();
                // For C:\in\a.pdf this gives Name "a", Extension ".pdf" and Path "C:\in\", with
                // the trailing backslash added.
                Document document = new Document()
                {
                    IdSource = idSourceDocument,
                    Name = Path.GetFileNameWithoutExtension(filePath),
                    Extension = Path.GetExtension(filePath),
                    Path = (string.IsNullOrEmpty(filePath) ? string.Empty : Path.GetDirectoryName(filePath)) + '\\',
                    IdFilingCategory = idFilingCategory,
                    CreationDate = creationDate
                };
                document.Id = DbAccess.InsertDocument(document, currentDashboardViewModel.ImportID, MysqlConnection);
                // Set right after the insert so the catch block can tell whether a document row
                // already exists.
                idDocumentInserted = document.Id;
                DbAccess.InsertDocumentMetadatas(document, metadataId, login, MysqlConnection);
                LogManager.Info($"Document {filePath} successufully extracted ", typeof(FolderToQueueDataExtracter));
                currentDashboardViewModel.NbDocsExtracted++;
                trans.Commit();
            }
            catch (Exception ex)
            {
                // Once the row exists, the error is attached to it and the transaction is
                // committed, keeping the row. Otherwise everything is rolled back and the error is
                // recorded by file path.
                if (idDocumentInserted > 0)
                {
                    Utility.AddDocumentError(idDocumentInserted, Resource.DataImporter_ErrorWhileExtraction + ex.Message, currentDashboardViewModel.ImportID, MysqlConnection);
                    trans.Commit();
                }
                else
                {
                    trans.Rollback();
                    // Read again with null-safe access, because the first lookup may be what
                    // failed.
                    int? FilingCategoryId = DbAccess.GetsourceFilingCategory(currentDashboardViewModel.ImportID, MysqlConnection)?.Id;
                    string idFilingCategory = FilingCategoryId?.ToString();
                    AddDocumentExtractionError(filePath, idFilingCategory, Resource.DataImporter_ErrorWhileExtraction + ex.Message);
                }
                currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Extraction, string.Format(Resource.DataImporter_ErrorExtraction, filePath), "Red"));
                LogManager.Error(string.Format("Error when extracting document {0}", filePath), typeof(FolderToQueueDataExtracter), ex);
                currentDashboardViewModel.NbDocsErrorExtraction++;
            }
            finally
            {
                DbAccess.CloseConnection(MysqlConnection);
            }
        }

        /// <summary>
        /// Files failing IsFileValid are skipped without being counted. A failed move throws, which
        /// skips the remaining files and ends the Watcher loop through the rethrows.
        /// </summary>
        private void ExtractFilesMetadatas(List<string> filesToExtract, string login)
        {
            try
            {
                foreach (var file in filesToExtract)
                {
                    if (Utility.IsFileValid(file))
                    {
                        string newNameID = Guid.NewGuid().ToString();
                        // Read before the move, while the file is still at its source path.
                        string creationDate = (string.IsNullOrEmpty(file) ? DateTime.Now : File.GetCreationTime(file)).ToString("yyyy-MM-dd HH:mm:ss");
                        currentDashboardViewModel.NbDocsTotal++;
                        currentDashboardViewModel.NbDocstoImportTotal++;
                        LogManager.Debug($"Move file {file} to TempImportToQueue folder", typeof(FolderToQueueDataExtracter));
                        // For GUID g and file a.pdf the target is "g_a.pdf"; the prefix keeps
                        // files with the same name from different folders or passes apart.
                        var tempPath = Path.Combine(DIConst.ImportToQueueToProcessFolder, string.Format("{0}{1}{2}", newNameID, "_", Path.GetFileName(file)));
                        if (Utility.MoveFile(file, tempPath))
                        {
                            ExtractDocument(file, login, newNameID, creationDate);
                            if (currentDashboardViewModel.StartImport == false)
                            {
                                currentDashboardViewModel.StartImport = true;
                            }

                        }
                        else
                        {
                            throw new Exception(string.Format(Resource.DataImporter_CannotMoveFile, file));
                        }
                        // Checked after each file so a pause or stop takes effect between files
                        // rather than only between scans.
                        currentDashboardViewModel.SuspendOrStopTreatement();
                    }
                }
                // Also set when the list was empty or all files were skipped, so every finished
                // pass marks the import as started.
                if (currentDashboardViewModel.StartImport == false)
                {
                    currentDashboardViewModel.StartImport = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Error($"Error in ExtractFilesMetadatas", GetType(), ex);
                throw;
            }
        }

        private void ProcessFolderConfigurations(List<string> ignoredFiles)
        {
            try
            {
                foreach (ConfigurationFolder item in currentFolderToQueueConfig.Configurations)
                {
                    if (item.SharedFolder.UseRemoteFolder)
                    {
                        // Access to a remote share is checked before the folder's existence is
                        // tested.
                        CheckSharedFolderAccess(item.SharedFolder);
                    }
                    LogManager.Debug("Start getting files in shared folders", typeof(FolderToQueueDataExtracter));
                    List<string> fileInSource = new List<string>();
                    if (string.IsNullOrEmpty(item.SharedFolder.Value) || !Directory.Exists(item.SharedFolder.Value))
                    {
                        LogManager.Error($"{item.SharedFolder.Value} is empty or not accessible.", typeof(FolderToQueueDataExtracter));
                    }
                    else
                    {
                        var sharedFolder = new DirectoryInfo(item.SharedFolder.Value);
                        LogManager.Debug("Loop over " + item.SharedFolder.Value, typeof(FolderToQueueDataExtracter));
                        // GetFiles with no arguments lists only the folder's top level; subfolders
                        // are not scanned.
                        List<string> matchingfiles = sharedFolder.GetFiles().Select(p => p.FullName).ToList();
                        List<string> filteredPath = new List<string>();
                        if (matchingfiles.Any())
                        {
                            // Each pattern is matched against the file name alone. A file matching
                            // several patterns is added more than once, which the Distinct below
                            // removes.
                            foreach (var itemRegex in DIConfig.DIConfigInstance.IgnoreFileMatchRegex)
                            {
                                Regex reg = new Regex(itemRegex);
                                filteredPath.AddRange(matchingfiles.Where(i => reg.IsMatch(Path.GetFileName(i))));
                            }
                            filteredPath = filteredPath.Distinct().ToList();
                        }
                        // ignoredFiles only makes each ignored file get logged once across passes;
                        // ignored files stay in the folder and are filtered out again on every
                        // scan.
                        var ignoredMatchingFiles = filteredPath.Except(ignoredFiles);
                        foreach (var ignoredItem in ignoredMatchingFiles)
                        {
                            LogManager.Info($"File ignored {ignoredItem}", typeof(FolderToQueueDataExtracter));
                            ignoredFiles.Add(ignoredItem);
                        }

                        // Extracted files are moved out of the folder, so the next scan does not
                        // pick them up again.
                        fileInSource = matchingfiles.Except(filteredPath).ToList();
                        if (fileInSource != null && fileInSource.Count > 0)
                        {
                            LogManager.Info(string.Format("{0} file(s) to extract for import id {1}", fileInSource?.Count, currentDashboardViewModel.ImportID), typeof(FolderToQueueDataExtracter));
                        }
                        // Called even with an empty list so that StartImport still gets set.
                        ExtractFilesMetadatas(fileInSource, item.Login);
                    }
                    LogManager.Debug("End getting files in shared folders", typeof(FolderToQueueDataExtracter));
                }
            }
            catch (Exception ex)
            {
                LogManager.Error($"Error in ProcessFolderConfigurations", GetType(), ex);
                throw;
            }
        }

        /// <summary>
        /// Watch for files
        /// </summary>
        private void Watcher()
        {
            // Lives for the whole watcher run and is shared by every pass.
            List<string> ignoredFiles = new List<string>();
            try
            {
                while (true)
                {
                    currentDashboardViewModel.SuspendOrStopTreatement();
                    LogManager.Debug("Watch for folder queue files", typeof(FolderToQueueDataExtracter));
                    ProcessFolderConfigurations(ignoredFiles);
                    // Pauses 5000 ms between full scans of all folders.
                    Thread.Sleep(5000);
                }
            }
            catch (Exception ex)
            {
                ignoredFiles.Clear();
                // The exact type comparison sends subclasses such as TaskCanceledException to the
                // other branch. Cancellation only reports the end message, while other errors also
                // stop the treatment. Both then rethrow, which faults the background task.
                if (ex.GetType() == typeof(System.OperationCanceledException))
                {
                    LogManager.Error($"Operation canceled", typeof(FolderToQueueDataExtracter), ex);
                    AddEndErrorMessageAndUpdatStatus(currentDashboardViewModel, ex.Message);
                }
                else
                {
                    LogManager.Error("An error encountred on Watcher for folder to queue data extracter", typeof(FolderToQueueDataExtracter), ex);
                    AddEndErrorMessageAndUpdatStatus(currentDashboardViewModel, ex.Message);
                    currentDashboardViewModel.StopTreatement();
                }
                throw;
            }
        }
    }
}
