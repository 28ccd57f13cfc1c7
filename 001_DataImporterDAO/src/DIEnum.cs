namespace DataImporterDAO
{
    /// <summary>
    /// Constants and enumerations shared by the client, the service, the extracters and the
    /// importers. Several enums give other names to one stored value; such names are declared
    /// with the same number, so that what one part writes is what another reads.
    /// </summary>
    public static class DIEnum
    {
        #region Configuration type (configuration.Config_Type)

        // Config_Type        | value | CONFIGTYPE_*    | ConnectorType / ConfigurationType | ConfigurationKind      | ConfigurationsType | SharedFolder.DataImportConfigType
        // -------------------+-------+-----------------+-----------------------------------+------------------------+--------------------+----------------------------------
        // Generic            |   0   | GENERIC         | Generic                           | CLASSIC_CONFIG         | LAN                | Generic
        // Mirovel            |   1   | MIROVEL         | Mirovel                           | MIROVEL_CONFIG         | FOLDER             | Mirovel
        // FolderToQueue      |   2   | FOLDERTOQUEUE   | FolderToQueue                     | DIRECTORY_CONFIG       | FILESYSTEM         | FolderToQueue
        // Upload             |   3   | UPLOAD          | Upload                            | UPLOAD_CONFIG          |                    | QueueToFolder
        // Download           |   4   | DOWNLOAD        | Download                          | DOWNLOAD_CONFIG        |                    | Indexation
        // Synchronization    |   5   | SYNCHRONIZATION | Synchronization                   | SYNCHRONIZATION_CONFIG | SYNCHRONIZATION    | Sync
        // The importers' constructors give Generic 0, FolderToQueue 2, Upload 3 and Download 4.

        public const int CONFIGTYPE_GENERIC = 0;
        public const int CONFIGTYPE_MIROVEL = 1;
        public const int CONFIGTYPE_FOLDERTOQUEUE = 2;
        public const int CONFIGTYPE_UPLOAD = 3;
        public const int CONFIGTYPE_DOWNLOAD = 4;
        public const int CONFIGTYPE_SYNCHRONIZATION = 5;

        // See the Config_Type table above.
        public enum ConnectorType
        {
            Generic = CONFIGTYPE_GENERIC,
            Mirovel = CONFIGTYPE_MIROVEL,
            FolderToQueue = CONFIGTYPE_FOLDERTOQUEUE,
            Upload = CONFIGTYPE_UPLOAD,
            Download = CONFIGTYPE_DOWNLOAD,
            Synchronization = CONFIGTYPE_SYNCHRONIZATION
        }

        // See the Config_Type table above.
        public enum ConfigurationType
        {
            Generic = CONFIGTYPE_GENERIC,
            Mirovel = CONFIGTYPE_MIROVEL,
            FolderToQueue = CONFIGTYPE_FOLDERTOQUEUE,
            Upload = CONFIGTYPE_UPLOAD,
            Synchronization = CONFIGTYPE_SYNCHRONIZATION
        }

        // See the Config_Type table above: CLASSIC_CONFIG is Generic, DIRECTORY_CONFIG is FolderToQueue.
        public enum ConfigurationKind
        {
            CLASSIC_CONFIG = CONFIGTYPE_GENERIC,
            MIROVEL_CONFIG = CONFIGTYPE_MIROVEL,
            DIRECTORY_CONFIG = CONFIGTYPE_FOLDERTOQUEUE,
            UPLOAD_CONFIG = CONFIGTYPE_UPLOAD,
            DOWNLOAD_CONFIG = CONFIGTYPE_DOWNLOAD,
            SYNCHRONIZATION_CONFIG = CONFIGTYPE_SYNCHRONIZATION
        }

        // See the Config_Type table above: LAN is Generic, FOLDER is Mirovel, FILESYSTEM is FolderToQueue.
        public enum ConfigurationsType
        {
            LAN = CONFIGTYPE_GENERIC,
            FOLDER = CONFIGTYPE_MIROVEL,
            FILESYSTEM = CONFIGTYPE_FOLDERTOQUEUE,
            SYNCHRONIZATION = CONFIGTYPE_SYNCHRONIZATION
        }

        #endregion

        #region Statuses (document.Doc_ImportStatusId and import.Imp_Status)

        // ImportStatus names both the status of a document (Doc_ImportStatusId) and the status of
        // an import (Imp_Status); the two columns share the numbers below.
        //
        // Doc_ImportStatusId:
        // value | names                            | meaning
        // ------+----------------------------------+------------------------------------------------
        //   1   | Processing                       | being sent (UpdateDocument leaves the date as is)
        //   2   | Success                          | sent (ReportAction.Succeed, DocumentStatus.Sent,
        //       |                                  | DocumentHistory Success; history key 2)
        //   3   | Failed = Error = NotTransferred  | failed (the literal 3 in DbAccess; history key 3);
        //       |                                  | taken again by the importers
        //  99   | Notset                           | NULL read back by the history view (key 99)
        //
        // Imp_Status (NULL reads back as -1 in the import lists and as 0 in GetStatusImport):
        // value | names                                                  | written by / read by
        // ------+--------------------------------------------------------+------------------------------------------
        //   0   | Waiting                                                | service start-up reset; not an active import
        //   1   | RUNNING = Processing = ExtractionInProgress = RESUMED  | service on start; client on resume; client
        //       | = Executing = Exporting = Importing                    | shows "suspend" for it; set back to Waiting
        //       | (StatusImport.Running)                                 | at service start-up
        //   2   | Finished = REALLY_FINISHED = ImportSuccesful           | end of a successful import; not active;
        //       | (StatusImport.Success)                                 | ends the dashboard refresh
        //   3   | CriticalErrorImport = ExportInError = ImportInError    | import ended on an error; switches its
        //       | (StatusImport.Error)                                   | configuration off; set back to Waiting at
        //       |                                                        | service start-up
        //   4   | ToStart = RunningImport = New                          | client start and reclassify; the service
        //       | = EXTRACTION_IN_PROGRESS                               | polls New
        //   5   | SUSPENDED = Paused                                     | client suspend; the service suspends
        //   6   | STOPPED = ToCancel = StoppedImport                     | client stop / configuration switched off;
        //       | (StatusImport.Stopped)                                 | the service stops the import
        //   7   | CancelImportError = CanceledImport                     | stopped import wound up; ends the
        //       |                                                        | dashboard refresh, allows a new import,
        //       |                                                        | its configuration's switch reads off
        public enum ImportStatus
        {
            // Imp_Status
            Waiting = 0,
            RUNNING = 1,
            Processing = RUNNING,
            ExtractionInProgress = RUNNING,
            RESUMED = RUNNING,
            Executing = RUNNING,
            Exporting = RUNNING,
            Importing = RUNNING,
            Finished = 2,
            REALLY_FINISHED = Finished,
            ImportSuccesful = Finished,
            CriticalErrorImport = 3,
            ExportInError = CriticalErrorImport,
            ImportInError = CriticalErrorImport,
            ToStart = 4,
            RunningImport = ToStart,
            New = ToStart,
            EXTRACTION_IN_PROGRESS = ToStart,
            SUSPENDED = 5,
            Paused = SUSPENDED,
            STOPPED = 6,
            ToCancel = STOPPED,
            StoppedImport = STOPPED,
            CancelImportError = 7,
            CanceledImport = CancelImportError,

            // Doc_ImportStatusId (Processing = 1 above)
            Success = 2,
            Failed = 3,
            Error = Failed,
            NotTransferred = Failed,
            Notset = 99
        }

        // Other names of import statuses (Imp_Status), compared with GetStatusImport: see the
        // Imp_Status table above ImportStatus.
        public enum StatusImport
        {
            Running = ImportStatus.RUNNING,
            Success = ImportStatus.Finished,
            Error = ImportStatus.CriticalErrorImport,
            Stopped = ImportStatus.STOPPED
        }

        // Document status written by the download importer (Doc_ImportStatusId): see the
        // Doc_ImportStatusId table above ImportStatus.
        public enum DocumentStatus
        {
            Sent = ImportStatus.Success
        }

        #endregion

        #region Messages

        // DashboardViewModel.AddDIMessage stores only Extraction messages (extraction list) and
        // ImportDMSAccess messages (import list) and drops any other value. Every name that the
        // code posts through AddDIMessage is an alias of one of the two, chosen by the phase that
        // posts it:
        // value | names                                              | posted by
        // ------+----------------------------------------------------+------------------------------------------
        //   0   | Extraction = None = LOG = Watcher =                | the service's extraction steps (LOG), the
        //       | ExtractedDocuments = DataImportReport              | extracters' per-document messages (Watcher:
        //       |                                                    | generic, None: download, DataImportReport:
        //       |                                                    | upload and synchronization, Extraction:
        //       |                                                    | folder to queue) and DataExtracter's end
        //       |                                                    | messages (ExtractedDocuments)
        //   2   | ImportDMSAccess = Succeed = Info                   | the importers' per-document messages (Succeed,
        //       |                                                    | Info for downloads; DMSHelper's portal listing
        //       |                                                    | progress is an Info too). Succeed is also
        //       |                                                    | written as a document status: Success = 2
        //   1   | GENERAL                                            | only state labels (ExtractionState), never
        //  -1   | Undefined                                          | passed to AddDIMessage
        //   3   | ERROR                                              | added straight to DIExtractionMessages
        // None is 0, the value of a DIMessage built without an action.
        public enum ReportAction
        {
            Extraction = 0,
            None = Extraction,
            LOG = Extraction,
            Watcher = Extraction,
            ExtractedDocuments = Extraction,
            DataImportReport = Extraction,
            ImportDMSAccess = ImportStatus.Success,
            Succeed = ImportDMSAccess,
            Info = ImportDMSAccess,
            GENERAL = 1,
            Undefined = -1,
            ERROR = 3
        }

        // Messenger tokens: ToString() gives the name, the same text as
        // DIConst.MsgUpdateImportList and DIConst.MsgUpdateSelectedImportName.
        public enum NotificationType
        {
            UpdateImportList,
            UpdateSelectedImportName
        }

        #endregion

        #region Extraction

        // What an extracter does with one source document. No value is stored.
        public enum ExtractionAction
        {
            None,
            NoAction,
            New,
            Insert,
            ReExtract,
            ReExtractVersion,
            VersionExtract,
            UpdateCurrentVersion,
            UpdateCurrentAndAdditionalVersion,
            UpdateAddAdditionalVersion
        }

        #endregion

        #region Settings

        // Database kind of a DbConfig, stored by name in DataImporter.config:
        // value | names
        //   0   | Mysql = MySQL
        //   1   | Sqlserver = SqlServer
        //   2   | Postgre
        public enum DatabaseType
        {
            Mysql = 0,
            MySQL = Mysql,
            Sqlserver = 1,
            SqlServer = Sqlserver,
            Postgre = 2
        }

        // Source file format of a generic configuration (GenericConfig.FileExtension):
        // value | names
        //   0   | XML = Xml
        //   1   | CSV = Csv
        //   2   | JSON = Json
        public enum FileExtension
        {
            XML = 0,
            Xml = XML,
            CSV = 1,
            Csv = CSV,
            JSON = 2,
            Json = JSON
        }

        // Type of a metadata (metadata.MetadataType_Metat_Id); NULL reads back as 0, so 0 is STRING:
        // value | names
        //   0   | STRING
        //   1   | INTEGER = Int = Numeric = number
        //   2   | DECIMAL = Decimal
        //   3   | DATE = Date = date
        //   4   | list
        public enum MetadataTypeEnum
        {
            STRING = 0,
            INTEGER = 1,
            Int = INTEGER,
            Numeric = INTEGER,
            number = INTEGER,
            DECIMAL = 2,
            Decimal = DECIMAL,
            DATE = 3,
            Date = DATE,
            date = DATE,
            list = 4
        }

        // Portal metadata types: the names are sent to the portal (Enum.GetName) and compared
        // with the portal's type texts, so each name has its own value.
        public enum DMSType
        {
            SimpleText,
            Integer,
            Date,
            List,
            ListOfValues
        }

        #endregion
    }
}
