/*
 * Builds HTTPS clients and POST requests for the portal API. The host comes from the registry
 * through PortalApiServerUrlReader. Each request carries the access token in a header and uses a
 * JSON content type.
 */
using Grapevine.Client;
using Grapevine.Interfaces.Client;
using Grapevine.Shared;
using PriteTec.Server.Configs;

namespace PriteTec.Server.Services
{
    public class PortalClientFactory
    {
        /// <summary>
        /// Uses port 443 over HTTPS. A null or empty host from a failed registry read is passed
        /// through as is.
        /// </summary>
        public static RestClient CreatePortalClient()
        {
            return new RestClient()
            {
                Host = GetPortalDomainName(),
                Port = 443,
                Scheme = UriScheme.Https
            };
        }

        public static RestRequest CreatePostMonitorValuesRequest(string accessToken)
        {
            return CreatePostRequest(accessToken, "resmon/api/monitor/v1/hm/monitorMessage/batch");
        }

        public static RestRequest CreatePostAlertRequest(string accessToken)
        {
            return CreatePostRequest(accessToken, "resmon/api/monitor/v1/hm/alertMessage");
        }

        /// <summary>
        /// Shared by both public request builders, which differ only in the resource path.
        /// </summary>
        private static RestRequest CreatePostRequest(string accessToken, string resUrl)
        {
            return new RestRequest()
            {
                Headers = { { "x-garrovia-access-token", accessToken } },
                Resource = resUrl,
                HttpMethod = HttpMethod.POST,
                ContentType = ContentType.JSON
            };
        }

        public static string GetPortalDomainName()
        {
            return PortalApiServerUrlReader.GetPortalHost();
        }
    }
}
