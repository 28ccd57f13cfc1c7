/*
 * Keeps a list of folder configurations, each pairing a shared folder with an API key and login.
 * The whole list is saved to and loaded from the XML file named by
 * DIConst.FolderToQueueConfigFile. Load is static and returns the deserialized instance. The
 * constructors set up an empty list and an empty shared-folder setting, so a newly constructed
 * object has no nulls there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using DICommon.Helper;
using DICommon.Resources;

namespace DICommon
{
    public class FolderToQueueConfig : ICloneable, IConfig
    {
        public List<ConfigurationFolder> Configurations { get; set; }

        public FolderToQueueConfig()
        {
            Configurations = new List<ConfigurationFolder>();
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public void Save()
        {
            ObjectXMLSerializer<FolderToQueueConfig>.Save(this, DIConst.FolderToQueueConfigFile);
        }

        /// <summary>
        /// Loads this instance.
        /// </summary>
        /// <returns></returns>
        public static FolderToQueueConfig Load()
        {
            FolderToQueueConfig folderToQueueConfig = null;

            try
            {
                folderToQueueConfig = ObjectXMLSerializer<FolderToQueueConfig>.Load(DIConst.FolderToQueueConfigFile);
            }
            catch (Exception ex)
            {
                // Only method names are compared. An exception whose top frame is a method named
                // Load gets the invalid-configuration message; any other exception is rethrown
                // unchanged.
                if (new StackTrace().GetFrame(0).GetMethod().Name !=
                    new StackTrace(ex).GetFrame(0).GetMethod().Name)
                {
                    throw;
                }
                throw new Exception(string.Format(Resource.DataImporter_InvalidConfiguration,
                    DIConst.FolderToQueueConfigFile), ex);
            }

            return folderToQueueConfig;
        }

        public object Clone()
        {
            // This is a shallow copy, so the clone shares the same Configurations list.
            return MemberwiseClone();
        }
    }

    public class ConfigurationFolder
    {
        public SharedFolderConfig SharedFolder { get; set; }

        public string ApiKey { get; set; }

        public string Login { get; set; }

        public ConfigurationFolder()
        {
            SharedFolder = new SharedFolderConfig();
        }
    }
}
