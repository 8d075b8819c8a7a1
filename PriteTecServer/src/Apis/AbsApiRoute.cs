/*
 * Base class for API route classes. It provides a helper that marks a response as JSON, a range
 * check for agent configuration records, and a way to pull an event type out of a raw JSON string.
 */
using Grapevine.Interfaces.Server;
using PriteTec.Common.Db.Records;
using Newtonsoft.Json;
using NLog;
using System;
using PriteTec.Common;

namespace PriteTec.Server.Apis
{
    public abstract class AbsApiRoute
    {
        protected Logger logger = LogManager.GetCurrentClassLogger();

        protected AbsApiRoute()
        {

        }

        protected IHttpResponse GetJsonResponse(IHttpContext context)
        {
            context.Response.ContentType = Grapevine.Shared.ContentType.JSON;
            return context.Response;
        }

        protected bool IsValidAgentConfig(AgentConfigRecord record)
        {
            if (record == null)
            {
                return false;
            }

            // Each usage and count field must be above zero, AlertInterval must exceed 5000 and
            // MonitorInterval must exceed 30000. An AlertInterval of 5000 fails, while 5001
            // passes.
            if (record.CpuUsage <= 0 ||
                record.MemoryUsage <= 0 ||
                record.DiskUsage <= 0 ||
                record.SessionCount <= 0 ||
                record.AlertInterval <= 5000 ||
                record.MonitorInterval <= 30000)
            {
                return false;
            }

            return true;
        }

        protected string GetEventTypeValue(string rawValue)
        {
            try
            {
                // Reads eventManifest.eventType and upper-cases it. Invalid JSON, a missing key or
                // a token that is not a value all throw, so the method returns the empty string
                // below.
                return ((Newtonsoft.Json.Linq.JValue)Newtonsoft.Json.Linq.JObject.Parse(rawValue)["eventManifest"]["eventType"]).Value.ToString().ToUpper();
            }
            catch (Exception e)
            {
                RalneRo.Error(logger, e.StackTrace);
            }
            return string.Empty;
        }
    }
}
