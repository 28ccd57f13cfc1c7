namespace DataImporterDAO
{
    /// <summary>
    /// One row of table document, plus the state of a chunked upload to the portal.
    /// </summary>
    public class Document
    {
        public int Id { get; set; }
        // Document_Doc_IdParent; null for a root document, the root's Doc_Id for a version
        public int? ParentId { get; set; }
        public string IdSource { get; set; }
        public string IdPortal { get; set; }
        public string IdFilingCategory { get; set; }
        // Folder of the file, ending with "\"
        public string Path { get; set; }
        // File name without extension
        public string Name { get; set; }
        // Extension with its dot
        public string Extension { get; set; }
        public int? Version { get; set; }
        // "yyyy-MM-dd HH:mm:ss"
        public string CreationDate { get; set; }
        public string ModificationDate { get; set; }
        public string ImportDate { get; set; }
        // Doc_ImportStatusId (DIEnum.ImportStatus document values)
        public int? ImportStatus { get; set; }
        // Doc_Description; holds the MD5 checksum for uploads and downloads
        public string Description { get; set; }

        // Chunked upload: upload id and offset given back by the portal, and the chunk counter
        public string UploadId { get; set; }
        public string Offset { get; set; }
        public int ChunkIndex { get; set; }
    }
}
