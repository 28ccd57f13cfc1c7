/*
 * Wraps calls to a document portal's web API for an importer: API keys, document and version
 * upload, resumable chunked upload, metadata, comments, folders, document types, and a paged
 * export of folder contents to CSV files. Every portal call builds its request through
 * CreateObWsRequest, which takes credentials, timeout and proxy from the portal and proxy configs,
 * with the proxy coming from CreateProxy. Most methods catch the portal's own exception type,
 * WebException and any other Exception, then rethrow a plain Exception whose text
 * GetExceptionMessage maps to a resource message. Chunked upload keeps its progress in UploadId,
 * Offset and ChunkIndex on the Document, and SplitandSendFilebyChunk returns the server's upload
 * id. GetFolderFilesModified drives GetDmsDataForFolder page by page and reads each CSV page back
 * into PortalDocument records.
 */
using DataImporterDAO;
using static DataImporterDAO.DIEnum;
using DICommon.Resources;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;

namespace DICommon.DMS
{
    /// <summary>
    /// Holds no per-call state of its own: each portal call builds a fresh request through
    /// CreateObWsRequest, and the progress of a chunked upload lives on the Document passed in.
    /// </summary>
    public static class DMSHelper
    {
        /// <summary>
        /// Tags passed to GetExceptionMessage that pick how a caught exception becomes text. The
        /// WebException and ObException tags have their own switch cases there; the Exception tag
        /// matches no case, so it always yields the default error text.
        /// </summary>
        private const string Exception = "Exception";
        private const string WebException = "WebException";
        private const string ObException = "ObException";

        /// <summary>
        /// Compared with an ObException's message in GetExceptionMessage. A match gives the
        /// file-not-found text whenever the exception's code is empty or is a known code.
        /// </summary>
        private const string NoFilePassedMessage = "NO_FILE_PASSED";

        /// <summary>
        /// Description that marks the importer's key among the account's API keys. GetApiKey reuses
        /// the first key with this description and creates one with it when none exists.
        /// </summary>
        private const string DescriptionAPIKey = "DATAIMPORTER";
        /// <summary>
        /// HTTP status that AddVersion and UpdateDocumentMetadata treat as success. Any other
        /// status only skips the success log; no error is raised for it.
        /// </summary>
        private const int SuccessCode = 200;

        public static VersionComparator DmsVersion { get; set; }

        /// <summary>
        /// Returns the API key for the account in portalConfig, adding one if needed. Address,
        /// login and password must be non-empty and the port non-zero, otherwise a plain Exception
        /// with a fixed text is thrown before any network call. For example, if the account has
        /// keys described "EXPORT" and "DATAIMPORTER", the second key's value is returned. With
        /// only "EXPORT", a new "DATAIMPORTER" key is added and its value returned. Both responses
        /// are disposed in the finally block, whether or not the calls succeed.
        /// </summary>
        public static string GetApiKey(PortalConfig portalConfig, ProxyConfig proxyConfig)
        {
            LogManager.Debug($"Start GetApiKey ({portalConfig.Address}:{portalConfig.Port}, {portalConfig.Login})", typeof(DMSHelper), null);
            string key = string.Empty;
            SyviRioApi.WSRestV3Response.ApiKey.ObResponseGetApiKeys response = null;
            SyviRioApi.WSRestV3Response.ApiKey.ObResponseAddApiKeys responseKey = null;

            try
            {
                // check if mandatory fields are entered
                if (string.IsNullOrEmpty(portalConfig.Address) || portalConfig.Port == 0 || string.IsNullOrEmpty(portalConfig.Login) || string.IsNullOrEmpty(portalConfig.Password))
                {
                    throw new Exception("Fields mandatory not entered");
                }

                response = SyviRioApi.WSRestV3Facade.GetApiKeys(new SyviRioApi.WSRestV3Request.ApiKey.ObRequestGetApiKeys(CreateObWsRequest(portalConfig, proxyConfig)));
                // A key is added only when no key carries the importer description, so repeated
                // calls reuse the same key. In the else branch a match is known to exist, so
                // FirstOrDefault there does not return null.
                if (response.ApiKeys == null || !response.ApiKeys.Any() || !response.ApiKeys.Where(x => x.description == DescriptionAPIKey).Any())
                {
                    // The new key is read from the add response, which the finally block disposes
                    // in the same way as the listing response.
                    responseKey = SyviRioApi.WSRestV3Facade.AddApiKey(new SyviRioApi.WSRestV3Request.ApiKey.ObRequestAddApiKey(CreateObWsRequest(portalConfig, proxyConfig), DescriptionAPIKey));
                    key = responseKey.ApiKey.api_key;
                }
                else
                {
                    key = response.ApiKeys.Where(x => x.description == DescriptionAPIKey).FirstOrDefault().api_key;
                }
            }
            catch (SyviRioApi.Common.ObException ex)
            {
                LogManager.Error("Error GetApiKey", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, ObException));
            }
            catch (WebException ex)
            {
                LogManager.Error("Error GetApiKey", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, WebException));
            }
            catch (Exception ex)
            {
                // Exceptions of exactly type Exception include the ones thrown by
                // CreateObWsRequest and CreateProxy, whose texts are already mapped, so they pass
                // through unchanged. Subclasses of Exception get the default error text instead.
                LogManager.Error("Error GetApiKey", typeof(DMSHelper), ex);
                // A plain Exception already carries its message for the user (the checks above).
                throw new Exception(ex.GetType() == typeof(Exception) ? ex.Message : GetExceptionMessage(ex, Exception));
            }
            finally
            {
                if (response != null)
                {
                    response.Dispose();
                    response = null;
                }

                if (responseKey != null)
                {
                    responseKey.Dispose();
                    responseKey = null;
                }
            }

            LogManager.Debug("End GetApiKey", typeof(DMSHelper), null);
            return key;
        }

        /// <summary>
        /// Checks that the configured API key is set and that listing API keys with it returns at
        /// least one key. It returns nothing and signals failure only by throwing. An empty key
        /// fails before any network call with the empty-key resource text, and an empty or null key
        /// list gives the no-key-found text. Both are plain Exceptions, so the last catch keeps
        /// their messages.
        /// </summary>
        public static void ValidateApiKey(DIConfig diConfig)
        {
            LogManager.Debug("Start ValidateApiKey", typeof(DMSHelper), null);
            SyviRioApi.WSRestV3Response.ApiKey.ObResponseGetApiKeys response = null;

            try
            {
                if (string.IsNullOrEmpty(diConfig.PortalConfig.ApiKey))
                {
                    throw new Exception(Resource.DataImporter_EmptyApiKey);
                }
                else
                {
                    LogManager.Debug("API KEY provided", typeof(PortalConfig), null);
                    // The listing uses a request built from the same configs, so a key the portal
                    // refuses surfaces here as a portal or web exception and gets a mapped
                    // message.
                    response = SyviRioApi.WSRestV3Facade.GetApiKeys(new SyviRioApi.WSRestV3Request.ApiKey.ObRequestGetApiKeys(CreateObWsRequest(diConfig.PortalConfig, diConfig.ProxyConfig)));
                    if (response.ApiKeys == null || !response.ApiKeys.Any())
                    {
                        throw new Exception(Resource.DataImporter_NoApiKeyFound);
                    }
                }
            }
            catch (SyviRioApi.Common.ObException ex)
            {
                LogManager.Error("Error ValidateApiKey", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, ObException));
            }
            catch (WebException ex)
            {
                LogManager.Error("Error ValidateApiKey", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, WebException));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error ValidateApiKey", typeof(DMSHelper), ex);
                // A plain Exception already carries its message for the user (the checks above).
                throw new Exception(ex.GetType() == typeof(Exception) ? ex.Message : GetExceptionMessage(ex, Exception));
            }
            finally
            {
                if (response != null)
                {
                    response.Dispose();
                    response = null;
                }
            }

            LogManager.Debug("End ValidateApiKey", typeof(DMSHelper), null);
        }

        /// <summary>
        /// Creates a document on the portal from a file and its metadata, and returns the portal's
        /// numeric document id. The record is named after the file without its extension and filed
        /// under the document's filing category. The SHA-256 checksum is computed before the try
        /// block, so a failure reading the file reaches the caller unwrapped. Failures inside the
        /// try are rethrown with the original kept as inner exception. A non-numeric id from the
        /// portal fails int.Parse and gets the default error text.
        /// </summary>
        public static int AddDocument(DIConfig diConfig, string documentPath, List<DocumentMetadata> metadatas, Document document, bool useRemoteFolder, RemoteFolderParams remoteFolderParams, string uploadId)
        {
            int idDocumentPortal = 0;
            LogManager.Debug($"Start AddDocument (IdDocument {document.Id}, Path {documentPath}) ", typeof(DMSHelper), null);

            // Builds one entry per portal metadata id, compared without case. The value is the
            // first non-empty MetaValue for that id, or null if all of them are empty. For
            // example, ("Ref", "") and ("REF", "42") give a single key "Ref" with value "42",
            // because the group key takes the casing of the first item.
            Dictionary<string, string> dic = metadatas.GroupBy(p => p.MetaIdPortal, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.FirstOrDefault(docMetadata => !string.IsNullOrEmpty(docMetadata.MetaValue))?.MetaValue, StringComparer.OrdinalIgnoreCase);
            SyviRioApi.Common.Serialisation.Document2 dms3Document = new SyviRioApi.Common.Serialisation.Document2
            {
                name = Path.GetFileNameWithoutExtension(documentPath),
                file = documentPath,
                type = document.IdFilingCategory,
                metadatas = dic
            };

            string obChecksum = DIUtility.CalculateChecksum(useRemoteFolder, documentPath, remoteFolderParams);
            try
            {
                // A non-empty upload id comes from the chunked upload in UploadChunks. In that
                // case the document's Extension is appended to the name; otherwise the name stays
                // without its extension.
                if(!string.IsNullOrEmpty(uploadId)){dms3Document.name += document.Extension;}
                idDocumentPortal = int.Parse(SyviRioApi.WSRestV3Facade.AddDocument(new SyviRioApi.WSRestV3Request.Browse.ObRequestAddDocument(CreateObWsRequest(diConfig.PortalConfig, diConfig.ProxyConfig, true, true), dms3Document, obChecksum, SyviRioApi.Common.Utility.ObChecksumAlgo.SHA256, uploadId)).IdDocument);
            }
            catch (SyviRioApi.Common.ObException ex)
            {
                throw new Exception(GetExceptionMessage(ex, ObException), ex);
            }
            catch (WebException ex)
            {
                throw new Exception(GetExceptionMessage(ex, WebException), ex);
            }
            catch (Exception ex)
            {
                throw new Exception(GetExceptionMessage(ex, Exception), ex);
            }

            LogManager.Debug("End AddDocument: " + documentPath + " with id: " + idDocumentPortal, typeof(DMSHelper), null);
            return idDocumentPortal;
        }

        /// <summary>
        /// Creates a document in the portal folder given by destinationPath, named after
        /// document.Name with the fixed type "1", and returns the new id. Unlike AddDocument, it
        /// sends an MD5 checksum and hands that checksum back to the caller through obChecksum.
        /// Exceptions raised inside the try are wrapped as in AddDocument.
        /// </summary>
        public static int AddDocumentToPortalFolder(DIConfig diConfig, string documentPath, string destinationPath, Document document, bool useRemoteFolder, RemoteFolderParams remoteFolderParams, out string obChecksum, string uploadId)
        {
            int idDocumentPortal = 0;
            LogManager.Debug($" Start AddDocument to portal folder (IdDocument {document.Id}, Path {documentPath}) ", typeof(DMSHelper), null);
            SyviRioApi.Common.Serialisation.Document2 dms3Document = new SyviRioApi.Common.Serialisation.Document2
            {
                name = document.Name,
                file = documentPath,
                path = destinationPath,
                type = "1",
            };

            // Description is used as a checksum already known for the file. When it is empty or
            // equals DIConst.EmptyfileChecksum, the MD5 is computed from the file instead, with
            // useRemoteFolder and remoteFolderParams passed on.
            if (string.IsNullOrEmpty(document.Description) || document.Description == DIConst.EmptyfileChecksum)
            {
                obChecksum = DIUtility.CalculateChecksumMd5(useRemoteFolder, documentPath, remoteFolderParams);
                
            }
            else
            {
                obChecksum = document.Description;
            }


            try
            {
                // As in AddDocument, a chunked upload id makes the name carry the document's
                // extension.
                if (!string.IsNullOrEmpty(uploadId)) { dms3Document.name += document.Extension; }
                idDocumentPortal = int.Parse(SyviRioApi.WSRestV3Facade.AddDocument(new SyviRioApi.WSRestV3Request.Browse.ObRequestAddDocument(CreateObWsRequest(diConfig.PortalConfig, diConfig.ProxyConfig, true, true), dms3Document, obChecksum, SyviRioApi.Common.Utility.ObChecksumAlgo.MD5, uploadId)).IdDocument);
            }
            catch (SyviRioApi.Common.ObException ex)
            {
                throw new Exception(GetExceptionMessage(ex, ObException), ex);
            }
            catch (WebException ex)
            {
                throw new Exception(GetExceptionMessage(ex, WebException), ex);
            }
            catch (Exception ex)
            {
                throw new Exception(GetExceptionMessage(ex, Exception), ex);
            }

            LogManager.Debug($" End AddDocument: {documentPath} with id: {idDocumentPortal}" , typeof(DMSHelper), null);
            return idDocumentPortal;
        }

        /// <summary>
        /// Uploads the file at sourcePath in chunks and returns the upload id held on the document
        /// afterwards. An error reported through UploadChunks' error string becomes an exception
        /// containing that text. An OperationCanceledException from the upload loop propagates
        /// unchanged. When a resumed upload has no chunk left to send, the existing UploadId is
        /// returned at once.
        /// </summary>
        public static string SplitandSendFilebyChunk(DIConfig diConfig, Document document, string sourcePath, DashboardViewModel dashboardViewModel) 
        {
            string error = string.Empty;
            UploadChunks(document, diConfig, sourcePath, dashboardViewModel, out error);
            if(string.IsNullOrEmpty(error))
                return document.UploadId;

            throw new Exception(" An error occured while sending chunks " + error);

        }
        /// <summary>
        /// Sends the file chunk by chunk, resuming from ChunkIndex when an UploadId is already set.
        /// Each chunk is sent with the document's current UploadId and Offset, and the server's
        /// reply supplies the UploadId and Offset for the next chunk. On any failure it returns
        /// with error set and leaves UploadId, Offset and ChunkIndex at the failed chunk, so a
        /// later call with the same Document sends that chunk again. An empty file gives zero
        /// chunks, sends nothing and leaves error empty.
        /// </summary>
        private static void UploadChunks(Document fileToUpload, DIConfig diConfig, string sourcePath, DashboardViewModel dashboardViewModel, out string error)
        {
            error = string.Empty;
            try
            {
                // Chunk size in bytes, derived from the configured size in MB. This one buffer is
                // reused for every full-size chunk.
                int maxsize = diConfig.ChunkSizeMB * DIConst.ConstSizeMB;
                byte[] chunk = new byte[maxsize];
                using (FileStream fileStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Rounds up, so a partial last chunk still counts: with a 5 MB chunk size, a
                    // 12 MB file gives 12/5 = 2.4, so 3 chunks. The division is done in double,
                    // so a last chunk of a few bytes still counts on large files.
                    int chunksNumber = (int)Math.Ceiling(fileStream.Length / Convert.ToDouble(maxsize));
                    if (string.IsNullOrEmpty(fileToUpload.UploadId))
                    {
                        // A new upload starts at chunk 1 and at stream position 0.
                        fileToUpload.ChunkIndex = 1;
                    }
                    else
                    {
                        // When an UploadId already exists, the upload is being resumed. ChunkIndex
                        // holds the 1-based number of the next chunk to send; if it is past the
                        // chunk count, nothing is left to send, so the method returns with no error.
                        if (fileToUpload.ChunkIndex > chunksNumber)
                            return;

                        // Seeks back to the byte offset of chunk number ChunkIndex. For example,
                        // ChunkIndex 2 with 5 MB chunks starts reading at 5 MB. The multiplication
                        // is done in long, so files over 2 GB resume at the right offset.
                        fileStream.Position = (fileToUpload.ChunkIndex - 1L) * maxsize;
                        
                    }
                    
                    // Loops on the stream position rather than on chunksNumber, so it stops once
                    // every byte has been read. chunksNumber serves only the resume check and the
                    // log.
                    while (fileStream.Position < fileStream.Length)
                    {
                        // SuspendOrStopTreatement runs before each chunk is read, so its effect
                        // falls between two chunk uploads. An OperationCanceledException, from
                        // here or elsewhere in the loop, is rethrown by the first catch below
                        // instead of being turned into an error string.
                        dashboardViewModel.SuspendOrStopTreatement();
                        // read the remaining chunk of the file (can be < chunk size)
                        LogManager.Info($" Sending chunk # {fileToUpload.ChunkIndex} of {chunksNumber} (File: {sourcePath}, uploadId: {fileToUpload.UploadId}, offset: {fileToUpload.Offset})", typeof(DMSHelper), null);
                        var remainingBytes = fileStream.Length - fileStream.Position;
                        string serverResponse = "";
                        // A full chunk reuses the shared buffer. The final, shorter chunk gets an
                        // array of exactly the remaining size, so no bytes left over from the
                        // previous chunk are sent. For example, a 12 MB file with 5 MB chunks
                        // sends 5 MB, 5 MB and then a fresh 2 MB array.
                        if (remainingBytes >= maxsize)
                        {
                            fileStream.Read(chunk, 0, maxsize);
                            serverResponse = UploadChunk(diConfig, chunk, fileToUpload.UploadId, fileToUpload.Offset, sourcePath, out error) ;
                        }
                        else
                        {
                            var lastChunk = new byte[remainingBytes];
                            fileStream.Read(lastChunk, 0, (int)remainingBytes);
                            serverResponse = UploadChunk(diConfig, lastChunk, fileToUpload.UploadId, fileToUpload.Offset, sourcePath, out error);
                        }

                        if (string.IsNullOrEmpty(error))
                        {
                            // A successful chunk's reply is JSON read into ChunkResponse. Its
                            // offset and uploadId are what the next chunk sends, and ChunkIndex
                            // advances only here, after a success.
                            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                            ChunkResponse chunkResponse = (ChunkResponse)javaScriptSerializer.Deserialize(serverResponse, typeof(ChunkResponse));

                            fileToUpload.Offset = chunkResponse.offset;
                            fileToUpload.UploadId = chunkResponse.uploadId;
                            fileToUpload.ChunkIndex++;
                        }
                        else
                        {
                            LogManager.Info($" An error occured while sending chunk #{fileToUpload.ChunkIndex} of file: {sourcePath} - error: {error}", typeof(DMSHelper), null);
                            return;
                        }
                    }
                }
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                // Any other failure, such as opening the file or parsing a reply, is reported
                // through error, which SplitandSendFilebyChunk turns into an exception.
                error = ex.Message;
                LogManager.Error($" An error occured while sending chunk # {fileToUpload.ChunkIndex} of file: {sourcePath} :{error}", typeof(DMSHelper), ex);
                return;
            }

        }

        /// <summary>
        /// Sends one chunk with its MD5 hash and returns the server's raw reply text. On a failure
        /// inside the try it returns an empty string, sets error to the exception's message and
        /// logs the upload id and offset, so callers must check error before using the reply. The
        /// request is disposed on both paths: right after a non-null response, or after the catch
        /// blocks. A null response makes response.Result throw, and that case ends in the general
        /// catch.
        /// </summary>
        public static string UploadChunk(DIConfig diConfig, byte[] byteArray, string uploadId, string offset, string sourcePath, out string error)
        {
            SyviRioApi.Common.Request.ObWsRequest request = CreateObWsRequest(diConfig.PortalConfig, diConfig.ProxyConfig, true, true);
            string chunkHash = DIUtility.GetMd5HashFromByte(byteArray);
            try
            {
                error = string.Empty;
                var response = SyviRioApi.WSRestV3Facade.UploadDocumentByChunk(new SyviRioApi.WSRestV3Request.Browse.ObRequestUploadDocumentByChunk(request, byteArray, uploadId, offset, chunkHash, SyviRioApi.Common.Utility.ObChecksumAlgo.MD5));
                if (request != null && response != null)
                {
                    request.Dispose();
                }
                return response.Result;
            }
            catch (SyviRioApi.Common.ObException obex)
            {
                // Codes OTHER and OTHER_ERROR are replaced by the message text on the exception
                // itself, so the logged exception shows that text as its code. The returned error
                // is the message in every case.
                if (obex.code == "OTHER" || obex.code == "OTHER_ERROR")
                    obex.code = obex.message;

                error = obex.message;
                LogManager.Error(" UploadChunk uploadId : " + uploadId + " offset : " + offset , typeof(DMSHelper), obex);
            }
            catch (WebException wex)
            {
                error = wex.Message;
                LogManager.Error(" UploadChunk uploadId : " + uploadId + " offset : " + offset, typeof(DMSHelper), wex );
            }
            catch (Exception ex)
            {
                error = ex.Message;
                LogManager.Error(" UploadChunk uploadId : " + uploadId + " offset : " + offset, typeof(DMSHelper), ex);
            }

            if (request != null)
            {
                request.Dispose();
            }

            return "";

        }

        /// <summary>
        /// Uploads documentPath as a new version of an existing portal document through the V2
        /// document PUT, with a SHA-256 checksum. A status other than 200 only skips the success
        /// log. Failures are logged and rethrown as plain Exceptions carrying mapped messages, with
        /// no inner exception.
        /// </summary>
        public static void AddVersion(DIConfig diConfig, string documentPath, string idDocumentPortal, bool useRemoteFolder, RemoteFolderParams remoteFolderParams)
        {
            LogManager.Debug($"Start adding version for document on portal with IdDocumentPortal {idDocumentPortal}", typeof(DMSHelper), null);
            string obChecksum = DIUtility.CalculateChecksum(useRemoteFolder, documentPath, remoteFolderParams);
            try
            {
                var resp = SyviRioApi.WSRestV2Facade.DocumentPut(new SyviRioApi.WSRestV2Request.Documents.ObRequestDocumentPut(CreateObWsRequest(diConfig.PortalConfig, diConfig.ProxyConfig, false, true), idDocumentPortal, documentPath, string.Empty, obChecksum, SyviRioApi.Common.Utility.ObChecksumAlgo.SHA256));
                if (resp.StatusCode != null && resp.StatusCode == SuccessCode)
                {
                    SyviRioApi.Common.LogFileManager.Debug($"Version added with success on portal for IdDocumentPortal {idDocumentPortal}", typeof(DMSHelper), null);
                }
            }
            catch (SyviRioApi.Common.ObException ex)
            {
                LogManager.Error($"Error AddVersion for document with IdDocumentPortal {idDocumentPortal}", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, ObException));
            }
            catch (WebException ex)
            {
                LogManager.Error($"Error AddVersion for document with IdDocumentPortal {idDocumentPortal}", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, WebException));
            }
            catch (Exception ex)
            {
                LogManager.Error($"Error AddVersion for document with IdDocumentPortal {idDocumentPortal}", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, Exception));
            }
            LogManager.Debug("End adding version for document on portal with IdDocumentPortal " + idDocumentPortal, typeof(DMSHelper), null);
        }

        /// <summary>
        /// Adds one version file with its extension to a portal document through the V3 versions
        /// call. No checksum is computed: null is passed along with the SHA-256 algorithm. A portal
        /// error whose message parses as AddVersionError is returned through VersionError instead
        /// of thrown, so callers must check VersionError even when no exception comes out.
        /// VersionError stays null when the call succeeds. Exceptions other than portal or web ones
        /// are logged and rethrown unchanged, keeping their stack trace.
        /// </summary>
        public static void AddVersionbyExtension(DIConfig diConfig, string versionPath, string extension, string idDocumentPortal, bool useRemoteFolder, RemoteFolderParams remoteFolderParams, out AddVersionError VersionError)
        {
            VersionError = null;
            LogManager.Debug($"Start adding versions V3 for document on portal with IdDocumentPortal {idDocumentPortal}", typeof(DMSHelper), null);
            List<SyviRioApi.Common.Serialisation.DocumentVersion> versions = new List<SyviRioApi.Common.Serialisation.DocumentVersion>();
            try
            {
                List<SyviRioApi.Common.Serialisation.DocumentVersionInputV3> addVersionInputs = new List<SyviRioApi.Common.Serialisation.DocumentVersionInputV3>();
                SyviRioApi.Common.Serialisation.DocumentVersionInputV3 addVersionInput = new SyviRioApi.Common.Serialisation.DocumentVersionInputV3
                {
                    filePath = versionPath,
                    extension = extension
                };
                addVersionInputs.Add(addVersionInput);

                SyviRioApi.WSRestV3Facade.AddVersions(new SyviRioApi.WSRestV3Request.Browse.ObRequestAddDocumentVersions(CreateObWsRequest(diConfig.PortalConfig, diConfig.ProxyConfig, false, true), addVersionInputs, null, SyviRioApi.Common.Utility.ObChecksumAlgo.SHA256, idDocumentPortal));
            }
            catch (SyviRioApi.Common.ObException ex)
            {
                try
                {
                    // A portal error message that parses as AddVersionError ends the method
                    // normally with that error. A message that does not parse falls into the catch
                    // below and is thrown with a mapped message.
                    VersionError = JsonConvert.DeserializeObject<AddVersionError>(ex.message);
                }
                catch(Exception)
                {
                    LogManager.Error($"Error AddVersions for document with IdDocumentPortal {idDocumentPortal}", typeof(DMSHelper), ex);
                    throw new Exception(GetExceptionMessage(ex, ObException));
                }
            }
            catch (WebException ex)
            {
                LogManager.Error($"Error AddVersions for document with IdDocumentPortal {idDocumentPortal}", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, WebException));
            }
            catch (Exception ex)
            {
                LogManager.Error($"Error AddVersions for document with IdDocumentPortal {idDocumentPortal}", typeof(DMSHelper), ex);
                throw ;
            }
            LogManager.Debug("End adding versions V3 for document on portal with IdDocumentPortal " + idDocumentPortal, typeof(DMSHelper), null);
        }
        /// <summary>
        /// Creates a document under the portal folder id destinationFolder through the V2 create
        /// call and returns its id. The name is documentName without its extension, and no document
        /// type or metadata is sent. Exceptions raised inside the try are wrapped as in
        /// AddDocument.
        /// </summary>
        public static int AddDocumentToFolder(DIConfig diConfig, string documentPath,  string documentName , string destinationFolder, Document document, bool useRemoteFolder, RemoteFolderParams remoteFolderParams)
        {
            int idDocumentPortal = 0;
            LogManager.Debug($"Start AddDocumentToFolder (IdDocument {document.Id}, Path {documentPath}) ", typeof(DMSHelper), null);
            
            SyviRioApi.Common.Serialisation.Document2 dms3Document = new SyviRioApi.Common.Serialisation.Document2
            {
                name = Path.GetFileNameWithoutExtension(documentName),
                file = documentPath,
                idParentFolder=destinationFolder
            };

            string obChecksum = DIUtility.CalculateChecksum(useRemoteFolder, documentPath, remoteFolderParams);
            try
            {
                SyviRioApi.WSRestV2Response.Documents.ObResponseCreateDocumentPost postResponse = SyviRioApi.WSRestV2Facade.CreateDocumentPost(new SyviRioApi.WSRestV2Request.Documents.ObRequestCreateDocumentPost(CreateObWsRequest(diConfig.PortalConfig, diConfig.ProxyConfig, false, true), dms3Document, null, null));
                // The new id is the last path segment of ContentLocation: a value ending in
                // "/documents/123" gives 123. An empty value, a last slash at index 0 or 1, or a
                // non-numeric last segment leaves the id at 0, with no error.
                if (!string.IsNullOrEmpty(postResponse.ContentLocation) && postResponse.ContentLocation.LastIndexOf("/") > 1)
                    int.TryParse(postResponse.ContentLocation.Substring(postResponse.ContentLocation.LastIndexOf("/") + 1), out idDocumentPortal);

            }
            catch (SyviRioApi.Common.ObException ex)
            {
                throw new Exception(GetExceptionMessage(ex, ObException), ex);
            }
            catch (WebException ex)
            {
                throw new Exception(GetExceptionMessage(ex, WebException), ex);
            }
            catch (Exception ex)
            {
                throw new Exception(GetExceptionMessage(ex, Exception), ex);
            }
            LogManager.Debug($"End AddDocumentToFolder: {documentPath} with id: {idDocumentPortal}", typeof(DMSHelper), null);
            return idDocumentPortal;
        }

        /// <summary>
        /// Posts comment on portal document idDocumentPortal through WSRestFacade, passing an empty
        /// string as the second argument. Any failure is logged and rethrown with a mapped message
        /// and no inner exception.
        /// </summary>
        public static void AddComment(DIConfig diConfig, string idDocumentPortal, string comment)
        {
            LogManager.Debug("Start adding new comment for document on portal with IdDocumentPortal " + idDocumentPortal, typeof(DMSHelper), null);
            try
            {
                var resp = SyviRioApi.WSRestFacade.AddComment(new SyviRioApi.WSRestRequest.PostRequest.ObPostRequestAddComment(CreateObWsRequest(diConfig.PortalConfig, diConfig.ProxyConfig)
                    , idDocumentPortal, "", comment));
                SyviRioApi.Common.LogFileManager.Debug("Comment added with success on portal for IdDocumentPortal " + idDocumentPortal, typeof(DMSHelper), null);

            }
            catch (SyviRioApi.Common.ObException ex)
            {
                LogManager.Error($"Error AddComment for document with IdDocumentPortal {idDocumentPortal}", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, ObException));
            }
            catch (WebException ex)
            {
                LogManager.Error($"Error AddComment for document with IdDocumentPortal {idDocumentPortal}", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, WebException));
            }
            catch (Exception ex)
            {
                LogManager.Error($"Error AddComment for document with IdDocumentPortal {idDocumentPortal}", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, Exception));
            }
            LogManager.Debug("End adding comment for document on portal with IdDocumentPortal " + idDocumentPortal, typeof(DMSHelper), null);
        }

        /// <summary>
        /// Sends new metadata values for an existing portal document through a V2 document POST.
        /// Only the id and the metadata are set on the record sent. As in AddVersion, a non-200
        /// status raises nothing.
        /// </summary>
        public static void UpdateDocumentMetadata(DIConfig diConfig, string idDocument, List<DocumentMetadata> metadatas)
        {
            SyviRioApi.Common.Serialisation.Document2 tmpDocument = new SyviRioApi.Common.Serialisation.Document2
            {
                idDocument = idDocument,
                // Grouped by portal id as in AddDocument, so a duplicate id does not make
                // ToDictionary throw; the first non-empty value wins.
                metadatas = metadatas.GroupBy(p => p.MetaIdPortal, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => g.FirstOrDefault(docMetadata => !string.IsNullOrEmpty(docMetadata.MetaValue))?.MetaValue, StringComparer.OrdinalIgnoreCase)
            };
            try
            {
                var resp = SyviRioApi.WSRestV2Facade.DocumentPost(new SyviRioApi.WSRestV2Request.Documents.ObRequestDocumentPost(CreateObWsRequest(diConfig.PortalConfig,diConfig.ProxyConfig,false,true), tmpDocument, string.Empty));
                if (resp.StatusCode != null && resp.StatusCode == SuccessCode)
                {
                    SyviRioApi.Common.LogFileManager.Info("metadata updated with success for document idPortal: " + idDocument, typeof(DMSHelper), null);
                }
            }
            catch (SyviRioApi.Common.ObException ex)
            {
                LogManager.Error("Error UpdateDocumentMetadata", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, ObException));
            }
            catch (WebException ex)
            {
                LogManager.Error("Error UpdateDocumentMetadata", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, WebException));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error UpdateDocumentMetadata", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, Exception));
            }
        }

        /// <summary>
        /// Builds the request that every portal call here starts from: login, password, API key,
        /// address, port as text, SSL flag, proxy and timeout, with no GPS data. sendDocument
        /// selects TimeoutSendDocument instead of Timeout. Every call in this class that passes
        /// sendChunked true also passes sendDocument true. CreateProxy runs before the try, so an
        /// invalid proxy type reaches the caller as its own plain Exception.
        /// </summary>
        private static SyviRioApi.Common.Request.ObWsRequest CreateObWsRequest(PortalConfig portalConfig, ProxyConfig proxyConfig, bool sendChunked = false, bool sendDocument = false)
        {
            LogManager.Debug("Create ObWsRequest ", typeof(DMSHelper), null);
            SyviRioApi.Common.Request.ObWsRequest request = null;
            bool allowWriteStreamBuffering = false;
            WebProxy proxy = CreateProxy(proxyConfig, ref allowWriteStreamBuffering);
            SyviRioApi.Common.Request.GPSInfos gpsInfos = null;

            try
            {
                var timeout = portalConfig.Timeout;
                if (sendDocument)
                {
                    timeout = portalConfig.TimeoutSendDocument;
                }

                // Chunked or document sends use the portal's own write-stream-buffering setting.
                // Other calls use the value from CreateProxy, which is always false.
                if (sendChunked)
                {
                    request = new SyviRioApi.Common.Request.ObWsRequest(portalConfig.Login, portalConfig.Password, portalConfig.ApiKey, portalConfig.Address, portalConfig.Port.ToString(), portalConfig.UseSSL, proxy, timeout, gpsInfos, false, true, portalConfig.AllowWriteStreamBuffering);
                }
                else
                {
                    request = new SyviRioApi.Common.Request.ObWsRequest(portalConfig.Login, portalConfig.Password, portalConfig.ApiKey, portalConfig.Address, portalConfig.Port.ToString(), portalConfig.UseSSL, proxy, timeout, gpsInfos, false, true, allowWriteStreamBuffering);
                }

                return request;
            }
            catch (SyviRioApi.Common.ObException ex)
            {
                LogManager.Error("Error creating OB WS request", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, ObException));
            }
            catch (WebException ex)
            {
                throw new Exception(GetExceptionMessage(ex, WebException));
            }
            catch (Exception ex)
            {
                throw new Exception(GetExceptionMessage(ex, Exception));
            }
        }

        /// <summary>
        /// Returns, typed as object, the list of document types whose rule is active; inactive
        /// types are filtered out. Failures are logged and rethrown with mapped messages.
        /// </summary>
        public static object GetDocumentTypes(DIConfig diConfig)
        {
            try
            {
                var filingsCategory = SyviRioApi.WSRestV2Facade.DocumentTypes(new SyviRioApi.WSRestV2Request.DocumentTypes.ObRequestDocumentTypesGET(CreateObWsRequest(diConfig.PortalConfig, diConfig.ProxyConfig))).DocumentTypes;
                return filingsCategory.types.Where(t => t.type.rule.active).ToList();
            }
            catch (SyviRioApi.Common.ObException ex)
            {
                LogManager.Error("Error getting document types", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, ObException));
            }
            catch (WebException ex)
            {
                LogManager.Error("Error getting document types", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, WebException));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error getting document types", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, Exception));
            }
        }

        /// <summary>
        /// Creates a document type with the given name, grammar and rule flag, and returns the
        /// created type. There is no catch here, so portal and web exceptions reach the caller
        /// unmapped and unlogged.
        /// </summary>
        public static object AddDocumentType(DIConfig diConfig, string nameDocumentType, SyviRioApi.WSRestV2Response.DocumentTypes.Grammar grammar, string isActiveRule)
        {
            var createdDocType = SyviRioApi.WSRestV2Facade
                             .AddDocumentType(new SyviRioApi.WSRestV2Request.DocumentTypes.ObRequestDocumentTypesPOST(CreateObWsRequest(diConfig.PortalConfig, diConfig.ProxyConfig)
                             , nameDocumentType, grammar, isActiveRule)).DocumentType.type;
            return createdDocType;
        }

        /// <summary>
        /// Adds a metadata field named indexName to the filing category idFilingCategory. The field
        /// type is sent as the enum member's name, so renaming a DMSType member changes what the
        /// portal receives. As in AddDocumentType, exceptions are not caught here.
        /// </summary>
        public static void AddDocumentTypeMetadata(DIConfig diConfig, string indexName, DIEnum.DMSType type, string idFilingCategory)
        {
            SyviRioApi.WSRestV2Facade.AddMetadata(new SyviRioApi.WSRestV2Request.DocumentTypes.ObRequestCreateMetadata(
                    CreateObWsRequest(diConfig.PortalConfig, diConfig.ProxyConfig),
                    idFilingCategory,
                    indexName,
                    Enum.GetName(typeof(DIEnum.DMSType), type),
                    string.Empty, string.Empty, "False", "False")
                    );
        }

        /// <summary>
        /// Returns the folders the V2 folder call gives for idParentFolder when asked for items of
        /// kind "folder". Failures are logged and rethrown with mapped messages.
        /// </summary>
        public static List<SyviRioApi.Common.Serialisation.Folder> GetFoldersFromParentFolder(DIConfig diConfig, string idParentFolder)
        {
            List<SyviRioApi.Common.Serialisation.Folder> folders = new List<SyviRioApi.Common.Serialisation.Folder>();

            try
            {
                folders = SyviRioApi.WSRestV2Facade.FolderGet(new SyviRioApi.WSRestV2Request.Folders.ObRequestFolderGet(CreateObWsRequest(diConfig.PortalConfig, diConfig.ProxyConfig),
                    idParentFolder, "folder", null, null, null)).FolderGetObj.folders;
            }
            catch (SyviRioApi.Common.ObException ex)
            {
                LogManager.Error("Error getting document types", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, ObException));
            }
            catch (WebException ex)
            {
                LogManager.Error("Error getting document types", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, WebException));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error getting document types", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, Exception));
            }
            return folders;
        }

        /// <summary>
        /// Returns the portal application version, or DIConst.DefaultDmsVersion when the call
        /// fails. Failures inside the try are only logged, never thrown. The request is built
        /// before the try, so a proxy or config error still throws.
        /// </summary>
        public static string GetDmsVersion(DIConfig diConfig)
        {
            string version = DIConst.DefaultDmsVersion;
            SyviRioApi.Common.Request.ObWsRequest request = CreateObWsRequest(diConfig.PortalConfig, diConfig.ProxyConfig);
            try
            {
                var response = SyviRioApi.WSRestV2Facade.Version(new SyviRioApi.WSRestV2Request.ObRequestVersion(request));
                version = response.Version.app.version;
                SyviRioApi.Common.LogFileManager.Info("Dms Version : " + version, typeof(DMSHelper), null);
            }
            catch (SyviRioApi.Common.ObException ex)
            {
                LogManager.Error("Error getting Dms Version", typeof(DMSHelper), ex);
            }
            catch (WebException ex)
            {
                LogManager.Error("Error getting Dms Version", typeof(DMSHelper), ex);
            }
            catch (Exception ex)
            {
                LogManager.Error("Error getting Dms Version", typeof(DMSHelper), ex);
            }
            return version;
        }

        /// <summary>
        /// Reads the user name from the same version call that GetDmsVersion uses, whose reply also
        /// holds a user field. That field is cast to the V2 User type; any other type raises an
        /// InvalidCastException, which ends as the default error text. Unlike GetDmsVersion,
        /// failures here are rethrown.
        /// </summary>
        public static string GetUserName(PortalConfig portalConfig, ProxyConfig proxyConfig)
        {
            string userName = string.Empty;
            SyviRioApi.Common.Request.ObWsRequest request = CreateObWsRequest(portalConfig, proxyConfig);
            try
            {
                var response = SyviRioApi.WSRestV2Facade.Version(new SyviRioApi.WSRestV2Request.ObRequestVersion(request));
                userName = ((SyviRioApi.WSRestV2Response.GroupsUsers.User)response.Version.user).username;
                SyviRioApi.Common.LogFileManager.Info("Dms userName : " + userName, typeof(DMSHelper), null);
            }
            catch (SyviRioApi.Common.ObException ex)
            {
                LogManager.Error("Error getting Dms userName", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, ObException));
            }
            catch (WebException ex)
            {
                LogManager.Error("Error getting Dms userName", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, WebException));
            }
            catch (Exception ex)
            {
                LogManager.Error("Error getting Dms userName", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, Exception));
            }
            return userName;
        }

        /// <summary>
        /// Puts documentPath into the portal's document queue. The request is built from the portal
        /// config that GetPortalConfigByApiKey returns for apiKey, not from diConfig.PortalConfig
        /// itself.
        /// </summary>
        public static void AddDocumentToQueue(DIConfig diConfig, string apiKey, string documentPath, int documentId)
        {
            LogManager.Debug($"Start AddDocumentToQueue (IdDocument {documentId}, Path {documentPath})" , typeof(DMSHelper), null);
            try
            {
                SyviRioApi.WSRestV2Facade.QueuePost(new SyviRioApi.WSRestV2Request.DocumentsQueue.ObRequestQueuePOST(CreateObWsRequest(diConfig.PortalConfig.GetPortalConfigByApiKey(apiKey), diConfig.ProxyConfig, false, true), documentPath));
                SyviRioApi.Common.LogFileManager.Debug($"AddDocumentToQueue success (IdDocument {documentId}, Path {documentPath})", typeof(DMSHelper), null);
            }
            catch (SyviRioApi.Common.ObException ex)
            {
                LogManager.Error($"Error AddDocumentToQueue (IdDocument {documentId}, Path {documentPath})", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, ObException));
            }
            catch (WebException ex)
            {
                LogManager.Error($"Error AddDocumentToQueue (IdDocument {documentId}, Path {documentPath})", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, WebException));
            }
            catch (Exception ex)
            {
                LogManager.Error($"Error AddDocumentToQueue (IdDocument {documentId}, Path {documentPath})", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, Exception));
            }
            LogManager.Debug($"End AddDocumentToQueue (IdDocument {documentId}, Path {documentPath})", typeof(DMSHelper), null);
        }

        /// <summary>
        /// Downloads portal document idDocument to documentPath, first creating localFolder when it
        /// is given and does not exist. A null id is only logged as an error: nothing is downloaded
        /// or thrown. Failures other than portal or web exceptions become the download-failure
        /// resource text, with the original kept as inner exception. The request and the response
        /// are disposed in the finally block.
        /// </summary>
        public static void DownloadDocumentInLocal(string idDocument, DIConfig diConfig, string documentPath, string localFolder)
        {
            SyviRioApi.Common.Request.ObWsRequest obWsRequest = CreateObWsRequest(diConfig.PortalConfig, diConfig.ProxyConfig, false, true);
            SyviRioApi.WSRestV2Response.Documents.ObResponseDocumentDownload response = null;
            try
            {
                if (idDocument != null)
                {
                    if (localFolder != null)
                    {
                        if (!Directory.Exists(localFolder))
                            Directory.CreateDirectory(localFolder);
                    }

                    // Only localFolder is created here; the folder holding documentPath is not
                    // checked.
                    response = SyviRioApi.WSRestV2Facade.DocumentDownload(new SyviRioApi.WSRestV2Request.Documents.ObRequestDocumentDownload(obWsRequest, idDocument, false, ""), documentPath);
                }
                else
                {
                    SyviRioApi.Common.LogFileManager.Error($"Document with null ID {documentPath}", typeof(DMSHelper), null);
                }
            }
            catch (SyviRioApi.Common.ObException ex)
            {
                throw new Exception(GetExceptionMessage(ex, ObException), ex);
            }
            catch (WebException ex)
            {
                throw new Exception(GetExceptionMessage(ex, WebException), ex);
            }
            catch (Exception ex)
            {
                throw new Exception(Resource.DataImporterUI_Message_ImportUploadFailDocumentDownload, ex);
            }
            finally
            {
                if (response != null)
                {
                    response.Dispose();
                    response = null;
                }
                if (obWsRequest != null)
                    obWsRequest.Dispose();
            }
        }

        /// <summary>
        /// Fetches a portal document and returns its metadata entries, with the document's type id
        /// through documentTypeId. A null id returns null for both and logs an error. Every
        /// failure, portal and web exceptions included, becomes the metadata-failure resource text
        /// with the original kept as inner exception.
        /// </summary>
        public static List<SyviRioApi.Common.Serialisation.Metadata2> GetMetadataList(string idDocument, DIConfig diConfig, out string documentTypeId)
        {
            List<SyviRioApi.Common.Serialisation.Metadata2> metadatas = new List<SyviRioApi.Common.Serialisation.Metadata2>();
            try
            {
                if (idDocument != null)
                {
                    var documentGET = SyviRioApi.WSRestV2Facade.DocumentGet(new SyviRioApi.WSRestV2Request.Documents.ObRequestDocumentGET(CreateObWsRequest(diConfig.PortalConfig, diConfig.ProxyConfig), idDocument)).DocumentGET;

                    documentTypeId = documentGET.document.typeId;
                    metadatas = documentGET.metadatas.Select(x => x.metadata).ToList();

                    SyviRioApi.Common.LogFileManager.Debug($"Successfully getting document metadata and document type id", typeof(DMSHelper), null);
                }
                else
                {
                    metadatas = null;
                    documentTypeId = null;
                    SyviRioApi.Common.LogFileManager.Error($"Document id is null", typeof(DMSHelper), null);
                }

                return metadatas;
            }
            catch (Exception ex)
            {
                SyviRioApi.Common.LogFileManager.Error($"An error occured when Getting document metadatas list", typeof(DMSHelper), ex);
                throw new Exception(Resource.DataImporterUI_Message_FailMetadataGet, ex);
            }

        }

        /// <summary>
        /// Writes one page of the folder's file listing, for files changed since date, to
        /// outputFilePath. It returns the page number found in the next-page link, or 1 when there
        /// is none. The request and the response are disposed, and a garbage collection is forced,
        /// after every page, failed ones included.
        /// </summary>
        public static int GetDmsDataForFolder(DIConfig diConfig, string folderId, string recursive, string outputFilePath, string date, string page, string itemsPerPage)
        {
            SyviRioApi.WSSyncToolsResponse.Folders.ObResponseFolderFilesGET response = null;
            SyviRioApi.Common.Request.ObWsRequest obWsRequest = CreateObWsRequest(diConfig.PortalConfig, diConfig.ProxyConfig);
            try
            {
                int pageNum = 1;
                string nextPageLink = string.Empty;
                response = SyviRioApi.WSRestV2Facade.FolderFilesGet(new SyviRioApi.WSSyncToolsRequest.Folders.ObRequestFolderFilesGET(obWsRequest, folderId, date, recursive, page, itemsPerPage), outputFilePath, out nextPageLink);

                // The next page number is read from the "page=" parameter of the next-page link.
                // Without one (last page), 1 is returned.
                var links = nextPageLink.Split('&').ToList();
                // For example, a link ending in "folder=12&page=3&itemsPerPage=5000" splits into
                // three parts, and the part "page=3" gives 3.
                var pair = links.Where(l => l.StartsWith("page=")).FirstOrDefault();
                if (pair != null)
                {
                    pageNum = int.Parse(pair.Split('=')[1]);
                }
                return pageNum;
            }
            catch (SyviRioApi.Common.ObException ex)
            {
                SyviRioApi.Common.LogFileManager.Error($"An error occured when Getting Dms Data For Folder", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, ObException), ex);
            }
            catch (WebException ex)
            {
                SyviRioApi.Common.LogFileManager.Error($"An error occured when Getting Dms Data For Folder", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, WebException), ex);
            }
            catch (Exception ex)
            {
                SyviRioApi.Common.LogFileManager.Error($"An error occured when Getting Dms Data For Folder", typeof(DMSHelper), ex);
                throw new Exception(GetExceptionMessage(ex, Exception), ex);
            }
            finally
            {
                if (obWsRequest != null)
                {
                    obWsRequest.Dispose();
                    obWsRequest = null;
                }

                if (response != null)
                {
                    response.Dispose();
                    response = null;
                }

                GC.Collect();
            }
        }

        /// <summary>
        /// Turns a caught exception into a user-facing message, choosing by the tag string rather
        /// than by the exception's runtime type, so the tag has to match the exception for the cast
        /// to succeed. A failed cast, or any other error while mapping, is logged and gives the
        /// default error text. The Exception tag, which has no case, also gives the default text.
        /// </summary>
        private static string GetExceptionMessage(Exception ex, string exceptionType)
        {
            string message = Resource.DataImporter_DmsHelper_Error_DefaultError;

            try
            {
                switch (exceptionType)
                {
                    // WebException statuses are mapped to friendly texts. Other statuses are
                    // looked up as resource keys DataImporter_DmsHelper_Error_<Status>. A missing
                    // key gives the default error text.
                    case WebException:
                        // Status.ToString gives the enum member name, so Timeout, ConnectFailure
                        // and NameResolutionFailure get their own texts. For example, a
                        // ProtocolError status looks up
                        // DataImporter_DmsHelper_Error_ProtocolError.
                        message = ((WebException)ex).Status.ToString();
                        if (message.ToUpper() == "TIMEOUT")
                        {
                            message = Resource.DataImporter_WebException_Timeout;
                        }
                        else if (message.ToUpper() == "CONNECTFAILURE")
                        {
                            message = Resource.DataImporter_WebException_ConnectFailure;
                        }
                        else if (message.ToUpper() == "NAMERESOLUTIONFAILURE")
                        {
                            message = Resource.DataImporter_WebException_NameResolutionFailure;
                        }
                        else
                        {
                            string key = "DataImporter_DmsHelper_Error_" + message;
                            message = string.IsNullOrEmpty(Resource.ResourceManager.GetString(key)) ? Resource.DataImporter_DmsHelper_Error_DefaultError : Resource.ResourceManager.GetString(key);
                        }
                        break;
                    case ObException:

                        // Traced: a known code such as DOCUMENT_NOTFOUND returns its text. An
                        // empty or known code together with message NO_FILE_PASSED gives the
                        // file-not-found text. An empty code with any other message gives the
                        // default text. An unknown non-empty code, say SOME_NEW_CODE, is returned
                        // as is, so the raw code is what the user sees.
                        string oBExceptionMessage = GetOBExceptionMessage(((SyviRioApi.Common.ObException)ex).code);
                        if (!string.IsNullOrEmpty(oBExceptionMessage) || string.IsNullOrEmpty(((SyviRioApi.Common.ObException)ex).code))
                        {
                            if (!string.IsNullOrEmpty(((SyviRioApi.Common.ObException)ex).message) && ((SyviRioApi.Common.ObException)ex).message == NoFilePassedMessage)
                            {
                                oBExceptionMessage = Resource.DataImporter_FileNotFoundError;
                            }
                            else if (!string.IsNullOrEmpty(oBExceptionMessage))
                            {
                                return oBExceptionMessage;
                            }
                            else
                            {
                                oBExceptionMessage = Resource.DataImporter_DmsHelper_Error_DefaultError;
                            }
                        }
                        else
                        {
                            oBExceptionMessage = ((SyviRioApi.Common.ObException)ex).code;
                        }
                        return oBExceptionMessage;
                }
            }
            catch (Exception exception)
            {
                LogManager.Error("Error getting exception message", typeof(DMSHelper), exception);
            }
            return message;
        }

        /// <summary>
        /// Builds the WebProxy from proxyConfig.Type. 0 returns null, meaning no proxy. 1 takes the
        /// system default proxy with the default network credentials of the current security
        /// context. 2 uses the configured address and port with the configured login. Any other
        /// value throws the invalid-proxy-type text. A null proxyConfig also gives null. keepAlive
        /// is set to false before anything else, and that is the value CreateObWsRequest uses for
        /// non-chunked requests.
        /// </summary>
        public static WebProxy CreateProxy(ProxyConfig proxyConfig, ref bool keepAlive)
        {
            SyviRioApi.Common.LogFileManager.Debug("Start create proxy ", typeof(DMSHelper), null);
            WebProxy webProxy = null;
            keepAlive = false;
            if (proxyConfig != null)
            {
                SyviRioApi.Common.LogFileManager.Debug($"Authentification Type : {proxyConfig.Type}", typeof(DMSHelper), null);
                if (proxyConfig.Type == 0)
                {
                    return null;
                }

                if (proxyConfig.Type == 1)
                {
                    webProxy = WebProxy.GetDefaultProxy();
                    webProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                }
                else if (proxyConfig.Type == 2)
                {
                    webProxy = new WebProxy(proxyConfig.Address, proxyConfig.Port);
                    if (proxyConfig.Authentification)
                    {
                        webProxy.Credentials = new NetworkCredential(proxyConfig.Login, proxyConfig.Password);
                    }
                    else
                    {
                        // Without authentication, an empty NetworkCredential is set rather than
                        // leaving the credentials unset.
                        webProxy.Credentials = new NetworkCredential();
                    }
                }
                else
                {
                    throw new Exception(Resource.DataImporter_InvalidProxytype);
                }
            }

            SyviRioApi.Common.LogFileManager.Debug("End create proxy ", typeof(DMSHelper), null);
            return webProxy;
        }

        /// <summary>
        /// Collects the portal documents under folderId, recursively. When useLastExtractionDate is
        /// set and the database holds a date for this import, the listing is filtered to changes
        /// since that date; otherwise no date filter is sent. Pages are fetched with
        /// DIConfig.DIConfigInstance, not with a config passed in. Any exception while fetching or
        /// reading a page stops the whole collection.
        /// </summary>
        public static List<PortalDocument> GetFolderFilesModified(string folderId, DashboardViewModel dashboardViewModel, MySqlConnection mySqlConnection, bool useLastExtractionDate)
        {
            DateTime? lastExtracted = GetLastExtractionDate(dashboardViewModel.ImportID, mySqlConnection);
            List<PortalDocument> portalDocuments = new List<PortalDocument>();
            string lastExtractionDate = string.Empty;
            // The date is formatted with DIConst.PortalDateFormat, and the final log reports it as
            // UTC.
            if (lastExtracted != null && useLastExtractionDate)
            {
                lastExtractionDate = Convert.ToDateTime(lastExtracted).ToString(DIConst.PortalDateFormat);
            }

            string output = GetCSVFileName(folderId, 1, dashboardViewModel.ImportID);
            LogManager.Info($"Start generating csv files from SyviRio Portal from {lastExtractionDate}", typeof(DMSHelper), null);
            // Page 1 is fetched first; each page's next-page link raises the page count, so pages
            // are fetched in order, 5000 items per page, until one has no next page. Each page
            // goes to its own CSV file.
            int totalPageCount = DMSHelper.GetDmsDataForFolder(DIConfig.DIConfigInstance, folderId, "True", output, lastExtractionDate, "1", DIConst.ModifiedFilesPerPage);
            if (totalPageCount > 1)
            {
                LogManager.Info($"{totalPageCount} csv files to generate from SyviRio Portal", typeof(DMSHelper), null);
            }
            // ImportDmsData reads each CSV page back, so documents are appended in page order.
            portalDocuments.AddRange(DIUtility.ImportDmsData(output, dashboardViewModel));
            for (int i = 2; i <= totalPageCount; i++)
            {
                // Progress is i divided by the page count known before page i is fetched. For
                // example, with 4 pages known, page 2 shows 50.0 and page 4 shows 100.0.
                double progress = Math.Round(((double)i / (totalPageCount) * 100), 1);
                dashboardViewModel.AddDIMessage(new DIMessage(ReportAction.Info, string.Format(Resource.DataImporterUI_ProgressionExtractionFromPortal, progress), DIConst.DefaultColor));

                LogManager.Info($"Generate csv file {i}/{totalPageCount} from SyviRio Portal", typeof(DMSHelper), null);
                output = GetCSVFileName(folderId, i, dashboardViewModel.ImportID);
                // Math.Max keeps the count from falling back to 1 when the last page returns no
                // next link. The loop bound is read again on each pass, so a higher next-page
                // number extends the loop.
                totalPageCount = Math.Max(totalPageCount, DMSHelper.GetDmsDataForFolder(DIConfig.DIConfigInstance, folderId, "True", output, lastExtractionDate, i.ToString(), DIConst.ModifiedFilesPerPage));
                portalDocuments.AddRange(DIUtility.ImportDmsData(output, dashboardViewModel));

            }
            if (string.IsNullOrEmpty(lastExtractionDate))
            {
                LogManager.Info($"{portalDocuments.Count} file(s) to extract from SyviRio Portal", typeof(DMSHelper), null);
            }
            else
            {
                LogManager.Info($"{portalDocuments.Count} file(s) modified in SyviRio Portal from {lastExtractionDate} (UTC)", typeof(DMSHelper), null);
            }
           
            return portalDocuments;
        }

        /// <summary>
        /// Reads the stored extraction date for the import. Only an empty string means none and
        /// gives null; any other text goes through DateTime.Parse with the current culture.
        /// </summary>
        public static DateTime? GetLastExtractionDate(int importID, MySqlConnection mySqlConnection)
        {
            string extractDate = DbAccess.GetExtrabyImportId(importID, mySqlConnection);

            return (extractDate == string.Empty) ? (DateTime?)null : DateTime.Parse(extractDate);
        }

        /// <summary>
        /// Returns a new CSV path under a folder named after the current UTC date in dd-MM-yyyy
        /// form, creating that folder if needed. The file name holds the UTC time as HH-mm-ss, the
        /// import id, the folder id, the page number and a new GUID, so two calls for the same page
        /// in the same second still get different files. Nothing is written to the file here.
        /// </summary>
        public static string GetCSVFileName(string folderId, int pageNumber, int importId)
        {
            string folder = Path.Combine(DIConst.ImportDownloadCsvFolder, DateTime.UtcNow.ToString("dd-MM-yyyy"));
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            string fileName = $"{DateTime.UtcNow.ToString("HH-mm-ss")}({importId}_{folderId}_{pageNumber}_{Guid.NewGuid()}).csv";
            string filePath = Path.Combine(folder, fileName);
            LogManager.Debug("Get csv file name" + filePath, typeof(DMSHelper), null);
            return filePath;
        }

        /// <summary>
        /// Maps a portal error code to its resource text; BAD_CREDENTIALS and INVALID_CREDENTIALS
        /// share the wrong-password text. An unknown or null code gives an empty string, which
        /// GetExceptionMessage treats as unknown. Adding a case here changes what users see for
        /// that code, from the raw code to the text.
        /// </summary>
        private static string GetOBExceptionMessage(string code)
        {
            switch (code)
            {
                case "DOCUMENT_ALREADY_EXIST":
                    return Resource.DataImporter_DmsHelper_Error_DOCUMENT_ALREADY_EXIST;
                case "DOCUMENT_NOTFOUND":
                    return Resource.DataImporter_DmsHelper_Error_DOCUMENT_NOTFOUND;
                case "PERMISSION_DENIED":
                    return Resource.DataImporter_DmsHelper_Error_PERMISSION_DENIED;
                case "FOLDER_NOTFOUND":
                    return Resource.DataImporter_DmsHelper_Error_FOLDER_NOTFOUND;
                case "RESOURCE_NOTFOUND":
                    return Resource.DataImporter_DmsHelper_Error_RESOURCE_NOTFOUND;
                case "INTERNAL_ERROR":
                    return Resource.DataImporter_DmsHelper_Error_INTERNAL_ERROR;
                case "INVALID_REQUEST_PARAMETER":
                    return Resource.DataImporter_DmsHelper_Error_INVALID_REQUEST_PARAMETER;
                case "PLUGIN_NOT_AVAILABLE":
                    return Resource.DataImporter_DmsHelper_Error_PLUGIN_NOT_AVAILABLE;
                case "MAX_USER_EXCEEDED":
                    return Resource.DataImporter_DmsHelper_Error_MAX_USER_EXCEEDED;
                case "FILE_MAX_SIZE_EXCEEDED":
                    return Resource.DataImporter_DmsHelper_Error_FILE_MAX_SIZE_EXCEEDED;
                // This case matches a literal message text rather than a code, and gives the
                // default error text.
                case "Primitive JSON non valide\u00A0: .":
                    return Resource.DataImporter_DmsHelper_Error_DefaultError;
                case "BAD_CREDENTIALS":
                case "INVALID_CREDENTIALS":
                    return Resource.DataImporter_RestMethods_Authenticate_Error_IncorrectPassword;
                case "INVALID_FILE_SIZE":
                    return Resource.DataImporter_DmsHelper_AddDocumentToPath_Error_INVALID_FILE_SIZE;
                case "ACCESS_DENIED_HTTP_EXCEPTION":
                    return Resource.DataImporter_DmsHelper_Error_ACCESS_DENIED_HTTP_EXCEPTION;
                case "MAX_SESSIONS_EXCEEDED":
                    return Resource.DataImporter_DmsHelper_Error_INVALID_PASSWORD;
                case "DOCUMENT_ADD_IN_DISABLED_FOLDER":
                    return Resource.DataImporter_DmsHelper_DOCUMENT_ADD_IN_DISABLED_FOLDER;
                case "DISABLED_ACCOUNT":
                    return Resource.DataImporter_DmsHelper_DISABLED_ACCOUNT;
                case "BAD_API_KEY":
                    return Resource.DataImporter_DmsHelper_BAD_API_KEY;
                default:
                    return string.Empty;
            }
        }
    }
}
