/*
 * Extends TimeSpan with a translated countdown text built from its whole days, hours and minutes,
 * skipping any part that is zero. A negative span, or one under a minute, falls back to the
 * translated less-than-a-minute text.
 */
using SelriVio.Core;
using System;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Helper
{
    public static class DateHelper
    {
        public static string ToReadableString(this TimeSpan span)
        {
            if (span < TimeSpan.Zero)
            {
                return "order-time-left-lessthanmin".Translate();
            }

            // Seconds are ignored and each part ends with a space. For example, 1 day, 0 hours and
            // 5 minutes gives "1 <days> 5 <mins> ".
            string formatted = string.Format("{0}{1}{2}",
                span.Duration().Days > 0 ? string.Format("{0:0} {1} ", span.Days, "order-time-left-days".Translate()) : string.Empty,
                span.Duration().Hours > 0 ? string.Format("{0:0} {1} ", span.Hours, "order-time-left-hours".Translate()) : string.Empty,
                span.Duration().Minutes > 0 ? string.Format("{0:0} {1} ", span.Minutes, "order-time-left-mins".Translate()) : string.Empty);

            if (string.IsNullOrEmpty(formatted))
            {
                formatted = "order-time-left-lessthanmin".Translate();
            }
            
            return formatted;            
        }
    }
}
