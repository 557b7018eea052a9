/*
 * Checks and formats car registration input. Validate tests a plate string position by position
 * against a letters-and-digits pattern, and CarNumber_Changed reverts any growth of Entry text
 * that breaks that pattern. TankVolume_Changed reverts non-positive or non-numeric volume input.
 * CarName joins a car's model name and plate number for display.
 */
using SelriVio.Core;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Helper
{
    public static class CarHelper
    {
        /// <summary>
        /// проверяет верно ли введено.
        /// в формате X 000 XX 00
        /// </summary>
        /// <param name="Number"></param>
        /// <returns></returns>
        public static bool Validate(string Number)
        {
            // The length cap is checked first, so a 10-character string fails even if its pattern
            // fits. Shorter strings are checked only up to their own length, which lets partial
            // input pass while the user is typing.
            if (Number.Length > 9)
            {
                return false;
            }

            for (var i = 0; i < Number.Length; i++)
            {
                // Positions 0, 4 and 5 must be letters, and positions 1–3 and 6–8 must be digits.
                // For example, "A123BC77" passes, while "A12BBC" fails at index 3.
                if (i == 0 || i == 4 || i == 5)
                {
                    if (!char.IsLetter(Number[i]))
                    {
                        return false;
                    }
                }

                if (i >= 1 && i <= 3 || i > 5)
                {
                    if (!char.IsDigit(Number[i]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static void CarNumber_Changed(object sender, TextChangedEventArgs e)
        {
            Entry entry = sender as Entry;
            
            if (e.OldTextValue != null)
            {
                // Only growing text is validated, so deletions are always accepted. Restoring
                // OldTextValue raises TextChanged again, but that shorter text skips validation.
                if (entry.Text.Length > e.OldTextValue.Length)
                {
                    if (!Validate(entry.Text))
                    {
                        entry.Text = e.OldTextValue;
                    }
                }
            }
        }

        public static void TankVolume_Changed(object sender, TextChangedEventArgs e)
        {
            Entry entry = sender as Entry;
            int volume = 0;

            if (entry == null)
            {
                return;
            }

            // A failed parse leaves volume at 0, so any non-empty text that is not a positive
            // integer, such as "abc", "0" or "-5", is reverted. An empty field is allowed.
            int.TryParse(entry.Text, out volume);
            if (volume <= 0 && string.IsNullOrEmpty(entry.Text) == false)
            {
                entry.Text = e.OldTextValue ?? "";
            }
        }

        public static string CarName(Car Car)
        {
            string result = string.Empty;
            if (Car == null)
            {
                return result;
            }

            // Three spaces separate the model name from the plate number. A null Car returns an
            // empty string.
            result = Car.ModelFullName + "   " + Car.Number;
            return result;
        }
    }
}
