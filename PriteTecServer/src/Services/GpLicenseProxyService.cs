/*
 * Fetches an access token from a local HTTP endpoint on this machine. It sends a GET to
 * /localapi/atoken with mode set to renew or existing, and returns the token field of the JSON
 * reply. Any error returns the empty string.
 */
using System;
using Grapevine.Client;
using Grapevine.Interfaces.Client;
using Grapevine.Shared;
using Newtonsoft.Json.Linq;
using NLog;
using PriteTec.Common;

namespace PriteTec.Server.Services
{
    public class GpLicenseProxyService
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private static RestClient CreateClient()
        {
            return new RestClient()
            {
                Host = "localhost",
                Port = 39568,
                Scheme = UriScheme.Http
            };
        }

        private static RestRequest CreateAccessTokenRequest(bool renew)
        {
            RestRequest req = new RestRequest();
            req.Resource = "/localapi/atoken";
            req.HttpMethod = HttpMethod.GET;

            if (renew)
            {
                // SendAlert always passes true here, while SendMonitorValues passes its renewToken
                // flag.
                req.QueryString.Add("mode", "renew");
            }
            else
            {
                req.QueryString.Add("mode", "existing");
            }
            return req;
        }

        public static string GetAccessToken(bool renew)
        {
            try
            {
                RestRequest req = CreateAccessTokenRequest(renew);

                IRestResponse res = CreateClient().Execute(req);

                // A transport or HTTP error is logged and returns the empty string, which callers
                // treat as having no token.
                if (res.ReturnedError)
                {
                    RalneRo.Error(logger, res.Error);
                    return string.Empty;
                }

                // A reply without a token field throws on ToString, and the exception is caught
                // below.
                return JObject.Parse(res.GetContent())["token"].ToString();
            }
            catch (Exception e)
            {
                RalneRo.Error(logger, e.StackTrace);
            }

            return string.Empty;
        }
    }
}
