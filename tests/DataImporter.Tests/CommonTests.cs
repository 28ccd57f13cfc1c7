/*
 * Exercises the shared helpers as the programs call them: a configuration is saved and read back
 * through the shared instance, CSV files are turned into XML, file checksums are compared, and a
 * file added to a portal folder is listed to a CSV page and parsed back. Each file-based test
 * writes into its own new folder from NewTempFolder, so no two tests share a file. The tests that
 * touch DIConfig or the portal call TestEnvironment.Init first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using DataImporterDAO;
using DICommon;
using DICommon.DMS;
using Xunit;

namespace DataImporterTests
{
    /// <summary>
    /// DIConfig, DIUtility and the portal listing, as the programs call them. In the "db"
    /// collection because saving DIConfig reloads the shared configuration and drops the shared
    /// connection.
    /// </summary>
    [Collection("db")]
    public class CommonTests
    {
        /// <summary>
        /// The Guid in "N" format is 32 hex digits without dashes, so every call gives a distinct
        /// folder name under the system temp path.
        /// </summary>
        private static string NewTempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "DICommonTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void DIConfig_SavedThenLoaded_KeepsValuesAndAppliesLoadRules()
        {
            TestEnvironment.Init();
            DIConfig config = ObjectXMLSerializer<DIConfig>.Load(DIConst.ConfigFile);
            string serverName = config.DbConfig.ServerName;
            // These values are chosen to hit the load rules: 3 days must survive, while 120
            // messages, 0 parallel tasks and an empty ignore list come back changed.
            config.NbDaysKeepDocs = 3;
            config.MaxDIMessages = 120;
            config.MaxParallelTasks = 0;
            config.IgnoreFileMatchRegex = new List<string>();

            config.Save();
            // Save reloads the shared configuration, so DIConfigInstance read afterwards is a
            // fresh object built from the file, not the instance just saved.
            DIConfig loaded = DIConfig.DIConfigInstance;

            Assert.NotSame(config, loaded);
            Assert.Equal(3, loaded.NbDaysKeepDocs);
            Assert.Equal(serverName, loaded.DbConfig.ServerName);
            // Worked values: 120 messages reads back as 50, 0 parallel tasks as 1, and the empty
            // list as the single default pattern.
            Assert.Equal(50, loaded.MaxDIMessages);
            Assert.Equal(1, loaded.MaxParallelTasks);
            Assert.Equal(new[] { "^(\\.|\\~)" }, loaded.IgnoreFileMatchRegex);
        }

        [Fact]
        public void ConvertCsvtoXml_WithHeader_NamesColumnsFromTheCleanedHeader()
        {
            string csv = Path.Combine(NewTempFolder(), "metadata.csv");
            // The header holds a space, a degree sign and a leading digit. The first row quotes a
            // field that contains the separator, a blank line follows, and the last row escapes
            // quotes by doubling them.
            File.WriteAllText(csv, "File path;Invoice n°;2nd\r\nC:\\a.pdf;\"12;5\";x\r\n\r\nC:\\b.pdf;\"say \"\"hi\"\"\";y\r\n", Encoding.UTF8);

            XmlDocument xml = DIUtility.ConvertCsvtoXml(csv, ';', true);

            XmlNodeList nodes = xml.SelectNodes("/Root/Node");
            // Two nodes, not three: the blank line yields no row. Header cleaning maps "File path"
            // to File_path, "Invoice n°" to Invoice_n_ and "2nd" to _2nd, so each name is a valid
            // XML element.
            Assert.Equal(2, nodes.Count);
            Assert.Equal("C:\\a.pdf", nodes[0].SelectSingleNode("File_path").InnerText);
            // Quoting keeps "12;5" as one value instead of splitting it at the separator.
            Assert.Equal("12;5", nodes[0].SelectSingleNode("Invoice_n_").InnerText);
            Assert.Equal("x", nodes[0].SelectSingleNode("_2nd").InnerText);
            // Doubled quotes inside a quoted field read back as one quote each.
            Assert.Equal("say \"hi\"", nodes[1].SelectSingleNode("Invoice_n_").InnerText);
        }

        [Fact]
        public void ConvertCsvtoXml_WithoutHeader_NumbersTheColumns()
        {
            string csv = Path.Combine(NewTempFolder(), "metadata.csv");
            File.WriteAllText(csv, "C:\\a.pdf,12\r\n");

            XmlDocument xml = DIUtility.ConvertCsvtoXml(csv, ',', false);

            // Without a header the columns are named column_1, column_2 and so on, counting from
            // 1.
            Assert.Equal("C:\\a.pdf", xml.SelectSingleNode("/Root/Node/column_1").InnerText);
            Assert.Equal("12", xml.SelectSingleNode("/Root/Node/column_2").InnerText);
        }

        [Fact]
        public void Checksums_AreLowerCaseHex()
        {
            string folder = NewTempFolder();
            string empty = Path.Combine(folder, "empty.txt");
            File.WriteAllBytes(empty, new byte[0]);
            string abc = Path.Combine(folder, "abc.txt");
            File.WriteAllText(abc, "abc");

            // An empty file must give the constant the program keeps for empty files.
            Assert.Equal(DIConst.EmptyfileChecksum, DIUtility.CalculateChecksumMd5(false, empty));
            // With a null third argument CalculateChecksum gives a fixed lowercase hex digest for
            // the three bytes of "abc".
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", DIUtility.CalculateChecksum(false, abc, null));
            // Hashing the file and hashing the same bytes in memory give the same string, so both
            // methods share one output format.
            Assert.Equal(DIUtility.CalculateChecksumMd5(false, abc), DIUtility.GetMd5HashFromByte(Encoding.ASCII.GetBytes("abc")));
        }

        [Fact]
        public void ImportDmsData_ReadsThePortalListingPage()
        {
            TestEnvironment.Init();
            string folder = NewTempFolder();
            // The semicolon in the file name checks that the listing page keeps it inside the path
            // column.
            string file = Path.Combine(folder, "a;b.pdf");
            File.WriteAllText(file, "content");
            var diConfig = new DIConfig
            {
                PortalConfig = new PortalConfig { Address = "listing-" + Guid.NewGuid().ToString("N"), Port = 443, Login = "user", Password = "secret" }
            };

            // The portal id returned here and the md5 given back through the out argument are what
            // the listing must report for this file.
            int idPortal = DMSHelper.AddDocumentToPortalFolder(diConfig, file, "/Invoices/2024", new Document { Name = "a;b", Extension = ".pdf" }, false, null, out string md5, null);
            string page = Path.Combine(folder, "page1.csv");
            // The listing of folder "1" is written to page1.csv; the return value is the number of
            // pages, expected 1 for a single file.
            int pageCount = DMSHelper.GetDmsDataForFolder(diConfig, "1", "True", page, "", "1", "5000");
            List<PortalDocument> documents = DIUtility.ImportDmsData(page, null).ToList();

            Assert.Equal(1, pageCount);
            PortalDocument document = Assert.Single(documents);
            Assert.Equal(idPortal, document.Id);
            Assert.Equal(md5, document.Checksum);
            // The path is the target folder plus name and extension, semicolon included.
            Assert.Equal("/Invoices/2024/a;b.pdf", document.Path);
        }
    }
}
