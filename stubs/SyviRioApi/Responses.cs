// Stands in for the portal's client library (SyviRioApi), which no registry serves: the answers
// of the facades, with the members the program reads.
using System;
using System.Collections.Generic;
using SyviRioApi.Common.Serialisation;

namespace SyviRioApi.WSRestV3Response.ApiKey
{
    public class ApiKeyItem
    {
        public string description { get; set; }
        public string api_key { get; set; }
    }

    public class ObResponseGetApiKeys : IDisposable
    {
        public List<ApiKeyItem> ApiKeys { get; set; }
        public void Dispose() { }
    }

    public class ObResponseAddApiKeys : IDisposable
    {
        public ApiKeyItem ApiKey { get; set; }
        public void Dispose() { }
    }
}

namespace SyviRioApi.WSRestV3Response.Browse
{
    public class ObResponseAddDocument
    {
        public string IdDocument { get; set; }
    }

    public class ObResponseUploadDocumentByChunk
    {
        /// <summary>Raw JSON answer: {"offset":"next offset","uploadId":"id"}.</summary>
        public string Result { get; set; }
    }
}

namespace SyviRioApi.WSRestV2Response
{
    public class ObResponseVersion
    {
        public VersionObj Version { get; set; }
    }

    public class VersionObj
    {
        public AppInfo app { get; set; }
        public object user { get; set; }
    }

    public class AppInfo
    {
        public string version { get; set; }
    }
}

namespace SyviRioApi.WSRestV2Response.GroupsUsers
{
    public class User
    {
        public string username { get; set; }
    }
}

namespace SyviRioApi.WSRestV2Response.Documents
{
    public class ObResponseStatus
    {
        public int? StatusCode { get; set; }
    }

    public class ObResponseCreateDocumentPost
    {
        public string ContentLocation { get; set; }
    }

    public class ObResponseDocumentDownload : IDisposable
    {
        public void Dispose() { }
    }

    public class ObResponseDocumentGET
    {
        public DocumentGETObj DocumentGET { get; set; }
    }

    public class DocumentGETObj
    {
        public DocumentHeader document { get; set; }
        public List<DocumentMetadataItem> metadatas { get; set; }
    }

    public class DocumentHeader
    {
        public string idDocument { get; set; }
        public string name { get; set; }
        public string typeId { get; set; }
    }

    public class DocumentMetadataItem
    {
        public Metadata2 metadata { get; set; }
    }
}

namespace SyviRioApi.WSRestV2Response.DocumentTypes
{
    public class Grammar
    {
        public string name { get; set; }
        public string tree { get; set; }
    }

    public class DocumentType
    {
        public DocumentTypeObject type { get; set; }
    }

    public class DocumentTypeObject
    {
        public string id { get; set; }
        public string name { get; set; }
        public DocumentTypeRule rule { get; set; }
        public List<DocumentTypeMetadata> metadatas { get; set; }
    }

    public class DocumentTypeRule
    {
        public bool active { get; set; }
    }

    public class DocumentTypeMetadata
    {
        public DocumentTypeMetadataField metadata { get; set; }
    }

    public class DocumentTypeMetadataField
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public bool mandatory { get; set; }
        public List<string> list { get; set; }
    }

    public class DocumentTypesObj
    {
        public List<DocumentType> types { get; set; }
    }

    public class ObResponseDocumentTypesGET
    {
        public DocumentTypesObj DocumentTypes { get; set; }
    }

    public class ObResponseDocumentTypesPOST
    {
        public DocumentType DocumentType { get; set; }
    }
}

namespace SyviRioApi.WSRestV2Response.Folders
{
    public class ObResponseFolderGet
    {
        public FolderGetObj FolderGetObj { get; set; }
    }

    public class FolderGetObj
    {
        public List<Folder> folders { get; set; }
    }
}

namespace SyviRioApi.WSRestResponse.PostResponse
{
    public class ObPostResponseAddComment
    {
    }
}

namespace SyviRioApi.WSSyncToolsResponse.Folders
{
    public class ObResponseFolderFilesGET : IDisposable
    {
        public void Dispose() { }
    }
}
