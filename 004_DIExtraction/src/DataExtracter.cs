/*
 * Provides the shared base for document extractors: each subclass implements ExtractDocuments, and
 * this class supplies the database access, error recording and dashboard status updates that an
 * extraction run uses. Database calls go through a static MySQL connection that every instance
 * shares and that is reopened on demand. Metadata for the current import is read once and then
 * cached per instance. Because Metadatas and AddDocumentExtractionError read the import id from
 * currentDashboardViewModel, that field must be set before either is used. The static status
 * helpers take the view model as an argument instead.
 */
using DICommon;
using DICommon.Helper;
using DICommon.Resources;
using DataImporterDAO;
using DataImporterDAO.Utility;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;

namespace DIExtraction
{
    public abstract class DataExtracter
    {
        /// <summary>
        /// Must be assigned before Metadatas or AddDocumentExtractionError is used, since both read
        /// its ImportID; the static helpers below do not use it.
        /// </summary>
        public DashboardViewModel currentDashboardViewModel;
        /// <summary>
        /// Static, so a single connection is shared by every DataExtracter instance and subclass;
        /// the MysqlConnection property replaces it whenever it is missing or not open.
        /// </summary>
        public static MySqlConnection mysqlConnection = null;
        /// <summary>
        /// Null means not yet loaded; the Metadatas property fills it on first read.
        /// </summary>
        internal List<Metadata> metadatas = null;

        public abstract void ExtractDocuments(Configuration configuration, DashboardViewModel dashboardVM);
        /// <summary>
        /// Propriété pour la connexion à mySQL
        /// </summary>
        public static MySqlConnection MysqlConnection
        {
            get
            {
                // Checked on every access, even when a connection is already open, so a missing
                // database config always raises here.
                if (DIConfig.DIConfigInstance.DbConfig == null)
                {
                    throw new Exception("Database config is null");
                }
                // check if the database connection has already been opened
                if (mysqlConnection == null || mysqlConnection.State != ConnectionState.Open)
                {
                    // Reached when there is no connection yet or its state is anything other than
                    // Open (for example Closed or Broken); a new connection then replaces the
                    // field.
                    LogManager.Debug("Open MySQL connection", typeof(DataExtracter));
                    //the connection need to be open
                    mysqlConnection = DbAccess.MySqlConnection(DIConfig.DIConfigInstance.DbConfig, true);
                    DbAccess.OpenConnection(mysqlConnection);
                    LogManager.Debug("MySQL connection opened", typeof(DataExtracter));
                }
                //return connection if not null
                return mysqlConnection;
            }
        }
        public List<Metadata> Metadatas
        {
            get
            {
                // Loaded only once per instance, so an ImportID that changes after the first read
                // is not picked up and the cached list is returned as it is.
                if (metadatas == null)
                {
                    // Goes through the MysqlConnection property, so this read may open the shared
                    // connection.
                    metadatas = DbAccess.GetAllMetadatas(currentDashboardViewModel.ImportID, MysqlConnection);
                }
                return metadatas;
            }
        }

        /// <summary>
        /// Ajout de l'erreur de document dans la base de données
        /// </summary>
        internal void AddDocumentExtractionError(string file, string idFilingCategory, string errorMessage)
        {
            // Failures here are only logged and not rethrown, so a failed attempt to record one
            // file's error does not stop the caller.
            try
            {
                // A document row is created only so the error can be attached to a document id;
                // the file has no source id of its own, so IdSource gets a fresh GUID.
                Document document = new Document()
                {
                    IdSource = Guid.NewGuid().ToString(),
                    Name = Path.GetFileNameWithoutExtension(file),
                    Extension = Path.GetExtension(file)
                };
                // For example, "C:\in\a.pdf" gives Path "C:\in\", Name "a" and Extension ".pdf";
                // an empty file name gives a Path of just "\".
                document.Path = (string.IsNullOrEmpty(file) ? string.Empty : Path.GetDirectoryName(file)) + "\\";
                document.IdFilingCategory = idFilingCategory;
                // Uses the file's creation time when a path is given and the current time
                // otherwise, formatted with a 24-hour clock.
                document.CreationDate = (string.IsNullOrEmpty(file) ? DateTime.Now : File.GetCreationTime(file)).ToString("yyyy-MM-dd HH:mm:ss");
                // The id returned by the insert is what the next call uses to attach the error to
                // this row.
                document.Id = DbAccess.InsertDocument(document, currentDashboardViewModel.ImportID, MysqlConnection);

                Utility.AddDocumentError(document.Id, errorMessage, currentDashboardViewModel.ImportID, MysqlConnection);
            }
            catch (Exception ex)
            {
                LogManager.Error("Error when adding extraction error ", typeof(DataExtracter), ex);
            }
        }
        /// <summary>
        /// Méthode permettant de vérifier les accès aux dossiers partagés
        /// </summary>
        internal void CheckSharedFolderAccess(SharedFolderConfig sharedFolder)
        {
            try
            {
                // The using block disposes the credential helper when the check ends, whether it
                // succeeds or throws.
                using (UNCAccessWithCredentials unc = new UNCAccessWithCredentials())
                {
                    // The stored password is encrypted in the configuration and is decrypted only
                    // for this call.
                    if (unc.NetUseWithCredentials(sharedFolder.Value, sharedFolder.RemoteFolderSettings.Login, sharedFolder.RemoteFolderSettings.Domain, Encryption.Decrypt(sharedFolder.RemoteFolderSettings.Password, "<encryption-key>")))
                    {
                        // A successful connection to a folder that is empty-named or missing is
                        // only logged, and the method then returns normally.
                        if (string.IsNullOrEmpty(sharedFolder.Value) || !(Directory.Exists(sharedFolder.Value)))
                        {
                            LogManager.Error($"{sharedFolder.Value} is empty or not accessible.", typeof(DataExtracter));
                        }
                    }
                    else
                    {
                        LogManager.Error(string.Format(Resource.DataImporter_RemoteFolderAccessError, sharedFolder.Value), typeof(DataExtracter));
                        throw new Exception(string.Format(Resource.DataImporter_RemoteFolderAccessError, sharedFolder.Value));
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Error($"Error while CheckSharedFolderAccess for configuration : {sharedFolder?.Value} ", GetType(), ex);
                // Every exception, including the one thrown just above, is logged and replaced by
                // a new exception with the same resource message, so callers always receive that
                // message.
                throw new Exception(string.Format(Resource.DataImporter_RemoteFolderAccessError, sharedFolder.Value));
            }
        }
        /// <summary>
        /// Does nothing when config is set; a null config is logged and raised with the
        /// invalid-folder-configuration message.
        /// </summary>
        internal void CheckNullConfiguration(IConfig config)
        {
            if (config == null)
            {
                LogManager.Error("Configuration is null ", typeof(DataExtracter));
                throw new Exception(Resource.DataImporter_InvalidFolderConfiguration);
            }
        }
        /// <summary>
        /// Méthode permettant de mettre le status de l'extraction à Terminé
        /// </summary>
        internal static void AddEndMessageAndUpdatStatus(DashboardViewModel dashboardViewModel)
        {
            // EndExtraction is set and the end-of-extraction message is added before the state
            // changes to Ended; this variant also logs the import id.
            dashboardViewModel.EndExtraction = true;
            dashboardViewModel.AddDIMessage(new DIMessage(DataImporterDAO.DIEnum.ReportAction.ExtractedDocuments, Resource.DataImporterUI_Message_EndExtraction));
            dashboardViewModel.ExtractionState = new DIMessage(DataImporterDAO.DIEnum.ReportAction.None, Resource.DataImporterUI_Status_Ended);
            LogManager.Info($"End of documents extraction for import id {dashboardViewModel.ImportID}", typeof(DataExtracter));
        }
        /// <summary>
        /// Méthode permettant de mettre le status de l'extraction à Termine en Erreur
        /// </summary>
        internal static void AddEndErrorMessageAndUpdatStatus(DashboardViewModel dashboardViewModel, string errorMessage)
        {
            // Unlike the success variant, nothing is logged here, and the error text is added in
            // red just before the common end-of-extraction message.
            dashboardViewModel.EndExtraction = true;
            dashboardViewModel.ExtractionState = new DIMessage(DataImporterDAO.DIEnum.ReportAction.None, Resource.DataImporterUI_Status_Ended);
            dashboardViewModel.AddDIMessage(new DIMessage(DataImporterDAO.DIEnum.ReportAction.ExtractedDocuments, errorMessage, "Red"));
            dashboardViewModel.AddDIMessage(new DIMessage(DataImporterDAO.DIEnum.ReportAction.ExtractedDocuments, Resource.DataImporterUI_Message_EndExtraction));
        }
        /// <summary>
        /// Méthode permettant d'ajouter le message de prochaine date d'extraction planifié
        /// </summary>
        internal static void AddNextExtractionDateMessage(DashboardViewModel dashboardViewModel, DateTime nextExtractionDate)
        {
            // The date is appended using the default DateTime-to-string conversion, so its format
            // follows the current culture.
            dashboardViewModel.AddDIMessage(new DIMessage(DataImporterDAO.DIEnum.ReportAction.ExtractedDocuments, Resource.DataImporterUI_Message_NextTimeOfSynchronisation + nextExtractionDate));
        }
    }
}
