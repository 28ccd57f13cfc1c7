/*
 * Runs DbAccess against the shared test database the way the client and the service call it. Each
 * test builds its own configuration, import, documents and mappings through the helpers at the
 * bottom, with Guid-based names. Its assertions look only at rows tied to its own import or ids,
 * so rows left by other tests don't disturb them. Some DbAccess calls are handed the fixture's
 * connection and others take none. NewMapping supplies the category and metadata ids that most
 * document and history tests need.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataImporterDAO;
using DICommon;
using MySql.Data.MySqlClient;
using Xunit;

namespace DataImporterTests
{
    /// <summary>
    /// DbAccess against the test MariaDB, as the programs call it. Import rows are written with
    /// plain SQL: DbAccess.InsertImport takes a DataImporterDAO.Import, which holds a WPF type.
    /// </summary>
    [Collection("db")]
    public class DbAccessTests
    {
        private readonly MySqlConnection connection;

        public DbAccessTests(DbFixture fixture)
        {
            connection = fixture.Connection;
        }

        [Fact]
        public void CreateDatabaseAndTables_CreatesEveryTableFromTheScript()
        {
            // The database must already exist through the shared configuration; its tables are
            // then listed in name order.
            Assert.True(DbAccess.DoesDatabaseExist(DIConfig.DIConfigInstance.DbConfig));

            var tables = new List<string>();
            using (var command = new MySqlCommand("SELECT table_name FROM information_schema.tables WHERE table_schema = 'dataimporter' ORDER BY table_name", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read()) tables.Add(reader.GetString(0));
            }
            // Exactly these eleven tables: adding or renaming a table in the creation script
            // changes this list.
            Assert.Equal(new[] { "configuration", "document", "document_comment", "document_errormessage", "document_metadata", "filingcategory",
                "import", "mapping_filingcategory", "mapping_metadata", "metadata", "metadata_setting" }, tables);
        }

        [Fact]
        public void DoesDatabaseExist_UnreachableServer_FalseOrThrows()
        {
            // Port 1 on the loopback address has no database server, so the connection fails.
            var unreachable = new DbConfig { DataBaseType = DIEnum.DatabaseType.Mysql, ServerName = "127.0.0.1", Port = 1, UserName = "nobody" };

            // With throwException false the failure reads as false, while the default argument
            // lets it throw.
            Assert.False(DbAccess.DoesDatabaseExist(unreachable, throwException: false));
            Assert.ThrowsAny<Exception>(() => DbAccess.DoesDatabaseExist(unreachable));
        }

        [Fact]
        public void Configuration_InsertedAndSaved_ReadsBackWithItsSerializedConfig()
        {
            var mirovel = new MirovelConfig { DocumentsServerPath = @"\\server\docs" };
            Configuration configuration = NewConfiguration(DIEnum.ConnectorType.Mirovel, ObjectXMLSerializer<MirovelConfig>.ObjectToByteArray(mirovel));
            // ConfigurationExists finds the new row by its unique name.
            Assert.True(DbAccess.ConfigurationExists(configuration.ConfigName, connection));

            mirovel.DocumentsServerPath = @"\\server\archive";
            // Save rewrites the stored serialized configuration for that configuration id, so the
            // read below sees the new path.
            mirovel.Save(configuration.ConfigID);

            // The configuration is reached through an import that references it, and
            // SerializedConfig comes back as a MirovelConfig.
            Configuration read = DbAccess.GetConfigurationByImportID(NewImport(configuration.ConfigID));
            Assert.Equal(configuration.ConfigName, read.ConfigName);
            Assert.Equal(@"\\server\archive", Assert.IsType<MirovelConfig>(read.SerializedConfig).DocumentsServerPath);
            // The list of all configurations leaves FileData null.
            Assert.Null(DbAccess.GetConfigurations(connection).Single(c => c.ConfigID == configuration.ConfigID).FileData);
        }

        [Fact]
        public void ImportStatus_ClientWrites_ServiceReads()
        {
            Configuration configuration = NewConfiguration(DIEnum.ConnectorType.Generic, new byte[0]);
            int importId = NewImport(configuration.ConfigID);

            // The status written and the status queried differ: an import set to ToStart is found
            // by a query for New.
            DbAccess.UpdateImportStatus(importId, (int)DIEnum.ImportStatus.ToStart);
            Assert.Contains(importId, DbAccess.GetImportByStatus((int)DIEnum.ImportStatus.New));

            DbAccess.UpdateImportStatus(importId, (int)DIEnum.ImportStatus.RUNNING);
            // RUNNING makes the import active, listed as a pair of its id and its connector type.
            Assert.Contains(Tuple.Create(importId, (int)DIEnum.ConnectorType.Generic), DbAccess.GetActifImports(true));

            DbAccess.UpdateImportStatus(importId, (int)DIEnum.ImportStatus.Paused);
            // Paused is read back as SUSPENDED.
            Assert.Equal((int)DIEnum.ImportStatus.SUSPENDED, DbAccess.GetStatusImport(importId));

            // Dates are passed as strings in year-month-day hour:minute:second form; Finished
            // takes the import out of the active list.
            DbAccess.UpdateImportDatesAndStatus(importId, "2024-03-05 14:07:09", "2024-03-05 15:00:00", (int)DIEnum.ImportStatus.Finished);
            Assert.DoesNotContain(DbAccess.GetActifImports(true), t => t.Item1 == importId);

            // "Classify again" prepares a pass of a finished import for the service.
            DbAccess.UpdateImportStatus(importId, (int)DIEnum.ImportStatus.EXTRACTION_IN_PROGRESS);
            // EXTRACTION_IN_PROGRESS lists the import under New again, just as ToStart did.
            Assert.Contains(importId, DbAccess.GetImportByStatus((int)DIEnum.ImportStatus.New));
        }

        [Fact]
        public void Documents_WithMetadata_AreTheSourceDocumentsToImport()
        {
            int importId = NewImport(NewConfiguration(DIEnum.ConnectorType.Generic, new byte[0]).ConfigID);
            var map = NewMapping(importId);
            Document document = NewDocument(importId, null, null, map.SourceFc);
            Document version = NewDocument(importId, document.Id, null, map.SourceFc);

            // The root document first gets "first" for the source metadata.
            DbAccess.InsertDocumentMetadatas(document, map.SourceMeta, "first", connection);
            // A version's metadata goes to its root document, and the same pair is overwritten.
            DbAccess.InsertDocumentMetadatas(version, map.SourceMeta, "ACME", connection);

            Document toImport = Assert.Single(DbAccess.GetSourceDocuments(importId, connection));
            // Only the root is a source document to import. Its filing category reads "12", the
            // portal category mapped from its source one, and its import status, inserted as null,
            // reads -1.
            Assert.Equal((document.Id, "12", -1), (toImport.Id, toImport.IdFilingCategory, toImport.ImportStatus.Value));
            DocumentMetadata metadata = Assert.Single(DbAccess.DocumentMetadatas(connection, new List<int> { document.Id }));
            // The stored value is the version's ACME, keyed by the portal metadata id with its
            // portal name "34".
            Assert.Equal((map.PortalMeta, "34", "ACME"), (metadata.MetaId, metadata.MetaIdPortal, metadata.MetaValue));
            // The single version of the root is listed for it.
            Assert.Equal(version.Id, Assert.Single(DbAccess.GetDocumentVersions(importId, connection, new List<int> { document.Id })).Id);

            // Marking the document Success with portal id 5678 removes it from the documents to
            // import.
            DbAccess.UpdateDocument(document.Id, (int)DIEnum.ImportStatus.Success, importId, connection, 5678, "checksum");
            Assert.Empty(DbAccess.GetSourceDocuments(importId, connection));
        }

        [Fact]
        public void DocumentBySourceId_HasItsPortalIdAndNewModificationDate()
        {
            int importId = NewImport(NewConfiguration(DIEnum.ConnectorType.Mirovel, new byte[0]).ConfigID);
            Document document = NewDocument(importId, null, null, null);
            // UpdateDocument stores portal id 5678 and a checksum; the lookup below reads the id
            // back as the string "5678".
            DbAccess.UpdateDocument(document.Id, (int)DIEnum.ImportStatus.Success, importId, connection, 5678, "checksum");

            // The new modification date replaces the one set at insertion; it comes back as a
            // string that parses to the same time.
            DbAccess.UpdateModificationDateOfDocument(document.Id, "2024-04-01 10:00:00", connection);

            Document found = DbAccess.GetDocumentbyIdSource(document.IdSource, importId, connection);
            Assert.Equal("5678", found.IdPortal);
            Assert.Equal(new DateTime(2024, 4, 1, 10, 0, 0), DateTime.Parse(found.ModificationDate));
        }

        [Fact]
        public void MappingInserts_ReadBackForTheImport()
        {
            int importId = NewImport(NewConfiguration(DIEnum.ConnectorType.Generic, new byte[0]).ConfigID);
            var map = NewMapping(importId);

            // One mapping for the import: the portal and source category ids plus "12", the portal
            // category's own name.
            MappingFilingCategory mapping = Assert.Single(DbAccess.GetMappingFilingCategory(importId, connection));
            Assert.Equal((map.PortalFc, map.SourceFc, "12"), (mapping.IdPortal, mapping.IdSource, mapping.FilingCategoryPortal));
            Assert.Equal(map.SourceFc, DbAccess.GetsourceFilingCategory(importId, connection).Id);
            // The category inserted as "invoices" reads back with IdDMS "INVOICES", in upper case.
            Assert.Contains(DbAccess.GetFilingCategories(importId, connection), fc => fc.Id == map.SourceFc && fc.IdDMS == "INVOICES");

            List<Metadata> metadatas = DbAccess.GetAllMetadatas(importId, connection);
            MetadataSetting source = metadatas.Single(m => m.Id == map.SourceMeta).MetadataSettings;
            // The source date metadata has its settings row: format dd/MM/yyyy and type DATE.
            Assert.Equal(("dd/MM/yyyy", DIEnum.MetadataTypeEnum.DATE), (source.DateFormat, source.Type));
            // The portal metadata got no settings row, yet its DateFormat reads as an empty
            // string, not null.
            Assert.Equal("", metadatas.Single(m => m.Id == map.PortalMeta).MetadataSettings.DateFormat);
            // Looked up from the source metadata, the portal id is 34, the portal metadata's name
            // as a number.
            Assert.Equal(34, DbAccess.GetMetadataPortalId(map.SourceMeta));
        }

        [Fact]
        public void ErrorMessage_FiltersTheHistoryUntilDeleted()
        {
            int importId = NewImport(NewConfiguration(DIEnum.ConnectorType.Generic, new byte[0]).ConfigID);
            Document failed = NewDocument(importId, null, (int)DIEnum.ImportStatus.Failed, null);
            NewDocument(importId, null, null, null);
            // The error criterion "unreachable" has to match the stored "Portal unreachable", so
            // it is matched as part of the message.
            var filter = new FilterObject { IdParent = "0", Status = "0", ErrorMessage = "unreachable" };

            DbAccess.InsertErrorMessage(failed.Id, "Portal unreachable", connection);
            // Only the failed document has a matching message, giving one page.
            Assert.Equal(1, DbAccess.GetNumberOfPages(1, importId, filter, connection));

            DbAccess.DeleteErrorMessagesForDocument(failed.Id);
            // Once its messages are deleted nothing matches, and the page count is 0, not 1.
            Assert.Equal(0, DbAccess.GetNumberOfPages(1, importId, filter, connection));
        }

        [Fact]
        public void HistoryFilter_VersionsOfADocument_KeepTheOtherFilters()
        {
            int importId = NewImport(NewConfiguration(DIEnum.ConnectorType.Generic, new byte[0]).ConfigID);
            Document document = NewDocument(importId, null, null, null);
            NewDocument(importId, document.Id, (int)DIEnum.ImportStatus.Success, null);
            NewDocument(importId, document.Id, null, null);

            // IdParent set to a document id selects that document's versions, and the status
            // filter still applies, keeping the one Success version out of two.
            var filter = new FilterObject { IdParent = document.Id.ToString(), Status = ((int)DIEnum.ImportStatus.Success).ToString() };
            Assert.Equal(1, DbAccess.GetNumberOfPages(1, importId, filter, connection));
        }

        [Fact]
        public void HistoryFilter_ClearedIdBox_IsNoCriterion()
        {
            int importId = NewImport(NewConfiguration(DIEnum.ConnectorType.Generic, new byte[0]).ConfigID);
            NewDocument(importId, null, null, null);

            // An empty IdIntern adds no condition, so the single root document still counts as one
            // page.
            var filter = new FilterObject { IdParent = "0", Status = "0", IdIntern = "" };
            Assert.Equal(1, DbAccess.GetNumberOfPages(1, importId, filter, connection));
        }

        [Fact]
        public void DeleteImport_RemovesItsRows_RemoveConfiguration_TheRest()
        {
            Configuration configuration = NewConfiguration(DIEnum.ConnectorType.Generic, new byte[0]);
            int importId = NewImport(configuration.ConfigID);
            int otherImportId = NewImport(configuration.ConfigID);
            var map = NewMapping(importId);
            // The second import of the same configuration gets its own mapping, so its rows can be
            // checked after the first import is deleted.
            NewMapping(otherImportId);
            Document document = NewDocument(importId, null, null, map.SourceFc);
            NewDocument(importId, document.Id, null, map.SourceFc);
            DbAccess.InsertDocumentMetadatas(document, map.SourceMeta, "ACME", connection);
            DbAccess.InsertErrorMessage(document.Id, "error", connection);
            DbAccess.InsertComment(document.Id, "comment", connection);
            int otherDocumentId = NewDocument(otherImportId, null, null, null).Id;

            // DeleteImport is given no connection.
            DbAccess.DeleteImport(importId);

            // The metadata, error message and comment of the deleted import's document are gone,
            // as are the import's documents, metadata and categories.
            foreach (string table in new[] { "document_metadata", "document_errormessage", "document_comment" })
            {
                Assert.Equal(0, Count($"SELECT COUNT(*) FROM {table} WHERE Document_Doc_Id = @id", document.Id));
            }
            foreach (string table in new[] { "document", "metadata", "filingcategory" })
            {
                Assert.Equal(0, Count($"SELECT COUNT(*) FROM {table} WHERE Import_Imp_Id = @id", importId));
            }
            Assert.Equal(0, Count("SELECT COUNT(*) FROM import WHERE Imp_Id = @id", importId));
            // The other import of the same configuration keeps its document.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM document WHERE Doc_Id = @id", otherDocumentId));

            // Removing the configuration also removes what remains of its other import, here that
            // import's metadata.
            DbAccess.RemoveConfiguration(configuration.ConfigID);
            Assert.Null(DbAccess.GetConfigurationById(configuration.ConfigID));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM metadata WHERE Import_Imp_Id = @id", otherImportId));
        }

        /// <summary>
        /// InsertConfiguration fills ConfigID, and the object is returned with it.
        /// </summary>
        private Configuration NewConfiguration(DIEnum.ConnectorType type, byte[] serializedConfig)
        {
            var configuration = new Configuration { ConfigName = "Config " + Guid.NewGuid(), ConfigType = (int)type, ByteArrayConfig = serializedConfig };
            DbAccess.InsertConfiguration(configuration);
            return configuration;
        }

        /// <summary>
        /// Import rows are written with plain SQL; LAST_INSERT_ID in the same command gives the id
        /// generated on this connection.
        /// </summary>
        private int NewImport(int configId)
        {
            using (var command = new MySqlCommand("INSERT INTO import (Imp_Name, Configuration_Config_Id) VALUES ('Import', @configId); SELECT LAST_INSERT_ID()", connection))
            {
                command.Parameters.AddWithValue("@configId", configId);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Children get version 2 and roots none. The status may be null, and a source category id,
        /// when given, is stored as its decimal text. The Guid IdSource lets GetDocumentbyIdSource
        /// find exactly this row.
        /// </summary>
        private Document NewDocument(int importId, int? parentId, int? status, int? sourceFc)
        {
            var document = new Document
            {
                ParentId = parentId,
                IdSource = Guid.NewGuid().ToString(),
                Path = @"C:\docs\",
                Name = "invoice",
                Extension = ".pdf",
                Version = parentId == null ? (int?)null : 2,
                ModificationDate = "2024-03-05 14:07:09",
                IdFilingCategory = sourceFc?.ToString(),
                ImportStatus = status
            };
            // The id returned by the insert is copied onto the object so later calls can refer to
            // it.
            document.Id = DbAccess.InsertDocument(document, importId, connection);
            return document;
        }

        /// <summary>
        /// A source filing category "invoices" mapped to the portal's "12", and a source date
        /// metadata mapped to the portal's "34", as the mapping steps insert them.
        /// </summary>
        private (int SourceFc, int PortalFc, int SourceMeta, int PortalMeta) NewMapping(int importId)
        {
            int sourceFc = DbAccess.InsertFilingCategory("invoices", importId, connection);
            int portalFc = DbAccess.InsertFilingCategory("12", importId, connection);
            // The source category comes first here, then the portal one.
            DbAccess.InsertMappingFilingCategory(sourceFc, portalFc, connection);
            // The source metadata belongs to the source category, given as its id in text, with a
            // path into the source XML and the DATE type.
            int sourceMeta = DbAccess.InsertMetadata("invoice date", sourceFc.ToString(), null, "/invoice/date", importId, connection, DIEnum.MetadataTypeEnum.DATE);
            DbAccess.InsertMetadataSettings(sourceMeta, "dd/MM/yyyy", null, null, connection);
            // The portal metadata is named "34" under the portal category, with an empty path and
            // no type.
            int portalMeta = DbAccess.InsertMetadata("34", portalFc.ToString(), null, "", importId, connection);
            // The order is reversed here: portal metadata first, then source.
            DbAccess.InsertMappingMetadata(portalMeta, sourceMeta, connection);
            return (sourceFc, portalFc, sourceMeta, portalMeta);
        }

        /// <summary>
        /// COUNT(*) is a BIGINT in MySQL, so the result is converted to long.
        /// </summary>
        private long Count(string sql, int id)
        {
            using (var command = new MySqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@id", id);
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }
    }
}
