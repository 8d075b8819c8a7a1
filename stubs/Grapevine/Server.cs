// Stand-in for the server half of the Grapevine REST library, which no registry here serves:
// only what PriteTecServer calls, on the framework's HttpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Grapevine.Interfaces.Server;
using Grapevine.Server.Attributes;

namespace Grapevine.Server.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RestResourceAttribute : Attribute
    {
    }

    /// <summary>
    /// PathInfo is a regular expression that must match the whole request path.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RestRouteAttribute : Attribute
    {
        public Grapevine.Shared.HttpMethod HttpMethod { get; set; }
        public string PathInfo { get; set; }
    }
}

namespace Grapevine.Interfaces.Server
{
    public interface IHttpContext
    {
        IHttpRequest Request { get; }
        IHttpResponse Response { get; }
    }

    public interface IHttpRequest
    {
        Uri Url { get; }
        string Payload { get; }
    }

    public interface IHttpResponse
    {
        string ContentType { get; set; }
        void SendResponse(string response, bool compress);
    }
}

namespace Grapevine.Server
{
    public interface IServerSettings
    {
        string Host { get; set; }
        string Port { get; set; }
        int Connections { get; set; }
    }

    public class ServerSettings : IServerSettings
    {
        public string Host { get; set; }
        public string Port { get; set; }
        public int Connections { get; set; }
    }

    public class PublicFolder
    {
        /// <summary>
        /// Handle never reads FolderPath, so this stub serves no files from it, unlike Grapevine,
        /// which serves static files from a server's public folder.
        /// </summary>
        public string FolderPath { get; set; }
    }

    /// <summary>
    /// Host "0.0.0.0" listens on every interface. Start finds the routes itself: each method
    /// marked [RestRoute] of each class marked [RestResource] in the loaded assemblies. A request
    /// goes to the first route whose method and path match, on a new instance of its class.
    /// </summary>
    public class RestServer
    {
        private HttpListener listener;
        private List<Tuple<RestRouteAttribute, MethodInfo>> routes;

        public RestServer(IServerSettings options)
        {
            Host = options.Host;
            Port = options.Port;
            Connections = options.Connections;
        }

        public string Host { get; set; }
        public string Port { get; set; }
        public int Connections { get; set; }
        public PublicFolder PublicFolder { get; } = new PublicFolder();

        public Action OnBeforeStart { get; set; }
        public Action OnAfterStart { get; set; }
        public Action OnBeforeStop { get; set; }
        public Action OnAfterStop { get; set; }

        public void Start()
        {
            OnBeforeStart?.Invoke();
            routes = FindRoutes();
            listener = new HttpListener();
            listener.Prefixes.Add("http://" + (Host == "0.0.0.0" ? "+" : Host) + ":" + Port + "/");
            listener.Start();
            for (int i = 0; i < Math.Max(1, Connections); i++)
            {
                new Thread(Listen) { IsBackground = true }.Start(listener);
            }
            OnAfterStart?.Invoke();
        }

        public void Stop()
        {
            OnBeforeStop?.Invoke();
            listener.Close();
            OnAfterStop?.Invoke();
        }

        private static List<Tuple<RestRouteAttribute, MethodInfo>> FindRoutes()
        {
            var found = new List<Tuple<RestRouteAttribute, MethodInfo>>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types.Where(t => t.IsDefined(typeof(RestResourceAttribute), false)))
                {
                    foreach (MethodInfo method in type.GetMethods())
                    {
                        foreach (RestRouteAttribute route in method.GetCustomAttributes(typeof(RestRouteAttribute), true))
                        {
                            found.Add(Tuple.Create(route, method));
                        }
                    }
                }
            }
            return found;
        }

        private void Listen(object state)
        {
            var httpListener = (HttpListener)state;
            while (httpListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = httpListener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                Handle(context);
            }
        }

        private void Handle(HttpListenerContext listenerContext)
        {
            string path = listenerContext.Request.Url.AbsolutePath;
            var route = routes.FirstOrDefault(r => r.Item1.HttpMethod.ToString() == listenerContext.Request.HttpMethod
                && Regex.IsMatch(path, "^(?:" + r.Item1.PathInfo + ")$"));
            try
            {
                if (route == null)
                {
                    listenerContext.Response.StatusCode = 404;
                    return;
                }
                route.Item2.Invoke(Activator.CreateInstance(route.Item2.DeclaringType), new object[] { new HttpContext(listenerContext) });
            }
            catch (Exception)
            {
                listenerContext.Response.StatusCode = 500;
            }
            finally
            {
                listenerContext.Response.Close();
            }
        }

        private class HttpContext : IHttpContext, IHttpRequest, IHttpResponse
        {
            private readonly HttpListenerContext context;
            private string payload;

            public HttpContext(HttpListenerContext context)
            {
                this.context = context;
            }

            public IHttpRequest Request => this;
            public IHttpResponse Response => this;
            public Uri Url => context.Request.Url;

            public string Payload
            {
                get
                {
                    if (payload == null)
                    {
                        using (var reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                        {
                            payload = reader.ReadToEnd();
                        }
                    }
                    return payload;
                }
            }

            public string ContentType { get; set; }

            /// <summary>
            /// Sends the text as UTF-8 with status 200; every caller passes false for compress. Handle
            /// closes the response after the route returns.
            /// </summary>
            public void SendResponse(string response, bool compress)
            {
                byte[] body = Encoding.UTF8.GetBytes(response ?? string.Empty);
                context.Response.StatusCode = 200;
                context.Response.ContentType = ContentType;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
        }
    }
}
