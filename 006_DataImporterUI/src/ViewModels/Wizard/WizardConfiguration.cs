using DataImporterDAO;
using System.Collections.Generic;

namespace DataImporterUI.ViewModels.Wizard
{
    /// <summary>
    /// Model pour la sauvegarde d'un wizard
    /// </summary>
    public class WizardConfiguration
    {
        /// <summary>
        /// Configuration
        /// </summary>
        public Configuration Configuration;
        /// <summary>
        /// Liste des métadatas
        /// </summary>
        public List<Metadata> Metadatas;
        /// <summary>
        /// Configuration du mapping
        /// </summary>
        public MappingConfiguration MappingConfiguration;
        /// <summary>
        /// Id Import en cours d'édition
        /// </summary>
        public int ImportId;
    }
}
