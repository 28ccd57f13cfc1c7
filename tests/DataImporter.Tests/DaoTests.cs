/*
 * Checks DAO helpers that need no database: how Node derives an XPath and a lookup query from a
 * captured path, when FilterObject counts as empty, how PortalConfig keeps its API key encrypted
 * and copies itself with another key, and how Encryption behaves on a round trip and with the
 * wrong key. Key has to match the program's literal, because a key encrypted here is decrypted
 * inside PortalConfig.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using DataImporterDAO;
using DataImporterDAO.Utility;
using Xunit;

namespace DataImporterTests
{
    public class DaoTests
    {
        // The key literal the program uses for the portal API keys.
        private const string Key = "ENCRYPTION_KEY_PLACEHOLDER";

        [Theory]
        [InlineData("Text")]
        [InlineData("CDATA")]
        public void TextNodePathAndQuery(string type)
        {
            // Worked case: the leading #document is dropped and the last segment, the node's text
            // BANK1, becomes text() in Path. Query moves the value into a predicate on the parent
            // element, Account[Id/text()='BANK1']. Text and CDATA nodes give the same result.
            var node = new Node { Type = type, Text = "BANK1", Path = "#document/Change/Accounts/Account/Id/BANK1" };

            Assert.Equal("/Change/Accounts/Account/Id/text()", node.Path);
            Assert.Equal("/Change/Accounts/Account[Id/text()='BANK1']", node.Query);
        }

        [Fact]
        public void AttributeNodeQuery()
        {
            // For an attribute, Path keeps the value as its last segment, while Query turns @Id/42
            // into the predicate [@Id='42'] on item.
            var node = new Node { Type = "AttributText", Text = "42", Path = "#document/root/item/@Id/42" };

            Assert.Equal("/root/item/@Id/42", node.Path);
            Assert.Equal("/root/item[@Id='42']", node.Query);
        }

        [Fact]
        public void QueryFallsBackToPath()
        {
            // No '@' in an attribute path, and a text node right under the root.
            var attribute = new Node { Type = "AttributText", Text = "42", Path = "/root/item/42" };
            var text = new Node { Type = "Text", Text = "BANK1", Path = "/Id/BANK1" };
            // An element node gets an empty query.
            var element = new Node { Type = "Element", Text = "Id", Path = "/root/Id" };

            Assert.Equal("/root/item/42", attribute.Query);
            // With no parent above Id there is nowhere to put a predicate, so Query is the path
            // with the value replaced by text().
            Assert.Equal("/Id/text()", text.Query);
            Assert.Equal("", element.Query);
        }

        [Fact]
        public void FilterObjectIsNullOnlyWithoutAnyCriterion()
        {
            // Only the filter with no field set counts as empty; a date alone is already a
            // criterion.
            Assert.True(new FilterObject().IsNullFilterObject());
            // The history view always sends IdParent and Status "0": the filter is kept, so the
            // grid is limited to root documents.
            Assert.False(new FilterObject { IdParent = "0", Status = "0" }.IsNullFilterObject());
            Assert.False(new FilterObject { ImportDate = DateTime.Today }.IsNullFilterObject());
        }

        [Fact]
        public void PortalConfigByApiKeyUsesTheOtherKey()
        {
            var portalConfig = new PortalConfig { Address = "portal.local", Port = 8443, UseSSL = true };
            // SetApiKeyAndEncryptIt stores the key encrypted, while ApiKey still reads back the
            // plain key, as the last assert shows.
            portalConfig.SetApiKeyAndEncryptIt("main-key");
            // GetPortalConfigByApiKey expects the key in its saved form: encrypted with the
            // program's key and then Base64-encoded.
            string folderKey = Convert.ToBase64String(Encryption.Encrypt("folder-key", Key));

            PortalConfig folderConfig = portalConfig.GetPortalConfigByApiKey(folderKey);

            Assert.Equal("folder-key", folderConfig.ApiKey);
            Assert.Equal("portal.local", folderConfig.Address);
            Assert.Equal(8443, folderConfig.Port);
            // The copy gets the other key and keeps address and port; the original keeps its own
            // key.
            Assert.Equal("main-key", portalConfig.ApiKey);
        }

        [Fact]
        public void PortalConfigIsSavedWithTheKeyEncrypted()
        {
            var portalConfig = new PortalConfig { Address = "portal.local", Port = 80 };
            portalConfig.SetApiKeyAndEncryptIt("secret-api-key");
            var serializer = new XmlSerializer(typeof(PortalConfig));
            var xml = new StringWriter();

            // As DIConfig.Save does.
            portalConfig.GetAPIKeyDecrypted = false;
            serializer.Serialize(xml, portalConfig);
            portalConfig.GetAPIKeyDecrypted = true;
            var loaded = (PortalConfig)serializer.Deserialize(new StringReader(xml.ToString()));

            // The XML holds only the encrypted key and no element for the flag, yet deserializing
            // gives the plain key back through ApiKey.
            Assert.DoesNotContain("secret-api-key", xml.ToString());
            Assert.DoesNotContain("GetAPIKeyDecrypted", xml.ToString());
            Assert.Equal("secret-api-key", loaded.ApiKey);
        }

        [Fact]
        public void EncryptionRoundTrip()
        {
            string cipher = Convert.ToBase64String(Encryption.Encrypt("pässword 123", Key));

            // Encrypting the same text twice gives different ciphertexts, so comparisons must be
            // made on decrypted text, not on ciphertext.
            Assert.NotEqual(cipher, Convert.ToBase64String(Encryption.Encrypt("pässword 123", Key)));
            Assert.Equal("pässword 123", Encryption.Decrypt(cipher, Key));
        }

        [Fact]
        public void DecryptWithAnotherKeyDoesNotGiveThePlainText()
        {
            string cipher = Convert.ToBase64String(Encryption.Encrypt("pässword 123", Key));
            string result = null;

            Exception error = Record.Exception(() => result = Encryption.Decrypt(cipher, "another key"));

            // A wrong key may either throw or return other text; both outcomes pass.
            Assert.True(error != null || result != "pässword 123");
        }
    }
}
