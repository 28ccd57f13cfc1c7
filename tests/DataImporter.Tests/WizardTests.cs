/*
 * Saves configurations through the wizard's static MainScreenViewModel methods, then reads them
 * back through the DbAccess calls that the service and the wizard's edit mode use. Each test
 * builds its own configuration with a GUID name, and NewImport writes its import row on the
 * fixture's connection. The metadata-step tests work through static state instead of the database:
 * GlobalNodes.Instance, MetadataUCViewModel.xmlDocument and MetadataConfigurations, and
 * MainScreenViewModel's Configuration, WizardConfiguration and EditMode. As a result, a test's
 * outcome can depend on the state left by an earlier test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataImporterDAO;
using DataImporterDAO.Utility;
using DataImporterUI.ViewModels.Wizard;
using DICommon;
using MySql.Data.MySqlClient;
using Xunit;

namespace DataImporterTests
{
    /// <summary>
    /// The save of the configuration wizard (MainScreenViewModel.SaveConfiguration and
    /// AddImportFcAndMetadatas), read back as the service and the wizard's edit mode read it.
    /// The wizard makes the first import with Utility.AddImport, which returns a
    /// DataImporterDAO.Import (a WPF type), so the tests write that import row with plain SQL.
    /// </summary>
    [Collection("db")]
    public class WizardTests
    {
        /// <summary>
        /// The fixture owns this connection and closes it in its Dispose.
        /// </summary>
        private readonly MySqlConnection connection;

        public WizardTests(DbFixture fixture)
        {
            connection = fixture.Connection;
        }

        [Fact]
        public void SaveGeneric_ServiceReadsConfigurationAndEditReadsMapping()
        {
            var generic = new GenericConfig { UseSameName = false, FileXPath = "/Docs/Doc[Id/text()='1']/File/text()", FileXName = "1", FileExtension = DIEnum.FileExtension.CSV, CsvSeparator = ";", IsCsvWithHeader = true };
            generic.SharedFolders.Add(new SharedFolder { Value = @"C:\In", IncludeSubFolders = true, RemoteFolderSettings = new RemoteFolderParams() });
            // The settings object is stored as bytes in ByteArrayConfig, and reading by import id
            // gives it back typed as SerializedConfig.
            Configuration configuration = NewConfiguration(DIEnum.CONFIGTYPE_GENERIC, ObjectXMLSerializer<GenericConfig>.ObjectToByteArray(generic));
            // Document type 12 is expected back as the first item of the tuple checked below.
            var mapping = new MappingConfiguration { IdPortalDocType = 12 };
            // Portal index ids are given as strings ("34", "35") and are expected back as the
            // integers 34 and 35.
            mapping.ModelListIndex.Add(new ModelMetadata("Client", "/Docs/Doc/Client/text()", null) { PortalIndex = new PortalIndex("34", "Customer", true) });
            mapping.ModelListIndex.Add(new ModelMetadata("Date", "/Docs/Doc/Date/text()", new MetadataSetting { Type = DIEnum.MetadataTypeEnum.DATE, DateFormat = "dd/MM/yyyy" }) { PortalIndex = new PortalIndex("35") });

            // A null second argument means the name is not this configuration's own stored name.
            // On success ConfigID is set, and the next lines use it.
            Assert.True(MainScreenViewModel.SaveConfiguration(configuration, null));
            // The import row must exist before AddImportFcAndMetadatas, which attaches the filing
            // categories and metadata to this import id.
            int importId = NewImport(configuration.ConfigID);
            MainScreenViewModel.AddImportFcAndMetadatas(configuration.ConfigType, importId, mapping);

            Configuration read = DbAccess.GetConfigurationByImportID(importId);
            var readGeneric = Assert.IsType<GenericConfig>(read.SerializedConfig);
            // Comparing tuples checks the name, XPath, the single shared folder and the extension
            // in one assertion.
            Assert.Equal((configuration.ConfigName, generic.FileXPath, @"C:\In", DIEnum.FileExtension.CSV), (read.ConfigName, readGeneric.FileXPath, readGeneric.SharedFolders.Single().Value, readGeneric.FileExtension));
            // The extracter's source category holds the model metadata with their XPaths.
            int sourceFc = DbAccess.GetsourceFilingCategory(importId, connection).Id;
            // Only metadata in the source category is kept, and the XPaths must come back in the
            // order the model metadata were added.
            Assert.Equal(new[] { "/Docs/Doc/Client/text()", "/Docs/Doc/Date/text()" }, DbAccess.GetAllMetadatas(importId, connection).Where(m => m.FilingCategoryId == sourceFc).Select(m => m.MetadataXPath));

            // Edit mode reads the document type, the metadata and their portal indexes back.
            Assert.Equal(Tuple.Create(12, importId), DbAccess.GetFilingCategoryPortalId_ImportId(configuration.ConfigID));
            List<Metadata> metadatas = DbAccess.GetConfigurationMetadatas(configuration.ConfigID);
            // The order Client then Date is asserted here, so metadatas[1] below is the Date
            // entry.
            Assert.Equal(new[] { "Client", "Date" }, metadatas.Select(m => m.IdDMS));
            Assert.Equal(new[] { 34, 35 }, metadatas.Select(m => DbAccess.GetMetadataPortalId(m.Id)));
            Assert.Equal(("dd/MM/yyyy", DIEnum.MetadataTypeEnum.DATE), (metadatas[1].MetadataSettings.DateFormat, metadatas[1].MetadataSettings.Type));
        }

        [Fact]
        public void SaveUpload_ServiceReadsConfigurationAndSourceCategory()
        {
            var upload = new UploadConfig { PortalFolder = "/Invoices", PortalFolderId = "7" };
            upload.SharedFolder.Value = @"\\server\scans";
            upload.SharedFolder.UseRemoteFolder = true;
            // The password is stored Base64-encoded and encrypted, and it is decrypted with the
            // same key further down.
            upload.SharedFolder.RemoteFolderSettings = new RemoteFolderParams { Login = "scan", Password = Convert.ToBase64String(Encryption.Encrypt("secret", "<encryption-key>")) };
            upload.AutomaticUpload = new AutomaticUploadConfig { FrequencyType = "Minutes", FrequencyValue = 15, IsEnabled = true };
            Configuration configuration = NewConfiguration(DIEnum.CONFIGTYPE_UPLOAD, ObjectXMLSerializer<UploadConfig>.ObjectToByteArray(upload));

            Assert.True(MainScreenViewModel.SaveConfiguration(configuration, null));
            int importId = NewImport(configuration.ConfigID);
            // An upload has no mapping, so null is passed. The source filing category is still
            // expected to exist.
            MainScreenViewModel.AddImportFcAndMetadatas(configuration.ConfigType, importId, null);

            var read = Assert.IsType<UploadConfig>(DbAccess.GetConfigurationByImportID(importId).SerializedConfig);
            Assert.Equal(("7", @"\\server\scans", 15, true), (read.PortalFolderId, read.SharedFolder.Value, read.AutomaticUpload.FrequencyValue, read.AutomaticUpload.IsEnabled));
            Assert.Equal("secret", Encryption.Decrypt(read.SharedFolder.RemoteFolderSettings.Password, "<encryption-key>"));
            Assert.NotNull(DbAccess.GetsourceFilingCategory(importId, connection));
        }

        [Fact]
        public void SaveConfiguration_NameOfAnotherConfiguration_RefusedUnlessItIsItsOwn()
        {
            Configuration first = NewConfiguration(DIEnum.CONFIGTYPE_DOWNLOAD, ObjectXMLSerializer<DownloadConfig>.ObjectToByteArray(new DownloadConfig()));
            Assert.True(MainScreenViewModel.SaveConfiguration(first, null));

            // The same settings and the same name as the first configuration, but with no ConfigID
            // yet.
            Configuration second = NewConfiguration(DIEnum.CONFIGTYPE_DOWNLOAD, first.ByteArrayConfig);
            second.ConfigName = first.ConfigName;
            Assert.False(MainScreenViewModel.SaveConfiguration(second, null));
            // ConfigID left at 0 shows that no row was written for the refused configuration.
            Assert.Equal(0, second.ConfigID);

            // Edit mode: keeping its own name updates the stored row.
            first.ByteArrayConfig = ObjectXMLSerializer<DownloadConfig>.ObjectToByteArray(new DownloadConfig { PortalFolder = "/Out" });
            // Passing the configuration's current name as its own lets the same name through, and
            // the stored row is updated instead of refused.
            Assert.True(MainScreenViewModel.SaveConfiguration(first, first.ConfigName));
            var read = ObjectXMLSerializer<DownloadConfig>.Deserialize(DbAccess.GetConfigurationById(first.ConfigID).ByteArrayConfig);
            Assert.Equal("/Out", read.PortalFolder);
        }

        [Fact]
        public void MetadataStep_IdentifierAndValue_GiveTheXPathOfTheValueInItsRecord()
        {
            string file = System.IO.Path.GetTempFileName();
            // Two Doc records: the first has Client and Date fields, the second only Date. Fields
            // differ only by their Name attribute, so a value's XPath has to select on that
            // attribute.
            System.IO.File.WriteAllText(file, "<Docs><Doc><Field Name=\"Client\" Value=\"ACME\"/><Field Name=\"Date\" Value=\"02/01/2024\"/><File>C:\\a.pdf</File></Doc>"
                + "<Doc><Field Name=\"Date\" Value=\"03/01/2024\"/><File>C:\\b.pdf</File></Doc></Docs>");
            var metadataStep = new MetadataUCViewModel { XmlPath = file };
            // Parsing fills the node collection and the static xmlDocument that the following
            // lines read.
            metadataStep.ParseXmlFile();

            // The identifier is the node whose text is "Date", and its valid nodes are the
            // candidate values. 02/01/2024 is the first record's value.
            var date = new MetadataConfiguration { SelectedIdentifier = GlobalNodes.Instance.NodesCollection.First(n => n.Text == "Date") };
            date.SelectedValue = date.ValidNodesCollection.Single(n => n.Text == "02/01/2024");
            var path = new MetadataConfiguration { SelectedIdentifier = GlobalNodes.Instance.NodesCollection.First(n => n.Text == "File") };
            // Single requires exactly one candidate value for the File identifier.
            path.SelectedValue = path.ValidNodesCollection.Single();

            // For an attribute-keyed field the XPath adds a [@Name='Date'] predicate and ends at
            // @Value; for a plain element it ends at text().
            Assert.Equal("/Docs/Doc/Field[@Name='Date']/@Value", date.MetatadataXPath);
            Assert.Equal("/Docs/Doc/File/text()", path.MetatadataXPath);
            // Read per document as GenericDataExtracter does: relative to the common record path.
            string record = DICommon.Helper.Utility.GetCommonStartingXPath(new[] { "/Docs/Doc/Field/@Value", path.MetatadataXPath });
            var second = MetadataUCViewModel.xmlDocument.SelectNodes(record)[1];
            // The second record, index 1, has no Client field but still yields its own Date,
            // 03/01/2024, and its own file, C:\b.pdf.
            Assert.Equal(("03/01/2024", @"C:\b.pdf"), (second.SelectSingleNode(date.MetatadataXPath.Replace(record + "/", "")).Value, second.SelectSingleNode(path.MetatadataXPath.Replace(record + "/", "")).Value));
            Assert.Single(MetadataUCViewModel.MetadataConfigurations);
            System.IO.File.Delete(file);
        }

        [Fact]
        public void MetadataStep_EditMode_RestoresTheStoredMetadataFromTheStoredFile()
        {
            var setting = new MetadataSetting { Type = DIEnum.MetadataTypeEnum.DATE, DateFormat = "dd/MM/yyyy" };
            // In edit mode the stored file bytes stand in for a file on disk. Its Name/Value pairs
            // give the identifier "Date" and the value 02/01/2024.
            MainScreenViewModel.Configuration = new Configuration { ConfigID = 1, FileData = System.Text.Encoding.UTF8.GetBytes("<Docs><Doc><Name>Date</Name><Value>02/01/2024</Value></Doc></Docs>") };
            MainScreenViewModel.WizardConfiguration = new WizardConfiguration { Metadatas = new List<Metadata> { new Metadata { IdDMS = "Date", MetadataXPath = "/Docs/Doc[Name/text()='Date']/Value/text()", MetadataSettings = setting } } };
            MainScreenViewModel.EditMode = true;
            try
            {
                // No new file: the file stored with the configuration is parsed.
                new MetadataUCViewModel { XmlPath = string.Empty }.ParseXmlFile();
            }
            finally
            {
                // EditMode is static, so it is switched back even if parsing throws.
                MainScreenViewModel.EditMode = false;
            }

            MetadataConfiguration restored = Assert.Single(MetadataUCViewModel.MetadataConfigurations);
            // The identifier and the value are found again in the stored file, and the stored
            // XPath is kept as written.
            Assert.Equal(("Date", "02/01/2024", "/Docs/Doc[Name/text()='Date']/Value/text()"), (restored.SelectedIdentifier.Text, restored.SelectedValue.Text, restored.MetatadataXPath));
            // Assert.Same requires the very MetadataSetting instance that was stored, not a copy
            // of it.
            Assert.Same(setting, restored.MetadataSetting);
        }

        [Fact]
        public void MappingStep_SameMetadataWithoutFormats_IsEqual()
        {
            var metadata = new ModelMetadata("Client", "/Docs/Doc/Client/text()", null) { PortalIndex = new PortalIndex("34") };
            // A metadata with null settings must compare equal to itself.
            Assert.True(metadata.IsEqual(metadata));
        }

        private static Configuration NewConfiguration(int type, byte[] serializedConfig)
        {
            // A GUID in the name keeps it unique, since SaveConfiguration refuses a name another
            // configuration already uses.
            return new Configuration { ConfigName = "Wizard " + Guid.NewGuid(), ConfigType = type, ByteArrayConfig = serializedConfig };
        }

        private int NewImport(int configId)
        {
            // Imp_Status is left out, so the column's default applies. The import is linked only
            // to its configuration.
            using (var command = new MySqlCommand("INSERT INTO import (Imp_Name, Configuration_Config_Id) VALUES ('Import', @configId); SELECT LAST_INSERT_ID()", connection))
            {
                command.Parameters.AddWithValue("@configId", configId);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }
}
