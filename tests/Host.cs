/*
 * Does the host's part for tests. Open creates and launches an instance, Call runs one plug-in
 * method, and CollectEvents records the events published while an action runs. Call gives a fresh
 * plug-in a web view naming the page's instance id and a call built from JSON. The test fails if
 * the method returns unresolved.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.Jarvis.EventService;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.WebViewCore;
using Newtonsoft.Json.Linq;
using Xunit;

// The doc-set manager, the service manager and the event stand-in are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.Jarvis.DocProvider.Tests
{
    /// <summary>
    /// Does the host's part: opens instances and hands a page's calls to the plug-in.
    /// </summary>
    static class Host
    {
        public static T Open<T>(Service service, Dictionary<string, object> options = null) where T : ServiceInstance
        {
            // If the service creates another type, this cast throws InvalidCastException.
            var instance = (T) service.Create();
            instance.Launch(options);
            return instance;
        }

        public static async Task<JObject> Call(ServiceInstance page, Func<Plugin.DocProvider, Func<PluginCall, Task>> method, string json = "{}")
        {
            var webView = new WebView();
            // A null page leaves the id null.
            webView.Data["WebViewData_ServiceInstanceId"] = page?.Id;
            var plugin = new Plugin.DocProvider { WebView = webView };
            var call = new PluginCall(new JSObject(JObject.Parse(json)));
            await method(plugin)(call);
            Assert.True(call.IsResolved);
            return call.Result;
        }

        public static List<EventInfo> CollectEvents(Action action)
        {
            var events = new List<EventInfo>();
            Action<EventInfo> handler = events.Add;
            Publisher.Published += handler;
            try
            {
                action();
            }
            finally
            {
                // Removing the handler in finally keeps a throwing action from leaving it on the
                // process-wide event.
                Publisher.Published -= handler;
            }
            return events;
        }
    }
}
