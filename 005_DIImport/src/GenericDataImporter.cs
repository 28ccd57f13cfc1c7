/*
 * Runs the generic import: the import's source documents are read from MySQL in polling passes,
 * their metadata is loaded in one query per pass, and each document is uploaded to the portal with
 * its own metadata. ImportDocuments wraps the whole run in a retry loop: each attempt validates
 * the API key, opens a new connection and polls until extraction has ended and a pass finds
 * nothing. Documents are handed in parallel to the inherited AddPrincipalDocument. ImportDocument
 * is the override for one document: it uploads the file, records the portal id, optionally deletes
 * the source file and removes its temporary metadata file.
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
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DIImport
{
    public class GenericDataImporter : DataImporter
    {
        /// <summary>
        /// Assigned at the start of each attempt and read by ImportDocument from parallel tasks; it
        /// is null if the serialized configuration is not a GenericConfig.
        /// </summary>
        private GenericConfig genericConfig;

        /// <summary>
        /// Constructeur
        /// </summary>
        public GenericDataImporter(Configuration configuration) : base(configuration)
        {
            configType = CONFIGTYPE_GENERIC;
        }

        /// <summary>
        /// Importer les documents d'un lot d'import pour la configuration pour la configuration Générique
        /// </summary>
        /// <param name="diConfig">DIConfig</param>
        /// <param name="dashboardViewModel">DashboardViewModel</param>
        public override void ImportDocuments(DIConfig diConfig, DashboardViewModel dashboardViewModel)
        {
            MySqlConnection connection = null;

            bool isRepeat = true;

            // Counts failed attempts across retries; it is never reset after a successful pass.
            int nbAttempts = 0;

            while (isRepeat)
            {
                try
                {
                    LogManager.Info(string.Format(@"Start documents import to Open Bee Portal (ID={0})", dashboardViewModel.ImportID), typeof(DataImporter));

                    genericConfig = configuration.SerializedConfig as GenericConfig;

                    // Runs before the connection is opened, so an invalid key counts as a failed
                    // attempt and is retried like any other error.
                    DMSHelper.ValidateApiKey(diConfig);

                    // connection
                    connection = DbAccess.MySqlConnection(diConfig.DbConfig);
                    DbAccess.OpenConnection(connection);

                    bool EndExtraction = dashboardViewModel.EndExtraction;
                    // A retry starts again at iteration 0, so the start message and status update
                    // run again on the first pass of each attempt.
                    int iteration = 0;
                    List<Document> listDocuments = new List<Document>();

                    // boucle d'attente des récupérations des lots
                    do
                    {
                        // Outside the inner try, so anything it throws ends the attempt and is
                        // handled by the outer catches.
                        dashboardViewModel.SuspendOrStopTreatement();

                        try
                        {
                            EndExtraction = dashboardViewModel.EndExtraction;

                            if (dashboardViewModel.StartImport)
                            {
                                // fin à false donc, démarrer l'import
                                if (iteration == 0)
                                {
                                    /// ajout message début : 'Début import' et nouveau statut 
                                    DataImporter.AddStartMessageAndUpdatStatus(dashboardViewModel);
                                }

                                // A new empty list, so the union below adds no ids and each
                                // document reports one version in its messages.
                                List<Document> versions = new List<Document>();
                                List<DocumentMetadata> metadatas = null;

                                listDocuments = DbAccess.GetSourceDocuments(dashboardViewModel.ImportID, connection);

                                // One query loads metadata for every document in the pass instead
                                // of one query per document.
                                metadatas = DbAccess.DocumentMetadatas(connection, listDocuments.Select(x => x.Id).Union(versions.Select(y => y.Id)).ToList());

                                LogManager.Debug(string.Format("Nb documents to import for iteration number {0} = {1}", iteration + 1, listDocuments.Count), typeof(DataImporter));

                                Parallel.ForEach(listDocuments, new ParallelOptions() { MaxDegreeOfParallelism = diConfig.MaxParallelTasks }, document =>
                                {
                                    // Each task filters the shared list to its own document's
                                    // rows; the shared list is only read here.
                                    List<DocumentMetadata> listeMetaData = metadatas.Where(x => x.DocumentId == document.Id).ToList();

                                    AddPrincipalDocument(diConfig, dashboardViewModel, document, listeMetaData, versions);
                                });

                                LogManager.Debug(string.Format("End import documents for iteration num {0}, wait {1} seconds before next enumeration", iteration + 1, DIConfig.DIConfigInstance.NbSecSleepBetweenEachImport), typeof(DataImporter));
                                iteration++;
                                Thread.Sleep(DIConfig.DIConfigInstance.NbSecSleepBetweenEachImport * 1000);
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
                            // Per-pass errors are logged and the loop continues after the error
                            // delay; listDocuments keeps its previous value for the exit test.
                            LogManager.Error(string.Format(@"Error importing documents to Open Bee Portal, wait {0} seconds before next try ", DIConfig.DIConfigInstance.NbSecSleepBetweenEachImportError), typeof(DataImporter), ex);
                            Thread.Sleep(DIConfig.DIConfigInstance.NbSecSleepBetweenEachImportError * 1000);

                            // on réouvre sa connexion si elle a été perdue
                            DataImporter.ReopenLostMySqlConnection(connection);
                        }
                    }
                    while (!EndExtraction || listDocuments.Any());

                    /// ajout message fin : 'Fin import' et nouveau statut 
                    DataImporter.AddEndMessageAndUpdatStatus(dashboardViewModel);

                    dashboardViewModel.SuspendOrStopTreatement();

                    // Only reached after the polling loop ends normally, which stops the retry
                    // loop.
                    isRepeat = false;
                }
                catch (OperationCanceledException ex)
                {
                    // A cancellation is not retried: the dashboard is stopped and the exception
                    // rethrown at once.
                    var resourceToTxt = Resource.ResourceManager.GetString(ex.Message);

                    string errorMessage = string.IsNullOrEmpty(resourceToTxt) ? ex.Message : resourceToTxt;

                    DataImporter.StopImportwithErrorMessage(dashboardViewModel, errorMessage);

                    dashboardViewModel.StopTreatement();

                    throw;
                }
                // manage unrecoverable exceptions
                catch (Exception ex)
                {
                    LogManager.Error(string.Format(@"Error importing documents (nbAttempts = {0})", nbAttempts), typeof(DataImporter), ex);

                    // Post-increment: failures seen with nbAttempts 0 to 9 are retried, and the
                    // eleventh failure, seen with 10, stops the import and rethrows.
                    if (nbAttempts++ >= 10)
                    {
                        string resourceToTxt = Resource.ResourceManager.GetString(ex.Message);

                        string errorMessage = string.IsNullOrEmpty(resourceToTxt) ? ex.Message : resourceToTxt;

                        DataImporter.StopImportwithErrorMessage(dashboardViewModel, errorMessage);

                        dashboardViewModel.StopTreatement();

                        throw;
                    }
                    // Fixed 30-second pause between attempts, independent of the configured error
                    // delay.
                    Thread.Sleep(30000);
                }
                finally
                {
                    // fermer connection
                    DbAccess.CloseConnection(connection);
                }
            }
        }

        /// <summary>
        /// Importer document vers portail
        /// </summary>
        /// <param name="diConfig">DIConfig</param>
        /// <param name="dashboardViewModel">DashboardViewModel</param>
        /// <param name="document">Document</param>
        /// <param name="connection">MySqlConnection</param>
        /// <param name="metadatas">List<DocumentMetadata></param>
        /// <param name="versions">List<Document></param>
        protected override void ImportDocument(DIConfig diConfig, DashboardViewModel dashboardViewModel, Document document, MySqlConnection connection, List<DocumentMetadata> metadatas = null, List<Document> versions = null)
        {
            bool isFiledbyRemoteFolder = false;
          
            // Null when no shared folder in the configuration matches the document's path, in
            // which case the file is read as a local path.
            RemoteFolderParams remoteFolderParams = DIUtility.GetRemoteFolderParamsForGenericConf(genericConfig.SharedFolders, document.Path);
            if (remoteFolderParams != null)
            {
                isFiledbyRemoteFolder = true;
            }

            bool isDeleteFileImport = genericConfig.DeleteImportedFile;

            // A document without a filing category is rejected with an exception instead of being
            // uploaded.
            if (!string.IsNullOrEmpty(document.IdFilingCategory))
            {
                string idPortal = string.Empty;

                // Chemin local du document à partir d'un dossier partagé
                string documentFilePath = Path.Combine(document.Path, document.Name + document.Extension);

                AddSourceDocumentToPortal(dashboardViewModel, document, diConfig, documentFilePath, metadatas, remoteFolderParams, isFiledbyRemoteFolder, connection);

                // The upload call is expected to fill document.IdPortal; int.Parse below throws if
                // it is still null, empty or not numeric.
                idPortal = document.IdPortal;

                dashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Succeed, string.Format(Resource.DataImporterUI_Message_ImportToPortalSuccess, document.Id, document.IdSource, idPortal, (versions.Count + 1)), "Black"));

                // The row is marked succeeded with the portal id as an integer.
                DbAccess.UpdateDocument(document.Id, (int)ReportAction.Succeed, dashboardViewModel.ImportID, connection, int.Parse(idPortal));

                // With DeleteImportedFile the source file is removed only after the database
                // update, so a failing update leaves a retry with its file.
                if (isDeleteFileImport)
                {
                    Utility.DeleteFile(documentFilePath);
                }

                lock (dashboardViewModel)
                {
                    dashboardViewModel.NbDocsImported++;
                }

                // Cleanup failures here are logged and swallowed, so the document stays counted as
                // imported.
                try
                {
                    // suppression du fichier de métadonnées s'il existe
                    if (Directory.Exists(DIConst.ImportsDataFolderTemp))
                    {
                        // Pattern "{Id}_*", so Id 17 matches "17_meta.xml" but not "170_x"; only
                        // the first match is deleted.
                        var fileMetadata = Directory.GetFiles(DIConst.ImportsDataFolderTemp, string.Format("{0}_*", document.Id)).FirstOrDefault();
                        if (!string.IsNullOrEmpty(fileMetadata))
                        {
                            File.Delete(fileMetadata);
                        }
                    }
                }
                catch (Exception)
                {
                    LogManager.Error(string.Format(@"Error deleting metadata file for document with idDocument={0}", document.Id), typeof(DataImporter));
                }
                
                LogManager.Info(string.Format("Document with its versions successfully sent to Portal (idDocument={0}, idSource={1}, idPortal={2}, nb versions={3} (including parent document))", document.Id, document.IdSource, idPortal, versions.Count + 1), typeof(DataImporter));
            }
            else
            {
                throw new Exception(Resource.DataImporter_EmptyFilingCategory);
            }
        }
    }
}
