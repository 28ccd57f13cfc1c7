using System.IO;
using System.Xml.Serialization;

namespace DICommon
{
    /// <summary>
    /// Reads and writes an object as XML (XmlSerializer, root element named after the class), from
    /// a file or from the bytes stored in the database.
    /// </summary>
    public static class ObjectXMLSerializer<T> where T : class
    {
        public static T Load(string path)
        {
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(fileStream);
            }
        }

        public static void Save(T obj, string path)
        {
            using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                new XmlSerializer(typeof(T)).Serialize(fileStream, obj);
            }
        }

        public static T Deserialize(byte[] bytes)
        {
            using (MemoryStream memoryStream = new MemoryStream(bytes))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(memoryStream);
            }
        }

        public static byte[] ObjectToByteArray(T obj)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                new XmlSerializer(typeof(T)).Serialize(memoryStream, obj);
                return memoryStream.ToArray();
            }
        }
    }
}
