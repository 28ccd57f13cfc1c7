using System.Xml.Serialization;
using DataImporterDAO;

namespace DICommon
{
    /// <summary>
    /// A source folder whose path is the element's text; unlike SharedFolderConfig, it adds an
    /// includeSubFolders attribute.
    /// </summary>
    public class SharedFolder
    {
        /// <summary>
        /// Other names of the configuration types (configuration.Config_Type, DIEnum.CONFIGTYPE_*):
        /// QueueToFolder is Upload, Indexation is Download, Sync is Synchronization.
        /// </summary>
        public enum DataImportConfigType
        {
            Generic = DIEnum.CONFIGTYPE_GENERIC,
            Mirovel = DIEnum.CONFIGTYPE_MIROVEL,
            FolderToQueue = DIEnum.CONFIGTYPE_FOLDERTOQUEUE,
            QueueToFolder = DIEnum.CONFIGTYPE_UPLOAD,
            Indexation = DIEnum.CONFIGTYPE_DOWNLOAD,
            Sync = DIEnum.CONFIGTYPE_SYNCHRONIZATION
        }

        /// <summary>
        /// Gets or sets a value indicating whether [include sous folder].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [include sous folder]; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("includeSubFolders")]
        public bool IncludeSubFolders { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [XmlText]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the remote folder settings.
        /// </summary>
        /// <value>
        /// The remote folder settings.
        /// </value>
        public RemoteFolderParams RemoteFolderSettings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use remote folder].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use remote folder]; otherwise, <c>false</c>.
        /// </value>
        public bool UseRemoteFolder { get; set; }
    }
}
