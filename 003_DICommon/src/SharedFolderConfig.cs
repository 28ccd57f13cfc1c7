using System.Xml.Serialization;
using DataImporterDAO;

namespace DICommon
{
    /// <summary>
    /// A folder path written as the element's text, with optional remote credentials used when
    /// UseRemoteFolder is true.
    /// </summary>
    public class SharedFolderConfig
    {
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
