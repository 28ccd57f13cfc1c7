/*
 * Runs DataFiling's CSV import against the test database. Each test writes the category mapping
 * file and the per-category metadata files at the program's fixed paths, creates a Mirovel
 * configuration and an import row, calls ImportFilingCategoriesAndMetadatasFromCSVFileIntoDB, and
 * reads the resulting rows back through SQL joins. Because the files sit at shared fixed paths and
 * each test overwrites them, the "db" collection keeps these tests from running in parallel with
 * the other database tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataImporterDAO;
using DICommon;
using DIExtraction;
using MySql.Data.MySqlClient;
using Xunit;

namespace DataImporterTests
{
    /// <summary>
    /// DataFiling: the filing-category mapping CSV and the metadata mapping CSVs (one per portal
    /// category, in Configuration\Mapping\Metadata) loaded into the database for a Mirovel import.
    /// </summary>
    [Collection("db")]
    public class DataFilingTests
    {
        private readonly MySqlConnection connection;

        public DataFilingTests(DbFixture fixture)
        {
            connection = fixture.Connection;
        }

        [Fact]
        public void MappingFiles_LoadCategoriesMetadataAndTypes()
        {
            int importId = NewImport();
            // Each row is portal category;source category. The first line here is a header and
            // yields no mapping, as the two rows expected below show.
            WriteMapping("IdFilingCategoryPortal;IdFilingCategoryDms", "INVOICE;FACT", "CONTRACT;CTR");
            // Metadata rows are portal metadata;source metadata with an optional type: Numeric is
            // stored as type 1, Date as 3, and a row without a type leaves it null, shown below as
            // "-".
            WriteMetadata("INVOICE", "IdMetadataPortal;IdMetadataDms", "AMOUNT;MONTANT;Numeric", "ISSUED;DATE_FACT;Date", "CUSTOMER;CLIENT");
            WriteMetadata("CONTRACT", "SIGNED;DATE_SIGN;Date");

            DataFiling.ImportFilingCategoriesAndMetadatasFromCSVFileIntoDB(importId);

            // Source category > portal category for this import, sorted by the concatenated text.
            Assert.Equal(new[] { "CTR>CONTRACT", "FACT>INVOICE" }, Rows(@"SELECT CONCAT(s.FC_IdDMS, '>', p.FC_IdDMS) FROM mapping_filingcategory m
                JOIN filingcategory s ON s.FC_Id = m.FilingCategory_FC_IdSource JOIN filingcategory p ON p.FC_Id = m.FilingCategory_FC_IdPortal
                WHERE s.Import_Imp_Id = @id ORDER BY 1", importId));
            // source metadata (type) > portal metadata, each source metadata in its source category
            Assert.Equal(new[] { "CLIENT(-)>CUSTOMER@FACT", "DATE_FACT(3)>ISSUED@FACT", "DATE_SIGN(3)>SIGNED@CTR", "MONTANT(1)>AMOUNT@FACT" },
                Rows(@"SELECT CONCAT(s.Meta_IdDMS, '(', IFNULL(s.MetadataType_Metat_Id, '-'), ')>', p.Meta_IdDMS, '@', fc.FC_IdDMS) FROM mapping_metadata m
                JOIN metadata s ON s.Meta_Id = m.Metadata_Meta_IdSource JOIN metadata p ON p.Meta_Id = m.Metadata_Meta_IdPortal
                JOIN filingcategory fc ON fc.FC_Id = s.FilingCategory_FC_Id WHERE s.Import_Imp_Id = @id ORDER BY 1", importId));
        }

        [Fact]
        public void MissingMetadataFile_Throws_KeepsCategoriesAndRollsBackMetadata()
        {
            int importId = NewImport();
            // No header this time, and ORDER has no metadata file.
            WriteMapping("INVOICE;FACT", "ORDER;CMD");
            WriteMetadata("INVOICE", "AMOUNT;MONTANT;Numeric");

            Exception ex = Assert.ThrowsAny<Exception>(() => DataFiling.ImportFilingCategoriesAndMetadatasFromCSVFileIntoDB(importId));

            // The error names the category whose metadata file is missing.
            Assert.Contains("ORDER", ex.Message);
            // Both category mappings are still there although the call failed, so the category
            // step is not undone.
            Assert.Equal(2, Rows("SELECT FilingCategory_FC_IdSource FROM mapping_filingcategory m JOIN filingcategory s ON s.FC_Id = m.FilingCategory_FC_IdSource WHERE s.Import_Imp_Id = @id", importId).Count);
            // No metadata row of this import remains, not even INVOICE's, whose file existed: the
            // metadata step is undone as a whole.
            Assert.Empty(Rows("SELECT Meta_Id FROM metadata WHERE Import_Imp_Id = @id", importId));
        }

        /// <summary>
        /// TestEnvironment.Init runs before DIConst is read. WriteMetadata does not call it, so
        /// each test writes the mapping file first.
        /// </summary>
        private static void WriteMapping(params string[] lines)
        {
            TestEnvironment.Init();
            Directory.CreateDirectory(Path.GetDirectoryName(DIConst.CSV_MAPPING_FILING_CATEGORIES_PATH));
            File.WriteAllLines(DIConst.CSV_MAPPING_FILING_CATEGORIES_PATH, lines);
        }

        /// <summary>
        /// The category id is appended straight to the folder constant, so the file lands inside
        /// the folder only when that constant ends with a separator.
        /// </summary>
        private static string MetadataFile(string portalCategory) => $"{DIConst.CSV_MAPPING_METADATA_FOLDER_PATH}{portalCategory}.csv";

        private static void WriteMetadata(string portalCategory, params string[] lines)
        {
            Directory.CreateDirectory(DIConst.CSV_MAPPING_METADATA_FOLDER_PATH);
            File.WriteAllLines(MetadataFile(portalCategory), lines);
        }

        /// <summary>
        /// The configuration name carries a Guid so repeated runs don't collide.
        /// InsertConfiguration fills ConfigID, which the import row then references, and
        /// LAST_INSERT_ID in the same command returns the id generated on this connection.
        /// </summary>
        private int NewImport()
        {
            var configuration = new Configuration { ConfigName = "Filing " + Guid.NewGuid(), ConfigType = DIEnum.CONFIGTYPE_MIROVEL, ByteArrayConfig = new byte[0] };
            DbAccess.InsertConfiguration(configuration);
            using (var command = new MySqlCommand("INSERT INTO import (Imp_Name, Configuration_Config_Id) VALUES ('Filing', @configId); SELECT LAST_INSERT_ID()", connection))
            {
                command.Parameters.AddWithValue("@configId", configuration.ConfigID);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        private List<string> Rows(string sql, int id)
        {
            var rows = new List<string>();
            using (var command = new MySqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@id", id);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read()) rows.Add(Convert.ToString(reader[0]));
                }
            }
            return rows;
        }
    }
}
