namespace DICommon
{
    using System;

    /// <summary>
    /// Settings for downloading from a portal folder to a shared folder.
    /// </summary>
    public class DownloadConfig : IConfig, ICloneable
    {
        /// <summary>
        /// Gets or sets the shared folder.
        /// </summary>
        /// <value>
        /// The shared folder.
        /// </value>
        public SharedFolderConfig SharedFolder { get; set; }
        /// <summary>
        /// Gets or sets the portal folder.
        /// </summary>
        /// <value>
        /// The portal folder.
        /// </value>
        public string PortalFolder { get; set; }
        /// <summary>
        /// Gets or sets the id portal folder.
        /// </summary>
        /// <value>
        /// The id portal folder.
        /// </value>
        public string IdPortalFolder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is metadata exported.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is metadata exported; otherwise, <c>false</c>.
        /// </value>
        public bool IsMetadataExported { get; set; }

        /// <summary>
        /// Gets or sets the automatic download.
        /// </summary>
        /// <value>
        /// The automatic download.
        /// </value>
        public AutomaticDownloadConfig AutomaticDownload { get; set; }

        /// <summary>
        /// Creates child objects up front so they are never null when the XML leaves them out.
        /// </summary>
        public DownloadConfig()
        {
            this.SharedFolder = new SharedFolderConfig();
            this.AutomaticDownload = new AutomaticDownloadConfig();
        }

        /// <summary>
        /// Shallow copy: SharedFolder and AutomaticDownload stay shared with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
