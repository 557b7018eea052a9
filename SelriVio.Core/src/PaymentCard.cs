/*
 * Plain class with no Entity base or SQLite attributes. Client serializes a list of these into
 * PaymentCardsInfo as JSON. Its read-only properties build translated and formatted strings for
 * display.
 */
using System;

namespace SelriVio.Core
{
    public class PaymentCard
    {
        public string PaymentTitle { get; set; }
        public string CardFirst6 { get; set; }
        public string CardLast4 { get; set; }
        public string CardMonth { get; set; }
        public string CardYear { get; set; }
        public string CardType { get; set; }
        public string YKPaymentMethodId { get; set; }
        public DateTime? LastPaymentDate { get; set; }
        public decimal? LastPaymentPrice { get; set; }

        /// <summary>
        /// A null LastPaymentDate still gives the label and ": ", with nothing after it. Otherwise
        /// the date is written as dd.MM.yy.
        /// </summary>
        public string LastPaymentDateDisplay => "card-lastpayment".Translate() + ": " + LastPaymentDate?.ToString("dd.MM.yy");

        public string CardNumberDisplay
        {
            get
            {
                // Both CardFirst6 and CardLast4 must be present to show CardType followed by " *"
                // and the last four. Otherwise PaymentTitle is returned. CardFirst6 is checked but
                // never shown.
                if (string.IsNullOrWhiteSpace(CardFirst6) || string.IsNullOrWhiteSpace(CardLast4))
                    return PaymentTitle;
                return CardType + " *" + CardLast4;
            }
        }

        public string ExpiredDateDisplay
        {
            get
            {
                // Shows "-" unless both parts are present, and joins them as stored, with no
                // padding.
                if (string.IsNullOrWhiteSpace(CardMonth) || string.IsNullOrWhiteSpace(CardYear))
                    return "-";
                return CardMonth + "/" + CardYear;
            }
        }
    }
}
