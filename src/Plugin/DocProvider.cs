/*
 * Exposes doc sets to a web view as promise-based plugin methods: reading doc sets and base64 doc
 * contents, and adding or removing docs in the result doc set of the service instance tied to that
 * web view. Each method reads its arguments from call.Data and validates them through helpers that
 * report problems via ReturnError. Results are serialized with a camel-case Json.NET serializer.
 * Validation failures still resolve through call.Success, with an object carrying errorType and
 * reason, so the JS caller must check for those fields rather than wait for a rejection.
 */
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.ServiceRouting.ServiceManager;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.WebViewCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static IXVEVO.Jarvis.WebViewCore.StringExtensions;

namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    [NativePlugin]
    public class DocProvider : global::IXVEVO.Jarvis.WebViewCore.Plugin
    {
        private readonly IDocSetManager _docSetManager;
        private readonly IServiceManager _serviceManager;

        /// <summary>
        /// Camel-case names with no indentation, so the JS side sees e.g. docSetId and docId for
        /// the C# properties DocSetId and DocId.
        /// </summary>
        private readonly JsonSerializer _jsonSerializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            Formatting = Formatting.None,
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        });

        public DocProvider(IDocSetManager docSetManager, IServiceManager serviceManager)
        {
            _docSetManager = docSetManager;
            _serviceManager = serviceManager;
        }

        /// <summary>
        /// Parameterless constructor that wires the static Instance of DocSetManagerActive and
        /// ServiceManagerActive.
        /// </summary>
        public DocProvider() : this(DocSetManagerActive.Instance, ServiceManagerActive.Instance)
        { }

        [PluginMethod("promise")]
        public async Task GetDocSet(PluginCall call)
        {
            // A null result means the call was already resolved with an error, so the method only
            // has to stop here.
            var docSetId = await ValidateAndGetDocSetId(call);
            if (docSetId == null)
            {
                return;
            }

            // The id was just confirmed to exist in DocSets, so the lookup uses a known id.
            var docSet = _docSetManager.GetDocSet(docSetId);

            await call.Success(CreateJsObject(docSet));
        }

        [PluginMethod("promise")]
        public async Task GetResultDocSet(PluginCall call)
        {
            // With no service instance or no result doc set, the call succeeds with no data rather
            // than with an error.
            if (TryGetDocProviderServiceInstance(out var serviceInstance))
            {
                var docSet = serviceInstance.ResultDocSet;
                if (docSet != null)
                {
                    await call.Success(CreateJsObject(docSet));
                    return;
                }
            }

            await call.Success();
        }

        [PluginMethod("promise")]
        public async Task GetDocData(PluginCall call)
        {
            var docData = new DocData();
            var docSetId = await ValidateAndGetDocSetId(call);
            if (docSetId == null)
            {
                return;
            }

            var docSet = _docSetManager.GetDocSet(docSetId);

            // ValidateDocId reads call.Data again as DocInDocSetOptions, so the same payload must
            // carry the doc id as well as the doc set id.
            var docId = await ValidateDocId(call, docSet);
            if (docId == null)
            {
                return;
            }

            var doc = docSet.GetDoc(docId);

            docData.DocId = doc.Id;
            docData.DocSetId = docSet.Id;
            try
            {
                // Any failure opening or reading the stream is reported as DocNotFound; CRLF pairs
                // in the message become spaces to keep the reason on one line.
                docData.Data = await GetBase64DocData(doc);
            }
            catch (Exception ex)
            {
                await ReturnError(DocProviderErrorType.DocNotFound, ex.Message.Replace("\r\n", " "), call);
                return;
            }

            await call.Success(CreateJsObject(docData));
        }

        [PluginMethod("promise")]
        public async Task RemoveDocsFromResultDocSet(PluginCall call)
        {
            if (TryGetDocProviderServiceInstance(out var serviceInstance))
            {
                // When there is no service instance or no result doc set, nothing is removed and
                // the call still succeeds.
                var docSetId = serviceInstance.ResultDocSet?.Id;
                if (docSetId != null)
                {
                    var docSet = _docSetManager.GetDocSet(docSetId);
                    var docIds = await ValidateDocIds(call, docSet);
                    if (docIds == null)
                    {
                        return;
                    }

                    if (docIds.Any(docId => docSet.Docs.All(p => p.Id != docId)))
                    {
                        await ReturnError(DocProviderErrorType.DocNotFound, "docId not found in docSet", call);
                        return;
                    }

                    // Every id was confirmed present before this loop, so removal starts only once
                    // the whole list is valid and a bad id removes nothing.
                    foreach (var docId in docIds)
                    {
                        serviceInstance.RemoveDoc(docId);
                    }
                }
            }

            await call.Success();
        }

        [PluginMethod("promise")]
        public async Task AddDocToResultDocSet(PluginCall call)
        {
            // Every validation failure in this method reports DocSetNotFound, whichever field is
            // missing or malformed.
            var docData = call.Data.ToObject<NewDocData>();
            if (docData == null)
            {
                await ReturnError(DocProviderErrorType.DocSetNotFound, "docSetId is null", call);
                return;
            }

            if (string.IsNullOrWhiteSpace(docData.FileName))
            {
                await ReturnError(DocProviderErrorType.DocSetNotFound, "fileName is not set", call);
                return;
            }

            if (string.IsNullOrWhiteSpace(docData.MediaType))
            {
                await ReturnError(DocProviderErrorType.DocSetNotFound, "mediaType is not set", call);
                return;
            }

            if (string.IsNullOrWhiteSpace(docData.Data))
            {
                await ReturnError(DocProviderErrorType.DocSetNotFound, "data is not set", call);
                return;
            }

            byte[] bytes;
            try
            {
                // Convert.FromBase64String throws FormatException on malformed input, e.g. a
                // length that is not a multiple of four; the caller gets the error before it is
                // logged.
                bytes = Convert.FromBase64String(docData.Data);
            }
            catch (Exception e)
            {
                await ReturnError(DocProviderErrorType.DocSetNotFound, "data is not a valid base64 string", call);
                Log.E("DocProvider", e.Message, e);
                return;
            }

            // The doc is built only after all input checks pass; the reply is the new doc
            // serialized, including its freshly made Id.
            if (TryGetDocProviderServiceInstance(out var serviceInstance))
            {
                var doc = new InMemoryDoc(docData.FileName, docData.MediaType, bytes);

                serviceInstance.AddDoc(doc);
                await call.Success(CreateJsObject(doc));
            }
            else
            {
                await ReturnError(DocProviderErrorType.DocSetNotFound, "no doc provider service instance found", call);
            }
        }

        [PluginMethod("promise")]
        public async Task AddDocsToResultDocSet(PluginCall call)
        {
            var filePathList = call.Data.ToObject<NewDocPathList>();
            if (filePathList == null)
            {
                await ReturnError(DocProviderErrorType.DocNotFound, "docSetId is null", call);
                return;
            }

            if (filePathList.NewDocsPaths.Count == 0)
            {
                await ReturnError(DocProviderErrorType.DocSetNotFound, "docPath is required", call);
                return;
            }

            // Collects one "path: message " entry per failing path, so the remaining paths are
            // still loaded and added.
            var error = string.Empty;

            // Requires the web view's instance to be a FileSystemDocSourceServiceInstance; any
            // other DocProviderServiceInstance type is rejected.
            if (TryGetDocProviderServiceInstance<FileSystem.FileSystemDocSourceServiceInstance>(out var serviceInstance))
            {
                foreach (var path in filePathList.NewDocsPaths)
                {
                    HPFile file;
                    try
                    {
                        file = await HPFile.FromPathAsync(path);
                        file.MediaType = Path.GetExtension(path);
                        // The size comes from FileInfo.Length on the raw path, separately from the
                        // HPFile load; a failure in either step skips this path.
                        file.Size = (ulong?)new FileInfo(path).Length;
                    }
                    catch (Exception e)
                    {
                        // The File.GetAttributes probe's message is preferred; the caught
                        // exception's own message is used only when the probe succeeds.
                        error += string.Format("{0}: {1} ", path, CatchExceptionsOnFile(path) ?? e.Message);
                        continue;
                    }

                    serviceInstance.AddDoc(file);
                }
            }
            else
            {
                await ReturnError(DocProviderErrorType.DocSetNotFound, "no file-system doc source service instance found", call);
                return;
            }

            // Partial success is reported as an error: the paths that loaded are already added,
            // but the caller gets only the joined messages, e.g. "a.pdf: <message> b.pdf:
            // <message> ".
            if (error.IsEmpty())
            {
                await call.Success(CreateJsObject(serviceInstance.ResultDocSet));
            }
            else
            {
                await ReturnError(DocProviderErrorType.DocNotFound, error, call);
            }
        }

        private static async Task<string> GetBase64DocData(IDoc doc)
        {
            using (var stream = await doc.GetStream())
            {
                // Rewinds in case the stream is not at its start; Seek throws on a stream that
                // cannot seek, which GetDocData turns into a DocNotFound error.
                stream.Seek(0, SeekOrigin.Begin);
                return Convert.ToBase64String(stream.StreamToByteArray());
            }
        }

        /// <summary>
        /// Returns the file-system error message for the path, or null when its attributes can be
        /// read.
        /// </summary>
        private string CatchExceptionsOnFile(in string path)
        {
            try
            {
                File.GetAttributes(path);
            }
            catch (Exception e)
            {
                return e.Message;
            }

            return null;
        }

        private async Task<string> ValidateAndGetDocSetId(PluginCall call)
        {
            // A null options object reports DocNotFound, while a blank docSetId or an unknown one
            // reports DocSetNotFound.
            var options = call.Data.ToObject<DocSetOptions>();
            if (options == null)
            {
                await ReturnError(DocProviderErrorType.DocNotFound, "docSetId is null", call);
                return null;
            }

            if (string.IsNullOrWhiteSpace(options.DocSetId))
            {
                await ReturnError(DocProviderErrorType.DocSetNotFound, "docSetId is not set", call);
                return null;
            }

            // Existence is checked by exact, case-sensitive string equality against each doc set's
            // Id.
            if (_docSetManager.DocSets.Any(p => p.Id.Equals(options.DocSetId)))
            {
                return options.DocSetId;
            }

            await ReturnError(DocProviderErrorType.DocSetNotFound, "The specified docSet was not found", call);
            return null;
        }

        private async Task<string> ValidateDocId(PluginCall call, DocSet docSet)
        {
            var options = call.Data.ToObject<DocInDocSetOptions>();
            if (options == null)
            {
                await ReturnError(DocProviderErrorType.DocNotFound, "docId is null", call);
                return null;
            }

            if (string.IsNullOrWhiteSpace(options.DocId))
            {
                await ReturnError(DocProviderErrorType.DocNotFound, "docId is not set", call);
                return null;
            }

            // Doc ids are matched by exact, case-sensitive equality within the given doc set only.
            if (docSet.Docs.Any(p => p.Id.Equals(options.DocId)))
            {
                return options.DocId;
            }

            await ReturnError(DocProviderErrorType.DocNotFound, "docId not found on docSet", call);
            return null;
        }

        private async Task<IReadOnlyList<string>> ValidateDocIds(PluginCall call, DocSet docSet)
        {
            var options = call.Data.ToObject<DocsOptions>();
            if (options == null)
            {
                await ReturnError(DocProviderErrorType.DocNotFound, "docIds is null", call);
                return null;
            }

            // An empty list is rejected; otherwise each id must exist in docSet, and the first
            // missing one ends validation with a single error.
            if (!options.DocIds.Any())
            {
                await ReturnError(DocProviderErrorType.DocNotFound, "docIds is empty", call);
                return null;
            }

            foreach (var optionsDocId in options.DocIds)
            {
                if (docSet.Docs.Any(p => p.Id.Equals(optionsDocId)))
                {
                    continue;
                }

                await ReturnError(DocProviderErrorType.DocNotFound, "docId not found on docSet", call);
                return null;
            }

            return options.DocIds;
        }

        /// <summary>
        /// Errors resolve the promise successfully; the JS caller tells them apart by the errorType
        /// and reason fields.
        /// </summary>
        private async Task ReturnError(DocProviderErrorType type, string reason, PluginCall call)
        {
            await call.Success(new JSObject().Put("errorType", type.GetDescription()).Put("reason", reason));
        }

        private JSObject CreateJsObject(object managedObject)
        {
            // Serializes through _jsonSerializer so property names reach the web view camel-cased.
            return new JSObject(JObject.FromObject(managedObject, _jsonSerializer));
        }

        private bool TryGetDocProviderServiceInstance(out DocProviderServiceInstance serviceInstance)
            => TryGetDocProviderServiceInstance<DocProviderServiceInstance>(out serviceInstance);

        private bool TryGetDocProviderServiceInstance<T>(out T serviceInstance) where T: DocProviderServiceInstance
        {
            // Looks the instance up by the id stored in the web view's data under
            // WebViewData_ServiceInstanceId; no instance, or one of another type, makes the
            // as-cast give null and the method return false.
            var serviceInstanceId = (string) WebView.Data["WebViewData_ServiceInstanceId"];
            serviceInstance = _serviceManager.GetServiceInstance(serviceInstanceId) as T;
            return serviceInstance != null;
        }
    }
}
