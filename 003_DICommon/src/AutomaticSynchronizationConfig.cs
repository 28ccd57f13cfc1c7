/*
 * Schedule settings for automatic synchronization: frequency type and value, plus an on/off flag.
 */
namespace DICommon
{
    using System.Xml.Serialization;

    public class AutomaticSynchronizationConfig
    {
        [XmlText]
        public string FrequencyType { get; set; }
        public int FrequencyValue { get; set; }
        public bool IsEnabled { get; set; }
    }
}
