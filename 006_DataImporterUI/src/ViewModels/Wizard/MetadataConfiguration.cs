using DataImporterDAO;
using System.Collections.Generic;
using Utility = DICommon.Helper.Utility;

namespace DataImporterUI.ViewModels.Wizard
{
    /// <summary>
    /// One metadata of the metadata file: the identifier node that names it and the value node
    /// that holds it. The XPath of the metadata is built from both. The folder step uses the same
    /// class for the node that holds the document path.
    /// </summary>
    public class MetadataConfiguration : PropertyChangedClass
    {
        private bool isValid = true;
        private string errorMessage = string.Empty;
        private Node selectedIdentifier;
        private Node selectedValue;
        private string metatadataXPath;
        private IEnumerable<Node> validNodesCollection = new List<Node>();
        private MetadataSetting metadataSetting;

        public bool IsValid
        {
            get { return isValid; }
            set
            {
                isValid = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// A new identifier offers the value nodes of its record and drops the value chosen before.
        /// </summary>
        public Node SelectedIdentifier
        {
            get { return selectedIdentifier; }
            set
            {
                if (selectedIdentifier != value)
                {
                    selectedIdentifier = value;
                    OnPropertyChanged(nameof(SelectedIdentifier));
                    ValidNodesCollection = MetadataUCViewModel.GetValueNodes(selectedIdentifier);
                    SelectedValue = null;
                }
            }
        }

        /// <summary>
        /// With an identifier and a value the XPath is set and the row is valid again.
        /// </summary>
        public Node SelectedValue
        {
            get { return selectedValue; }
            set
            {
                selectedValue = value;
                OnPropertyChanged(nameof(SelectedValue));
                if (selectedIdentifier != null && selectedValue != null)
                {
                    MetatadataXPath = Utility.QueryMetadataValue(selectedIdentifier, selectedValue);
                    IsValid = true;
                    ErrorMessage = string.Empty;
                }
                else
                {
                    MetatadataXPath = null;
                }
            }
        }

        public string MetatadataXPath
        {
            get { return metatadataXPath; }
            set
            {
                metatadataXPath = value;
                OnPropertyChanged(nameof(MetatadataXPath));
            }
        }

        /// <summary>
        /// The value nodes offered for the selected identifier.
        /// </summary>
        public IEnumerable<Node> ValidNodesCollection
        {
            get { return validNodesCollection; }
            set
            {
                validNodesCollection = value;
                OnPropertyChanged(nameof(ValidNodesCollection));
            }
        }

        /// <summary>
        /// Type and formats set in the metadata settings window; null until set.
        /// </summary>
        public MetadataSetting MetadataSetting
        {
            get { return metadataSetting; }
            set
            {
                metadataSetting = value;
                OnPropertyChanged(nameof(MetadataSetting));
            }
        }
    }
}
