/*
 * Builds a fixed archive database on the configured MariaDB/MySQL server and checks which
 * documents the Mirovel source query returns for one root path. The fixture runs once for the test
 * class. It drops and recreates the database, runs the schema script it finds by walking up from
 * the test binaries, and inserts four ris_document rows. Each test builds a MirovelConfig that
 * points at the same server, opens one connection, takes the count and then the list, and checks
 * both the IdSource values and that the count agrees with them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataImporterDAO;
using DICommon;
using DIExtraction;
using MySql.Data.MySqlClient;
using Xunit;
using static DataImporterDAO.DIEnum;

namespace DataImporterTests
{
    /// <summary>
    /// The archive database of the Mirovel extraction, made from stubs/RisDatabase/RisDatabase.sql
    /// in a database named Document on the test MariaDB, with one root path R1 holding two
    /// documents modified in the first half of 2020 and one modified in 2021, and a document of
    /// another root path.
    /// </summary>
    public class RisDatabaseFixture
    {
        /// <summary>
        /// The DROP and CREATE make every run start from the same four rows, whatever an earlier
        /// run left behind.
        /// </summary>
        public RisDatabaseFixture()
        {
            TestEnvironment.Init();
            DbConfig dbConfig = DIConfig.DIConfigInstance.DbConfig;
            using (MySqlConnection server = DbAccess.MySqlConnection(dbConfig, false))
            {
                server.Open();
                // The script runs after USE and before the INSERT, so ris_document exists in the
                // fresh database when the rows go in. MySQL reads each doubled backslash as one,
                // so row 1's folder is Reports\2020. Rows 1–3 belong to R1 and row 4 to R2, which
                // lets the tests show that other root paths are left out.
                new MySqlCommand($"DROP DATABASE IF EXISTS {DIConst.mirovelDBName}; CREATE DATABASE {DIConst.mirovelDBName}; USE {DIConst.mirovelDBName};"
                    + File.ReadAllText(FindRisDatabaseScript())
                    + @"INSERT INTO ris_document VALUES
                        (1, 'Report', 'R1', 'Reports\\2020', 'scan1.pdf', '2020-02-01 08:00:00', '2020-03-01 10:00:00'),
                        (2, 'Letter', 'R1', 'Reports', 'letter.tif', '2020-06-30 09:00:00', '2020-06-30 12:00:00'),
                        (3, 'Report', 'R1', 'Reports', 'late.pdf', '2021-01-04 09:00:00', '2021-01-05 09:00:00'),
                        (4, 'Report', 'R2', 'Reports', 'other.pdf', '2020-03-01 09:00:00', '2020-03-01 09:00:00');", server).ExecuteNonQuery();
            }
        }

        private static string FindRisDatabaseScript()
        {
            // Climbs from the test binary folder toward the drive root; Parent becomes null past
            // the root, which ends the loop and leads to the throw.
            for (DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); folder != null; folder = folder.Parent)
            {
                string script = Path.Combine(folder.FullName, "stubs", "RisDatabase", "RisDatabase.sql");
                if (File.Exists(script))
                {
                    return script;
                }
            }
            throw new FileNotFoundException("stubs/RisDatabase/RisDatabase.sql");
        }
    }

    /// <summary>
    /// The Mirovel source query (MirovelDataExtracter.CountSourceDocuments / GetSourceDocuments, on
    /// the connection that GetMirovelConnection makes from MirovelConfig.DbConfig with DatabaseType
    /// MySQL). The extraction task around it works on a DashboardViewModel, which holds WPF types.
    /// </summary>
    public class MirovelTests : IClassFixture<RisDatabaseFixture>
    {
        public MirovelTests(RisDatabaseFixture fixture)
        {
        }

        /// <summary>
        /// Copies server, port and credentials from the test settings but forces MySQL and
        /// UseCredentials. The single root path R1 starts with no dates. With no arguments DocPaths
        /// is empty, which the resume test uses to apply no folder filter.
        /// </summary>
        private static MirovelConfig Config(params MirovelConfig.DocPath[] docPaths)
        {
            DbConfig dbConfig = DIConfig.DIConfigInstance.DbConfig;
            return new MirovelConfig
            {
                DbConfig = new DbConfig { DataBaseType = DatabaseType.MySQL, ServerName = dbConfig.ServerName, Port = dbConfig.Port, UserName = dbConfig.UserName, Password = dbConfig.Password, UseCredentials = true },
                RootPaths = new List<RootPath> { new RootPath { Path = "R1" } },
                DocPaths = docPaths.ToList(),
            };
        }

        private static List<Document> Query(MirovelConfig config, RootPath rootPath, out int count)
        {
            // The count is taken before the list on the same open connection, and the using block
            // closes that connection once both have been read.
            using (var connection = MirovelDataExtracter.GetMirovelConnection(config.DbConfig))
            {
                DbAccess.OpenConnection(connection);
                count = MirovelDataExtracter.CountSourceDocuments(connection, config, rootPath);
                return MirovelDataExtracter.GetSourceDocuments(connection, config, rootPath);
            }
        }

        [Fact]
        public void SourceQuery_TakesTheRootPathDocumentsModifiedBetweenTheDates()
        {
            MirovelConfig config = Config(new MirovelConfig.DocPath { Value = "" });
            // As the extraction sets them: from ImportFromDate, to ImportToDate (a date takes its whole day).
            RootPath rootPath = config.RootPaths[0];
            rootPath.ImportFromDate = "2020-01-01";
            rootPath.ImportToDate = "2020-06-30";

            List<Document> documents = Query(config, rootPath, out int count);

            // Rows 1 and 2 are modified on 2020-03-01 and at 12:00 on 2020-06-30, so both fall
            // inside the window. Row 3 is modified in 2021 and row 4 belongs to R2, so neither is
            // returned.
            Assert.Equal(2, count);
            Assert.Equal(new[] { "1", "2" }, documents.Select(x => x.IdSource));
            Document first = documents[0];
            // The expected path joins the root path and the folder and ends with a backslash.
            // scan1.pdf is split into a name without the dot and an extension with it, and both
            // dates come back as yyyy-MM-dd HH:mm:ss text.
            Assert.Equal(new[] { "Report", "R1\\Reports\\2020\\", "scan1", ".pdf", "2020-02-01 08:00:00", "2020-03-01 10:00:00" },
                new[] { first.IdFilingCategory, first.Path, first.Name, first.Extension, first.CreationDate, first.ModificationDate });
        }

        [Fact]
        public void SourceQuery_ResumesFromTheDateReachedWithoutEndDate()
        {
            MirovelConfig config = Config();
            RootPath rootPath = config.RootPaths[0];
            // Row 2 is modified exactly at this instant and is still returned, so the start bound
            // is inclusive. Row 1 is earlier and drops out; row 3 is kept because no end date is
            // set.
            rootPath.ImportFromDate = "2020-06-30 12:00:00";

            Assert.Equal(new[] { "2", "3" }, Query(config, rootPath, out int count).Select(x => x.IdSource));
            Assert.Equal(2, count);
        }

        [Theory]
        [InlineData(null, new[] { "2", "3" })]
        [InlineData("true", new[] { "1", "2", "3" })]
        public void SourceQuery_DocPathMatchesWholeOrByItsStart(string startWith, string[] expected)
        {
            // With StartWith null only a folder equal to Reports matches, giving rows 2 and 3.
            // With "true" the value matches by prefix, so Reports\2020 of row 1 is included as
            // well. Row 4 stays out either way because of its root path.
            MirovelConfig config = Config(new MirovelConfig.DocPath { Value = "Reports", StartWith = startWith });

            Assert.Equal(expected, Query(config, config.RootPaths[0], out int count).Select(x => x.IdSource));
            Assert.Equal(expected.Length, count);
        }
    }
}
