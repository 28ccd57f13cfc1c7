using System;

namespace DICommon
{
    /// <summary>
    /// Settings for uploading from a shared folder to a portal folder.
    /// </summary>
    public class UploadConfig : IConfig, ICloneable
    {
        /// <summary>
        /// Gets or sets the shared folder.
        /// </summary>
        /// <value>
        /// The shared folder.
        /// </value>
        public SharedFolderConfig SharedFolder { get; set; }

        /// <summary>
        /// Gets or sets the automatic upload.
        /// </summary>
        /// <value>
        /// The automatic upload.
        /// </value>
        public AutomaticUploadConfig AutomaticUpload { get; set; }
        /// <summary>
        /// Gets or sets the portal folder.
        /// </summary>
        /// <value>
        /// The portal folder.
        /// </value>
        public string PortalFolder { get; set; }

        public string PortalFolderId { get; set; }

        /// <summary>
        /// Creates child objects up front so they are never null when the XML leaves them out.
        /// </summary>
        public UploadConfig()
        {
            this.SharedFolder = new SharedFolderConfig();
            this.AutomaticUpload = new AutomaticUploadConfig();
        }

        /// <summary>
        /// Shallow copy: SharedFolder and AutomaticUpload stay shared with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
