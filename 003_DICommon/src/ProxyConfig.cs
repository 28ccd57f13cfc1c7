namespace DICommon
{
    /// <summary>
    /// Proxy settings stored in DataImporter.config.
    /// </summary>
    public class ProxyConfig
    {
        /// <summary>
        /// 0 no proxy, 1 system proxy with the default credentials, 2 proxy given by Address and Port.
        /// </summary>
        public int Type { get; set; }

        public string Address { get; set; }

        public int Port { get; set; }

        public bool Authentification { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }
    }
}
