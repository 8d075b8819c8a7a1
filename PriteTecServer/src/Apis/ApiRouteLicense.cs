/*
 * Exposes the stored license record for an id with GET, POST and DELETE. The id comes from the
 * third URL segment, and storage goes through the agent license service from DataServiceFactory.
 * GET returns the record or a no-data code, POST stores the posted record under the URL's id, and
 * DELETE removes it. Each handler turns an exception into a server-error reply once the JSON
 * response object exists; if GetJsonResponse throws, no body is sent.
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

namespace PriteTec.Server.Apis
{
    /// <summary>
    /// REST API Routes
    /// </summary>
    [RestResource]
    public class ApiRouteLicense : AbsApiRoute
    {
        /// <summary>
        /// 라이선스 정보를 조회합니다.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        [RestRoute(HttpMethod = Grapevine.Shared.HttpMethod.GET, PathInfo = "/hm/[a-zA-Z0-9_-]*/license/?")]
        public IHttpContext Get(IHttpContext context)
        {
            IHttpResponse httpResponse = null;
            try
            {
                httpResponse = GetJsonResponse(context);

                // As in the other routes, Segments[2] of /hm/abc/license is "abc/", which gives
                // "abc". Unlike POST and DELETE, GET has no empty-id check, so /hm//license passes
                // an empty string to the service.
                string vid = context.Request.Url.Segments[2].Replace("/", "");

                AgentLicenseRecord record = DataServiceFactory.CreateAgentLicenseService().Get(vid);

                // Only a non-null record counts as found. Null becomes RESP_NODATA_DB, which is
                // distinct from the server error used for exceptions.
                if (record != null)
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SUCCESS, record), false);
                    return context;
                }

                httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_NODATA_DB), false);
            }
            catch (Exception e)
            {
                if (httpResponse != null)
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SERVER_ERROR), false);
                }

                RalneRo.Error(logger, e.StackTrace);
            }

            return context;
        }

        /// <summary>
        /// 라이선스 정보를 추가합니다.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        [RestRoute(HttpMethod = Grapevine.Shared.HttpMethod.POST,  PathInfo = "/hm/[a-zA-Z0-9_-]*/license/?")]
        public IHttpContext Post(IHttpContext context)
        {   
            IHttpResponse httpResponse = null;
            try
            {
                httpResponse = GetJsonResponse(context);

                string vid      = context.Request.Url.Segments[2].Replace("/", "");

                string payload  = context.Request.Payload;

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
                RalneRo.Debug(logger, "SID : " + vid);
                RalneRo.Debug(logger, "PAYLOAD : " + payload);
                RalneRo.Debug(logger, "-------------------------------------------------");

                // Beyond a non-empty payload, nothing is validated before storage. A body that
                // deserializes to null makes the next line throw, and the catch then answers with
                // a server error.
                AgentLicenseRecord record = JsonUtil.Deserialize<AgentLicenseRecord>(payload);

                // The path id replaces any id in the body, so the record is always stored under
                // the id the URL addresses.
                record.VSpaceServerId = vid;

                // Add's boolean alone decides between success and server error; no other result is
                // distinguished.
                bool isAdded = DataServiceFactory.CreateAgentLicenseService().Add(record);
                if (isAdded)
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SUCCESS), false);
                }
                else
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SERVER_ERROR), false);
                }

                // These log entries are written after the reply has been sent, so they do not
                // affect what the client receives.
                RalneRo.Debug(logger, "RECORD : " + record.ToStringExt());
                RalneRo.Debug(logger, "ADD RESULT : " + isAdded);
            }
            catch (Exception e)
            {
                if (httpResponse != null)
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SERVER_ERROR), false);
                }

                RalneRo.Error(logger, e.StackTrace);
            }

            return context;
        }

        /// <summary>
        /// 라이선스 정보를 삭제합니다.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        [RestRoute(HttpMethod = Grapevine.Shared.HttpMethod.DELETE, PathInfo = "/hm/[a-zA-Z0-9_-]*/license/?")]
        public IHttpContext Delete(IHttpContext context)
        {
            IHttpResponse httpResponse = null;
            try
            {
                httpResponse = GetJsonResponse(context);

                string vid    = context.Request.Url.Segments[2].Replace("/", "");

                // This check runs before the service call, so an empty id never reaches Delete.
                if (string.IsNullOrEmpty(vid))
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_ERROR_VID), false);
                    return context;
                }

                // The service result is reported only as success or server error; a false result
                // is not told apart from a failure.
                bool isDeleted = DataServiceFactory.CreateAgentLicenseService().Delete(vid);

                if (isDeleted)
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SUCCESS), false);
                }
                else
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SERVER_ERROR), false);
                }
            }
            catch (Exception e)
            {
                if (httpResponse != null)
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SERVER_ERROR), false);
                }

                RalneRo.Error(logger, e.StackTrace);
            }

            return context;
        }
    }
}
