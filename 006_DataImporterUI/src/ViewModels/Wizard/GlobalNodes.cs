using DataImporterDAO;
using System.Collections.Generic;

namespace DataImporterUI.ViewModels.Wizard
{
    /// <summary>
    /// The nodes of the metadata file loaded in the metadata step, shared by the metadata and
    /// folder steps. MetadataUCViewModel.ParseXmlFile replaces them.
    /// </summary>
    public class GlobalNodes : PropertyChangedClass
    {
        private IEnumerable<Node> nodesCollection = new List<Node>();

        public static GlobalNodes Instance { get; } = new GlobalNodes();

        public IEnumerable<Node> NodesCollection
        {
            get { return nodesCollection; }
            set
            {
                nodesCollection = value;
                OnPropertyChanged(nameof(NodesCollection));
            }
        }
    }
}
