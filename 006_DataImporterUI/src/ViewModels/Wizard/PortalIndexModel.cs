namespace DataImporterUI.ViewModels.Wizard
{
    /// <summary>
    /// Index (métadata) d'un type de document du portail. Built with no values it is the blank
    /// "not mapped" entry of a combobox (IdIndexPortal 0).
    /// </summary>
    public class PortalIndexModel : PropertyChangedClass
    {
        private bool _isEnabled = true;

        /// <summary>
        /// Id de l'index dans le portail
        /// </summary>
        public int IdIndexPortal { get; set; }

        /// <summary>
        /// Obligatoire ou non
        /// </summary>
        public bool IsMandatory { get; set; }

        /// <summary>
        /// Nom de l'index
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type de l'index dans le portail
        /// </summary>
        public string TypeIndex { get; set; }

        /// <summary>
        /// False while the index is already mapped to another field, so it cannot be picked twice
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }
    }
}
