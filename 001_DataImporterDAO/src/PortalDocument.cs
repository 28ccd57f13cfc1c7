namespace DataImporterDAO
{
    /// <summary>
    /// A document of a portal folder. Id is the portal document id when read from a portal
    /// listing, and the local Doc_Id when read from the database by its portal id.
    /// </summary>
    public class PortalDocument
    {
        public int Id { get; set; }
        public string Checksum { get; set; }
        public int? Status { get; set; }
        public string Path { get; set; }
    }
}
