/*
 * A monitor entry, stored by MonitorHistoryDbImpl, that carries its value as text.
 */
namespace PriteTec.Common.Db.Records
{
    public class MonitorRecord : AbsRecord
    {
        public string MonitorValue { get; set; }
    }
}
