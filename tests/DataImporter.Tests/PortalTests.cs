/*
 * Drives DMSHelper against a stub portal that stores each portal's data in a folder named after
 * the address and port. Each test gets a new portal address from NewPortal, which records that
 * folder, and a temporary folder of its own for input and output files; Dispose deletes both.
 * WithApiKey logs in once with the password and builds the DIConfig that most calls use, carrying
 * only the encrypted key. Listing has GetDmsDataForFolder write a semicolon-separated file, skips
 * its header line and splits each row into at most four fields. Field 0 holds the id, field 1 the
 * MD5 and field 3 the path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataImporterDAO;
using DICommon;
using DICommon.DMS;
using DICommon.Resources;
using SyviRioApi.WSRestV2Response.DocumentTypes;
using Xunit;
using static DataImporterDAO.DIEnum;

namespace DataImporterTests
{
    /// <summary>
    /// The portal replacement (stubs/SyviRioApi) as DMSHelper calls it. Each test uses a portal
    /// address of its own, so each starts from an empty portal.
    /// </summary>
    public class PortalTests : IDisposable
    {
        /// <summary>
        /// This location has to match the folder where the stub writes, because Dispose deletes
        /// each portal folder from here and one test reads the portal's queue subfolder directly.
        /// </summary>
        private static readonly string PortalsFolder = Environment.GetEnvironmentVariable("SYVIRIO_PORTAL_DIR") ?? Path.Combine(Path.GetTempPath(), "syvirio-portal");
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder with a
        /// fresh GUID.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "PortalTests-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> portals = new List<string>();

        public PortalTests()
        {
            TestEnvironment.Init();
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The Exists filter skips portals that never wrote anything. The recursive delete
            // removes the files the tests and the stub created.
            foreach (string path in portals.Append(folder).Where(Directory.Exists))
                Directory.Delete(path, true);
        }

        private PortalConfig NewPortal()
        {
            // The folder name recorded below is the address plus "_8443", so it depends on this
            // port; changing one means changing the other.
            var portal = new PortalConfig { Address = "portal-" + Guid.NewGuid().ToString("N"), Port = 8443, Login = "user", Password = "secret" };
            portals.Add(Path.Combine(PortalsFolder, portal.Address + "_8443"));
            return portal;
        }

        /// <summary>A DIConfig as the service has it: the API key, no password.</summary>
        private static DIConfig WithApiKey(PortalConfig portal)
        {
            // The first login with the password yields the key. The clone clears the password and
            // stores the key encrypted, so every later call made through the returned config
            // authenticates by key alone.
            string key = DMSHelper.GetApiKey(portal, null);
            var withKey = (PortalConfig)portal.Clone();
            withKey.Password = string.Empty;
            withKey.SetApiKeyAndEncryptIt(key);
            return new DIConfig { PortalConfig = withKey };
        }

        private string NewFile(string name, string content)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// The parameters are strings in the form DMSHelper takes them. By default the listing is
        /// recursive and page 1 holds up to 5000 items. The split limit of four keeps a path that
        /// contains ';' whole in its last field.
        /// </summary>
        private static List<string[]> Listing(DIConfig diConfig, string folderId, string output, string date = "", string recursive = "True", string page = "1", string itemsPerPage = "5000")
        {
            DMSHelper.GetDmsDataForFolder(diConfig, folderId, recursive, output, date, page, itemsPerPage);
            return File.ReadAllLines(output).Skip(1).Select(l => l.Split(new[] { ';' }, 4)).ToList();
        }

        [Fact]
        public void GetApiKey_CreatesTheKeyOnceAndValidateApiKeyAcceptsIt()
        {
            PortalConfig portal = NewPortal();

            string key = DMSHelper.GetApiKey(portal, null);

            Assert.False(string.IsNullOrEmpty(key));
            // A second login on the same portal returns the same key, so the key is created only
            // once per portal.
            Assert.Equal(key, DMSHelper.GetApiKey(portal, null));
            DIConfig diConfig = WithApiKey(portal);
            DMSHelper.ValidateApiKey(diConfig);
            Assert.Equal("user", DMSHelper.GetUserName(diConfig.PortalConfig, null));
            Assert.Equal("6.11.4", DMSHelper.GetDmsVersion(diConfig));
        }

        [Fact]
        public void WrongPasswordOrUnknownApiKey_IsRefusedWithThePortalsMessage()
        {
            PortalConfig portal = NewPortal();
            DIConfig diConfig = WithApiKey(portal);
            PortalConfig wrongPassword = (PortalConfig)portal.Clone();
            wrongPassword.Password = "other";
            // The portal already holds a real key from WithApiKey, but this config now carries a
            // key the portal does not know.
            diConfig.PortalConfig.SetApiKeyAndEncryptIt("unknown-key");

            Exception badLogin = Assert.Throws<Exception>(() => DMSHelper.GetApiKey(wrongPassword, null));
            Exception badKey = Assert.Throws<Exception>(() => DMSHelper.ValidateApiKey(diConfig));

            Assert.Equal(Resource.DataImporter_RestMethods_Authenticate_Error_IncorrectPassword, badLogin.Message);
            Assert.Equal(Resource.DataImporter_DmsHelper_BAD_API_KEY, badKey.Message);
            // With a refused key the version query returns 1.0.0 instead of throwing, unlike the
            // valid-key case that returns 6.11.4.
            Assert.Equal("1.0.0", DMSHelper.GetDmsVersion(diConfig));
        }

        [Fact]
        public void ValidateApiKey_WithoutKey_SaysTheKeyIsEmpty()
        {
            var diConfig = new DIConfig { PortalConfig = NewPortal() };

            Exception empty = Assert.Throws<Exception>(() => DMSHelper.ValidateApiKey(diConfig));

            Assert.Equal(Resource.DataImporter_EmptyApiKey, empty.Message);
        }

        [Fact]
        public void AddDocumentType_WithFields_IsListedWhenItsRuleIsActive()
        {
            DIConfig diConfig = WithApiKey(NewPortal());

            // The type's grammar files its documents under /Clients/<Client>, named after the
            // Client value. Rule "1" marks the type active, and the "Inactive" type below gets
            // "0".
            var added = (DocumentTypeObject)DMSHelper.AddDocumentType(diConfig, "Invoice", new Grammar { name = "<Client>", tree = "idFolder<1>/Clients/<Client>" }, "1");
            DMSHelper.AddDocumentTypeMetadata(diConfig, "Client", DMSType.SimpleText, added.id);
            DMSHelper.AddDocumentTypeMetadata(diConfig, "Kind", DMSType.ListOfValues, added.id);
            DMSHelper.AddDocumentType(diConfig, "Inactive", new Grammar(), "0");

            var types = Assert.IsType<List<DocumentType>>(DMSHelper.GetDocumentTypes(diConfig));
            DocumentTypeObject listed = types.Single(t => t.type.name == "Invoice").type;
            Assert.Equal(added.id, listed.id);
            // The object returned at creation keeps no metadata, even though the listing read
            // afterwards shows both fields in the order they were added.
            Assert.Empty(added.metadatas);
            Assert.Equal(new[] { "Client", "Kind" }, listed.metadatas.Select(m => m.metadata.name));
            Assert.Null(listed.metadatas[0].metadata.list);
            // Only the ListOfValues field comes back with a list; the SimpleText field's list
            // stays null.
            Assert.NotNull(listed.metadatas[1].metadata.list);
            Assert.DoesNotContain(types, t => t.type.name == "Inactive");
        }

        [Fact]
        public void AddDocument_IsFiledByItsTypeAndReadBackWithMetadataAndContent()
        {
            DIConfig diConfig = WithApiKey(NewPortal());
            var type = (DocumentTypeObject)DMSHelper.AddDocumentType(diConfig, "Invoice", new Grammar { name = "<Client>", tree = "idFolder<1>/Clients/<Client>" }, "1");
            DMSHelper.AddDocumentTypeMetadata(diConfig, "Client", DMSType.SimpleText, type.id);
            // The Client field's id is read from the listing, because the object returned by
            // AddDocumentType has no metadata.
            string clientId = ((List<DocumentType>)DMSHelper.GetDocumentTypes(diConfig)).Single(t => t.type.id == type.id).type.metadatas[0].metadata.id;
            string file = NewFile("scan.pdf", "invoice content");

            int id = DMSHelper.AddDocument(diConfig, file, new List<DocumentMetadata> { new DocumentMetadata { MetaIdPortal = clientId, MetaValue = "Acme" } }, new Document { IdFilingCategory = type.id }, false, null, null);
            var metadatas = DMSHelper.GetMetadataList(id.ToString(), diConfig, out string typeId);
            string copy = Path.Combine(folder, "out", "copy.pdf");
            DMSHelper.DownloadDocumentInLocal(id.ToString(), diConfig, copy, Path.GetDirectoryName(copy));

            Assert.Equal(type.id, typeId);
            Assert.Equal("Acme", metadatas.Single(m => m.idMetadata == clientId).value);
            Assert.Equal("invoice content", File.ReadAllText(copy));
            // The grammar turns Client = Acme into folder /Clients/Acme and file name Acme, and
            // the .pdf extension comes from the uploaded file.
            Assert.Equal("/Clients/Acme/Acme.pdf", Listing(diConfig, "1", Path.Combine(folder, "list.csv")).Single()[3]);
            Exception missing = Assert.Throws<Exception>(() => DMSHelper.DownloadDocumentInLocal("999999", diConfig, copy, null));
            Assert.Equal(Resource.DataImporter_DmsHelper_Error_DOCUMENT_NOTFOUND, missing.Message);
        }

        [Fact]
        public void ChunkedUpload_OfAFileLargerThanTheChunk_IsStoredWhole()
        {
            DIConfig diConfig = WithApiKey(NewPortal());
            // 2500 bytes sent in 1000-byte chunks make three calls of 1000, 1000 and 500 bytes.
            byte[] content = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();
            string file = Path.Combine(folder, "big.bin");
            File.WriteAllBytes(file, content);
            var document = new Document { Name = "big", Extension = ".bin" };

            for (int offset = 0; offset < content.Length; offset += 1000)
            {
                // Each answer carries the upload id and the next offset, and the loop feeds them
                // into the following call. After the third chunk the offset is "2500".
                string answer = DMSHelper.UploadChunk(diConfig, content.Skip(offset).Take(1000).ToArray(), document.UploadId, document.Offset, file, out string error);
                Assert.Equal(string.Empty, error);
                ChunkResponse chunk = Newtonsoft.Json.JsonConvert.DeserializeObject<ChunkResponse>(answer);
                document.UploadId = chunk.uploadId;
                document.Offset = chunk.offset;
            }
            // This chunk claims offset 0 after 2500 bytes are stored, so the portal reports an
            // error. The content checked below is still the original 2500 bytes.
            DMSHelper.UploadChunk(diConfig, new byte[10], document.UploadId, "0", file, out string wrongOffset);
            // The upload id turns the chunks already sent into one document in /Uploads. Its file
            // name comes from Name plus Extension, and its MD5 comes back through the out
            // parameter.
            int id = DMSHelper.AddDocumentToPortalFolder(diConfig, file, "/Uploads", document, false, null, out string md5, document.UploadId);
            string copy = Path.Combine(folder, "copy.bin");
            DMSHelper.DownloadDocumentInLocal(id.ToString(), diConfig, copy, null);

            Assert.Equal("2500", document.Offset);
            Assert.NotEmpty(wrongOffset);
            Assert.Equal(content, File.ReadAllBytes(copy));
            Assert.Equal(new[] { id.ToString(), md5, "2", "/Uploads/big.bin" }, Listing(diConfig, "1", Path.Combine(folder, "list.csv")).Single());
        }

        [Fact]
        public void FolderListing_PagesFollowsSubFoldersOnRequestAndFiltersByDate()
        {
            DIConfig diConfig = WithApiKey(NewPortal());
            int first = DMSHelper.AddDocumentToPortalFolder(diConfig, NewFile("a.txt", "a"), "/Top", new Document { Name = "a" }, false, null, out _, null);
            DMSHelper.AddDocumentToPortalFolder(diConfig, NewFile("b.txt", "b"), "/Top/Sub", new Document { Name = "b" }, false, null, out _, null);
            // The threshold is set one second ahead and the thread then sleeps 2.1 seconds, so a
            // and b are stored before the threshold and c after it, with a margin on both sides.
            string since = DateTime.UtcNow.AddSeconds(1).ToString(DIConst.PortalDateFormat);
            System.Threading.Thread.Sleep(2100);
            int third = DMSHelper.AddDocumentToPortalFolder(diConfig, NewFile("c.txt", "c"), "/Top/Sub", new Document { Name = "c" }, false, null, out _, null);
            // The folder for /Top is the only subfolder of the root folder "1".
            string top = DMSHelper.GetFoldersFromParentFolder(diConfig, "1").Single().folder.idFolder;
            string output = Path.Combine(folder, "page.csv");

            Assert.Equal(2, DMSHelper.GetDmsDataForFolder(diConfig, top, "True", output, "", "1", "1"));
            // With two items per page the second page holds only c, which comes after a and b.
            Assert.Equal(new[] { third.ToString() }, Listing(diConfig, top, output, page: "2", itemsPerPage: "2").Select(c => c[0]));
            // Without recursion only a, which sits directly in /Top, is listed.
            Assert.Equal(new[] { first.ToString() }, Listing(diConfig, top, output, recursive: "False").Select(c => c[0]));
            Assert.Equal(new[] { "/Top/Sub/c.txt" }, Listing(diConfig, top, output, date: since).Select(c => c[3]));
            Assert.Equal("Sub", DMSHelper.GetFoldersFromParentFolder(diConfig, top).Single().folder.name);
            Exception missing = Assert.Throws<Exception>(() => DMSHelper.GetDmsDataForFolder(diConfig, "999999", "True", output, "", "1", "2"));
            Assert.Equal(Resource.DataImporter_DmsHelper_Error_FOLDER_NOTFOUND, missing.Message);
        }

        [Fact]
        public void UpdateDocumentMetadata_SamePortalIdTwice_KeepsTheFirstValue()
        {
            DIConfig diConfig = WithApiKey(NewPortal());
            int id = DMSHelper.AddDocumentToFolder(diConfig, NewFile("m.txt", "m"), "m.txt", "1", new Document(), false, null);

            // Both entries target portal id 7, and the test expects the portal to keep the first
            // value, "x".
            DMSHelper.UpdateDocumentMetadata(diConfig, id.ToString(), new List<DocumentMetadata> { new DocumentMetadata { MetaIdPortal = "7", MetaValue = "x" }, new DocumentMetadata { MetaIdPortal = "7", MetaValue = "y" } });

            Assert.Equal("x", DMSHelper.GetMetadataList(id.ToString(), diConfig, out _).Single(m => m.idMetadata == "7").value);
        }

        [Fact]
        public void NewVersionMetadataCommentAndQueue_ChangeTheStoredDocument()
        {
            PortalConfig portal = NewPortal();
            DIConfig diConfig = WithApiKey(portal);
            int id = DMSHelper.AddDocumentToFolder(diConfig, NewFile("v1.txt", "one"), "report.txt", "1", new Document(), false, null);
            string readBack = Path.Combine(folder, "v.txt");

            DMSHelper.AddVersion(diConfig, NewFile("v2.txt", "two"), id.ToString(), false, null);
            DMSHelper.UpdateDocumentMetadata(diConfig, id.ToString(), new List<DocumentMetadata> { new DocumentMetadata { MetaIdPortal = "7", MetaValue = "x" } });
            DMSHelper.AddComment(diConfig, id.ToString(), "checked");
            DMSHelper.DownloadDocumentInLocal(id.ToString(), diConfig, readBack, null);
            string queued = NewFile("queued.pdf", "to process");
            // Turning decryption off makes ApiKey return the stored encrypted form, which
            // AddDocumentToQueue takes. Turning it back on keeps the later calls on the decrypted
            // key.
            diConfig.PortalConfig.GetAPIKeyDecrypted = false;
            string encryptedKey = diConfig.PortalConfig.ApiKey;
            diConfig.PortalConfig.GetAPIKeyDecrypted = true;
            DMSHelper.AddDocumentToQueue(diConfig, encryptedKey, queued, 1);

            Assert.Equal("two", File.ReadAllText(readBack));
            Assert.Equal("x", DMSHelper.GetMetadataList(id.ToString(), diConfig, out _).Single(m => m.idMetadata == "7").value);
            // The MD5 listed for the document equals the checksum of the downloaded file, which is
            // the content of the newer version.
            Assert.Equal(DIUtility.CalculateChecksumMd5(false, readBack), Listing(diConfig, "1", Path.Combine(folder, "list.csv")).Single()[1]);
            // Only one portal exists in this test, and the queued file appears unchanged in that
            // portal's queue subfolder.
            Assert.Equal("to process", File.ReadAllText(Directory.GetFiles(Path.Combine(portals.Single(), "queue")).Single()));
            Exception missing = Assert.Throws<Exception>(() => DMSHelper.AddDocumentToFolder(diConfig, queued, "x.pdf", "999999", new Document(), false, null));
            Assert.Equal(Resource.DataImporter_DmsHelper_Error_FOLDER_NOTFOUND, missing.Message);
        }
    }
}
