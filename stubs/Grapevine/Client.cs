// Stand-in for the client half and the shared types of the Grapevine REST library, which no
// registry here serves: only what PriteTecServer calls, on the framework's HttpWebRequest.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Grapevine.Interfaces.Client;
using Grapevine.Shared;

namespace Grapevine.Shared
{
    /// <summary>
    /// Only four methods are defined here. Grapevine's own HttpMethod enum also has others, such as
    /// HEAD and OPTIONS.
    /// </summary>
    public enum HttpMethod
    {
        GET,
        POST,
        PUT,
        DELETE
    }

    public enum UriScheme
    {
        Http,
        Https
    }

    public static class ContentType
    {
        public const string JSON = "application/json";
    }
}

namespace Grapevine.Interfaces.Client
{
    public interface IRestResponse
    {
        /// <summary>
        /// True when no connection was made or the reply has an error status.
        /// </summary>
        bool ReturnedError { get; }
        string Error { get; }
        string GetContent();
    }
}

namespace Grapevine.Client
{
    public class RestRequest
    {
        public string Resource { get; set; }
        public HttpMethod HttpMethod { get; set; } = HttpMethod.GET;
        public NameValueCollection QueryString { get; } = new NameValueCollection();
        public NameValueCollection Headers { get; set; } = new NameValueCollection();
        public string ContentType { get; set; }
        public string Payload { get; set; }
    }

    public class RestClient
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public UriScheme Scheme { get; set; }

        public IRestResponse Execute(RestRequest request)
        {
            try
            {
                var uri = new UriBuilder(Scheme.ToString().ToLowerInvariant(), Host, Port, request.Resource)
                {
                    Query = string.Join("&", request.QueryString.AllKeys.Select(key =>
                        Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(request.QueryString[key])))
                };
                var web = (HttpWebRequest)WebRequest.Create(uri.Uri);
                web.Method = request.HttpMethod.ToString();
                web.Headers.Add(request.Headers);
                if (request.ContentType != null)
                {
                    web.ContentType = request.ContentType;
                }
                if (request.Payload != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(request.Payload);
                    using (Stream stream = web.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                using (var reply = (HttpWebResponse)web.GetResponse())
                {
                    return new RestResponse(false, null, Read(reply));
                }
            }
            catch (WebException e) when (e.Response != null)
            {
                using (e.Response)
                {
                    return new RestResponse(true, e.Message, Read(e.Response));
                }
            }
            catch (Exception e)
            {
                return new RestResponse(true, e.Message, string.Empty);
            }
        }

        private static string Read(WebResponse reply)
        {
            using (var reader = new StreamReader(reply.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private class RestResponse : IRestResponse
        {
            private readonly string content;

            public RestResponse(bool returnedError, string error, string content)
            {
                ReturnedError = returnedError;
                Error = error;
                this.content = content;
            }

            public bool ReturnedError { get; }
            public string Error { get; }

            public string GetContent()
            {
                return content;
            }
        }
    }
}
