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
