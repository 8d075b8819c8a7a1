/*
 * JSON helpers over Newtonsoft.Json. Serialization writes camelCase property names without
 * indentation, through one shared settings instance. Null or empty input maps to an empty string
 * or default(T) rather than throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace PriteTec.Common.Utils
{
    public class JsonSerializeSettings
    {
        private static JsonSerializerSettings camelCaseSetting = new Newtonsoft.Json.JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };
        public static JsonSerializerSettings GetCamelCaseSetting()
        {
            return camelCaseSetting;
        }
    }
    public class JsonUtil
    {
        public static string Serialize(object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            return JsonConvert.SerializeObject(obj, Formatting.None, JsonSerializeSettings.GetCamelCaseSetting());            
        }

        public static T Deserialize<T>(string jsonStr)
        {
            
            if (string.IsNullOrEmpty(jsonStr))
            {
                return default(T);
            }
            // Default settings apply here; Newtonsoft matches property names case-insensitively,
            // so camelCase output from Serialize binds back.
            return JsonConvert.DeserializeObject<T>(jsonStr);
        }
    }
}
