namespace DataImporterUI.ViewModels.Wizard
{
    /// <summary>
    /// Type de document du portail (item du combobox des types de document)
    /// </summary>
    public class PortalDocTypeModel
    {
        /// <summary>
        /// Id du type de document dans le portail
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Nom du type de document
        /// </summary>
        public string Name { get; set; }
    }
}
