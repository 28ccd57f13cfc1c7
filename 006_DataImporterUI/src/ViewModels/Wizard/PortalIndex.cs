namespace DataImporterUI.ViewModels.Wizard
{
    /// <summary>
    /// Model index d'un document dans DocBase
    /// </summary>
    public class PortalIndex
    {
        /// <summary>
        /// Id index DocBase
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Nom de l'index
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Obligatoire ou non
        /// </summary>
        public bool IsMandatory { get; set; }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="id">id index</param>
        public PortalIndex(string id)
        {
            this.Id = id;
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="id">id index</param>
        /// <param name="name">nom index</param>
        /// <param name="isMandatory">obligatoire ou pas</param>
        public PortalIndex(string id, string name, bool isMandatory)
        {
            this.Id = id;
            this.Name = name;
            this.IsMandatory = isMandatory;
        }
    }
}
