using System.Collections.ObjectModel;

namespace DataImporterUI.ViewModels.Wizard
{
    /// <summary>
    /// Liste déroulante des index du portail pour un champ du modèle
    /// </summary>
    public class ListPortalIndexModel : PropertyChangedClass
    {
        private PortalIndexModel _selectedPortalIndexModel;

        /// <summary>
        /// Index proposés
        /// </summary>
        public ObservableCollection<PortalIndexModel> LstPortalIndexModel { get; } = new ObservableCollection<PortalIndexModel>();

        /// <summary>
        /// Index sélectionné
        /// </summary>
        public PortalIndexModel SelectedPortalIndexModel
        {
            get
            {
                return _selectedPortalIndexModel;
            }
            set
            {
                if (_selectedPortalIndexModel != value)
                {
                    _selectedPortalIndexModel = value;
                    OnPropertyChanged("SelectedPortalIndexModel");
                }
            }
        }
    }
}
