/*
 * Serves the stored configuration record for one id over GET, POST, PUT and DELETE. The id comes
 * from the third URL segment, and all storage goes through the agent config data service from
 * DataServiceFactory. GET returns the stored record, or builds, stores and returns a default one
 * when none exists. POST replaces the body's id and report interval with server-side values before
 * validating and storing the record, and PUT simply runs POST. Each handler turns an exception
 * into a server-error JSON reply, but only once the JSON response object has been obtained.
 */
using Grapevine.Interfaces.Server;
using Grapevine.Server;
using Grapevine.Server.Attributes;
using PriteTec.Common;
using PriteTec.Common.ApiModel;
using PriteTec.Common.Db.Records;
using PriteTec.Common.Utils;
using PriteTec.Server.Services.Data;
using Newtonsoft.Json;
using NLog;
using System;
using System.Web;
using PriteTec.Server.Configs;

namespace PriteTec.Server.Apis
{
    /// <summary>
    /// REST API Routes
    /// </summary>
    [RestResource]
    public class ApiRouteAgentConfig : AbsApiRoute
    {
        /// <summary>
        /// 호스트 관리자 임계치 설정을 조회합니다.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        [RestRoute(HttpMethod = Grapevine.Shared.HttpMethod.GET, PathInfo = "/hm/[a-zA-Z0-9_-]*/config/?")]
        public IHttpContext Get(IHttpContext context)
        {
            // Declared outside the try so the catch can reply; it stays null if GetJsonResponse
            // itself throws, and then no reply is written.
            IHttpResponse httpResponse = null;
            // Starts as an empty string so the finally block has a value to log even on paths that
            // never assign it.
            string response = string.Empty;

            try
            {
                httpResponse = GetJsonResponse(context);

                // Uri.Segments keeps trailing slashes: for /hm/abc/config the segments are "/",
                // "hm/", "abc/", "config", so index 2 is "abc/" and Replace yields "abc". The
                // route pattern allows an empty id, so /hm//config gives "/" here and an empty
                // string after Replace.
                string vid = context.Request.Url.Segments[2].Replace("/", "");


                // Catches the empty-id case that the route pattern lets through, and logs the full
                // URL of the request.
                if (string.IsNullOrEmpty(vid))
                {
                    RalneRo.Error(logger, context.Request.Url.ToString());
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_ERROR_VID), false);
                    return context;
                }
      
                AgentConfigRecord record = DataServiceFactory.CreateAgentConfigDataService().Get(vid);

                // A missing record is not an error here. A default record is built, persisted and
                // returned, so later GETs for the same id read the stored copy.
                if (record == null)
                {
                    AgentConfigRecord defaultRecord = new AgentConfigRecord();
                    defaultRecord.VSpaceServerId = vid;
                    // The report interval comes from server configuration, as in POST.
                    defaultRecord.ReportInterval = ReportConfigManager.GetInstance().GetAgentReportInterval();
                    // These fixed thresholds and the intervals below are the values a new id keeps
                    // until a POST or PUT replaces them.
                    defaultRecord.CpuUsage = 75;
                    defaultRecord.MemoryUsage = 75;
                    defaultRecord.DiskUsage = 75;
                    defaultRecord.SessionCount = 30;
                    defaultRecord.AlertInterval = 120000L;
                    defaultRecord.MonitorInterval = 300000L;
                    defaultRecord.TimeStamp = DateTimeConverter.GetCurrentUnixTime() - 60000;

                    // The result of Add is not checked, and this default record does not pass
                    // through IsValidAgentConfig before it is returned as success.
                    DataServiceFactory.CreateAgentConfigDataService().Add(defaultRecord);

                    response = ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SUCCESS, defaultRecord);

                    httpResponse.SendResponse(response, false);

                    return context;
                }

                // A stored record that fails the same validation POST uses is answered with a
                // parameter error instead of being returned.
                if (!IsValidAgentConfig(record))
                {
                    RalneRo.Error(logger, record.ToStringExt());
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_ERROR_PARAM), false);
                    return context;
                }

                response = ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SUCCESS, record);

                if (response == null || response.Length == 0)
                {
                    response = ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SERVER_ERROR);
                }


                httpResponse.SendResponse(response, false);

                return context;
            }
            catch (Exception e)
            {
                if (httpResponse != null)
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SERVER_ERROR), false);
                }

                RalneRo.Error(logger, e.StackTrace);
            }
            finally
            {
                // The finally block also runs for the early returns inside the try, so the
                // default-record reply is logged as well. On the id-error path the logged value is
                // still the empty string.
                if (response != null)
                {
                    RalneRo.Debug(logger, response);
                }
            }

            return context;
        }

        /// <summary>
        /// 호스트 관리자 임계치 설정을 변경합니다.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        [RestRoute(HttpMethod = Grapevine.Shared.HttpMethod.POST, PathInfo = "/hm/[a-zA-Z0-9_-]*/config/?")]
        public IHttpContext Post(IHttpContext context)
        {
            IHttpResponse httpResponse = null;
            // This start marker is paired with the end marker below. That end marker is reached
            // only when control falls through the try/catch; the early returns for a missing id,
            // missing payload or failed validation skip it.
            RalneRo.Debug(logger, "-------------------- HM THRESHOLD CHANGE STARTED ----------------------------");

            try
            {
                httpResponse = GetJsonResponse(context);

                string vid = context.Request.Url.Segments[2].Replace("/", "");

                string payload = context.Request.Payload;

                if (string.IsNullOrEmpty(vid))
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_ERROR_VID), false);
                    return context;
                }

                // This is checked after the id, so a request missing both gets the id error.
                if (string.IsNullOrEmpty(payload))
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_ERROR_PAYLOAD), false);
                    return context;
                }

                RalneRo.Debug(logger, "------------------------------------------------");
                RalneRo.Debug(logger, "sid : " + vid);
                RalneRo.Debug(logger, "sid : " + vid);
                RalneRo.Debug(logger, "payload : " + payload);
                RalneRo.Debug(logger, "-------------------------------------------------");

                // If deserialization throws, or yields null so that the next assignment throws,
                // the catch answers with a server error.
                AgentConfigRecord record = JsonUtil.Deserialize<AgentConfigRecord>(payload);

                // The id from the URL overrides any id in the body, so a request can only write
                // the record its path addresses.
                record.VSpaceServerId = vid;
                // The client's report interval is discarded before validation, so
                // IsValidAgentConfig always sees the server's configured value.
                record.ReportInterval = ReportConfigManager.GetInstance().GetAgentReportInterval();

                if (!IsValidAgentConfig(record))
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_ERROR_PARAM), false);
                    return context;
                }

                // Add serves as both create and update, since PUT also routes here; its boolean
                // alone chooses between success and server error.
                bool isAdded = DataServiceFactory.CreateAgentConfigDataService().Add(record);

                if (isAdded)
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SUCCESS), false);
                }
                else
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SERVER_ERROR), false);
                }

                RalneRo.Debug(logger, "ADD RESULT : " + isAdded);
            }
            catch (Exception e)
            {
                RalneRo.Error(logger, e.StackTrace);

                if (httpResponse != null)
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SERVER_ERROR), false);
                }
            }

            RalneRo.Debug(logger, "-------------------- HM THRESHOLD CHANGE ENDED ----------------------------");
            return context;
        }



        /// <summary>
        /// 호스트 관리자 임계치 설정을 변경합니다.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        [RestRoute(HttpMethod = Grapevine.Shared.HttpMethod.PUT, PathInfo = "/hm/[a-zA-Z0-9_-]*/config/?")]
        public IHttpContext Put(IHttpContext context)
        {
            // PUT has no handling of its own: the same overrides, validation, storage and log
            // markers as POST apply.
            return Post(context);
        }


        /// <summary>
        /// 호스트 관리자 임계치 설정을 삭제합니다.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        [RestRoute(HttpMethod = Grapevine.Shared.HttpMethod.DELETE, PathInfo = "/hm/[a-zA-Z0-9_-]*/config/?")]
        public IHttpContext Delete(IHttpContext context)
        {
            IHttpResponse httpResponse = null;
            try
            {
                httpResponse = GetJsonResponse(context);

                string vid = context.Request.Url.Segments[2].Replace("/", "");

                if (string.IsNullOrEmpty(vid))
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_ERROR_VID), false);
                    return context;
                }

                // A false result from Delete is answered with the same server-error code that an
                // exception produces.
                bool isDeleted = DataServiceFactory.CreateAgentConfigDataService().Delete(vid);

                if (isDeleted)
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SUCCESS), false);
                }
                else
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SERVER_ERROR), false);
                }

                return context;
            }
            catch (Exception e)
            {
                RalneRo.Error(logger, e.StackTrace);

                if (httpResponse != null)
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SERVER_ERROR), false);
                }
            }

            return context;
        }
    }

}
