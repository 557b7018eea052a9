/*
 * These handlers are attached to Entry.TextChanged and put the old text back when the new text
 * holds a disallowed character, so a paste with one bad character is dropped whole. char.IsDigit
 * also accepts decimal digits of other scripts. IsValidEmail checks only the shape of an address.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace SelriVio.Core.Helper
{
    /// <summary>
    /// Entry.TextChanged handlers that undo a change bringing in a character of the wrong kind.
    /// </summary>
    public static class TextValidation
    {
        public static void TextOnlyDigits(object sender, TextChangedEventArgs e)
        {
            if (sender is Entry entry && e.NewTextValue?.Any(c => !char.IsDigit(c)) == true)
                entry.Text = e.OldTextValue;
        }

        public static void TextOnlyLetters_Changed(object sender, TextChangedEventArgs e)
        {
            if (sender is Entry entry && e.NewTextValue?.Any(c => !char.IsLetter(c) && c != ' ' && c != '-') == true)
                entry.Text = e.OldTextValue;
        }

        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
