/*
 * PayOnlineLog and PayOnlineDeclined are SQLite entities, the log tied to an Order by OrderId.
 * PayOnlineResponse is a plain reply object with every number nullable, so a number left unset
 * stays null.
 */
using SQLiteNetExtensions.Attributes;

namespace SelriVio.Core
{
    public class PayOnlineLog : Entity
    {
        [ForeignKey(typeof(Order))]
        public int OrderId { get; set; }
    }

    public class PayOnlineDeclined : Entity
    {
    }

    public class PayOnlineResponse
    {
        public string Result { get; set; }
        public string Status { get; set; }
        public string PaReq { get; set; }
        public string ASCUrl { get; set; }
        public string PD { get; set; }
        public int? Code { get; set; }
        public int? ErrorCode { get; set; }
        public long? Id { get; set; }
    }
}
