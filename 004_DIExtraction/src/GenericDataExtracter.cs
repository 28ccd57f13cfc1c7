/*
 * Polls configured shared folders for metadata files and turns each one into document and metadata
 * rows in MySQL. ExtractDocuments clones the generic configuration and starts Watcher on a
 * background task, then returns. Each Watcher cycle lists matching files and passes them one at a
 * time to ExtractDocument. ExtractDocument loads the file as XML, converting CSV or JSON first,
 * and hands it to ProcessDocumentMetadata, which calls ExtractMetadataFromDocument once per
 * document. Afterwards the file is moved into the temp imports folder. Progress and error counters
 * live on the shared dashboard view model, and every step uses the same MySQL connection.
 */
using DataImporterDAO;
using DICommon;
using DICommon.Helper;
using DICommon.Resources;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using static DataImporterDAO.DIEnum;

namespace DIExtraction
{
    public class GenericDataExtracter : DataExtracter
    {
        /// <summary>
        /// Clone taken when extraction starts; Watcher reads its folders and file type on every
        /// cycle.
        /// </summary>
        private GenericConfig currentGenericConfig;

        /// <summary>
        /// Returns as soon as the task is queued. The token passed to StartNew only keeps the task
        /// from starting if it is already cancelled; once Watcher is running, it stops through the
        /// OperationCanceledException path.
        /// </summary>
        public override void ExtractDocuments(Configuration configuration, DashboardViewModel dashboardViewModel)
        {
            LogManager.SetThreadContextId(Thread.CurrentThread.ManagedThreadId);
            LogManager.Info($"Start generic documents extraction (ConfigID={configuration?.ConfigID}, ConfigName={configuration?.ConfigName})", typeof(GenericDataExtracter));
            currentDashboardViewModel = dashboardViewModel;
            // The as cast yields null when SerializedConfig is not a GenericConfig, so the null
            // check runs before Clone is called.
            var localGenericconfig = configuration.SerializedConfig as GenericConfig;
            CheckNullConfiguration(localGenericconfig);
            currentGenericConfig = localGenericconfig.Clone() as GenericConfig;

            Task.Factory.StartNew(
                            () =>
                            {
                                Watcher();
                            }, dashboardViewModel.TokenSource.Token);
        }

        /// <summary>
        /// Looks in the metadata file's folder for the first other file with the same base name,
        /// ignoring case. For example, invoice.xml pairs with invoice.pdf. With several candidates,
        /// the first one in Directory.GetFiles order wins. Returns an empty string, after logging
        /// an error, when none exists.
        /// </summary>
        private string FindDocumentToExtract(string metadataFilePath)
        {
            var documentToExtract = string.Empty;
            var filesInMetadataDir = Directory.GetFiles(Path.GetDirectoryName(metadataFilePath)).ToList();
            foreach (var f in filesInMetadataDir)
            {
                // The full-path comparison keeps the metadata file from matching itself.
                if (Path.GetFileNameWithoutExtension(f).ToLower() == Path.GetFileNameWithoutExtension(metadataFilePath).ToLower() && f.ToLower() != metadataFilePath.ToLower())
                {
                    documentToExtract = f;
                    break;
                }
            }

            if (string.IsNullOrWhiteSpace(documentToExtract))
            {
                LogManager.Error($"Cannot find document for associated metadata file {metadataFilePath}", typeof(GenericDataExtracter));
            }
            return documentToExtract;
        }

        /// <summary>
        /// Handles one metadata file. On failure it records the error against the inserted document
        /// if there is one, otherwise against the file path. In every case it closes the connection
        /// and moves the file out of the watched folder, so a file is not picked up again on the
        /// next cycle.
        /// </summary>
        private void ExtractDocument(string metadataFilePath, GenericConfig genericConfig)
        {
            // Out parameters are passed by reference, so idDocument keeps the last id written by
            // ProcessDocumentMetadata even if that method throws later. It is above zero only when
            // a document row exists.
            var idDocument = 0;
            string extension = ".xml";
            // Snapshot used in the finally block to tell whether this file raised the extracted
            // count.
            int nbDocsExtracted = currentDashboardViewModel.NbDocsExtracted;
            try
            {
                currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Watcher, string.Format(Resource.DataImporterUI_StartExtractionOfMetadataFile, metadataFilePath), "Black"));
                LogManager.Info($"Load metadata file {metadataFilePath}", typeof(GenericDataExtracter));
                XmlDocument doc = LoadMetadataFile(genericConfig, metadataFilePath, out extension);

                ProcessDocumentMetadata(genericConfig, metadataFilePath, doc, out idDocument);
            }
            catch (System.Exception ex)
            {
                // The check is on the exact type, so only a plain OperationCanceledException is
                // rethrown to stop Watcher. A derived type such as TaskCanceledException is
                // handled like any other error.
                if (ex.GetType() == typeof(OperationCanceledException))
                {
                    throw;
                }

                LogManager.Error("Exception ", typeof(GenericDataExtracter), ex);

                currentDashboardViewModel.NbDocsErrorExtraction++;
                if (idDocument > 0)
                {
                    Utility.AddDocumentError(idDocument, Resource.DataImporter_ErrorWhileExtraction + ex.Message, currentDashboardViewModel.ImportID, MysqlConnection);
                }
                else
                {
                    // No document row exists here, so the error is filed against the metadata file
                    // path under the import's filing category, which may be null.
                    int? filingCategoryId = DbAccess.GetsourceFilingCategory(currentDashboardViewModel.ImportID, MysqlConnection)?.Id;
                    string idFilingCategory = filingCategoryId?.ToString();
                    AddDocumentExtractionError(metadataFilePath, idFilingCategory, Resource.DataImporter_ErrorWhileExtraction + ex.Message);
                }
                currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Watcher, string.Format(Resource.DataImporter_ErrorExtraction, metadataFilePath), "Red"));
            }
            finally
            {
                DbAccess.CloseConnection(MysqlConnection);
                try
                {
                    // Runs after both success and failure. The extension chosen by
                    // LoadMetadataFile decides the temp file's suffix.
                    MoveMetadataFileToTemp(metadataFilePath, extension, idDocument);
                }
                catch (Exception ex)
                {
                    // Only a file counted as extracted has that count undone and is recounted as
                    // an error; a failed extraction was already counted as an error.
                    if (currentDashboardViewModel.NbDocsExtracted > nbDocsExtracted)
                    {
                        currentDashboardViewModel.NbDocsExtracted--;
                        currentDashboardViewModel.NbDocsErrorExtraction++;
                    }
                    // idDocument may still be 0 here, when the failure happened before any
                    // document was inserted.
                    Utility.AddDocumentError(idDocument, Resource.DataImporter_ErrorWhileExtraction + ex.Message, currentDashboardViewModel.ImportID, MysqlConnection);
                    // Rethrowing reaches Watcher's general catch, which abandons the rest of that
                    // cycle's files.
                    throw;
                }
            }
        }

        /// <summary>
        /// Inserts one document and its metadata values inside one transaction and returns the new
        /// id, or -1 if the document insert itself failed. If a later step fails, the error is
        /// recorded against the new id and the transaction is still committed, so the document row
        /// and any metadata inserted so far are kept. A failure before the insert is rolled back
        /// and recorded against the path.
        /// </summary>
        private int ExtractMetadataFromDocument(string path,
                XmlNode doc,
                string IdFilingCategory,
                List<Metadata> relativeDocumentMetadata)
        {
            LogManager.Debug("Start ExtractDocument " + path, typeof(GenericDataExtracter));
            int idDocument = -1;
            MySqlTransaction mySqlTransaction = MysqlConnection.BeginTransaction();
            try
            {
                // For C:\in\a.pdf this gives Name "a", Extension ".pdf" and Path "C:\in\". An
                // empty path gives Path "\" and the current time as creation date. IdSource is a
                // new GUID on every call.
                Document document = new Document()
                {
                    IdSource = Guid.NewGuid().ToString(),
                    Name = Path.GetFileNameWithoutExtension(path),
                    Extension = Path.GetExtension(path),
                    Path = (string.IsNullOrEmpty(path) ? string.Empty : Path.GetDirectoryName(path)) + "\\",
                    IdFilingCategory = IdFilingCategory,
                    CreationDate = (string.IsNullOrEmpty(path) ? DateTime.Now : File.GetCreationTime(path)).ToString("yyyy-MM-dd HH:mm:ss")
                };
                document.Id = DbAccess.InsertDocument(document, currentDashboardViewModel.ImportID, MysqlConnection);
                idDocument = document.Id;

                foreach (Metadata documentMetadata in relativeDocumentMetadata)
                {
                    LogManager.Debug("Get value for metadata with XPath " + documentMetadata.MetadataXPath, typeof(GenericDataExtracter));
                    // The XPath is evaluated relative to doc. That is the whole XmlDocument in
                    // same-name mode, or one per-document node in split mode.
                    XmlNode metadataNode = doc.SelectSingleNode(documentMetadata.MetadataXPath);
                    if (metadataNode != null)
                    {
                        // XmlNode.Value is null for element nodes, so only XPaths ending at a text
                        // or attribute node give content.
                        string value = metadataNode.Value;
                        // A value that fails validation throws, which sends the whole document
                        // into the catch block.
                        value = ValidateMetadataValue(documentMetadata, metadataNode, value);
                        LogManager.Debug("Metadata XPath " + documentMetadata.MetadataXPath + " value: " + value, typeof(GenericDataExtracter));

                        DbAccess.InsertDocumentMetadatas(document, documentMetadata.Id, value, MysqlConnection);
                    }
                    else
                    {
                        // A missing node is only logged; no error is recorded and the document
                        // still counts as extracted.
                        LogManager.Info("Metadata with XPath " + documentMetadata.MetadataXPath + " for document with path " + path + " not found", typeof(GenericDataExtracter));
                    }
                }
                mySqlTransaction.Commit();
                LogManager.Info($"Document successufully extracted {path}", typeof(MirovelDataExtracter));
                // Counted only after the commit succeeds.
                currentDashboardViewModel.NbDocsExtracted++;
                LogManager.Debug("End ExtractDocument ", typeof(GenericDataExtracter));
            }
            catch (Exception ex)
            {
                if (idDocument > -1)
                {
                    Utility.AddDocumentError(idDocument, Resource.DataImporter_ErrorWhileExtraction + ex.Message, currentDashboardViewModel.ImportID, mysqlConnection);
                    mySqlTransaction.Commit();
                }
                else
                {
                    mySqlTransaction.Rollback();
                    AddDocumentExtractionError(path, IdFilingCategory, Resource.DataImporter_ErrorWhileExtraction + ex.Message);
                }
                currentDashboardViewModel.NbDocsErrorExtraction++;
                // BaseURI is a file URI, so the prefix is stripped and the slashes are flipped to
                // show a Windows path in the message.
                currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Watcher, string.Format(Resource.DataImporter_ErrorExtraction, doc?.BaseURI.Replace("file:///", string.Empty).Replace("/", "\\")), "Red"));
                LogManager.Error($"Error when extracting document {path}", typeof(GenericDataExtracter), ex);
            }
            return idDocument;
        }

        /// <summary>
        /// Returns an XmlDocument for XML, CSV or JSON input and reports through extension which
        /// suffix the file has. CSV uses only the first character of CsvSeparator. Any load failure
        /// is replaced by a generic message exception that carries no inner exception.
        /// </summary>
        private XmlDocument LoadMetadataFile(GenericConfig genericConfig, string metadataFilePath, out string extension)
        {
            XmlDocument doc = new XmlDocument();
            extension = ".xml";
            try
            {
                switch (genericConfig.FileExtension)
                {
                    case FileExtension.Xml:
                        doc.Load(metadataFilePath);
                        break;
                    case FileExtension.Csv:
                        extension = ".csv";
                        doc = DIUtility.ConvertCsvtoXml(metadataFilePath, genericConfig.CsvSeparator[0], genericConfig.IsCsvWithHeader);
                        break;
                    case FileExtension.Json:
                        extension = ".json";
                        doc = DIUtility.ConvertJsontoXml(metadataFilePath);
                        break;
                    default:
                        doc.Load(metadataFilePath);
                        break;
                }
            }
            catch (Exception)
            {
                throw new Exception(string.Format(Resource.DataImporter_ErrorLoadingMetadataFile, metadataFilePath));
            }

            return doc;
        }

        /// <summary>
        /// Moves the file to "{temp}{id}_{name}{ext}". If that name is taken it tries _0 up to _49.
        /// For example, with id 12 and 12_a.xml already present, a.xml becomes 12_a_0.xml. When
        /// fileIndex reaches 50 the loop stops on the _49 name whether or not that file exists.
        /// Errors are wrapped with the original exception kept as the inner exception.
        /// </summary>
        private void MoveMetadataFileToTemp(string metadataFilePath, string extension, int idDocument)
        {
            try
            {
                LogManager.Debug($"Move metadata file {metadataFilePath} to temp folder", typeof(GenericDataExtracter));
                if (!Directory.Exists(DIConst.ImportsDataFolderTemp))
                {
                    Directory.CreateDirectory(DIConst.ImportsDataFolderTemp);
                }
                int fileIndex = 0;
                string tempXMLFile = $@"{DIConst.ImportsDataFolderTemp}{idDocument}_{Path.GetFileNameWithoutExtension(metadataFilePath)}";
                string baseTempXMLFile = tempXMLFile;
                while (File.Exists(tempXMLFile + extension) && fileIndex < 50)
                {
                    tempXMLFile = baseTempXMLFile + "_" + (fileIndex++);
                }
                File.Move(metadataFilePath, tempXMLFile + extension);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(Resource.DataImporter_CannotDeleteXMLFile, metadataFilePath), ex);
            }
        }

        /// <summary>
        /// Selects the metadata definitions for the import's filing category, then extracts in one
        /// of two modes. In same-name mode the file describes a single document stored beside it.
        /// Otherwise the file lists many documents, each with its own file path node. If no filing
        /// category is found, idFilingCategory is null and Convert.ToInt32 returns 0, so only
        /// definitions with category 0 are used.
        /// </summary>
        private void ProcessDocumentMetadata(GenericConfig config,
                 string metadataFilePath,
                 XmlDocument doc,
                 out int idDocument)
        {
            idDocument = 0;
            string documentPath = string.Empty;

            try
            {
                FilingCategory documentFilingCategory = DbAccess.GetsourceFilingCategory(currentDashboardViewModel.ImportID, MysqlConnection);
                LogManager.Info($"GetsourceFilingCategory - FCId = {documentFilingCategory?.Id}", GetType());
                var idFilingCategory = documentFilingCategory?.Id.ToString();
                var relativeDocumentMetadata = Metadatas.Where(x => x.FilingCategoryId == Convert.ToInt32(idFilingCategory)).ToList();
                // Adds one to the totals before extracting. If no sibling file is found, a .pdf
                // path with the same base name is used whether or not that file exists.
                if (config.UseSameName)
                {
                    currentDashboardViewModel.NbDocsTotal++;
                    currentDashboardViewModel.NbDocstoImportTotal++;
                    documentPath = FindDocumentToExtract(metadataFilePath);
                    if (string.IsNullOrEmpty(documentPath))
                    {
                        documentPath = Path.ChangeExtension(metadataFilePath, ".pdf");
                    }

                    idDocument = ExtractMetadataFromDocument(documentPath, doc, idFilingCategory, relativeDocumentMetadata);
                }
                else
                {
                    List<Metadata> documentRelativeMetadata = new List<Metadata>();
                    // The common prefix is computed from the metadata XPaths with bracketed
                    // predicates removed, plus the file XPath. The lazy pattern removes each
                    // predicate alone, keeping the steps between them. Each node matched by this
                    // prefix is treated as one document.
                    string commonStartingXPath = Utility.GetCommonStartingXPath(new List<string>(relativeDocumentMetadata.Select(x => Regex.Replace(x.MetadataXPath, @"\[.*?\]", "")).ToList()) { config.FileXPath }.ToArray());
                    foreach (var item in relativeDocumentMetadata)
                    {
                        // Copies each definition with its XPath made relative to the common
                        // prefix, so it can be evaluated against each document node. For example,
                        // with prefix /Root/Doc, /Root/Doc/Title/text() becomes Title/text().
                        documentRelativeMetadata.Add(new Metadata
                        {
                            FilingCategoryId = item.FilingCategoryId,
                            Id = item.Id,
                            IdDMS = item.IdDMS,
                            IsMandatory = item.IsMandatory,
                            MetadataSettings = item.MetadataSettings,
                            MetadataXPath = item.MetadataXPath.Replace(commonStartingXPath + "/", string.Empty)
                        });
                    }

                    // Totals are raised by the node count before any node is processed.
                    var docNodes = doc.SelectNodes(commonStartingXPath);

                    currentDashboardViewModel.NbDocsTotal += docNodes.Count;
                    currentDashboardViewModel.NbDocstoImportTotal += docNodes.Count;
                    foreach (XmlNode docNode in docNodes)
                    {
                        // Checked before every node, so a pause or stop takes effect partway
                        // through a file.
                        currentDashboardViewModel.SuspendOrStopTreatement();

                        var fileNode = docNode.SelectSingleNode(config.FileXPath.Replace(commonStartingXPath + "/", ""));
                        if (fileNode != null)
                        {
                            // Line breaks and tabs are removed and the result is trimmed, because
                            // the path may be formatted across several lines in the file.
                            documentPath = fileNode.InnerText.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty).Trim();
                            // A node with an empty path is skipped without changing any counter.
                            if (!string.IsNullOrEmpty(documentPath))
                            {
                                // Overwritten for each node, so the caller ends up with the last
                                // document's id.
                                idDocument = ExtractMetadataFromDocument(documentPath, docNode, idFilingCategory, documentRelativeMetadata);
                            }
                        }
                        else
                        {
                            // The error is filed against the metadata file itself, since there is
                            // no document path to name.
                            currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Watcher, Resource.DataImporter_DataExtracter_NoNodePathConfigured, "Red"));
                            LogManager.Info($"Metadata with XPath " + config.FileXPath + " for document is not found", typeof(GenericDataExtracter));
                            currentDashboardViewModel.NbDocsErrorExtraction++;
                            AddDocumentExtractionError(metadataFilePath, idFilingCategory, Resource.DataImporter_ErrorWhileExtraction + Resource.DataImporter_DataExtracter_NoNodePathConfigured);
                            continue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Error($"Error in ProcessDocumentMetadata: {metadataFilePath}", GetType(), ex);
                throw;
            }
            finally
            {
                // Closed here as well as in ExtractDocument; both blocks run for every file.
                DbAccess.CloseConnection(MysqlConnection);
            }
        }

        /// <summary>
        /// Returns the string to store. Dates are parsed with their exact configured format and
        /// stored as yyyy-MM-dd, so a date in dd/MM/yyyy format comes back in ISO order. Empty date
        /// values are passed through unchanged. Int values lose their group separator, so "1 234"
        /// becomes "1234", and an empty or non-numeric int throws. Decimals are first checked by
        /// parsing, then returned with the group separator removed and the decimal separator
        /// replaced by "."; "1.234,5" with group "." and decimal "," becomes "1234.5". Values of
        /// other types are returned unchanged.
        /// </summary>
        private string ValidateMetadataValue(Metadata metadata, XmlNode metadataNode, string value)
        {
            // Date type
            if (metadata.MetadataSettings?.Type == MetadataTypeEnum.Date && !string.IsNullOrEmpty(value))
            {
                var dt = DateTime.MinValue;
                // A null provider means the current culture. A failed parse leaves MinValue, so a
                // value that parses to exactly MinValue is also rejected.
                DateTime.TryParseExact(value, metadata.MetadataSettings?.DateFormat, null, DateTimeStyles.None, out dt);
                value = dt.ToString("yyyy-MM-dd");
                if (dt == DateTime.MinValue)
                {
                    throw new Exception(string.Format(Resource.DataImporter_ErrorExtractionDateFormat, metadata.IdDMS, metadataNode.Value, metadata.MetadataSettings?.DateFormat));
                }
            }
            // Integer type
            else if (metadata.MetadataSettings?.Type == MetadataTypeEnum.Int)
            {
                if (!string.IsNullOrEmpty(metadata.MetadataSettings?.GroupNumeric))
                {
                    value = value.Replace(metadata.MetadataSettings?.GroupNumeric, string.Empty);
                }
                int valueInt = 0;
                if (!int.TryParse(value, out valueInt))
                {
                    throw new Exception(string.Format(Resource.DataImporter_ErrorExtractionDecimalType, metadata.IdDMS, metadataNode.Value, metadata.MetadataSettings?.Type));
                }
            }
            // Decimal type
            else if (metadata.MetadataSettings?.Type == MetadataTypeEnum.Decimal)
            {
                var numFormat = new NumberFormatInfo();
                // When no separators are configured, parsing falls back to "." for decimals and a
                // space for grouping.
                numFormat.NumberDecimalSeparator = string.IsNullOrEmpty(metadata.MetadataSettings?.DecimalSeparator) ? "." : metadata.MetadataSettings?.DecimalSeparator;
                numFormat.NumberGroupSeparator = string.IsNullOrEmpty(metadata.MetadataSettings?.GroupNumeric) ? " " : metadata.MetadataSettings?.GroupNumeric;
                try
                {
                    var valueDec = Convert.ToDecimal(value, numFormat).ToString();
                    if (!string.IsNullOrEmpty(metadata.MetadataSettings?.GroupNumeric))
                    {
                        value = value.Replace(metadata.MetadataSettings?.GroupNumeric, string.Empty);
                    }
                    if (!string.IsNullOrEmpty(metadata.MetadataSettings?.DecimalSeparator))
                    {
                        value = value.Replace(metadata.MetadataSettings?.DecimalSeparator, ".");
                    }
                }
                catch
                {
                    throw new Exception(string.Format(Resource.DataImporter_ErrorExtractionDecimalType, metadata.IdDMS, metadataNode.Value, metadata.MetadataSettings?.Type));
                }
            }
            return value;
        }

        /// <summary>
        /// Watcher for the agent the seek and extract
        /// </summary>
        private void Watcher()
        {
            // One polling cycle per pass. It opens remote folder connections, lists the files,
            // extracts them one by one, disposes the connections and sleeps 5 seconds. A
            // cancellation ends the loop; any other exception is shown in red and the next cycle
            // runs.
            while (true)
            {
                // New list each cycle; the finally block disposes every connection opened in that
                // cycle.
                List<UNCAccessWithCredentials> remoteConnections = new List<UNCAccessWithCredentials>();
                try
                {
                    currentDashboardViewModel.SuspendOrStopTreatement();
                    LogManager.Debug("Watch for xml metadata file", typeof(GenericDataExtracter));
                    foreach (var dir in currentGenericConfig.SharedFolders)
                    {
                        if (dir.UseRemoteFolder)
                        {
                            UNCAccessWithCredentials unc = new UNCAccessWithCredentials();
                            remoteConnections.Add(unc);
                            // The remote connection stays open until the end of the cycle, so
                            // files are listed and extracted with it.
                            if (unc.NetUseWithCredentials(dir.Value, dir.RemoteFolderSettings.Login, dir.RemoteFolderSettings.Domain, dir.RemoteFolderSettings.Password))
                            {
                                // Reached only when connecting succeeded; a path that is empty or
                                // still unreachable is logged and then skipped by the listing loop
                                // below.
                                if (string.IsNullOrEmpty(dir.Value) || !Directory.Exists(dir.Value))
                                {
                                    LogManager.Error(string.Format("{0} is empty or not accessible.", dir.Value), typeof(GenericDataExtracter));
                                }
                            }
                            else
                            {
                                LogManager.Error(string.Format(Resource.DataImporter_RemoteFolderAccessError, dir.Value), typeof(GenericDataExtracter));
                            }
                        }
                    }

                    LogManager.Debug("Start getting files in shared folders", typeof(GenericDataExtracter));
                    List<string> filesToExtract = new List<string>();

                    // Lists files from every shared folder, local and remote, into one list
                    // processed after all folders have been scanned.
                    foreach (var sharedFolder in currentGenericConfig.SharedFolders)
                    {
                        // For a file type other than XML, CSV or JSON the pattern stays "*" and
                        // every file is matched.
                        string filePattern = "*";
                        DirectoryInfo dir = new DirectoryInfo(sharedFolder.Value);
                        if (!dir.Exists)
                        {
                            LogManager.Error(string.Format("{0} is empty or not accessible.", sharedFolder.Value), typeof(GenericDataExtracter));
                            continue;
                        }

                        if (currentGenericConfig.FileExtension == FileExtension.Xml)
                        {
                            filePattern += ".xml";
                        }
                        else if (currentGenericConfig.FileExtension == FileExtension.Csv)
                        {
                            filePattern += ".csv";
                        }
                        else if (currentGenericConfig.FileExtension == FileExtension.Json)
                        {
                            filePattern += ".json";
                        }

                        if (sharedFolder.IncludeSubFolders)
                        {
                            LogManager.Debug("Loop over AllDirectories in" + sharedFolder.Value, typeof(GenericDataExtracter));
                            filesToExtract.AddRange(dir.GetFiles(filePattern, SearchOption.AllDirectories).Select(p => p.FullName).ToList());
                        }
                        else
                        {
                            LogManager.Debug("Loop over " + sharedFolder.Value, typeof(GenericDataExtracter));
                            filesToExtract.AddRange(dir.GetFiles(filePattern, SearchOption.TopDirectoryOnly).Select(p => p.FullName).ToList());
                        }
                    }

                    LogManager.Debug("End getting files in shared folders", typeof(GenericDataExtracter));

                    if (filesToExtract != null && filesToExtract.Count > 0)
                    {
                        LogManager.Info($"{filesToExtract?.Count} file(s) to extract for import id {currentDashboardViewModel.ImportID}", typeof(GenericDataExtracter));
                    }

                    // Files are processed one after another. Any non-cancellation exception from
                    // ExtractDocument ends this cycle, and the remaining files wait for the next
                    // scan.
                    foreach (var f in filesToExtract)
                    {
                        ExtractDocument(f, currentGenericConfig);
                        // Set once the first file has been handled.
                        if (!currentDashboardViewModel.StartImport)
                        {
                            currentDashboardViewModel.StartImport = true;
                        }
                        currentDashboardViewModel.SuspendOrStopTreatement();
                    }

                    // Also set after a cycle that found no files.
                    if (!currentDashboardViewModel.StartImport)
                    {
                        currentDashboardViewModel.StartImport = true;
                    }
                }
                catch (OperationCanceledException ex)
                {
                    LogManager.Error("Operation canceled", typeof(GenericDataExtracter), ex);
                    AddEndErrorMessageAndUpdatStatus(currentDashboardViewModel, ex.Message);
                    throw;
                }
                catch (Exception ex)
                {
                    currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Watcher, ex.Message, "Red"));
                    LogManager.Error("An error encountred on Watcher for generic data extracter", typeof(GenericDataExtracter), ex);
                }
                finally
                {
                    remoteConnections.ForEach(unc => unc.Dispose());
                    // Pause between scans; it also runs after a failed cycle.
                    Thread.Sleep(5000);
                }
            }
        }
    }
}
