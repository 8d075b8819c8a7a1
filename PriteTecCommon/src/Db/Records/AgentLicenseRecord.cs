/*
 * Records whether an agent holds a license; the server id is excluded from JSON, which leaves
 * License as the serialized field.
 */
using LiteDB;
using Newtonsoft.Json;

namespace PriteTec.Common.Db.Records
{
    public class AgentLicenseRecord : AbsRecord
    {
        private string vSpaceServerId;
        [JsonIgnoreAttribute]
        public string VSpaceServerId { get => vSpaceServerId; set => vSpaceServerId = value; }

        private bool license;
        public bool License { get => license; set => license = value; }
    }
}
