using DICommon.Helper;
using DICommon.Resources;

namespace DICommon
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// Import settings for the legacy archive, stored in the database by configuration ID rather
    /// than in an XML file.
    /// </summary>
    public class MirovelConfig : IConfig, ICloneable
    {
        public DbConfig DbConfig { get; set; }
        /// <summary>
        /// Gets or sets the documents server path.
        /// </summary>
        /// <value>
        /// The documents server path.
        /// </value>
        public string DocumentsServerPath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use remote folder].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use remote folder]; otherwise, <c>false</c>.
        /// </value>
        public bool UseRemoteFolder { get; set; }

        /// <summary>
        /// Gets or sets the remote folder parameters.
        /// </summary>
        /// <value>
        /// The remote folder parameters.
        /// </value>
        public RemoteFolderParams RemoteFolderParams { get; set; }

        /// <summary>
        /// Gets or sets the root paths.
        /// </summary>
        /// <value>
        /// The root paths.
        /// </value>
        [XmlArrayItem("RootPath")]
        public List<RootPath> RootPaths { get; set; }

        /// <summary>
        /// Gets or sets the doc paths.
        /// </summary>
        /// <value>
        /// The doc paths.
        /// </value>
        [XmlArrayItem("DocPath")]
        public List<DocPath> DocPaths { get; set; }

        /// <summary>
        /// Gets or sets the date from which documents are imported.
        /// </summary>
        /// <value>
        /// The import start date.
        /// </value>
        public string ImportFromDate { get; set; }
        public string ImportToDate { get; set; }

        public void Save(int configID)
        {
            DbAccess.UpdateSerializedConfiguration(configID,this);
        }

        /// <summary>
        /// Checks the configuration.
        /// </summary>
        /// <param name="mirovelConfig">The mirovel configuration.</param>
        /// <exception cref="System.Exception"></exception>
        private static void CheckConfiguration(MirovelConfig mirovelConfig)
        {
            DateTime tempDate;
            string ex = string.Empty;
            // Checks run in order and only the first failure is reported; a blank path skips the
            // folder access checks.
            if (string.IsNullOrWhiteSpace(mirovelConfig.DocumentsServerPath))
            {
                ex = string.Format(Resource.DataImporter_RemoteFolderAccessError, mirovelConfig.DocumentsServerPath);
            }
            else if (!Utility.CheckFolderAccess(mirovelConfig.DocumentsServerPath, mirovelConfig.UseRemoteFolder, mirovelConfig.RemoteFolderParams))
            {
                ex = string.Format(Resource.DataImporter_RemoteFolderAccessError, mirovelConfig.DocumentsServerPath);
            }
            else if(!CheckRootPaths(mirovelConfig.DocumentsServerPath, mirovelConfig.RootPaths, mirovelConfig.UseRemoteFolder, mirovelConfig.RemoteFolderParams))
            {
                ex = string.Format(Resource.DataImporter_ErrorRootPaths, mirovelConfig.DocumentsServerPath);
            }
            else if(!string.IsNullOrWhiteSpace(mirovelConfig.ImportFromDate) && !DateTime.TryParseExact(mirovelConfig.ImportFromDate, "yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out tempDate) && !DateTime.TryParseExact(mirovelConfig.ImportFromDate, "yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out tempDate))
            {
                ex = Resource.DataImporter_ErrorImportFromDate;
            }
            else if (!string.IsNullOrWhiteSpace(mirovelConfig.ImportToDate) && !DateTime.TryParseExact(mirovelConfig.ImportToDate, "yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out tempDate) && !DateTime.TryParseExact(mirovelConfig.ImportToDate, "yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out tempDate))
            {
                ex = Resource.DataImporter_ErrorImportToDate;
            }

            if (!string.IsNullOrWhiteSpace(ex))
            {
                throw new Exception(ex);
            }
        }


        /// <summary>
        /// Checks all root paths.
        /// </summary>
        /// <param name="documentServerPath">The document server path.</param>
        /// <param name="rootPaths">The root paths.</param>
        /// <returns></returns>
        private static bool CheckAllRootPaths(string documentServerPath, List<RootPath> rootPaths)
        {
            bool result = false;
            foreach (var item in rootPaths)
            {
                if (!string.IsNullOrWhiteSpace(item.Path) && Directory.Exists(documentServerPath + "\\" + item.Path))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// For a remote folder, the credentials connection stays open only while the root paths are
        /// checked, and failing to connect throws instead of returning false.
        /// </summary>
        public static bool CheckRootPaths(string documentServerPath, List<RootPath> rootPaths, bool useRemoteFolder, RemoteFolderParams remoteFolderParams)
        {
            bool result = false;
            if (useRemoteFolder)
            {
                using (var remoteFolder = new UNCAccessWithCredentials())
                {
                    if (remoteFolder.NetUseWithCredentials(documentServerPath, remoteFolderParams.Login,
                            remoteFolderParams.Domain, remoteFolderParams.Password))
                    {
                        result = CheckAllRootPaths(documentServerPath, rootPaths);
                    }
                    else
                    {
                        throw new Exception(string.Format(Resource.DataImporter_RemoteFolderAccessError, documentServerPath));
                    }
                }
            }
            else
            {
                result = CheckAllRootPaths(documentServerPath, rootPaths);
            }
            return result;
        }

        /// <summary>
        /// Shallow copy: DbConfig, RemoteFolderParams and the lists stay shared with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public class DocPath
        {
            [XmlAttribute("startWith")]
            public string StartWith { get; set; }
            [XmlText]
            public string Value { get; set; }
        }
    }

    public class RootPath
    {
        [XmlText]
        public string Path { get; set; }

        /// <summary>
        /// Only Path and ImportFromDate are written to XML; ImportToDate and NbDocuments exist only
        /// at run time.
        /// </summary>
        [XmlAttribute("ImportFromDate")]
        public string ImportFromDate { get; set; }

        [XmlIgnore]
        public string ImportToDate { get; set; }

        [XmlIgnore]
        public int NbDocuments { get; set; }

        public RootPath()
        {
        }
    }
}
