// Stands in for the portal's client library (SyviRioApi), which no registry serves: the three
// facades the program calls. Each call does its work on the portal folder kept by PortalStore and
// answers ObException with the portal's error codes for wrong input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using SyviRioApi.Common;
using SyviRioApi.Common.Serialisation;
using SyviRioApi.Common.Utility;
using SyviRioApi.Store;
using SyviRioApi.WSRestRequest.PostRequest;
using SyviRioApi.WSRestResponse.PostResponse;
using SyviRioApi.WSRestV2Request;
using SyviRioApi.WSRestV2Request.Documents;
using SyviRioApi.WSRestV2Request.DocumentsQueue;
using SyviRioApi.WSRestV2Request.DocumentTypes;
using SyviRioApi.WSRestV2Request.Folders;
using SyviRioApi.WSRestV2Response;
using SyviRioApi.WSRestV2Response.Documents;
using SyviRioApi.WSRestV2Response.DocumentTypes;
using SyviRioApi.WSRestV2Response.Folders;
using SyviRioApi.WSRestV2Response.GroupsUsers;
using SyviRioApi.WSRestV3Request.ApiKey;
using SyviRioApi.WSRestV3Request.Browse;
using SyviRioApi.WSRestV3Response.ApiKey;
using SyviRioApi.WSRestV3Response.Browse;
using SyviRioApi.WSSyncToolsRequest.Folders;
using SyviRioApi.WSSyncToolsResponse.Folders;

namespace SyviRioApi
{
    public static class WSRestV3Facade
    {
        /// <summary>The API keys of the authenticated login.</summary>
        public static ObResponseGetApiKeys GetApiKeys(ObRequestGetApiKeys r)
        {
            return PortalStore.Run(r.Ws, s => new ObResponseGetApiKeys
            {
                ApiKeys = s.State.ApiKeys.Where(k => k.Login == s.Login).Select(k => new ApiKeyItem { description = k.Description, api_key = k.Key }).ToList()
            });
        }

        public static ObResponseAddApiKeys AddApiKey(ObRequestAddApiKey r)
        {
            return PortalStore.Run(r.Ws, s =>
            {
                var key = new PortalApiKey { Login = s.Login, Description = r.Description, Key = Guid.NewGuid().ToString("N") };
                s.State.ApiKeys.Add(key);
                return new ObResponseAddApiKeys { ApiKey = new ApiKeyItem { description = key.Description, api_key = key.Key } };
            });
        }

        /// <summary>
        /// Adds a document from Document2.file, or from a finished chunked upload when uploadId is
        /// set (the name then already has its extension). With a path it goes into that folder
        /// (missing folders are made); else its type's grammar files it. Same name in the same
        /// folder: a new version of that document.
        /// </summary>
        public static ObResponseAddDocument AddDocument(ObRequestAddDocument r)
        {
            return PortalStore.Run(r.Ws, s =>
            {
                Document2 d = r.Document;
                bool chunked = !string.IsNullOrEmpty(r.UploadId);
                string source = chunked ? s.UploadFile(s.Upload(r.UploadId).Id) : d.file;
                string name = chunked ? d.name : Session.WithExtension(d.name, d.file);
                s.CheckFile(source, r.Checksum, r.Algo);
                string typeId = string.IsNullOrEmpty(d.type) ? "1" : d.type;
                PortalType type = s.Type(typeId);
                int folderId = string.IsNullOrEmpty(d.path) ? s.FileByGrammar(type, d.metadatas, ref name) : s.FolderByPath(d.path).Id;
                StoredDocument doc = s.Place(folderId, name, typeId);
                s.SetMetadatas(doc, d.metadatas);
                s.AddVersion(doc, source, name);
                if (chunked)
                {
                    s.State.Uploads.RemoveAll(u => u.Id == r.UploadId);
                    File.Delete(source);
                }
                return new ObResponseAddDocument { IdDocument = doc.Id.ToString() };
            });
        }

        /// <summary>Appends one chunk. Chunks come in order: offset must be the size received so far.</summary>
        public static ObResponseUploadDocumentByChunk UploadDocumentByChunk(ObRequestUploadDocumentByChunk r)
        {
            return PortalStore.Run(r.Ws, s =>
            {
                PortalUpload upload = string.IsNullOrEmpty(r.UploadId) ? new PortalUpload { Id = Guid.NewGuid().ToString("N"), Login = s.Login } : s.Upload(r.UploadId);
                long offset = 0;
                if (!string.IsNullOrEmpty(r.Offset) && !long.TryParse(r.Offset, out offset) || offset != upload.Size)
                    throw new ObException("INVALID_REQUEST_PARAMETER", $"BAD_OFFSET {r.Offset}, expected {upload.Size}");
                using (var chunk = new MemoryStream(r.Chunk))
                    PortalStore.Check(PortalStore.Hash(chunk, r.Algo), r.ChunkChecksum, "BAD_CHUNK_CHECKSUM");
                if (string.IsNullOrEmpty(r.UploadId))
                    s.State.Uploads.Add(upload);
                Directory.CreateDirectory(Path.Combine(s.Folder, "uploads"));
                using (var part = new FileStream(s.UploadFile(upload.Id), FileMode.Append, FileAccess.Write))
                    part.Write(r.Chunk, 0, r.Chunk.Length);
                upload.Size += r.Chunk.Length;
                var answer = new Dictionary<string, string> { { "offset", upload.Size.ToString() }, { "uploadId", upload.Id } };
                return new ObResponseUploadDocumentByChunk { Result = new JavaScriptSerializer().Serialize(answer) };
            });
        }

        /// <summary>Adds each file as a new version; the document takes the version's extension.</summary>
        public static void AddVersions(ObRequestAddDocumentVersions r)
        {
            PortalStore.Run<object>(r.Ws, s =>
            {
                StoredDocument doc = s.Document(r.IdDocument);
                for (int i = 0; i < r.Versions.Count; i++)
                {
                    DocumentVersionInputV3 v = r.Versions[i];
                    string ext = string.IsNullOrEmpty(v.extension) ? Path.GetExtension(v.filePath) : (v.extension.StartsWith(".") ? v.extension : "." + v.extension);
                    s.CheckFile(v.filePath, r.Checksums != null && i < r.Checksums.Count ? r.Checksums[i] : null, r.Algo);
                    s.AddVersion(doc, v.filePath, Path.GetFileNameWithoutExtension(doc.Name) + ext);
                }
                return null;
            });
        }
    }

    public static class WSRestV2Facade
    {
        public static ObResponseStatus DocumentPut(ObRequestDocumentPut r)
        {
            return PortalStore.Run(r.Ws, s =>
            {
                StoredDocument doc = s.Document(r.IdDocument);
                s.CheckFile(r.FilePath, r.Checksum, r.Algo);
                s.AddVersion(doc, r.FilePath, Path.GetFileNameWithoutExtension(doc.Name) + Path.GetExtension(r.FilePath));
                if (!string.IsNullOrEmpty(r.Comment))
                    doc.Comments.Add(new StoredComment { Login = s.Login, Text = r.Comment, Date = DateTime.UtcNow });
                return new ObResponseStatus { StatusCode = 200 };
            });
        }

        /// <summary>Adds a document from Document2.file into folder idParentFolder.</summary>
        public static ObResponseCreateDocumentPost CreateDocumentPost(ObRequestCreateDocumentPost r)
        {
            return PortalStore.Run(r.Ws, s =>
            {
                Document2 d = r.Document;
                PortalFolder folder = s.FolderById(d.idParentFolder);
                string typeId = string.IsNullOrEmpty(d.type) ? "1" : s.Type(d.type).Id.ToString();
                s.CheckFile(d.file, r.Checksum, ObChecksumAlgo.SHA256);
                string name = Session.WithExtension(d.name, d.file);
                StoredDocument doc = s.Place(folder.Id, name, typeId);
                s.SetMetadatas(doc, d.metadatas);
                s.AddVersion(doc, d.file, name);
                if (!string.IsNullOrEmpty(r.Comment))
                    doc.Comments.Add(new StoredComment { Login = s.Login, Text = r.Comment, Date = DateTime.UtcNow });
                return new ObResponseCreateDocumentPost { ContentLocation = $"{r.Ws.BaseUrl}/api/v2/documents/{doc.Id}" };
            });
        }

        /// <summary>Sets the metadata values of document Document2.idDocument.</summary>
        public static ObResponseStatus DocumentPost(ObRequestDocumentPost r)
        {
            return PortalStore.Run(r.Ws, s =>
            {
                s.SetMetadatas(s.Document(r.Document.idDocument), r.Document.metadatas);
                return new ObResponseStatus { StatusCode = 200 };
            });
        }

        public static ObResponseDocumentTypesGET DocumentTypes(ObRequestDocumentTypesGET r)
        {
            return PortalStore.Run(r.Ws, s => new ObResponseDocumentTypesGET
            {
                DocumentTypes = new DocumentTypesObj { types = s.State.Types.Select(ToDocumentType).ToList() }
            });
        }

        public static ObResponseDocumentTypesPOST AddDocumentType(ObRequestDocumentTypesPOST r)
        {
            return PortalStore.Run(r.Ws, s =>
            {
                if (string.IsNullOrWhiteSpace(r.Name))
                    throw new ObException("INVALID_REQUEST_PARAMETER", "Document type name is empty");
                var type = new PortalType { Id = s.NewId(), Name = r.Name, Active = r.IsActiveRule == "1" || string.Equals(r.IsActiveRule, "true", StringComparison.OrdinalIgnoreCase), GrammarName = r.Grammar?.name, GrammarTree = r.Grammar?.tree };
                s.State.Types.Add(type);
                return new ObResponseDocumentTypesPOST { DocumentType = ToDocumentType(type) };
            });
        }

        /// <summary>Adds a field to a document type; a ListOfValues field takes its values from the ';'-separated list.</summary>
        public static void AddMetadata(ObRequestCreateMetadata r)
        {
            PortalStore.Run<object>(r.Ws, s =>
            {
                PortalType type = s.Type(r.IdDocumentType);
                if (string.IsNullOrWhiteSpace(r.Name) || string.IsNullOrWhiteSpace(r.Type))
                    throw new ObException("INVALID_REQUEST_PARAMETER", "Metadata name or type is empty");
                type.Fields.Add(new PortalField
                {
                    Id = s.NewId(),
                    Name = r.Name,
                    Type = r.Type,
                    Mandatory = string.Equals(r.Mandatory, "true", StringComparison.OrdinalIgnoreCase),
                    List = r.Type == "ListOfValues" ? (r.Values ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList() : null
                });
                return null;
            });
        }

        /// <summary>The child folders of idParentFolder, by name.</summary>
        public static ObResponseFolderGet FolderGet(ObRequestFolderGet r)
        {
            return PortalStore.Run(r.Ws, s =>
            {
                PortalFolder parent = s.FolderById(r.IdParentFolder);
                List<Folder> folders = s.State.Folders.Where(f => f.ParentId == parent.Id && f.Id != 1).OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(f => new Folder { folder = new FolderItem { idFolder = f.Id.ToString(), name = f.Name } }).ToList();
                return new ObResponseFolderGet { FolderGetObj = new FolderGetObj { folders = folders } };
            });
        }

        /// <summary>The portal's version and the authenticated user.</summary>
        public static ObResponseVersion Version(ObRequestVersion r)
        {
            return PortalStore.Run(r.Ws, s => new ObResponseVersion
            {
                Version = new VersionObj { app = new AppInfo { version = "6.11.4" }, user = new User { username = s.Login } }
            });
        }

        /// <summary>Pushes a file into the portal's processing queue (kept in the queue folder).</summary>
        public static void QueuePost(ObRequestQueuePOST r)
        {
            PortalStore.Run<object>(r.Ws, s =>
            {
                if (string.IsNullOrEmpty(r.FilePath) || !File.Exists(r.FilePath))
                    throw new ObException("INVALID_REQUEST_PARAMETER", "NO_FILE_PASSED");
                int id = s.NewId();
                string queued = Path.Combine("queue", id + "_" + Path.GetFileName(r.FilePath));
                Directory.CreateDirectory(Path.Combine(s.Folder, "queue"));
                File.Copy(r.FilePath, Path.Combine(s.Folder, queued));
                s.State.Queue.Add(new PortalQueueItem { Id = id, File = queued, Login = s.Login, Added = DateTime.UtcNow });
                return null;
            });
        }

        /// <summary>Writes the current version of the document to outputFilePath.</summary>
        public static ObResponseDocumentDownload DocumentDownload(ObRequestDocumentDownload r, string outputFilePath)
        {
            return PortalStore.Run(r.Ws, s =>
            {
                File.Copy(s.CurrentFile(s.Document(r.IdDocument)), outputFilePath, true);
                return new ObResponseDocumentDownload();
            });
        }

        /// <summary>The document with its type id and metadata values (every field of its type, in order).</summary>
        public static ObResponseDocumentGET DocumentGet(ObRequestDocumentGET r)
        {
            return PortalStore.Run(r.Ws, s =>
            {
                StoredDocument doc = s.Document(r.IdDocument);
                PortalType type = s.State.Types.FirstOrDefault(t => t.Id.ToString() == doc.TypeId);
                IEnumerable<string> ids = type != null && type.Fields.Any() ? type.Fields.Select(f => f.Id.ToString()) : doc.Metadatas.Keys;
                return new ObResponseDocumentGET
                {
                    DocumentGET = new DocumentGETObj
                    {
                        document = new DocumentHeader { idDocument = doc.Id.ToString(), name = doc.Name, typeId = doc.TypeId },
                        metadatas = ids.Select(id => new DocumentMetadataItem { metadata = new Metadata2 { idMetadata = id, value = doc.Metadatas.TryGetValue(id, out string v) ? v : "" } }).ToList()
                    }
                };
            });
        }

        /*
         * Folder-files listing, one page per call, written to outputFilePath as CSV
         * (read back by DIUtility.ImportDmsData into PortalDocument):
         * - UTF-8 without BOM, lines end with CRLF, separator ';', no quoting.
         * - First line is the header: Id;Checksum;Status;Path
         * - Then one line per document: Id = portal document id (int); Checksum = lowercase hex MD5 of
         *   the document's current content (same form as DIConst.EmptyfileChecksum); Status = 2 (stored
         *   on the portal); Path = portal path of the file: "/" + the folder names below the root
         *   folder (id 1) + "/" + name with extension, e.g. /Invoices/2024/a.pdf (a file in the root:
         *   /a.pdf). Path is the last column and may itself hold ';': split each line into at most 4.
         * - Documents of the folder (and of all its sub-folders when recursive is "True"), modified
         *   (added, new version, metadata changed) at or after date (DIConst.PortalDateFormat, UTC;
         *   "" = all), ordered by Id; page N (from 1) holds items (N-1)*itemsPerPage+1 .. N*itemsPerPage.
         *   A page past the end holds the header only.
         * - nextPageLink: "" on the last page, else
         *   "<http(s)://address:port>/api/synctools/folders/<folderId>/files?date=<date>&recursive=<recursive>&page=<next page>&itemsPerPage=<itemsPerPage>"
         *   (DMSHelper.GetDmsDataForFolder returns its page number).
         */
        public static ObResponseFolderFilesGET FolderFilesGet(ObRequestFolderFilesGET r, string outputFilePath, out string nextPageLink)
        {
            nextPageLink = PortalStore.Run(r.Ws, s =>
            {
                PortalFolder folder = s.FolderById(r.FolderId);
                DateTime since = DateTime.MinValue;
                if (!string.IsNullOrEmpty(r.Date) && !DateTime.TryParseExact(r.Date, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out since))
                    throw new ObException("INVALID_REQUEST_PARAMETER", "Bad date " + r.Date);
                int page = string.IsNullOrEmpty(r.Page) ? 1 : int.Parse(r.Page);
                int perPage = string.IsNullOrEmpty(r.ItemsPerPage) ? 5000 : int.Parse(r.ItemsPerPage);
                if (page < 1 || perPage < 1)
                    throw new ObException("INVALID_REQUEST_PARAMETER", "Bad page or itemsPerPage");
                HashSet<int> folders = s.FolderIds(folder.Id, string.Equals(r.Recursive, "True", StringComparison.OrdinalIgnoreCase));
                List<StoredDocument> docs = s.State.Documents.Where(d => folders.Contains(d.FolderId) && d.Modified >= since).OrderBy(d => d.Id).ToList();
                var csv = new StringBuilder("Id;Checksum;Status;Path\r\n");
                foreach (StoredDocument d in docs.Skip((page - 1) * perPage).Take(perPage))
                    csv.Append($"{d.Id};{d.Versions.Last().Md5};2;{s.FolderPath(d.FolderId)}{d.Name}\r\n");
                File.WriteAllText(outputFilePath, csv.ToString(), new UTF8Encoding(false));
                return docs.Count > page * perPage
                    ? $"{r.Ws.BaseUrl}/api/synctools/folders/{folder.Id}/files?date={Uri.EscapeDataString(r.Date ?? "")}&recursive={r.Recursive}&page={page + 1}&itemsPerPage={perPage}"
                    : "";
            });
            return new ObResponseFolderFilesGET();
        }

        private static DocumentType ToDocumentType(PortalType t)
        {
            return new DocumentType
            {
                type = new DocumentTypeObject
                {
                    id = t.Id.ToString(),
                    name = t.Name,
                    rule = new DocumentTypeRule { active = t.Active },
                    metadatas = t.Fields.Select(f => new DocumentTypeMetadata { metadata = new DocumentTypeMetadataField { id = f.Id.ToString(), name = f.Name, type = f.Type, mandatory = f.Mandatory, list = f.List } }).ToList()
                }
            };
        }
    }

    public static class WSRestFacade
    {
        public static ObPostResponseAddComment AddComment(ObPostRequestAddComment r)
        {
            return PortalStore.Run(r.Ws, s =>
            {
                StoredDocument doc = s.Document(r.IdDocument);
                if (string.IsNullOrWhiteSpace(r.Comment))
                    throw new ObException("INVALID_REQUEST_PARAMETER", "Comment is empty");
                doc.Comments.Add(new StoredComment { Login = s.Login, Text = r.Comment, Date = DateTime.UtcNow });
                return new ObPostResponseAddComment();
            });
        }
    }
}
