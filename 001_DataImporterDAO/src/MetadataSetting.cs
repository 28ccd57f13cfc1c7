namespace DataImporterDAO
{
    /// <summary>
    /// Type and formats of a metadata (table metadata_setting and metadata.MetadataType_Metat_Id).
    /// </summary>
    public class MetadataSetting
    {
        public string DateFormat { get; set; }
        public string DecimalSeparator { get; set; }
        public string GroupNumeric { get; set; }
        public DIEnum.MetadataTypeEnum Type { get; set; }
        public string MetatadataXPath { get; set; }

        /// <summary>
        /// True when no format is set, so there is no metadata_setting row to write. Type is not a
        /// metadata_setting value and is not looked at.
        /// </summary>
        public bool IsNullOrEmpty()
        {
            return string.IsNullOrEmpty(DateFormat) && string.IsNullOrEmpty(DecimalSeparator) && string.IsNullOrEmpty(GroupNumeric);
        }
    }
}
