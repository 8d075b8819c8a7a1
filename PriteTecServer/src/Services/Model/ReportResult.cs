/*
 * The shape of a JSON reply: a numeric code and a list of key/value settings. GetValue searches
 * that list for a key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PriteTec.Server.Services.Model
{
    public class ReportResult
    {
        private int code;
        [JsonProperty(PropertyName = "code")]
        public int Code
        {
            get { return code; }
            set { code = value; }

        }

        private List<ConfigValue> data;
        [JsonProperty(PropertyName = "data")]
        public List<ConfigValue> Data
        {
            get { return data; }
            set { data = value; }
        }

        public string GetValue(string key)
        {
            if (data == null)
            {
                return string.Empty;
            }

            // A linear scan that returns the first match. A null list or no match returns the
            // empty string, and a matching entry's Value is returned as is, even when it is null.
            foreach (ConfigValue item in data)
            {
                if (key == item.Key)
                {
                    return item.Value;
                }
            }
            return string.Empty;
        }
    }
}
