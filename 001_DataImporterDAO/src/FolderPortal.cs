namespace DataImporterDAO
{
    /// <summary>
    /// A portal folder picked in the folder tree. FolderName may carry the whole selected path.
    /// </summary>
    public class FolderPortal
    {
        public FolderPortal(string folderId, string folderName)
        {
            FolderId = folderId;
            FolderName = folderName;
        }

        public string FolderId { get; set; }
        public string FolderName { get; set; }
    }
}
