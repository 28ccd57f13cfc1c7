/*
 * Imports batches of documents and their versions into the portal, reading the files from a
 * documents server, while an extraction keeps adding batches. ImportDocuments polls the import's
 * source documents, fetches the versions and metadata of the whole batch, and hands each document
 * in parallel to the base AddPrincipalDocument, which opens a connection per document and calls
 * ImportDocument. ImportDocument reads mirovelConfig, which only ImportDocuments sets, so it
 * depends on ImportDocuments having run first. Errors inside the polling loop are waited out and
 * retried. Errors outside it restart the whole attempt after 30 seconds, up to a limit.
 */
using DataImporterDAO;
using static DataImporterDAO.DIEnum;
using DICommon;
using DICommon.DMS;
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
    public class MirovelDataImporter : DataImporter
    {
        /// <summary>
        /// Set by an "as" cast at the start of each attempt, so it is null if the serialized
        /// configuration is of another type. It is shared read-only by all parallel ImportDocument
        /// calls.
        /// </summary>
        private MirovelConfig mirovelConfig;

        /// <summary>
        /// Constructeur
        /// </summary>
        public MirovelDataImporter(Configuration configuration) : base(configuration)
        {
            configType = CONFIGTYPE_MIROVEL;
        }

        /// <summary>
        /// Importer les documents d'un lot d'import pour la configuration Mirovel, avec leurs versions
        /// </summary>
        /// <param name="diConfig">DIConfig</param>
        /// <param name="dashboardViewModel">DashboardViewModel</param>
        public override void ImportDocuments(DIConfig diConfig, DashboardViewModel dashboardViewModel)
        {
            // Declared outside the retry loop so that the finally block can close the connection
            // each attempt opened, including a failed one.
            MySqlConnection connection = null;

            // As in the generic import, the outer loop retries the whole import after
            // unrecoverable errors, up to 11 times.
            bool isRepeat = true;

            int nbAttempts = 0;

            while (isRepeat)
            {
                try
                {
                    LogManager.Info(string.Format(@"Start documents import to Portal (ID={0})", dashboardViewModel.ImportID), typeof(DataImporter));

                    mirovelConfig = configuration.SerializedConfig as MirovelConfig;

                    DMSHelper.ValidateApiKey(diConfig);

                    // connection
                    connection = DbAccess.MySqlConnection(diConfig.DbConfig);
                    DbAccess.OpenConnection(connection);

                    // The loop's exit test uses the value read at the start of each pass, before
                    // the fetch. So a batch fetched after extraction ended is still imported.
                    // Example: extraction ends, the next fetch returns 3 documents and they are
                    // imported, then a fetch returns 0 and the loop exits.
                    bool EndExtraction = dashboardViewModel.EndExtraction;
                    // Reset on each attempt, so a retried attempt shows the start message again.
                    int iteration = 0;
                    // Starts empty so that the exit test has a list before any fetch. A pass that
                    // fetches nothing (StartImport false, or an error) keeps the previous batch,
                    // which keeps the loop running.
                    List<Document> listDocuments = new List<Document>();

                    // boucle d'attente des récupérations des lots
                    do
                    {
                        dashboardViewModel.SuspendOrStopTreatement();

                        try
                        {
                            EndExtraction = dashboardViewModel.EndExtraction;

                            if (dashboardViewModel.StartImport)
                            {
                                if (iteration == 0)
                                {
                                    /// ajout message début : 'Début import' et nouveau statut 
                                    DataImporter.AddStartMessageAndUpdatStatus(dashboardViewModel);
                                }

                                // This connection serves only these three batch queries. Each
                                // document gets its own connection inside AddPrincipalDocument.
                                listDocuments = DbAccess.GetSourceDocuments(dashboardViewModel.ImportID, connection);
                                List<int> idsDocument = listDocuments.Select(x => x.Id).ToList();

                                // Versions and metadata of the whole batch are fetched in one query
                                // each, then split per document inside the parallel loop.
                                List<Document> versions = DbAccess.GetDocumentVersions(dashboardViewModel.ImportID, connection, idsDocument);
                                List<DocumentMetadata> metadatas = DbAccess.DocumentMetadatas(connection, idsDocument);

                                LogManager.Debug(string.Format("Nb documents to import for iteration number {0} = {1}", iteration + 1, listDocuments.Count), typeof(DataImporter));

                                // Each document's errors are recorded inside AddPrincipalDocument
                                // and do not stop the other documents. Anything that escapes comes
                                // out of Parallel.ForEach as an AggregateException and is handled
                                // by the catch below. A MaxParallelTasks of 0 makes
                                // ParallelOptions throw.
                                Parallel.ForEach(listDocuments, new ParallelOptions() { MaxDegreeOfParallelism = diConfig.MaxParallelTasks }, document =>
                                {
                                    // Documents with no metadata or versions get empty lists, not
                                    // null, which ImportDocument needs because it enumerates the
                                    // versions.
                                    AddPrincipalDocument(diConfig, dashboardViewModel, document, metadatas.Where(x => x.DocumentId == document.Id).ToList(), versions.Where(x => x.ParentId == document.Id).ToList());
                                });

                                LogManager.Debug(string.Format("End import documents for iteration num {0}, wait {1} seconds before next enumeration", iteration + 1, DIConfig.DIConfigInstance.NbSecSleepBetweenEachImport), typeof(DataImporter));
                                iteration++;
                                // Takes the delay from the DIConfigInstance singleton, not from
                                // the diConfig parameter; a setting of 5 waits 5000 ms.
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
                            // An error in one pass waits the longer error delay, then reopens the
                            // connection and polls again without leaving the loop.
                            LogManager.Error(string.Format(@"Error importing documents to Portal, wait {0} seconds before next try ", DIConfig.DIConfigInstance.NbSecSleepBetweenEachImportError), typeof(DataImporter), ex);
                            Thread.Sleep(DIConfig.DIConfigInstance.NbSecSleepBetweenEachImportError * 1000);

                            // on réouvre sa connexion si elle a été perdue
                            DataImporter.ReopenLostMySqlConnection(connection);
                        }
                    }
                    while (!EndExtraction || listDocuments.Any());

                    /// ajout message fin : 'Fin import' et nouveau statut 
                    DataImporter.AddEndMessageAndUpdatStatus(dashboardViewModel);

                    dashboardViewModel.SuspendOrStopTreatement();

                    isRepeat = false;
                }
                catch (OperationCanceledException ex)
                {
                    // The exception message is tried as a resource key, so a known key is shown
                    // translated and anything else is shown as is.
                    var resourceToTxt = Resource.ResourceManager.GetString(ex.Message);

                    string errorMessage = string.IsNullOrEmpty(resourceToTxt) ? ex.Message : resourceToTxt;

                    DataImporter.StopImportwithErrorMessage(dashboardViewModel, errorMessage);

                    // The dashboard is stopped before rethrowing; the finally block still closes
                    // the connection.
                    dashboardViewModel.StopTreatement();

                    throw;
                }
                // manage unrecoverable exceptions
                catch (Exception ex)
                {
                    LogManager.Error(string.Format(@"Error importing documents (nbAttempts = {0})", nbAttempts), typeof(DataImporter), ex);

                    // Post-increment trace: the first failure compares 0, becomes 1 and retries.
                    // The eleventh failure compares 10 and rethrows, so there are at most ten
                    // retries.
                    if (nbAttempts++ >= 10)
                    {
                        string resourceToTxt = Resource.ResourceManager.GetString(ex.Message);

                        string errorMessage = string.IsNullOrEmpty(resourceToTxt) ? ex.Message : resourceToTxt;

                        DataImporter.StopImportwithErrorMessage(dashboardViewModel, errorMessage);

                        dashboardViewModel.StopTreatement();

                        throw;
                    }
                    // Fixed 30-second pause before the next attempt reopens the connection and
                    // validates the API key again.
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
        /// Importer document vers portail : un document pas encore au portail y est ajouté avec ses
        /// métadonnées et ses commentaires ; un document déjà au portail (modifié depuis) y a ses
        /// métadonnées mises à jour. Puis les versions pas encore envoyées sont ajoutées dans l'ordre.
        /// </summary>
        /// <param name="diConfig">DIConfig</param>
        /// <param name="dashboardViewModel">DashboardViewModel</param>
        /// <param name="document">Document</param>
        /// <param name="connection">MySqlConnection</param>
        /// <param name="metadatas">List<DocumentMetadata></param>
        /// <param name="versions">List<Document></param>
        protected override void ImportDocument(DIConfig diConfig, DashboardViewModel dashboardViewModel, Document document, MySqlConnection connection, List<DocumentMetadata> metadatas = null, List<Document> versions = null)
        {
            // The filing category is checked before any file is sent, so a document without one
            // fails without reaching the portal.
            if (string.IsNullOrEmpty(document.IdFilingCategory))
            {
                throw new Exception(Resource.DataImporter_EmptyFilingCategory);
            }

            // The files stay on the documents server; the paths are relative to it.
            string documentFilePath = Path.Combine(mirovelConfig.DocumentsServerPath, document.Path, document.Name + document.Extension);

            // An empty IdPortal means the document was never sent. AddSourceDocumentToPortal fills
            // document.IdPortal, which the comment calls below use.
            if (string.IsNullOrEmpty(document.IdPortal))
            {
                AddSourceDocumentToPortal(dashboardViewModel, document, diConfig, documentFilePath, metadatas, mirovelConfig.RemoteFolderParams, mirovelConfig.UseRemoteFolder, connection);

                foreach (string comment in DbAccess.GetDocumentComments(document.Id.ToString(), connection))
                {
                    DMSHelper.AddComment(diConfig, document.IdPortal, comment);
                }
            }
            else
            {
                // For a document already in the portal only its metadata is sent; the file is not
                // sent again and comments are not added again.
                DMSHelper.UpdateDocumentMetadata(diConfig, document.IdPortal, metadatas);
            }

            // Read after either branch, so it holds the new or the existing portal id that every
            // version attaches to.
            string idPortal = document.IdPortal;

            // Only unsent versions are sent, in ascending Version order, so they are added to the
            // portal in the source's order.
            foreach (Document version in versions.Where(x => string.IsNullOrEmpty(x.IdPortal)).OrderBy(x => x.Version))
            {
                string versionFilePath = Path.Combine(mirovelConfig.DocumentsServerPath, version.Path, version.Name + version.Extension);

                // A version with another extension than the document goes through the versions
                // call that takes the extension.
                if (string.Equals(version.Extension, document.Extension, StringComparison.OrdinalIgnoreCase))
                {
                    DMSHelper.AddVersion(diConfig, versionFilePath, idPortal, mirovelConfig.UseRemoteFolder, mirovelConfig.RemoteFolderParams);
                }
                else
                {
                    AddVersionError versionError;
                    // A version with another extension reports failure through versionError rather
                    // than an exception. The check below turns it into one, which stops the
                    // remaining versions.
                    DMSHelper.AddVersionbyExtension(diConfig, versionFilePath, version.Extension, idPortal, mirovelConfig.UseRemoteFolder, mirovelConfig.RemoteFolderParams, out versionError);
                    if (versionError != null)
                    {
                        // Versions sent before the failing one stay recorded as succeeded at the
                        // next line. The parent is then recorded as failed by
                        // AddPrincipalDocument.
                        throw new Exception(string.Format(Resource.DataImporter_ImportVersionError, version.Version, versionFilePath));
                    }
                }

                // Each version row is recorded with the parent's portal id, parsed back to an int
                // from the string.
                DbAccess.UpdateDocument(version.Id, (int)ReportAction.Succeed, dashboardViewModel.ImportID, connection, int.Parse(idPortal));
            }

            // The count covers every version passed in, including ones sent earlier, plus the
            // parent. With 3 versions, 1 of them already sent, it reports 4.
            dashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Succeed, string.Format(Resource.DataImporterUI_Message_ImportToPortalSuccess, document.Id, document.IdSource, idPortal, (versions.Count + 1)), "Black"));

            DbAccess.UpdateDocument(document.Id, (int)ReportAction.Succeed, dashboardViewModel.ImportID, connection, int.Parse(idPortal));

            // ImportDocument runs on several Parallel.ForEach threads at once, and ++ is not
            // atomic, so the counter update is locked on the shared view model.
            lock (dashboardViewModel)
            {
                dashboardViewModel.NbDocsImported++;
            }

            LogManager.Info(string.Format("Document with its versions successfully sent to Portal (idDocument={0}, idSource={1}, idPortal={2}, nb versions={3} (including parent document))", document.Id, document.IdSource, idPortal, versions.Count + 1), typeof(DataImporter));
        }
    }
}
