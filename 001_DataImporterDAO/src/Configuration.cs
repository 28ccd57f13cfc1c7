namespace DataImporterDAO
{
    /// <summary>
    /// One row of table configuration. ByteArrayConfig holds the XML of the typed configuration;
    /// SerializedConfig holds that configuration once deserialised (a GenericConfig,
    /// MirovelConfig, FolderToQueueConfig, UploadConfig, DownloadConfig or SynchronizationConfig).
    /// </summary>
    public class Configuration
    {
        // Config_Id; 0 when no configuration was found
        public int ConfigID { get; set; }
        public string ConfigName { get; set; }
        // Config_Type, one of the DIEnum.CONFIGTYPE_* values
        public int ConfigType { get; set; }
        public byte[] ByteArrayConfig { get; set; }
        public byte[] FileData { get; set; }
        public object SerializedConfig { get; set; }
        // Label shown in the import combo box, e.g. "[Mirovel]"
        public string ConfigurationTypeName { get; set; }
    }
}
