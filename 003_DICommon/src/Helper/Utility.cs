using DataImporterDAO;
using DICommon.Resources;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace DICommon.Helper
{
    /// <summary>
    /// Shared helpers: the application's database connection, the Windows service, imports,
    /// files and folders, mapping CSV files and XPath strings.
    /// </summary>
    public static class Utility
    {
        private static readonly object connectionLock = new object();
        private static MySqlConnection mySqlConnection;

        #region Database

        /// <summary>
        /// The connection shared by the application, built from DIConfig.DbConfig and opened on
        /// first use (and again whenever it was closed).
        /// </summary>
        public static MySqlConnection MySqlConnectionInstance
        {
            get
            {
                lock (connectionLock)
                {
                    if (mySqlConnection == null)
                    {
                        mySqlConnection = DbAccess.MySqlConnection(DIConfig.DIConfigInstance.DbConfig);
                    }
                    DbAccess.OpenConnection(mySqlConnection);
                    return mySqlConnection;
                }
            }
        }

        /// <summary>
        /// Drops the shared connection after the configuration changed; the next use of
        /// MySqlConnectionInstance opens a new one with the new settings.
        /// </summary>
        public static void ReOpenConnection()
        {
            lock (connectionLock)
            {
                if (mySqlConnection != null)
                {
                    DbAccess.CloseConnection(mySqlConnection);
                    mySqlConnection.Dispose();
                    mySqlConnection = null;
                }
            }
        }

        /// <summary>
        /// Opens and closes a connection to the database; throws when it cannot be opened.
        /// </summary>
        public static void CheckDBConnection(DbConfig dbConfig)
        {
            DbConnection connection = dbConfig.DataBaseType == DIEnum.DatabaseType.Sqlserver
                ? (DbConnection)DbAccess.SqlConnection(dbConfig)
                : DbAccess.MySqlConnection(dbConfig);
            using (connection)
            {
                DbAccess.OpenConnection(connection);
                DbAccess.CloseConnection(connection);
            }
        }

        /// <summary>
        /// Records an error message for the document and sets it to failed.
        /// </summary>
        public static void AddDocumentError(int documentId, string errorMessage, int importId, MySqlConnection mySqlConnection)
        {
            DbAccess.InsertErrorMessage(documentId, errorMessage, mySqlConnection);
            DbAccess.UpdateDocument(documentId, (int)DIEnum.ImportStatus.Failed, importId, mySqlConnection);
        }

        #endregion

        #region Imports

        /// <summary>
        /// Inserts a new import, without name or dates, for the configuration, and saves its empty
        /// dashboard, which the service and the client read.
        /// </summary>
        public static Import AddImport(Configuration configuration)
        {
            Import import = new Import { Configuration = configuration };
            DbAccess.InsertImport(import, MySqlConnectionInstance);
            DIUtility.UpdateSerializedImport(import.ImportID, new DashboardViewModel { ImportID = import.ImportID });
            return import;
        }

        /// <summary>
        /// The most recent import of the configuration (highest id), or null when it has none.
        /// </summary>
        public static Import GetLastImport(int configId)
        {
            return DbAccess.GetImportsByConfig(configId, MySqlConnectionInstance).OrderByDescending(i => i.ImportID).FirstOrDefault();
        }

        /// <summary>
        /// Import statuses of an import that is not over: to start, running, suspended, or asked to
        /// stop and not yet wound up.
        /// </summary>
        private static readonly int[] RunningImportStatuses =
        {
            (int)DIEnum.ImportStatus.ToStart,
            (int)DIEnum.ImportStatus.RUNNING,
            (int)DIEnum.ImportStatus.SUSPENDED,
            (int)DIEnum.ImportStatus.STOPPED
        };

        /// <summary>
        /// False when one of the configuration's shared folders is also a shared folder of another
        /// configuration whose last import is not over.
        /// </summary>
        public static bool CanStartConfiguration(Configuration configuration)
        {
            List<string> folders = GetSharedFolders(configuration);
            if (folders.Count == 0)
            {
                return true;
            }

            foreach (Configuration other in DbAccess.GetConfigurations(MySqlConnectionInstance).Where(c => c.ConfigID != configuration.ConfigID))
            {
                Import lastImport = GetLastImport(other.ConfigID);
                if (lastImport == null || !RunningImportStatuses.Contains(lastImport.ImportStatus))
                {
                    continue;
                }

                if (GetSharedFolders(other).Intersect(folders, StringComparer.OrdinalIgnoreCase).Any())
                {
                    LogManager.Info($"Shared folder of configuration {configuration.ConfigName} is used by the running configuration {other.ConfigName}", typeof(Utility));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shared folders (without trailing backslash) of a Generic or FolderToQueue configuration.
        /// </summary>
        private static List<string> GetSharedFolders(Configuration configuration)
        {
            IEnumerable<string> folders = Enumerable.Empty<string>();
            object config = configuration.SerializedConfig;
            if (configuration.ConfigType == DIEnum.CONFIGTYPE_GENERIC)
            {
                GenericConfig genericConfig = config as GenericConfig ?? ObjectXMLSerializer<GenericConfig>.Deserialize(configuration.ByteArrayConfig);
                folders = genericConfig.SharedFolders.Select(f => f.Value);
            }
            else if (configuration.ConfigType == DIEnum.CONFIGTYPE_FOLDERTOQUEUE)
            {
                FolderToQueueConfig folderToQueueConfig = config as FolderToQueueConfig ?? ObjectXMLSerializer<FolderToQueueConfig>.Deserialize(configuration.ByteArrayConfig);
                folders = folderToQueueConfig.Configurations.Select(c => c.SharedFolder.Value);
            }
            return folders.Where(f => !string.IsNullOrWhiteSpace(f)).Select(f => f.TrimEnd('\\')).ToList();
        }

        /// <summary>
        /// Puts the dashboard back in its idle state once an import ends, is stopped or fails to
        /// start: timer stopped, start and new-import buttons enabled, stop disabled. Unless
        /// keepImportStatus is set, the import gets its end date and the status Finished, or
        /// CancelImportError when it was stopped. The dashboard is then saved for the client to read,
        /// with StopImport cleared so that it reads back with the new-import button enabled.
        /// </summary>
        public static void ResetUI(DashboardViewModel dashboardViewModel, bool keepImportStatus)
        {
            if (dashboardViewModel == null)
            {
                return;
            }

            LogManager.Debug($"Reset UI of import with ID : {dashboardViewModel.ImportID}", typeof(Utility));
            dashboardViewModel.StopTimer();
            dashboardViewModel.BtnStartImportTooltip = Resource.DataImporterUI_ButtonStartTooltip;
            dashboardViewModel.BtnStartImportContent = Resource.DataImporterUI_ButtonStartContent;
            dashboardViewModel.BtnStartImportEnable = true;
            dashboardViewModel.BtnStopImportEnable = false;
            dashboardViewModel.BtnNewImportEnable = true;

            if (dashboardViewModel.ImportID != 0)
            {
                if (!keepImportStatus)
                {
                    int status = dashboardViewModel.StopImport ? (int)DIEnum.ImportStatus.CancelImportError : (int)DIEnum.ImportStatus.Finished;
                    DbAccess.UpdateImportDatesAndStatus(dashboardViewModel.ImportID, null, DateTime.Now.ToString(DIConst.DateFormat), status);
                }
                dashboardViewModel.StopImport = false;
                DIUtility.UpdateSerializedImport(dashboardViewModel.ImportID, dashboardViewModel);
            }
        }

        #endregion

        #region Service

        /// <summary>
        /// The controller of the named Windows service, or null when it is not installed.
        /// </summary>
        public static ServiceController IsServiceInstalled(string serviceName)
        {
            return ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
        }

        /// <summary>
        /// Starts the Data Importer service when it is installed and not running, and waits until
        /// it runs.
        /// </summary>
        public static void StartService()
        {
            using (ServiceController serviceController = IsServiceInstalled(DIConst.ServiceName))
            {
                if (serviceController != null && serviceController.Status != ServiceControllerStatus.Running && serviceController.Status != ServiceControllerStatus.StartPending)
                {
                    LogManager.Info("Start service " + DIConst.ServiceName, typeof(Utility));
                    serviceController.Start();
                    serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(DIConst.ServiceTimeout));
                }
            }
        }

        /// <summary>
        /// Restarts the running service so that it reads the saved configuration. Failures are
        /// only logged.
        /// </summary>
        public static void RestartServiceAfterSaveConfig()
        {
            try
            {
                using (ServiceController serviceController = IsServiceInstalled(DIConst.ServiceName))
                {
                    if (serviceController != null && serviceController.Status == ServiceControllerStatus.Running)
                    {
                        LogManager.Info("Restart service " + DIConst.ServiceName, typeof(Utility));
                        serviceController.Stop();
                        serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(DIConst.ServiceTimeout));
                        serviceController.Start();
                        serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(DIConst.ServiceTimeout));
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("Error restarting service " + DIConst.ServiceName, typeof(Utility), ex);
            }
        }

        #endregion

        #region Files and folders

        /// <summary>
        /// True when the folder exists; for a remote folder, after connecting with the credentials.
        /// </summary>
        public static bool CheckFolderAccess(string folderPath, bool useRemoteFolder, RemoteFolderParams remoteFolderParams)
        {
            if (useRemoteFolder)
            {
                using (UNCAccessWithCredentials unc = new UNCAccessWithCredentials())
                {
                    if (!unc.NetUseWithCredentials(folderPath, remoteFolderParams.Login, remoteFolderParams.Domain, remoteFolderParams.Password))
                    {
                        return false;
                    }
                    return Directory.Exists(folderPath);
                }
            }
            return Directory.Exists(folderPath);
        }

        /// <summary>
        /// True when the file exists and can be opened exclusively (no other process writes it).
        /// </summary>
        public static bool IsFileValid(string filePath)
        {
            try
            {
                using (new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Debug("File not valid " + filePath, typeof(Utility), ex);
                return false;
            }
        }

        /// <summary>
        /// Copies the file, replacing the destination, and creates the destination folder when
        /// needed.
        /// </summary>
        public static void CopyFile(string sourcePath, string destinationPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
            File.Copy(sourcePath, destinationPath, true);
        }

        /// <summary>
        /// Moves the file and creates the destination folder when needed. False when the source
        /// file does not exist; a failed move throws.
        /// </summary>
        public static bool MoveFile(string sourcePath, string destinationPath)
        {
            if (!File.Exists(sourcePath))
            {
                return false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
            File.Move(sourcePath, destinationPath);
            return true;
        }

        public static void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        public static void DeleteFolder(string folderPath, bool recursive)
        {
            if (Directory.Exists(folderPath))
            {
                Directory.Delete(folderPath, recursive);
            }
        }

        /// <summary>
        /// Deletes every file and sub-folder of the folder, and keeps the folder.
        /// </summary>
        public static void ClearFolder(string folderPath)
        {
            DirectoryInfo directory = new DirectoryInfo(folderPath);
            if (!directory.Exists)
            {
                return;
            }
            foreach (FileInfo file in directory.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
            {
                subDirectory.Delete(true);
            }
        }

        /// <summary>
        /// Removes the long path prefix (\\?\) from the path.
        /// </summary>
        public static string RemovePathPrefix(string path)
        {
            return path.StartsWith(DIConst.LongPathPrefix) ? path.Substring(DIConst.LongPathPrefix.Length) : path;
        }

        /// <summary>
        /// Replaces each character not allowed in a file name by the replacement text.
        /// </summary>
        public static string ReplaceInvalidFileNameChars(string text, string replacement)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return string.Join(replacement, text.Split(Path.GetInvalidFileNameChars()));
        }

        #endregion

        #region Mapping CSV files

        /// <summary>
        /// The rows of a mapping CSV file (';' separated), or null when the file cannot be read.
        /// </summary>
        public static List<string[]> LoadCsvFile(string filePath)
        {
            try
            {
                return File.ReadAllLines(filePath).Select(line => line.Split(DIConst.CSV_COLUMNS_SEPARATOR)).ToList();
            }
            catch (Exception ex)
            {
                LogManager.Error("Error loading csv file " + filePath, typeof(Utility), ex);
                return null;
            }
        }

        /// <summary>
        /// Drops the empty lines; null when nothing is left.
        /// </summary>
        public static List<string[]> ValidateCsvFileContaining(List<string[]> rows)
        {
            List<string[]> validRows = rows?.Where(row => row.Any(cell => !string.IsNullOrWhiteSpace(cell))).ToList();
            return (validRows == null || validRows.Count == 0) ? null : validRows;
        }

        /// <summary>
        /// Drops the first row when it is the expected header (compared without case).
        /// </summary>
        public static List<string[]> RemoveFirstLineIfHeader(string[] header, List<string[]> rows)
        {
            if (rows.Count > 0 && rows[0].Length >= header.Length
                && header.Select((column, i) => string.Equals(column, rows[0][i].Trim(), StringComparison.OrdinalIgnoreCase)).All(equal => equal))
            {
                rows.RemoveAt(0);
            }
            return rows;
        }

        /// <summary>
        /// True when the row holds at least two ids (the first two cells are not empty).
        /// </summary>
        public static bool IsValidArrayOfIds(string[] row)
        {
            return row != null && row.Length >= 2 && !string.IsNullOrWhiteSpace(row[0]) && !string.IsNullOrWhiteSpace(row[1]);
        }

        #endregion

        #region XPath

        /// <summary>
        /// The longest run of leading path steps common to every XPath, for example "/a/b" for
        /// "/a/b/c" and "/a/b/d/e".
        /// </summary>
        public static string GetCommonStartingXPath(string[] xPaths)
        {
            List<string[]> steps = xPaths.Select(x => x.Split('/')).ToList();
            int length = steps.Min(s => s.Length);
            int common = 0;
            while (common < length && steps.All(s => s[common] == steps[0][common]))
            {
                common++;
            }
            return string.Join("/", steps[0].Take(common));
        }

        /// <summary>
        /// XPath of the value node for the record chosen by the identifier node: the identifier's
        /// query (record element with its condition) followed by the value's path below that
        /// record. For example identifier "/root/item[Id/text()='1']" and value
        /// "/root/item/Path/text()" give "/root/item[Id/text()='1']/Path/text()".
        /// </summary>
        public static string QueryMetadataValue(Node identifierNode, Node valueNode)
        {
            string query = identifierNode.Query;
            int conditionIndex = query.LastIndexOf('[');
            string recordPath = conditionIndex > 0 ? query.Substring(0, conditionIndex) : query;
            if (string.IsNullOrEmpty(recordPath) || valueNode.Path == null || !valueNode.Path.StartsWith(recordPath + "/"))
            {
                return valueNode.Path;
            }
            return query + valueNode.Path.Substring(recordPath.Length);
        }

        #endregion
    }
}
