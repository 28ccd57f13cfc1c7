using System.Collections.Generic;

namespace DICommon
{
    /// <summary>
    /// One line of a metadata CSV export: document id, metadata values, then document path.
    /// </summary>
    public class CsvDocumentDatas
    {
        public string Id { get; set; }

        public List<string> Values { get; set; }

        public string Path { get; set; }

        public CsvDocumentDatas(string id, List<string> values, string path)
        {
            Id = id;
            Values = values;
            Path = path;
        }
    }
}
