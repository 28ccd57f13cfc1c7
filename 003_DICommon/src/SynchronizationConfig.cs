using System;

namespace DICommon
{
    /// <summary>
    /// Settings for syncing a shared folder with a portal folder.
    /// </summary>
    public class SynchronizationConfig : IConfig, ICloneable
    {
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
        /// Gets or sets the shared folder.
        /// </summary>
        /// <value>
        /// The shared folder.
        /// </value>
        public SharedFolderConfig SharedFolder { get; set; }

        /// <summary>
        /// Gets or sets the automatic synchronization.
        /// </summary>
        /// <value>
        /// The automatic synchronization.
        /// </value>
        public AutomaticSynchronizationConfig AutomaticSynchronization { get; set; }

        /// <summary>
        /// Creates child objects up front so they are never null when the XML leaves them out.
        /// </summary>
        public SynchronizationConfig()
        {
            this.SharedFolder = new SharedFolderConfig();
            this.AutomaticSynchronization = new AutomaticSynchronizationConfig();
        }

        /// <summary>
        /// Shallow copy: SharedFolder and AutomaticSynchronization stay shared with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
