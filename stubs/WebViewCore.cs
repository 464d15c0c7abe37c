// Stand-in for the host framework's IXVEVO.Jarvis.WebViewCore, which no registry serves: what a web
// view's plug-in and the host that hands it the page's calls use.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.WebViewCore
{
    /// <summary>
    /// A web view that shows a service's page.
    /// </summary>
    public class WebView
    {
        /// <summary>
        /// What the host tells the page's plug-ins, such as <c>WebViewData_ServiceInstanceId</c>.
        /// </summary>
        public Dictionary<string, object> Data { get; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// A plug-in whose methods the page calls.
    /// </summary>
    public abstract class Plugin
    {
        /// <summary>
        /// The web view the host loads the plug-in into.
        /// </summary>
        public WebView WebView { get; set; }
    }

    /// <summary>
    /// Marks a class as a plug-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NativePluginAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a method the page may call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PluginMethodAttribute : Attribute
    {
        /// <summary>
        /// Marks a method with how it returns, such as <c>promise</c>, which nothing here reads.
        /// </summary>
        public PluginMethodAttribute(string returnType)
        {
        }
    }

    /// <summary>
    /// A JSON object passed between the page and a plug-in.
    /// </summary>
    public class JSObject : JObject
    {
        /// <summary>
        /// Makes an empty object.
        /// </summary>
        public JSObject() {}

        /// <summary>
        /// Makes an object with the properties of another.
        /// </summary>
        public JSObject(JObject other) : base(other) {}

        /// <summary>
        /// Sets a property and returns this object.
        /// </summary>
        public JSObject Put(string key, object value)
        {
            this[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            return this;
        }
    }

    /// <summary>
    /// One call of the page to a plug-in method, resolved once as the page's promise is.
    /// </summary>
    public class PluginCall
    {
        /// <summary>
        /// Makes a call with the data the page sent.
        /// </summary>
        public PluginCall(JSObject data = null)
        {
            Data = data ?? new JSObject();
        }

        /// <summary>
        /// The data the page sent, empty where it sent none.
        /// </summary>
        public JSObject Data { get; }

        /// <summary>
        /// Whether the call has been resolved.
        /// </summary>
        public bool IsResolved { get; private set; }

        /// <summary>
        /// The value the call was resolved with.
        /// </summary>
        public JSObject Result { get; private set; }

        /// <summary>
        /// Resolves the call; a call already resolved stays as it is.
        /// </summary>
        public Task Success(JSObject data = null)
        {
            if (!IsResolved)
            {
                IsResolved = true;
                Result = data;
            }
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The host's log.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Writes an error to standard error.
        /// </summary>
        public static void E(string tag, string message, Exception exception) =>
            Console.Error.WriteLine($"E/{tag}: {message} {exception}");
    }

    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Whether the string is null or empty.
        /// </summary>
        public static bool IsEmpty(this string value) => string.IsNullOrEmpty(value);

        /// <summary>
        /// The value of the enum member's <see cref="DescriptionAttribute"/>, else its name.
        /// </summary>
        public static string GetDescription(this Enum value) =>
            value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }
}
