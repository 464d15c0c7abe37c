// A short example host on the stand-in of stubs/: it opens the services and hands a page's calls to the
// DocProvider plug-in, one command a line from standard input, one line of JSON for each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DocProvider.FileSystem;
using IXVEVO.Jarvis.EventService;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.WebViewCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.DocProvider.Example
{
    /// <summary>
    /// The host's answer to a transformer, taken from the launch option <c>shouldCloneSourceDocSet</c>.
    /// </summary>
    class CloneOption : IDocTransformerServiceInstanceDelegate
    {
        /// <summary>
        /// Open sets this to true only when the launch option is a JSON boolean true; a string such
        /// as "true" gives false.
        /// </summary>
        public bool ShouldCloneSourceDocSet { get; set; }
    }

    static class Program
    {
        /// <summary>
        /// The first word after open picks an entry here, and each open makes a fresh service. An
        /// unknown name throws KeyNotFoundException, which Main prints as an error.
        /// </summary>
        private static readonly Dictionary<string, Func<Service>> Services = new Dictionary<string, Func<Service>>
        {
            ["DocSource"] = () => new DocSourceService(),
            ["DocTransformer"] = () => new DocTransformerService(),
            ["DocDestination"] = () => new DocDestinationService(),
            ["FileSystemDocSource"] = () => new FileSystemDocSourceService()
        };

        /// <summary>
        /// One plug-in and web view serve every command. Open overwrites the web view's instance
        /// id, so later calls name the newest instance.
        /// </summary>
        private static readonly Plugin.DocProvider Plugin = new Plugin.DocProvider { WebView = new WebView() };

        /// <summary>
        /// This is the last opened instance and is null until the first open. A close before any
        /// open therefore throws, and Main prints that as an error.
        /// </summary>
        private static ServiceInstance _instance;

        static async Task Main()
        {
            // Subscribing before any input is read means events published during Launch or a
            // plug-in call each print as their own line, ahead of the command's result.
            Publisher.Published += e => Print(new { @event = e.eventData["eventName"], data = e.eventData["extraData"] });
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // For example, "open DocSource {\"a\":1}" splits into "open" and "DocSource
                // {\"a\":1}". A blank line gives an empty first word, which matches the empty
                // case.
                var words = line.Trim().Split(' ', 2);
                var rest = words.Length > 1 ? words[1] : "";
                try
                {
                    switch (words[0])
                    {
                        case "":
                            break;
                        case "open":
                            await Open(rest);
                            break;
                        case "close":
                            // Enum.Parse is case-sensitive, so only "Success" or "Failed" work. No
                            // result data is passed, so resultData prints as null.
                            _instance.Close(Enum.Parse<ServiceClosedReason>(rest.Trim()));
                            PrintClosed();
                            break;
                        default:
                            await Call(words[0], rest);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // A failure in any command prints one error line, and the loop goes on to the
                    // next line.
                    Print(new { error = e.Message });
                }
            }
        }

        private static async Task Open(string nameAndOptions)
        {
            var words = nameAndOptions.Split(' ', 2);
            // JSON arrays become string lists, scalars their plain value, and objects stay as
            // JObject. For example, {"paths":["a"],"shouldCloneSourceDocSet":true} maps paths to a
            // list holding "a" and the flag to true.
            var options = Json(words.Length > 1 ? words[1] : "").Properties().ToDictionary(p => p.Name,
                p => p.Value is JArray array ? array.Values<string>().ToList() : p.Value is JValue value ? value.Value : p.Value);
            // An unknown name throws before this assignment, so the previous instance stays
            // current.
            _instance = Services[words[0]]().Create();
            if (_instance is DocTransformerServiceInstance transformer)
            {
                transformer.Delegate = new CloneOption { ShouldCloneSourceDocSet = options.TryGetValue("shouldCloneSourceDocSet", out var clone) && clone is true };
            }
            Plugin.WebView.Data["WebViewData_ServiceInstanceId"] = _instance.Id;
            _instance.Launch(options);
            // The instance may close itself inside Launch. In that case only its closed state is
            // printed and no call follows.
            if (_instance.ClosedReason != null)
            {
                PrintClosed();
                return;
            }
            await Call("getResultDocSet", "");
        }

        private static async Task Call(string methodName, string data)
        {
            // Only public methods marked PluginMethodAttribute match, compared case-insensitively,
            // so "getresultdocset" also finds the method. The first match wins.
            var method = typeof(Plugin.DocProvider).GetMethods().FirstOrDefault(m =>
                m.GetCustomAttribute<PluginMethodAttribute>() != null && string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase));
            if (method == null)
            {
                Print(new { error = $"unknown command {methodName}" });
                return;
            }
            // Data that is not a JSON object makes JObject.Parse throw, and Main reports that as
            // an error.
            var call = new PluginCall(new JSObject(Json(data)));
            try
            {
                await (Task) method.Invoke(Plugin, new object[] { call });
            }
            catch (Exception e)
            {
                // A failure from the method prints as rejected, not error, and nothing else is
                // printed for the call.
                Print(new { rejected = e.Message });
                return;
            }
            // Unresolved calls print as pending. A call resolved without data prints null.
            Print(call.IsResolved ? call.Result : (object) new { pending = true });
        }

        /// <summary>
        /// Blank text gives an empty object, so commands without data still work.
        /// </summary>
        private static JObject Json(string text) => string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);

        private static void PrintClosed() => Print(new { closed = _instance.ClosedReason?.ToString(), resultData = _instance.ResultData });

        private static void Print(object value) => Console.WriteLine(JsonConvert.SerializeObject(value));
    }
}
