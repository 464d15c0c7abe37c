using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DocProvider.FileSystem;
using IXVEVO.Jarvis.EventService;
using IXVEVO.Jarvis.ServiceRouting;
using Xunit;

namespace IXVEVO.Jarvis.DocProvider.Tests
{
    /// <summary>
    /// One test for each job of JOBS.md, run the way a host runs it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Shared with RuleTests: a source owning one doc whose data is the 5 UTF-8 bytes of
        /// "hello".
        /// </summary>
        internal static DocSourceServiceInstance SourceWithDoc(out IDoc doc)
        {
            var source = Host.Open<DocSourceServiceInstance>(new DocSourceService());
            doc = new InMemoryDoc("a.txt", "text/plain", Encoding.UTF8.GetBytes("hello"));
            source.AddDoc(doc);
            return source;
        }

        [Fact]
        public void DocSourceCreatesASetAndHandsItsIdBackOnSuccess()
        {
            var source = Host.Open<DocSourceServiceInstance>(new DocSourceService());
            var id = source.ResultDocSet.Id;

            source.Close(ServiceClosedReason.Success);

            Assert.Equal(id, source.ResultData[Constants.DocSetIdKey]);
            // The manager hands back the same set object, not a copy.
            Assert.Same(source.SourceDocSet, DocSetManagerActive.Instance.GetDocSet(id));
        }

        [Fact]
        public void DocTransformerWorksOnANewEmptySet()
        {
            var source = SourceWithDoc(out _);
            // With createNewDocSet the transformer works on a fresh empty set, and the source
            // set's id is handed back under its own key.
            var options = new Dictionary<string, object> { ["jarvisDocSetId"] = source.ResultDocSet.Id, ["createNewDocSet"] = true };

            var transformer = Host.Open<DocTransformerServiceInstance>(new DocTransformerService(), options);
            var result = transformer.ResultDocSet;
            transformer.Close(ServiceClosedReason.Success);

            Assert.NotSame(source.ResultDocSet, result);
            Assert.Empty(result.Docs);
            Assert.Equal(source.ResultDocSet.Id, transformer.ResultData[Constants.SourceDocSetIdKey]);
            Assert.Equal(result.Id, transformer.ResultData[Constants.DocSetIdKey]);
        }

        [Fact]
        public void DocDestinationTakesUpASetAndHandsItBack()
        {
            var source = Host.Open<DocSourceServiceInstance>(new DocSourceService());
            var options = new Dictionary<string, object> { ["jarvisDocSetId"] = source.ResultDocSet.Id };

            var destination = Host.Open<DocDestinationServiceInstance>(new DocDestinationService(), options);
            destination.Close(ServiceClosedReason.Success);

            Assert.Same(source.ResultDocSet, destination.ResultDocSet);
            Assert.Equal(source.ResultDocSet.Id, destination.ResultData[Constants.DocSetIdKey]);
            // The set has no docs and none were sent, so the counts match and no sent-ids entry is
            // written.
            Assert.False(destination.ResultData.ContainsKey(Constants.SentDocsIdsKey));
        }

        [Fact]
        public async Task FileSystemDocSourceAddsAFileDocForEachPath()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
            File.WriteAllText(path, "hello");
            // The missing path comes first to show that it is skipped without failing the launch;
            // only the real file yields a doc.
            var options = new Dictionary<string, object> { [FileSystem.Constants.Files] = new List<string> { path + ".missing", path } };

            var instance = Host.Open<FileSystemDocSourceServiceInstance>(new FileSystemDocSourceService(), options);

            var doc = Assert.Single(instance.ResultDocSet.Docs);
            Assert.Equal(Path.GetFileName(path), doc.FileName);
            // MediaType here is the file's extension, not a MIME type.
            Assert.Equal(".txt", doc.MediaType);
            using (var reader = new StreamReader(await doc.GetStream()))
            {
                Assert.Equal("hello", reader.ReadToEnd());
            }
        }

        [Fact]
        public async Task GetDocSetGivesTheSetWithItsDocs()
        {
            var source = SourceWithDoc(out var doc);

            // No page is needed, because the set is named by docSetId.
            var result = await Host.Call(null, p => p.GetDocSet, $"{{\"docSetId\":\"{source.ResultDocSet.Id}\"}}");

            Assert.Equal(source.ResultDocSet.Id, (string) result["id"]);
            Assert.Equal(doc.Id, (string) result["docs"][0]["id"]);
            Assert.Equal("a.txt", (string) result["docs"][0]["fileName"]);
        }

        [Fact]
        public async Task GetResultDocSetGivesTheCallingServicesSet()
        {
            var source = SourceWithDoc(out _);

            var result = await Host.Call(source, p => p.GetResultDocSet);

            Assert.Equal(source.ResultDocSet.Id, (string) result["id"]);
            Assert.Single(result["docs"]);
        }

        [Fact]
        public async Task GetDocDataGivesTheContentsAsBase64()
        {
            var source = SourceWithDoc(out var doc);

            var result = await Host.Call(null, p => p.GetDocData, $"{{\"docSetId\":\"{source.ResultDocSet.Id}\",\"docId\":\"{doc.Id}\"}}");

            Assert.Equal(doc.Id, (string) result["docId"]);
            Assert.Equal(source.ResultDocSet.Id, (string) result["docSetId"]);
            // The 5 bytes of "hello" from SourceWithDoc, in base64.
            Assert.Equal("aGVsbG8=", (string) result["data"]);
        }

        [Fact]
        public async Task AddDocToResultDocSetAddsAnInMemoryDoc()
        {
            var source = Host.Open<DocSourceServiceInstance>(new DocSourceService());

            var result = await Host.Call(source, p => p.AddDocToResultDocSet, "{\"fileName\":\"a.txt\",\"mediaType\":\"text/plain\",\"data\":\"aGVsbG8=\"}");

            var doc = Assert.Single(source.ResultDocSet.Docs);
            Assert.Equal(doc.Id, (string) result["id"]);
            Assert.Equal("a.txt", doc.FileName);
            // The 8 base64 characters decode to 5 bytes.
            Assert.Equal(5, doc.SizeInBytes);
        }

        [Fact]
        public async Task AddDocsToResultDocSetAddsAFileDocForEachPath()
        {
            var path = Path.GetTempFileName();
            var instance = Host.Open<FileSystemDocSourceServiceInstance>(new FileSystemDocSourceService());

            // JsonConvert.ToString quotes and escapes the path, so backslashes in Windows temp
            // paths still give valid JSON.
            var result = await Host.Call(instance, p => p.AddDocsToResultDocSet, $"{{\"newDocsPaths\":[{Newtonsoft.Json.JsonConvert.ToString(path)}]}}");

            var doc = Assert.Single(instance.ResultDocSet.Docs);
            Assert.Equal(Path.GetFileName(path), doc.FileName);
            Assert.Equal(doc.Id, (string) result["docs"][0]["id"]);
        }

        [Fact]
        public async Task RemoveDocsFromResultDocSetRemovesThoseDocs()
        {
            var source = SourceWithDoc(out var doc);

            await Host.Call(source, p => p.RemoveDocsFromResultDocSet, $"{{\"docIds\":[\"{doc.Id}\"]}}");

            Assert.Empty(source.ResultDocSet.Docs);
        }

        [Fact]
        public void ChangesPublishEvents()
        {
            string docSetId = null;
            // Made outside the collected action, so only the service's own events are recorded.
            var doc = new InMemoryDoc("a.txt", "text/plain", new byte[0]);
            var events = Host.CollectEvents(() =>
            {
                var source = Host.Open<DocSourceServiceInstance>(new DocSourceService());
                docSetId = source.ResultDocSet.Id;
                source.AddDoc(doc);
                source.RemoveDoc(doc.Id);
                source.Close(ServiceClosedReason.Failed);
            });

            // Created on open, then added and removed, then removed as a set, because a failed
            // close drops a set the source owns.
            Assert.Equal(new[] { "jarvisEventDocSetCreated", "jarvisEventDocAdded", "jarvisEventDocRemoved", "jarvisEventDocSetRemoved" },
                events.Select(e => e.eventData["eventName"]));
            Assert.All(events, e => Assert.Equal("com.hp.jarvis.docProvider", e.eventData["publisherId"]));
            // Doc events carry docSetId and docId in extraData; the set removal carries the set's
            // id under "id".
            var added = (EventData) events[1].eventData["extraData"];
            Assert.Equal(docSetId, added["docSetId"]);
            Assert.Equal(doc.Id, added["docId"]);
            Assert.Equal(docSetId, ((EventData) events[3].eventData["extraData"])["id"]);
        }

        [Fact]
        public void GetDocSetIdReadsTheEventsExtraData()
        {
            var events = Host.CollectEvents(() =>
                Publisher.Create("test").Publish("closed", new EventData { ["jarvisDocSetId"] = "set" }));

            Assert.Equal("set", Assert.Single(events).GetDocSetId());
        }

        [Fact]
        public void DocSetManagerListsAndFindsSetsAndSetsFindDocs()
        {
            var source = SourceWithDoc(out var doc);
            var manager = DocSetManagerActive.Instance;

            Assert.Contains(source.ResultDocSet, manager.DocSets);
            Assert.Same(source.ResultDocSet, manager.GetDocSet(source.ResultDocSet.Id));
            Assert.Same(doc, source.ResultDocSet.GetDoc(doc.Id));
            // Unknown ids throw instead of returning null.
            Assert.Throws<DocSetNotFoundException>(() => manager.GetDocSet("unknown"));
            Assert.Throws<DocNotFoundException>(() => source.ResultDocSet.GetDoc("unknown"));
        }
    }
}
