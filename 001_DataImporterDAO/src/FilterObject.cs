using System;

namespace DataImporterDAO
{
    /// <summary>
    /// Criteria of the history grid. Each text holds what was typed, or the selected key as text
    /// ("0" for IdParent means root documents only, "0" for Status means every status).
    /// </summary>
    public class FilterObject
    {
        public string IdParent { get; set; }
        public string Status { get; set; }
        public string IdIntern { get; set; }
        public string IdDmsSource { get; set; }
        public string NbVersions { get; set; }
        public string NumVersion { get; set; }
        public string IdPortal { get; set; }
        public string Document { get; set; }
        public string ErrorMessage { get; set; }
        public DateTime? ImportDate { get; set; }

        /// <summary>
        /// True when no criterion holds a value. A "0" is a value: the history view always sets
        /// IdParent and Status, so its filter stays non-null and the grid shows root documents
        /// only until a document's versions are asked for.
        /// </summary>
        public bool IsNullFilterObject()
        {
            return string.IsNullOrEmpty(IdParent)
                && string.IsNullOrEmpty(Status)
                && string.IsNullOrEmpty(IdIntern)
                && string.IsNullOrEmpty(IdDmsSource)
                && string.IsNullOrEmpty(NbVersions)
                && string.IsNullOrEmpty(NumVersion)
                && string.IsNullOrEmpty(IdPortal)
                && string.IsNullOrEmpty(Document)
                && string.IsNullOrEmpty(ErrorMessage)
                && ImportDate == null;
        }
    }
}
