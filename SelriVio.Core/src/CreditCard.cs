/*
 * Card entity that keeps the number and expiry and builds masked number and expiry strings for
 * display.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace SelriVio.Core
{
    /// <summary>
    /// Stored card row linked to a client. Bank, Holder and the security code are not persisted.
    /// </summary>
    public class CreditCard : Entity
    {
        [ForeignKey(typeof(Client))]
        public int ClientId { get; set; }
        public bool Actual { get; set; }
        [Ignore]
        public string Bank { get; set; }
        [Ignore]
        public string Holder { get; set; }
        public string Number { get; set; }
        [Ignore]
        public string NumberMasked
        {
            get
            {
                string masked = string.Empty;
                // An empty or null number masks to an empty string.
                if (string.IsNullOrEmpty(Number)) return masked;
                for (int i = 0; i < Number.Length; i++)
                {
                    // Keeps the first four and last two characters and puts bullets between them.
                    // A 16-character number gives its first 4, then 10 bullets, then its last 2.
                    // Numbers of six characters or fewer come back unchanged.
                    if (i < 4 || i >= Number.Length - 2)
                    {
                        masked += Number[i];
                        continue;
                    }
                    masked += "•";
                }
                return masked;
            }
        }
        [Ignore]
        public int CVC { get; set; }
        public DateTime ExpiredDate { get; set; }
        [Ignore]
        public string ExpiredDateStr
        {
            get
            {
                string str = string.Empty;
                // An unset expiry gives an empty string. Otherwise the format is year, hyphen,
                // two-digit month, so month 3 becomes "03".
                if (ExpiredDate == DateTime.MinValue) return str;
                str = ExpiredDate.Year.ToString() + "-" + ExpiredDate.Month.ToString().PadLeft(2, '0');
                return str;
            }
        }
    }
}
