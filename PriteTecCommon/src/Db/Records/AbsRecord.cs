/*
 * Base for stored records: an id plus a creation timestamp taken from DateTimeConverter, with both
 * fields kept out of JSON.
 */
using Newtonsoft.Json;
using PriteTec.Common.Utils;

namespace PriteTec.Common.Db.Records
{
    public class AbsRecord
    {
        private int id;
        [JsonIgnoreAttribute]
        public int Id { get => id; set => id = value; }

        private long timeStamp = DateTimeConverter.GetCurrentUnixTime();
        [JsonIgnoreAttribute]
        public long TimeStamp { get => timeStamp; set => timeStamp = value; }
    }
}
