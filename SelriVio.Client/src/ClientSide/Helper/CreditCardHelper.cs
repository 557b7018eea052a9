/*
 * Formats and limits credit card input in Xamarin.Forms Entry fields. FormattedCreditCardNumber
 * regroups characters into blocks of four, and the number handler calls it after capping the digit
 * count. The CVC and expiry handlers cap their fields, reverting to OldTextValue when growing
 * input goes over the limit, while shrinking input passes unchanged. CreditCardNumberHidden and
 * AddSpacesToHiddenNumber mask a number and regroup it for display.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Helper
{
    public static class CreditCardHelper
    {
        /// <summary>
        /// возвращает форматированный номер карты
        /// </summary>
        /// <param name="Number"></param>
        /// <returns></returns>
        public static string FormattedCreditCardNumber(string Number)
        {
            string result = "";
            // Spaces are stripped first, so grouping is rebuilt from the bare characters each
            // time.
            Number = Number.Replace(" ", "");

            for (var i = 0; i < Number.Length; i++)
            {
                result += Number[i].ToString();

                // A space goes before every fourth character, up to index 15. For example,
                // "123456789" becomes "1234 5678 9". Characters after the sixteenth join the last
                // group, so 18 digits give "1234 5678 9012 345678".
                if (i % 4 == 0 && i > 0 && i < 16 && result[i] != ' ')
                {
                    result = result.Insert(i + i / 4 - 1, " ");
                }
            }
            
            return result;
        }

        public static void CreditCardNumber_Changed(object sender, TextChangedEventArgs e)
        {
            Entry entry = sender as Entry;
            
            if (e.OldTextValue != null)
            {
                if (entry.Text.Length > e.OldTextValue.Length)
                {
                    // The 18-character cap ignores spaces, so the grouping spaces do not count
                    // toward the limit.
                    if (entry.Text.Replace(" ", "").Length > 18)
                    {
                        entry.Text = e.OldTextValue;
                        return;
                    }

                    // Text containing a dot is left ungrouped. Regrouping already grouped text
                    // yields the same string, so the TextChanged raised by this assignment does
                    // not change it again.
                    if (entry.Text.Contains(".") == false)
                    {
                        entry.Text = CreditCardHelper.FormattedCreditCardNumber(entry.Text);
                    }
                }
            }
        }

        public static void CreditCardCVC_Changed(object sender, TextChangedEventArgs e)
        {
            Entry entry = sender as Entry;
            if (e.OldTextValue != null && entry != null)
            {
                if (entry.Text.Length > e.OldTextValue.Length)
                {
                    // The CVC is capped at three characters, so a fourth typed character reverts
                    // to the previous text.
                    if (entry.Text.Length > 3)
                    {
                        entry.Text = e.OldTextValue;
                    }
                }
            }
        }

        public static void CreditCardExpireDate_Changed(object sender, TextChangedEventArgs e)
        {
            Entry entry = sender as Entry;

            if (e.OldTextValue != null && entry != null)
            {
                if (entry.Text.Length > e.OldTextValue.Length)
                {
                    // Reaching two characters appends the slash, so typing "0" then "3" gives
                    // "03/". The TextChanged raised by that append sees three characters and
                    // passes the check below.
                    if (entry.Text.Length == 2)
                    {
                        entry.Text += "/";
                    }

                    // Five characters, MM/YY, is the limit; typing a sixth after "03/27" reverts
                    // to "03/27".
                    if (entry.Text.Length > 5)
                    {
                        entry.Text = e.OldTextValue;
                        return;
                    }
                }
            }
            else
            {
                // This branch runs when OldTextValue is null, and it empties the field.
                entry.Text = "";
            }
        }

        public static string CreditCardNumberHidden(string Number, bool WithSpaces = true)
        {
            string result = "";
            int fromIndex = 0;
            // The cut-off index is 16 for grouped numbers and 13 for bare ones. For a 16-digit
            // card, both settings then leave the first four and the last two digits visible.
            if (WithSpaces)
            {
                fromIndex = 16;
            }
            else
            {
                fromIndex = 13;
            }

            for (var i = 0; i < Number.Length; i++)
            {
                // Spaces are never masked. For example, "1234 5678 9012 3456" becomes "1234 ••••
                // •••• ••56", and "1234567890123456" without spaces becomes "1234••••••••••56".
                if (i > 3 && i <= fromIndex && Number[i] != ' ')
                {
                    result += "•";
                }
                else
                {
                    result += Number[i].ToString();
                }
            }
            
            return result;
        }

        /// <summary>
        /// возвращает форматированный скрытый номер карты
        /// </summary>
        /// <param name="Number"></param>
        /// <returns></returns>
        public static string AddSpacesToHiddenNumber(string Number)
        {
            string result = "";

            for (var i = 0; i < Number.Length; i++)
            {
                result += Number[i].ToString();

                // A space follows every fourth character, including the last one, so a
                // 16-character input ends with a trailing space, as in "1234 •••• •••• ••56 ".
                if (i != 0 && (i + 1) % 4 == 0)
                {
                    result += " ";
                }
            }
            
            return result;
        }
    }
}
