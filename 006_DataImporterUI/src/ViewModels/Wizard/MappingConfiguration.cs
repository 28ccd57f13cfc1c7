using System.Collections.Generic;
using System.Linq;

namespace DataImporterUI.ViewModels.Wizard
{
    /// <summary>
    /// Moodèle de sauvegarde de la configuration du mapping
    /// </summary>
    public class MappingConfiguration
    {
        /// <summary>
        /// Id type de document sélectionné
        /// </summary>
        public int IdPortalDocType { get; set; }

        /// <summary>
        /// Liste des liste déroulante du mappage
        /// </summary>
        public List<ModelMetadata> ModelListIndex { get; set; }

        /// <summary>
        /// Constructeur
        /// </summary>
        public MappingConfiguration()
        {
            // The list starts empty and never null, so callers can add to it straight away.
            ModelListIndex = new List<ModelMetadata>();
        }

        /// <summary>
        /// Vérifier si la configuration est égale
        /// </summary>
        /// <param name="mappingConfiguration">configuration à comparer</param>
        /// <returns></returns>
        public bool IsEqual(MappingConfiguration mappingConfiguration)
        {
            // Throws if the argument is null.
            if (this.IdPortalDocType != mappingConfiguration.IdPortalDocType)
            {
                return false;
            }
            if (this.ModelListIndex.Count != mappingConfiguration.ModelListIndex.Count)
            {
                return false;
            }
            // Both lists are sorted by name, so order does not matter. Two fields with the same
            // name may still pair up differently after sorting and compare unequal.
            List<ModelMetadata> modelListIndex = ModelListIndex.OrderBy(index => index.Name).ToList<ModelMetadata>();
            List<ModelMetadata> modelListIndexConf = mappingConfiguration.ModelListIndex.OrderBy(index => index.Name).ToList<ModelMetadata>();
            for (int i = 0; i < modelListIndex.Count(); i++)
            {
                if (!modelListIndex[i].IsEqual(modelListIndexConf[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
