/*
 * Runs the folder-to-queue import: a polling loop reads the import's source documents from MySQL
 * and, for each one, puts its staged file on the portal queue. ImportDocuments stores the
 * FolderToQueueConfig in a field, opens one connection and repeats passes until extraction has
 * ended and a pass returns no documents. Each document goes through the inherited
 * AddPrincipalDocument in parallel. ImportDocument is the override for one document: it matches
 * the document's folder to a configuration entry, moves its staged file, queues it, marks the row
 * succeeded and archives the file to the processed folder.
 */
using DataImporterDAO;
using static DataImporterDAO.DIEnum;
using DICommon;
using DICommon.DMS;
using DICommon.Helper;
using DICommon.Resources;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DIImport
{
    public class FolderToQueueDataImporter : DataImporter
    {
        /// <summary>
        /// Assigned at the start of every ImportDocuments call and then only read by
        /// ImportDocument, including from parallel tasks; it is null if the serialized
        /// configuration is not a FolderToQueueConfig.
        /// </summary>
        private FolderToQueueConfig folderToQueueConfig;

        /// <summary>
        /// Constructeur
        /// </summary>
        public FolderToQueueDataImporter(Configuration configuration) : base(configuration)
        {
            // The base class keeps this type tag; each importer sets its own in the constructor.
            configType = CONFIGTYPE_FOLDERTOQUEUE;
        }

        /// <summary>
        /// Importer les documents d'un lot d'import pour la configuration pour la configuration FolderToQueue
        /// </summary>
        /// <param name="diConfig">DIConfig</param>
        /// <param name="dashboardViewModel">DashboardViewModel</param>
        public override void ImportDocuments(DIConfig diConfig, DashboardViewModel dashboardViewModel)
        {
            // Declared outside the try so the finally block can close whatever connection was
            // created, including when opening it throws.
            MySqlConnection connection = null;
            try
            {
                LogManager.Info("Start documents import to Open Bee Portal", typeof(DataImporter));

                // charge la sérialisation
                folderToQueueConfig = configuration.SerializedConfig as FolderToQueueConfig;

                // connection
                connection = DbAccess.MySqlConnection(diConfig.DbConfig);
                DbAccess.OpenConnection(connection);
                
                // Loop exit rule: the flag is read again at the top of each pass, before the
                // fetch, so the loop stops only when extraction had already ended before a fetch
                // that returned nothing; documents written between a fetch and the flag change are
                // picked up by one more pass.
                bool EndExtraction = dashboardViewModel.EndExtraction;
                int iteration = 0;
                List<Document> listDocuments = new List<Document>();

                // boucle d'attente des récupérations des lots
                do
                {
                    // This call sits outside the inner try, so anything it throws reaches the
                    // outer catch and ends the import instead of being retried.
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

                            List<Document> versions = null;
                            List<DocumentMetadata> metadatas = null;

                            // Metadata and versions stay null for this configuration; both are
                            // passed to every document unchanged.
                            listDocuments = DbAccess.GetSourceDocuments(dashboardViewModel.ImportID, connection);

                            LogManager.Debug(string.Format("Nb documents to import for iteration number {0} = {1}", iteration + 1, listDocuments.Count), typeof(DataImporter));

                            // Passes run concurrently up to MaxParallelTasks; a failure in any
                            // task surfaces here as an exception and is handled by the inner catch
                            // for the whole pass.
                            Parallel.ForEach(listDocuments, new ParallelOptions() { MaxDegreeOfParallelism = diConfig.MaxParallelTasks }, document =>
                            {
                                AddPrincipalDocument(diConfig, dashboardViewModel, document, metadatas, versions);
                            });

                            LogManager.Debug(string.Format("End import documents for iteration num {0}, wait {1} seconds before next enumeration", iteration + 1, DIConfig.DIConfigInstance.NbSecSleepBetweenEachImport), typeof(DataImporter));
                            iteration++;
                            // The setting is in seconds, so 5 gives Thread.Sleep(5000).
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
                        // Per-pass errors are logged and the loop continues after the error delay;
                        // listDocuments keeps its previous value, so the exit test uses the last
                        // successful fetch.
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
            }
            // manage unrecoverable exceptions
            catch (Exception ex)
            {
                // The exception message is tried as a resource key; if no resource has that name,
                // the raw message is shown instead.
                var resourceToTxt = Resource.ResourceManager.GetString(ex.Message);

                string errorMessage = string.IsNullOrEmpty(resourceToTxt) ? ex.Message : resourceToTxt;

                DataImporter.StopImportwithErrorMessage(dashboardViewModel, errorMessage);

                dashboardViewModel.StopTreatement();

                // Rethrown after the dashboard is stopped so the caller also sees the failure with
                // its original stack.
                throw;
            }
            finally
            {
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
            ConfigurationFolder configurationFolder = null;
            // Flat staging name, for example IdSource "42", Name "inv", Extension ".pdf" gives
            // "42_inv.pdf"; the finally block uses it when the move below did not happen.
            string documentFileToImport = Path.Combine(DIConst.ImportToQueueToProcessFolder, document.IdSource + "_" + document.Name + document.Extension);
            string fileToImport = string.Empty;
            bool isFileInsideASingleFolder = false;
            bool isDocumentProcessed = false;

            try
            {
                LogManager.Debug($@"Start import document - Add to queue, idDocument {document.Id}", typeof(DataImporter));

                // Trailing separators are trimmed on both sides, so "C:\in\" matches "C:\in"; the
                // comparison is case-sensitive and the first match wins.
                configurationFolder = folderToQueueConfig.Configurations.Where(x => x.SharedFolder.Value.TrimEnd(Path.DirectorySeparatorChar) == document.Path.TrimEnd(Path.DirectorySeparatorChar)).FirstOrDefault();

                if (configurationFolder == null)
                {
                    LogManager.Debug($"Aucune configuration trouvée pour le chemin : {document.Path}", GetType());
                    throw new Exception(string.Format(Resource.DataImporter_NoConfigFoundForPath, document.Path));
                }

                // Target of the move: the same file under a folder named after IdSource, so
                // "42_inv.pdf" becomes "42\inv.pdf".
                fileToImport = Path.Combine(DIConst.ImportToQueueToProcessFolder, document.IdSource, document.Name + document.Extension);
                string fileToImportFolderToQueue = Path.Combine(DIConst.ImportToQueueToProcessFolder, document.IdSource + "_" + document.Name + document.Extension);

                if (!File.Exists(fileToImportFolderToQueue))
                {
                    LogManager.Debug($"Fichier introuvable : {fileToImportFolderToQueue}", GetType());
                    throw new Exception(Resource.DataImporter_FileNotFoundError);
                }

                // Set only once the staged file is known to exist, so the finally block archives
                // it even if queuing or the database update below throws.
                isDocumentProcessed = true;

                // Tracks which of the two paths now holds the file so the finally block copies and
                // deletes from the right place.
                if (Utility.MoveFile(fileToImportFolderToQueue, fileToImport))
                {
                    isFileInsideASingleFolder = true;
                }

                DMSHelper.AddDocumentToQueue(diConfig, configurationFolder?.ApiKey, fileToImport, document.Id);

                DbAccess.UpdateDocument(document.Id, (int)ReportAction.Succeed, dashboardViewModel.ImportID, connection);

                LogManager.Info(string.Format("Document successfully sent to Portal Queue (idDocument={0}, idSource={1})", document.Id, document.IdSource), typeof(DataImporter));
            }
            finally
            {
                if (isDocumentProcessed)
                {
                    // Archive name uses document.Id rather than IdSource, plus the login with
                    // invalid file-name characters replaced by "_"; configurationFolder is not
                    // null here because the null case throws before the flag is set.
                    string documentToProcessed = Path.Combine(DIConst.ImportToQueueProcessedFolder, document.Id + "_" + document.Name + "_" + Utility.ReplaceInvalidFileNameChars(configurationFolder?.Login, "_") + document.Extension);

                    if(isFileInsideASingleFolder)
                    {
                        Utility.CopyFile(fileToImport, documentToProcessed);
                        // The whole IdSource folder is removed, not just the file.
                        Utility.DeleteFolder(Path.GetDirectoryName(fileToImport), true);
                    }
                    else
                    {
                        Utility.CopyFile(documentFileToImport, documentToProcessed);
                        Utility.DeleteFile(documentFileToImport);
                    }
                }
            }

            // Reached only when no exception was thrown, so failed documents are neither reported
            // as successes nor counted.
            dashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Succeed, string.Format(Resource.DataImporterUI_Message_ImportToPortalQueueSuccess, document.Id), "Black"));

            // Parallel tasks share the dashboard, and ++ is not atomic, so the lock keeps
            // concurrent increments from being lost.
            lock (dashboardViewModel)
            {
                dashboardViewModel.NbDocsImported++;
            }
        }
    }
}
