using DataImporterDAO;
using static DataImporterDAO.DIEnum;

namespace DataImporterUI.ViewModels.Wizard
{
    /// <summary>
    /// Model de la structure de mapping index docbase / model
    /// </summary>
    public class ModelMetadata
    {
        /// <summary>
        /// Nom index
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Chemin xpath de la métadata
        /// </summary>
        public string XmlPath { get; set; }

        /// <summary>
        /// Index dans le portail
        /// </summary>
        public PortalIndex PortalIndex { get; set; }

        /// <summary>
        /// Paramètre de la métadata
        /// </summary>
        public MetadataSetting MetadataSetting { get; set; }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="name">nom</param>
        /// <param name="xmlPath">xpath</param>
        /// <param name="metadataSetting">paramètre</param>
        public ModelMetadata(string name, string xmlPath, MetadataSetting metadataSetting)
        {
            this.Name = name;
            this.XmlPath = xmlPath;
            this.MetadataSetting = metadataSetting;            
        }

        /// <summary>
        /// Vérifier si l'objet est égale
        /// </summary>
        /// <param name="obj">objet à comparer</param>
        /// <returns></returns>
        public bool IsEqual(object obj)
        {
            // Null or empty settings become "" on both sides, so "" and null match.
            string format = this.MetadataSetting?.DateFormat;
            if (string.IsNullOrEmpty(format))
            {
                format = string.Empty;
            }
            string decimalSeparator = this.MetadataSetting?.DecimalSeparator;
            if (string.IsNullOrEmpty(decimalSeparator))
            {
                decimalSeparator = string.Empty;
            }
            string separator = this.MetadataSetting?.GroupNumeric;
            if (string.IsNullOrEmpty(separator))
            {
                separator = string.Empty;
            }
            // Passing an object that is not a ModelMetadata makes metadata null, and the next line
            // throws.
            ModelMetadata metadata = obj as ModelMetadata;
            if (this.Name == metadata.Name && this.XmlPath == metadata.XmlPath)
            {
                // Both sides unmapped count as equal, because null equals null.
                if (this.PortalIndex?.Id == metadata?.PortalIndex?.Id)
                {
                    if (format == (metadata.MetadataSetting?.DateFormat ?? string.Empty))
                    {
                        if (decimalSeparator == (metadata.MetadataSetting?.DecimalSeparator ?? string.Empty))
                        {
                            if (separator == (metadata.MetadataSetting?.GroupNumeric ?? string.Empty))
                            {
                                if (this.MetadataSetting?.Type == metadata.MetadataSetting?.Type)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
