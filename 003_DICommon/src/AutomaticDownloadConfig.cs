/*
 * Holds a schedule for automatic downloads; FrequencyType serializes as XML element text.
 */
namespace DICommon
{
    using System.Xml.Serialization;

    public class AutomaticDownloadConfig
    {
        [XmlText]
        public string FrequencyType { get; set; }
        public int FrequencyValue { get; set; }
        public bool IsEnabled { get; set; }
    }
}
