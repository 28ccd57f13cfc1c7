using System.ComponentModel;
using System.Windows;

namespace DICommon
{
    /// <summary>
    /// One row of the history grid: a document of an import with its status, metadata and errors.
    /// Rows are changed in place by the history screen, so the changed values notify the grid.
    /// </summary>
    public class DocumentHistory : INotifyPropertyChanged
    {
        /// <summary>
        /// Document statuses as stored in Doc_ImportStatusId. A document set back to NotClassified
        /// is picked up again by the next import pass.
        /// </summary>
        public enum ImportStatusList
        {
            NotClassified = 1,
            Success = 2,
            Error = 3
        }

        private string _importStatus;
        private string _idPortal;
        private string _urlPreviewPortal;
        private string _documentErrors;
        private bool _isItemChecked;

        public int Id { get; set; }

        public string IdSource { get; set; }

        public string Name { get; set; }

        public string ImportDate { get; set; }

        public string IdPortal
        {
            get { return _idPortal; }
            set { _idPortal = value; OnPropertyChanged("IdPortal"); }
        }

        public string URLPreviewPortal
        {
            get { return _urlPreviewPortal; }
            set { _urlPreviewPortal = value; OnPropertyChanged("URLPreviewPortal"); }
        }

        /// <summary>
        /// The status number as text (Doc_ImportStatusId, 99 when not set).
        /// </summary>
        public string ImportStatus
        {
            get { return _importStatus; }
            set
            {
                _importStatus = value;
                OnPropertyChanged("ImportStatus");
                OnPropertyChanged("CheckboxVisibility");
            }
        }

        public string DocumentMetadata { get; set; }

        public string DocumentMetadataSummary { get; set; }

        public string DocumentErrors
        {
            get { return _documentErrors; }
            set { _documentErrors = value; OnPropertyChanged("DocumentErrors"); }
        }

        public string TooltipDocumentError { get; set; }

        public int VersionNumber { get; set; }

        public int NbVersions { get; set; }

        public bool IsItemChecked
        {
            get { return _isItemChecked; }
            set { _isItemChecked = value; OnPropertyChanged("IsItemChecked"); }
        }

        /// <summary>
        /// Only documents in error can be checked to be filed or sent again.
        /// </summary>
        public Visibility CheckboxVisibility
        {
            get { return ImportStatus == ((int)ImportStatusList.Error).ToString() ? Visibility.Visible : Visibility.Hidden; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// The exported columns of a history row: those the export reads (the history without its
    /// additional fields), without the screen-only members.
    /// </summary>
    public class DocumentHistoryLight
    {
        public DocumentHistoryLight(DocumentHistory documentHistory)
        {
            Id = documentHistory.Id;
            IdSource = documentHistory.IdSource;
            Name = documentHistory.Name;
            ImportDate = documentHistory.ImportDate;
            IdPortal = documentHistory.IdPortal;
            ImportStatus = documentHistory.ImportStatus;
        }

        public int Id { get; set; }

        public string IdSource { get; set; }

        public string Name { get; set; }

        public string ImportDate { get; set; }

        public string IdPortal { get; set; }

        public string ImportStatus { get; set; }
    }
}
