using DataImporterDAO;
using DICommon.Helper;
using DICommon.Resources;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace DICommon
{
    /// <summary>
    /// Application-wide helpers: start-up (configuration files, language, log), the saved state of
    /// each import, checksums, CSV and JSON files, and URLs of the portal.
    /// </summary>
    public static class DIUtility
    {
        /// <summary>
        /// Serializes the reads and writes of the ImportsData files within one process.
        /// </summary>
        private static readonly object importsDataLock = new object();

        #region Start-up

        /// <summary>
        /// Creates the configuration folder and copies each shipped default file (Default Config)
        /// whose live copy is missing.
        /// </summary>
        public static void CheckConfigurationFiles()
        {
            Directory.CreateDirectory(DIConst.ConfigurationFolder);
            CopyDefaultFile(DIConst.DefaultConfigFile, DIConst.ConfigFile);
            CopyDefaultFile(DIConst.DEFAULT_CSV_MAPPING_FILING_CATEGORIES_PATH, DIConst.CSV_MAPPING_FILING_CATEGORIES_PATH);
            CopyDefaultFile(DIConst.DEFAULT_CSV_METADATA_REPLACE_VALUE_PATH, DIConst.CSV_METADATA_REPLACE_VALUE_PATH);
        }

        private static void CopyDefaultFile(string defaultFile, string file)
        {
            if (!File.Exists(file) && File.Exists(defaultFile))
            {
                LogManager.Info($"Copy default file {defaultFile} to {file}", typeof(DIUtility));
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.Copy(defaultFile, file);
            }
        }

        /// <summary>
        /// Sets the language of the texts from DIConfig.UICulture (en-GB, fr-FR...); nothing
        /// changes when it is not set.
        /// </summary>
        public static void SetLanguage()
        {
            string uiCulture = DIConfig.DIConfigInstance?.UICulture;
            if (!string.IsNullOrWhiteSpace(uiCulture))
            {
                CultureInfo culture = new CultureInfo(uiCulture);
                Thread.CurrentThread.CurrentUICulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                Resource.Culture = culture;
            }
        }

        /// <summary>
        /// Configures log4net once per process: a rolling file named after the program in
        /// DIConst.LogFolder.
        /// </summary>
        public static void InitLog4net()
        {
            Hierarchy hierarchy = (Hierarchy)log4net.LogManager.GetRepository(typeof(DIUtility).Assembly);
            if (hierarchy.Configured)
            {
                return;
            }

            PatternLayout layout = new PatternLayout("%date [%thread] [%property{" + LogManager.ThreadContextIdProperty + "}] %-5level %logger - %message%newline%exception");
            layout.ActivateOptions();

            RollingFileAppender appender = new RollingFileAppender
            {
                File = Path.Combine(DIConst.LogFolder, Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log"),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxSizeRollBackups = 10,
                MaximumFileSize = "10MB",
                StaticLogFileName = true,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = layout
            };
            appender.ActivateOptions();

            hierarchy.Root.AddAppender(appender);
            hierarchy.Root.Level = log4net.Core.Level.Debug;
            hierarchy.Configured = true;
        }

        /// <summary>
        /// Deletes the documents of the processed queue folder that arrived there more than
        /// NbDaysKeepDocs days ago.
        /// </summary>
        public static void DeleteProcessedDocuments()
        {
            if (!Directory.Exists(DIConst.ImportToQueueProcessedFolder))
            {
                return;
            }

            DateTime limit = DateTime.Now.AddDays(-DIConfig.DIConfigInstance.NbDaysKeepDocs);
            foreach (string file in Directory.GetFiles(DIConst.ImportToQueueProcessedFolder))
            {
                if (File.GetCreationTime(file) < limit)
                {
                    try
                    {
                        File.Delete(file);
                        LogManager.Debug("Processed document deleted " + file, typeof(DIUtility));
                    }
                    catch (Exception ex)
                    {
                        LogManager.Error("Error deleting processed document " + file, typeof(DIUtility), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Compares two versions ("6.11.4"): Lower when the first is older than the second.
        /// </summary>
        public static VersionComparator CompareVersions(string version, string otherVersion)
        {
            int comparison = new Version(version).CompareTo(new Version(otherVersion));
            return comparison < 0 ? VersionComparator.Lower : (comparison == 0 ? VersionComparator.Equal : VersionComparator.Greater);
        }

        /// <summary>
        /// The text of a resource key, or the message itself when it is no key.
        /// </summary>
        public static string GetMessage(string message)
        {
            string text = Resource.ResourceManager.GetString(message);
            return string.IsNullOrEmpty(text) ? message : text;
        }

        #endregion

        #region Imports state

        private static string GetImportDataFile(int importId)
        {
            return Path.Combine(DIConst.ImportsDataFolder, importId + DIConst.jsonExtension);
        }

        /// <summary>
        /// The saved dashboard of the import (ImportsData\&lt;id&gt;.json), or null when none was
        /// saved. The file is written by another process too, so a read that fails is tried again.
        /// </summary>
        public static DashboardViewModel GetSerializedImport(int importId)
        {
            string file = GetImportDataFile(importId);
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    lock (importsDataLock)
                    {
                        if (!File.Exists(file))
                        {
                            return null;
                        }
                        return JsonConvert.DeserializeObject<DashboardViewModel>(File.ReadAllText(file));
                    }
                }
                catch (Exception ex) when ((ex is IOException || ex is JsonException) && attempt < DIConst.MaxTryTimesReadFile)
                {
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Saves the dashboard of the import as JSON in ImportsData\&lt;id&gt;.json.
        /// </summary>
        public static void UpdateSerializedImport(int importId, DashboardViewModel dashboardViewModel)
        {
            string json = JsonConvert.SerializeObject(dashboardViewModel);
            string file = GetImportDataFile(importId);
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    lock (importsDataLock)
                    {
                        Directory.CreateDirectory(DIConst.ImportsDataFolder);
                        File.WriteAllText(file, json);
                        return;
                    }
                }
                catch (IOException) when (attempt < DIConst.MaxTryTimesReadFile)
                {
                    Thread.Sleep(50);
                }
            }
        }

        #endregion

        #region Checksums

        /// <summary>
        /// SHA256 of the file, in lower-case hexadecimal.
        /// </summary>
        public static string CalculateChecksum(bool useRemoteFolder, string filePath, RemoteFolderParams remoteFolderParams)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                return HashFile(sha256, useRemoteFolder, filePath, remoteFolderParams);
            }
        }

        /// <summary>
        /// MD5 of the file, in lower-case hexadecimal (as DIConst.EmptyfileChecksum).
        /// </summary>
        public static string CalculateChecksumMd5(bool useRemoteFolder, string filePath, RemoteFolderParams remoteFolderParams = null)
        {
            using (MD5 md5 = MD5.Create())
            {
                return HashFile(md5, useRemoteFolder, filePath, remoteFolderParams);
            }
        }

        /// <summary>
        /// The share login of an upload folder (upload, and the upload half of a synchronization),
        /// whose password is stored encrypted, with the password decrypted for the network login
        /// (a new copy; the folder's own settings are left as they are).
        /// </summary>
        public static RemoteFolderParams GetUploadRemoteFolderParams(SharedFolderConfig sharedFolder)
        {
            RemoteFolderParams settings = sharedFolder.RemoteFolderSettings;
            if (!sharedFolder.UseRemoteFolder)
            {
                return settings;
            }
            return new RemoteFolderParams { Login = settings.Login, Domain = settings.Domain, Password = DataImporterDAO.Utility.Encryption.Decrypt(settings.Password, "<encryption-key>") };
        }

        /// <summary>
        /// MD5 of the bytes, in lower-case hexadecimal.
        /// </summary>
        public static string GetMd5HashFromByte(byte[] bytes)
        {
            using (MD5 md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(bytes));
            }
        }

        /// <summary>
        /// A remote file is read after connecting to its folder with the credentials.
        /// </summary>
        private static string HashFile(HashAlgorithm algorithm, bool useRemoteFolder, string filePath, RemoteFolderParams remoteFolderParams)
        {
            if (useRemoteFolder)
            {
                using (UNCAccessWithCredentials unc = new UNCAccessWithCredentials())
                {
                    if (!unc.NetUseWithCredentials(Path.GetDirectoryName(filePath), remoteFolderParams.Login, remoteFolderParams.Domain, remoteFolderParams.Password))
                    {
                        throw new Exception(string.Format(Resource.DataImporter_RemoteFolderAccessError, Path.GetDirectoryName(filePath)));
                    }
                    return HashFile(algorithm, filePath);
                }
            }
            return HashFile(algorithm, filePath);
        }

        private static string HashFile(HashAlgorithm algorithm, string filePath)
        {
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return ToHex(algorithm.ComputeHash(fileStream));
            }
        }

        private static string ToHex(byte[] hash)
        {
            StringBuilder hex = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                hex.Append(b.ToString("x2"));
            }
            return hex.ToString();
        }

        #endregion

        #region Portal

        /// <summary>
        /// Address of the document's preview in the portal set in DIConfig; empty without a
        /// portal id.
        /// </summary>
        public static string ConstructURLDocumentPreviewPortal(string idPortal)
        {
            PortalConfig portalConfig = DIConfig.DIConfigInstance?.PortalConfig;
            if (string.IsNullOrEmpty(idPortal) || portalConfig == null)
            {
                return string.Empty;
            }
            return $"{(portalConfig.UseSSL ? "https" : "http")}://{portalConfig.Address}:{portalConfig.Port}/preview/{idPortal}";
        }

        /// <summary>
        /// The documents of one page of a portal folder listing, the CSV written by
        /// DMSHelper.GetDmsDataForFolder: a header line "Id;Checksum;Status;Path", then one
        /// document per line (portal id, MD5 of the content, status, portal path). The path is the
        /// last column and may itself hold ';'.
        /// </summary>
        public static IEnumerable<PortalDocument> ImportDmsData(string csvFilePath, DashboardViewModel dashboardViewModel)
        {
            List<PortalDocument> portalDocuments = new List<PortalDocument>();
            foreach (string line in File.ReadAllLines(csvFilePath).Skip(1).Where(l => !string.IsNullOrWhiteSpace(l)))
            {
                string[] columns = line.Split(new[] { DIConst.CSV_COLUMNS_SEPARATOR }, 4);
                int id;
                int status;
                if (columns.Length < 4 || !int.TryParse(columns[0], out id))
                {
                    LogManager.Error($"Invalid line in portal listing {csvFilePath}: {line}", typeof(DIUtility));
                    continue;
                }

                portalDocuments.Add(new PortalDocument
                {
                    Id = id,
                    Checksum = columns[1],
                    Status = int.TryParse(columns[2], out status) ? status : (int?)null,
                    Path = columns[3]
                });
            }
            return portalDocuments;
        }

        #endregion

        #region Files

        /// <summary>
        /// The configuration's remote folder settings for a file under one of its shared folders
        /// that are reached with credentials; null otherwise.
        /// </summary>
        public static RemoteFolderParams GetRemoteFolderParamsForGenericConf(List<SharedFolder> sharedFolders, string path)
        {
            string filePath = Utility.RemovePathPrefix(path);
            SharedFolder sharedFolder = sharedFolders.FirstOrDefault(f => f.UseRemoteFolder && !string.IsNullOrEmpty(f.Value)
                && filePath.StartsWith(Utility.RemovePathPrefix(f.Value).TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase));
            return sharedFolder?.RemoteFolderSettings;
        }

        /// <summary>
        /// Converts a CSV file to XML: a Root element holding one Node element per line, with one
        /// element per column, named after the header (characters matched by DIConfig.HeaderRegex
        /// replaced by "_") or column_1, column_2... without header.
        /// </summary>
        public static XmlDocument ConvertCsvtoXml(string filePath, char separator, bool hasHeader, bool isSampleFile = false)
        {
            List<string[]> rows = ReadCsv(filePath, separator);
            string headerRegex = DIConfig.DIConfigInstance?.HeaderRegex ?? DIConst.HeaderRegex;

            string[] columnNames = null;
            if (hasHeader && rows.Count > 0)
            {
                columnNames = rows[0].Select(h => ToElementName(h, headerRegex)).ToArray();
                rows.RemoveAt(0);
            }

            XmlDocument xmlDocument = new XmlDocument();
            XmlElement root = xmlDocument.CreateElement(DIConst.RootElement);
            xmlDocument.AppendChild(root);
            foreach (string[] row in rows)
            {
                XmlElement node = xmlDocument.CreateElement(DIConst.NodeElement);
                for (int i = 0; i < row.Length; i++)
                {
                    string name = (columnNames != null && i < columnNames.Length && columnNames[i] != null) ? columnNames[i] : DIConst.ColumnElement + (i + 1);
                    XmlElement column = xmlDocument.CreateElement(name);
                    column.InnerText = row[i];
                    node.AppendChild(column);
                }
                root.AppendChild(node);
            }
            return xmlDocument;
        }

        /// <summary>
        /// A valid element name from a header: null for an empty header, "_" before a name that
        /// does not start with a letter.
        /// </summary>
        private static string ToElementName(string header, string headerRegex)
        {
            if (string.IsNullOrWhiteSpace(header))
            {
                return null;
            }
            string name = Regex.Replace(header.Trim(), headerRegex, DIConst.EscapeCaractere);
            return char.IsLetter(name[0]) ? name : DIConst.EscapeCaractere + name;
        }

        /// <summary>
        /// Converts a JSON file to XML under a Root element; a JSON array gives one Node element
        /// per item.
        /// </summary>
        public static XmlDocument ConvertJsontoXml(string filePath)
        {
            string json = File.ReadAllText(filePath).Trim();
            if (json.StartsWith("["))
            {
                json = "{\"" + DIConst.NodeElement + "\":" + json + "}";
            }
            return JsonConvert.DeserializeXmlNode(json, DIConst.RootElement);
        }

        /// <summary>
        /// Appends the lines (id;values...;path) to the CSV file, after the header line when
        /// writeHeader is set, and creates the folder when needed.
        /// </summary>
        public static void ExportDocumentDataToCsv(List<CsvDocumentDatas> lines, List<CsvDocumentDatas> header, string folderPath, string filePath, bool writeHeader)
        {
            Directory.CreateDirectory(folderPath);
            StringBuilder text = new StringBuilder();
            IEnumerable<CsvDocumentDatas> allLines = writeHeader ? header.Concat(lines) : lines;
            foreach (CsvDocumentDatas line in allLines)
            {
                List<string> cells = new List<string> { line.Id };
                cells.AddRange(line.Values);
                cells.Add(line.Path);
                text.AppendLine(string.Join(DIConst.Default_SEPARATOR, cells.Select(ToCsvCell)));
            }
            File.AppendAllText(filePath, text.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Writes the items to folder\fileName as CSV, one column per public property. With
        /// firstPart the file is created anew and starts with the header line; otherwise the
        /// lines are appended.
        /// </summary>
        public static void ExportListToCsv<T>(IEnumerable<T> items, string folderPath, string fileName, bool firstPart)
        {
            PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            StringBuilder text = new StringBuilder();
            if (firstPart)
            {
                text.AppendLine(string.Join(DIConst.Default_SEPARATOR, properties.Select(p => ToCsvCell(p.Name))));
            }
            foreach (T item in items)
            {
                text.AppendLine(string.Join(DIConst.Default_SEPARATOR, properties.Select(p => ToCsvCell(Convert.ToString(p.GetValue(item), CultureInfo.InvariantCulture)))));
            }

            Directory.CreateDirectory(folderPath);
            string filePath = Path.Combine(folderPath, fileName);
            if (firstPart)
            {
                File.WriteAllText(filePath, text.ToString(), Encoding.UTF8);
            }
            else
            {
                File.AppendAllText(filePath, text.ToString(), Encoding.UTF8);
            }
        }

        /// <summary>
        /// A value quoted when it holds the separator, a quote or a line break.
        /// </summary>
        private static string ToCsvCell(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (value.IndexOfAny(new[] { DIConst.CSV_COLUMNS_SEPARATOR, '"', '\r', '\n' }) >= 0)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value;
        }

        /// <summary>
        /// The lines of a CSV file split on the separator; quoted values may hold the separator,
        /// doubled quotes and line breaks. Empty lines are skipped.
        /// </summary>
        private static List<string[]> ReadCsv(string filePath, char separator)
        {
            string text = File.ReadAllText(filePath);
            List<string[]> rows = new List<string[]>();
            List<string> cells = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool inQuotes = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (inQuotes)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        cell.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        inQuotes = false;
                    }
                    else
                    {
                        cell.Append(c);
                    }
                }
                else if (c == '"')
                {
                    inQuotes = true;
                }
                else if (c == separator)
                {
                    cells.Add(cell.ToString());
                    cell.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    AddCsvRow(rows, cells, cell);
                }
                else
                {
                    cell.Append(c);
                }
            }
            AddCsvRow(rows, cells, cell);
            return rows;
        }

        private static void AddCsvRow(List<string[]> rows, List<string> cells, StringBuilder cell)
        {
            cells.Add(cell.ToString());
            cell.Clear();
            if (cells.Count > 1 || cells[0].Length > 0)
            {
                rows.Add(cells.ToArray());
            }
            cells.Clear();
        }

        #endregion
    }
}
