/*
 * Holds the SQL and the data access for the importer's MySQL schema `dataimporter`. The queries
 * live as private string fields. Each static method builds a MySqlCommand, binds parameters, runs
 * it, and maps reader rows into DataImporterDAO objects or ids. Schema setup comes before any data
 * work: DoesDatabaseExist connects without naming a database, and the creation and upgrade methods
 * each check what already exists before running their DDL. Connections reach the methods in three
 * ways: most take an already-open connection from the caller, some open and close their own from
 * DIConfig.DIConfigInstance.DbConfig, and others use the shared Utility.MySqlConnectionInstance.
 * The history list and its page count both build their WHERE text with AddClauses and bind it with
 * AddFilterParameters, so the two must see the same FilterObject.
 */
using DataImporterDAO;
using static DataImporterDAO.DIEnum;
using DataImporterDAO.Utility;
using DICommon;
using DICommon.Helper;
using DICommon.Resources;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DICommon
{
    /// <summary>
    /// The class keeps no state of its own besides its SQL strings. Methods that take no connection
    /// argument depend on Utility.MySqlConnectionInstance being open, or on
    /// DIConfig.DIConfigInstance holding a usable DbConfig, before they are called. Callers that
    /// pass their own connection stay its owner; none of those methods closes it.
    /// </summary>
    public static class DbAccess
    {
        #region Querys

        /// <summary>
        /// Returns one row when the dataimporter schema is present and none otherwise.
        /// DoesDatabaseExist only asks whether a first row can be read and never looks at the
        /// value.
        /// </summary>
        private const string isDatabaseExists = "SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = 'dataimporter'";
        /// <summary>
        /// A relative path, so File.ReadAllText resolves it against the process's current working
        /// directory, not against the assembly's folder. The directory the process is started from
        /// therefore decides whether the script is found.
        /// </summary>
        private const string databaseCreationScript = @"..\DBScript\DIDBCreationScript.sql";
        /// <summary>
        /// IF NOT EXISTS turns later runs into no-ops. Meta_Id is both the primary key and a
        /// foreign key to metadata, which gives at most one settings row per metadata row. It also
        /// means the metadata row must be inserted before its settings row.
        /// </summary>
        private const string createTableMetadataSettings = @"CREATE TABLE IF NOT EXISTS dataimporter.metadata_setting (
                                      Meta_Id int(11) NOT NULL AUTO_INCREMENT,
                                      Meta_DateFormat varchar(200) DEFAULT NULL,
                                      Meta_DecimalSeparator varchar(200) DEFAULT NULL,
                                      Meta_GroupNumeric varchar(200) DEFAULT NULL,
                                      PRIMARY KEY (Meta_Id),
                                      FOREIGN KEY (Meta_Id) REFERENCES dataimporter.metadata(Meta_Id)
                                    );";

        /// <summary>
        /// Several ALTER statements sent together as one command text through a single
        /// ExecuteNonQuery. Every table named must already exist for its statement to succeed. That
        /// includes metadata_setting, so CreateTableMetadataSettings has to have run before
        /// ChangeCharsetTables.
        /// </summary>
        private const string changeCharsetTables = @"ALTER TABLE dataimporter.configuration CONVERT TO CHARACTER SET utf8;
                ALTER TABLE dataimporter.document CONVERT TO CHARACTER SET utf8;
                ALTER TABLE dataimporter.document_comment CONVERT TO CHARACTER SET utf8;
                ALTER TABLE dataimporter.document_errormessage CONVERT TO CHARACTER SET utf8;
                ALTER TABLE dataimporter.document_metadata CONVERT TO CHARACTER SET utf8;
                ALTER TABLE dataimporter.filingcategory CONVERT TO CHARACTER SET utf8;
                ALTER TABLE dataimporter.import CONVERT TO CHARACTER SET utf8;
                ALTER TABLE dataimporter.mapping_filingcategory CONVERT TO CHARACTER SET utf8;
                ALTER TABLE dataimporter.mapping_metadata CONVERT TO CHARACTER SET utf8;
                ALTER TABLE dataimporter.metadata CONVERT TO CHARACTER SET utf8;
                ALTER TABLE dataimporter.metadata_setting CONVERT TO CHARACTER SET utf8;";

        /// <summary>
        /// The statement has no IF NOT EXISTS guard, and adding a column that already exists is an
        /// error in MySQL. AddExtraColumnToImportTable therefore checks isExtraColumnExist before
        /// running it.
        /// </summary>
        private const string addExtraColumn = @"ALTER TABLE `dataimporter`.`import` ADD COLUMN `Imp_Extra` varchar(200) DEFAULT NULL";
        /// <summary>
        /// Looks the column up in INFORMATION_SCHEMA with a fully qualified schema and table. It
        /// therefore works on a connection opened without a default database, which is how
        /// ExtraColumnExist opens it.
        /// </summary>
        private const string isExtraColumnExist = @" SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE table_name = 'import' AND table_schema = 'dataimporter' AND column_name ='Imp_Extra'";

        #region Insertion

        /// <summary>
        /// The insert and SELECT LAST_INSERT_ID() travel in one command, so ExecuteScalar returns
        /// the FC_Id just generated. LAST_INSERT_ID is tracked per connection, so writes on other
        /// connections do not change the value read here.
        /// </summary>
        private const string insertFilingCategory = @"INSERT INTO FilingCategory (FC_IdDMS, Import_Imp_Id)
                                                                          VALUES (@FC_IdDMS, @Import_Imp_Id);
                                                      SELECT LAST_INSERT_ID()";

        /// <summary>
        /// Links two FilingCategory rows by their FC_Id values, a source one and a portal one.
        /// selectMapping_filingcategory and selectSourceDocuments later follow this link from the
        /// source id to the portal row.
        /// </summary>
        private const string insertMappingFilingCategory = @"INSERT INTO Mapping_FilingCategory (FilingCategory_FC_IdSource, FilingCategory_FC_IdPortal)
                                                                                           VALUES (@FilingCategory_FC_IdSource, @FilingCategory_FC_IdPortal)";

        /// <summary>
        /// Same pattern as insertFilingCategory: the trailing SELECT LAST_INSERT_ID() makes
        /// ExecuteScalar in InsertMetadata return the new Meta_Id. That id is then needed for
        /// metadata settings and metadata mappings.
        /// </summary>
        private const string insertMetadata = @"INSERT INTO Metadata (Meta_IdDMS, FilingCategory_FC_Id,  Meta_IsMandatory, Meta_XPath, Import_Imp_Id, MetadataType_Metat_Id)
                                                              VALUES (@Meta_IdDMS, @FilingCategory_FC_Id,  @Meta_IsMandatory, @Meta_XPath, @Import_Imp_Id, @MetadataType_Metat_Id);
                                                SELECT LAST_INSERT_ID()";

        private const string insertMetadataSettings = @"insert into metadata_setting (Meta_Id, Meta_DateFormat, Meta_DecimalSeparator, Meta_GroupNumeric)
                                                              VALUES (@Meta_Id, @Meta_DateFormat,  @Meta_DecimalSeparator, @Meta_GroupNumeric);";

        /// <summary>
        /// Pairs a source metadata id with a portal metadata id. selectDocumentMetadatas and
        /// selectIdMetadataPortal read this table from the source side.
        /// </summary>
        private const string insertMappingMetadata = @"INSERT INTO Mapping_Metadata (Metadata_Meta_IdSource, Metadata_Meta_IdPortal)
                                                                             VALUES (@Metadata_Meta_IdSource, @Metadata_Meta_IdPortal)";

        /// <summary>
        /// One row per call with nothing deduplicating them. The history query later merges
        /// repeated texts through GROUP_CONCAT(DISTINCT ...), and deleteErrorsForOneDocument clears
        /// them per document.
        /// </summary>
        private const string insertDocumentErrorMessage = @"INSERT INTO Document_ErrorMessage (Document_Doc_Id, Err_Message, Err_Date)
                                                                                       VALUES (@Document_Doc_Id, @Err_Message, @Err_Date)";
        /// <summary>
        /// An upsert. When the insert hits an existing key, only Meta_StringValue is replaced, so
        /// writing the same document and metadata again updates the stored value instead of raising
        /// a duplicate-key error.
        /// </summary>
        private const string insertDocumentMetadatas = @"INSERT INTO document_metadata(Document_Doc_Id, Metadata_Meta_Id, Meta_StringValue)
                                                                               VALUES (@Document_Doc_Id, @Metadata_Meta_Id, @Meta_StringValue)
                                                         ON DUPLICATE KEY UPDATE Meta_StringValue = @Meta_StringValue";

        /// <summary>
        /// The same insert as insertDocumentwithIdportal below it, except that it leaves out Doc_IdPortal. Keep
        /// the column list and the parameter list in the same order, because the values are matched
        /// by position.
        /// </summary>
        private const string insertDocument = @"insert into document (Document_Doc_IdParent, Doc_IdSource, Doc_Path, Doc_Name, Doc_Extension, Doc_VersionNumber, Doc_CreationDate, Doc_ModificationDate, FilingCategory_FC_IdSource, Doc_ImportStatusId, Doc_ImportDate, Import_Imp_Id,Doc_Description)
                                                              VALUES (@idParent, @idSource, @path ,@name, @extension, @versionNumber, @creationDate, @modificationDate, @fcIdSource, @importStatus, @importDate, @Import_Imp_Id, @Doc_Description);                                           
                                                                SELECT LAST_INSERT_ID()";

        /// <summary>
        /// The variant for callers that already hold a portal id. Doc_IdPortal is the only extra
        /// column, and the new Doc_Id comes back through the trailing SELECT LAST_INSERT_ID() in
        /// the same way.
        /// </summary>
        private const string insertDocumentwithIdportal = @"insert into document (Document_Doc_IdParent, Doc_IdSource, Doc_Path, Doc_Name, Doc_Extension, Doc_VersionNumber, Doc_CreationDate, Doc_ModificationDate, FilingCategory_FC_IdSource, Doc_ImportStatusId, Doc_ImportDate, Import_Imp_Id,Doc_IdPortal,Doc_Description)
                                                              VALUES (@idParent, @idSource, @path ,@name, @extension, @versionNumber, @creationDate, @modificationDate, @fcIdSource, @importStatus, @importDate, @Import_Imp_Id,@Doc_IdPortal,@Doc_Description);
                                                SELECT LAST_INSERT_ID()";

        /// <summary>
        /// Config_Id is not supplied, so the database assigns it. InsertConfiguration reads it back
        /// from the command's LastInsertedId instead of with a SELECT LAST_INSERT_ID().
        /// </summary>
        private const string insertConfiguration = @"INSERT INTO `dataimporter`.`configuration`         (`Config_Name`,`Config_Type`,`Config_SerializedConfig`,Config_FileData)
           VALUES (@ConfigName, @ConfigType, @SerializedConfig, @FileData)";

        /// <summary>
        /// Config_Type is not in the SET list, so UpdateConfiguration changes the name, the
        /// serialized configuration and the file data but never the connector type.
        /// </summary>
        private const string updateConfiguration = @"Update configuration set Config_Name = @ConfigName,Config_SerializedConfig = @SerializedConfig, Config_FileData = @FileData WHERE Config_Id = @ConfigId";

        /// <summary>
        /// Imp_Status is not among the inserted columns, so a new import keeps the column default
        /// until UpdateImportStatus or UpdateImportDatesAndStatus writes one. ImportID comes back
        /// through LastInsertedId.
        /// </summary>
        private const string insertImport = @"INSERT INTO `dataimporter`.`import` (`Imp_Name`, `Imp_StartDate`, `Imp_EndDate`, `Configuration_Config_Id`) VALUES (@ImportName, @ImportStartDate, @ImportEndDate, @ConfigId )";

        private const string insertComment = @"INSERT INTO document_comment (Document_Doc_Id,Comment) VALUES (@idDoc,@Comment)";

        #endregion Insertion

        #region Select



        /// <summary>
        /// UPPER makes every returned FC_IdDMS upper case. Anything later compared against these
        /// codes has to be upper-cased too, or case differences will not match.
        /// </summary>
        private const string selectFilingCategoriesByImportID = @"SELECT FC_Id, UPPER(FC_IdDMS) as FC_IdDMS FROM FilingCategory where Import_Imp_Id=@Import_Imp_Id";

        /// <summary>
        /// The inner join keeps only source categories that have a mapping row. When several rows
        /// come back, GetsourceFilingCategory keeps whichever one the reader returns last.
        /// </summary>
        private const string selectSourceFilingCategoryIdByImportID = @"SELECT filingcategory.FC_Id FROM filingcategory inner join mapping_filingcategory on filingcategory.FC_Id = mapping_filingcategory.FilingCategory_FC_IdSource where filingcategory.Import_Imp_Id= @Import_Imp_Id";


        /// <summary>
        /// The left outer join keeps metadata that have no settings row. Their three setting
        /// columns come back NULL, and Convert.ToString turns DBNull into an empty string in
        /// GetAllMetadatas.
        /// </summary>
        private const string selectMetadataIdByFC_Id = @"SELECT metadata.Meta_Id, metadata.Meta_IdDMS, metadata.FilingCategory_FC_Id, metadata.Meta_XPath, metadata.MetadataType_Metat_Id, setting.Meta_DateFormat, setting.Meta_DecimalSeparator, setting.Meta_GroupNumeric
                                                        FROM Metadata left outer join metadata_setting setting on metadata.meta_id = setting.meta_id
                                                        where Import_Imp_Id=@Import_Imp_Id";

        /// <summary>
        /// Matches on source id within one import. There is no ORDER BY, so when the same source id
        /// appears on several rows, which one GetDocumentbyIdSource gets is up to the server.
        /// </summary>
        private const string selectSourceDocumentByIdSource = @"
                                        SELECT Doc_Id
                                            , Doc_IdSource
                                            ,Doc_IdPortal
                                            ,Doc_ModificationDate
                                            ,Doc_ImportStatusId
                                        FROM Document
                                        WHERE Doc_IdSource=@IdSource AND Import_Imp_Id=@Import_Imp_Id";


        /// <summary>
        /// Used by GetNumberOfPages, which appends the filter clauses straight after this WHERE.
        /// That works because every clause AddClauses returns starts with " AND ".
        /// </summary>
        private const string selectCountDocuments = @"SELECT COUNT(*) as Items
                                                           FROM Document WHERE Import_Imp_Id=@Import_Imp_Id";

        private const string selectNbVersions = @"select count(*) as nbversions from dataimporter.document dv where dv.document_doc_idparent = @docid or dv.doc_id = @docid";

        private const string selectCountDocumentsToImport = @"SELECT COUNT(*) as Items
                                                           FROM Document
                                                           WHERE Document_Doc_IdParent IS NULL AND Doc_ImportStatusId = @status AND Import_Imp_Id=@Import_Imp_Id";

        /// <summary>
        /// FIND_IN_SET compares Document_Doc_IdParent with a comma-separated string passed as one
        /// parameter, for example '12,15,40'. It returns the 1-based position or 0, hence the &gt;
        /// 0. Rows are ordered by version number across all parents together, not grouped per
        /// parent.
        /// </summary>
        private const string selectDocumentVersions = @"SELECT Doc_Id, Document_Doc_IdParent, Doc_IdSource, Doc_Extension, Doc_VersionNumber, Doc_Name, Doc_Path, Doc_Description , Doc_IdPortal
                                                      FROM Document
                                                      WHERE FIND_IN_SET(Document_Doc_IdParent, @parentId) > 0 AND Import_Imp_Id=@Import_Imp_Id
                                                      ORDER BY Doc_VersionNumber";

        /// <summary>
        /// Returns comments from the lowest Comment_Id upward, scoped to one document.
        /// </summary>
        private const string selectDocumentComments = @"SELECT comment
                                                      FROM document_comment
                                                      WHERE Document_Doc_Id=@Id_Document
                                                      ORDER BY Comment_Id ASC";

        /// <summary>
        /// For each document in the comma list, returns the portal metadata id mapped from the
        /// stored source metadata id, with its string value. A stored value whose metadata has no
        /// mapping row is dropped by the inner join.
        /// </summary>
        private const string selectDocumentMetadatas = @"SELECT DM.document_doc_id, MM.Metadata_Meta_IdPortal, DM.Meta_StringValue
                                                           FROM Document_metadata DM INNER JOIN Metadata M ON M.Meta_Id = DM.Metadata_Meta_Id
                                                                INNER JOIN mapping_metadata MM ON MM.Metadata_Meta_IdSource = DM.Metadata_Meta_Id
                                                          WHERE FIND_IN_SET(document_doc_id, @docId) > 0";

        /// <summary>
        /// Reads Meta_IdDMS of a single metadata row. FillMetadataPortalId runs it once per
        /// DocumentMetadata, passing the portal metadata id taken from the mapping.
        /// </summary>
        private const string selectPortalIdMetadata = @"SELECT Meta_IdDMS from METADATA WHERE Meta_Id  = @idMetadata";

        /// <summary>
        /// Not scoped to an import: it lists every status found in the whole document table. A NULL
        /// status appears as its own distinct row.
        /// </summary>
        private const string selectDistinctStatus = @"SELECT DISTINCT Doc_ImportStatusId FROM Document";

        /// <summary>
        /// Returns one row even when the document has no versions. MAX over no rows is NULL, which
        /// GetMaxVersionNumber turns into 0 through a failed TryParse.
        /// </summary>
        private const string maxVersionnumber = "SELECT MAX(Doc_VersionNumber) as maxNumber FROM dataimporter.document where Document_Doc_IdParent = @Document_Doc_Id;";

        /// <summary>
        /// Comma join on FilingCategory_FC_IdPortal = FC_Id. FC_IdDMS and the Import_Imp_Id filter
        /// therefore apply to the portal-side filing category row, not to the source one.
        /// </summary>
        private const string selectMapping_filingcategory = "SELECT  FilingCategory_FC_IdPortal, FC_IdDMS, FilingCategory_FC_IdSource FROM mapping_filingcategory ,filingcategory where FilingCategory_FC_IdPortal=FC_Id and Import_Imp_Id=@Import_Imp_Id";

        /// <summary>
        /// SELECT * is read by column name in GetConfigurations. Added columns do not disturb it,
        /// but renamed ones do.
        /// </summary>
        private const string selectAllConfigurations = "SELECT * from configuration order by config_name";

        private const string selectConfigurationById = "SELECT * from configuration where Config_Id = @ConfigID";

        /// <summary>
        /// Config_FileData is not selected, so GetConfigurationByImportID never fills FileData.
        /// Putting the import id in the ON clause of the inner join keeps only the configuration of
        /// that import.
        /// </summary>
        private const string selectConfigurationForImportID = @"SELECT configuration.Config_Id, configuration.Config_Name, configuration.Config_Type, configuration.Config_SerializedConfig from configuration inner join import ON import.Configuration_Config_Id= configuration.Config_Id and import.Imp_Id=@ImportID";

        /// <summary>
        /// imp_startdate is null evaluates to 1 for imports with no start date, so DESC puts those
        /// first. The rest follow newest start date first.
        /// </summary>
        private const string selectImportsOfConfiguration = @"SELECT * from import where Configuration_Config_Id = @ConfigID order by imp_startdate is null desc, imp_startdate desc";

        /// <summary>
        /// Selects only four columns. GetImports fills only the matching members of each Import.
        /// </summary>
        private const string selectImports = @"SELECT configuration_config_id, Imp_Id, Imp_Status, Imp_StartDate FROM import";

        private const string selectConfigurationIdByName = "SELECT Config_Id FROM Configuration WHERE Config_Name = @Config_Name";

        /// <summary>
        /// Returns every import id in the given status. GetImportByStatus collects them all in
        /// reader order.
        /// </summary>
        private const string selectImportByStatus = "SELECT Imp_Id FROM import where Imp_Status = @ImpStatus";

        private const string selectImportById = "SELECT * FROM import where Imp_Id = @ImportID";

        private const string selectImportStatus = "SELECT Imp_Status FROM import where  Imp_Id= @ImportID";

        /// <summary>
        /// Takes metadata only from the configuration's newest import, the highest Imp_Id.
        /// Meta_XPath != '' drops both empty and NULL XPaths, since a comparison with NULL is never
        /// true.
        /// </summary>
        private const string selectMetadatasConfiguration = @"SELECT metadata.Meta_Id, Meta_IdDMS, Meta_XPath, metadata.metadatatype_metat_id, setting.Meta_DateFormat, setting.Meta_DecimalSeparator, setting.Meta_GroupNumeric
                                                            FROM metadata inner join import on metadata.Import_Imp_Id = import.Imp_Id
                                                                          inner join configuration on configuration.Config_Id = import.Configuration_Config_Id
                                                                          left outer join metadata_setting setting on metadata.meta_id = setting.meta_id
                                                            where import.Configuration_Config_Id = @idConfig and Meta_XPath != ''
                                                            and Import_Imp_Id = (select Max(import.Imp_Id)from import where import.Configuration_Config_Id = @idConfig)
                                                            order by meta_id";

        /// <summary>
        /// Joins on FilingCategory_FC_IdPortal = FC_Id, so it returns the portal-side filing
        /// category codes of the configuration's newest import. GetFilingCategoryPortalId_ImportId
        /// reads only the first row.
        /// </summary>
        private const string selectFCIdPortal_ImportId = @"SELECT fc_IdDMS,Imp_Id  from FilingCategory inner join mapping_filingcategory on FilingCategory_FC_IdPortal = FC_Id inner join import I on  I.Imp_Id = FilingCategory.Import_Imp_Id where I.Configuration_Config_Id = @idConfig and Import_Imp_Id = (select Max(import.Imp_Id)from import where import.Configuration_Config_Id = @idConfig)";
        /// <summary>
        /// MAX without GROUP BY always yields exactly one row, with a NULL Imp_Id when the
        /// configuration has no import. GetImportIdByConfiguration then fails int.Parse on the
        /// empty string, and its catch leaves 0.
        /// </summary>
        private const string selectImportId = "select Max(import.Imp_Id) AS Imp_Id from import where import.Configuration_Config_Id = @idConfig";

        /// <summary>
        /// The scalar subquery may return at most one row. If a source metadata has two mapping
        /// rows, MySQL raises an error, which GetMetadataPortalId logs before returning 0.
        /// </summary>
        private const string selectIdMetadataPortal = "SELECT Meta_IdDMS from metadata where Meta_ID = (select Metadata_Meta_IdPortal from mapping_metadata where Metadata_Meta_IdSource = @idMetadataSource)";

        /// <summary>
        /// Root documents of one import with the fields GetDocumentsbyPath needs. That method reads
        /// Doc_Description as the stored checksum.
        /// </summary>
        private const string selectDocumentsByPath = @"
                                        SELECT Doc_Id ,Doc_Description ,Doc_ImportStatusId, Doc_Path ,Doc_Name,Doc_Extension FROM Document
                                        WHERE Import_Imp_Id=@Import_Imp_Id AND Document_Doc_IdParent IS NULL";

        /// <summary>
        /// {0} is filled with String.Format from a comma-joined list of ints, because an IN list
        /// cannot take several values through one parameter. GetDocumentsbyIdPortal returns before
        /// formatting when the list is empty, so "IN ()" is never sent.
        /// </summary>
        private const string selectDocumentsByPortalIds = @"
                                        SELECT Doc_Id, Doc_IdPortal ,Doc_Description ,Doc_ImportStatusId, Doc_Path ,Doc_Name,Doc_Extension FROM Document
                                        WHERE Import_Imp_Id=@Import_Imp_Id AND Document_Doc_IdParent IS NULL And Doc_IdPortal IN ({0})";

        /// <summary>
        /// Reads the column added by AddExtraColumnToImportTable. The query fails on a schema where
        /// that method has not yet run.
        /// </summary>
        private const string selectExtrabyImportId = "SELECT Imp_Extra FROM Import WHERE Imp_Id=@Import_Id";

        private static string selectSourceDocuments = @"
                                        SELECT Doc_Id
                                            , Document_Doc_IdParent
                                            , Doc_IdSource, Doc_Extension
                                            , Doc_VersionNumber
                                            , Doc_Name
                                            , Doc_IdPortal
                                            , Doc_Path
                                            , Doc_Description
                                            , Doc_ImportStatusId
                                            , (Select FC_IdDMS from filingcategory where FC_ID =
                                                           (SELECT FilingCategory_FC_IdPortal FROM mapping_filingcategory WHERE FilingCategory_FC_IdSource = document.FilingCategory_FC_IdSource)) FC_IdPortal
                                        FROM Document
                                        WHERE Document_Doc_IdParent IS NULL AND (Doc_ImportStatusId IS NULL OR Doc_ImportStatusId = " + (int)DIEnum.ImportStatus.Failed + " OR Doc_ImportStatusId = " + (int)DIEnum.ImportStatus.Processing + " ) AND Import_Imp_Id=@Import_Imp_Id Order by Doc_ModificationDate  LIMIT 0, @maxLimit";

        /// <summary>
        /// Unlike selectSourceDocuments, there is no Document_Doc_IdParent filter, so version rows
        /// are returned as well. Processing is not among the accepted statuses, and no portal
        /// filing category is looked up.
        /// </summary>
        private static string selectLocalDocuments = @"
                                        SELECT Doc_Id
                                            , Document_Doc_IdParent
                                            , Doc_IdSource, Doc_Extension
                                            , Doc_VersionNumber
                                            , Doc_Name
                                            , Doc_IdPortal
                                            , Doc_Path
                                            , Doc_Description
                                            , Doc_ImportStatusId
                                            
                                        FROM Document
                                        WHERE (Doc_ImportStatusId IS NULL OR Doc_ImportStatusId = " + (int)DIEnum.ImportStatus.Failed + "  ) AND Import_Imp_Id=@Import_Imp_Id Order by Doc_ModificationDate  LIMIT 0, @maxLimit";

        /// <summary>
        /// The first of three pieces GetHistoryDocuments joins: this head, one of the two middle
        /// pieces, then selectDetailsDocumentsFrom. A NULL status is reported as the Notset value,
        /// the same substitution statusLike makes, so the listed status and the status filter
        /// agree.
        /// </summary>
        private static string selectDetailsDocumentsSelect = @"
                                     SELECT Doc_Id
                                             , Doc_IdSource
                                             , Doc_Extension
                                             , Doc_Name
                                             , Doc_Path
                                             , Doc_IdPortal
                                             , Doc_ImportDate
                                             , ifnull(Doc_ImportStatusId, " + (int)DIEnum.ImportStatus.Notset + @") as Doc_ImportStatusId";

        /// <summary>
        /// Builds one text per document with a line "code = value" for each metadata, sorted by
        /// code and joined with newlines. The CASE prefers the string value, then the date
        /// formatted as year-month-day hour:minute:second, then the number. Error messages are
        /// deduplicated and joined with ", ". MySQL cuts any GROUP_CONCAT result at its
        /// group_concat_max_len setting.
        /// </summary>
        private static string selectDetailsDocumentsWithAdditionnalFields = @"
                                            , Doc_versionnumber as Doc_versionnumber
                                             ,(select group_concat(concat(m.Meta_IdDms, ' = ', case when dm.Meta_StringValue is not null then dm.Meta_StringValue
					                                                    when dm.Meta_DateValue is not null then DATE_FORMAT(dm.Meta_DateValue, '%Y-%m-%d %H:%i:%s')
					                                                    when dm.Meta_NumberValue is not null then dm.Meta_NumberValue
					                                                    else ''
					                                                    end) ORDER BY m.Meta_IdDms SEPARATOR'\n')
                                                from dataimporter.document_metadata dm
	                                                inner join dataimporter.metadata m on dm.Metadata_Meta_Id = m.Meta_Id
                                                where dm.Document_Doc_Id = Doc_Id) as Metadatas
                                            ,(SELECT  GROUP_CONCAT(DISTINCT Err_Message SEPARATOR ', ') FROM dataimporter.document_errormessage de where de.Document_Doc_Id = Doc_Id) as Err_Messages";

        /// <summary>
        /// Gives the same three column names with empty values. GetHistoryDocuments can then read
        /// Doc_versionnumber, Metadatas and Err_Messages the same way whichever middle piece was
        /// chosen.
        /// </summary>
        private static string selectDetailsDocumentsWithoutAdditionnalFields = @"
                                             , 0 as Doc_versionnumber
                                             , '' as Metadatas
                                             , '' as Err_Messages";

        private static string selectDetailsDocumentsFrom = @"
                                        FROM dataimporter.Document doc
                                        WHERE Import_Imp_Id= @Import_Imp_Id {0} {1}
                                        LIMIT @minLimit, @maxLimit";

        /// <summary>
        /// Interpolated once at class initialisation. It lists imports whose status is set and is
        /// neither Waiting nor Finished, each paired with its configuration's Config_Type.
        /// </summary>
        private static string selectActifImports = $"SELECT Imp_Id, Config_Type FROM import INNER JOIN Configuration ON Import.Configuration_Config_Id = Configuration.Config_Id  where Imp_Status is not NULL and Imp_Status Not IN ({(int)DIEnum.ImportStatus.Waiting}, {(int)DIEnum.ImportStatus.Finished} )";

        /// <summary>
        /// Filters on the literal status 3 and ends in a space. GetNonModifiedFailedDocument can
        /// then append its " AND ... NOT IN" text directly.
        /// </summary>
        private static string getNonModifiedFailedDocumentId = @"Select Doc_Id,Doc_Path, Doc_Name, Doc_Extension From Document
                                                            WHERE Import_Imp_Id=@Import_Id AND Document_Doc_IdParent IS NULL AND Doc_ImportStatusId =3 ";

        #endregion Select

        #region Update

        /// <summary>
        /// All four columns are always overwritten. The optional docIdPortal or description
        /// arguments of UpdateDocument, when left null, therefore write NULL over existing values.
        /// </summary>
        private const string updateDocumentIdPortal = @"UPDATE Document
                                                               SET Doc_IdPortal =@docIdPortal, Doc_ImportStatusId =@docImportStatusId, Doc_ImportDate= @docImportDate , Doc_Description = @Doc_Description
                                                             WHERE Doc_Id = @docId
                                                               AND Import_Imp_Id = @Import_Imp_Id";

        /// <summary>
        /// Keyed on Doc_Id alone, without the import id check the other document updates carry.
        /// UpdateDocumentMd5 binds the Success status to it.
        /// </summary>
        private const string updateDocumentMd5 = @"UPDATE Document
                                                             SET Doc_Description = @Doc_Description ,Doc_ImportStatusId =@docImportStatusId
                                                           WHERE Doc_Id = @Doc_Id";

        /// <summary>
        /// Chosen by the four-argument UpdateDocument for the Processing or null status: the status
        /// changes and Doc_ImportDate is left as it was.
        /// </summary>
        private const string updateDocumentStatus = @"UPDATE Document
                                                             SET Doc_ImportStatusId = @docImportStatusId
                                                           WHERE Doc_Id = @docId
                                                             AND Import_Imp_Id = @Import_Imp_Id";

        /// <summary>
        /// Chosen for every other status, so reaching a status other than Processing or null also
        /// stamps Doc_ImportDate with the current time.
        /// </summary>
        private const string updateDocumentStatusAndDate = @"UPDATE Document
                                                                    SET Doc_ImportStatusId = @docImportStatusId, Doc_ImportDate = @docImportDate
                                                                  WHERE Doc_Id = @docId
                                                                    AND Import_Imp_Id = @Import_Imp_Id";

        /// <summary>
        /// Sets only Doc_ImportStatusId. The version row is found through its parent's Doc_Id, the
        /// import and Doc_VersionNumber.
        /// </summary>
        private const string updateVersionStatusAndDate = @"UPDATE Document
                                                                    SET Doc_ImportStatusId = @docImportStatusId
                                                                  WHERE Document_Doc_IdParent = @Document_Doc_IdParent
                                                                    AND Import_Imp_Id = @Import_Imp_Id AND Doc_VersionNumber = @Doc_VersionNumber";

        /// <summary>
        /// Keyed on Doc_Id only. The date arrives as a string that MySQL converts when storing it.
        /// </summary>
        private const string updateDocumentModificationDate = @"UPDATE Document
                                                                       SET Doc_ModificationDate = @docModificationDate
                                                                     WHERE Doc_Id = @docId";

        /// <summary>
        /// Incomplete on purpose for its caller. UpdateStatusOfDocuments appends importStatusNull
        /// or importStatusNotNull to choose which old status is replaced. Only root documents of
        /// the import are affected.
        /// </summary>
        private const string updateDocumentsStatus = @"UPDATE Document
                                                              SET Doc_ImportStatusId = @NewStatusId
                                                            WHERE Document_Doc_IdParent IS NULL
                                                              AND Import_Imp_Id = @Import_Imp_Id";

        /// <summary>
        /// Holds the serialized configuration bytes. UpdateSerializedConfiguration is the one
        /// caller and writes only a MirovelConfig through it.
        /// </summary>
        private const string updateSerializedConfig = @"UPDATE Configuration SET Config_SerializedConfig = @serializedConfig
                                                      WHERE Config_Id = @configID";

        /// <summary>
        /// Sets the status alone and leaves the dates untouched. Callers that also need dates use
        /// updateImportDatesAndStatus or updateImportEndDateAndStatus.
        /// </summary>
        private const string updateImportStatus = @"UPDATE Import SET Imp_Status = @ImportStatus
                                                      WHERE Imp_Id = @ImportID";

        private const string updateImportEndDate = @"UPDATE Import SET Imp_EndDate = @EndDate
                                                      WHERE Imp_Id = @ImportID";

        private const string updateImportName = @"UPDATE Import SET Imp_Name = @ImportName
                                                      WHERE Imp_Id = @ImportID";

        /// <summary>
        /// Used when a start date is given, and sets all three columns together.
        /// </summary>
        private const string updateImportDatesAndStatus = @"UPDATE Import SET Imp_StartDate = @StartDate ,Imp_EndDate = @EndDate,Imp_Status = @ImportStatus
                                                         WHERE Imp_Id = @ImportID";

        /// <summary>
        /// Used when the start date is empty, so the stored Imp_StartDate is kept instead of being
        /// overwritten with NULL.
        /// </summary>
        private const string updateImportEndDateAndStatus = @"UPDATE Import SET Imp_EndDate = @EndDate,Imp_Status = @ImportStatus
                                                         WHERE Imp_Id = @ImportID";

        /// <summary>
        /// Writes the column added by AddExtraColumnToImportTable. It fails on schemas where that
        /// upgrade has not run.
        /// </summary>
        private const string updateImportExtra = @"UPDATE Import SET Imp_Extra = @ImportExtra WHERE Imp_Id = @ImportID";

        #endregion Update

        #region Delete

        /// <summary>
        /// Removes every error row of one document. It is needed before a document's errors are
        /// recorded afresh, since insertDocumentErrorMessage only ever appends.
        /// </summary>
        private const string deleteErrorsForOneDocument = @"
                                DELETE FROM document_errormessage
                                      WHERE document_doc_id = @doc_id";

        /// <summary>
        /// One batch that empties everything under a configuration, dependent rows first. The order
        /// is: document errors, metadata values and comments; version documents before root
        /// documents, so no root goes while its versions still point at it; then mappings, metadata
        /// settings, metadata, filing category mappings and filing categories; then the imports and
        /// finally the configuration row. metadata_setting, for one, has a foreign key to metadata,
        /// which is why it goes first.
        /// </summary>
        private const string removeConfiguration = @"
                                DELETE FROM document_errormessage
                                      WHERE document_doc_id IN (SELECT doc_id FROM document
                                                                 WHERE Import_Imp_Id IN (SELECT imp_id FROM import
                                                                                           WHERE configuration_config_id = @config_id));
                                DELETE FROM document_metadata
                                      WHERE document_doc_id IN (SELECT doc_id FROM document
                                                                 WHERE Import_Imp_Id IN (SELECT imp_id FROM import
                                                                                           WHERE configuration_config_id = @config_id));
                                DELETE FROM document_comment
                                      WHERE document_doc_id IN (SELECT doc_id FROM document
                                                                 WHERE Import_Imp_Id IN (SELECT imp_id FROM import
                                                                                           WHERE configuration_config_id = @config_id));
                            DELETE FROM document
                                      WHERE import_imp_id IN (SELECT imp_id FROM import
                                                                WHERE configuration_config_id = @config_id) and Document_Doc_IdParent != '';

                            DELETE FROM document
                                      WHERE import_imp_id IN (SELECT imp_id FROM import
                                                                WHERE configuration_config_id = @config_id) and Document_Doc_IdParent is NULL;

                                DELETE FROM mapping_metadata
                                      WHERE metadata_meta_idsource IN (SELECT meta_id FROM metadata
                                                                        WHERE Import_Imp_Id IN (SELECT imp_id FROM import
                                                                                                  WHERE configuration_config_id = @config_id));
                                DELETE FROM mapping_metadata
                                      WHERE metadata_meta_idportal IN (SELECT meta_id FROM metadata
                                                                        WHERE Import_Imp_Id IN (SELECT imp_id FROM import
                                                                                                  WHERE configuration_config_id = @config_id));

                                DELETE FROM metadata_setting where meta_id in
                                    (select meta_id from metadata WHERE Import_Imp_Id IN (SELECT imp_id FROM import WHERE configuration_config_id = @config_id));

                                DELETE FROM metadata
                                      WHERE Import_Imp_Id IN (SELECT imp_id FROM import
                                                                WHERE configuration_config_id = @config_id);

                                DELETE FROM mapping_filingcategory
                                      WHERE filingcategory_fc_idsource IN (SELECT fc_id FROM filingcategory
                                                                            WHERE Import_Imp_Id IN (SELECT imp_id FROM import
                                                                                                      WHERE configuration_config_id = @config_id));
                                DELETE FROM mapping_filingcategory
                                      WHERE filingcategory_fc_idportal IN (SELECT fc_id FROM filingcategory
                                                                            WHERE Import_Imp_Id IN (SELECT imp_id FROM import
                                                                                                      WHERE configuration_config_id = @config_id));
                                DELETE FROM filingcategory
                                      WHERE Import_Imp_Id IN (SELECT imp_id FROM import
                                                                WHERE configuration_config_id = @config_id);

                                DELETE FROM import
                                      WHERE configuration_config_id = @config_id;

                                DELETE FROM configuration
                                      WHERE config_id = @config_id;";

        /// <summary>
        /// The same bottom-up order as removeConfiguration, limited to one import. The
        /// configuration row and its other imports stay in place.
        /// </summary>
        private const string deleteImport = @"
                                            DELETE FROM document_errormessage
                                                  WHERE document_doc_id IN (SELECT doc_id FROM document WHERE Import_Imp_Id = @importId);

                                            DELETE FROM document_metadata
                                                  WHERE document_doc_id IN (SELECT doc_id FROM document WHERE Import_Imp_Id = @importId);

                                            DELETE FROM document_comment
                                                  WHERE document_doc_id IN (SELECT doc_id FROM document WHERE Import_Imp_Id = @importId);

                                            DELETE FROM document
                                                      WHERE import_imp_id = @importId and Document_Doc_IdParent != '';

                                            DELETE FROM document
                                                      WHERE import_imp_id = @importId and Document_Doc_IdParent is NULL;

                                            DELETE FROM metadata_setting WHERE meta_id IN (SELECT meta_id FROM metadata WHERE Import_Imp_Id = @importId);
                                            DELETE FROM mapping_metadata WHERE metadata_meta_idsource IN (SELECT meta_id FROM metadata WHERE Import_Imp_Id  = @importId);
                                            DELETE FROM mapping_metadata WHERE metadata_meta_idportal IN (SELECT meta_id FROM metadata WHERE Import_Imp_Id = @importId);
                                            DELETE FROM metadata WHERE Import_Imp_Id = @importId;
                                            DELETE FROM mapping_filingcategory WHERE filingcategory_fc_idsource IN (SELECT fc_id FROM filingcategory WHERE Import_Imp_Id  = @importId);
                                            DELETE FROM mapping_filingcategory WHERE filingcategory_fc_idportal IN (SELECT fc_id FROM filingcategory WHERE Import_Imp_Id = @importId);
                                            DELETE FROM filingcategory WHERE Import_Imp_Id = @importId;
                                            DELETE FROM import WHERE Imp_Id = @importId; ";

        #endregion Delete


        #endregion Querys

        #region Filters

        /// <summary>
        /// wordWhere and wordAnd are the joiners CreateQuery puts between clauses.
        /// </summary>
        private static string wordWhere = " WHERE ";
        private static string wordAnd = " AND ";
        /// <summary>
        /// Has no {0}, so the string.Format call in AddClauses returns it unchanged. It restricts
        /// results to root documents.
        /// </summary>
        private static string idParentNull = " AND document_doc_idparent is null ";
        /// <summary>
        /// Matches the given document and every version pointing to it, the same shape
        /// selectNbVersions counts.
        /// </summary>
        private static string idParentLike = " AND (document_doc_idparent = @filterIdParent or doc_id = @filterIdParent) ";
        /// <summary>
        /// Exact match on the internal Doc_Id. The value is bound as a string, which MySQL compares
        /// numerically against the integer column.
        /// </summary>
        private static string idInternEquals = " AND Doc_Id = @filterIdIntern ";

        /// <summary>
        /// Substring match. Since the value goes into LIKE, any % or _ the user types still acts as
        /// a wildcard.
        /// </summary>
        private static string idDMSSourceLike = " AND Doc_IdSource LIKE CONCAT('%', @filterIdDmsSource, '%') ";
        /// <summary>
        /// Exact match on the portal id, bound as a string in AddFilterParameters.
        /// </summary>
        private static string idPortalEquals = " AND Doc_IdPortal = @filterIdPortal ";
        /// <summary>
        /// Matches against path, name and extension glued together with no separator.
        /// AddFilterParameters doubles backslashes in the search text because LIKE treats a
        /// backslash as its escape character; without that, a Windows path such as a\b would not
        /// find itself.
        /// </summary>
        private static string docNameLike = " AND CONCAT(Doc_Path, Doc_Name, doc_extension) LIKE CONCAT('%', @filterDocument, '%') ";

        /// <summary>
        /// Uses the same NULL-to-Notset substitution as the SELECT head. Filtering on the Notset
        /// value therefore finds documents whose status is NULL.
        /// </summary>
        private static string statusLike = " AND ifnull(Doc_ImportStatusId, " + (int)DIEnum.ImportStatus.Notset + @") = @filterStatus ";
        /// <summary>
        /// Err_Message only exists in document_errormessage, so the documents are matched through
        /// their error rows.
        /// </summary>
        private static string errorMessageLike = " AND Doc_Id IN (SELECT Document_Doc_Id FROM document_errormessage WHERE Err_Message LIKE CONCAT('%', @filterErrorMessage, '%')) ";
        /// <summary>
        /// The date is put in with string.Format as a yyyy-MM-dd string from a DateTime. Having no
        /// %, the LIKE works as an equality test on the day part of Doc_ImportDate.
        /// </summary>
        private static string importDateLike = " AND DATE_FORMAT(Doc_ImportDate, '%Y-%m-%d') LIKE '{0}' ";


        /// <summary>
        /// Appended by UpdateStatusOfDocuments when the old status is null, because "= NULL" never
        /// matches any row in SQL.
        /// </summary>
        private static string importStatusNull = " AND Doc_ImportStatusId is NULL";

        /// <summary>
        /// {0} receives the old status number itself through string.Format, so the comparison is
        /// written into the SQL text rather than bound.
        /// </summary>
        private static string importStatusNotNull = " AND Doc_ImportStatusId = {0}";

        #endregion Filters

        #region Connections

        /// <summary>
        /// Builds a connection string for the configured provider. SQL Server and MySQL produce
        /// real strings. Postgre and any other type fall through to the initial empty string, and
        /// any exception is logged and also yields an empty string instead of reaching the caller.
        /// addDatabaseInConnectionString only affects the MySQL branch. nbSecondsTimeout becomes
        /// the connection timeout when given.
        /// </summary>
        private static string GetConnectionString(DbConfig dbConfig, bool addDatabaseInConnectionString = true, int? nbSecondsTimeout = null)
        {
            string connectionString = string.Empty;

            try
            {
                switch (dbConfig.DataBaseType)
                {
                    case DIEnum.DatabaseType.Sqlserver:

                        string format = "Data Source={0};Initial Catalog={1};User ID={2};Password={3};";

                        string serverName = dbConfig.ServerName;
                        // A nonzero port is appended SQL Server style as "server,port". For
                        // example, ServerName "db01" with Port 1433 gives "db01,1433". A name that
                        // already contains a comma is taken to carry its own port and is left
                        // alone.
                        if ((dbConfig.Port > 0) && !dbConfig.ServerName.Contains(","))
                        {
                            serverName = $"{dbConfig.ServerName},{dbConfig.Port}";
                        }

                        // With UseCredentials the user and password go into the string as stored.
                        // Otherwise Integrated Security = SSPI logs in with the process's Windows
                        // identity and ignores UserName and Password.
                        connectionString = dbConfig.UseCredentials
                            ? string.Format(format, serverName, dbConfig.Database, dbConfig.UserName, dbConfig.Password)
                            : $"Server= {serverName}; Database= {dbConfig.Database};Integrated Security = SSPI;";

                        // Appended only when asked for, so without it the SqlClient default
                        // timeout applies.
                        if (nbSecondsTimeout != null)
                            connectionString += $"Connection Timeout={nbSecondsTimeout};";

                        break;

                    case DIEnum.DatabaseType.Mysql:

                        // The full MySQL form names the database and forces Charset=utf8, matching
                        // the utf8 tables ChangeCharsetTables produces.
                        format = "Server={0};Database={1};port={2};user={3};password={4};Connection Timeout={5};Charset=utf8;Pooling={6};";
                        // For MySQL, dbConfig.Password holds the encrypted form and is decrypted
                        // here. The SQL Server branch above uses the same property as it stands,
                        // so the two providers expect different contents in it.
                        string decryptedPassword = Encryption.Decrypt(dbConfig.Password, "ENCRYPTION_KEY_PLACEHOLDER");
                        if (!addDatabaseInConnectionString)
                        {
                            // Used before the schema exists: connecting with Database= naming a
                            // missing schema would fail. Index {1} is simply skipped, which
                            // string.Format allows, so the same argument list fits both formats.
                            // This form also omits Charset.
                            format = "Server={0};port={2};UID={3};password={4};Connection Timeout={5};Pooling={6};";
                        }
                        // The Connection Timeout slot gets nbSecondsTimeout when given, otherwise
                        // dbConfig.CommandTimeout. DoesDatabaseExist passes 2, giving "Connection
                        // Timeout=2". UsePooling is written as True or False.
                        connectionString = string.Format(format, dbConfig.ServerName, dbConfig.Database, dbConfig.Port, dbConfig.UserName, decryptedPassword, (nbSecondsTimeout != null) ? nbSecondsTimeout : dbConfig.CommandTimeout, dbConfig.UsePooling);
                        break;

                    // No string is built for Postgre, so connectionString stays empty.
                    case DIEnum.DatabaseType.Postgre:
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the caller gets an empty string and fails later, when
                // the connection built from it is used.
                LogManager.Error("Error getting connection string", typeof(DbAccess), ex);
            }

            return connectionString;
        }

        /// <summary>
        /// Returns a new, unopened connection that the caller owns and must close or dispose. Pass
        /// false for addDatabaseInConnectionString when the dataimporter schema may not exist yet.
        /// </summary>
        public static MySqlConnection MySqlConnection(DbConfig dbConfig, bool addDatabaseInConnectionString = true, int? nbSecondsTimeout = null)
        {
            return new MySqlConnection(GetConnectionString(dbConfig, addDatabaseInConnectionString, nbSecondsTimeout));
        }



        /// <summary>
        /// The database is always included, so the SQL Server connection opens straight into
        /// dbConfig.Database.
        /// </summary>
        public static System.Data.SqlClient.SqlConnection SqlConnection(DbConfig dbConfig, int? nbSecondsTimeout = null)
        {
            return new System.Data.SqlClient.SqlConnection(GetConnectionString(dbConfig, true, nbSecondsTimeout));
        }

        /// <summary>
        /// Calling it on a connection that is already open does nothing. On failure the real
        /// exception goes only to the log; the thrown exception carries just the localized resource
        /// message, with no inner exception.
        /// </summary>
        public static void OpenConnection(System.Data.Common.DbConnection connection)
        {
            try
            {
                // Any state other than Open, including Broken, leads to an Open call.
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    LogManager.Debug("Open Connection ", typeof(DbAccess));
                    connection.Open();
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("Error OpenConnection", typeof(DbAccess), ex);
                throw new Exception(Resource.DataImporter_DbAccess_ErrorDbConnection);
            }
        }

        /// <summary>
        /// Accepts null, which matters because callers set their connection variable to null before
        /// the try block and call this from finally even when creating the connection failed.
        /// Errors while closing are logged and never rethrown.
        /// </summary>
        public static void CloseConnection(System.Data.Common.DbConnection connection)
        {
            try
            {
                if (connection != null && connection.State != System.Data.ConnectionState.Closed)
                {
                    LogManager.Debug("Close Connection ", typeof(DbAccess));
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("Error closing conenction", typeof(DbAccess), ex);
            }
        }

        #endregion Connections

        #region Database creation

        /// <summary>
        /// Opens a connection without a default database because the schema it checks for may be
        /// missing. The two-second connection timeout makes an unreachable server fail quickly.
        /// With throwException false, any failure, an unreachable server included, is reported as
        /// false instead of raising.
        /// </summary>
        public static bool DoesDatabaseExist(DbConfig dbConfig, bool throwException = true)
        {
            bool exists = false;

            using (MySqlConnection mySqlConnection = DbAccess.MySqlConnection(dbConfig, false, 2))
            {
                try
                {
                    mySqlConnection.Open();

                    using (MySqlCommand mySqlCommand = new MySqlCommand(isDatabaseExists, mySqlConnection))
                    {
                        using (MySqlDataReader reader = mySqlCommand.ExecuteReader())
                        {
                            // True when the INFORMATION_SCHEMA query returned a row, meaning the
                            // schema exists.
                            exists = reader.Read();
                        }
                    }
                }
                catch (Exception)
                {
                    // With throwException true the original exception goes up unchanged; otherwise
                    // exists stays false.
                    if (throwException)
                    {
                        throw;
                    }
                }
                finally
                {
                    mySqlConnection.Close();
                }
            }

            return exists;
        }

        /// <summary>
        /// Runs the creation script only when DoesDatabaseExist reports the schema missing. A
        /// schema that exists but lacks some tables is left as it is. The existence check uses the
        /// throwing mode, so a server that cannot be reached raises before anything else happens.
        /// The connection leaves the database out because the script runs before the schema exists.
        /// </summary>
        public static void CreateDatabaseAndTables(DbConfig dbConfig)
        {
            // Checked on its own short-timeout connection before the main connection opens.
            bool doesDatabaseExist = DoesDatabaseExist(dbConfig);

            using (MySqlConnection mySqlConnection = DbAccess.MySqlConnection(dbConfig, false))
            {
                try
                {
                    mySqlConnection.Open();

                    // create database if doesn't exist
                    if (!doesDatabaseExist)
                    {
                        using (MySqlCommand mySqlCommand = new MySqlCommand())
                        {
                            // The whole script file goes to the server as one command text. A
                            // missing file raises FileNotFoundException, which the catch below
                            // rethrows after the finally closes the connection.
                            string script = System.IO.File.ReadAllText(databaseCreationScript);
                            mySqlCommand.CommandText = script;
                            mySqlCommand.Connection = mySqlConnection;
                            mySqlCommand.CommandType = System.Data.CommandType.Text;

                            mySqlCommand.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    mySqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// Creates the metadata_setting table when the database exists
        /// </summary>
        public static void CreateTableMetadataSettings(DbConfig dbConfig)
        {
            // When the schema is missing, nothing happens and no error is raised. When the server
            // cannot be reached, DoesDatabaseExist throws in its default mode. The DDL names its
            // tables with the schema prefix, so connecting without a default database is enough.
            bool doesDatabaseExist = DoesDatabaseExist(dbConfig);

            if (doesDatabaseExist)
            {
                using (MySqlConnection mySqlConnection = DbAccess.MySqlConnection(dbConfig, false))
                {
                    try
                    {
                        mySqlConnection.Open();

                        using (MySqlCommand mySqlCommand = new MySqlCommand())
                        {
                            mySqlCommand.CommandText = createTableMetadataSettings;
                            mySqlCommand.Connection = mySqlConnection;
                            mySqlCommand.CommandType = System.Data.CommandType.Text;

                            mySqlCommand.ExecuteNonQuery();
                        }

                        // Logged even when the table already existed, since IF NOT EXISTS lets the
                        // statement succeed without creating anything.
                        LogManager.Info("Table metadata_setting created", typeof(DbAccess));
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    finally
                    {
                        mySqlConnection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Set all tables in database to the same charset : UTF8
        /// </summary>
        public static void ChangeCharsetTables(DbConfig dbConfig)
        {
            // Same pattern as CreateTableMetadataSettings: skipped without error when the schema
            // is missing, raising when the server cannot be reached. All statements go in one
            // ExecuteNonQuery.
            bool doesDatabaseExist = DoesDatabaseExist(dbConfig);

            if (doesDatabaseExist)
            {
                using (MySqlConnection mySqlConnection = DbAccess.MySqlConnection(dbConfig, false))
                {
                    try
                    {
                        mySqlConnection.Open();

                        using (MySqlCommand mySqlCommand = new MySqlCommand())
                        {
                            mySqlCommand.CommandText = changeCharsetTables;
                            mySqlCommand.Connection = mySqlConnection;
                            mySqlCommand.CommandType = System.Data.CommandType.Text;

                            mySqlCommand.ExecuteNonQuery();
                        }

                        // Reached only after the whole batch returned without an exception.
                        LogManager.Info("Charset changed to UTF8", typeof(DbAccess));
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    finally
                    {
                        mySqlConnection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same two-second, no-database connection as DoesDatabaseExist. There is no
        /// catch, so connection and query errors reach the caller after the finally closes the
        /// connection.
        /// </summary>
        public static bool ExtraColumnExist(DbConfig dbConfig)
        {

            bool exists = false;
            // No database is named because the INFORMATION_SCHEMA query qualifies the schema
            // itself.
            using (MySqlConnection mySqlConnection = DbAccess.MySqlConnection(dbConfig, false, 2))
            {
                try
                {
                    mySqlConnection.Open();

                    using (MySqlCommand mySqlCommand = new MySqlCommand(isExtraColumnExist, mySqlConnection))
                    {
                        using (MySqlDataReader reader = mySqlCommand.ExecuteReader())
                        {
                            exists = reader.Read();
                        }
                    }
                }
                finally
                {
                    mySqlConnection.Close();
                }
            }

            return exists;
        }
        /// <summary>
        /// Adds Imp_Extra only when ExtraColumnExist says it is missing, so repeated calls do not
        /// hit MySQL's duplicate column error. Failures in either step propagate.
        /// </summary>
        public static void AddExtraColumnToImportTable(DbConfig dbConfig)
        {
            // The check runs on its own connection, which is opened and closed before the ALTER
            // connection opens.
            if (ExtraColumnExist(dbConfig) == false)
            {
                using (MySqlConnection mySqlConnection = DbAccess.MySqlConnection(dbConfig, false))
                {
                    try
                    {
                        mySqlConnection.Open();

                        using (MySqlCommand mySqlCommand = new MySqlCommand())
                        {
                            mySqlCommand.CommandText = addExtraColumn;
                            mySqlCommand.Connection = mySqlConnection;
                            mySqlCommand.CommandType = System.Data.CommandType.Text;

                            mySqlCommand.ExecuteNonQuery();
                        }

                        LogManager.Info("Extra column is Addedto table Import", typeof(DbAccess));
                    }
                    finally
                    {
                        mySqlConnection.Close();
                    }
                }
            }
        }


        #endregion Database creation

        #region Insertions
        /// <summary>
        /// Returns the new FC_Id of the filing category. On any failure it logs the DMS id and
        /// import id and rethrows, so a normal return always carries a parsed id rather than the
        /// initial -1.
        /// </summary>
        public static int InsertFilingCategory(string idDMS, int importID, MySqlConnection mySqlConnection)
        {
            int getID = -1;

            try
            {
                LogManager.Debug("Start of insertion filing category with ID DMS " + idDMS, typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    myCommand.CommandText = insertFilingCategory;
                    myCommand.Connection = mySqlConnection;
                    myCommand.CommandType = System.Data.CommandType.Text;

                    myCommand.Parameters.Add(new MySqlParameter("@FC_IdDMS", MySqlDbType.Text) { Value = idDMS });
                    myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID});

                    // ExecuteScalar skips the INSERT, which produces no result set, and returns
                    // the LAST_INSERT_ID row. Going through ToString and int.Parse turns whatever
                    // numeric type the provider returns into an int.
                    getID = int.Parse(myCommand.ExecuteScalar().ToString());
                }

                LogManager.Debug("End of insertion filing category with ID DMS " + idDMS, typeof(DbAccess));
            }
            catch (Exception ex)
            {
                // Rethrown with throw, so the caller sees the original exception and stack.
                LogManager.Error("Error inserting filing category with ID " + idDMS + " - importID " + importID, typeof(DbAccess), ex);
                throw;
            }

            return getID;
        }

        /// <summary>
        /// Records one source-to-portal link. Failures, including a duplicate mapping refused by a
        /// key, are only logged, so callers cannot tell whether the row was written.
        /// </summary>
        public static void InsertMappingFilingCategory(int idFilingCategory, int idPortal, MySqlConnection mySqlConnection)
        {
            try
            {
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    myCommand.CommandText = insertMappingFilingCategory;
                    myCommand.Connection = mySqlConnection;
                    myCommand.CommandType = System.Data.CommandType.Text;
                    myCommand.Parameters.Add(new MySqlParameter("@FilingCategory_FC_IdSource", MySqlDbType.Int32) { Value = idFilingCategory });
                    myCommand.Parameters.Add(new MySqlParameter("@FilingCategory_FC_IdPortal", MySqlDbType.Int32) { Value = idPortal });
                    myCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed here; both ids go into the log message for tracing.
                LogManager.Error(string.Format("An error occured while inserting mapping filing category : id source={0}, id portal={1}", idFilingCategory, idPortal), typeof(DbAccess), ex);
            }
        }

        /// <summary>
        /// Returns the new Meta_Id. idFilingCategory arrives as a string and is parsed with
        /// int.Parse, so a non-numeric value fails there. Every failure is wrapped in a new
        /// Exception naming the DMS id, filing category and import.
        /// </summary>
        public static int InsertMetadata(string idDMS, string idFilingCategory, bool? isMandatory, string metadataXPath, int importID, MySqlConnection mySqlConnection
            , DIEnum.MetadataTypeEnum? type = null)
        {
            int lastInsertedId = -1;
            try
            {
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    myCommand.CommandText = insertMetadata;
                    myCommand.Connection = mySqlConnection;
                    myCommand.CommandType = System.Data.CommandType.Text;

                    myCommand.Parameters.Add(new MySqlParameter("@Meta_IdDMS", MySqlDbType.Text) { Value = idDMS });
                    // int.Parse throws FormatException for an empty or non-numeric string and
                    // ArgumentNullException for null. The catch below wraps either one.
                    myCommand.Parameters.Add(new MySqlParameter("@FilingCategory_FC_Id", MySqlDbType.Int32) { Value = int.Parse(idFilingCategory) });
                    myCommand.Parameters.Add(new MySqlParameter("@Meta_IsMandatory", MySqlDbType.Bit) { Value = isMandatory });
                    myCommand.Parameters.Add(new MySqlParameter("@Meta_XPath", MySqlDbType.String) { Value = metadataXPath });
                    myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });
                    // A null type is bound as given and leaves MetadataType_Metat_Id without a
                    // type. GetAllMetadatas later reads such a row as type 0.
                    myCommand.Parameters.Add(new MySqlParameter("@MetadataType_Metat_Id", MySqlDbType.Int32) { Value = type });

                    lastInsertedId = int.Parse(myCommand.ExecuteScalar().ToString());
                }
            }
            catch (Exception ex)
            {
                // Wrapping keeps the original exception as InnerException while adding the
                // identifying values to the message.
                throw new Exception(string.Format("Error inserting metadata (ID DMS={0}, ID filing category ={1}, importId={2})", idDMS, idFilingCategory, importID), ex);
            }

            return lastInsertedId;
        }

        /// <summary>
        /// Must follow InsertMetadata for the same id, because metadata_setting references
        /// metadata. Any failure, a second settings row for the same Meta_Id included, is wrapped
        /// with the metadata id and thrown.
        /// </summary>
        public static void InsertMetadataSettings(int idMetadata, string dateFormat, string decimalSeparator, string groupNumeric, MySqlConnection mySqlConnection)
        {
            try
            {
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    myCommand.CommandText = insertMetadataSettings;
                    myCommand.Connection = mySqlConnection;
                    myCommand.CommandType = System.Data.CommandType.Text;

                    myCommand.Parameters.Add(new MySqlParameter("@Meta_Id", MySqlDbType.Int32) { Value = idMetadata });
                    myCommand.Parameters.Add(new MySqlParameter("@Meta_DateFormat", MySqlDbType.Text) { Value = dateFormat });
                    myCommand.Parameters.Add(new MySqlParameter("@Meta_DecimalSeparator", MySqlDbType.Text) { Value = decimalSeparator });
                    myCommand.Parameters.Add(new MySqlParameter("@Meta_GroupNumeric", MySqlDbType.Text) { Value = groupNumeric });

                    // ExecuteScalar runs a statement that returns no rows; its result is
                    // discarded, so this behaves like ExecuteNonQuery.
                    myCommand.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error inserting metadata settings (ID metadata={0})", idMetadata), ex);
            }
        }

        /// <summary>
        /// Argument order is portal id first, then source id, the reverse of
        /// InsertMappingFilingCategory. Failures are only logged.
        /// </summary>
        public static void InsertMappingMetadata(int idPortal, int idSource, MySqlConnection mySqlConnection)
        {
            try
            {
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    myCommand.CommandText = insertMappingMetadata;
                    myCommand.Connection = mySqlConnection;
                    myCommand.CommandType = System.Data.CommandType.Text;

                    // @Metadata_Meta_IdSource receives idSource even though idSource is the second
                    // argument; swapping the arguments at a call site would store the mapping
                    // backwards.
                    myCommand.Parameters.Add(new MySqlParameter("@Metadata_Meta_IdSource", MySqlDbType.Int32) { Value = idSource });
                    myCommand.Parameters.Add(new MySqlParameter("@Metadata_Meta_IdPortal", MySqlDbType.Int32) { Value = idPortal });

                    myCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(string.Format("Error inserting mapping metadata (idPortal {0}, idSource {1})", idPortal, idSource), typeof(DbAccess), ex);
            }
        }

        /// <summary>
        /// Never throws: failures are logged, so recording an error cannot itself interrupt the
        /// caller's error handling. Each call adds a row, even when the same text is already
        /// stored.
        /// </summary>
        public static void InsertErrorMessage(int documentId, string errorMessage, MySqlConnection mySqlConnection)
        {
            try
            {
                LogManager.Debug("Start InsertErrorMessage for document with idDocument " + documentId, typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand(insertDocumentErrorMessage, mySqlConnection))
                {
                    myCommand.Parameters.Add(new MySqlParameter("@Document_Doc_Id", MySqlDbType.Int32) { Value = documentId });
                    myCommand.Parameters.Add(new MySqlParameter("@Err_Message", MySqlDbType.Text) { Value = errorMessage });
                    // The timestamp is the local clock of the machine running this code, formatted
                    // as text. The server stores it as given, with no time zone.
                    myCommand.Parameters.Add(new MySqlParameter("@Err_Date", MySqlDbType.DateTime) { Value = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });

                    myCommand.ExecuteNonQuery();
                }
                LogManager.Debug("End InsertErrorMessage for document with idDocument " + documentId, typeof(DbAccess));
            }
            catch (Exception ex)
            {
                // Logged with the document id, then swallowed.
                LogManager.Error("Error inserting error message for document with idDocument " + documentId, typeof(DbAccess), ex);
            }
        }

        /// <summary>
        /// Returns the new Doc_Id. It returns -1 when ExecuteScalar gives null, and 0 when the
        /// value cannot be parsed, since int.TryParse writes 0 into docID on failure. Any
        /// exception, including a null document, is wrapped with the source id and import id.
        /// </summary>
        public static int InsertDocument(DataImporterDAO.Document document, int importID, MySqlConnection mySqlConnection)
        {
            int docID = -1;
            try
            {
                LogManager.Debug(string.Format("Start InsertDocument with the idSource {0}", document.IdSource), typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand(insertDocument, mySqlConnection))
                {
                    myCommand.Parameters.Add(new MySqlParameter("@idParent", MySqlDbType.Int32) { Value = document.ParentId });
                    myCommand.Parameters.Add(new MySqlParameter("@idSource", MySqlDbType.Text) { Value = document.IdSource });
                    myCommand.Parameters.Add(new MySqlParameter("@path", MySqlDbType.Text) { Value = document.Path });
                    myCommand.Parameters.Add(new MySqlParameter("@name", MySqlDbType.Text) { Value = document.Name });
                    myCommand.Parameters.Add(new MySqlParameter("@extension", MySqlDbType.Text) { Value = document.Extension });
                    myCommand.Parameters.Add(new MySqlParameter("@versionNumber", MySqlDbType.Int32) { Value = document.Version });
                    myCommand.Parameters.Add(new MySqlParameter("@creationDate", MySqlDbType.DateTime) { Value = document.CreationDate });
                    myCommand.Parameters.Add(new MySqlParameter("@modificationDate", MySqlDbType.DateTime) { Value = document.ModificationDate });
                    // IdFilingCategory is bound to an Int32 parameter; the value ends up in
                    // FilingCategory_FC_IdSource, the column selectSourceDocuments uses to find
                    // the portal category.
                    myCommand.Parameters.Add(new MySqlParameter("@fcIdSource", MySqlDbType.Int32) { Value = document.IdFilingCategory });
                    myCommand.Parameters.Add(new MySqlParameter("@importStatus", MySqlDbType.Int32) { Value = document.ImportStatus });
                    myCommand.Parameters.Add(new MySqlParameter("@importDate", MySqlDbType.DateTime) { Value = document.ImportDate });
                    myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });
                    myCommand.Parameters.Add(new MySqlParameter("@Doc_Description", MySqlDbType.Text) { Value = document.Description });

                    // The result is the LAST_INSERT_ID row, because the INSERT before it produces
                    // no result set.
                    object resultquery = myCommand.ExecuteScalar();

                    if (resultquery != null)
                    {
                        // TryParse overwrites docID even when it fails, which is how an unreadable
                        // result ends up as 0 instead of -1.
                        int.TryParse(resultquery.ToString(), out docID);
                    }
                }

                LogManager.Debug(string.Format("End InsertDocument with the idSource {0} => DOC_ID: {1}", document.IdSource, docID), typeof(DbAccess));
            }
            catch (Exception ex)
            {
                // Guards the message against a null document, the case where the first line of the
                // try already failed.
                string id = (document == null) ? string.Empty : document.IdSource;
                throw new Exception("Error inserting document with the idSource" + id + " - importID " + importID, ex);
            }

            return docID;
        }

        /// <summary>
        /// Same flow and return values as InsertDocument, with the portal id written at insert
        /// time. IdPortal must hold a numeric string.
        /// </summary>
        public static int InsertDocumentWithIdPortal(DataImporterDAO.Document document, int importID, MySqlConnection mySqlConnection)
        {
            int docID = -1;
            try
            {
                LogManager.Debug(string.Format("Start InsertDocument with the idSource {0}", document.IdSource), typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand(insertDocumentwithIdportal, mySqlConnection))
                {
                    myCommand.Parameters.Add(new MySqlParameter("@idParent", MySqlDbType.Int32) { Value = document.ParentId });
                    myCommand.Parameters.Add(new MySqlParameter("@idSource", MySqlDbType.Text) { Value = document.IdSource });
                    myCommand.Parameters.Add(new MySqlParameter("@path", MySqlDbType.Text) { Value = document.Path });
                    myCommand.Parameters.Add(new MySqlParameter("@name", MySqlDbType.Text) { Value = document.Name });
                    myCommand.Parameters.Add(new MySqlParameter("@extension", MySqlDbType.Text) { Value = document.Extension });
                    myCommand.Parameters.Add(new MySqlParameter("@versionNumber", MySqlDbType.Int32) { Value = document.Version });
                    myCommand.Parameters.Add(new MySqlParameter("@creationDate", MySqlDbType.DateTime) { Value = document.CreationDate });
                    myCommand.Parameters.Add(new MySqlParameter("@modificationDate", MySqlDbType.DateTime) { Value = document.ModificationDate });
                    myCommand.Parameters.Add(new MySqlParameter("@fcIdSource", MySqlDbType.Int32) { Value = document.IdFilingCategory });
                    myCommand.Parameters.Add(new MySqlParameter("@importStatus", MySqlDbType.Int32) { Value = document.ImportStatus });
                    myCommand.Parameters.Add(new MySqlParameter("@importDate", MySqlDbType.DateTime) { Value = document.ImportDate });
                    // int.Parse fails on a null, empty or non-numeric IdPortal, and that error is
                    // wrapped by the catch below like any other.
                    myCommand.Parameters.Add(new MySqlParameter("@Doc_IdPortal", MySqlDbType.Int32) { Value = int.Parse(document.IdPortal) });
                    myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });
                    myCommand.Parameters.Add(new MySqlParameter("@Doc_Description", MySqlDbType.String) { Value = document.Description });

                    object resultquery = myCommand.ExecuteScalar();

                    if (resultquery != null)
                    {
                        int.TryParse(resultquery.ToString(), out docID);
                    }
                }

                LogManager.Debug(string.Format("End InsertDocument with the idSource {0} => DOC_ID: {1}, importID {2}", document.IdSource, docID, importID), typeof(DbAccess));
            }
            catch (Exception ex)
            {
                string id = (document == null) ? string.Empty : document.IdSource;
                throw new Exception("Error inserting document with the idSource" + id, ex);
            }

            return docID;
        }

        /// <summary>
        /// Has no try/catch, so database errors reach the caller. The insert is an upsert keyed as
        /// explained on insertDocumentMetadatas.
        /// </summary>
        public static void InsertDocumentMetadatas(DataImporterDAO.Document doc, int metadataId, string metadataValue, MySqlConnection mySqlConnection)
        {
            LogManager.Debug(string.Format("Start InsertDocumentMetadatas for document with idSource {0}", doc.IdSource), typeof(DbAccess));

            using (MySqlCommand myCommand = new MySqlCommand())
            {
                myCommand.CommandText = insertDocumentMetadatas;
                myCommand.Connection = mySqlConnection;
                myCommand.CommandType = System.Data.CommandType.Text;

                // For a version document the value is stored against its parent. A version with Id
                // 57 and ParentId 12 writes to document 12, so every version of a document shares
                // the root's metadata rows.
                myCommand.Parameters.Add(new MySqlParameter("@Document_Doc_Id", MySqlDbType.Int32) { Value = doc.ParentId ?? doc.Id });
                myCommand.Parameters.Add(new MySqlParameter("@Metadata_Meta_Id", MySqlDbType.Int32) { Value = metadataId });
                myCommand.Parameters.Add(new MySqlParameter("@Meta_StringValue", MySqlDbType.Text) { Value = metadataValue });

                myCommand.ExecuteNonQuery();
            }

            LogManager.Debug(string.Format("End InsertDocumentMetadatas for document with idSource {0}", doc.IdSource), typeof(DbAccess));
        }

        /// <summary>
        /// Runs on the shared Utility.MySqlConnectionInstance, which must already be open. On
        /// success it writes the generated id back into configuration.ConfigID. Errors propagate
        /// unchanged.
        /// </summary>
        public static void InsertConfiguration(DataImporterDAO.Configuration configuration)
        {
            LogManager.Debug(string.Format("Start Insert Configuration {0}", configuration.ConfigName), typeof(DbAccess));
            using (MySqlCommand myCommand = new MySqlCommand())
            {
                myCommand.CommandText = insertConfiguration;
                // Any code that opens or closes the shared connection affects this call too.
                myCommand.Connection = Utility.MySqlConnectionInstance;
                myCommand.CommandType = System.Data.CommandType.Text;
                myCommand.Parameters.Add(new MySqlParameter("@ConfigName", MySqlDbType.String) { Value = configuration.ConfigName });
                myCommand.Parameters.Add(new MySqlParameter("@ConfigType", MySqlDbType.Int32) { Value = configuration.ConfigType });
                myCommand.Parameters.Add(new MySqlParameter("@SerializedConfig", MySqlDbType.LongBlob) { Value = configuration.ByteArrayConfig });
                myCommand.Parameters.Add(new MySqlParameter("@FileData", MySqlDbType.LongBlob) { Value = configuration.FileData });

                myCommand.ExecuteNonQuery();

                // LastInsertedId is a 64-bit value; the cast assumes ids stay within int range.
                configuration.ConfigID = (int)myCommand.LastInsertedId;
            }

            LogManager.Debug(string.Format("End Insert configuration {0}", configuration.ConfigName), typeof(DbAccess));
        }

        /// <summary>
        /// Keyed by configuration.ConfigID; an id matching no row changes nothing and raises no
        /// error. Uses the shared connection, and errors propagate.
        /// </summary>
        public static void UpdateConfiguration(DataImporterDAO.Configuration configuration)
        {
            LogManager.Debug(string.Format("Start Update Configuration Id {0}", configuration.ConfigID), typeof(DbAccess));
            using (MySqlCommand myCommand = new MySqlCommand())
            {
                myCommand.CommandText = updateConfiguration;
                myCommand.Connection = Utility.MySqlConnectionInstance;
                myCommand.CommandType = System.Data.CommandType.Text;
                myCommand.Parameters.Add(new MySqlParameter("@ConfigName", MySqlDbType.String) { Value = configuration.ConfigName });
                myCommand.Parameters.Add(new MySqlParameter("@SerializedConfig", MySqlDbType.LongBlob) { Value = configuration.ByteArrayConfig });
                myCommand.Parameters.Add(new MySqlParameter("@FileData", MySqlDbType.LongBlob) { Value = configuration.FileData });
                myCommand.Parameters.Add(new MySqlParameter("@ConfigId", MySqlDbType.Int32) { Value = configuration.ConfigID });
                myCommand.ExecuteNonQuery();
            }
            LogManager.Debug(string.Format("End Update Configuration Id {0}", configuration.ConfigID), typeof(DbAccess));
        }

        /// <summary>
        /// import.Configuration must be set, because its ConfigID is read for the foreign key. The
        /// generated Imp_Id is written back into import.ImportID after the insert.
        /// </summary>
        public static void InsertImport(DataImporterDAO.Import import, MySqlConnection mySqlConnection)
        {
            LogManager.Debug(string.Format("Start Insert import {0}", import.ImportName), typeof(DbAccess));
            using (MySqlCommand myCommand = new MySqlCommand())
            {
                myCommand.CommandText = insertImport;
                myCommand.Connection = mySqlConnection;
                myCommand.CommandType = System.Data.CommandType.Text;
                myCommand.Parameters.Add(new MySqlParameter("@ImportName", MySqlDbType.String) { Value = import.ImportName });
                myCommand.Parameters.Add(new MySqlParameter("@ImportStartDate", MySqlDbType.DateTime) { Value = import.ImportStartDate });
                myCommand.Parameters.Add(new MySqlParameter("@ImportEndDate", MySqlDbType.DateTime) { Value = import.ImportEndDate });
                // A null import.Configuration throws NullReferenceException here. There is no
                // catch, so it reaches the caller.
                myCommand.Parameters.Add(new MySqlParameter("@ConfigId", MySqlDbType.Int32) { Value = import.Configuration.ConfigID });

                myCommand.ExecuteNonQuery();

                import.ImportID = (int)myCommand.LastInsertedId;
            }

            LogManager.Debug(string.Format("End Insert import {0}", import.ImportName), typeof(DbAccess));
        }

        /// <summary>
        /// Adds one comment row for a document. Unlike InsertErrorMessage it logs and then
        /// rethrows, so a failed comment stops the caller.
        /// </summary>
        public static void InsertComment(int idDoc, string comment, MySqlConnection mySqlConnection)
        {
            try
            {
                LogManager.Debug(string.Format("Start InsertComment for idDocument {0}", idDoc), typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    myCommand.CommandText = insertComment;
                    myCommand.Connection = mySqlConnection;
                    myCommand.CommandType = System.Data.CommandType.Text;
                    myCommand.Parameters.Add(new MySqlParameter("@idDoc", MySqlDbType.Int32) { Value = idDoc });
                    myCommand.Parameters.Add(new MySqlParameter("@Comment", MySqlDbType.Text) { Value = comment });

                    myCommand.ExecuteNonQuery();
                }

                LogManager.Debug(string.Format("End InsertComment for idDocument {0}", idDoc), typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error(string.Format("An error occured while inserting Comment for idDocument {0}", idDoc), typeof(DbAccess), ex);
                throw;
            }
        }


        #endregion Insertions

        #region Update

        /// <summary>
        /// Stamps the import date with the current time on every call, and overwrites portal id,
        /// status and description together. Optional arguments left out therefore become NULL in
        /// the row. Both docId and importID must match, and failures are only logged.
        /// </summary>
        public static void UpdateDocument(int docId, int? docImportStatusId, int importID, MySqlConnection mySqlConnection, int? docIdPortal = null, string description = null)
        {
            try
            {
                using (MySqlCommand myCommand = new MySqlCommand(updateDocumentIdPortal, mySqlConnection))
                {
                    myCommand.Parameters.Add(new MySqlParameter("@docId", MySqlDbType.Int32) { Value = docId });
                    // A null docIdPortal is bound as is, which clears any portal id already
                    // stored.
                    myCommand.Parameters.Add(new MySqlParameter("@docIdPortal", MySqlDbType.Int32) { Value = docIdPortal });
                    myCommand.Parameters.Add(new MySqlParameter("@docImportStatusId", MySqlDbType.Int16) { Value = docImportStatusId });
                    // The date is passed as a formatted local-time string, the same form
                    // InsertErrorMessage uses.
                    myCommand.Parameters.Add(new MySqlParameter("@docImportDate", MySqlDbType.DateTime) { Value = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
                    myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });
                    myCommand.Parameters.Add(new MySqlParameter("@Doc_Description", MySqlDbType.String) { Value = description });

                    myCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("Error updating idDocument " + docId + " - importID " + importID, typeof(DbAccess), ex);
            }
        }

        /// <summary>
        /// Marks a document successful and stores the description, which GetDocumentsbyPath reads
        /// back as the checksum. A null docId matches no row, because Doc_Id = NULL is never true.
        /// Failures are only logged.
        /// </summary>
        public static void UpdateDocumentMd5(int? docId, MySqlConnection mySqlConnection, string description = null)
        {
            try
            {
                using (MySqlCommand myCommand = new MySqlCommand(updateDocumentMd5, mySqlConnection))
                {
                    myCommand.Parameters.Add(new MySqlParameter("@Doc_Id", MySqlDbType.Int32) { Value = docId });
                    myCommand.Parameters.Add(new MySqlParameter("@Doc_Description", MySqlDbType.String) { Value = description });

                    // The status is fixed to Success; no caller-supplied status reaches this
                    // statement.
                    myCommand.Parameters.Add(new MySqlParameter("@docImportStatusId", MySqlDbType.Int16) { Value = (int)DIEnum.ImportStatus.Success });

                    myCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("Error updating document md5 " + docId, typeof(DbAccess), ex);
            }
        }

        /// <summary>
        /// Chooses between two statements by status, then binds the shared parameters. With
        /// Processing or null only the status changes; any other value also stamps Doc_ImportDate
        /// with now. For example, Success gives status plus date, while Processing keeps the
        /// previous date. Errors are logged and rethrown, unlike the six-argument overload.
        /// </summary>
        public static void UpdateDocument(int docId, int? docImportStatusId, int importID, MySqlConnection mySqlConnection)
        {
            try
            {
                LogManager.Debug("Start updating document with idDocument " + docId, typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    myCommand.Connection = mySqlConnection;
                    // Comparing a null int? with an int is false, so null needs its own test to
                    // land in the status-only branch.
                    if (docImportStatusId == (int)DIEnum.ImportStatus.Processing || docImportStatusId == null)
                    {
                        myCommand.CommandText = updateDocumentStatus;
                    }
                    else
                    {
                        // The date parameter is added only on this branch because only
                        // updateDocumentStatusAndDate refers to @docImportDate.
                        myCommand.CommandText = updateDocumentStatusAndDate;
                        myCommand.Parameters.Add(new MySqlParameter("@docImportDate", MySqlDbType.DateTime) { Value = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
                    }

                    myCommand.Parameters.Add(new MySqlParameter("@docId", MySqlDbType.Int32) { Value = docId });
                    myCommand.Parameters.Add(new MySqlParameter("@docImportStatusId", MySqlDbType.Int16) { Value = docImportStatusId });
                    myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });

                    myCommand.ExecuteNonQuery();
                }
                LogManager.Debug("End updating document with idDocument " + docId, typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error updating document with IdDocument " + docId + " - importID " + importID, typeof(DbAccess), ex);
                throw;
            }
        }

        /// <summary>
        /// Updates the status of one version row, found by parent id, import and version number.
        /// Errors are logged and rethrown.
        /// </summary>
        public static void UpdateDocumentVersion(int docIdPortal, int? docImportStatusId, int importID, int version, MySqlConnection mySqlConnection)
        {
            try
            {
                LogManager.Debug("Start updating version " + version + " with idDocument parent " + docIdPortal, typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    myCommand.Connection = mySqlConnection;
                    myCommand.CommandText = updateVersionStatusAndDate;

                    // The docIdPortal argument is compared with Document_Doc_IdParent, a column
                    // holding a parent's Doc_Id.
                    myCommand.Parameters.Add(new MySqlParameter("@Document_Doc_IdParent", MySqlDbType.Int32) { Value = docIdPortal });
                    myCommand.Parameters.Add(new MySqlParameter("@docImportStatusId", MySqlDbType.Int16) { Value = docImportStatusId });
                    myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });
                    myCommand.Parameters.Add(new MySqlParameter("@Doc_VersionNumber", MySqlDbType.Int32) { Value = version });

                    myCommand.ExecuteNonQuery();
                }
                LogManager.Debug("End updating version " + version + " with idDocument parent " + docIdPortal, typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error updating version " + version + " with idDocument parent " + docIdPortal + " - importID " + importID, typeof(DbAccess), ex);
                throw;
            }
        }

        /// <summary>
        /// The new modification date is passed as a string for MySQL to convert. Failures are only
        /// logged.
        /// </summary>
        public static void UpdateModificationDateOfDocument(int docId, string docModificationDate, MySqlConnection mySqlConnection)
        {
            try
            {
                LogManager.Debug("Start updating document with idDocument " + docId, typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    myCommand.Connection = mySqlConnection;
                    myCommand.CommandText = updateDocumentModificationDate;

                    // Bound as String rather than DateTime, so the text reaches the server as
                    // given and the server decides how to read it.
                    myCommand.Parameters.Add(new MySqlParameter("@docModificationDate", MySqlDbType.String) { Value = docModificationDate });
                    myCommand.Parameters.Add(new MySqlParameter("@docId", MySqlDbType.Int32) { Value = docId });

                    myCommand.ExecuteNonQuery();
                }
                LogManager.Debug("End updating document with idDocument " + docId, typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error updating document with IdDocument " + docId, typeof(DbAccess), ex);
            }
        }

        /// <summary>
        /// Moves every root document of an import from one status to another. The old status
        /// decides which clause is appended: null gives "Doc_ImportStatusId is NULL", and 2 gives
        /// "Doc_ImportStatusId = 2" written into the SQL. A null newStatusId sets the status to
        /// NULL. Failures are only logged.
        /// </summary>
        public static void UpdateStatusOfDocuments(int? oldStatusId, int? newStatusId, int importID, MySqlConnection mySqlConnection)
        {
            try
            {
                string query = updateDocumentsStatus;

                // Needed because "= NULL" never matches in SQL, so a null old status must use IS
                // NULL.
                if (oldStatusId == null)
                {
                    query += importStatusNull;
                }
                else
                {
                    // oldStatusId is formatted into the text; with a non-null int? the result is
                    // plain digits.
                    query += string.Format(importStatusNotNull, oldStatusId);
                }

                LogManager.Debug("Start updating status for documents", typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    myCommand.Connection = mySqlConnection;
                    myCommand.CommandText = query;

                    myCommand.Parameters.Add(new MySqlParameter("@NewStatusId", MySqlDbType.Int32) { Value = newStatusId });
                    myCommand.Parameters.Add(new MySqlParameter("@OldStatusId", MySqlDbType.Int32) { Value = oldStatusId });
                    myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });

                    myCommand.ExecuteNonQuery();
                }
                LogManager.Debug("End updating updating status for documents", typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error updating status for documents - importID " + importID, typeof(DbAccess), ex);
            }
        }

        /// <summary>
        /// Opens its own connection from DIConfig.DIConfigInstance.DbConfig, so it needs no caller
        /// connection. The finally closes it whether or not the update succeeded. Failures,
        /// connection errors included, are logged and swallowed.
        /// </summary>
        public static void UpdateImportStatus(int importID, int status)
        {
            MySqlConnection mySqlConnection = null;
            try
            {
                LogManager.Debug("Start updating status for Import id: " + importID + " to status : " + status, typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    // Created inside the try, so a failure here still reaches the catch, and
                    // CloseConnection copes with the null left behind.
                    mySqlConnection = DbAccess.MySqlConnection(DIConfig.DIConfigInstance.DbConfig);
                    OpenConnection(mySqlConnection);

                    myCommand.Connection = mySqlConnection;
                    myCommand.CommandText = updateImportStatus;
                    myCommand.Parameters.Add(new MySqlParameter("@ImportID", MySqlDbType.Int32) { Value = importID });
                    myCommand.Parameters.Add(new MySqlParameter("@ImportStatus", MySqlDbType.Int32) { Value = status });

                    myCommand.ExecuteNonQuery();
                }
                LogManager.Debug("End updating status for Import id: " + importID + " to status : " + status, typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error updating status for Import id: " + importID, typeof(DbAccess), ex);
            }
            finally
            {
                // The connection is closed here but not disposed.
                CloseConnection(mySqlConnection);
            }
        }

        /// <summary>
        /// Sets or clears the end date on its own connection. A null or empty endDate writes NULL;
        /// any other string is handed to MySQL for conversion. Errors are logged only.
        /// </summary>
        public static void UpdateImportEndDate(int importID, string endDate)
        {
            MySqlConnection mySqlConnection = null;
            try
            {
                LogManager.Debug("Start updating end date for Import id: " + importID, typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    mySqlConnection = DbAccess.MySqlConnection(DIConfig.DIConfigInstance.DbConfig);
                    OpenConnection(mySqlConnection);

                    myCommand.Connection = mySqlConnection;
                    myCommand.CommandText = updateImportEndDate;
                    myCommand.Parameters.Add(new MySqlParameter("@ImportID", MySqlDbType.Int32) { Value = importID });
                    // DBNull.Value is what makes the column NULL. An empty string would instead be
                    // a value MySQL has to convert.
                    if (string.IsNullOrEmpty(endDate))
                    {
                        myCommand.Parameters.Add(new MySqlParameter("@EndDate", MySqlDbType.DateTime) { Value = DBNull.Value });
                    }
                    else
                    {
                        myCommand.Parameters.Add(new MySqlParameter("@EndDate", MySqlDbType.DateTime) { Value = endDate });
                    }

                    myCommand.ExecuteNonQuery();
                }
                LogManager.Debug("End updating end date for Import id: " + importID, typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error updating end date for Import id: " + importID, typeof(DbAccess), ex);
            }
            finally
            {
                CloseConnection(mySqlConnection);
            }
        }

        /// <summary>
        /// Updates status and end date, and the start date only when one is given. An empty
        /// startDate switches to updateImportEndDateAndStatus, so the stored start is kept; an
        /// empty endDate writes NULL. For example, ("", "", s) leaves the start date, clears the
        /// end date and sets status s.
        /// </summary>
        public static void UpdateImportDatesAndStatus(int importId, string startDate, string endDate, int status)
        {
            MySqlConnection mySqlConnection = null;
            try
            {
                LogManager.Debug($"Start UpdateImportDatesAndStatus Import id: {importId} Status: {status} StartDate : {startDate} EndDate : {endDate}", typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    mySqlConnection = DbAccess.MySqlConnection(DIConfig.DIConfigInstance.DbConfig);
                    OpenConnection(mySqlConnection);

                    myCommand.Connection = mySqlConnection;
                    // The query choice and the @StartDate parameter below use the same test, so
                    // @StartDate is bound exactly when the chosen SQL mentions it.
                    if (string.IsNullOrEmpty(startDate))
                    {
                        myCommand.CommandText = updateImportEndDateAndStatus;
                    }
                    else
                    {
                        myCommand.CommandText = updateImportDatesAndStatus;
                    }
                    myCommand.Parameters.Add(new MySqlParameter("@ImportID", MySqlDbType.Int32) { Value = importId });
                    myCommand.Parameters.Add(new MySqlParameter("@ImportStatus", MySqlDbType.Int32) { Value = status });
                    // Skipped for an empty start date, because updateImportEndDateAndStatus has no
                    // @StartDate placeholder.
                    if (!string.IsNullOrEmpty(startDate))
                    {
                        myCommand.Parameters.Add(new MySqlParameter("@StartDate", MySqlDbType.DateTime) { Value = startDate });
                    }
                    if (string.IsNullOrEmpty(endDate))
                    {
                        myCommand.Parameters.Add(new MySqlParameter("@EndDate", MySqlDbType.DateTime) { Value = DBNull.Value });
                    }
                    else
                    {
                        myCommand.Parameters.Add(new MySqlParameter("@EndDate", MySqlDbType.DateTime) { Value = endDate });
                    }
                    myCommand.ExecuteNonQuery();
                }
                LogManager.Debug("End UpdateImportDatesAndStatus for Import id: " + importId, typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error UpdateImportDatesAndStatus for Import id: " + importId, typeof(DbAccess), ex);
            }
            finally
            {
                CloseConnection(mySqlConnection);
            }
        }

        /// <summary>
        /// Renames an import on the shared Utility.MySqlConnectionInstance, which must be open.
        /// Failures are logged and swallowed.
        /// </summary>
        public static void UpdateImportName(int importID, string name)
        {
            try
            {
                LogManager.Debug("Start updating name for Import id: " + importID, typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    myCommand.Connection = Utility.MySqlConnectionInstance;
                    myCommand.CommandText = updateImportName;
                    myCommand.Parameters.Add(new MySqlParameter("@ImportID", MySqlDbType.Int32) { Value = importID });
                    myCommand.Parameters.Add(new MySqlParameter("@ImportName", MySqlDbType.String) { Value = name });

                    myCommand.ExecuteNonQuery();
                }
                LogManager.Debug("End updating name for Import id: " + importID, typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error updating name for Import id: " + importID, typeof(DbAccess), ex);
            }
        }

        /// <summary>
        /// Writes Imp_Extra, so AddExtraColumnToImportTable must have run on this schema. Errors, a
        /// missing column included, are logged only.
        /// </summary>
        public static void UpdateImportExtra(int importID, string Extra, MySqlConnection mySqlConnection)
        {
            try
            {
                LogManager.Debug("Start updating extra for Import id: " + importID, typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand(updateImportExtra, mySqlConnection))
                {
                    myCommand.Parameters.Add(new MySqlParameter("@ImportID", MySqlDbType.Int32) { Value = importID });
                    myCommand.Parameters.Add(new MySqlParameter("@ImportExtra", MySqlDbType.String) { Value = Extra });

                    myCommand.ExecuteNonQuery();
                }
                LogManager.Debug("End updating extra for Import id: " + importID, typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error updating extra for Import id: " + importID, typeof(DbAccess), ex);
            }
        }

        /// <summary>
        /// Serializes a MirovelConfig to XML bytes and stores them as the configuration's
        /// serialized form, using the shared connection. Failures, serialization errors included,
        /// are logged only.
        /// </summary>
        public static void UpdateSerializedConfiguration(int configID, DICommon.MirovelConfig mirovelConfig)
        {
            try
            {
                LogManager.Debug("Start updating serialized configuration for configuration id: " + configID, typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    myCommand.Connection = Utility.MySqlConnectionInstance;
                    myCommand.CommandText = updateSerializedConfig;
                    myCommand.Parameters.Add(new MySqlParameter("@configID", MySqlDbType.Int32) { Value = configID });
                    // The bytes come from ObjectXMLSerializer, the same helper
                    // GetConfigurationByImportID uses to deserialize by type.
                    myCommand.Parameters.Add(new MySqlParameter("@serializedConfig", MySqlDbType.Blob) { Value = ObjectXMLSerializer<DICommon.MirovelConfig>.ObjectToByteArray(mirovelConfig) });

                    myCommand.ExecuteNonQuery();
                }
                LogManager.Debug("End updating Serialized configuration for configuration id: " + configID, typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error updating Serialized configuration for configuration id: " + configID, typeof(DbAccess), ex);
            }
        }

        #endregion Update

        #region Select

        /// <summary>
        /// True when at least one configuration has exactly this name, as the column's collation
        /// compares it. No catch, so query errors reach the caller.
        /// </summary>
        public static bool ConfigurationExists(string configurationName, MySqlConnection mySqlConnection)
        {
            bool exists = false;

            using (MySqlCommand myCommand = new MySqlCommand(selectConfigurationIdByName, mySqlConnection))
            {
                // add parameter
                myCommand.Parameters.AddWithValue("@Config_Name", configurationName);

                using (MySqlDataReader reader = myCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        exists = true;
                    }
                }
            }
            return exists;
        }

        /// <summary>
        /// Returns null when no row matches or when mapping the row fails; a mapping failure is
        /// logged. A NULL status becomes a null ImportStatus here, while the list readers below use
        /// -1.
        /// </summary>
        public static DataImporterDAO.Document GetDocumentbyIdSource(string idSource, int importID, MySqlConnection mySqlConnection)
        {
            DataImporterDAO.Document document = null;
            LogManager.Debug("Start GetDocumentbyIdSource", typeof(DbAccess));
            using (MySqlCommand myCommand = new MySqlCommand(selectSourceDocumentByIdSource, mySqlConnection))
            {
                myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });
                myCommand.Parameters.Add(new MySqlParameter("@IdSource", MySqlDbType.Text) { Value = idSource });

                using (MySqlDataReader reader = myCommand.ExecuteReader())
                {
                    // Only the first matching row is read, even if the source id appears more than
                    // once in the import.
                    if (reader.Read())
                    {
                        try
                        {
                            document = new DataImporterDAO.Document
                            {
                                Id = int.Parse(Convert.ToString(reader["Doc_Id"])),
                                IdSource = Convert.ToString(reader["Doc_IdSource"]),
                                IdPortal = Convert.ToString(reader["Doc_IdPortal"]),
                                ModificationDate = Convert.ToString(reader["Doc_ModificationDate"]),
                                ImportStatus = reader.IsDBNull(reader.GetOrdinal("Doc_ImportStatusId")) ? (int?)(null) : int.Parse(Convert.ToString(reader["Doc_ImportStatusId"]))
                            };
                        }
                        catch (Exception ex)
                        {
                            LogManager.Error("Error getting document by Doc_IdSource - importID " + importID, typeof(DbAccess), ex);
                        }
                    }
                }
            }
            LogManager.Debug("End GetDocumentbyIdSource", typeof(DbAccess));
            return document;
        }

        /// <summary>
        /// Lists every filing category of an import with its upper-cased DMS code. On an error it
        /// logs and returns the rows read so far, possibly none.
        /// </summary>
        public static List<DataImporterDAO.FilingCategory> GetFilingCategories(int importID, MySqlConnection mySqlConnection)
        {
            List<DataImporterDAO.FilingCategory> listFilingCategories = new List<DataImporterDAO.FilingCategory>();

            try
            {
                LogManager.Debug("Start GetIdFilingCategory", typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });

                    myCommand.CommandText = selectFilingCategoriesByImportID;
                    myCommand.Connection = mySqlConnection;
                    myCommand.CommandType = System.Data.CommandType.Text;

                    using (MySqlDataReader reader = myCommand.ExecuteReader())
                    {
                        // int.Parse on FC_Id fails only on a NULL id; that failure ends the loop
                        // and is caught below.
                        while (reader.Read())
                        {
                            listFilingCategories.Add(new DataImporterDAO.FilingCategory
                            {
                                Id = int.Parse(Convert.ToString(reader["FC_Id"])),
                                IdDMS = Convert.ToString(reader["FC_IdDMS"])
                            });
                        }
                    }
                }
                LogManager.Debug("End GetIdFilingCategory", typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error getting id filing category - importID " + importID, typeof(DbAccess), ex);
            }

            return listFilingCategories;
        }
        /// <summary>
        /// Returns the mapped source filing category of an import, or null when there is none. On
        /// an exception it retries up to 10 times, sleeping DIConst.SleepTime5s between tries and
        /// reopening the caller's connection if it is no longer Open. After the last failure it
        /// returns null instead of throwing.
        /// </summary>
        public static DataImporterDAO.FilingCategory GetsourceFilingCategory(int importID, MySqlConnection mySqlConnection)
        {
            DataImporterDAO.FilingCategory filingCategorySource = null;

            int nbTries = 10;
            // The post-decrement compares first, so the body runs for 10, 9 ... 1, and the log
            // reports 9 ... 0 tries left.
            while (nbTries-- > 0)
            {
                try
                {
                    LogManager.Debug("Start GetsourceFilingCategory", typeof(DbAccess));
                    using (MySqlCommand myCommand = new MySqlCommand())
                    {
                        myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });

                        myCommand.CommandText = selectSourceFilingCategoryIdByImportID;
                        myCommand.Connection = mySqlConnection;
                        myCommand.CommandType = System.Data.CommandType.Text;

                        using (MySqlDataReader reader = myCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                filingCategorySource = new DataImporterDAO.FilingCategory { Id = int.Parse(Convert.ToString(reader["FC_Id"])) };
                            }
                        }
                    }
                    LogManager.Debug("End GetsourceFilingCategory", typeof(DbAccess));

                    // A successful query returns right away, even when it found no row and
                    // filingCategorySource is still null; only exceptions lead to another try.
                    return filingCategorySource;
                }
                catch (Exception ex)
                {
                    LogManager.Error(string.Format("Error getting source filing category (importID={0}) - nb max tries left {1} - MySQL state {2}", importID, nbTries, mySqlConnection.State), typeof(DbAccess), ex);
                    // Blocks the calling thread for the whole pause, so ten failures hold it for
                    // ten pauses.
                    System.Threading.Thread.Sleep(DIConst.SleepTime5s);

                    // Reconnects only when the state is not Open. A query that fails on an open
                    // connection is retried on the same connection without reconnecting.
                    if (mySqlConnection.State != System.Data.ConnectionState.Open)
                    {
                        try
                        {
                            mySqlConnection.Close();
                        }
                        catch (Exception)
                        {
                            LogManager.Error("Error mySqlConnection.Close()", typeof(DbAccess), ex);
                        }

                        try
                        {
                            mySqlConnection.Open();
                        }
                        catch (Exception)
                        {
                            LogManager.Error("Error mySqlConnection.Open()", typeof(DbAccess), ex);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Loads every metadata of an import with its settings. There is no catch: a NULL Meta_Id
        /// or FilingCategory_FC_Id makes int.Parse throw straight to the caller.
        /// </summary>
        public static List<DataImporterDAO.Metadata> GetAllMetadatas(int importID, MySqlConnection mySqlConnection)
        {
            List<DataImporterDAO.Metadata> listMetadatas = new List<DataImporterDAO.Metadata>();

            LogManager.Debug("Start GetMetadatabyIdFC", typeof(DbAccess));
            using (MySqlCommand myCommand = new MySqlCommand())
            {
                myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });

                myCommand.CommandText = selectMetadataIdByFC_Id;
                myCommand.Connection = mySqlConnection;
                myCommand.CommandType = System.Data.CommandType.Text;

                using (MySqlDataReader reader = myCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int metadataType = 0;
                        // A NULL or non-numeric type leaves 0, since TryParse writes 0 on failure,
                        // and that 0 is cast to MetadataTypeEnum below.
                        int.TryParse(Convert.ToString(reader["MetadataType_Metat_Id"]), out metadataType);

                        listMetadatas.Add(new DataImporterDAO.Metadata
                        {
                            Id = int.Parse(Convert.ToString(reader["Meta_Id"])),
                            IdDMS = Convert.ToString(reader["Meta_IdDMS"]),
                            FilingCategoryId = int.Parse(Convert.ToString(reader["FilingCategory_FC_Id"])),
                            MetadataXPath = reader["Meta_XPath"].ToString(),
                            MetadataSettings = new DataImporterDAO.MetadataSetting
                            {
                                DateFormat = Convert.ToString(reader["Meta_DateFormat"]),
                                DecimalSeparator = Convert.ToString(reader["Meta_DecimalSeparator"]),
                                GroupNumeric = Convert.ToString(reader["Meta_GroupNumeric"]),
                                Type = (DIEnum.MetadataTypeEnum)metadataType,
                            },
                        });
                    }
                }
            }
            LogManager.Debug("End GetMetadatabyIdFC - importID " + importID, typeof(DbAccess));

            return listMetadatas;
        }

        /// <summary>
        /// Returns the metadata that have an XPath from the configuration's newest import, read on
        /// the shared connection. FilingCategoryId is not filled here. Errors propagate.
        /// </summary>
        public static List<DataImporterDAO.Metadata> GetConfigurationMetadatas(int idConfiguration)
        {
            List<DataImporterDAO.Metadata> listMetadatas = new List<DataImporterDAO.Metadata>();

            LogManager.Debug($"Start GetConfigurationMetadatas for idConfiguration = {idConfiguration}", typeof(DbAccess));
            using (MySqlCommand myCommand = new MySqlCommand())
            {
                myCommand.Parameters.Add(new MySqlParameter("@idConfig", MySqlDbType.Int32) { Value = idConfiguration });

                myCommand.CommandText = selectMetadatasConfiguration;
                // Utility.MySqlConnectionInstance must be open before this call.
                myCommand.Connection = Utility.MySqlConnectionInstance;
                myCommand.CommandType = System.Data.CommandType.Text;

                using (MySqlDataReader reader = myCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        DataImporterDAO.Metadata metadata =
                            new DataImporterDAO.Metadata
                            {
                                Id = int.Parse(Convert.ToString(reader["Meta_Id"])),
                                IdDMS = Convert.ToString(reader["Meta_IdDMS"]),
                                MetadataXPath = reader["Meta_XPath"].ToString(),
                                MetadataSettings = new DataImporterDAO.MetadataSetting
                                {
                                    DateFormat = Convert.ToString(reader["Meta_DateFormat"]),
                                    DecimalSeparator = Convert.ToString(reader["Meta_DecimalSeparator"]),
                                    GroupNumeric = Convert.ToString(reader["Meta_GroupNumeric"]),
                                },
                            };

                        int metadataType = 0;
                        int.TryParse(Convert.ToString(reader["metadatatype_metat_id"]), out metadataType);
                        // Only positive type ids are assigned, so a NULL or 0 type leaves whatever
                        // default MetadataSetting.Type has.
                        if (metadataType > 0)
                        {
                            metadata.MetadataSettings.Type = (DIEnum.MetadataTypeEnum)metadataType;
                        }

                        listMetadatas.Add(metadata);
                    }
                }
            }

            LogManager.Debug($"End GetConfigurationMetadatas for idConfiguration = {idConfiguration}", typeof(DbAccess));
            return listMetadatas;
        }

        /// <summary>
        /// Returns (portal filing category code, import id) for the configuration's newest import,
        /// or (0, 0) when nothing matches or anything fails. The failure is logged with an empty
        /// message.
        /// </summary>
        public static Tuple<int, int> GetFilingCategoryPortalId_ImportId(int idConfig)
        {
            int filingCategoryId = 0;
            int importId = 0;

            LogManager.Debug($"Start GetFilingCategoryPortalId_ImportId for IdConfiguration {idConfig}", typeof(DbAccess));
            try
            {
                using (MySqlCommand myCommand = new MySqlCommand(selectFCIdPortal_ImportId, Utility.MySqlConnectionInstance))
                {
                    myCommand.Parameters.Add(new MySqlParameter("@idConfig", MySqlDbType.Int32) { Value = idConfig });

                    using (MySqlDataReader reader = myCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // FC_IdDMS is stored as text but parsed as an int here, so a
                            // non-numeric code sends control to the catch and leaves both values
                            // at 0.
                            filingCategoryId = int.Parse(reader["fc_IdDMS"].ToString());
                            importId = int.Parse(reader["Imp_Id"].ToString());
                        }
                    }
                }

                LogManager.Debug($"End GetFilingCategoryPortalId_ImportId for IdConfiguration {idConfig}", typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("", typeof(DbAccess), ex);
            }

            return new Tuple<int, int>(filingCategoryId, importId);
        }
        /// <summary>
        /// Returns the highest Imp_Id of the configuration, or 0 when it has none or the query
        /// fails. The no-import case goes through a parse failure, as described on selectImportId.
        /// </summary>
        public static int GetImportIdByConfiguration(int idConfig)
        {
            int importId = 0;

            LogManager.Debug($"Start GetFilingImportId for IdConfiguration {idConfig}", typeof(DbAccess));
            try
            {
                using (MySqlCommand myCommand = new MySqlCommand(selectImportId, Utility.MySqlConnectionInstance))
                {
                    myCommand.Parameters.Add(new MySqlParameter("@idConfig", MySqlDbType.Int32) { Value = idConfig });

                    using (MySqlDataReader reader = myCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            importId = int.Parse(reader["Imp_Id"].ToString());
                        }
                    }
                }

                LogManager.Debug($"End GetFilingImportId for IdConfiguration {idConfig}", typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("", typeof(DbAccess), ex);
            }

            return importId;
        }

        /// <summary>
        /// Returns the Meta_IdDMS of the portal metadata mapped to a source metadata, parsed as an
        /// int. It gives 0 when there is no mapping, the code is not numeric, or the query fails.
        /// </summary>
        public static int GetMetadataPortalId(int idMetadataSource)
        {
            int idMetadata = 0;

            LogManager.Debug($"Start GetMetadataPortalId for idMetadataSource {idMetadataSource}", typeof(DbAccess));
            try
            {
                using (MySqlCommand myCommand = new MySqlCommand(selectIdMetadataPortal, Utility.MySqlConnectionInstance))
                {
                    myCommand.Parameters.Add(new MySqlParameter("@idMetadataSource", MySqlDbType.Int32) { Value = idMetadataSource });

                    using (MySqlDataReader reader = myCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            idMetadata = int.Parse(reader["Meta_IdDMS"].ToString());
                        }
                    }
                }

                LogManager.Debug($"End GetMetadataPortalId for idMetadataSource {idMetadataSource}", typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("", typeof(DbAccess), ex);
            }

            return idMetadata;
        }

        /// <summary>
        /// Lists the source-to-portal filing category mappings of an import, with the portal side's
        /// code. There is no error handling, so query and parse errors reach the caller.
        /// </summary>
        public static List<DataImporterDAO.MappingFilingCategory> GetMappingFilingCategory(int importID, MySqlConnection mySqlConnection)
        {
            List<DataImporterDAO.MappingFilingCategory> metadatasMapped = new List<DataImporterDAO.MappingFilingCategory>();

            using (MySqlCommand myCommand = new MySqlCommand())
            {
                myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });

                myCommand.CommandText = selectMapping_filingcategory;
                myCommand.Connection = mySqlConnection;
                myCommand.CommandType = System.Data.CommandType.Text;

                using (MySqlDataReader reader = myCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        metadatasMapped.Add(new DataImporterDAO.MappingFilingCategory
                        {
                            IdPortal = int.Parse(reader["FilingCategory_FC_IdPortal"].ToString()),
                            FilingCategoryPortal = reader["FC_IdDMS"].ToString(),
                            IdSource = int.Parse(reader["FilingCategory_FC_IdSource"].ToString()),
                        });
                    }
                }
            }

            return metadatasMapped;
        }

        /// <summary>
        /// Returns one page of the import's documents for the history view. The SQL is assembled
        /// from the SELECT head, a middle piece chosen by fillAdditionnalFields, and the FROM part,
        /// into which the filter clauses and the caller's ORDER BY text are formatted; the same
        /// filter object then binds the parameters. Each row becomes a DocumentHistory with a
        /// shortened metadata summary. With additional fields on, one extra query per document
        /// counts its versions.
        /// </summary>
        public static List<DocumentHistory> GetHistoryDocuments(int nbItemsForPage, int numCurrPage, int importID, DataImporterDAO.FilterObject filterObject, string queryOrderBy, MySqlConnection mySqlConnection, DataImporterDAO.PortalConfig portalConfig, bool fillAdditionnalFields = true)
        {
            List<DocumentHistory> listDocuments = new List<DocumentHistory>();

            try
            {
                // Converts the 1-based page number into a row offset: page 3 with 20 per page
                // gives (3 - 1) × 20 = 40. Page 0 would give a negative offset.
                int minLimit = (numCurrPage - 1) * nbItemsForPage;

                LogManager.Debug("Start GetSourceDocuments", typeof(DbAccess));

                string strOptionals = string.Empty;
                // The two middle pieces expose the same column names, so the reader code below
                // does not change with fillAdditionnalFields.
                string query = selectDetailsDocumentsSelect + (fillAdditionnalFields ? selectDetailsDocumentsWithAdditionnalFields : selectDetailsDocumentsWithoutAdditionnalFields) + selectDetailsDocumentsFrom;
                if ((filterObject != null) && (!filterObject.IsNullFilterObject()))
                {
                    // AddClauses returns clauses that each start with " AND ", so concatenating
                    // them in order yields valid text after the import condition.
                    List<string> list = AddClauses(filterObject);
                    foreach (string newClause in list)
                    {
                        strOptionals += newClause;
                    }
                    query = string.Format(query, strOptionals, queryOrderBy);
                }
                else
                {
                    // Without a filter, no parent clause is added either, so version rows appear
                    // alongside root documents. With any filter, AddClauses always adds one.
                    query = string.Format(query, "", queryOrderBy);
                }
                using (MySqlCommand mySqlCommand = new MySqlCommand(query, mySqlConnection))
                {
                    // Every filter parameter is bound whenever a filter exists, even those whose
                    // clause was not chosen. Those extra values are never referenced by the query.
                    if ((filterObject != null) && (!filterObject.IsNullFilterObject()))
                    {
                        AddFilterParameters(mySqlCommand, filterObject);
                    }
                    mySqlCommand.Parameters.Add(new MySqlParameter("@minLimit", MySqlDbType.Int32) { Value = minLimit });
                    // LIMIT's second argument, the number of rows, is the page size.
                    mySqlCommand.Parameters.Add(new MySqlParameter("@maxLimit", MySqlDbType.Int32) { Value = nbItemsForPage });
                    mySqlCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });

                    using (MySqlDataReader reader = mySqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            DocumentHistory document = new DocumentHistory
                            {
                                Id = int.Parse(Convert.ToString(reader["Doc_Id"])),
                                IdSource = Convert.ToString(reader["Doc_IdSource"]),
                                Name = Utility.RemovePathPrefix(Convert.ToString(reader["Doc_Path"]) + Convert.ToString(reader["Doc_Name"]) + Convert.ToString(reader["Doc_Extension"])),
                                ImportDate = Convert.ToString(reader["Doc_ImportDate"]),
                                IdPortal = Convert.ToString(reader["Doc_IdPortal"]),
                                URLPreviewPortal = DIUtility.ConstructURLDocumentPreviewPortal(Convert.ToString(reader["Doc_IdPortal"])),
                                ImportStatus = Convert.ToString(reader["Doc_ImportStatusId"]),
                                DocumentMetadata = Convert.ToString(reader["Metadatas"]),
                                DocumentMetadataSummary = Convert.ToString(reader["Metadatas"]),
                                DocumentErrors = Convert.ToString(reader["Err_Messages"]),
                            };

                            // Root documents have a NULL version number in the detailed form,
                            // which leaves VersionNumber at its default.
                            if (reader["Doc_versionnumber"] != DBNull.Value)
                            {
                                document.VersionNumber = int.Parse(Convert.ToString(reader["Doc_versionnumber"]));
                            }

                            // The tooltip text comes from a resource string formatted with
                            // DIConst.LogFolder.
                            if (!string.IsNullOrEmpty(document.DocumentErrors))
                            {
                                document.TooltipDocumentError = string.Format(Resource.DataImporter_History_TooltipError, DIConst.LogFolder);
                            }

                            // Texts longer than 100 characters get a shortened summary. Newlines
                            // become " -- ", and the text is cut at the first " -- " starting at
                            // or after position 100, with "..." appended. For example, with
                            // separators at 40, 95 and 112, the summary is the first 112
                            // characters plus "...". Shorter texts keep the full,
                            // newline-separated summary set above.
                            short showMore = 100;
                            if (!string.IsNullOrEmpty(document.DocumentMetadata) && (document.DocumentMetadata.Length > showMore))
                            {
                                document.DocumentMetadataSummary = document.DocumentMetadata.Replace("\n", " -- ");
                                // IndexOf searches from position 100 of the already replaced text.
                                // The positions are those after the newlines were widened to " --
                                // ".
                                int indexShowmore = document.DocumentMetadataSummary.IndexOf(" -- ", showMore);

                                // IndexOf returns -1 when no separator follows position 100; the
                                // summary then stays the whole joined text without "...".
                                if (indexShowmore > 0)
                                {
                                    document.DocumentMetadataSummary = document.DocumentMetadataSummary.Substring(0, indexShowmore) + "...";
                                }
                            }

                            listDocuments.Add(document);
                        }
                    }
                }

                // One COUNT query per listed document, so a page of 20 documents costs 20 extra
                // round trips on the same connection.
                if (fillAdditionnalFields)
                {

                    foreach (var item in listDocuments)
                    {
                        using (MySqlCommand mySqlCommand = new MySqlCommand(selectNbVersions, mySqlConnection))
                        {
                            mySqlCommand.Parameters.Add(new MySqlParameter("@docid", MySqlDbType.Int32) { Value = item.Id });

                            using (MySqlDataReader reader = mySqlCommand.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    int nbVersions = 0;
                                    int.TryParse(Convert.ToString(reader["nbversions"]), out nbVersions);
                                    item.NbVersions = nbVersions;
                                }
                            }
                        }
                    }
                }

                LogManager.Debug("End Gethistory Documents", typeof(DbAccess));
            }
            catch (Exception err)
            {
                throw err;
            }

            return listDocuments;
        }

        /// <summary>
        /// Returns "All" followed by every distinct document status, as strings. NULL statuses come
        /// out as empty strings because DBNull.ToString() is empty. Errors are logged, so the list
        /// always contains at least "All".
        /// </summary>
        public static List<String> GetStatusList(MySqlConnection mySqlConnection)
        {
            // "All" is always the first entry, ahead of any value read from the database.
            List<string> listDistinctStatus = new List<string>() { "All" };

            try
            {
                using (MySqlCommand myCommand = new MySqlCommand(selectDistinctStatus, mySqlConnection))
                {
                    using (MySqlDataReader reader = myCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Statuses come from every import, since selectDistinctStatus has no
                            // import filter.
                            listDistinctStatus.Add(reader["Doc_ImportStatusId"].ToString());
                        }
                    }
                }
            }
            catch (Exception err)
            {
                LogManager.Error("An error occured while getting Status List", typeof(DbAccess), err);
            }
            return listDistinctStatus;
        }

        /// <summary>
        /// Returns the root documents of an import in status 3, leaving out those whose portal id
        /// is in listIdPortal. Only Id, Path, Name and Extension are filled. Errors are logged and
        /// yield the rows read so far.
        /// </summary>
        public static List<DataImporterDAO.Document> GetNonModifiedFailedDocument(int importID, List<int> listIdPortal, MySqlConnection mysqlConnection)
        {
            List<DataImporterDAO.Document> listFailedDocument = new List<DataImporterDAO.Document>();

            LogManager.Debug("Start GetNonModifiedFailedDocument", typeof(DbAccess));
            try
            {
                // With ids, for example [5, 9], the SQL gains "AND Doc_IdPortal NOT IN(5,9)",
                // written from the ints. With an empty list nothing is added, since "NOT IN()" is
                // not valid SQL. NOT IN never matches a NULL Doc_IdPortal, so documents without a
                // portal id appear only when the list is empty.
                using (MySqlCommand myCommand = new MySqlCommand(getNonModifiedFailedDocumentId + (listIdPortal.Count > 0 ? "AND Doc_IdPortal NOT IN(" + String.Join(",", listIdPortal) + ")" : ""), mysqlConnection))
                {
                    myCommand.Parameters.Add(new MySqlParameter("@Import_Id", MySqlDbType.Int32) { Value = importID });
                    using (MySqlDataReader reader = myCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            DataImporterDAO.Document failedDocument = new DataImporterDAO.Document
                            {
                                Id = int.Parse(Convert.ToString(reader["Doc_Id"])),
                                Path = Convert.ToString(reader["Doc_Path"]),
                                Name = Convert.ToString(reader["Doc_Name"]),
                                Extension = Convert.ToString(reader["Doc_Extension"])
                            };

                            listFailedDocument.Add(failedDocument);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("An error occured while GetNonModifiedFailedDocument - importID " + importID, typeof(DbAccess), ex);
            }

            LogManager.Debug("End GetNonModifiedFailedDocument", typeof(DbAccess));

            return listFailedDocument;
        }

        #region export

        /// <summary>
        /// Counts matching documents with the same filter clauses and parameters as
        /// GetHistoryDocuments, then converts the count into a number of pages. Without a filter it
        /// counts every row of the import, versions included, matching what the history list shows
        /// in that case. An nbItemsPerPage of 0 fails with DivideByZeroException, which is
        /// rethrown.
        /// </summary>
        public static int GetNumberOfPages(int nbItemsPerPage, int importID, DataImporterDAO.FilterObject filterObject, MySqlConnection mySqlConnection)
        {
            int correctCount = 0;
            int nbPages = 0;

            try
            {
                LogManager.Debug("Start GetSourceDocuments", typeof(DbAccess));
                string query = selectCountDocuments;

                // Same condition as in GetHistoryDocuments, so the page count and the pages stay
                // in step.
                if ((filterObject != null) && (!filterObject.IsNullFilterObject()))
                {
                    List<string> list = AddClauses(filterObject);
                    foreach (string newClause in list)
                    {
                        query += newClause;
                    }
                }

                using (MySqlCommand myCommand = new MySqlCommand(query, mySqlConnection))
                {
                    if ((filterObject != null) && (!filterObject.IsNullFilterObject()))
                    {
                        AddFilterParameters(myCommand, filterObject);
                    }
                    myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });

                    using (MySqlDataReader reader = myCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            correctCount = int.Parse(reader["Items"].ToString());
                        }
                    }
                }

                // Rounds up. 45 documents at 20 per page give 45 / 20 = 2 with remainder 5, so 3
                // pages; 40 documents give exactly 2. Zero documents give 0 pages.
                nbPages = correctCount / nbItemsPerPage;
                if ((correctCount % nbItemsPerPage) != 0)
                {
                    nbPages++;
                }
            }
            catch (Exception err)
            {
                throw err;
            }

            return nbPages;
        }

        /// <summary>
        /// Returns the highest version number among the document's versions, or 0 when it has none.
        /// There is no catch, so query errors propagate.
        /// </summary>
        public static int GetMaxVersionNumber(int idDocument, MySqlConnection mySqlConnection)
        {
            LogManager.Debug("Start GetMaxVersionNumber", typeof(DbAccess));

            int number = 0;

            using (MySqlCommand myCommand = new MySqlCommand())
            {
                myCommand.CommandText = maxVersionnumber;
                myCommand.Parameters.AddWithValue("Document_Doc_Id", idDocument);
                myCommand.Connection = mySqlConnection;
                myCommand.CommandType = System.Data.CommandType.Text;

                using (MySqlDataReader reader = myCommand.ExecuteReader())
                {
                    // The aggregate always returns one row. A NULL maximum fails TryParse and
                    // leaves 0.
                    while (reader.Read())
                    {
                        int.TryParse(Convert.ToString(reader["maxNumber"]), out number);
                    }
                }
            }
            LogManager.Debug("End GetMaxVersionNumber", typeof(DbAccess));

            return number;
        }


        #endregion export

        /// <summary>
        /// Loads every configuration, sorted by name. Config_SerializedConfig is cast straight to
        /// byte[], so each row must have it; Config_FileData may be NULL and then becomes null. No
        /// catch, so errors propagate.
        /// </summary>
        public static List<DataImporterDAO.Configuration> GetConfigurations(MySqlConnection mySqlConnection)
        {
            List<DataImporterDAO.Configuration> listConfigurations = new List<DataImporterDAO.Configuration>();

            LogManager.Debug("Start GetConfigurations", typeof(DbAccess));
            using (MySqlCommand myCommand = new MySqlCommand())
            {
                myCommand.CommandText = selectAllConfigurations;
                myCommand.Connection = mySqlConnection;
                myCommand.CommandType = System.Data.CommandType.Text;

                using (MySqlDataReader reader = myCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        listConfigurations.Add(
                            new DataImporterDAO.Configuration
                            {
                                ConfigID = int.Parse(Convert.ToString(reader["Config_Id"])),
                                ConfigName = reader["Config_Name"].ToString(),
                                ConfigType = int.Parse(Convert.ToString(reader["Config_Type"])),
                                ByteArrayConfig = (byte[])reader["Config_SerializedConfig"],
                                FileData = !reader.IsDBNull(reader.GetOrdinal("Config_FileData")) ? (byte[])reader["Config_FileData"] : null
                            });
                    }
                }
            }

            LogManager.Debug("End GetConfigurations", typeof(DbAccess));

            return listConfigurations;
        }

        /// <summary>
        /// Returns the configuration with this id, read on the shared connection, or null when no
        /// row matches. The catch only rethrows, so errors reach the caller unchanged.
        /// </summary>
        public static DataImporterDAO.Configuration GetConfigurationById(int idConfig)
        {
            DataImporterDAO.Configuration configuration = null;

            try
            {
                LogManager.Debug($"Start GetConfiguration for Id = {idConfig}", typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    myCommand.CommandText = selectConfigurationById;
                    myCommand.Connection = Utility.MySqlConnectionInstance;
                    myCommand.CommandType = System.Data.CommandType.Text;
                    myCommand.Parameters.Add(new MySqlParameter("@ConfigID", MySqlDbType.Int32) { Value = idConfig });

                    using (MySqlDataReader reader = myCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            configuration =
                                new DataImporterDAO.Configuration
                                {
                                    ConfigID = int.Parse(Convert.ToString(reader["Config_Id"])),
                                    ConfigName = reader["Config_Name"].ToString(),
                                    ConfigType = int.Parse(Convert.ToString(reader["Config_Type"])),
                                    ByteArrayConfig = (byte[])reader["Config_SerializedConfig"],
                                    FileData = !reader.IsDBNull(reader.GetOrdinal("Config_FileData")) ? (byte[])reader["Config_FileData"] : null
                                };
                        }
                    }
                }

                LogManager.Debug($"End GetConfiguration for Id = {idConfig}", typeof(DbAccess));
            }
            catch (Exception)
            {
                throw;
            }

            return configuration;
        }

        /// <summary>
        /// Loads the configuration of an import on its own connection and deserializes the stored
        /// bytes into the config class matching ConfigType. It returns an empty Configuration, not
        /// null, when nothing matches or anything fails; failures are logged. FileData is never
        /// filled, since the query does not select it.
        /// </summary>
        public static DataImporterDAO.Configuration GetConfigurationByImportID(int importID)
        {
            DataImporterDAO.Configuration configuration = new DataImporterDAO.Configuration();

            MySqlConnection mySqlConnection = null;
            try
            {
                LogManager.Debug("Start Get Configuration of import ID " + importID, typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    mySqlConnection = DbAccess.MySqlConnection(DIConfig.DIConfigInstance.DbConfig);
                    // Opened inside the try, so connection failures take the logging path and
                    // return the empty Configuration.
                    OpenConnection(mySqlConnection);

                    myCommand.Parameters.Add(new MySqlParameter("@ImportID", MySqlDbType.Int32) { Value = importID });

                    myCommand.CommandText = selectConfigurationForImportID;
                    myCommand.Connection = mySqlConnection;
                    myCommand.CommandType = System.Data.CommandType.Text;

                    using (MySqlDataReader reader = myCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            byte[] byteConfig = (byte[])reader["Config_SerializedConfig"];

                            configuration =
                                new DataImporterDAO.Configuration
                                {
                                    ConfigID = int.Parse(Convert.ToString(reader["Config_Id"])),
                                    ConfigName = reader["Config_Name"].ToString(),
                                    ConfigType = int.Parse(Convert.ToString(reader["Config_Type"])),
                                    ByteArrayConfig = byteConfig,
                                };

                            if (configuration != null)
                            {
                                // A ConfigType matching none of the six connector types leaves
                                // SerializedConfig unset while the other fields stay filled.
                                switch (configuration.ConfigType)
                                {
                                    case (int)DIEnum.ConnectorType.Generic:
                                        {
                                            configuration.SerializedConfig = ObjectXMLSerializer<DICommon.GenericConfig>.Deserialize(configuration.ByteArrayConfig);
                                        }
                                        break;

                                    case (int)DIEnum.ConnectorType.Mirovel:
                                        {
                                            configuration.SerializedConfig = ObjectXMLSerializer<DICommon.MirovelConfig>.Deserialize(configuration.ByteArrayConfig);
                                        }
                                        break;

                                    case (int)DIEnum.ConnectorType.FolderToQueue:
                                        {
                                            configuration.SerializedConfig = ObjectXMLSerializer<DICommon.FolderToQueueConfig>.Deserialize(configuration.ByteArrayConfig);
                                        }
                                        break;

                                    case (int)DIEnum.ConnectorType.Upload:
                                        {
                                            configuration.SerializedConfig = ObjectXMLSerializer<DICommon.UploadConfig>.Deserialize(configuration.ByteArrayConfig);
                                        }
                                        break;

                                    case (int)DIEnum.ConnectorType.Download:
                                        {
                                            configuration.SerializedConfig = ObjectXMLSerializer<DICommon.DownloadConfig>.Deserialize(configuration.ByteArrayConfig);
                                        }
                                        break;

                                    case (int)DIEnum.ConnectorType.Synchronization:
                                        {
                                            configuration.SerializedConfig = ObjectXMLSerializer<DICommon.SynchronizationConfig>.Deserialize(configuration.ByteArrayConfig);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }

                LogManager.Debug("End GetConfigurations", typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error getting configurations - importID " + importID, typeof(DbAccess), ex);
            }
            finally
            {
                CloseConnection(mySqlConnection);
            }

            return configuration;
        }

        /// <summary>
        /// Lists the imports of a configuration in the order set by selectImportsOfConfiguration,
        /// with undated imports first. For each row it also calls DIUtility.GetSerializedImport
        /// with the import id. Errors are logged and return the imports gathered so far.
        /// </summary>
        public static List<DataImporterDAO.Import> GetImportsByConfig(int configId, MySqlConnection mySqlConnection)
        {
            List<DataImporterDAO.Import> imports = new List<DataImporterDAO.Import>();
            DataImporterDAO.Import import = null;

            try
            {
                LogManager.Debug("Start get Imports related to configuration ID " + configId, typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    myCommand.CommandText = selectImportsOfConfiguration;
                    myCommand.Connection = mySqlConnection;
                    myCommand.CommandType = System.Data.CommandType.Text;
                    myCommand.Parameters.Add(new MySqlParameter("@ConfigID", MySqlDbType.Int32) { Value = configId });

                    using (MySqlDataReader reader = myCommand.ExecuteReader())
                    {
                        while ((reader.IsClosed == false) && reader.Read())
                        {
                            import = new DataImporterDAO.Import
                            {
                                ImportID = (int)reader["Imp_Id"],
                                ImportName = reader["Imp_Name"].ToString(),
                                ImportStartDate = reader.IsDBNull(reader.GetOrdinal("Imp_StartDate")) ? (DateTime?)(null) : (DateTime)reader["Imp_StartDate"],
                                ImportEndDate = reader.IsDBNull(reader.GetOrdinal("Imp_EndDate")) ? (DateTime?)(null) : (DateTime)reader["Imp_EndDate"],
                                ImportStatus = reader.IsDBNull(reader.GetOrdinal("Imp_Status")) ? -1 : (int)reader["Imp_Status"],
                                ImportNameFromTemplate = Resource.DataImporter_Dashboard_ImportNameFromTemplate,
                                ImportNameToTemplate = Resource.DataImporter_Dashboard_ImportNameToTemplate
                            };
                            import.SerializedImport = DIUtility.GetSerializedImport(import.ImportID);
                            // Each import is added only after its serialized form was loaded, so
                            // an exception there leaves that import out.
                            imports.Add(import);
                        }
                    }
                }

                LogManager.Debug("End GetImportsByConfig", typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error getting imports for config" + configId, typeof(DbAccess), ex);
            }
            finally
            {
                if (import != null)
                {
                    import.Dispose();
                    import = null;
                }
            }

            return imports;
        }

        /// <summary>
        /// Lists every import with only its configuration id, id, start date and status filled. A
        /// NULL status becomes -1. Errors are logged and return what was read so far.
        /// </summary>
        public static List<DataImporterDAO.Import> GetImports(MySqlConnection mySqlConnection)
        {
            List<DataImporterDAO.Import> imports = new List<DataImporterDAO.Import>();

            try
            {
                LogManager.Debug("Start GetImports", typeof(DbAccess));
                using (MySqlCommand myCommand = new MySqlCommand())
                {
                    myCommand.CommandText = selectImports;
                    myCommand.Connection = mySqlConnection;
                    myCommand.CommandType = System.Data.CommandType.Text;

                    using (MySqlDataReader reader = myCommand.ExecuteReader())
                    {
                        while ((reader.IsClosed == false) && reader.Read())
                        {
                            imports.Add(new DataImporterDAO.Import
                            {
                                Configuration = new DataImporterDAO.Configuration { ConfigID = (int)reader["configuration_config_id"] },
                                ImportID = (int)reader["Imp_Id"],
                                ImportStartDate = reader.IsDBNull(reader.GetOrdinal("Imp_StartDate")) ? (DateTime?)(null) : (DateTime)reader["Imp_StartDate"],
                                ImportStatus = reader.IsDBNull(reader.GetOrdinal("Imp_Status")) ? -1 : (int)reader["Imp_Status"],
                                ImportNameFromTemplate = Resource.DataImporter_Dashboard_ImportNameFromTemplate,
                                ImportNameToTemplate = Resource.DataImporter_Dashboard_ImportNameToTemplate
                            });
                        }
                    }
                }

                LogManager.Debug("End GetImports", typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error GetImports", typeof(DbAccess), ex);
            }

            return imports;
        }

        /// <summary>
        /// Returns the ids of all imports in the given status, on a connection of its own. Any
        /// failure is logged and yields the ids gathered so far, often none.
        /// </summary>
        public static List<int> GetImportByStatus(int status)
        {
            LogManager.Debug("Get import with status: " + status, typeof(DbAccess));
            MySqlConnection mySqlConnection = null;
            List<int> importIds = new List<int>();
            try
            {
                // The null-conditional passes a null DbConfig when DIConfigInstance is null. The
                // resulting failure is caught below, so a missing configuration ends in an empty
                // list rather than an exception.
                mySqlConnection = DbAccess.MySqlConnection(DIConfig.DIConfigInstance?.DbConfig);
                OpenConnection(mySqlConnection);
                using (MySqlCommand myCommand = new MySqlCommand(selectImportByStatus, mySqlConnection))
                {
                    myCommand.Parameters.Add(new MySqlParameter("@ImpStatus", MySqlDbType.Int32) { Value = status });

                    using (MySqlDataReader reader = myCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            importIds.Add((int)reader["Imp_Id"]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("An error occured while getting import with status: " + status, typeof(DbAccess), ex);
            }
            finally
            {
                CloseConnection(mySqlConnection);
            }

            return importIds;
        }

        /// <summary>
        /// Returns (Imp_Id, Config_Type) pairs for imports in an active status. throwException
        /// decides whether a failure is rethrown or ends in the list read so far. The connection is
        /// closed in both cases.
        /// </summary>
        public static List<Tuple<int, int>> GetActifImports(bool throwException)
        {
            LogManager.Debug("Get actif imports", typeof(DbAccess));
            MySqlConnection mySqlConnection = null;
            List<Tuple<int, int>> importIds = new List<Tuple<int, int>>();

            try
            {
                mySqlConnection = DbAccess.MySqlConnection(DIConfig.DIConfigInstance.DbConfig);
                OpenConnection(mySqlConnection);
                using (MySqlCommand myCommand = new MySqlCommand(selectActifImports, mySqlConnection))
                {
                    using (MySqlDataReader reader = myCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            importIds.Add(new Tuple<int, int>((int)reader["Imp_Id"], (int)reader["Config_Type"]));
                        }
                    }
                }
                LogManager.Debug("End actif imports", typeof(DbAccess));
            }
            catch (Exception ex)
            {
                LogManager.Error("An error occured while getting actif imports ", typeof(DbAccess), ex);
                // throw without an argument keeps the original exception. The finally still closes
                // the connection before it leaves.
                if (throwException)
                {
                    throw;
                }
            }
            finally
            {
                CloseConnection(mySqlConnection);
            }

            return importIds;
        }

        /// <summary>
        /// Returns the import with this id, or an empty Import when none is found or the query
        /// fails. ImportID is not set from the row, so callers must keep track of the id they asked
        /// for.
        /// </summary>
        public static DataImporterDAO.Import GetImportById(int importId)
        {
            LogManager.Debug("Get import with id: " + importId, typeof(DbAccess));
            MySqlConnection mySqlConnection = null;
            DataImporterDAO.Import import = new DataImporterDAO.Import();
            try
            {
                mySqlConnection = DbAccess.MySqlConnection(DIConfig.DIConfigInstance.DbConfig);
                OpenConnection(mySqlConnection);
                using (MySqlCommand myCommand = new MySqlCommand(selectImportById, mySqlConnection))
                {
                    myCommand.Parameters.Add(new MySqlParameter("@ImportID", MySqlDbType.Int32) { Value = importId });

                    using (MySqlDataReader reader = myCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            import = new DataImporterDAO.Import
                            {
                                ImportStartDate = reader.IsDBNull(reader.GetOrdinal("Imp_StartDate")) ? (DateTime?)(null) : (DateTime)reader["Imp_StartDate"],
                                ImportEndDate = reader.IsDBNull(reader.GetOrdinal("Imp_EndDate")) ? (DateTime?)(null) : (DateTime)reader["Imp_EndDate"],
                                ImportStatus = reader.IsDBNull(reader.GetOrdinal("Imp_Status")) ? -1 : (int)reader["Imp_Status"],
                                ImportName = reader["Imp_Name"].ToString(),
                                ImportNameFromTemplate = Resource.DataImporter_Dashboard_ImportNameFromTemplate,
                                ImportNameToTemplate = Resource.DataImporter_Dashboard_ImportNameToTemplate
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("An error occured while getting import with id: " + importId, typeof(DbAccess), ex);
            }
            finally
            {
                CloseConnection(mySqlConnection);
            }

            return import;
        }

        /// <summary>
        /// Returns -1 when no row matches or the query fails. A row with a NULL status gives 0, not
        /// -1: Convert.ToString turns DBNull into "", and TryParse on "" writes 0 into status.
        /// </summary>
        public static int GetStatusImport(int importId)
        {
            LogManager.Debug("Get status of import with id: " + importId, typeof(DbAccess));
            MySqlConnection mySqlConnection = null;
            int status = -1;
            try
            {
                mySqlConnection = DbAccess.MySqlConnection(DIConfig.DIConfigInstance.DbConfig);
                OpenConnection(mySqlConnection);
                using (MySqlCommand myCommand = new MySqlCommand(selectImportStatus, mySqlConnection))
                {
                    myCommand.Parameters.Add(new MySqlParameter("@ImportID", MySqlDbType.Int32) { Value = importId });

                    using (MySqlDataReader reader = myCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // TryParse overwrites status on every row read, whether or not the
                            // parse succeeds.
                            int.TryParse(Convert.ToString(reader["Imp_Status"]), out status);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("An error occured while getting status of import : " + importId, typeof(DbAccess), ex);
            }
            finally
            {
                CloseConnection(mySqlConnection);
            }

            return status;
        }




        /// <summary>
        /// Lists up to DIConst.MaxNbDocToExtractOrImport root documents still to import.
        /// IdFilingCategory holds the mapped portal category code, empty when there is no mapping.
        /// A row that fails to map is logged and skipped; query errors propagate.
        /// </summary>
        public static List<DataImporterDAO.Document> GetSourceDocuments(int importID, MySqlConnection mySqlConnection)
        {
            List<DataImporterDAO.Document> listDocuments = new List<DataImporterDAO.Document>();


            using (MySqlCommand myCommand = new MySqlCommand(selectSourceDocuments, mySqlConnection))
            {
                myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });
                // Binding the cap as a parameter keeps the LIMIT count configurable through
                // DIConst without changing the SQL string.
                myCommand.Parameters.Add(new MySqlParameter("@maxLimit", MySqlDbType.Int32) { Value = DIConst.MaxNbDocToExtractOrImport });

                using (MySqlDataReader reader = myCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        try
                        {
                            DataImporterDAO.Document document = new DataImporterDAO.Document
                            {
                                Id = int.Parse(Convert.ToString(reader["Doc_Id"])),
                                IdSource = Convert.ToString(reader["Doc_IdSource"]),
                                Extension = Convert.ToString(reader["Doc_Extension"]),
                                Name = Convert.ToString(reader["Doc_Name"]),
                                Path = Convert.ToString(reader["Doc_Path"]),
                                Description = Convert.ToString(reader["Doc_Description"]),
                                IdFilingCategory = Convert.ToString(reader["FC_IdPortal"]),
                                IdPortal = reader["Doc_IdPortal"].ToString(),
                                ImportStatus = reader.IsDBNull(reader.GetOrdinal("Doc_ImportStatusId")) ? -1 : int.Parse(Convert.ToString(reader["Doc_ImportStatusId"]))
                            };
                            listDocuments.Add(document);
                        }
                        catch (Exception ex)
                        {
                            LogManager.Error("Error getting source document to import - importID " + importID, typeof(DbAccess), ex);
                        }
                    }
                }

            }

            return listDocuments;
        }

        /// <summary>
        /// Like GetSourceDocuments but also returns versions, with nullable ParentId and Version,
        /// and leaves IdFilingCategory unset. Unmappable rows are logged and skipped; query errors
        /// propagate.
        /// </summary>
        public static List<DataImporterDAO.Document> GetLocalDocuments(int importID, MySqlConnection mySqlConnection)
        {
            List<DataImporterDAO.Document> listDocuments = new List<DataImporterDAO.Document>();
            LogManager.Debug("Start GetLocalDocuments", typeof(DbAccess));

            using (MySqlCommand myCommand = new MySqlCommand(selectLocalDocuments, mySqlConnection))
            {
                myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });
                myCommand.Parameters.Add(new MySqlParameter("@maxLimit", MySqlDbType.Int32) { Value = DIConst.MaxNbDocToExtractOrImport });

                using (MySqlDataReader reader = myCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        try
                        {
                            DataImporterDAO.Document document = new DataImporterDAO.Document
                            {
                                Id = int.Parse(Convert.ToString(reader["Doc_Id"])),
                                IdSource = Convert.ToString(reader["Doc_IdSource"]),
                                Extension = Convert.ToString(reader["Doc_Extension"]),
                                Name = Convert.ToString(reader["Doc_Name"]),
                                ParentId = reader.IsDBNull(reader.GetOrdinal("Document_Doc_IdParent")) ? (int?)(null) : int.Parse(Convert.ToString(reader["Document_Doc_IdParent"])),
                                Version = reader.IsDBNull(reader.GetOrdinal("Doc_VersionNumber")) ? (int?)(null) : int.Parse(reader["Doc_VersionNumber"].ToString()),
                                Path = Convert.ToString(reader["Doc_Path"]),
                                Description = Convert.ToString(reader["Doc_Description"]),
                                IdPortal = reader["Doc_IdPortal"].ToString(),
                                ImportStatus = reader.IsDBNull(reader.GetOrdinal("Doc_ImportStatusId")) ? -1 : int.Parse(Convert.ToString(reader["Doc_ImportStatusId"]))
                            };
                            listDocuments.Add(document);
                        }
                        catch (Exception ex)
                        {
                            LogManager.Error("Error getting local document to import - importID " + importID, typeof(DbAccess), ex);
                        }
                    }
                }

            }

            LogManager.Debug("End GetLocalDocuments", typeof(DbAccess));
            return listDocuments;
        }

        /// <summary>
        /// Counts root documents of the import in the NotTransferred status. No catch, so query
        /// errors propagate.
        /// </summary>
        public static int GetCountSourceDocuments(int importID, MySqlConnection mySqlConnection)
        {
            int correctCount = 0;

            LogManager.Debug("Start GetCountSourceDocuments", typeof(DbAccess));

            using (MySqlCommand myCommand = new MySqlCommand(selectCountDocumentsToImport, mySqlConnection))
            {
                myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });
                // AddWithValue infers the parameter type from the int value.
                myCommand.Parameters.AddWithValue("@status", (int)DIEnum.ImportStatus.NotTransferred);

                using (MySqlDataReader reader = myCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        correctCount = int.Parse(reader["Items"].ToString());
                    }
                }
            }

            LogManager.Debug("End GetCountSourceDocuments", typeof(DbAccess));
            return correctCount;
        }

        /// <summary>
        /// Returns every version of the given parent documents in one query, ordered by version
        /// number. An empty id list becomes '', which FIND_IN_SET never matches, so the result is
        /// empty. Parse errors propagate.
        /// </summary>
        public static List<DataImporterDAO.Document> GetDocumentVersions(int importID, MySqlConnection mySqlConnection, List<int> idsDocument)
        {
            List<DataImporterDAO.Document> documentVersions = new List<DataImporterDAO.Document>();

            using (MySqlCommand myCommand = new MySqlCommand(selectDocumentVersions, mySqlConnection))
            {
                myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });
                // The ids travel as one comma-joined string, e.g. [12, 15] becomes "12,15", read
                // by FIND_IN_SET. They are not expanded into separate parameters.
                myCommand.Parameters.AddWithValue("@parentId", string.Join(",", idsDocument));

                using (MySqlDataReader reader = myCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        DataImporterDAO.Document document = new DataImporterDAO.Document
                        {
                            Id = int.Parse(reader["Doc_Id"].ToString()),
                            ParentId = int.Parse(reader["Document_Doc_IdParent"].ToString()),
                            IdSource = reader["Doc_IdSource"].ToString(),
                            Extension = reader["Doc_Extension"].ToString(),
                            Name = reader["Doc_Name"].ToString(),
                            Path = reader["Doc_Path"].ToString(),
                            Description = reader["Doc_Description"]?.ToString(),
                            Version = int.Parse(reader["Doc_VersionNumber"].ToString()),
                            IdPortal = reader["Doc_IdPortal"].ToString()
                        };

                        documentVersions.Add(document);
                    }
                }
            }

            return documentVersions;
        }



        /// <summary>
        /// Returns the comments of one document, oldest id first. The id arrives as a string and is
        /// bound to an Int32 parameter. Errors are logged and return what was read.
        /// </summary>
        public static List<string> GetDocumentComments(string idDocument, MySqlConnection mySqlConnection)
        {
            List<string> listComments = new List<string>();
            try
            {
                using (MySqlCommand myCommand = new MySqlCommand(selectDocumentComments, mySqlConnection))
                {
                    // The string id is handed to an Int32 parameter for the provider to convert.
                    myCommand.Parameters.Add(new MySqlParameter("@Id_Document", MySqlDbType.Int32) { Value = idDocument });
                    using (MySqlDataReader reader = myCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            listComments.Add(reader["Comment"].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("Error getting comments of a document", typeof(DbAccess), ex);
            }

            return listComments;
        }

        /// <summary>
        /// Returns the stored values of the given documents with MetaId set to the mapped portal
        /// metadata id, then fills MetaIdPortal with one more query per value. Neither step catches
        /// errors.
        /// </summary>
        public static List<DataImporterDAO.DocumentMetadata> DocumentMetadatas(MySqlConnection mySqlConnection, List<int> idsDocument)
        {
            List<DataImporterDAO.DocumentMetadata> documentMetadatas = new List<DataImporterDAO.DocumentMetadata>();

            using (MySqlCommand myCommand = new MySqlCommand(selectDocumentMetadatas, mySqlConnection))
            {
                // Comma-joined ids for FIND_IN_SET, as in GetDocumentVersions; an empty list gives
                // no rows.
                myCommand.Parameters.AddWithValue("@docId", string.Join(",", idsDocument));

                using (MySqlDataReader reader = myCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        DataImporterDAO.DocumentMetadata dm = new DataImporterDAO.DocumentMetadata
                        {
                            DocumentId = int.Parse(Convert.ToString(reader["document_doc_id"])),
                            MetaId = int.Parse(Convert.ToString(reader["Metadata_Meta_IdPortal"])),
                            MetaValue = reader["Meta_StringValue"].ToString()
                        };
                        documentMetadatas.Add(dm);
                    }
                }
            }

            // Runs after the reader is disposed: MySQL allows one open reader per connection, and
            // FillMetadataPortalId needs the same connection.
            FillMetadataPortalId(documentMetadatas, mySqlConnection);

            return documentMetadatas;
        }

        /// <summary>
        /// For each DocumentMetadata, reads Meta_IdDMS of the row whose Meta_Id equals MetaId and
        /// stores it as MetaIdPortal. When no row matches, MetaIdPortal keeps its previous value.
        /// </summary>
        private static void FillMetadataPortalId(List<DataImporterDAO.DocumentMetadata> documentMetadas, MySqlConnection mySqlConnection)
        {
            foreach (var item in documentMetadas)
            {
                using (MySqlCommand myCommand = new MySqlCommand(selectPortalIdMetadata, mySqlConnection))
                {
                    myCommand.Parameters.Add(new MySqlParameter("@idMetadata", MySqlDbType.Int32) { Value = item.MetaId });
                    using (MySqlDataReader reader = myCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            item.MetaIdPortal = reader[0].ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns Imp_Extra of the import. The result is an empty string when the import is
        /// missing or the column is NULL, because Convert.ToString maps DBNull to "". The column
        /// must exist.
        /// </summary>
        public static string GetExtrabyImportId(int importID, MySqlConnection mySqlConnection)
        {
            string extra = string.Empty;
            LogManager.Debug("Start GetExtrabyImportId", typeof(DbAccess));
            using (MySqlCommand myCommand = new MySqlCommand(selectExtrabyImportId, mySqlConnection))
            {
                myCommand.Parameters.Add(new MySqlParameter("@Import_Id", MySqlDbType.Int32) { Value = importID });
                using (MySqlDataReader reader = myCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        extra = Convert.ToString(reader["Imp_Extra"]);
                    }
                }
            }
            LogManager.Debug("End GetExtrabyImportId", typeof(DbAccess));
            return extra;
        }

        /// <summary>
        /// Deletes a document's error rows on the shared connection. Errors propagate.
        /// </summary>
        public static void DeleteErrorMessagesForDocument(int docId)
        {
            LogManager.Debug($"Start deleting error messages for document id = {docId}", typeof(DbAccess));
            MySqlConnection mySqlConnection = Utility.MySqlConnectionInstance;

            using (MySqlCommand myCommand = new MySqlCommand())
            {
                myCommand.CommandText = deleteErrorsForOneDocument;
                myCommand.Parameters.AddWithValue("@doc_id", docId);
                myCommand.Connection = mySqlConnection;
                myCommand.CommandType = System.Data.CommandType.Text;

                myCommand.ExecuteNonQuery();
            }

            LogManager.Debug($"End deleting error messages for document id = {docId}", typeof(DbAccess));
        }

        /// <summary>
        /// Runs the removeConfiguration batch on the shared connection in one ExecuteNonQuery.
        /// Errors propagate to the caller.
        /// </summary>
        public static void RemoveConfiguration(int configId)
        {
            LogManager.Debug($"Start removing configuration with id = {configId}", typeof(DbAccess));
            MySqlConnection mySqlConnection = Utility.MySqlConnectionInstance;

            using (MySqlCommand myCommand = new MySqlCommand())
            {
                myCommand.CommandText = removeConfiguration;
                // The SQL writes @config_id in lower case; the connector matches parameter names
                // without regard to case, so this binding fills it.
                myCommand.Parameters.AddWithValue("@Config_Id", configId);
                myCommand.Connection = mySqlConnection;
                myCommand.CommandType = System.Data.CommandType.Text;

                myCommand.ExecuteNonQuery();
            }

            LogManager.Debug($"End removing configuration with id = {configId}", typeof(DbAccess));
        }

        /// <summary>
        /// Runs the deleteImport batch for one import on the shared connection. Errors propagate.
        /// </summary>
        public static void DeleteImport(int importId)
        {
            LogManager.Debug($"Start RemoveNewImport for idImport {importId}", typeof(DbAccess));

            MySqlConnection mySqlConnection = Utility.MySqlConnectionInstance;

            using (MySqlCommand myCommand = new MySqlCommand())
            {
                myCommand.CommandText = deleteImport;
                myCommand.Parameters.AddWithValue("@importId", importId);
                myCommand.Connection = mySqlConnection;
                myCommand.CommandType = System.Data.CommandType.Text;

                myCommand.ExecuteNonQuery();
            }

            LogManager.Debug($"End RemoveNewImport for idImport {importId}", typeof(DbAccess));
        }

        /// <summary>
        /// Create the appropriate complete query according to the search criteria
        /// </summary>
        private static string CreateQuery(string query, List<string> clausesList)
        {
            // if there is any previous clause, add the normal SQL syntax
            if (clausesList.Count > 0)
            {
                // The first clause gets WHERE and the rest AND. For ["a", "b", "c"] the query
                // gains " WHERE a AND b AND c".
                query += wordWhere + clausesList[0];
                // RemoveAt changes the caller's list, so the list no longer holds its first clause
                // after the call.
                clausesList.RemoveAt(0);
            }

            foreach (string clause in clausesList)
            {
                query += wordAnd + clause;
            }

            return query;
        }

        /// <summary>
        /// Always puts exactly one parent clause first: roots only when IdParent is blank or "0",
        /// otherwise the parent and its versions. Then it adds one clause per non-blank field. For
        /// example, Document "report" with the All status gives [idParentNull, docNameLike]. Every
        /// clause starts with " AND " for appending after the import condition.
        /// </summary>
        private static List<string> AddClauses(DataImporterDAO.FilterObject filterObject)
        {
            List<string> list = new List<string>();
            // "0" is treated like an empty parent id, so a zero from the UI still means "root
            // documents only".
            if (string.IsNullOrWhiteSpace(filterObject.IdParent) || filterObject.IdParent == "0")
            {
                list.Add(string.Format(idParentNull, filterObject.IdParent));
            }
            else
            {
                list.Add(idParentLike);
            }

            if (!string.IsNullOrWhiteSpace(filterObject.Document))
            {
                list.Add(docNameLike);
            }

            if (!string.IsNullOrWhiteSpace(filterObject.ErrorMessage))
            {
                list.Add(errorMessageLike);
            }

            if (!string.IsNullOrWhiteSpace(filterObject.IdDmsSource))
            {
                list.Add(idDMSSourceLike);
            }

            if (!string.IsNullOrWhiteSpace(filterObject.IdIntern))
            {
                list.Add(idInternEquals);
            }

            if (!string.IsNullOrWhiteSpace(filterObject.IdPortal))
            {
                list.Add(idPortalEquals);
            }

            if (!string.IsNullOrWhiteSpace(filterObject.Status))
            {
                // The All choice from GetStatusList is compared as a string and adds no clause, so
                // every status passes.
                if (!filterObject.Status.Equals(DIConst.StatusAllValue.ToString()))
                {
                    list.Add(statusLike);
                }
            }

            if (filterObject.ImportDate != null)
            {
                DateTime date = (DateTime)filterObject.ImportDate;
                // The date goes into the SQL text instead of a parameter. Only the yyyy-MM-dd part
                // is used, so the time of day is ignored.
                list.Add(string.Format(importDateLike, date.ToString("yyyy-MM-dd")));
            }

            return list;
        }

        /// <summary>
        /// Binds every filter parameter whether or not its clause was chosen, turning nulls into
        /// DBNull. It must run on commands built from AddClauses output so that each placeholder in
        /// those clauses has a value.
        /// </summary>
        private static void AddFilterParameters(MySqlCommand command, DataImporterDAO.FilterObject filterObject)
        {
            command.Parameters.Add(new MySqlParameter("@filterIdParent", MySqlDbType.String) { Value = (object)filterObject.IdParent ?? DBNull.Value });
            // Backslashes are doubled because LIKE reads a single backslash as an escape. Windows
            // paths typed into the filter then match literally.
            command.Parameters.Add(new MySqlParameter("@filterDocument", MySqlDbType.String) { Value = (object)filterObject.Document?.Replace(@"\", @"\\") ?? DBNull.Value });
            command.Parameters.Add(new MySqlParameter("@filterErrorMessage", MySqlDbType.String) { Value = (object)filterObject.ErrorMessage ?? DBNull.Value });
            command.Parameters.Add(new MySqlParameter("@filterIdDmsSource", MySqlDbType.String) { Value = (object)filterObject.IdDmsSource ?? DBNull.Value });
            command.Parameters.Add(new MySqlParameter("@filterIdIntern", MySqlDbType.String) { Value = (object)filterObject.IdIntern?.ToString() ?? DBNull.Value });
            command.Parameters.Add(new MySqlParameter("@filterIdPortal", MySqlDbType.String) { Value = (object)filterObject.IdPortal ?? DBNull.Value });
            command.Parameters.Add(new MySqlParameter("@filterStatus", MySqlDbType.String) { Value = (object)filterObject.Status ?? DBNull.Value });
        }

        /// <summary>
        /// Maps the full file path of each root document of an import to its id, checksum and
        /// status. The key is Path.Combine of Doc_Path with name plus extension; for example
        /// "C:\in", "a" and ".pdf" give "C:\in\a.pdf". On duplicate keys the first row wins and the
        /// rest are logged. Keys compare case-sensitively.
        /// </summary>
        public static IDictionary<string, DataImporterDAO.FolderDocument> GetDocumentsbyPath(int importID, MySqlConnection mySqlConnection)
        {
            IDictionary<string, DataImporterDAO.FolderDocument> notModifiedDocument = new Dictionary<string, DataImporterDAO.FolderDocument>();
            LogManager.Debug("Start GetDocumentbyPath", typeof(DbAccess));
            using (MySqlCommand myCommand = new MySqlCommand(selectDocumentsByPath, mySqlConnection))
            {
                myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });

                using (MySqlDataReader reader = myCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        try
                        {
                            // Path.Combine inserts a separator only when Doc_Path does not already
                            // end with one. An empty Doc_Path leaves just name plus extension.
                            string key = System.IO.Path.Combine(Convert.ToString(reader["Doc_Path"]), Convert.ToString(reader["Doc_Name"]) + Convert.ToString(reader["Doc_Extension"]));
                            DataImporterDAO.FolderDocument document = new DataImporterDAO.FolderDocument
                            {
                                Id = int.Parse(Convert.ToString(reader["Doc_Id"])),
                                Checksum = Convert.ToString(reader["Doc_Description"]),
                                ImportStatus = reader.IsDBNull(reader.GetOrdinal("Doc_ImportStatusId")) ? (int?)(null) : int.Parse(Convert.ToString(reader["Doc_ImportStatusId"]))
                            };
                            // Checked before Add because Dictionary.Add throws on a repeated key.
                            if (!notModifiedDocument.ContainsKey(key))
                            {
                                notModifiedDocument.Add(key, document);
                            }
                            else
                            {
                                LogManager.Error("Error getting document by Doc_Path", typeof(DbAccess));
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Error("Error getting document by Doc_Path", typeof(DbAccess), ex);
                        }
                    }
                }
            }
            LogManager.Debug("End GetDocumentbyPath", typeof(DbAccess));
            return notModifiedDocument;
        }

        /// <summary>
        /// Maps portal id, as a string, to id, checksum, status and full path for the root
        /// documents whose portal id is in the list. An empty list returns an empty dictionary
        /// without touching the database. A repeated portal id makes Add throw; the catch logs it,
        /// so the first row stays.
        /// </summary>
        public static IDictionary<string, DataImporterDAO.PortalDocument> GetDocumentsbyIdPortal(int importID, List<int> listIdPortal, MySqlConnection mySqlConnection)
        {
            IDictionary<string, DataImporterDAO.PortalDocument> notModifiedDocument = new Dictionary<string, DataImporterDAO.PortalDocument>();
            LogManager.Debug("Start GetDocumentbyPath", typeof(DbAccess));
            // Returning early keeps the IN list from being formatted empty, which would be invalid
            // SQL.
            if (listIdPortal.Count == 0)
            {
                LogManager.Debug("End GetDocumentbyPath", typeof(DbAccess));
                return notModifiedDocument;
            }
            // The ints are joined into the SQL text, e.g. [5, 9] becomes "IN (5,9)". Import_Imp_Id
            // is still bound as a parameter.
            using (MySqlCommand myCommand = new MySqlCommand(String.Format(selectDocumentsByPortalIds, String.Join(",", listIdPortal)), mySqlConnection))
            {
                myCommand.Parameters.Add(new MySqlParameter("@Import_Imp_Id", MySqlDbType.Int32) { Value = importID });

                using (MySqlDataReader reader = myCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        try
                        {
                            int key = int.Parse(Convert.ToString(reader["Doc_IdPortal"]));
                            string path = System.IO.Path.Combine(Convert.ToString(reader["Doc_Path"]), Convert.ToString(reader["Doc_Name"]) + Convert.ToString(reader["Doc_Extension"]));
                            DataImporterDAO.PortalDocument document = new DataImporterDAO.PortalDocument
                            {
                                Id = int.Parse(Convert.ToString(reader["Doc_Id"])),
                                Checksum = Convert.ToString(reader["Doc_Description"]),
                                Status = reader.IsDBNull(reader.GetOrdinal("Doc_ImportStatusId")) ? (int?)(null) : int.Parse(Convert.ToString(reader["Doc_ImportStatusId"])),
                                Path = path,
                            };
                            // Parsing and re-stringifying normalises the key to plain decimal
                            // digits. A NULL Doc_IdPortal cannot occur here, since IN never
                            // matches NULL.
                            notModifiedDocument.Add(key.ToString(), document);
                        }
                        catch (Exception ex)
                        {
                            LogManager.Error("Error getting document by Doc_Path", typeof(DbAccess), ex);
                        }
                    }
                }
            }
            LogManager.Debug("End GetDocumentbyPath", typeof(DbAccess));
            return notModifiedDocument;
        }





        #endregion Select
    }
}
