/*
 * An alert entry, stored by AlertHistoryDbImpl, that carries its value as text.
 */
namespace PriteTec.Common.Db.Records
{
    public class AlertRecord : AbsRecord
    {
        public string AlertValue { get; set; }
    }
}
