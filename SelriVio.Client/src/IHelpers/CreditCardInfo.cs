/*
 * Holds card details: number, holder and CVV as strings, plus a type and nullable month and year
 * that may be left unset.
 */
using System;
namespace SelriVio.Client.IHelpers
{
    public class CreditCardInfo
    {
        public string CVV { get; set; }
        public string Number { get; set; }
        public string Holder { get; set; }
        public int? Month { get; set; }
        public int? Year { get; set; }
        public CreditCardType Type { get; set; }
    }
}
