using System;
using System.Xml.Serialization;
using DataImporterDAO.Utility;

namespace DataImporterDAO
{
    /// <summary>
    /// Portal connection settings, serialised inside DataImporter.config. The API key is kept
    /// encrypted; while GetAPIKeyDecrypted is true (the default) ApiKey reads back the plain key,
    /// and DIConfig.Save sets it false while writing so the file holds the encrypted key.
    /// </summary>
    public class PortalConfig : ICloneable
    {
        private const string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

        public string Address { get; set; }
        // 0 means not entered
        public int Port { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public bool UseSSL { get; set; }
        // Milliseconds, for portal calls
        public int Timeout { get; set; } = 100000;
        // Milliseconds, for document transfers
        public int TimeoutSendDocument { get; set; } = 600000;
        public bool AllowWriteStreamBuffering { get; set; }

        [XmlIgnore]
        public bool GetAPIKeyDecrypted { get; set; } = true;

        private string apiKey;
        /// <summary>
        /// Set with the encrypted key (Base64), or an empty text.
        /// </summary>
        public string ApiKey
        {
            get
            {
                if (GetAPIKeyDecrypted)
                {
                    return Encryption.Decrypt(apiKey, EncryptionKey);
                }
                return apiKey;
            }
            set { apiKey = value; }
        }

        public void SetApiKeyAndEncryptIt(string apiKeyToEncrypt)
        {
            apiKey = Convert.ToBase64String(Encryption.Encrypt(apiKeyToEncrypt, EncryptionKey));
        }

        /// <summary>
        /// A copy of these settings that uses another API key, given encrypted.
        /// </summary>
        public PortalConfig GetPortalConfigByApiKey(string encryptedApiKey)
        {
            PortalConfig portalConfig = (PortalConfig)Clone();
            portalConfig.ApiKey = encryptedApiKey;
            return portalConfig;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
