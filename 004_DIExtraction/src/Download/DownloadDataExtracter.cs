/*
 * Registers files from a portal folder as documents of an import. ExtractDocuments stores the
 * download configuration and dashboard view model in fields and starts ExtractFilesTask on a
 * background task. That task runs ExtractFiles once, or repeatedly at a set interval when
 * automatic download is enabled, waiting between runs for the dashboard to report the import
 * finished. ExtractFiles asks the portal for modified files and matches them by portal id against
 * stored documents and against a local copy under the shared folder. GetExtractAction then chooses
 * to insert, add a version, retry a failed version or skip, and ExtractDocument applies that
 * choice in a MySQL transaction while keeping the dashboard counters in step. Failed documents the
 * portal reports as unchanged are retried afterwards, and the run's start time is stored.
 */
using DICommon;
using DICommon.DMS;
using DICommon.Helper;
using DICommon.Resources;
using DataImporterDAO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Data.Common;
using static DataImporterDAO.DIEnum;
using MySql.Data.MySqlClient;

namespace DIExtraction.Download
{
    /// <summary>
    /// Extracter for the portal-to-folder download source; the state of a run lives in the fields
    /// set by ExtractDocuments and in the dashboard view model held by the base class.
    /// </summary>
    public class DownloadDataExtracter : DataExtracter
    {
        /// <summary>
        /// When true, start messages carry the download label and each document stored with a
        /// positive id gets a "Download" metadata row.
        /// </summary>
        public bool DisplayTypeImport { get; set; }
        /// <summary>
        /// Set from the configuration's SerializedConfig by ExtractDocuments; the other methods
        /// read the portal folder, shared folder and automatic download settings from it, so it
        /// must be set before ExtractFilesTask or ExtractFiles runs.
        /// </summary>
        public DownloadConfig currentDownloadConfig;
        private Configuration currentconfiguration;

        public DownloadDataExtracter(bool displayTypeImport)
        {
            DisplayTypeImport = displayTypeImport;
        }

        /// <summary>
        /// Returns as soon as the run's state is recorded and leaves the work to ExtractFilesTask,
        /// running on a task tied to the dashboard's cancellation token.
        /// </summary>
        public override void ExtractDocuments(Configuration configuration, DashboardViewModel dashboardViewModel)
        {
            currentconfiguration = configuration;
            LogManager.SetThreadContextId(Thread.CurrentThread.ManagedThreadId);
            currentDashboardViewModel = dashboardViewModel;
            // The as cast yields null when the serialized configuration is not a DownloadConfig.
            currentDownloadConfig = configuration.SerializedConfig as DownloadConfig;
            LogManager.Info(string.Format("Start portal to folder  documents extraction (automatic download = {0})", currentDownloadConfig.AutomaticDownload.IsEnabled), typeof(DownloadDataExtracter), null);
            CheckNullConfiguration(currentDownloadConfig);
            // The token only stops the task from starting if cancellation was already requested; a
            // running task reacts to stop requests through its SuspendOrStopTreatement checks.
            Task.Factory.StartNew(() => { ExtractFilesTask(); }, dashboardViewModel.TokenSource.Token);
        }

        /// <summary>
        /// Extract files and eventually waiting for a frequency
        /// </summary>
        private void ExtractFilesTask()
        {
            try
            {
                // if user wants to stop or suspend importer
                currentDashboardViewModel.SuspendOrStopTreatement();
                //If the automatic download option is not checked, just extract the files and then end the task.
                if (!currentDownloadConfig.AutomaticDownload.IsEnabled)
                {
                    ExtractFiles();
                    AddEndMessageAndUpdatStatus(currentDashboardViewModel);
                }
                else
                {
                    // The frequency is kept in minutes: an hours setting is multiplied by 60, so 2
                    // hours becomes 120 minutes.
                    int frequency = currentDownloadConfig.AutomaticDownload.FrequencyValue;
                    if (currentDownloadConfig.AutomaticDownload.FrequencyType == Resource.DataImporter_Hours)
                        frequency = frequency * 60;
                    // Extract files for modified files after the last dowload date
                    while (true)
                    {
                        // Set when ExtractFiles fails, so the loop below does not wait for the
                        // import to finish and the next run is scheduled straight away.
                        bool errorInImport = false;
                        try
                        {
                            ExtractFiles();
                        }
                        catch (Exception ex)
                        {
                            // A stop is not an extraction error: the outer catch ends the task with it.
                            if (ex.GetType() == typeof(OperationCanceledException))
                            {
                                throw;
                            }
                            errorInImport = true;
                            currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.None, Resource.DataImporter_ErrorWhileExtraction, "Red"));
                        }
                        // Polls once a second until the dashboard reports the import finished,
                        // checking for a stop or suspend each time.
                        while (!currentDashboardViewModel.ImportFinished && !errorInImport)
                        {
                            // if user wants to stop or suspend importer
                            Thread.Sleep(1000);
                            currentDashboardViewModel.SuspendOrStopTreatement();
                        }
                        //A import has just finished
                        currentDashboardViewModel.ImportFinished = false;
                        //Wait for insurance file to be moved
                        Thread.Sleep(5000);
                        // The next time is counted from after the import and the 5-second pause,
                        // so a run starts frequency minutes after the previous import ended, not
                        // after the previous run started.
                        DateTime dateTime = DateTime.Now.AddMinutes(frequency);
                        AddNextExtractionDateMessage(currentDashboardViewModel, dateTime);
                        LogManager.Info(string.Format("Next extraction on {0}", dateTime), typeof(DownloadDataExtracter));
                        // Waiting the predefined frequency to start next treatment
                        for (int i = 0; i < (frequency * 60); i++)
                        {
                            // The wait is split into one-second sleeps so a stop or suspend is
                            // noticed within about a second; with 120 minutes the loop runs 7200
                            // times.
                            Thread.Sleep(1000);
                            // if user wants to stop or suspend importer
                            currentDashboardViewModel.SuspendOrStopTreatement();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The type is compared exactly. A cancellation ends the task with its own message,
                // while any other error also calls StopTreatement on the dashboard.
                if (ex.GetType() == typeof(OperationCanceledException))
                {
                    LogManager.Error("Operation canceled", typeof(DownloadDataExtracter), ex);
                    AddEndErrorMessageAndUpdatStatus(currentDashboardViewModel, ex.Message);
                }
                else
                {
                    LogManager.Error("An error encountred on Extract Files for portal to folder data extracter", typeof(DownloadDataExtracter), ex);
                    AddEndErrorMessageAndUpdatStatus(currentDashboardViewModel, Resource.DataImporter_ErrorWhileExtraction);
                    currentDashboardViewModel.StopTreatement();
                }
            }
        }

        /// <summary>
        /// Check files on portal folder then extract added document on phisical path
        /// And insert or update on Data Importer Database
        /// </summary>
        public void ExtractFiles()
        {
            // Any exception is logged and rethrown, so ExtractFilesTask decides whether to keep
            // scheduling; the finally block closes the shared connection whether the run succeeds
            // or not.
            try
            {
                //Retreive the existing filed ids from DB
                IDictionary<string, PortalDocument> docsAlreadyDownloaded = new Dictionary<string, PortalDocument>();
                // Taken before the portal is queried and stored by UpdateImportExtra only after
                // every document was handled, so the stored time never postdates the portal state
                // that was read.
                DateTime dateBeforeGetState = DateTime.UtcNow;
                List<PortalDocument> modifiedFiles = DMSHelper.GetFolderFilesModified(currentDownloadConfig.IdPortalFolder, currentDashboardViewModel, MysqlConnection, true);
                var filesIdInDms = modifiedFiles.Select(l => l.Id).ToList();
                // With no modified files the database lookup is skipped and the dictionary stays
                // empty.
                if (filesIdInDms.Any())
                {
                    docsAlreadyDownloaded = DbAccess.GetDocumentsbyIdPortal(currentDashboardViewModel.ImportID, filesIdInDms, MysqlConnection);
                }

                // Stays true only when none of the conditions below holds, and then the totals are
                // left unchanged.
                bool importNotYetLaunched = true;
                if ((this.currentDashboardViewModel.NbDocsTotal == 0 && docsAlreadyDownloaded.Count == 0)
                    || this.currentDashboardViewModel.NbDocsToExtract > 0
                    || modifiedFiles.Count != 0
                    || modifiedFiles.Count > currentDashboardViewModel.NbDocsTotal)
                {
                    importNotYetLaunched = false;
                    // The total grows by the modified files without a stored record: NbDocsTotal
                    // 10 with 5 modified files, 2 of them stored, becomes 13, and
                    // NbDocstoImportTotal adds the import's source document count to that.
                    currentDashboardViewModel.NbDocsTotal = currentDashboardViewModel.NbDocsTotal + (modifiedFiles.Count - docsAlreadyDownloaded.Count);
                    currentDashboardViewModel.NbDocstoImportTotal = currentDashboardViewModel.NbDocsTotal + DbAccess.GetCountSourceDocuments(currentDashboardViewModel.ImportID, MysqlConnection);
                }

                // The source filing category decides which metadata id is attached to downloaded
                // documents below.
                FilingCategory filingCategory = DbAccess.GetsourceFilingCategory(currentDashboardViewModel.ImportID, MysqlConnection);
                // The id of the first metadata tied to the source filing category, or 0 when none
                // matches.
                int idMetadata = this.Metadatas.Where(x => x.FilingCategoryId == filingCategory.Id).ToList().Select(x => x.Id).FirstOrDefault();

                foreach (PortalDocument modifiedFile in modifiedFiles)
                {
                    //Variables initialization
                    Document documentToExtract = null;
                    PortalDocument docAlreadyDownloaded;
                    // Stored records are keyed by the portal id as a string, hence the conversion.
                    bool documentExistsInDatabase = docsAlreadyDownloaded.TryGetValue(Convert.ToString(modifiedFile.Id), out docAlreadyDownloaded);

                    // The portal path gets backslashes and loses its first PortalFolder.Length
                    // characters: with PortalFolder "/Root/", "/Root/A/b.pdf" becomes "A\b.pdf",
                    // and filePath becomes the shared folder followed by "\A\b.pdf". A path
                    // shorter than the portal folder makes Remove throw, which ends the whole run
                    // through the catch below.
                    var portalpath = modifiedFile.Path.Replace('/', '\\').Remove(0, currentDownloadConfig.PortalFolder.Length);
                    var filePath = currentDownloadConfig.SharedFolder.Value + "\\" + portalpath;
                    // When a local copy exists, GetExtractAction compares against it: its MD5
                    // checksum and path, the stored id if there is one, and the portal status.
                    if (File.Exists(filePath))
                    {
                        string checksum = String.Empty;
                        try
                        {
                            // A checksum failure is only logged; the empty checksum then differs
                            // from the portal checksum unless that is empty too, so the file
                            // counts as changed.
                            checksum = DIUtility.CalculateChecksumMd5(false, filePath);
                        }
                        catch (Exception ex)
                        {
                            LogManager.Error(string.Format("Error getting checksum for file {0}", filePath), GetType(), ex);
                        }

                        // This replaces the lookup result, so a file present locally but unknown
                        // to the database no longer reaches the Insert branch of GetExtractAction.
                        docAlreadyDownloaded = new PortalDocument
                        {
                            Id = docAlreadyDownloaded == null ? modifiedFile.Id : docAlreadyDownloaded.Id,
                            Checksum = checksum,
                            Status = modifiedFile.Status,
                            Path = filePath
                        };
                    }

                    // GetExtractAction closes the shared connection before returning, and on
                    // failure it returns NoAction with a null document.
                    ExtractionAction extractionAction = this.GetExtractAction(modifiedFile, docAlreadyDownloaded, out documentToExtract);
                    if (extractionAction != ExtractionAction.NoAction)
                    {
                        // A version chosen only because of a local copy has no stored parent;
                        // clearing ParentId and Version makes ExtractDocument insert it as a
                        // standalone row.
                        if (!documentExistsInDatabase)
                        {
                            documentToExtract.ParentId = null;
                            documentToExtract.Version = null;
                        }

                        // ExtractDocument returns 0 when no row id was obtained, which skips the
                        // metadata insert below.
                        documentToExtract.Id = ExtractDocument(documentToExtract, extractionAction, importNotYetLaunched, documentExistsInDatabase);

                        // Raised once the first document has been handled, and raised again after
                        // the loops even when nothing changed.
                        if (!this.currentDashboardViewModel.StartImport)
                        {
                            this.currentDashboardViewModel.StartImport = true;
                        }


                        if (DisplayTypeImport && documentToExtract.Id > 0)
                        {
                            DbAccess.InsertDocumentMetadatas(documentToExtract, idMetadata, "Download", MysqlConnection);
                        }
                    }

                    else
                    {
                        // A skipped file leaves the totals, but they never drop below the
                        // documents already extracted or failed: with total 10, 6 extracted and 2
                        // errors, the total becomes 9.
                        if (currentDashboardViewModel.NbDocsTotal > currentDashboardViewModel.NbDocsExtracted + currentDashboardViewModel.NbDocsErrorExtraction)
                        {
                            currentDashboardViewModel.NbDocsTotal--;
                            currentDashboardViewModel.NbDocstoImportTotal--;
                        }
                    }

                    // Checked after each file so a stop or suspend takes effect between documents.
                    currentDashboardViewModel.SuspendOrStopTreatement();
                }

                //Extract failed documents even if they were not modified since the last download date
                foreach (var documentToExtract in DbAccess.GetNonModifiedFailedDocument(currentDashboardViewModel.ImportID, filesIdInDms, MysqlConnection).Where(x => !string.IsNullOrEmpty(x.IdPortal)))
                {
                    // Failed documents with a portal id are retried even though the portal reports
                    // no change; those without a portal id are filtered out above.
                    ExtractNonModifiedFailedDocument(documentToExtract);
                    currentDashboardViewModel.SuspendOrStopTreatement();
                }

                if (!this.currentDashboardViewModel.StartImport)
                {
                    this.currentDashboardViewModel.StartImport = true;
                }
                // Reached only when every document was handled; a failure above leaves the
                // previously stored value in place.
                DbAccess.UpdateImportExtra(currentDashboardViewModel.ImportID, dateBeforeGetState.ToString(), MysqlConnection);
            }
            catch (Exception e)
            {
                LogManager.Error("Error in ExtractFiles", GetType(), e);
                throw;
            }
            finally
            {
                DbAccess.CloseConnection(MysqlConnection);
            }
        }

        /// <summary>
        /// Extract error document already existing in database without modification
        /// </summary>
        /// <param name="documentToExtract"></param>
        private void ExtractNonModifiedFailedDocument(Document documentToExtract)
        {
            string filePath = Path.Combine(documentToExtract.Path, documentToExtract.Name + documentToExtract.Extension);
            // The version decides the retry action. Because ExtractDocument gets
            // documentExistsInDatabase true, neither update action raises NbDocsExtracted.
            documentToExtract.Version = DbAccess.GetMaxVersionNumber(documentToExtract.Id, MysqlConnection);
            // Case: an error occured after insertion, so max version is still 0
            var extractionAction = documentToExtract.Version == 0 ? ExtractionAction.UpdateCurrentVersion : ExtractionAction.UpdateCurrentAndAdditionalVersion;
            ExtractDocument(documentToExtract, extractionAction, true, true);

        }

        /// <summary>
        /// Build local absolute path for modified file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string GetLocalPath(string path)
        {
            // Null or empty paths come back unchanged. With PortalFolder "/Root/", "/Root/A/b.pdf"
            // becomes "\A/b.pdf" and then the shared folder followed by "\A\b.pdf"; Replace
            // removes every occurrence of the portal folder, not only a leading one.
            if (!String.IsNullOrEmpty(path))
            {
                //Remove dms folder absolute path from the modified file portal path
                path = path.Replace(currentDownloadConfig.PortalFolder, "\\");
                //Build the local folder path adding the local folder absolute path
                path = currentDownloadConfig.SharedFolder.Value + path.Replace('/', '\\');
            }

            return path;
        }

        /// <summary>
        /// Check document extraction action needed 
        /// </summary>
        /// <param name="modifiedFile"></param>
        /// <param name="alreadyDownloadedFile"></param>
        /// <param name="documentToExtract"></param>
        /// <returns></returns>
        private ExtractionAction GetExtractAction(PortalDocument modifiedFile, PortalDocument alreadyDownloadedFile, out Document documentToExtract)
        {
            //Gt file local path
            string localPath = GetLocalPath(modifiedFile.Path);
            // Builds the candidate document from the local path and portal data, then picks the
            // action from the matched file's state; the finally block closes the shared connection
            // on every path.
            try
            {
                //Get modified file general info from the model
                documentToExtract = new Document
                {
                    Name = Path.GetFileNameWithoutExtension(localPath),
                    Extension = Path.GetExtension(localPath),
                    Path = Path.GetDirectoryName(localPath) + "\\",
                    //The source file id is represented by a guid
                    IdSource = Guid.NewGuid().ToString(),
                    //IdPortal is the portal document id
                    IdPortal = modifiedFile.Id.ToString(),
                    Description = modifiedFile.Checksum,
                    //The created file should have today's date as a creation date
                    CreationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                };

                // No stored record and no local copy: the file is new.
                if (alreadyDownloadedFile == null)
                {
                    return ExtractionAction.Insert;
                }
                //Get the already downloaded file status
                else if (alreadyDownloadedFile.Status == (int)ImportStatus.Error)
                {
                    // The record keeps its id, and the stored max version selects which row the
                    // retry updates.
                    documentToExtract.Version = DbAccess.GetMaxVersionNumber(alreadyDownloadedFile.Id, MysqlConnection);
                    documentToExtract.Id = alreadyDownloadedFile.Id;
                    //If max version exists with an error, update this version, else add it.
                    return documentToExtract.Version == 0 ? ExtractionAction.UpdateCurrentVersion : ExtractionAction.UpdateCurrentAndAdditionalVersion;
                }
                //Check if the modified exists in the database
                else if (alreadyDownloadedFile.Status != null)
                {
                    //Compare checksum to know if the file has been modified
                    if (modifiedFile.Checksum != alreadyDownloadedFile.Checksum || localPath != alreadyDownloadedFile.Path)
                    {
                        //Get the main file version's parent id
                        documentToExtract.ParentId = alreadyDownloadedFile.Id;
                        // New content or a new location becomes a new version row pointing at the
                        // stored id: with a stored max version of 2 the new row gets 3.
                        documentToExtract.Version = DbAccess.GetMaxVersionNumber(alreadyDownloadedFile.Id, MysqlConnection) + 1;
                        return ExtractionAction.UpdateAddAdditionalVersion;
                    }
                    else
                    {
                        // Same checksum and same path: nothing to do.
                        return ExtractionAction.NoAction;
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure counts as an extraction error; the caller sees NoAction, so its
                // total decrement in the else branch can apply as well.
                currentDashboardViewModel.NbDocsErrorExtraction++;
                currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.None, string.Format(Resource.DataImporter_ErrorExtraction, localPath), "Red"));
                LogManager.Error(string.Format("Error while compare file {0}", modifiedFile.Path), typeof(DownloadDataExtracter), ex);
                documentToExtract = null;
            }
            finally
            {
                DbAccess.CloseConnection(MysqlConnection);
            }
            // Also reached when the matched file has a null status, which none of the branches
            // above handles.
            return ExtractionAction.NoAction;

        }

        #region implementing Document Download 

        /// <summary>
        /// extract file on disk and insert or update on datbase
        /// </summary>
        /// <returns></returns>
        private int ExtractDocument(Document documentToExtract, ExtractionAction extractionAction, bool increaseCounterNbDocsTotal, bool documentExistsInDatabase)
        {
            // Rebuilt from the document's folder, name and extension, and used only for messages,
            // logs and the error record.
            string filePath = Path.Combine(documentToExtract.Path, documentToExtract.Name + documentToExtract.Extension);
            LogManager.Info(string.Format("Start extracting file {0} action: {1}", filePath, extractionAction.ToString()), typeof(DownloadDataExtracter));
            if (DisplayTypeImport)
            {
                currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.None, string.Format(Resource.DataImporterUI_StartExtractionDocument + " (" + Resource.DataImporterUI_Download + ")", filePath), "Black"));
            }
            else
            {
                currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.None, string.Format(Resource.DataImporterUI_StartExtractionDocument, filePath), "Black"));
            }
            int documentID = 0;
            // The transaction on the shared connection brackets the writes, so a failure before
            // any id is known can be rolled back.
            MySqlTransaction transaction = MysqlConnection.BeginTransaction(); 
            try
            {
                switch (extractionAction)
                {
                // Both write a fresh row; for a new version that row carries the ParentId and
                // Version set by GetExtractAction.
                case ExtractionAction.Insert:
                case ExtractionAction.UpdateAddAdditionalVersion:
                    documentID = DbAccess.InsertDocumentWithIdPortal(documentToExtract, currentDashboardViewModel.ImportID, MysqlConnection);
                    break;
                case ExtractionAction.UpdateCurrentVersion:
                    // Retry of a failed document: the same row is updated, its old error messages
                    // are removed, and one error is taken off NbDocsErrorImport.
                    DbAccess.UpdateDocument(documentToExtract.Id, null, currentDashboardViewModel.ImportID, MysqlConnection);
                    DbAccess.DeleteErrorMessagesForDocument(documentToExtract.Id);
                    documentID = documentToExtract.Id;
                    currentDashboardViewModel.NbDocsErrorImport--;
                    break;
                case ExtractionAction.UpdateCurrentAndAdditionalVersion:
                    // Version.Value needs a version set by the caller; GetExtractAction and
                    // ExtractNonModifiedFailedDocument both read it from GetMaxVersionNumber.
                    DbAccess.UpdateDocumentVersion(documentToExtract.Id, null, currentDashboardViewModel.ImportID, documentToExtract.Version.Value, MysqlConnection);
                    DbAccess.DeleteErrorMessagesForDocument(documentToExtract.Id);
                    documentID = documentToExtract.Id;
                    currentDashboardViewModel.NbDocsErrorImport--;
                    break;
                default:
                    break;
                }
                LogManager.Info(string.Format("Document {0} successufully extracted ", filePath), typeof(DownloadDataExtracter));
                // An insert adds one extracted document. A new version of a stored document
                // removes one from NbDocsImported. A retry of a stored document leaves
                // NbDocsExtracted unchanged, and every other case, such as a standalone version
                // after ParentId was cleared, adds one.
                if (extractionAction == ExtractionAction.Insert)
                {
                    currentDashboardViewModel.NbDocsExtracted++;
                }
                else if (extractionAction == ExtractionAction.UpdateAddAdditionalVersion && documentExistsInDatabase)
                {
                    currentDashboardViewModel.NbDocsImported--;
                }
                else if (!((extractionAction == ExtractionAction.UpdateCurrentVersion || extractionAction == ExtractionAction.UpdateCurrentAndAdditionalVersion) && documentExistsInDatabase))
                {
                    currentDashboardViewModel.NbDocsExtracted++;
                }
                // Raises the total to the extracted count so the extracted count never exceeds it.
                if (currentDashboardViewModel._nbDocsTotal < currentDashboardViewModel.NbDocsExtracted)
                {
                    currentDashboardViewModel.NbDocsTotal = currentDashboardViewModel.NbDocsExtracted;
                }
                transaction.Commit();
            }
            catch (Exception ex)
            {
                // A positive id means a row was already written, so the error is attached to that
                // document and the commit keeps the row; otherwise the writes are rolled back and
                // the error is recorded by file path.
                if (documentID > 0)
                {
                    Utility.AddDocumentError(documentID, Resource.DataImporter_ErrorWhileExtraction + ex.Message, this.currentDashboardViewModel.ImportID, MysqlConnection);
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                    AddDocumentExtractionError(filePath, null, Resource.DataImporter_ErrorWhileExtraction + ex.Message);
                }
                currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.None, string.Format(Resource.DataImporter_ErrorExtraction, filePath), "Red"));
                LogManager.Error(string.Format("Error when extracting document {0}", filePath), typeof(DownloadDataExtracter), ex);
                currentDashboardViewModel.NbDocsErrorExtraction++;
            }
            finally
            {

                DbAccess.CloseConnection(MysqlConnection);
            }
            // The new row's id for inserts, the existing id for updates, or 0 when a failure came
            // before an id was obtained.
            return documentID;
        }
        #endregion
    }
}
