namespace DataImporterDAO
{
    /// <summary>
    /// One row of table filing_category.
    /// </summary>
    public class FilingCategory
    {
        public int Id { get; set; }
        public string IdDMS { get; set; }
    }
}
