/*
 * Limits a password Entry to four characters. Reaching four removes focus, and any longer growth
 * reverts to the previous text.
 */
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Helper
{
    public static class PasswordHelper
    {
        public static void PassLength_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = sender as Entry;

            if (e.OldTextValue != null && entry != null)
            {
                if (entry.Text.Length > e.OldTextValue.Length)
                {
                    // The exact-four check comes before the cap, so pasting several characters
                    // past four at once still reaches the revert.
                    if (entry.Text.Length == 4)
                    {
                        entry.Unfocus();
                        return;
                    }
                    if (entry.Text.Length > 4)
                    {
                        entry.Text = e.OldTextValue;
                    }
                }
            }
        }
    }
}
