using DataImporterDAO;
using static DataImporterDAO.DIEnum;
using DICommon;
using DICommon.DMS;
using DICommon.Resources;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace DIImport
{
    /// <summary>
    /// Shared base for importers: sends the documents of an import to the portal (or to the local
    /// folder) one by one and writes status messages to the dashboard.
    /// </summary>
    public abstract class DataImporter
    {
        /// <summary>
        /// Configuration de l'import
        /// </summary>
        protected Configuration configuration;

        /// <summary>
        /// Type de configuration (0 Generic, 2 FolderToQueue, 3 Upload, 4 Download)
        /// </summary>
        protected int configType;

        /// <summary>
        /// Constructeur
        /// </summary>
        protected DataImporter(Configuration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Importer les documents d'un lot d'import
        /// </summary>
        public abstract void ImportDocuments(DIConfig diConfig, DashboardViewModel dashboardViewModel);

        /// <summary>
        /// Importer un document
        /// </summary>
        protected abstract void ImportDocument(DIConfig diConfig, DashboardViewModel dashboardViewModel, Document document, MySqlConnection connection, List<DocumentMetadata> metadatas = null, List<Document> versions = null);

        /// <summary>
        /// Importer un document avec sa propre connexion : une erreur est enregistrée pour ce seul
        /// document (message d'erreur, statut Failed, compteur d'erreurs, message rouge) et
        /// n'arrête pas le lot ; une annulation est propagée.
        /// </summary>
        protected void AddPrincipalDocument(DIConfig diConfig, DashboardViewModel dashboardViewModel, Document document, List<DocumentMetadata> metadatas = null, List<Document> versions = null)
        {
            MySqlConnection connection = null;
            try
            {
                dashboardViewModel.SuspendOrStopTreatement();

                connection = DbAccess.MySqlConnection(diConfig.DbConfig);
                DbAccess.OpenConnection(connection);

                ImportDocument(diConfig, dashboardViewModel, document, connection, metadatas, versions);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogManager.Error(string.Format("Error importing document (idDocument={0}, idSource={1})", document.Id, document.IdSource), typeof(DataImporter), ex);

                var resourceToTxt = Resource.ResourceManager.GetString(ex.Message);
                string errorMessage = string.IsNullOrEmpty(resourceToTxt) ? ex.Message : resourceToTxt;

                try
                {
                    ReopenLostMySqlConnection(connection);
                    DbAccess.InsertErrorMessage(document.Id, errorMessage, connection);
                    DbAccess.UpdateDocument(document.Id, (int)ImportStatus.Failed, dashboardViewModel.ImportID, connection);
                }
                catch (Exception exError)
                {
                    LogManager.Error(string.Format("Error saving the import error of document (idDocument={0})", document.Id), typeof(DataImporter), exError);
                }

                lock (dashboardViewModel)
                {
                    dashboardViewModel.NbDocsErrorImport++;
                }
                dashboardViewModel.AddDIMessage(new DIMessage(ReportAction.ImportDMSAccess, string.Format("{0}{1} (idDocument={2}, idSource={3})", Resource.DataImporter_ErrorWhileImport, errorMessage, document.Id, document.IdSource), "Red"));
            }
            finally
            {
                DbAccess.CloseConnection(connection);
            }
        }

        /// <summary>
        /// Envoyer un document source et ses métadonnées au portail, avec son type de document
        /// (IdFilingCategory) ; au-delà de ChunkSizeMB le fichier est d'abord envoyé par morceaux.
        /// L'identifiant portail du document est mis dans doc.IdPortal.
        /// </summary>
        protected void AddSourceDocumentToPortal(DashboardViewModel dashboardViewModel, Document doc, DIConfig diConfig, string documentFilePath, List<DocumentMetadata> metadatas, RemoteFolderParams remoteFolderParams, bool isFiledByRemoteFolder, MySqlConnection connection)
        {
            LogManager.Debug(string.Format("Start sending document to Portal (idDocument={0}, path={1})", doc.Id, documentFilePath), typeof(DataImporter));

            string uploadId = string.Empty;

            if (IsFileChunkThresholdExceeded(diConfig.ChunkSizeMB, new FileInfo(documentFilePath).Length))
            {
                uploadId = DMSHelper.SplitandSendFilebyChunk(diConfig, doc, documentFilePath, dashboardViewModel);
            }

            int idPortal = DMSHelper.AddDocument(diConfig, documentFilePath, metadatas ?? new List<DocumentMetadata>(), doc, isFiledByRemoteFolder, remoteFolderParams, uploadId);

            doc.IdPortal = idPortal.ToString();

            LogManager.Debug(string.Format("End sending document to Portal (idDocument={0}, idPortal={1})", doc.Id, doc.IdPortal), typeof(DataImporter));
        }

        /// <summary>
        /// Méthode permettant de mettre le status de l'import à En cours
        /// </summary>
        public static void AddStartMessageAndUpdatStatus(DashboardViewModel dashboardViewModel)
        {
            dashboardViewModel.AddDIMessage(new DIMessage(ReportAction.ImportDMSAccess, Resource.DataImporterUI_Message_StartImport));
            dashboardViewModel.ImportState = new DIMessage(ReportAction.None, Resource.DataImporterUI_Status_InProgress);
            LogManager.Info($"Start of documents import for import id {dashboardViewModel.ImportID}", typeof(DataImporter));
        }

        /// <summary>
        /// Méthode permettant de mettre le status de l'import à Terminé
        /// </summary>
        public static void AddEndMessageAndUpdatStatus(DashboardViewModel dashboardViewModel)
        {
            dashboardViewModel.EndImport = true;
            dashboardViewModel.AddDIMessage(new DIMessage(ReportAction.ImportDMSAccess, Resource.DataImporterUI_Message_EndImport));
            dashboardViewModel.ImportState = new DIMessage(ReportAction.None, Resource.DataImporterUI_Status_Ended);
            LogManager.Info($"End of documents import for import id {dashboardViewModel.ImportID}", typeof(DataImporter));
        }

        /// <summary>
        /// Méthode permettant d'arrêter l'import avec un message d'erreur
        /// </summary>
        public static void StopImportwithErrorMessage(DashboardViewModel dashboardViewModel, string errorMessage)
        {
            dashboardViewModel.EndImport = true;
            dashboardViewModel.ImportState = new DIMessage(ReportAction.None, Resource.DataImporterUI_Status_Ended);
            dashboardViewModel.AddDIMessage(new DIMessage(ReportAction.ImportDMSAccess, errorMessage, "Red"));
            dashboardViewModel.AddDIMessage(new DIMessage(ReportAction.ImportDMSAccess, Resource.DataImporterUI_Message_EndImport));
            LogManager.Info($"Documents import stopped for import id {dashboardViewModel.ImportID} : {errorMessage}", typeof(DataImporter));
        }

        /// <summary>
        /// Réouvrir la connexion si elle a été perdue
        /// </summary>
        public static void ReopenLostMySqlConnection(MySqlConnection connection)
        {
            try
            {
                if (connection != null && connection.State != ConnectionState.Open)
                {
                    LogManager.Debug("Reopen lost MySQL connection", typeof(DataImporter));
                    DbAccess.CloseConnection(connection);
                    DbAccess.OpenConnection(connection);
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("Error reopening MySQL connection", typeof(DataImporter), ex);
            }
        }

        /// <summary>
        /// Indique si le fichier dépasse la taille au-delà de laquelle il est envoyé par morceaux
        /// </summary>
        public static bool IsFileChunkThresholdExceeded(int chunkSizeMB, long fileLength)
        {
            return fileLength > (long)chunkSizeMB * DIConst.ConstSizeMB;
        }
    }
}
