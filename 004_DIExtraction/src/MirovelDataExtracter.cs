/*
 * Copies document records from the archive database into the tracking database, one root path at a
 * time, on a background task. ExtractDocuments stores the configuration and dashboard in fields,
 * then starts ExtractDocumentsTask. That task counts the documents of every root path to set the
 * dashboard totals, then reads each root path's documents in modification order and hands each one
 * to ExtractDocument. ExtractDocument writes one document in its own transaction on
 * MysqlConnection, using GetSourceMetadatas, GetSourceVersions and GetSourceComments on the
 * archive connection. GetDocumentsFilter builds the shared WHERE clause and its parameters, so
 * counting and listing select the same rows, and the date reached on each root path is saved as
 * the next run's start.
 */
using DataImporterDAO;
using DICommon;
using DICommon.Helper;
using DICommon.Resources;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static DataImporterDAO.DIEnum;

namespace DIExtraction
{
    /// <summary>
    /// Extracts the documents of the RIS archive database (MirovelConfig.DbConfig, database
    /// DIConst.mirovelDBName) into the tracking database: per root path, the documents modified
    /// between the configured dates, with their metadata, versions and comments. The files stay on
    /// DocumentsServerPath; a document's path is kept relative to it.
    /// </summary>
    public class MirovelDataExtracter : DataExtracter
    {
        /// <summary>
        /// Has no WHERE clause of its own: GetDocumentsFilter appends one, then orderDocuments
        /// follows.
        /// </summary>
        private const string selectDocuments = @"SELECT Doc_Id, Doc_Type, Doc_RootPath, Doc_DocPath, Doc_FileName, Doc_CreationDate, Doc_ModificationDate FROM ris_document";
        private const string selectCountDocuments = @"SELECT COUNT(*) FROM ris_document";
        /// <summary>
        /// Doc_Id breaks ties between equal modification dates, so documents come out in a
        /// repeatable order and the last one read carries the latest date.
        /// </summary>
        private const string orderDocuments = @" ORDER BY Doc_ModificationDate, Doc_Id";
        private const string selectVersions = @"SELECT Ver_Number, Ver_FileName FROM ris_document_version WHERE Doc_Id = @docId ORDER BY Ver_Number";
        private const string selectMetadatas = @"SELECT Meta_Name, Meta_Value FROM ris_document_metadata WHERE Doc_Id = @docId";
        private const string selectComments = @"SELECT Com_Text FROM ris_document_comment WHERE Doc_Id = @docId ORDER BY Com_Id";

        /// <summary>
        /// Set by ExtractDocuments before the task starts and read by the task; the config is the
        /// object held by the configuration, so dates written on its root paths are what
        /// Save(ConfigID) stores.
        /// </summary>
        private Configuration currentConfiguration;
        private MirovelConfig currentMirovelConfig;

        public override void ExtractDocuments(Configuration configuration, DashboardViewModel dashboardViewModel)
        {
            LogManager.SetThreadContextId(Thread.CurrentThread.ManagedThreadId);
            LogManager.Info($"Start mirovel documents extraction (ConfigID={configuration?.ConfigID}, ConfigName={configuration?.ConfigName})", typeof(MirovelDataExtracter));
            currentDashboardViewModel = dashboardViewModel;
            currentConfiguration = configuration;
            // Not cloned: the root paths keep the date reached, which is saved with the configuration.
            currentMirovelConfig = configuration.SerializedConfig as MirovelConfig;
            // The as-cast gives null when the serialized configuration is of another type, and
            // that null is what this check receives.
            CheckNullConfiguration(currentMirovelConfig);

            // Returns at once; the work runs on a pool task, which does not start at all if the
            // token is already cancelled.
            Task.Factory.StartNew(() => { ExtractDocumentsTask(); }, dashboardViewModel.TokenSource.Token);
        }

        /// <summary>
        /// Counts the documents of every root path, then extracts them root path by root path. A
        /// root path starts from the date its previous extraction reached (else ImportFromDate); a
        /// document already extracted and not modified since is skipped.
        /// </summary>
        private void ExtractDocumentsTask()
        {
            DbConnection mirovelConnection = null;
            try
            {
                // Called before any work, at the start of each root path and after each document;
                // these are the only points inside this task where the dashboard's suspend-or-stop
                // handling runs.
                currentDashboardViewModel.SuspendOrStopTreatement();

                // Source filing categories (the RIS document types of the mapping), by upper-cased
                // type; a mapping loaded again (restart) adds its categories anew: the last one counts.
                List<MappingFilingCategory> mappingFilingCategories = DbAccess.GetMappingFilingCategory(currentDashboardViewModel.ImportID, MysqlConnection);
                // Keeps only filing categories used as a source in the mapping; for example "scan"
                // with id 4 and "SCAN" with id 9 both fall under key "SCAN", which maps to 9.
                Dictionary<string, int> sourceFilingCategories = DbAccess.GetFilingCategories(currentDashboardViewModel.ImportID, MysqlConnection)
                    .Where(x => mappingFilingCategories.Any(m => m.IdSource == x.Id))
                    .GroupBy(x => x.IdDMS.ToUpper())
                    .ToDictionary(g => g.Key, g => g.Max(x => x.Id));

                // Opened once and shared by the counting and by every document read below; the
                // finally block closes it.
                mirovelConnection = GetMirovelConnection(currentMirovelConfig.DbConfig);
                DbAccess.OpenConnection(mirovelConnection);

                // Fixed once for all root paths, so a document modified after this moment waits
                // for the next run; a configured end date is used as given.
                string importToDate = string.IsNullOrWhiteSpace(currentMirovelConfig.ImportToDate) ? DateTime.Now.ToString(DIConst.DateFormat) : currentMirovelConfig.ImportToDate;
                int nbTotalDocuments = 0;
                foreach (RootPath rootPath in currentMirovelConfig.RootPaths)
                {
                    // A root path that has run before keeps the date it reached; only a blank one
                    // takes the configuration's start date, and if that is blank too the query has
                    // no lower bound.
                    if (string.IsNullOrWhiteSpace(rootPath.ImportFromDate))
                    {
                        rootPath.ImportFromDate = currentMirovelConfig.ImportFromDate;
                    }
                    rootPath.ImportToDate = importToDate;
                    try
                    {
                        // Counted with the same filter the extraction uses, so NbDocuments matches
                        // the list read later unless the archive changes in between.
                        rootPath.NbDocuments = CountSourceDocuments(mirovelConnection, currentMirovelConfig, rootPath);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Error($"Error counting the documents of root path {rootPath.Path}", typeof(MirovelDataExtracter), ex);
                        // Rethrown with the root path in the message; the outer catch then ends
                        // the whole extraction before any document is written.
                        throw new Exception(string.Format(Resource.DataImporter_GetNbDocumentsByRootPathError, rootPath.Path), ex);
                    }
                    nbTotalDocuments += rootPath.NbDocuments;
                    currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Extraction, string.Format(Resource.DataImporterUI_Message_NbDocsToExtractByRootPath, rootPath.Path, rootPath.NbDocuments), "Black"));
                }
                // Added rather than assigned, so totals already on the dashboard are kept; skipped
                // documents are subtracted again in ExtractDocument.
                currentDashboardViewModel.NbDocsTotal += nbTotalDocuments;
                currentDashboardViewModel.NbDocstoImportTotal += nbTotalDocuments;
                currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Extraction, string.Format(Resource.DataImporterUI_Message_NbTotalDocsToExtract, nbTotalDocuments), "Black"));

                foreach (RootPath rootPath in currentMirovelConfig.RootPaths)
                {
                    currentDashboardViewModel.SuspendOrStopTreatement();
                    currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Extraction, string.Format(Resource.DataImporterUI_Message_StartExtractForRootPath, rootPath.Path), "Black"));

                    // The whole list is read into memory before the first document is written;
                    // ExtractDocument catches its own errors, so one bad document does not stop
                    // the loop.
                    foreach (Document sourceDocument in GetSourceDocuments(mirovelConnection, currentMirovelConfig, rootPath))
                    {
                        ExtractDocument(mirovelConnection, sourceDocument, sourceFilingCategories);
                        // Documents arrive in modification order, so this moves the root path's
                        // start date forward; because the filter uses >=, the next run reads the
                        // last document again and ExtractDocument skips it as already extracted.
                        rootPath.ImportFromDate = sourceDocument.ModificationDate;

                        // Set after the first document handled, even one that was skipped or
                        // failed, and left true from then on.
                        if (!currentDashboardViewModel.StartImport)
                        {
                            currentDashboardViewModel.StartImport = true;
                        }
                        currentDashboardViewModel.SuspendOrStopTreatement();
                    }

                    // The next extraction of this root path starts from the date reached.
                    currentMirovelConfig.Save(currentConfiguration.ConfigID);
                    DbAccess.CloseConnection(MysqlConnection);
                    currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Extraction, string.Format(Resource.DataImporterUI_Message_EndExtractForRootPath, rootPath.Path), "Black"));
                }

                // Covers a run with no documents at all, so the flag is true once extraction ends.
                if (!currentDashboardViewModel.StartImport)
                {
                    currentDashboardViewModel.StartImport = true;
                }
                AddEndMessageAndUpdatStatus(currentDashboardViewModel);
            }
            catch (Exception ex)
            {
                // Exact type comparison: a type derived from OperationCanceledException takes the
                // other branch, which also calls StopTreatement.
                if (ex.GetType() == typeof(OperationCanceledException))
                {
                    LogManager.Error("Operation canceled", typeof(MirovelDataExtracter), ex);
                    AddEndErrorMessageAndUpdatStatus(currentDashboardViewModel, ex.Message);
                }
                else
                {
                    LogManager.Error("An error encountred on Extract documents for mirovel data extracter", typeof(MirovelDataExtracter), ex);
                    AddEndErrorMessageAndUpdatStatus(currentDashboardViewModel, ex.Message);
                    currentDashboardViewModel.StopTreatement();
                }
            }
            finally
            {
                // Runs on success, error and cancellation alike.
                DbAccess.CloseConnection(mirovelConnection);
                DbAccess.CloseConnection(MysqlConnection);
            }
        }

        /// <summary>
        /// Records one source document (root row, metadata, versions, and comments when it is new)
        /// in one transaction. A document modified since its extraction gets its new modification
        /// date, its metadata values, its new versions, and is set to be imported again.
        /// </summary>
        private void ExtractDocument(DbConnection mirovelConnection, Document sourceDocument, Dictionary<string, int> sourceFilingCategories)
        {
            // Path already ends with a backslash, so root "A", folder "B" and file "r.pdf" give
            // "A\B\r.pdf"; used only for messages and error records.
            string documentPath = sourceDocument.Path + sourceDocument.Name + sourceDocument.Extension;
            Document extractedDocument = DbAccess.GetDocumentbyIdSource(sourceDocument.IdSource, currentDashboardViewModel.ImportID, MysqlConnection);
            DateTime extractedModificationDate;
            // Skips only when the stored date, reformatted with DIConst.DateFormat, equals the
            // source date string; a stored date that fails to parse, or any other date earlier or
            // later, leads to extraction again.
            if (extractedDocument != null && DateTime.TryParse(extractedDocument.ModificationDate, out extractedModificationDate)
                && extractedModificationDate.ToString(DIConst.DateFormat) == sourceDocument.ModificationDate)
            {
                LogManager.Debug($"Document {documentPath} already extracted", typeof(MirovelDataExtracter));
                // Undoes the counts added for this document when the root paths were counted.
                currentDashboardViewModel.NbDocsTotal--;
                currentDashboardViewModel.NbDocstoImportTotal--;
                return;
            }

            currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Extraction, string.Format(Resource.DataImporterUI_StartExtractionDocument, documentPath), "Black"));
            // -1 marks that no tracking row exists yet; the catch uses it to choose where the
            // error is recorded.
            int idDocument = -1;
            MySqlTransaction transaction = MysqlConnection.BeginTransaction();
            try
            {
                int idFilingCategory;
                // Upper-cased to match the keys built in ExtractDocumentsTask; an unmapped type
                // fails here, before any row exists, so the transaction is rolled back.
                if (!sourceFilingCategories.TryGetValue(sourceDocument.IdFilingCategory.ToUpper(), out idFilingCategory))
                {
                    throw new Exception(string.Format(Resource.DataImporter_DataExtracter_NoFilingCategoryFound, sourceDocument.IdFilingCategory));
                }
                // From here the document carries the tracking category id, which the inserted row
                // and, through GetSourceVersions, every version row take.
                sourceDocument.IdFilingCategory = idFilingCategory.ToString();

                int maxVersion = 0;
                if (extractedDocument == null)
                {
                    idDocument = DbAccess.InsertDocument(sourceDocument, currentDashboardViewModel.ImportID, MysqlConnection);
                    // Set before versions are read, since GetSourceVersions uses it as each
                    // version's ParentId.
                    sourceDocument.Id = idDocument;

                    foreach (string comment in GetSourceComments(mirovelConnection, sourceDocument.IdSource))
                    {
                        DbAccess.InsertComment(idDocument, comment, MysqlConnection);
                    }
                }
                else
                {
                    idDocument = extractedDocument.Id;
                    sourceDocument.Id = idDocument;
                    // Read before new versions are inserted, so only versions numbered above what
                    // is stored are added below.
                    maxVersion = DbAccess.GetMaxVersionNumber(idDocument, MysqlConnection);
                    DbAccess.UpdateModificationDateOfDocument(idDocument, sourceDocument.ModificationDate, MysqlConnection);
                    DbAccess.UpdateDocument(idDocument, null, currentDashboardViewModel.ImportID, MysqlConnection);
                }

                Dictionary<string, string> sourceMetadatas = GetSourceMetadatas(mirovelConnection, sourceDocument.IdSource);
                // Only metadata mapped to this filing category is written; archive names without a
                // mapping are ignored, and a mapped name missing from the archive gets no value
                // row.
                foreach (Metadata metadata in Metadatas.Where(x => x.FilingCategoryId == idFilingCategory))
                {
                    string value;
                    if (sourceMetadatas.TryGetValue(metadata.IdDMS, out value))
                    {
                        // A value that fails validation throws; since the row exists by then, the
                        // catch records the error on it and commits what was written.
                        DbAccess.InsertDocumentMetadatas(sourceDocument, metadata.Id, ValidateMetadataValue(metadata, value), MysqlConnection);
                    }
                }

                // With versions 1 and 2 stored and the archive holding 1, 2 and 3, only version 3
                // is inserted; a new document starts from 0 and gets every version.
                foreach (Document version in GetSourceVersions(mirovelConnection, sourceDocument).Where(x => x.Version > maxVersion))
                {
                    DbAccess.InsertDocument(version, currentDashboardViewModel.ImportID, MysqlConnection);
                }

                transaction.Commit();
                currentDashboardViewModel.NbDocsExtracted++;
                LogManager.Info($"Document successufully extracted {documentPath}", typeof(MirovelDataExtracter));
            }
            catch (Exception ex)
            {
                // As in the generic extraction: once the document row exists the error is recorded
                // against it and committed, otherwise against the file path.
                if (idDocument > -1)
                {
                    Utility.AddDocumentError(idDocument, Resource.DataImporter_ErrorWhileExtraction + ex.Message, currentDashboardViewModel.ImportID, MysqlConnection);
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                    AddDocumentExtractionError(documentPath, null, Resource.DataImporter_ErrorWhileExtraction + ex.Message);
                }
                // Counted once per failing document, whichever branch recorded the error.
                currentDashboardViewModel.NbDocsErrorExtraction++;
                currentDashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Extraction, string.Format(Resource.DataImporter_ErrorExtraction, documentPath), "Red"));
                LogManager.Error($"Error when extracting document {documentPath}", typeof(MirovelDataExtracter), ex);
            }
        }

        /// <summary>
        /// Dates are stored as "yyyy-MM-dd"; integers must parse.
        /// </summary>
        private static string ValidateMetadataValue(Metadata metadata, string value)
        {
            // Only Date and Numeric settings are checked; an empty value, missing MetadataSettings
            // or any other type passes through unchanged.
            if (metadata.MetadataSettings?.Type == MetadataTypeEnum.Date && !string.IsNullOrEmpty(value))
            {
                DateTime date;
                // Parsed with the invariant culture and rewritten with DIConst.DateShortFormat, so
                // a source value with a time part loses it.
                if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    throw new Exception(string.Format(Resource.DataImporter_ErrorExtractionDateFormat, metadata.IdDMS, value, DIConst.DateFormat));
                }
                value = date.ToString(DIConst.DateShortFormat);
            }
            else if (metadata.MetadataSettings?.Type == MetadataTypeEnum.Numeric && !string.IsNullOrEmpty(value) && !int.TryParse(value, out _))
            {
                // Numeric means int here: a value such as 3.5, or one beyond the int range,
                // throws.
                throw new Exception(string.Format(Resource.DataImporter_ErrorExtractionDecimalType, metadata.IdDMS, value, metadata.MetadataSettings.Type));
            }
            return value;
        }

        /// <summary>
        /// Connection to the archive database, SQL Server or MySQL as its settings say.
        /// </summary>
        public static DbConnection GetMirovelConnection(DbConfig dbConfig)
        {
            // A copy with the database name forced to DIConst.mirovelDBName; every other setting
            // comes from the configured DbConfig, which is left unchanged.
            DbConfig mirovelDbConfig = new DbConfig
            {
                DataBaseType = dbConfig.DataBaseType,
                ServerName = dbConfig.ServerName,
                Port = dbConfig.Port,
                Database = DIConst.mirovelDBName,
                UseCredentials = dbConfig.UseCredentials,
                UserName = dbConfig.UserName,
                Password = dbConfig.Password,
                CommandTimeout = dbConfig.CommandTimeout,
                UsePooling = dbConfig.UsePooling
            };

            // Any type other than Mysql gets a SQL Server connection.
            if (mirovelDbConfig.DataBaseType == DatabaseType.Mysql)
            {
                return DbAccess.MySqlConnection(mirovelDbConfig);
            }
            return DbAccess.SqlConnection(mirovelDbConfig);
        }

        /// <summary>
        /// Number of documents of the root path that the extraction takes.
        /// </summary>
        public static int CountSourceDocuments(DbConnection connection, MirovelConfig mirovelConfig, RootPath rootPath)
        {
            using (DbCommand command = connection.CreateCommand())
            {
                // GetDocumentsFilter adds its parameters to this same command, so the filter text
                // and its values must be built on the command that runs them.
                command.CommandText = selectCountDocuments + GetDocumentsFilter(command, mirovelConfig, rootPath);
                // Convert.ToInt32 accepts the scalar type each provider returns for COUNT(*).
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Documents of the root path (Doc_RootPath), in the document paths (Doc_DocPath, equal to
        /// a DocPath or starting with it when startWith is "true"; no filter without DocPaths),
        /// modified from rootPath.ImportFromDate to rootPath.ImportToDate (a date without time
        /// takes its whole day), oldest modification first. IdSource is the archive id,
        /// IdFilingCategory the archive document type, Path is relative to DocumentsServerPath.
        /// </summary>
        public static List<Document> GetSourceDocuments(DbConnection connection, MirovelConfig mirovelConfig, RootPath rootPath)
        {
            List<Document> documents = new List<Document>();
            using (DbCommand command = connection.CreateCommand())
            {
                // Same filter as CountSourceDocuments, followed by the ordering
                // ExtractDocumentsTask relies on to advance the date.
                command.CommandText = selectDocuments + GetDocumentsFilter(command, mirovelConfig, rootPath) + orderDocuments;
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string fileName = Convert.ToString(reader["Doc_FileName"]);
                        documents.Add(new Document
                        {
                            IdSource = Convert.ToString(reader["Doc_Id"]),
                            IdFilingCategory = Convert.ToString(reader["Doc_Type"]),
                            Path = string.Join("\\", new[] { Convert.ToString(reader["Doc_RootPath"]), Convert.ToString(reader["Doc_DocPath"]) }.Where(x => !string.IsNullOrEmpty(x))) + "\\",
                            Name = Path.GetFileNameWithoutExtension(fileName),
                            Extension = Path.GetExtension(fileName),
                            CreationDate = Convert.ToDateTime(reader["Doc_CreationDate"]).ToString(DIConst.DateFormat),
                            ModificationDate = Convert.ToDateTime(reader["Doc_ModificationDate"]).ToString(DIConst.DateFormat)
                        });
                    }
                }
            }
            return documents;
        }

        private static string GetDocumentsFilter(DbCommand command, MirovelConfig mirovelConfig, RootPath rootPath)
        {
            // Every query is bound to the exact root path; each value is passed as a parameter,
            // not spliced into the text.
            string filter = " WHERE Doc_RootPath = @rootPath";
            AddParameter(command, "@rootPath", rootPath.Path);

            if (!string.IsNullOrWhiteSpace(rootPath.ImportFromDate))
            {
                filter += " AND Doc_ModificationDate >= @fromDate";
                // Inclusive lower bound.
                AddParameter(command, "@fromDate", ParseDate(rootPath.ImportFromDate, false));
            }
            if (!string.IsNullOrWhiteSpace(rootPath.ImportToDate))
            {
                // Exclusive upper bound, widened by ParseDate to include the given second or day.
                filter += " AND Doc_ModificationDate < @toDate";
                AddParameter(command, "@toDate", ParseDate(rootPath.ImportToDate, true));
            }

            // DocPaths with a blank value are dropped; if none remain, every folder under the root
            // path is taken.
            List<MirovelConfig.DocPath> docPaths = mirovelConfig.DocPaths.Where(x => !string.IsNullOrWhiteSpace(x.Value)).ToList();
            if (docPaths.Any())
            {
                List<string> docPathFilters = new List<string>();
                for (int i = 0; i < docPaths.Count; i++)
                {
                    AddParameter(command, "@docPath" + i, docPaths[i].Value);
                    // Compared with the exact string "true"; any other value, "True" included,
                    // gives an exact match.
                    if (docPaths[i].StartWith == "true")
                    {
                        // "ab" gives LEFT(Doc_DocPath, 2) = "ab", which takes "ab" and "abc" but
                        // not "a".
                        AddParameter(command, "@docPathLength" + i, docPaths[i].Value.Length);
                        docPathFilters.Add($"LEFT(Doc_DocPath, @docPathLength{i}) = @docPath{i}");
                    }
                    else
                    {
                        docPathFilters.Add($"Doc_DocPath = @docPath{i}");
                    }
                }
                // Parenthesised so the OR group joins the root path and date conditions as a
                // single AND term.
                filter += " AND (" + string.Join(" OR ", docPathFilters) + ")";
            }
            return filter;
        }

        /// <summary>
        /// "yyyy-MM-dd HH:mm:ss" or "yyyy-MM-dd"; as an end date, a date without time gives the
        /// next day.
        /// </summary>
        private static DateTime ParseDate(string date, bool isEndDate)
        {
            DateTime result;
            // Tries the full format first, then the short one; a string in neither format throws
            // FormatException from ParseExact.
            if (DateTime.TryParseExact(date, DIConst.DateFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out result))
            {
                // A full end time of 10:15:30 becomes 10:15:31, so documents modified during that
                // second stay inside the '<' bound.
                return isEndDate ? result.AddSeconds(1) : result;
            }
            result = DateTime.ParseExact(date, DIConst.DateShortFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
            // A short end date becomes midnight of the following day; as a start date it is that
            // day's midnight.
            return isEndDate ? result.AddDays(1) : result;
        }

        /// <summary>
        /// Uses the command's own factory, so the same code fills parameters for MySQL and SQL
        /// Server.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Versions of a document, numbered from 1, as version rows of the extracted document;
        /// their files are in the document's folder.
        /// </summary>
        private static List<Document> GetSourceVersions(DbConnection connection, Document document)
        {
            List<Document> versions = new List<Document>();
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = selectVersions;
                // IdSource holds the archive id as text; a non-numeric one throws here, which
                // ExtractDocument reports as an extraction error.
                AddParameter(command, "@docId", int.Parse(document.IdSource));
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string fileName = Convert.ToString(reader["Ver_FileName"]);
                        // Each version is a child row taking the document's id as ParentId, its
                        // category, and its modification date as both dates; IdSource is a new
                        // Guid on every extraction.
                        versions.Add(new Document
                        {
                            ParentId = document.Id,
                            IdSource = Guid.NewGuid().ToString(),
                            Path = document.Path,
                            Name = Path.GetFileNameWithoutExtension(fileName),
                            Extension = Path.GetExtension(fileName),
                            Version = Convert.ToInt32(reader["Ver_Number"]),
                            IdFilingCategory = document.IdFilingCategory,
                            CreationDate = document.ModificationDate,
                            ModificationDate = document.ModificationDate
                        });
                    }
                }
            }
            return versions;
        }

        /// <summary>
        /// Metadata values of a document by archive metadata name (IdMetadataDms of the mapping),
        /// case-insensitive.
        /// </summary>
        private static Dictionary<string, string> GetSourceMetadatas(DbConnection connection, string idSource)
        {
            // Case-insensitive so mapping names match in any case; if the archive repeats a name,
            // the last row read wins.
            Dictionary<string, string> metadatas = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = selectMetadatas;
                AddParameter(command, "@docId", int.Parse(idSource));
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        metadatas[Convert.ToString(reader["Meta_Name"])] = Convert.ToString(reader["Meta_Value"]);
                    }
                }
            }
            return metadatas;
        }

        /// <summary>
        /// Returns the texts in Com_Id order; an empty list means nothing is inserted.
        /// </summary>
        private static List<string> GetSourceComments(DbConnection connection, string idSource)
        {
            List<string> comments = new List<string>();
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = selectComments;
                AddParameter(command, "@docId", int.Parse(idSource));
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        comments.Add(Convert.ToString(reader["Com_Text"]));
                    }
                }
            }
            return comments;
        }
    }
}
