// Stands in for the portal's client library (SyviRioApi), which no registry serves: the portal
// itself, kept in a folder on this machine. One folder per portal address and port:
// %SYVIRIO_PORTAL_DIR%\<address>_<port>\ when that variable is set, else
// <temp>\syvirio-portal\<address>_<port>\. It holds state.json (users, API keys, folders, document
// types, documents with versions, metadata values and comments, uploads, queue), files\<id>\ (the
// versions' content), uploads\ (chunks received so far) and queue\ (files pushed to the queue).
// Logins: a login with a non-empty password is created at its first use (state.json keeps the
// SHA-256 of the password); later calls must give the same password (else BAD_CREDENTIALS).
// Without a password the call is made with the API key, which must be one of the portal's keys
// (else BAD_API_KEY).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using SyviRioApi.Common;
using SyviRioApi.Common.Request;
using SyviRioApi.Common.Utility;

namespace SyviRioApi.Store
{
    internal class PortalState
    {
        public int NextId = 2;
        public List<PortalUser> Users = new List<PortalUser>();
        public List<PortalApiKey> ApiKeys = new List<PortalApiKey>();
        public List<PortalFolder> Folders = new List<PortalFolder> { new PortalFolder { Id = 1, Name = "Root" } };
        public List<PortalType> Types = new List<PortalType> { new PortalType { Id = 1, Name = "Document", Active = true } };
        public List<StoredDocument> Documents = new List<StoredDocument>();
        public List<PortalUpload> Uploads = new List<PortalUpload>();
        public List<PortalQueueItem> Queue = new List<PortalQueueItem>();
    }

    internal class PortalUser { public string Login; public string PasswordSha256; }
    internal class PortalApiKey { public string Login; public string Description; public string Key; }
    internal class PortalFolder { public int Id; public int ParentId; public string Name; }
    internal class PortalType { public int Id; public string Name; public bool Active; public string GrammarName; public string GrammarTree; public List<PortalField> Fields = new List<PortalField>(); }
    internal class PortalField { public int Id; public string Name; public string Type; public bool Mandatory; public List<string> List; }
    internal class StoredDocument { public int Id; public string Name; public int FolderId; public string TypeId; public DateTime Modified; public Dictionary<string, string> Metadatas = new Dictionary<string, string>(); public List<StoredVersion> Versions = new List<StoredVersion>(); public List<StoredComment> Comments = new List<StoredComment>(); }
    internal class StoredVersion { public int Number; public string File; public string Md5; public DateTime Added; }
    internal class StoredComment { public string Login; public string Text; public DateTime Date; }
    internal class PortalUpload { public string Id; public string Login; public long Size; }
    internal class PortalQueueItem { public int Id; public string File; public string Login; public DateTime Added; }

    internal static class PortalStore
    {
        private static readonly object Gate = new object();

        internal static string BaseFolder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("SYVIRIO_PORTAL_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "syvirio-portal") : dir;
            }
        }

        internal static string FolderOf(ObWsRequest ws)
        {
            // No address: the call fails as a real one would, before reaching any portal.
            if (string.IsNullOrWhiteSpace(ws.Address))
                throw new WebException("No portal address", WebExceptionStatus.NameResolutionFailure);
            string name = ws.Address.Trim().ToLowerInvariant() + "_" + ws.Port;
            foreach (char c in Path.GetInvalidFileNameChars().Concat(new[] { ':', '/', '\\' }))
                name = name.Replace(c, '_');
            return Path.Combine(BaseFolder, name);
        }

        /// <summary>Loads the portal's state under a lock, authenticates the caller, runs the call and saves.</summary>
        internal static T Run<T>(ObWsRequest ws, Func<Session, T> work, [CallerMemberName] string call = null)
        {
            string folder = FolderOf(ws);
            LogFileManager.Debug($"{call} on {folder}", typeof(PortalStore), null);
            try
            {
                lock (Gate)
                {
                    Directory.CreateDirectory(folder);
                    using (OpenLock(Path.Combine(folder, ".lock")))
                    {
                        string stateFile = Path.Combine(folder, "state.json");
                        var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                        PortalState state = File.Exists(stateFile) ? serializer.Deserialize<PortalState>(File.ReadAllText(stateFile)) : new PortalState();
                        var session = new Session { State = state, Folder = folder, Ws = ws };
                        session.Login = Authenticate(state, ws);
                        T result = work(session);
                        File.WriteAllText(stateFile + ".tmp", serializer.Serialize(state));
                        if (File.Exists(stateFile))
                            File.Replace(stateFile + ".tmp", stateFile, null);
                        else
                            File.Move(stateFile + ".tmp", stateFile);
                        return result;
                    }
                }
            }
            catch (ObException ex)
            {
                LogFileManager.Error($"{call} failed: {ex.code} {ex.message}", typeof(PortalStore), null);
                throw;
            }
        }

        private static FileStream OpenLock(string path)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (i < 600)
                {
                    Thread.Sleep(50);
                }
            }
        }

        private static string Authenticate(PortalState state, ObWsRequest ws)
        {
            if (!string.IsNullOrEmpty(ws.Login) && !string.IsNullOrEmpty(ws.Password))
            {
                string hash = Hex(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(ws.Password)));
                PortalUser user = state.Users.FirstOrDefault(u => string.Equals(u.Login, ws.Login, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                    state.Users.Add(user = new PortalUser { Login = ws.Login, PasswordSha256 = hash });
                else if (user.PasswordSha256 != hash)
                    throw new ObException("BAD_CREDENTIALS", "Wrong login or password");
                return user.Login;
            }

            if (!string.IsNullOrEmpty(ws.ApiKey))
            {
                PortalApiKey key = state.ApiKeys.FirstOrDefault(k => k.Key == ws.ApiKey);
                if (key == null)
                    throw new ObException("BAD_API_KEY", "Unknown API key");
                return key.Login;
            }

            throw new ObException("BAD_CREDENTIALS", "No password and no API key");
        }

        internal static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        internal static byte[] Hash(Stream content, ObChecksumAlgo algo)
        {
            using (HashAlgorithm h = algo == ObChecksumAlgo.MD5 ? (HashAlgorithm)MD5.Create() : SHA256.Create())
                return h.ComputeHash(content);
        }

        /// <summary>An empty checksum is not checked; else it must be the hash in hex (any case) or Base64.</summary>
        internal static void Check(byte[] hash, string checksum, string error)
        {
            if (!string.IsNullOrEmpty(checksum) && !string.Equals(Hex(hash), checksum, StringComparison.OrdinalIgnoreCase) && Convert.ToBase64String(hash) != checksum)
                throw new ObException("INVALID_REQUEST_PARAMETER", error);
        }
    }

    /// <summary>One call on the loaded state, by the authenticated login.</summary>
    internal class Session
    {
        internal PortalState State;
        internal string Folder;
        internal string Login;
        internal ObWsRequest Ws;

        internal int NewId() { return State.NextId++; }

        internal StoredDocument Document(string id)
        {
            StoredDocument doc = int.TryParse(id, out int n) ? State.Documents.FirstOrDefault(d => d.Id == n) : null;
            return doc ?? throw new ObException("DOCUMENT_NOTFOUND", $"Document {id} not found");
        }

        internal PortalFolder FolderById(string id)
        {
            PortalFolder folder = int.TryParse(id, out int n) ? State.Folders.FirstOrDefault(f => f.Id == n) : null;
            return folder ?? throw new ObException("FOLDER_NOTFOUND", $"Folder {id} not found");
        }

        internal PortalType Type(string id)
        {
            PortalType type = int.TryParse(id, out int n) ? State.Types.FirstOrDefault(t => t.Id == n) : null;
            return type ?? throw new ObException("RESOURCE_NOTFOUND", $"Document type {id} not found");
        }

        /// <summary>Walks a "/"-separated path down from a folder, creating the folders that are missing.</summary>
        internal PortalFolder FolderByPath(string path, int fromId = 1)
        {
            PortalFolder current = FolderById(fromId.ToString());
            foreach (string part in path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                PortalFolder child = State.Folders.FirstOrDefault(f => f.ParentId == current.Id && string.Equals(f.Name, part, StringComparison.OrdinalIgnoreCase));
                if (child == null)
                    State.Folders.Add(child = new PortalFolder { Id = NewId(), ParentId = current.Id, Name = part });
                current = child;
            }
            return current;
        }

        /// <summary>"/" for the root folder, "/A/B/" for folder B in A.</summary>
        internal string FolderPath(int id)
        {
            string path = "/";
            for (PortalFolder f = State.Folders.First(x => x.Id == id); f.Id != 1; f = State.Folders.First(x => x.Id == f.ParentId))
                path = "/" + f.Name + path;
            return path;
        }

        internal HashSet<int> FolderIds(int id, bool recursive)
        {
            var ids = new HashSet<int> { id };
            bool grown = recursive;
            while (grown)
            {
                grown = false;
                foreach (PortalFolder f in State.Folders)
                    if (f.Id != 1 && ids.Contains(f.ParentId) && ids.Add(f.Id))
                        grown = true;
            }
            return ids;
        }

        /// <summary>A document of that name in that folder gets a new version; else a new document is made.</summary>
        internal StoredDocument Place(int folderId, string name, string typeId)
        {
            StoredDocument doc = State.Documents.FirstOrDefault(d => d.FolderId == folderId && string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
            if (doc == null)
                State.Documents.Add(doc = new StoredDocument { Id = NewId(), FolderId = folderId, Name = name, TypeId = typeId });
            return doc;
        }

        /// <summary>Files a typed document by its type's grammar: tree "idFolder&lt;42&gt;/&lt;Field&gt;" and name pattern, fields by name.</summary>
        internal int FileByGrammar(PortalType type, Dictionary<string, string> metadatas, ref string name)
        {
            string Fill(string pattern) => Regex.Replace(pattern, "<([^<>]*)>", m =>
            {
                PortalField field = type.Fields.FirstOrDefault(f => string.Equals(f.Name, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                string value = null;
                if (field != null && metadatas != null)
                    metadatas.TryGetValue(field.Id.ToString(), out value);
                return value ?? "";
            });

            int folderId = 1;
            string tree = type.GrammarTree ?? "";
            Match root = Regex.Match(tree, @"^idFolder<(\d+)>/?");
            if (root.Success)
            {
                folderId = FolderById(root.Groups[1].Value).Id;
                tree = tree.Substring(root.Length);
            }
            folderId = FolderByPath(Fill(tree), folderId).Id;
            if (!string.IsNullOrEmpty(type.GrammarName) && Fill(type.GrammarName).Trim().Length > 0)
                name = Fill(type.GrammarName).Trim() + Path.GetExtension(name);
            return folderId;
        }

        internal void SetMetadatas(StoredDocument doc, Dictionary<string, string> metadatas)
        {
            foreach (KeyValuePair<string, string> pair in metadatas ?? new Dictionary<string, string>())
                doc.Metadatas[pair.Key] = pair.Value ?? "";
            doc.Modified = DateTime.UtcNow;
        }

        /// <summary>The file must exist (else NO_FILE_PASSED) and match its checksum.</summary>
        internal void CheckFile(string file, string checksum, ObChecksumAlgo algo)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                throw new ObException("INVALID_REQUEST_PARAMETER", "NO_FILE_PASSED");
            using (FileStream content = File.OpenRead(file))
                PortalStore.Check(PortalStore.Hash(content, algo), checksum, "BAD_CHECKSUM");
        }

        /// <summary>Stores the file as the document's next version, under the given name.</summary>
        internal void AddVersion(StoredDocument doc, string source, string name)
        {
            int number = doc.Versions.Count + 1;
            string relative = Path.Combine("files", doc.Id.ToString(), number + Path.GetExtension(name));
            string stored = Path.Combine(Folder, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(stored));
            File.Copy(source, stored, true);
            using (FileStream content = File.OpenRead(stored))
                doc.Versions.Add(new StoredVersion { Number = number, File = relative, Md5 = PortalStore.Hex(PortalStore.Hash(content, ObChecksumAlgo.MD5)), Added = DateTime.UtcNow });
            doc.Name = name;
            doc.Modified = DateTime.UtcNow;
        }

        internal string CurrentFile(StoredDocument doc)
        {
            return Path.Combine(Folder, doc.Versions.Last().File);
        }

        internal PortalUpload Upload(string id)
        {
            return State.Uploads.FirstOrDefault(u => u.Id == id) ?? throw new ObException("RESOURCE_NOTFOUND", $"Upload {id} not found");
        }

        internal string UploadFile(string id)
        {
            return Path.Combine(Folder, "uploads", id + ".part");
        }

        /// <summary>Name with the extension of the file, unless it already ends with it.</summary>
        internal static string WithExtension(string name, string file)
        {
            string ext = Path.GetExtension(file ?? "");
            return (name ?? "").EndsWith(ext, StringComparison.OrdinalIgnoreCase) ? name : name + ext;
        }
    }
}
