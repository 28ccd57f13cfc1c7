namespace DICommon
{
    using DataImporterDAO;
    /// <summary>
    /// Connection settings for a database; CommandTimeout and UsePooling keep their initial values
    /// when the XML leaves them out.
    /// </summary>
    public class DbConfig
    {
        /// <summary>
        /// The default timeout for any command on database
        /// </summary>
        private const int DefaultCommandTimeout = 30;
        /// <summary>
        /// The default value for database name
        /// </summary>
        public const string DefaultDatabaseName = "dataimporter";
        /// <summary>
        /// Gets or sets the type of the data base.
        /// </summary>
        /// <value>
        /// The type of the data base.
        /// </value>
        public DIEnum.DatabaseType DataBaseType { get; set; }

        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        /// <value>
        /// The name of the server.
        /// </value>
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use same portal db].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use same portal db]; otherwise, <c>false</c>.
        /// </value>
        public bool UseSamePortalDB { get; set; }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        public int? Port { get; set; }

        /// <summary>
        /// Gets or sets the database.
        /// </summary>
        /// <value>
        /// The database.
        /// </value>
        public string Database { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use security].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use credentials]; otherwise, <c>false</c>.
        /// </value>
        public bool UseCredentials { get; set; }
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the command timeout.
        /// </summary>
        /// <value>
        /// The command timeout.
        /// </value>
        public int CommandTimeout { get; set; } = DefaultCommandTimeout;

        /// <summary>
        /// Gets or sets a value indicating whether [use pooling].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use pooling]; otherwise, <c>false</c>.
        /// </value>
        public bool UsePooling { get; set; } = true;
    }
}
