namespace DataImporterDAO
{
    /// <summary>
    /// One metadata value of a document, with the portal metadata it is mapped to.
    /// </summary>
    public class DocumentMetadata
    {
        public int DocumentId { get; set; }
        // Meta_Id of the portal metadata
        public int MetaId { get; set; }
        // Meta_IdDMS of the portal metadata
        public string MetaIdPortal { get; set; }
        public string MetaValue { get; set; }
    }
}
