using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.ServiceRouting.ServiceManager;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.Jarvis.DocProvider.Tests
{
    /// <summary>
    /// The rules and error paths the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Always asks for a clone, whatever the options say.
        /// </summary>
        private class CloneDelegate : IDocTransformerServiceInstanceDelegate
        {
            public bool ShouldCloneSourceDocSet => true;
        }

        private static Dictionary<string, object> WithSet(string id) => new Dictionary<string, object> { ["jarvisDocSetId"] = id };

        /// <summary>
        /// Checked by listing, because GetDocSet throws for an id it does not know.
        /// </summary>
        private static bool Exists(string id) => DocSetManagerActive.Instance.DocSets.Any(s => s.Id == id);

        private static void AssertError(JObject result, string errorType, string reason)
        {
            Assert.Equal(errorType, (string) result["errorType"]);
            // The reason only has to contain the phrase, not match it whole.
            Assert.Contains(reason, (string) result["reason"]);
        }

        [Fact]
        public void AnOwnedSetIsRemovedOnAFailedCloseButASetPassedInNever()
        {
            var owned = Host.Open<DocSourceServiceInstance>(new DocSourceService());
            var ownedId = owned.ResultDocSet.Id;
            var ownedDestination = Host.Open<DocDestinationServiceInstance>(new DocDestinationService());
            var ownedDestinationId = ownedDestination.ResultDocSet.Id;
            // Launched with another instance's set id, so this instance uses that set without
            // owning it.
            var passedIn = Host.Open<DocSourceServiceInstance>(new DocSourceService(), WithSet(ownedId));
            var passedInDestination = Host.Open<DocDestinationServiceInstance>(new DocDestinationService(), WithSet(ownedDestinationId));

            // A failed close leaves a passed-in set in place and still hands back its id.
            passedIn.Close(ServiceClosedReason.Failed);
            passedInDestination.Close(ServiceClosedReason.Failed);
            Assert.True(Exists(ownedId));
            Assert.True(Exists(ownedDestinationId));
            Assert.Equal(ownedId, passedIn.ResultData[Constants.DocSetIdKey]);

            // The owner's failed close removes its set and leaves no result data.
            owned.Close(ServiceClosedReason.Failed);
            ownedDestination.Close(ServiceClosedReason.Failed);
            Assert.False(Exists(ownedId));
            Assert.False(Exists(ownedDestinationId));
            Assert.Null(owned.ResultData);
            Assert.Null(ownedDestination.ResultData);
        }

        [Fact]
        public void LaunchesWithAnUnknownOrMissingSetCloseFailed()
        {
            // Each launch names an unknown set, or none for the transformer, which needs one. Even
            // with a real file the file-system source fails on the unknown id.
            var launches = new ServiceInstance[]
            {
                Host.Open<ServiceInstance>(new DocSourceService(), WithSet("unknown")),
                Host.Open<ServiceInstance>(new DocDestinationService(), WithSet("unknown")),
                Host.Open<ServiceInstance>(new DocTransformerService(), WithSet("unknown")),
                Host.Open<ServiceInstance>(new DocTransformerService()),
                Host.Open<ServiceInstance>(new FileSystem.FileSystemDocSourceService(),
                    new Dictionary<string, object> { ["jarvisDocSetId"] = "unknown", [FileSystem.Constants.Files] = new List<string> { System.IO.Path.GetTempFileName() } })
            };

            Assert.All(launches, instance =>
            {
                Assert.Equal(ServiceClosedReason.Failed, instance.ClosedReason);
                // A launch that fails also takes the instance out of the service manager.
                Assert.Null(ServiceManagerActive.Instance.GetServiceInstance(instance.Id));
            });
        }

        [Fact]
        public void TransformerClonesThroughItsDelegateAndRemovesTheCloneOnAFailedClose()
        {
            var source = JobTests.SourceWithDoc(out var doc);
            // Created and launched apart so the delegate is in place before Launch, where the
            // clone is made.
            var transformer = (DocTransformerServiceInstance) new DocTransformerService().Create();
            transformer.Delegate = new CloneDelegate();
            var options = WithSet(source.ResultDocSet.Id);
            options["createNewDocSet"] = true;

            transformer.Launch(options);
            var clone = transformer.ResultDocSet;
            transformer.Close(ServiceClosedReason.Failed);

            Assert.NotEqual(source.ResultDocSet.Id, clone.Id);
            var cloned = Assert.Single(clone.Docs);
            // Cloned docs get new ids but keep their file names.
            Assert.NotEqual(doc.Id, cloned.Id);
            Assert.Equal(doc.FileName, cloned.FileName);
            // The failed close removes the clone, which the transformer owns, and leaves the
            // source set alone.
            Assert.False(Exists(clone.Id));
            Assert.True(Exists(source.ResultDocSet.Id));
            Assert.False(transformer.ResultData.ContainsKey(Constants.DocSetIdKey));
        }

        [Fact]
        public void TransformerWithoutTheFlagWorksInPlaceAndKeepsTheSetOnAFailedClose()
        {
            var source = Host.Open<DocSourceServiceInstance>(new DocSourceService());

            var transformer = Host.Open<DocTransformerServiceInstance>(new DocTransformerService(), WithSet(source.ResultDocSet.Id));
            transformer.Close(ServiceClosedReason.Failed);

            // Without createNewDocSet the transformer works on the source's own set, so a failed
            // close keeps that set.
            Assert.Same(source.ResultDocSet, transformer.ResultDocSet);
            Assert.True(Exists(source.ResultDocSet.Id));
            Assert.Equal(source.ResultDocSet.Id, transformer.ResultData[Constants.DocSetIdKey]);
        }

        [Fact]
        public void DestinationHandsBackSentDocsIdsWhenTheirCountDiffers()
        {
            var source = JobTests.SourceWithDoc(out _);

            var destination = Host.Open<DocDestinationServiceInstance>(new DocDestinationService(), WithSet(source.ResultDocSet.Id));
            destination.Close(ServiceClosedReason.Success);

            // The set holds one doc and none were sent, so the counts differ and an empty id array
            // is handed back.
            Assert.Empty((string[]) destination.ResultData[Constants.SentDocsIdsKey]);
        }

        [Fact]
        public async Task ReadingCallsAnswerErrorsForMissingSetsAndDocs()
        {
            var source = JobTests.SourceWithDoc(out _);
            var setId = source.ResultDocSet.Id;

            // A missing docSetId and an unknown one both give docSetNotFound, with different
            // reasons.
            AssertError(await Host.Call(null, p => p.GetDocSet), "docSetNotFound", "docSetId is not set");
            AssertError(await Host.Call(null, p => p.GetDocSet, "{\"docSetId\":\"unknown\"}"), "docSetNotFound", "was not found");
            AssertError(await Host.Call(null, p => p.GetDocData, $"{{\"docSetId\":\"{setId}\",\"docId\":\"unknown\"}}"),
                "docNotFound", "docId not found");
        }

        [Theory]
        [InlineData("{\"mediaType\":\"text/plain\",\"data\":\"aGVsbG8=\"}", "fileName is not set")]
        [InlineData("{\"fileName\":\"a.txt\",\"data\":\"aGVsbG8=\"}", "mediaType is not set")]
        [InlineData("{\"fileName\":\"a.txt\",\"mediaType\":\"text/plain\"}", "data is not set")]
        [InlineData("{\"fileName\":\"a.txt\",\"mediaType\":\"text/plain\",\"data\":\"not base64!\"}", "not a valid base64")]
        public async Task AddDocToResultDocSetRefusesIncompleteData(string json, string reason)
        {
            var source = Host.Open<DocSourceServiceInstance>(new DocSourceService());

            // Missing or bad fields are reported under docSetNotFound, and nothing is added.
            AssertError(await Host.Call(source, p => p.AddDocToResultDocSet, json), "docSetNotFound", reason);
            Assert.Empty(source.ResultDocSet.Docs);
        }

        [Fact]
        public async Task AddDocsToResultDocSetNamesAPathWithNoFile()
        {
            var instance = Host.Open<ServiceInstance>(new FileSystem.FileSystemDocSourceService());

            var result = await Host.Call(instance, p => p.AddDocsToResultDocSet, "{\"newDocsPaths\":[\"/no/such/file.txt\"]}");

            // The reason names the path that has no file.
            AssertError(result, "docNotFound", "/no/such/file.txt");
        }

        [Fact]
        public async Task AddCallsAnswerAnErrorWhenThePageHasNoServiceToAddTo()
        {
            var source = Host.Open<ServiceInstance>(new DocSourceService());

            // A null page has no service instance to add to.
            AssertError(await Host.Call(null, p => p.AddDocToResultDocSet, "{\"fileName\":\"a.txt\",\"mediaType\":\"text/plain\",\"data\":\"aGVsbG8=\"}"),
                "docSetNotFound", "no doc provider service instance");
            // A plain doc source is not a file-system doc source, so adding paths to it is
            // refused.
            AssertError(await Host.Call(source, p => p.AddDocsToResultDocSet, "{\"newDocsPaths\":[\"/tmp/a.txt\"]}"),
                "docSetNotFound", "no file-system doc source service instance");
        }

        [Fact]
        public async Task RemoveDocsFromResultDocSetRemovesNothingWhenAnIdIsNotInTheSet()
        {
            var source = JobTests.SourceWithDoc(out var doc);

            // One known id and one unknown id: the whole call fails and the known doc stays, so
            // ids are checked before anything is removed.
            var result = await Host.Call(source, p => p.RemoveDocsFromResultDocSet, $"{{\"docIds\":[\"{doc.Id}\",\"unknown\"]}}");

            AssertError(result, "docNotFound", "docId not found");
            Assert.Single(source.ResultDocSet.Docs);
        }
    }
}
