/*
 * Runs the upload import: local documents of the import that have no portal id yet are uploaded to
 * a portal folder that mirrors their path under the shared folder. ImportDocuments stores the
 * UploadConfig in a field, opens one connection and polls in passes, sending each pending document
 * in parallel through the inherited AddPrincipalDocument. When a pass finds no pending document it
 * sets ImportFinished on the dashboard. ImportDocument builds the portal path, splits large files
 * into chunks first, uploads the file, then writes the portal id and MD5 to the document row and,
 * when there is a parent, to the parent row as well.
 */
using DataImporterDAO;
using static DataImporterDAO.DIEnum;
using DICommon;
using DICommon.DMS;
using DICommon.Helper;
using DICommon.Resources;
using MySql.Data.MySqlClient;
using SyviRioApi;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DIImport
{
    public class UploadDataImporter : DataImporter
    {
        /// <summary>
        /// Assigned at the start of each ImportDocuments call and read by ImportDocument from
        /// parallel tasks; null if the serialized configuration is not an UploadConfig.
        /// </summary>
        private UploadConfig uploadConfig;

        /// <summary>
        /// Indique si l'import affiche le message début : "Début import"
        /// </summary>
        public bool DisplayBeginMessage { get; set; }

        /// <summary>
        /// Indique si l'import change ou pas le statut et affiche le message de fin début : "Fin import"
        /// </summary>
        public bool ChangeImportStatusAndDisplayEndMessage { get; set; }

        /// <summary>
        /// Constructeur
        /// </summary>
        public UploadDataImporter(Configuration configuration, bool displayBeginMessage, bool changeImportStatusAndDisplayEndMessage) : base(configuration)
        {
            // The two flags let a caller run this importer without the start message, or without
            // the end message and status change, for example as part of another import.
            configType = CONFIGTYPE_UPLOAD;
            this.DisplayBeginMessage = displayBeginMessage;
            this.ChangeImportStatusAndDisplayEndMessage = changeImportStatusAndDisplayEndMessage;
        }

        /// <summary>
        /// Importer les documents d'un lot d'import pour la configuration pour la configuration Upload
        /// </summary>
        /// <param name="diConfig">DIConfig</param>
        /// <param name="dashboardViewModel">DashboardViewModel</param>
        public override void ImportDocuments(DIConfig diConfig, DashboardViewModel dashboardViewModel)
        {
            MySqlConnection connection = null;

            try
            {
                LogManager.Info("Start documents import to Open Bee Portal", typeof(DataImporter));

                uploadConfig = configuration.SerializedConfig as UploadConfig;

                connection = DbAccess.MySqlConnection(diConfig.DbConfig);
                DbAccess.OpenConnection(connection);

                bool EndExtraction = dashboardViewModel.EndExtraction;
                int iteration = 0;
                List<Document> listDocuments = new List<Document>();

                // boucle d'attente des récupérations des lots
                do
                {
                    dashboardViewModel.SuspendOrStopTreatement();

                    try
                    {
                        // Read before the fetch, so the loop ends only when extraction had already
                        // ended before a pass that found no pending document.
                        EndExtraction = dashboardViewModel.EndExtraction;

                        if (dashboardViewModel.StartImport)
                        {
                            // fin à false donc, démarrer l'import
                            if ((iteration == 0) && DisplayBeginMessage)
                            {
                                /// ajout message début : 'Début import' et nouveau statut 
                                DataImporter.AddStartMessageAndUpdatStatus(dashboardViewModel);
                            }

                            // récupération des documents pour lesquels l'import est à faire localement
                            listDocuments = DbAccess.GetLocalDocuments(dashboardViewModel.ImportID, connection).Where(x => string.IsNullOrEmpty(x.IdPortal)).ToList();

                            // The count is taken after the filter on an empty IdPortal, so rows
                            // already uploaded in a previous pass are skipped and the list empties
                            // as uploads succeed.
                            LogManager.Debug(string.Format("Nb documents to import for iteration number {0} = {1}", iteration + 1, listDocuments.Count), typeof(DataImporter));

                            Parallel.ForEach(listDocuments, new ParallelOptions() { MaxDegreeOfParallelism = diConfig.MaxParallelTasks }, document =>
                            {
                                // Only the document is passed; metadata and versions are not used
                                // by this importer.
                                AddPrincipalDocument(diConfig, dashboardViewModel, document);
                            });

                            LogManager.Debug(string.Format("End import documents for iteration num {0}, wait {1} seconds before next enumeration", iteration + 1, DIConfig.DIConfigInstance.NbSecSleepBetweenEachImport), typeof(DataImporter));
                            iteration++;
                            Thread.Sleep(DIConfig.DIConfigInstance.NbSecSleepBetweenEachImport * 1000);

                            // s'il n'y a plus de documents à importer on met la variable pour sortir de la boucle  
                            if (!listDocuments.Any())
                            {
                                // Set after the pass's sleep, and only when the pass fetched
                                // nothing.
                                dashboardViewModel.ImportFinished = true;
                            }

                        }
                        else
                        {
                            LogManager.Debug(string.Format(@"StartImport={0}, wait {1} seconds before next try", dashboardViewModel.StartImport, DIConfig.DIConfigInstance.NbSecSleepBetweenEachImport), typeof(DataImporter));
                            Thread.Sleep(DIConfig.DIConfigInstance.NbSecSleepBetweenEachImport * 1000);
                        }
                    }
                    // manage exceptions
                    catch (Exception ex)
                    {
                        // Per-pass errors are logged and the loop continues after the error delay;
                        // listDocuments keeps its previous value for the exit test.
                        LogManager.Error(string.Format(@"Error importing documents to Open Bee Portal, wait {0} seconds before next try ", DIConfig.DIConfigInstance.NbSecSleepBetweenEachImportError), typeof(DataImporter), ex);
                        Thread.Sleep(DIConfig.DIConfigInstance.NbSecSleepBetweenEachImportError * 1000);

                        // on réouvre sa connexion si elle a été perdue
                        DataImporter.ReopenLostMySqlConnection(connection);
                    }
                }
                while (!EndExtraction || listDocuments.Any());

                // Without this flag the loop ends with no end message and no status change.
                if (ChangeImportStatusAndDisplayEndMessage)
                {
                    // ajout message fin : 'Fin import' et nouveau statut 
                    DataImporter.AddEndMessageAndUpdatStatus(dashboardViewModel);
                }

                dashboardViewModel.SuspendOrStopTreatement();
            }
            // manage unrecoverable exceptions
            catch (Exception ex)
            {
                // The message is tried as a resource key and falls back to the raw text when no
                // resource has that name.
                var resourceToTxt = Resource.ResourceManager.GetString(ex.Message);
                string errorMessage = string.IsNullOrEmpty(resourceToTxt) ? ex.Message : resourceToTxt;
                DataImporter.StopImportwithErrorMessage(dashboardViewModel, errorMessage);
                dashboardViewModel.StopTreatement();

                throw;
            }
            finally
            {
                // fermer connection
                DbAccess.CloseConnection(connection);
            }
        }

        /// <summary>
        /// Importer document vers portail
        /// </summary>
        /// <param name="diConfig">DIConfig</param>
        /// <param name="dashboardViewModel">DashboardViewModel</param>
        /// <param name="document">Document</param>
        /// <param name="metadatas">List<DocumentMetadata></param>
        /// <param name="versions">List<Document></param>
        protected override void ImportDocument(DIConfig diConfig, DashboardViewModel dashboardViewModel, Document document, MySqlConnection connection, List<DocumentMetadata> metadatas = null, List<Document> versions = null)
        {
            LogManager.Debug($@"Start import document, idDocument {document.Id}", typeof(DataImporter));

            string filename = Path.Combine(document.Path, document.Name + document.Extension);
            // md5Generated starts from Description but is always overwritten by the out argument
            // of the upload call.
            int? idPortalParentDocument; string md5Generated = document.Description;
            string portalPath=string.Empty; string chunkFilesDirectoryPath = string.Empty;
          
            // FileInfo.Length below throws FileNotFoundException if the file is missing, which
            // fails the document before any upload.
            FileInfo fileInfo=new FileInfo(filename);
            bool useRemoteFolder = uploadConfig.SharedFolder.UseRemoteFolder;
            var remoteFolderParams = DIUtility.GetUploadRemoteFolderParams(uploadConfig.SharedFolder);
            string documentPathWithoutPrefix = Utility.RemovePathPrefix(document.Path);

            // Case-insensitive prefix test against the shared folder; when it fails, portalPath
            // stays empty.
            if (documentPathWithoutPrefix.StartsWith(uploadConfig.SharedFolder.Value, StringComparison.OrdinalIgnoreCase))
            {
                // Example: shared folder "D:\share", path "D:\share\a\b\" and PortalFolder
                // "/docs/" give "/docs/" + "a\b\" = "/docs/a\b\"; the two strings are joined with
                // no separator added.
                portalPath = uploadConfig.PortalFolder + documentPathWithoutPrefix.Substring((uploadConfig.SharedFolder.Value).Length).
                    TrimStart(Path.DirectorySeparatorChar);
            }

            // Backslashes become slashes only in this case: "/docs/a\b\" becomes "/docs/a/b".
            if (portalPath.EndsWith(@"\"))
            {
                portalPath=portalPath.TrimEnd('\\').Replace("\\", "/");
            }

            // Large files are first split and sent in chunks; the returned chunk directory is
            // passed to the upload call, which otherwise gets an empty string.
            if (DataImporter.IsFileChunkThresholdExceeded(diConfig.ChunkSizeMB, fileInfo.Length))
            {
                chunkFilesDirectoryPath = DMSHelper.SplitandSendFilebyChunk(diConfig, document, filename, dashboardViewModel);
                
            }
                idPortalParentDocument = DMSHelper.AddDocumentToPortalFolder(diConfig, filename, portalPath, document, useRemoteFolder, remoteFolderParams, out md5Generated,
                    chunkFilesDirectoryPath);
                // The row gets both the portal id and the MD5 returned by the upload, which also
                // takes it out of the next pass's filter.
                DbAccess.UpdateDocument(document.Id, (int)ReportAction.Succeed, dashboardViewModel.ImportID, connection, idPortalParentDocument, md5Generated);
                 
                #region Mise à jours de l'attribut md5 de folder Source

                if (document.ParentId!= null)
                {
                    // The parent row receives the same MD5 as this document.
                    DbAccess.UpdateDocumentMd5(document.ParentId, connection, md5Generated);
                }
                

                    #endregion

                LogManager.Info(string.Format("Document successfully sent to Portal folder (idDocument={0}, idSource={1}, idDocumentPortal {2} , documentPath {3})", document.Id, document.IdSource, idPortalParentDocument, filename), typeof(DataImporter));

            dashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Succeed, string.Format(Resource.DataImporterUI_Message_ImportToPortalFolderSuccess, documentPathWithoutPrefix + document.Name + document.Extension, idPortalParentDocument), "Black"));

            // Parallel tasks share the dashboard and ++ is not atomic, so the lock keeps
            // concurrent increments from being lost.
            lock (dashboardViewModel)
            {
                dashboardViewModel.NbDocsImported++;
            }
        }
    }
}
