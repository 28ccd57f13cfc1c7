namespace DataImporterDAO
{
    /// <summary>
    /// Mapping of a source filing category to a portal filing category.
    /// </summary>
    public class MappingFilingCategory
    {
        public int IdPortal { get; set; }
        public int IdSource { get; set; }
        // FC_IdDMS of the portal filing category
        public string FilingCategoryPortal { get; set; }
    }
}
