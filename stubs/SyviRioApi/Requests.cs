// Stands in for the portal's client library (SyviRioApi), which no registry serves: the request
// objects. Each only carries its call's settings and arguments to the facades.
using System.Collections.Generic;
using SyviRioApi.Common.Request;
using SyviRioApi.Common.Serialisation;
using SyviRioApi.Common.Utility;
using SyviRioApi.WSRestV2Response.DocumentTypes;

namespace SyviRioApi.Common.Request
{
    public abstract class ObRequest
    {
        protected ObRequest(ObWsRequest ws) { Ws = ws; }

        internal ObWsRequest Ws { get; }
    }
}

namespace SyviRioApi.WSRestV3Request.ApiKey
{
    public class ObRequestGetApiKeys : ObRequest
    {
        public ObRequestGetApiKeys(ObWsRequest ws) : base(ws) { }
    }

    public class ObRequestAddApiKey : ObRequest
    {
        internal readonly string Description;
        public ObRequestAddApiKey(ObWsRequest ws, string description) : base(ws) { Description = description; }
    }
}

namespace SyviRioApi.WSRestV3Request.Browse
{
    public class ObRequestAddDocument : ObRequest
    {
        internal readonly Document2 Document; internal readonly string Checksum; internal readonly ObChecksumAlgo Algo; internal readonly string UploadId;
        public ObRequestAddDocument(ObWsRequest ws, Document2 document, string checksum, ObChecksumAlgo algo, string uploadId) : base(ws)
        {
            Document = document; Checksum = checksum; Algo = algo; UploadId = uploadId;
        }
    }

    public class ObRequestUploadDocumentByChunk : ObRequest
    {
        internal readonly byte[] Chunk; internal readonly string UploadId; internal readonly string Offset; internal readonly string ChunkChecksum; internal readonly ObChecksumAlgo Algo;
        public ObRequestUploadDocumentByChunk(ObWsRequest ws, byte[] chunk, string uploadId, string offset, string chunkChecksum, ObChecksumAlgo algo) : base(ws)
        {
            Chunk = chunk; UploadId = uploadId; Offset = offset; ChunkChecksum = chunkChecksum; Algo = algo;
        }
    }

    public class ObRequestAddDocumentVersions : ObRequest
    {
        internal readonly List<DocumentVersionInputV3> Versions; internal readonly List<string> Checksums; internal readonly ObChecksumAlgo Algo; internal readonly string IdDocument;
        public ObRequestAddDocumentVersions(ObWsRequest ws, List<DocumentVersionInputV3> versions, List<string> checksums, ObChecksumAlgo algo, string idDocument) : base(ws)
        {
            Versions = versions; Checksums = checksums; Algo = algo; IdDocument = idDocument;
        }
    }
}

namespace SyviRioApi.WSRestV2Request
{
    public class ObRequestVersion : ObRequest
    {
        public ObRequestVersion(ObWsRequest ws) : base(ws) { }
    }
}

namespace SyviRioApi.WSRestV2Request.Documents
{
    public class ObRequestDocumentPut : ObRequest
    {
        internal readonly string IdDocument; internal readonly string FilePath; internal readonly string Comment; internal readonly string Checksum; internal readonly ObChecksumAlgo Algo;
        public ObRequestDocumentPut(ObWsRequest ws, string idDocument, string filePath, string comment, string checksum, ObChecksumAlgo algo) : base(ws)
        {
            IdDocument = idDocument; FilePath = filePath; Comment = comment; Checksum = checksum; Algo = algo;
        }
    }

    public class ObRequestCreateDocumentPost : ObRequest
    {
        internal readonly Document2 Document; internal readonly string Comment; internal readonly string Checksum;
        public ObRequestCreateDocumentPost(ObWsRequest ws, Document2 document, string comment, string checksum) : base(ws)
        {
            Document = document; Comment = comment; Checksum = checksum;
        }
    }

    public class ObRequestDocumentPost : ObRequest
    {
        internal readonly Document2 Document; internal readonly string Comment;
        public ObRequestDocumentPost(ObWsRequest ws, Document2 document, string comment) : base(ws) { Document = document; Comment = comment; }
    }

    public class ObRequestDocumentDownload : ObRequest
    {
        internal readonly string IdDocument;
        public ObRequestDocumentDownload(ObWsRequest ws, string idDocument, bool asPdf, string idVersion) : base(ws) { IdDocument = idDocument; }
    }

    public class ObRequestDocumentGET : ObRequest
    {
        internal readonly string IdDocument;
        public ObRequestDocumentGET(ObWsRequest ws, string idDocument) : base(ws) { IdDocument = idDocument; }
    }
}

namespace SyviRioApi.WSRestV2Request.DocumentTypes
{
    public class ObRequestDocumentTypesGET : ObRequest
    {
        public ObRequestDocumentTypesGET(ObWsRequest ws) : base(ws) { }
    }

    public class ObRequestDocumentTypesPOST : ObRequest
    {
        internal readonly string Name; internal readonly Grammar Grammar; internal readonly string IsActiveRule;
        public ObRequestDocumentTypesPOST(ObWsRequest ws, string name, Grammar grammar, string isActiveRule) : base(ws)
        {
            Name = name; Grammar = grammar; IsActiveRule = isActiveRule;
        }
    }

    public class ObRequestCreateMetadata : ObRequest
    {
        internal readonly string IdDocumentType; internal readonly string Name; internal readonly string Type; internal readonly string Values; internal readonly string Mandatory;
        public ObRequestCreateMetadata(ObWsRequest ws, string idDocumentType, string name, string type, string values, string defaultValue, string mandatory, string unique) : base(ws)
        {
            IdDocumentType = idDocumentType; Name = name; Type = type; Values = values; Mandatory = mandatory;
        }
    }
}

namespace SyviRioApi.WSRestV2Request.Folders
{
    public class ObRequestFolderGet : ObRequest
    {
        internal readonly string IdParentFolder;
        public ObRequestFolderGet(ObWsRequest ws, string idParentFolder, string kind, string orderBy, string page, string itemsPerPage) : base(ws) { IdParentFolder = idParentFolder; }
    }
}

namespace SyviRioApi.WSRestV2Request.DocumentsQueue
{
    public class ObRequestQueuePOST : ObRequest
    {
        internal readonly string FilePath;
        public ObRequestQueuePOST(ObWsRequest ws, string filePath) : base(ws) { FilePath = filePath; }
    }
}

namespace SyviRioApi.WSRestRequest.PostRequest
{
    public class ObPostRequestAddComment : ObRequest
    {
        internal readonly string IdDocument; internal readonly string Comment;
        public ObPostRequestAddComment(ObWsRequest ws, string idDocument, string idVersion, string comment) : base(ws) { IdDocument = idDocument; Comment = comment; }
    }
}

namespace SyviRioApi.WSSyncToolsRequest.Folders
{
    public class ObRequestFolderFilesGET : ObRequest
    {
        internal readonly string FolderId; internal readonly string Date; internal readonly string Recursive; internal readonly string Page; internal readonly string ItemsPerPage;
        public ObRequestFolderFilesGET(ObWsRequest ws, string folderId, string date, string recursive, string page, string itemsPerPage) : base(ws)
        {
            FolderId = folderId; Date = date; Recursive = recursive; Page = page; ItemsPerPage = itemsPerPage;
        }
    }
}
