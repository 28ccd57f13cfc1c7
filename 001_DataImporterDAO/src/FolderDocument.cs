namespace DataImporterDAO
{
    /// <summary>
    /// A document already known for a folder, keyed by its path by the callers.
    /// </summary>
    public class FolderDocument
    {
        public int Id { get; set; }
        public string Checksum { get; set; }
        public int? ImportStatus { get; set; }
    }
}
