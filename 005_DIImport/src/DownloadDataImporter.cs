/*
 * Downloads documents recorded in the local MySQL database from the portal into a local or remote
 * shared folder, and can also write each document's metadata to CSV files. ImportDocuments runs a
 * polling loop over one connection, handing each pending document to AddPrincipalDocument in
 * parallel, and ImportDocument does the per-document work. The dashboard view model is the shared
 * state: its flags gate, pause and end the loop, and its counter and messages report progress.
 * ExportDocumentMetaDataToCSV is called from ImportDocument before the download, and a static lock
 * serialises its CSV writes across the parallel tasks.
 */
using DICommon;
using DataImporterDAO;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using static DataImporterDAO.DIEnum;
using SyviRioApi.Common.Serialisation;
using DICommon.DMS;
using DataImporterDAO.Utility;
using DICommon.Resources;
using DICommon.Helper;

namespace DIImport
{
    /// <summary>
    /// Download variant of DataImporter: the constructor sets configType to the download kind, and
    /// the configuration's serialized config is cast to DownloadConfig on each ImportDocuments run.
    /// </summary>
    public class DownloadDataImporter : DataImporter
    {
        #region Members
        /// <summary>
        /// Set at the start of ImportDocuments and read by ImportDocument, so ImportDocument
        /// depends on ImportDocuments having run first.
        /// </summary>
        private DownloadConfig downloadConfig;
        /// <summary>
        /// Static, so CSV writes from all instances and parallel tasks in this process share one
        /// lock.
        /// </summary>
        private static readonly object lockWriteMetadataCSV = new object();
        #endregion

        #region Contructors
        /// <summary>
        /// The two flags decide whether start and end messages are shown and whether the import
        /// status is changed when the loop ends.
        /// </summary>
        public DownloadDataImporter(Configuration configuration, bool displayBeginMessage, bool changeImportStatusAndDisplayEndMessage)
            : base(configuration)
        {
            configType = CONFIGTYPE_DOWNLOAD;
            this.DisplayBeginEndMessage = displayBeginMessage;
            this.ChangeImportStatusAndDisplayEndMessage = changeImportStatusAndDisplayEndMessage;
        }
        #endregion

        #region Properties
        public bool DisplayBeginEndMessage { get; set; }
        public bool ChangeImportStatusAndDisplayEndMessage { get; set; }
        #endregion

        #region Methods
        public override void ImportDocuments(DIConfig diConfig, DashboardViewModel dashboardViewModel)
        {
            MySqlConnection connection = null;

            try
            {
                LogManager.Info($"Start documents import from Open Bee Portal to local", typeof(DataImporter));
                // The cast gives null if the configuration is not a DownloadConfig, and
                // ImportDocument would then fail when it reads SharedFolder.
                downloadConfig = configuration.SerializedConfig as DownloadConfig;

                // Get Mysql connection
                connection = DbAccess.MySqlConnection(diConfig.DbConfig, true);

                DbAccess.OpenConnection(connection);

                // Read again on each pass, so documents added while extraction is still running
                // are picked up by later passes.
                bool isExtractionFinished = dashboardViewModel.EndExtraction;
                int iteration = 0;

                // List doc to download
                List<Document> documentsToImport = new List<Document>();

                // Polls until extraction has ended and a pass finds no pending documents; when a
                // pass throws, the previous pass's list stays in documentsToImport and still
                // decides whether the loop continues.
                do
                {
                    // To disable upload until the end of the enumeration of the list of all files
                    dashboardViewModel.StartSynchronizationUploadExtraction = false;

                    #region Suspend Import, Synchronization, Upload and/or Extraction Treatement
                    // Upload and extraction are held off first, then this call can pause or stop
                    // work on request before each pass.
                    dashboardViewModel.SuspendOrStopTreatement();
                    #endregion

                    try
                    {
                        // Refreshed before the pass rather than after, so a pass that starts
                        // before extraction ends always leads to at least one more pass.
                        isExtractionFinished = dashboardViewModel.EndExtraction;
                        if (dashboardViewModel.StartImport)
                        {
                            // The start message is shown only on the first pass that actually
                            // imports, not on passes spent waiting for StartImport.
                            if (iteration == 0 && DisplayBeginEndMessage)  // start message
                            {
                                AddStartMessageAndUpdatStatus(dashboardViewModel);
                            }

                            List<Document> versions = null;
                            List<DocumentMetadata> metadatas = null;

                            //get all local documents with idPortal not empty
                            // Get the list of document not already treated
                            documentsToImport = DbAccess.GetLocalDocuments(dashboardViewModel.ImportID, connection)
                                                .Where(x => !String.IsNullOrEmpty(x.IdPortal)).ToList();

                            // Only local documents with a non-empty portal id are kept, because
                            // ImportDocument downloads by that id.
                            LogManager.Debug($"Nb documents to download for iteration number {iteration + 1} = {documentsToImport.Count}", typeof(DataImporter));

                            // MaxParallelTasks limits how many documents are handled at once;
                            // anything shared from these tasks must be locked, as NbDocsImported
                            // and the CSV files are.
                            Parallel.ForEach(documentsToImport, new ParallelOptions { MaxDegreeOfParallelism = diConfig.MaxParallelTasks }, (document) =>
                            {
                                AddPrincipalDocument(diConfig, dashboardViewModel, document, metadatas, versions);
                            });

                            LogManager.Debug($"End download documents for iteration num {iteration + 1}, wait {DIConfig.DIConfigInstance.NbSecSleepBetweenEachImport} seconds before next enumeration", typeof(DataImporter));

                            iteration++;

                            // Wait
                            Thread.Sleep(DIConfig.DIConfigInstance.NbSecSleepBetweenEachImport * 1000);

                            // Treatment End, display message and end thread
                            if (!documentsToImport.Any())   // no document to import
                            {
                                // An empty pass marks the import finished, although the loop keeps
                                // polling until extraction has ended.
                                dashboardViewModel.ImportFinished = true;
                            }
                        }
                        else
                        {
                            // StartImport is false, so this pass only sleeps and checks again,
                            // without counting as an iteration.
                            LogManager.Debug($"StartImport={dashboardViewModel.StartImport}, wait {DIConfig.DIConfigInstance.NbSecSleepBetweenEachImport} seconds before next try", typeof(DataImporter));

                            // Wait before next try
                            Thread.Sleep(DIConfig.DIConfigInstance.NbSecSleepBetweenEachImport * 1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors inside a pass are logged and retried after the error delay rather
                        // than ending the import; the shared connection is reopened in case the
                        // failure dropped it.
                        LogManager.Error($"Error downloading documents from Open Bee Portal to local folder, wait {DIConfig.DIConfigInstance.NbSecSleepBetweenEachImportError} seconds before next try ", typeof(DataImporter), ex);

                        // Wait some time before next try
                        Thread.Sleep(DIConfig.DIConfigInstance.NbSecSleepBetweenEachImportError * 1000);

                        // reopen connection
                        ReopenLostMySqlConnection(connection);
                    }

                    // if extraction is not finished
                    // or there are still documents to import
                } while (!isExtractionFinished || documentsToImport.Any());

                // End message
                if (ChangeImportStatusAndDisplayEndMessage && DisplayBeginEndMessage)
                {
                    // With DisplayBeginEndMessage true but ChangeImportStatusAndDisplayEndMessage
                    // false, neither branch runs and the import status is left as it is.
                    AddEndMessageAndUpdatStatus(dashboardViewModel);
                }
                else if (!DisplayBeginEndMessage)
                {
                    // Without begin and end messages the ended state is still set directly, so
                    // EndImport becomes true.
                    dashboardViewModel.ImportState = new DIMessage(ReportAction.None, Resource.DataImporterUI_Status_Ended, "Black");
                    dashboardViewModel.EndImport = true;
                    LogManager.Info($"End of ImportDocuments", typeof(DataImporter));
                }

                // To enable synchronize and/or upload per configuration after the local files import
                dashboardViewModel.StartSynchronizationUploadExtraction = true;

                #region Suspend Import, Synchronization, Upload and/or Extraction Treatement
                // Upload and extraction are enabled again only after every pending download is
                // done.
                dashboardViewModel.SuspendOrStopTreatement();
                #endregion
            }
            catch (Exception ex)
            {
                // The exception message is first tried as a resource key so that a localised text
                // can be shown, and the raw message is used when no resource matches.
                string exResourceMessage = Resource.ResourceManager.GetString(ex.Message);

                if (string.IsNullOrEmpty(exResourceMessage))
                {
                    exResourceMessage = ex.Message;
                }

                // The dashboard is stopped and the exception is rethrown, so the caller also sees
                // the failure.
                StopImportwithErrorMessage(dashboardViewModel, exResourceMessage);

                dashboardViewModel.StopTreatement();
                throw;
            }
            finally
            {
                // Runs on success and on failure, closing the connection opened at the start of
                // the method.
                DbAccess.CloseConnection(connection);
            }
        }

        /// <summary>
        /// Handles one document end to end: folder preparation, an optional metadata CSV row, the
        /// download, database status updates, then UI feedback.
        /// </summary>
        protected override void ImportDocument(DIConfig diConfig, DashboardViewModel dashboardViewModel, Document document, MySqlConnection connection,
            List<DocumentMetadata> metadatas, List<Document> versions)
        {
            // For example, Path "D:\Out", Name "a" and Extension ".pdf" give "D:\Out\a.pdf".
            string docPath = Path.Combine(document.Path, document.Name + document.Extension);
            string docDirectoryPath = Path.GetDirectoryName(docPath);

            // Local paths get the Windows extended-length prefix, so "D:\Out\a.pdf" becomes
            // "\\?\D:\Out\a.pdf"; paths already starting with a backslash, such as UNC shares, are
            // left unchanged.
            if (!docDirectoryPath.StartsWith("\\"))   // not UNC path
            {
                docDirectoryPath = @"\\?\" + Path.GetDirectoryName(Utility.RemovePathPrefix(docPath));
                docPath = @"\\?\" + Path.Combine(document.Path, document.Name + document.Extension);
            }

            LogManager.Debug($"Start import document, idDocument {document.Id}", typeof(DataImporter));

            // When a remote folder is used, the share is connected with the configured login,
            // domain and decrypted password before any folder is created.
            bool mountRemoteFolder = downloadConfig.SharedFolder.UseRemoteFolder;
            RemoteFolderParams remoteFolderConfig = downloadConfig.SharedFolder.RemoteFolderSettings;

            // Manage remote folder
            if (mountRemoteFolder)
            {
                // The using block ends the connection to the share after the folder is created,
                // before the download runs.
                using (UNCAccessWithCredentials unc = new UNCAccessWithCredentials())
                {
                    // We need to mount remote folder before creating any directories or files
                    // check access to remote folder  
                    if (unc.NetUseWithCredentials(downloadConfig.SharedFolder.Value, remoteFolderConfig.Login,
                        remoteFolderConfig.Domain, DataImporterDAO.Utility.Encryption.Decrypt(remoteFolderConfig.Password, "ENCRYPTION_KEY_PLACEHOLDER")))
                    {
                        // The target folder is created only on the remote-folder path; for a local
                        // folder it is left to the download step.
                        if (docDirectoryPath != null && !Directory.Exists(docDirectoryPath))
                        {
                            Directory.CreateDirectory(docDirectoryPath);
                        }
                    }
                    else
                    {
                        // Failing to connect to the share throws, and the error propagates out of
                        // ImportDocument.
                        throw new Exception(string.Format(Resource.DataImporter_RemoteFolderAccessError, docDirectoryPath));
                    }
                }
            }

            // An existing target file that fails the validity check stops this document before
            // anything is overwritten.
            if (File.Exists(docPath) && !Utility.IsFileValid(docPath))
            {
                throw new Exception(string.Format(Resource.DataImporter_DocumentAccessError, docPath));
            }

            #region Export MetaData to CsvMetaData
            // The metadata row is written before the download, so a failed download can still
            // leave a CSV row behind.
            if (downloadConfig.IsMetadataExported)
            {
                ExportDocumentMetaDataToCSV(diConfig, document, dashboardViewModel.ImportID, docPath, downloadConfig.SharedFolder.Value);
            }
            #endregion

            // Download
            DMSHelper.DownloadDocumentInLocal(document.IdPortal, diConfig, docPath, docDirectoryPath);

            // The document is marked Sent only after the download call returns, and its parent, if
            // there is one, is marked Sent too.
            DbAccess.UpdateDocument(document.Id, (int)DocumentStatus.Sent, dashboardViewModel.ImportID, connection);

            if (document.ParentId != null)
            {
                DbAccess.UpdateDocument((int)document.ParentId, (int)DocumentStatus.Sent, dashboardViewModel.ImportID, connection);
            }

            LogManager.Info($"Document successfully sent to local folder (idDocument={document.Id}, " +
                $"documentPath {docPath}, idDocumentPortal {document.IdPortal}, idSource={document.IdSource})", typeof(DataImporter));

            // Display message on ui
            dashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Info, string.Format(Resource.DataImporterUI_Message_ImportDownloadSuccess,
                                            document.Id, document.IdPortal), "Black"));

            // The counter is updated from parallel tasks, so a lock keeps increments from being
            // lost.
            lock (dashboardViewModel)
            {
                dashboardViewModel.NbDocsImported++;
            }
        }

        /// <summary>
        /// Export Metadata to Csv
        /// </summary>
        /// <param name="diConfig"></param>
        /// <param name="document"></param>
        /// <param name="importID"></param>
        public void ExportDocumentMetaDataToCSV(DIConfig diConfig, Document document, int importID, string documentPath, string sharedFolder)
        {
            // Rows are appended to one CSV file per import and typology, and a header is written
            // only when the file is created; any error is logged and rethrown.
            try
            {
                // The typology comes back through the out parameter and names both the folder and
                // the file.
                List<Metadata2> metadataList = DMSHelper.GetMetadataList(document.IdPortal, diConfig, out string typological);
                List<string> metaDataValues = metadataList.Select(x => x.value).ToList();
                // For example, import 12 with typology "Invoice" writes to
                // "<sharedFolder>\_MetadataCSV\Invoice\12_Invoice.csv".
                string fileName = $"{importID}_{typological}.csv";

                // Add document path
                var paths = new CsvDocumentDatas(document.IdPortal, metaDataValues, documentPath);
                var metadataFinal = new List<CsvDocumentDatas>();
                metadataFinal.Add(paths);

                // Add header
                List<string> metadataIds = metadataList.Select(x => x.idMetadata).ToList();
                // The header is built the same way as the data row, with "Id Document", then the
                // metadata ids in the same order as the values, then "Path", so the columns line
                // up.
                var headers = new CsvDocumentDatas("Id Document", metadataIds, "Path");
                var headerFinal = new List<CsvDocumentDatas>();
                headerFinal.Add(headers);

                // Documents CSV metadata path
                string csvMetadataParentPath = System.IO.Path.Combine(sharedFolder, "_MetadataCSV");
                string csvMetadataPath = System.IO.Path.Combine(csvMetadataParentPath, typological);

                // Gets the same extended-length prefix as document paths unless the path already
                // starts with a backslash.
                if (!csvMetadataPath.StartsWith("\\"))
                {
                    csvMetadataPath = @"\\?\" + System.IO.Path.Combine(csvMetadataParentPath, typological);
                }
                var csvFile = csvMetadataPath + "\\" + fileName;

                // Export
                lock (lockWriteMetadataCSV)
                {
                    // Checking whether the file exists inside the lock ensures only the first
                    // writer adds the header, even when parallel tasks share one typology.
                    bool isHeader = false;
                    if (!File.Exists(csvFile))
                    {
                        isHeader = true;
                    }

                    LogManager.Debug($"Start exporting document metadata to csv file (idDocument={document.Id}, csvFilePath={csvFile})", typeof(DownloadDataImporter));


                    DIUtility.ExportDocumentDataToCsv(metadataFinal, headerFinal, csvMetadataPath, csvFile, isHeader);

                    LogManager.Info($"Document metadata exported to csv file. (idDocument={document.Id})", typeof(DownloadDataImporter));
                }
            }
            catch (Exception ex)
            {
                // Rethrowing means a CSV failure also stops the download of this document in
                // ImportDocument.
                LogManager.Error($"Error when exporting document metadata to csv file. (idDocument={document.Id})", typeof(DownloadDataImporter), ex);
                throw;
            }
        }
        #endregion
    }
}
