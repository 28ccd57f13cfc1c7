namespace DICommon
{
    /// <summary>
    /// Marker for the typed configurations stored serialized in the configuration table
    /// (Generic, Mirovel, FolderToQueue, Upload, Download, Synchronization).
    /// </summary>
    public interface IConfig
    {
    }
}
