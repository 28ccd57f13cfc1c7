namespace DICommon
{
    /// <summary>
    /// Credentials used to reach a shared folder on the network (UNC path).
    /// </summary>
    public class RemoteFolderParams
    {
        public string Login { get; set; }

        public string Domain { get; set; }

        /// <summary>
        /// Stored encrypted in most configurations.
        /// </summary>
        public string Password { get; set; }
    }
}
