// Stands in for the portal's client library (SyviRioApi), which no registry serves: shared types
// (errors, log, request settings, serialised objects). Written from the program's calls only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace SyviRioApi.Common
{
    /// <summary>Error answered by the portal: a code (BAD_API_KEY, DOCUMENT_NOTFOUND, ...) and a message.</summary>
    public class ObException : Exception
    {
        public ObException(string code, string message) : base(code + ": " + message)
        {
            this.code = code;
            this.message = message;
        }

        public string code { get; set; }

        public string message { get; set; }
    }

    /// <summary>The library's own log: one line per call in SyviRioApi.log beside the portal folders.</summary>
    public static class LogFileManager
    {
        private static readonly object Gate = new object();

        public static void Debug(string msg, Type source, Exception ex) { Write("DEBUG", msg, source, ex); }

        public static void Info(string msg, Type source, Exception ex) { Write("INFO", msg, source, ex); }

        public static void Error(string msg, Type source, Exception ex) { Write("ERROR", msg, source, ex); }

        private static void Write(string level, string msg, Type source, Exception ex)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss,fff} {level} [{source?.FullName}] {msg}{(ex == null ? "" : Environment.NewLine + ex)}{Environment.NewLine}";
            try
            {
                lock (Gate)
                {
                    Directory.CreateDirectory(Store.PortalStore.BaseFolder);
                    File.AppendAllText(Path.Combine(Store.PortalStore.BaseFolder, "SyviRioApi.log"), line);
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}

namespace SyviRioApi.Common.Utility
{
    public enum ObChecksumAlgo { MD5, SHA256 }
}

namespace SyviRioApi.Common.Request
{
    public class GPSInfos
    {
    }

    /// <summary>Credentials, API key and address of the portal for one call.</summary>
    public class ObWsRequest : IDisposable
    {
        public ObWsRequest(string login, string password, string apiKey, string address, string port, bool useSsl, WebProxy proxy, int timeout, GPSInfos gpsInfos, bool compress, bool keepAlive, bool allowWriteStreamBuffering)
        {
            Login = login;
            Password = password;
            ApiKey = apiKey;
            Address = address;
            Port = port;
            UseSsl = useSsl;
            Proxy = proxy;
            Timeout = timeout;
        }

        internal string Login { get; }
        internal string Password { get; }
        internal string ApiKey { get; }
        internal string Address { get; }
        internal string Port { get; }
        internal bool UseSsl { get; }
        internal WebProxy Proxy { get; }
        internal int Timeout { get; }

        internal string BaseUrl => (Address ?? "").Contains("://") ? $"{Address}:{Port}" : $"{(UseSsl ? "https" : "http")}://{Address}:{Port}";

        public void Dispose()
        {
        }
    }
}

namespace SyviRioApi.Common.Serialisation
{
    public class Document2
    {
        public string idDocument { get; set; }
        public string name { get; set; }
        public string file { get; set; }
        public string type { get; set; }
        public string path { get; set; }
        public string idParentFolder { get; set; }
        public Dictionary<string, string> metadatas { get; set; }
    }

    public class DocumentVersion
    {
    }

    public class DocumentVersionInputV3
    {
        public string filePath { get; set; }
        public string extension { get; set; }
    }

    public class Metadata2
    {
        public string idMetadata { get; set; }
        public string value { get; set; }
    }

    public class Folder
    {
        public FolderItem folder { get; set; }
    }

    public class FolderItem
    {
        public string idFolder { get; set; }
        public string name { get; set; }
    }
}
