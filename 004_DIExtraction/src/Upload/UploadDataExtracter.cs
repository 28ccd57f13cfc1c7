/*
 * Turns the files of a shared folder into document records for upload to a portal folder, once or
 * on a repeating schedule run on a background task. ExtractFiles lists the folder's files and
 * matches each one against the portal folder's documents and this import's stored documents.
 * GetExtractAction then decides whether the file is new, a re-extraction of a failed document, a
 * new version or unchanged. ExtractDocument writes the record inside a transaction. Dashboard
 * totals and counters are adjusted per file, and StartImport is raised. The synchronization
 * extracter calls ExtractFiles directly after assigning currentUploadConfig and
 * currentDashboardViewModel itself.
 */
using DataImporterDAO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DICommon;
using static DataImporterDAO.DIEnum;
using DICommon.Helper;
using DICommon.DMS;
using DIEnum = DataImporterDAO.DIEnum;
using Resources = DICommon.Resources;

namespace DIExtraction.Upload
{
    public class UploadDataExtracter : DataExtracter
    {
        /// <summary>
        /// Filled by ExtractDocuments or assigned directly by a caller. ExtractFiles needs
        /// PortalFolderId, PortalFolder and SharedFolder to be set.
        /// </summary>
        public UploadConfig currentUploadConfig;
        /// <summary>
        /// When true, each start message carries the upload label, and every document extracted
        /// with an id gets "Upload" metadata.
        /// </summary>
        public bool DisplayTypeImport { set; get; }

        public UploadDataExtracter(bool displayTypeImport)
        {
            DisplayTypeImport = displayTypeImport;
        }

        /// <summary>
        /// Rejects a missing configuration through CheckNullConfiguration before queuing anything.
        /// The task then runs on the object returned by Clone, not on the configuration's own
        /// object.
        /// </summary>
        public override void ExtractDocuments(Configuration configuration, DashboardViewModel dashboardViewModel)
        {
            LogManager.SetThreadContextId(System.Threading.Thread.CurrentThread.ManagedThreadId);
            LogManager.Info("Start folder to portal documents extraction ", typeof(UploadDataExtracter));
            currentDashboardViewModel = dashboardViewModel;
            var uploadConfig = configuration.SerializedConfig as UploadConfig;
            CheckNullConfiguration(uploadConfig);
            currentUploadConfig = uploadConfig.Clone() as UploadConfig;
            Task.Factory.StartNew(() =>
            {
                ExtractFolderFiles();
            }, dashboardViewModel.TokenSource.Token);

        }

        /// <summary>
        /// Returns the id of the record written. This is 0 when the insert or update step failed.
        /// For re-extractions it is the existing id once the update and error deletion have gone
        /// through.
        /// </summary>
        private int ExtractDocument(string filePath, Document documentToExtract, ExtractionAction uploadExtractionAction, bool documentExistsInDatabase)
        {
            string filePathWithoutPrefix = Utility.RemovePathPrefix(filePath);
            LogManager.Info(string.Format("Start extracting file {0}", filePath), typeof(UploadDataExtracter));
            if (DisplayTypeImport)
                currentDashboardViewModel.AddDIMessage(new DIMessage(DIEnum.ReportAction.DataImportReport, string.Format(Resources.Resource.DataImporterUI_StartExtractionDocument + " (" + Resources.Resource.DataImporterUI_Upload + ")", filePathWithoutPrefix), "Black"));
            else
                currentDashboardViewModel.AddDIMessage(new DIMessage(DIEnum.ReportAction.DataImportReport, string.Format(Resources.Resource.DataImporterUI_StartExtractionDocument, filePathWithoutPrefix), "Black"));

            // Stays 0 until the action's database step succeeds. The catch uses it to choose
            // between committing an error on the record and rolling back.
            int documentId = 0;
            var transaction = MysqlConnection.BeginTransaction();
            try
            {
                switch (uploadExtractionAction)
                {
                    // New and VersionExtract both insert a record. They differ only in the
                    // ParentId and Version that GetExtractAction set on the document.
                    case ExtractionAction.New:
                        documentId = DbAccess.InsertDocument(documentToExtract, currentDashboardViewModel.ImportID, MysqlConnection);
                        break;
                    // The existing failed record is reused: its error messages are deleted and it
                    // is taken off the import-error count.
                    case ExtractionAction.ReExtract:
                        DbAccess.UpdateDocument(documentToExtract.Id, null, currentDashboardViewModel.ImportID, MysqlConnection);
                        DbAccess.DeleteErrorMessagesForDocument(documentToExtract.Id);
                        documentId = documentToExtract.Id;
                        currentDashboardViewModel.NbDocsErrorImport--;
                        break;
                    case ExtractionAction.ReExtractVersion:
                        DbAccess.UpdateDocumentVersion(documentToExtract.Id, null, currentDashboardViewModel.ImportID, documentToExtract.Version.Value, MysqlConnection);
                        DbAccess.DeleteErrorMessagesForDocument(documentToExtract.Id);
                        documentId = documentToExtract.Id;
                        currentDashboardViewModel.NbDocsErrorImport--;
                        break;
                    case ExtractionAction.VersionExtract:
                        documentId = DbAccess.InsertDocument(documentToExtract, currentDashboardViewModel.ImportID, MysqlConnection);
                        break;
                }
                LogManager.Info(string.Format("Document {0} successufully extracted ", filePath), typeof(UploadDataExtracter));
                // Counter rules: New adds one extracted. VersionExtract of a document already in
                // this import's records takes one off imported. ReExtract or ReExtractVersion of a
                // stored record changes neither counter. Any other case, such as a version of a
                // portal-only file, adds one extracted.
                if (uploadExtractionAction == ExtractionAction.New)
                    currentDashboardViewModel.NbDocsExtracted++;
                else if (uploadExtractionAction == ExtractionAction.VersionExtract && documentExistsInDatabase)
                    currentDashboardViewModel.NbDocsImported--;
                else if (!((uploadExtractionAction == ExtractionAction.ReExtract || uploadExtractionAction == ExtractionAction.ReExtractVersion) && documentExistsInDatabase))
                    currentDashboardViewModel.NbDocsExtracted++;

                // Keeps the total at least as large as the extracted count. For example, with
                // total 5 and extracted now 6, NbDocsTotal becomes 6 and NbDocstoImportTotal is
                // set from _nbDocsTotal.
                if (currentDashboardViewModel._nbDocsTotal < currentDashboardViewModel.NbDocsExtracted)
                {
                    currentDashboardViewModel.NbDocsTotal = currentDashboardViewModel.NbDocsExtracted;
                    currentDashboardViewModel.NbDocstoImportTotal = currentDashboardViewModel._nbDocsTotal;
                }

                transaction.Commit();
            }
            catch (Exception ex)
            {
                // If a record id exists, the error is attached to that record and the transaction
                // is committed, so the record stays. Otherwise the transaction is rolled back and
                // the error is recorded against the file path only.
                if (documentId > 0)
                {
                    Utility.AddDocumentError(documentId, Resources.Resource.DataImporter_ErrorWhileExtraction + ex.Message, currentDashboardViewModel.ImportID, MysqlConnection);
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                    AddDocumentExtractionError(filePath, null, Resources.Resource.DataImporter_ErrorWhileExtraction + ex.Message);
                }
                currentDashboardViewModel.AddDIMessage(new DIMessage(DIEnum.ReportAction.DataImportReport, string.Format(Resources.Resource.DataImporter_ErrorExtraction, filePath), "Red"));
                LogManager.Error(string.Format("Error when extracting document {0}", filePath), typeof(UploadDataExtracter), ex);
                currentDashboardViewModel.NbDocsErrorExtraction++;
            }
            finally
            {
                // The connection is closed after every document, whether it succeeded or failed.
                DbAccess.CloseConnection(MysqlConnection);
            }
            return documentId;
        }

        /// <summary>
        /// Errors are logged and rethrown, so the caller's catch decides whether the run stops or
        /// the next pass follows.
        /// </summary>
        public void ExtractFiles()
        {
            try
            {
                // Drops any path containing "_MetadataCSV" anywhere, folder names included.
                var filesToExtract = GetSourceFilesToExtract().Where(x => !x.Contains("_MetadataCSV")).ToList();
                IDictionary<string, FolderDocument> uploadDocuments = new Dictionary<string, FolderDocument>();
                // This exact message text is matched in ExtractFolderFiles to show a dedicated
                // error, so rewording it changes which error is shown. The check runs after the
                // folder listing, so folder-access errors surface first.
                if (currentUploadConfig.PortalFolderId == null)
                    throw new Exception("PortalFolderId is null");

                // This import's stored documents, keyed by file path. They are looked up below
                // with the prefixed path built in the loop.
                var allDocuments = DbAccess.GetDocumentsbyPath(currentDashboardViewModel.ImportID, MysqlConnection);
                // Indexes the portal folder's documents by portal path. For a duplicate path the
                // first entry is kept and each later one is only logged.
                foreach (var doc in DMSHelper.GetFolderFilesModified(currentUploadConfig.PortalFolderId, currentDashboardViewModel, MysqlConnection, false))
                {
                    FolderDocument folderDocument = new FolderDocument
                    {
                        Id = doc.Id,
                        Checksum = doc.Checksum,
                        ImportStatus = doc.Status
                    };
                    if (!uploadDocuments.ContainsKey(doc.Path))
                    {
                        uploadDocuments.Add(doc.Path, folderDocument);
                    }
                    else
                    {
                        LogManager.Error($"Duplicate key detected for PortalDocument.Path: {doc.Path}", GetType());
                    }
                }
                FilingCategory fc = DbAccess.GetsourceFilingCategory(currentDashboardViewModel.ImportID, MysqlConnection);
                // The id of the first metadata belonging to the import's filing category, or 0 if
                // there is none.
                int idMetadata = Metadatas.Where(x => x.FilingCategoryId == fc.Id).ToList().Select(x => x.Id).FirstOrDefault();

                // The total only grows when the listing exceeds it, and the count is added rather
                // than assigned. For example, total 0 and 40 files give total 40, and to-import
                // becomes 40 plus the stored source-document count.
                if (filesToExtract.Count > currentDashboardViewModel.NbDocsTotal)
                {
                    currentDashboardViewModel.NbDocsTotal += filesToExtract.Count;
                    currentDashboardViewModel.NbDocstoImportTotal = currentDashboardViewModel.NbDocsTotal + DbAccess.GetCountSourceDocuments(currentDashboardViewModel.ImportID, MysqlConnection);
                }

                for (int i = 0; i < filesToExtract.Count; i++)
                {
                    // Logs progress every 100 files. For example, i = 200 of 800 logs 25.0%.
                    if (i > 0 && i % 100 == 0)
                        LogManager.Info(string.Format("Extraction in progress {0} of {1} ({2}%)", i, filesToExtract.Count, Math.Round((decimal)i * 100 / filesToExtract.Count, 1)), GetType());
                    Document documentToExtract = null;
                    string filePath = filesToExtract[i];

                    // A path without a leading backslash gets the \\?\ extended-length prefix,
                    // while paths that already start with a backslash are kept. This form is used
                    // for the stored-record lookup and for all file access.
                    if (!filePath.StartsWith(@"\"))
                        filePath = @"\\?\" + filePath;

                    FolderDocument uploadDocument;
                    // Builds the portal-side path: remove the prefix, switch to forward slashes,
                    // drop the shared folder plus one separator, then prepend PortalFolder. For
                    // example, SharedFolder C:\share and file C:\share\a\b.txt give PortalFolder +
                    // "a/b.txt". This assumes Value has no trailing separator.
                    var relatifPath = currentUploadConfig.PortalFolder + Utility.RemovePathPrefix(filePath).Replace('\\', '/').Substring(currentUploadConfig.SharedFolder.Value.Length + 1);
                    // A missing key leaves uploadDocument null, which means New unless a stored
                    // record is found next.
                    uploadDocuments.TryGetValue(relatifPath, out uploadDocument);

                    FolderDocument portalDocument = allDocuments.Where(x => x.Key == filePath).Select(x => x.Value).FirstOrDefault();
                    // When a stored record exists, its Id and ImportStatus win. The portal
                    // checksum is kept when both exist; the stored checksum is used when only the
                    // stored record exists.
                    if (portalDocument != null && uploadDocument == null)
                    {
                        uploadDocument = new FolderDocument
                        {
                            Id = portalDocument.Id,
                            ImportStatus = portalDocument.ImportStatus,
                            Checksum = portalDocument.Checksum
                        };
                    }
                    else if (portalDocument != null)
                    {
                        uploadDocument.Id = portalDocument.Id;
                        uploadDocument.ImportStatus = portalDocument.ImportStatus;
                    }
                    ExtractionAction uploadExtractionAction = GetExtractAction(filePath, uploadDocument, out documentToExtract);
                    if (uploadExtractionAction != ExtractionAction.None)
                    {
                        // Description receives the file's MD5 checksum, computed the same way
                        // GetExtractAction computes the value it compares.
                        if (documentToExtract != null)
                            documentToExtract.Description = DIUtility.CalculateChecksumMd5(currentUploadConfig.SharedFolder.UseRemoteFolder, filePath, DIUtility.GetUploadRemoteFolderParams(currentUploadConfig.SharedFolder));
                        bool fileExistsInBdd = portalDocument != null;
                        // For a file with no stored record in this import, ParentId and Version
                        // are cleared. A version extraction of a portal-only file is therefore
                        // written as a plain document.
                        if (!fileExistsInBdd)
                        {
                            documentToExtract.ParentId = null;
                            documentToExtract.Version = null;
                        }
                        // Receives 0 on a failed insert, which also skips the metadata insert
                        // below.
                        documentToExtract.Id = ExtractDocument(filePath, documentToExtract, uploadExtractionAction, fileExistsInBdd);
                        // Raised at the first extracted document rather than after the whole
                        // folder.
                        if (!currentDashboardViewModel.StartImport)
                            currentDashboardViewModel.StartImport = true;

                        if (DisplayTypeImport && documentToExtract.Id > 0)
                            DbAccess.InsertDocumentMetadatas(documentToExtract, idMetadata, "Upload", MysqlConnection);
                    }
                    // Every file that is not New shrinks both totals while the total exceeds
                    // extracted plus errors. For example, total 10, extracted 3 and errors 1 with
                    // an unchanged file give total 9.
                    if (uploadExtractionAction != ExtractionAction.New && currentDashboardViewModel.NbDocsTotal > currentDashboardViewModel.NbDocsExtracted + currentDashboardViewModel.NbDocsErrorExtraction)
                    {
                        currentDashboardViewModel.NbDocsTotal--;
                        currentDashboardViewModel.NbDocstoImportTotal--;
                    }

                    // Matched portal entries are removed, so what remains are portal documents
                    // with no file in the folder.
                    if(uploadDocument != null)
                        uploadDocuments.Remove(relatifPath);

                    currentDashboardViewModel.SuspendOrStopTreatement();
                }

                // Raised even when nothing was extracted.
                if (!currentDashboardViewModel.StartImport)
                    currentDashboardViewModel.StartImport = true;
            }
            catch (Exception exGetSourceFiles)
            {
                LogManager.Error("Error in ExtractFiles", GetType(), exGetSourceFiles);
                throw;
            }
            finally
            {
                DbAccess.CloseConnection(MysqlConnection);
            }
        }

        /// <summary>
        /// Builds a Document from the file and picks the action. No match gives New. Error status
        /// gives ReExtract or ReExtractVersion. A checksum comparison happens only when the status
        /// is non-null, the file is valid and content comparison is enabled; otherwise the result
        /// is None. Any exception gives None with a null document.
        /// </summary>
        private ExtractionAction GetExtractAction(string filePath, FolderDocument uploadDocument, out Document documentToExtract)
        {
            ExtractionAction result;
            try
            {
                documentToExtract = new Document
                {
                    Name = Path.GetFileNameWithoutExtension(filePath),
                    Extension = Path.GetExtension(filePath)
                };
                // The directory is stored with a trailing backslash, and an empty path gives just
                // a backslash.
                documentToExtract.Path = (string.IsNullOrEmpty(filePath) ? string.Empty : Path.GetDirectoryName(filePath)) + @"\";

                // Every candidate gets a fresh GUID, including candidates that end up as None.
                documentToExtract.IdSource = Guid.NewGuid().ToString();
                documentToExtract.CreationDate = (string.IsNullOrEmpty(filePath) ? DateTime.Now : File.GetCreationTime(filePath)).ToString("yyyy-MM-dd HH:mm:ss");

                if (uploadDocument == null)
                {
                    result = ExtractionAction.New;
                }
                else if (uploadDocument.ImportStatus == (int)DIEnum.ImportStatus.Error)
                {
                    LogManager.Info(string.Format("File in error waiting for reextraction {0} (id={1})", filePath, uploadDocument.Id), GetType());

                    // Keeps the current highest version. A value of 0 returns ReExtract; anything
                    // else returns ReExtractVersion, whose update uses that version.
                    documentToExtract.Version = DbAccess.GetMaxVersionNumber(uploadDocument.Id, MysqlConnection);
                    documentToExtract.Id = uploadDocument.Id;
                    if (documentToExtract.Version == 0)
                        return ExtractionAction.ReExtract;
                    else
                        return ExtractionAction.ReExtractVersion;
                }
                else if (uploadDocument.ImportStatus != null && Utility.IsFileValid(filePath) && DIConfig.DIConfigInstance.CompareContentFileLocalToPortal)
                {
                    string checksum = DIUtility.CalculateChecksumMd5(currentUploadConfig.SharedFolder.UseRemoteFolder, filePath, DIUtility.GetUploadRemoteFolderParams(currentUploadConfig.SharedFolder));
                    if (uploadDocument.Checksum != checksum)
                    {
                        LogManager.Info(string.Format("File modified {0} (id={1})", filePath, uploadDocument.Id), typeof(UploadDataExtracter));

                        documentToExtract.ParentId = uploadDocument.Id;
                        // Example: a highest version of 2 gives a new document with version 3 and
                        // ParentId set to the existing id.
                        documentToExtract.Version = DbAccess.GetMaxVersionNumber(uploadDocument.Id, MysqlConnection) + 1;
                        result = ExtractionAction.VersionExtract;
                    }
                    else
                    {
                        LogManager.Debug(string.Format("File NOT modified {0} (id={1})", filePath, uploadDocument.Id), GetType());
                        result = ExtractionAction.None;
                    }
                }
                else
                {
                    // A null status, an invalid file or disabled content comparison all give None,
                    // even when the file's contents changed.
                    result = ExtractionAction.None;
                }
            }
            catch (Exception ex)
            {
                currentDashboardViewModel.AddDIMessage(new DIMessage(DIEnum.ReportAction.DataImportReport, string.Format(Resources.Resource.DataImporter_ErrorExtraction, filePath), "Red"));
                LogManager.Error(string.Format("Error while comparing file {0}", filePath), GetType(), ex);
                // The caller tests the action before touching the document, so this null is not
                // dereferenced there.
                documentToExtract = null;
                result = ExtractionAction.None;
            }
            return result;
        }

        public List<string> GetSourceFilesToExtract()
        {
            try
            {
                var sourceFolder = currentUploadConfig.SharedFolder;
                LogManager.Debug("Start getting files in shared folder", GetType());
                LogManager.Debug("Loop over " + sourceFolder.Value, GetType());
                List<string> sourceFiles = new List<string>();
                // A remote folder is checked by CheckSharedFolderAccess. A local folder must be
                // non-empty and exist, otherwise the access-error message is logged and thrown.
                if (sourceFolder.UseRemoteFolder)
                {
                    CheckSharedFolderAccess(sourceFolder);
                }
                else if (string.IsNullOrEmpty(sourceFolder.Value) || !Directory.Exists(sourceFolder.Value))
                {
                    LogManager.Error(string.Format(Resources.Resource.DataImporter_RemoteFolderAccessError, sourceFolder.Value), typeof(DataExtracter));
                    throw new Exception(string.Format(Resources.Resource.DataImporter_RemoteFolderAccessError, sourceFolder.Value));
                }

                DirectoryInfo hdDirectoryInWhichToSearch = new DirectoryInfo(sourceFolder.Value);
                // Lists every file in every subfolder.
                FileInfo[] filesInDir = hdDirectoryInWhichToSearch.GetFiles("*.*", SearchOption.AllDirectories);
                var allSourceFiles = filesInDir.Select(p => p.FullName).ToList();

                List<string> filesIgnored = new List<string>();
                if (allSourceFiles.Any())
                {
                    foreach (string itemRegex in DIConfig.DIConfigInstance.IgnoreFileMatchRegex)
                    {
                        // Each pattern is matched against the file name only. A file matching
                        // several patterns is added once per pattern, which is why Distinct
                        // follows.
                        filesIgnored.AddRange(allSourceFiles.Where(i => new Regex(itemRegex).IsMatch(Path.GetFileName(i))));
                    }

                    filesIgnored = filesIgnored.Distinct().ToList();
                }

                foreach (var fileIg in filesIgnored)
                {
                    LogManager.Info(String.Format("File ignored {0}", fileIg), GetType());
                }

                // Except also removes duplicate entries from the result.
                sourceFiles = allSourceFiles.Except(filesIgnored).ToList();

                LogManager.Info(string.Format("{0} file(s) to extract for import id {1}", sourceFiles?.Count, currentDashboardViewModel.ImportID), typeof(UploadDataExtracter));
                LogManager.Debug("End getting files from shared folder", typeof(UploadDataExtracter));

                return sourceFiles;
            }
            catch (Exception ex)
            {
                LogManager.Error("Error in GetSourceFilesToExtract", GetType(), ex);
                throw;
            }
        }

        /// <summary>
        /// Task body. With automatic upload off, it runs one ExtractFiles pass and reports the end.
        /// Otherwise it loops: extract, wait for ImportFinished unless the pass failed, pause 5
        /// seconds, announce the next date, then count down the interval second by second.
        /// </summary>
        private void ExtractFolderFiles()
        {
            try
            {
                var isErrorFound = false;
                currentDashboardViewModel.SuspendOrStopTreatement();
                if (!currentUploadConfig.AutomaticUpload.IsEnabled)
                {
                    LogManager.Debug("Watch for folder Portal files", typeof(UploadDataExtracter));

                    ExtractFiles();

                    AddEndMessageAndUpdatStatus(currentDashboardViewModel);
                }
                else
                {
                    // Hours are turned into minutes: 3 hours gives 180, so the countdown runs
                    // 10800 one-second checks.
                    int frequency = currentUploadConfig.AutomaticUpload.FrequencyValue;
                    if (currentUploadConfig.AutomaticUpload.FrequencyType == Resources.Resource.DataImporter_Hours)
                        frequency = frequency * 60;

                    while (true)
                    {
                        LogManager.Debug("Watch for folder Portal files", typeof(UploadDataExtracter));
                        isErrorFound = false;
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
                            // A failed pass does not wait for the import to finish.
                            isErrorFound = true;
                            currentDashboardViewModel.AddDIMessage(new DIMessage(DIEnum.ReportAction.DataImportReport, Resources.Resource.DataImporter_ErrorWhileExtraction, "Red"));
                        }
                        // Polls once a second for the import side to set ImportFinished, checking
                        // for pause or stop each time.
                        while (currentDashboardViewModel.ImportFinished == false && !isErrorFound)
                        {
                            System.Threading.Thread.Sleep(1000);
                            currentDashboardViewModel.SuspendOrStopTreatement();
                        }

                        // Reset so the next pass waits for its own import.
                        currentDashboardViewModel.ImportFinished = false;
                        // This extra 5-second pause comes before the next date is computed, so the
                        // date shown is 5 seconds later than it would be without it.
                        System.Threading.Thread.Sleep(5000);
                        DateTime nextExtractionDate = DateTime.Now.AddMinutes(frequency);
                        DataExtracter.AddNextExtractionDateMessage(currentDashboardViewModel, nextExtractionDate);
                        LogManager.Info(string.Format("Next extraction on {0}", nextExtractionDate), GetType());

                        // One-second steps let a pause or stop take effect during the interval.
                        for (int i = 0; i < (frequency * 60); i++)
                        {
                            System.Threading.Thread.Sleep(1000);
                            currentDashboardViewModel.SuspendOrStopTreatement();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Three endings. Cancellation shows the exception's message without
                // StopTreatement. A missing portal folder id, recognized by its message text,
                // shows a dedicated message. Any other error shows the generic message and calls
                // StopTreatement.
                if (e.GetType() == typeof(OperationCanceledException))
                {
                    LogManager.Error("Operation canceled", GetType(), e);
                    AddEndErrorMessageAndUpdatStatus(currentDashboardViewModel, e.Message);
                }
                else if (e.Message == "PortalFolderId is null")
                {
                    LogManager.Error("Error when extracting documents: PortalFolderId is null", GetType(), e);
                    AddEndErrorMessageAndUpdatStatus(currentDashboardViewModel, Resources.Resource.DataImporter_ErrorWhileExtraction_PortalIdMissing);
                }
                else
                {
                    LogManager.Error("An error encountred on Extract Files for folder to portal data extracter", GetType(), e);
                    AddEndErrorMessageAndUpdatStatus(currentDashboardViewModel, Resources.Resource.DataImporter_ErrorWhileExtraction);
                    currentDashboardViewModel.StopTreatement();
                }
            }
        }
    }
}
