using DataImporterDAO;
using DICommon.DMS;
using DICommon.Helper;
using DICommon.Resources;
using System;
using System.Collections.Generic;

namespace DICommon
{
    /// <summary>
    /// Global settings read from DIConst.ConfigFile and shared through a lazily loaded instance;
    /// property initializers act as defaults for elements missing from the file.
    /// </summary>
    public class DIConfig
    {
        /// <summary>
        /// The default max parallel tasks
        /// </summary>
        private const int DefaultMaxParallelTasks = 1;
        /// <summary>
        /// The DIConfig object lazy initialization
        /// </summary>
        private static System.Lazy<DIConfig> diConfigInstance = new System.Lazy<DIConfig>(() => new DIConfig().Load());
        /// <summary>
        /// Returns null instead of throwing when loading fails, so callers must check for null
        /// before use.
        /// </summary>
        public static DIConfig DIConfigInstance
        {
            get
            {
                try
                {
                    // Lazy caches a thrown exception, so once Load fails every later call returns
                    // null until ReLoadConfiguration replaces the Lazy.
                    return diConfigInstance.Value;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the product.
        /// </summary>
        /// <value>
        /// The name of the product.
        /// </value>
        public string ProductName { get; set; } = "SyviRio™ Data Importer";

        /// <summary>
        /// Gets or sets the portal configuration.
        /// </summary>
        /// <value>
        /// The portal configuration.
        /// </value>
        public PortalConfig PortalConfig { get; set; }

        /// <summary>
        /// Gets or sets the proxy configuration.
        /// </summary>
        /// <value>
        /// The proxy configuration.
        /// </value>
        public ProxyConfig ProxyConfig { get; set; }

        /// <summary>
        /// Gets or sets the database configuration.
        /// </summary>
        /// <value>
        /// The database configuration.
        /// </value>
        public DbConfig DbConfig { get; set; }

        /// <summary>
        /// Gets or sets the maximum versions number.
        /// </summary>
        /// <value>
        /// The maximum versions number.
        /// </value>
        public int MaxVersionsNumber { get; set; } = -1;

        /// <summary>
        /// Gets or sets the maximum di messages to keep.
        /// </summary>
        /// <value>
        /// The maximum di messages to keep.
        /// </value>
        public int MaxDIMessages { get; set; } = DIConst.MaxDIMessages;

        /// <summary>
        /// Gets or sets the header regex.
        /// </summary>
        /// <value>
        /// The header regex.
        /// </value>
        public string HeaderRegex { get; set; } = "[^a-zA-Z\\u00C0-\\u00FF-0-9]";

        /// <summary>
        /// Gets or sets the nb days keep docs.
        /// </summary>
        /// <value>
        /// The nb days keep docs.
        /// </value>
        public int NbDaysKeepDocs { get; set; } = DIConst.DefaultNbDaysKeepDocs;

        /// <summary>
        /// Gets or sets the nb sec sleep between each import.
        /// </summary>
        /// <value>
        /// The nb sec sleep between each import.
        /// </value>
        public int NbSecSleepBetweenEachImport { get; set; } = 2;

        /// <summary>
        /// Gets or sets the nb sec sleep between each import error.
        /// </summary>
        /// <value>
        /// The nb sec sleep between each import error.
        /// </value>
        public int NbSecSleepBetweenEachImportError { get; set; } = 10;

        /// <summary>
        /// Gets or sets the chunk size in mb.
        /// </summary>
        /// <value>
        /// The size of the chunk in mb.
        /// </value>
        public int ChunkSizeMB { get; set; } = 100;

        /// <summary>
        /// Gets or sets the maximum parallel tasks.
        /// </summary>
        /// <value>
        /// The maximum parallel tasks.
        /// </value>
        public int MaxParallelTasks { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [compare content file local to portal].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compare content file local to portal]; otherwise, <c>false</c>.
        /// </value>
        public bool CompareContentFileLocalToPortal { get; set; } = true;

        /// <summary>
        /// Gets or sets the name of the UI culture.
        /// (en-GB, fr-FR...)
        /// </summary>
        /// <value>
        /// The name of the UI culture.
        /// </value>
        public string UICulture { get; set; }

        /// <summary>
        /// Gets or sets the regex to ignore files.
        /// </summary>
        /// <value>
        /// The ignore file match regex.
        /// </value>
        public List<string> IgnoreFileMatchRegex { get; set; }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        public void Save()
        {
            try
            {
                // The key is stored in its encrypted form while the flag is false; the finally
                // block restores it for in-memory use even when saving throws.
                if (this.PortalConfig != null)
                {
                    this.PortalConfig.GetAPIKeyDecrypted = false;
                }
                ObjectXMLSerializer<DIConfig>.Save(this, DIConst.ConfigFile);
                //create a new lazy instance to read config in new thread
                ReLoadConfiguration();
                Utility.RestartServiceAfterSaveConfig();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (this.PortalConfig != null)
                {
                    this.PortalConfig.GetAPIKeyDecrypted = true;
                }
            }
        }

        /// <summary>
        /// Loads this instance.
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        public DIConfig Load()
        {
            // Set only for a rule violation, so the catch can tell a deliberate error from a parse
            // failure.
            Exception internalEx = null;
            DIConfig config = null;
            try
            {
                LogManager.Debug("Start Loading DIConfig " + DIConst.ConfigFile, typeof(DIConfig));
                config = ObjectXMLSerializer<DIConfig>.Load(DIConst.ConfigFile);
                // A missing or zero MaxParallelTasks becomes 1, so work is never run with no
                // parallel slots.
                if (config.MaxParallelTasks == 0)
                {
                    config.MaxParallelTasks = DefaultMaxParallelTasks;
                }
                // With no patterns given, names starting with "." or "~" are ignored by default.
                if (config.IgnoreFileMatchRegex.Count == 0)
                {
                    config.IgnoreFileMatchRegex.Add("^(\\.|\\~)");
                }
                // Zero is rejected, while the default -1 and positive values are accepted.
                if (config.MaxVersionsNumber == 0)
                {
                    internalEx = new Exception(Resource.DataImporter_MaxVersionsNumberError);
                    throw internalEx;
                }
                // Values above 50 are capped at 50 instead of being rejected; for example 120
                // becomes 50.
                if (config.MaxDIMessages > DIConst.MaxDIMessages)
                {
                    LogManager.Debug(string.Format("Maximum value for MaxDIMessages is {0}", DIConst.MaxDIMessages), typeof(DIConfig));
                    config.MaxDIMessages = DIConst.MaxDIMessages;
                }
                LogManager.Debug("End loading DIConfig " + DIConst.ConfigFile, typeof(DIConfig));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error loading configuration " + DIConst.ConfigFile, typeof(DIConfig), ex);
                // Parse and read failures become a generic invalid-configuration error; the
                // MaxVersionsNumber error is rethrown with its own message.
                if (internalEx == null)
                {
                    throw new Exception(string.Format(Resource.DataImporter_InvalidConfiguration, DIConst.ConfigFile));
                }
                else
                {
                    throw;
                }
            }
            return config;
        }

        /// <summary>
        /// Call to reload Configuration
        /// </summary>
        private static void ReLoadConfiguration()
        {
            // Not thread-safe by itself: a reader may still get the previous instance while this
            // assignment runs.
            diConfigInstance = new System.Lazy<DIConfig>(() => new DIConfig().Load());
            Utility.ReOpenConnection();
        }
        /// <summary>
        /// Determines whether [is portal connection valid].
        /// </summary>
        /// <returns></returns>
        public static bool IsPortalConnectionValid()
        {
            bool response = false;
            // Used only if the finally block runs without a loaded PortalConfig, in which case it
            // is never written back.
            int timeOut = 20000;
            try
            {
                if (DIConfig.DIConfigInstance != null && DIConfig.DIConfigInstance.PortalConfig != null)
                {
                    timeOut = DIConfig.DIConfigInstance.PortalConfig.Timeout;
                    // This changes the shared instance, so other threads see the 5000 ms timeout
                    // until the finally block restores the saved value.
                    DIConfig.DIConfigInstance.PortalConfig.Timeout = 5000;
                    DMSHelper.ValidateApiKey(DIConfigInstance);
                    response = true;
                }
            }
            catch
            {
            }
            finally
            {
                if (DIConfig.DIConfigInstance != null && DIConfig.DIConfigInstance.PortalConfig != null)
                {
                    DIConfig.DIConfigInstance.PortalConfig.Timeout = timeOut;
                }
            }
            return response;
        }
    }
}
