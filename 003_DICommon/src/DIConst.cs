/*
 * Holds the app's shared constants. Folder and file paths are static fields that start from the
 * folder holding the running assembly and are built from each other once, on first use of the
 * class. Literal settings are const. Static fields are set in the order they are written, so each
 * derived path reads only fields above it or consts. The const file names work because consts need
 * no initialization. Changing one of them to a static field placed below its users would leave it
 * null when those users are built.
 */
using System;
using System.IO;
using System.Windows;

namespace DICommon
{
    /// <summary>
    /// Constant used in app
    /// </summary>
    public static class DIConst
    {

        #region Folder and Files name
        // 1> Base folder
        public static string BinFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// The parent of the bin folder, with a trailing backslash. For an assembly at
        /// C:\App\Bin\X.dll, BinFolder is C:\App\Bin and BaseFolder is C:\App\.
        /// </summary>
        public static string BaseFolder = Path.GetDirectoryName(BinFolder) + "\\";

        // 1.1> Configuration folder
        public static string ConfigurationFolder = Path.Combine(BaseFolder, "Configuration");
        public static string DefaultConfigurationFolder = Path.Combine(BaseFolder, "Default Config");
        /// <summary>
        /// Built from BaseFolder plus a literal Bin segment, not from BinFolder. It matches the
        /// real bin folder only when that folder is named Bin.
        /// </summary>
        public static string LogFolder = Path.Combine(BaseFolder, @"Bin\Log");

        public static string EmptyfileChecksum = "d41d8cd98f00b204e9800998ecf8427e";

        /// <summary>
        /// These non-readonly statics are computed once. Reassigning ConfigurationFolder or
        /// BaseFolder later does not update the paths already built from them.
        /// </summary>
        public static string ConfigFile = Path.Combine(ConfigurationFolder, diConfigFile);
        public static string DefaultConfigFile = Path.Combine(DefaultConfigurationFolder, diConfigFile);

        public static string MySQLDefaultDataFolder = Path.Combine(DefaultConfigurationFolder, "Default Data");
        /// <summary>
        /// The shipped MySQL server archive; it unpacks into BaseFolder as MySQLConfigurationFolder
        /// (bin\mysqld.exe, bin\mysqladmin.exe, my.ini, data).
        /// </summary>
        public static string MySQLZipFile = Path.Combine(DefaultConfigurationFolder, "MySQL.zip");
        /// <summary>
        /// The folder the MySQL.zip archive above unpacks into.
        /// </summary>
        public static string MySQLConfigurationFolder = Path.Combine(BaseFolder, "MySQL");

        public static string GenericConfigFile = Path.Combine(ConfigurationFolder, "Generic.config");

        public static string FolderToQueueConfigFile = Path.Combine(ConfigurationFolder, @"FolderToQueue.config");

        // Imports
        public static string ImportsDataFolder = Path.Combine(BaseFolder, "ImportsData");
        /// <summary>
        /// The trailing separator is kept in the string, so Path.Combine below adds no extra one.
        /// For example, C:\App\Temp\ plus ImportToQueue gives C:\App\Temp\ImportToQueue.
        /// </summary>
        public static string ImportsDataFolderTemp = Path.Combine(BaseFolder, "Temp\\");
        /// <summary>
        /// Private parent of the ToProcess and Processed folders. Only those two subfolders are
        /// exposed.
        /// </summary>
        private static string ImportToQueueFolder = Path.Combine(DIConst.ImportsDataFolderTemp, "ImportToQueue");
        public static string ImportToQueueToProcessFolder = Path.Combine(ImportToQueueFolder, "ToProcess");
        public static string ImportToQueueProcessedFolder = Path.Combine(ImportToQueueFolder, "Processed");
        /// <summary>
        /// Ends with a separator, so it can be joined by plain string concatenation as well as
        /// Path.Combine.
        /// </summary>
        public static string ImportDownloadCsvFolder = Path.Combine(DIConst.ImportsDataFolderTemp, "CsvFolder\\");

        public static string PortalDBLogin = "root";
        public static string PortalDBPassword = "<portal-db-password>";

        public static string CSV_MAPPING_FILING_CATEGORIES_PATH = Path.Combine(ConfigurationFolder, mappingFCFile);
        public static string DEFAULT_CSV_MAPPING_FILING_CATEGORIES_PATH = Path.Combine(DefaultConfigurationFolder, mappingFCFile);
        public static string CSV_MAPPING_METADATA_FOLDER_PATH = Path.Combine(ConfigurationFolder, @"Mapping\Metadata\");
        /// <summary>
        /// The field is readonly, but its array elements can still be reassigned by any caller.
        /// </summary>
        public static readonly string[] CSV_MAPPING_FILING_CATEGORIES_HEADER = { "IdFilingCategoryPortal", "IdFilingCategoryDms" };
        public static readonly string[] CSV_MAPPING_METADATA_HEADER = { "IdMetadataPortal", "IdMetadataDms" };

        public static string CSV_METADATA_REPLACE_VALUE_PATH = Path.Combine(ConfigurationFolder, replaceMetadataValueFile);
        public static string DEFAULT_CSV_METADATA_REPLACE_VALUE_PATH = Path.Combine(DefaultConfigurationFolder, replaceMetadataValueFile);
        public static readonly string[] CSV_METADATA_REPLACE_VALUE_HEADER = { "Value", "ReplaceValue" };
        #endregion

        #region Constant
        private const string diConfigFile = "DataImporter.config";
        public const string CsvFolderName = "_MetadataCSV";
        public const string mirovelDBName = "Document";
        private const string mappingFCFile = @"Mapping\Mapping_Filing_Categories.csv";
        private const string replaceMetadataValueFile = @"Mapping\Metadata_Replace_Value.csv";

        public const int MaxNbDocToExtractOrImport = 100;
        /// <summary>
        /// A string rather than an int, so callers can use it directly as text.
        /// </summary>
        public const string ModifiedFilesPerPage = "5000";

        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        public const string DateShortFormat = "yyyy-MM-dd";
        public const string pdfExtension = ".pdf";
        public const string jsonExtension = ".json";
        public const string EndOfFile = "#EOF";

        public const string SuccessColor = "Green";
        public const string ErrColor = "Red";
        public const string DefaultColor = "Black";

        public const int StatusAllValue = 0;

        public const double WidthDifference = 10;

        public const string ServiceName = "OBDataImporterService";
        public const string MySQLServiceName = "MySQLDataImporterService";
        public const string ServiceDescription = "Data Importer Service";
        public const int RefreshInterval = 1000;
        public const int ServiceTimeout = 60000;
        /// <summary>
        /// A private message queue path on the local machine, where the leading dot stands for this
        /// computer.
        /// </summary>
        public const string OBDataImporter_QUEUE_NAME = @".\Private$\OBDataImporterQueue";

        /// <summary>
        /// 1024 × 1024 bytes, the factor for converting between bytes and megabytes.
        /// </summary>
        public static int ConstSizeMB = 1048576;

        public const string FileFormatFilter = "*";

        public const string DIDescription = "Data Importer";

        public const int TimeoutDefaultValue = 30000;

        /// <summary>
        /// A multi-character separator, chosen so it is unlikely to appear inside a node name when
        /// node names are joined into one path string.
        /// </summary>
        public const string NodePathSeparator = "|*OB*|";

        public const string FilterXmlFiles = "Metadata files (*.xml, *.csv, *.json)|*.xml;*.csv;*.json";
        public const string XmlExtension = ".xml";
        public const string CsvExtension = ".csv";
        public const string JsonExtension = ".json";

        public const char CSV_COLUMNS_SEPARATOR = ';';
        public const string CSV_FILE_EXTENSION = ".csv";

        public const string RootElement = "Root";
        public const string NodeElement = "Node";
        public const string ColumnElement = "column_";

        // Escape case for some characters
        public const string EscapeCaractere = "_";
        /// <summary>
        /// The negated class matches each character not listed in it, for example a space or a
        /// slash.
        /// </summary>
        public const string HeaderRegex = "[^a-zA-Z\\u00C0-\\u00FF-0-9]";
        public const string Default_SEPARATOR = ";";

        /// <summary>
        /// The T is not a .NET format specifier, so it is written literally between the date and
        /// the time.
        /// </summary>
        public static string PortalDateFormat = "yyyy-MM-ddTHH:mm:ss";

        public const string MsgUpdateWizardComponent = "UpdateWizardComponent";
        public const string MsgLoadMappingData = "LoadMappingData";
        public const string MsgUpdateSelectedImportName = "UpdateSelectedImportName";
        public const string MsgUpdateImportList = "UpdateImportList";
        public const string MsgRefreshFilingCategory = "RefreshFilingCategories";
        public const string MsgRootFolderSelected = "SelectedRootFolder";
        public const string MsgMetadataSettingsSelected = "SelectedMetadataSettings";
        public const int MaxTryTimesReadFile = 100;
        public const int MaxDIMessages = 50;

        public const int LabelsStep = 100000;

        public const string MetadataTypeNumeric = "Numeric";
        public const string MetadataTypeDate = "Date";
        public const string DIProcessName = "DataImporterUI";
        public const string DefaultDmsVersion = "1.0.0";
        public const string Version_11_4 = "6.11.4";
        /// <summary>
        /// The highest valid TCP port number, usable as an upper bound when checking a port.
        /// </summary>
        public const int MaxPortTCP = 65535;
        /// <summary>
        /// One above MySQL's standard port 3306.
        /// </summary>
        public const int DefaultPortNewMySQLServer = 3307;
        public const string ProductNameOpenBee = "Hivework™ Data Importer";
        public const string ProductNameKM = "TORNENO Data Importer";
        public const string ProductNameTorvinia = "TORVINIA Data Importer";
        public const string ProductNameBL = "BL Data Importer";

        public const int DefaultNbDaysKeepDocs = 7;
        public const string FilingCategorySourceForFolderToQueueImport = "FilingToQueue";
        public const string MetadataSourceForFolderToQueueImport = "Login";
        public const string FilingCategorySourceForSynchronizationImport = "Synchronization";
        public const string MetadataSourceForSynchronizationImport = "Type";

        //Download
        public const string DownloadType = "Download";

        //Upload
        public const string UploadType = "Upload";
        /// <summary>
        /// Five seconds expressed in milliseconds.
        /// </summary>
        public const int SleepTime5s = 5000;

        public const int DefaultConnectionLimit = 10;
        public const string DefaultNumberDecimalSeparator = ".";
        public const string DefaultNumberGroupSeparator = " ";
        /// <summary>
        /// The Windows extended-length path prefix. Putting it before an absolute path lets file
        /// APIs accept paths longer than the classic limit.
        /// </summary>
        public const string LongPathPrefix = @"\\?\";
        #endregion
    }
}
