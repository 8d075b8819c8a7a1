/*
 * Builds the reply envelope for API calls: a numeric result code plus an optional record.
 * GetJsonResponse wraps both through newInstance and turns them into a JSON string with JsonUtil.
 * Any exception thrown while serializing is logged, and the method returns null instead of
 * throwing.
 */
using Newtonsoft.Json;
using PriteTec.Common.Db.Records;
using PriteTec.Common.Utils;
using NLog;

namespace PriteTec.Common.ApiModel
{
    public enum ApiResponseCode
    {
        /// <summary>
        /// Later members count up from here, so RESP_SERVER_ERROR is 10001 and RESP_ERROR_PARAM is
        /// 10006.
        /// </summary>
        RESP_SUCCESS = 10000,
        RESP_SERVER_ERROR,
        RESP_ERROR_VID,
        RESP_ERROR_PAYLOAD,
        RESP_NODATA_DB,
        RESP_FAIL,
        RESP_ERROR_PARAM
    }

    public class ApiResponseModel
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private ApiResponseCode code = ApiResponseCode.RESP_SERVER_ERROR;
        private AbsRecord data = null;

        public static ApiResponseModel newInstance(ApiResponseCode code)
        {
            return newInstance(code, null);
        }

        public static ApiResponseModel newInstance(ApiResponseCode code, AbsRecord data)
        {

            return new ApiResponseModel()
            {
                Code = code,
                Data = data
            };
        }

        public ApiResponseCode Code { get => code; set => code = value; }

        /// <summary>
        /// Null data is left out of the JSON entirely instead of being written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public AbsRecord Data { get => data; set => data = value; }

        public static string GetJsonResponse(ApiResponseCode code)
        {
            return GetJsonResponse(code, null);
        }

        public static string GetJsonResponse(ApiResponseCode code, AbsRecord record)
        {
            try
            {
                return JsonUtil.Serialize(ApiResponseModel.newInstance(code, record));
            }catch(System.Exception ex)
            {
                logger.Error(ex.StackTrace);
            }
            // Reached only when serialization threw, so callers must handle a null string.
            return null;
        }

    }
}
