/*
 * A JSON key/value pair that Newtonsoft.Json serialises under the lower-case names key and value.
 * ReportResult holds a list of these.
 */
using System;
using Newtonsoft.Json;

namespace PriteTec.Server.Services.Model
{
    public class ConfigValue
    {
        private String key;
        [JsonProperty(PropertyName = "key")]
        public String Key
        {
            get { return key; }
            set { key = value; }
        }

        private String value;
        [JsonProperty(PropertyName = "value")]
        public String Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }
}
