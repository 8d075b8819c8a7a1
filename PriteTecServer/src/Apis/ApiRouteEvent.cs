/*
 * Receives events posted for an id and dispatches them by the type string that GetEventTypeValue
 * reads from the payload. ALERT payloads are forwarded to PortalProxyService on a separate thread.
 * MONITOR payloads are stored through the monitor history data service. INFO is acknowledged with
 * nothing stored, and any other type is answered with a failure code.
 */
using Grapevine.Interfaces.Server;
using Grapevine.Server;
using Grapevine.Server.Attributes;
using PriteTec.Common;
using PriteTec.Common.ApiModel;
using PriteTec.Server.Services;
using PriteTec.Server.Services.Data;
using System;
using System.Web;

namespace PriteTec.Server.Apis
{
    /// <summary>
    /// REST API Routes
    /// </summary>
    [RestResource]
    public class ApiRouteEvent : AbsApiRoute
    {
        [RestRoute(HttpMethod = Grapevine.Shared.HttpMethod.POST, PathInfo = "/hm/[a-zA-Z0-9_-]*/events/?")]
        public IHttpContext Post(IHttpContext context)
        {
            IHttpResponse httpResponse = null;
            try
            {
                httpResponse = GetJsonResponse(context);

                string vid = context.Request.Url.Segments[2].Replace("/", "");

                string payload = context.Request.Payload;

                string eventType = GetEventTypeValue(payload);


                RalneRo.Debug(logger, vid);
                RalneRo.Debug(logger, payload);
                RalneRo.Debug(logger, eventType);

                // An empty id and an empty event type both get RESP_ERROR_VID, so the response
                // code alone does not tell the two cases apart.
                if (string.IsNullOrEmpty(vid) || string.IsNullOrEmpty(eventType))
                {
                    RalneRo.Error(logger, "Vid or EventType is null : " + context.Request.Url.ToString());
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_ERROR_VID), false);
                    return context;
                }

                // Alert Event
                if ("ALERT" == eventType)
                {
                    // Success is sent as soon as the thread starts, so the reply reflects neither
                    // the completion nor the outcome of forwarding the alert.
                    new System.Threading.Thread(() =>
                    {
                        SendAlertEvent(payload);
                    }).Start();

                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SUCCESS), false);
                    return context;
                }

                // Info Event
                if ("INFO" == eventType)
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SUCCESS), false);
                    return context;
                }

                // Monitor Event
                if ("MONITOR" == eventType)
                {
                    // The raw payload string, not a parsed object, is handed to the history
                    // service, and its boolean decides between success and server error.
                    bool result = DataServiceFactory.CreateMonitorHistoryDataService().Add(payload);
                    if (result)
                    {
                        httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SUCCESS), false);

                    }
                    else
                    {
                        httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SERVER_ERROR), false);
                    }

                    RalneRo.Debug(logger, "Add result :" + result);
                    return context;
                }

                // Reached by any type other than the three exact, case-sensitive matches above,
                // for example "alert" or "Monitor".
                httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_FAIL), false);
                return context;
            }
            catch (Exception e)
            {
                if (httpResponse != null)
                {
                    httpResponse.SendResponse(ApiResponseModel.GetJsonResponse(ApiResponseCode.RESP_SERVER_ERROR), false);
                }

                RalneRo.Debug(logger, e.StackTrace);
            }

            return context;
        }


        /// <summary>
        /// 알림 이벤트를 보냅니다.
        /// </summary>
        /// <param name="payload"></param>
        private void SendAlertEvent(string payload)
        {
            RalneRo.Debug(logger, "-------------------- ALERT ----------------------- ");
            RalneRo.Debug(logger, "Send Alert Event : " + payload);
            RalneRo.Debug(logger, "-------------------- ALERT ----------------------- ");


            // Runs on the thread started in Post and passes the payload on unchanged.
            PortalProxyService.NewInstance().SendAlert(payload);
        }
    }
}
