using DataImporterDAO;
using DataImporterDAO.Utility;
using static DataImporterDAO.DIEnum;
using DICommon;
using DICommon.Resources;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Threading;

namespace DIImport
{
    /// <summary>
    /// Import side of a sync: per pass, the download import (portal to folder), then, once the
    /// synchronization extracter has started the upload extraction, the upload import (folder to
    /// portal); one pass, or one per extraction pass with automatic synchronization.
    /// </summary>
    public class SynchronizationDataImporter : DataImporter
    {
        /// <summary>
        /// Constructeur
        /// </summary>
        public SynchronizationDataImporter(Configuration configuration) : base(configuration)
        {
            configType = CONFIGTYPE_SYNCHRONIZATION;
        }

        public override void ImportDocuments(DIConfig diConfig, DashboardViewModel dashboardViewModel)
        {
            LogManager.Info($"Start synchronization import (ID={dashboardViewModel.ImportID})", typeof(DataImporter));

            SynchronizationConfig syncConfig = configuration.SerializedConfig as SynchronizationConfig;

            // Both importers get the folders of the synchronization, as SynchronizationDataExtracter
            // gives them to its two extracters. Only the download import shows the start message;
            // the end message and status come once the upload import is done. The share password
            // is stored as an upload folder's; the download importer gets it encrypted as a
            // download folder's, which is how it decrypts it.
            RemoteFolderParams remoteFolder = DIUtility.GetUploadRemoteFolderParams(syncConfig.SharedFolder);
            if (syncConfig.SharedFolder.UseRemoteFolder)
            {
                remoteFolder.Password = Convert.ToBase64String(Encryption.Encrypt(remoteFolder.Password, "ENCRYPTION_KEY_PLACEHOLDER"));
            }
            var downloadImporter = new DownloadDataImporter(new Configuration
            {
                ConfigID = configuration.ConfigID,
                ConfigName = configuration.ConfigName,
                ConfigType = CONFIGTYPE_DOWNLOAD,
                SerializedConfig = new DownloadConfig
                {
                    IdPortalFolder = syncConfig.IdPortalFolder,
                    PortalFolder = syncConfig.PortalFolder,
                    SharedFolder = new SharedFolderConfig { Value = syncConfig.SharedFolder.Value, UseRemoteFolder = syncConfig.SharedFolder.UseRemoteFolder, RemoteFolderSettings = remoteFolder }
                }
            }, true, false);

            var uploadImporter = new UploadDataImporter(new Configuration
            {
                ConfigID = configuration.ConfigID,
                ConfigName = configuration.ConfigName,
                ConfigType = CONFIGTYPE_UPLOAD,
                SerializedConfig = new UploadConfig
                {
                    PortalFolder = syncConfig.PortalFolder,
                    PortalFolderId = syncConfig.IdPortalFolder,
                    SharedFolder = syncConfig.SharedFolder
                }
            }, false, false);

            try
            {
                do
                {
                    // A pass starts once the download extraction of that pass has found documents
                    // or ended (StartImport is cleared at the end of the previous pass).
                    WaitFor(() => dashboardViewModel.StartImport, dashboardViewModel);

                    dashboardViewModel.AddDIMessage(new DIMessage(ReportAction.ImportDMSAccess, Resource.DataImporterUI_Message_StartImportDownload, "Black"));
                    downloadImporter.ImportDocuments(diConfig, dashboardViewModel);
                    dashboardViewModel.AddDIMessage(new DIMessage(ReportAction.ImportDMSAccess, Resource.DataImporterUI_Message_EndImportDownload, "Black"));

                    // The download import's end lets the extracter start the upload extraction,
                    // which then sets StartSynchronizationUploadImport. Both flags are cleared so
                    // that the next pass waits again, and ImportFinished so that the extracter
                    // waits for the end of the upload import (set by its last, empty batch).
                    WaitFor(() => dashboardViewModel.StartSynchronizationUploadImport, dashboardViewModel);
                    dashboardViewModel.StartSynchronizationUploadImport = false;
                    dashboardViewModel.StartSynchronizationUploadExtraction = false;
                    dashboardViewModel.ImportFinished = false;

                    dashboardViewModel.AddDIMessage(new DIMessage(ReportAction.ImportDMSAccess, Resource.DataImporterUI_Message_StartImportUpload, "Black"));
                    uploadImporter.ImportDocuments(diConfig, dashboardViewModel);
                    dashboardViewModel.AddDIMessage(new DIMessage(ReportAction.ImportDMSAccess, Resource.DataImporterUI_Message_EndImportUpload, "Black"));

                    dashboardViewModel.StartImport = false;
                }
                while (syncConfig.AutomaticSynchronization.IsEnabled);

                AddEndMessageAndUpdatStatus(dashboardViewModel);
            }
            catch (Exception ex)
            {
                // The download and upload importers end the import with their own message; a stop
                // or an error while waiting between them is ended here.
                if (!dashboardViewModel.EndImport)
                {
                    string resourceToTxt = Resource.ResourceManager.GetString(ex.Message);
                    StopImportwithErrorMessage(dashboardViewModel, string.IsNullOrEmpty(resourceToTxt) ? ex.Message : resourceToTxt);
                }
                throw;
            }
        }

        /// <summary>
        /// Each document is imported by the download or the upload importer of its pass (see
        /// ImportDocuments), through their own ImportDocument; none goes through this one.
        /// </summary>
        protected override void ImportDocument(DIConfig diConfig, DashboardViewModel dashboardViewModel, Document document, MySqlConnection connection, List<DocumentMetadata> metadatas = null, List<Document> versions = null)
        {
            throw new NotSupportedException($"Document {document.Id} of a synchronization is imported by its download or upload importer");
        }

        /// <summary>
        /// Waits, second by second, for a dashboard flag; a pause holds the wait and a stop ends it.
        /// </summary>
        private static void WaitFor(Func<bool> flag, DashboardViewModel dashboardViewModel)
        {
            while (!flag())
            {
                Thread.Sleep(1000);
                dashboardViewModel.SuspendOrStopTreatement();
            }
        }
    }
}
