namespace DataImporterUI.ViewModels.Wizard
{
    /// <summary>
    /// Item of the metadata type and grouping symbol lists of the metadata settings window
    /// </summary>
    public class MetadataType
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
