namespace DataImporterDAO
{
    /// <summary>
    /// One row of table metadata with its settings.
    /// </summary>
    public class Metadata
    {
        public int Id { get; set; }
        public string IdDMS { get; set; }
        public int FilingCategoryId { get; set; }
        public string MetadataXPath { get; set; }
        public bool? IsMandatory { get; set; }
        public MetadataSetting MetadataSettings { get; set; }
    }
}
