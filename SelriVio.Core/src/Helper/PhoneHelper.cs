using System.Collections.Generic;
using Xamarin.Forms;
using Newtonsoft.Json;

using SelriVio.Core.BusinessLayer.ObjectModel;

using System;
using System.Linq;
using SelriVio.Core.Common;

namespace SelriVio.Core.Helper
{
    public class PhoneHelper
    {
        #region Methods

        #region Mask Parse

        /// <summary>
        /// Only ASCII '0'-'9' count as digits, so IsDigit treats any other Unicode digit as a
        /// separator.
        /// </summary>
        public static List<char> Digits = new List<char> { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

        /// <summary>
        /// Возвращает строку в формате заданной маски.
        /// Если параметр mask == null, то преобразования не происходит.
        /// Маска может состоять из символов "-", " ", "+", "(", ")" и фиксированного числа цифр, обозначенных символом 'x'.
        /// </summary>
        /// <param name="phoneNumber"></param>
        /// <param name="mask"></param>
        /// <returns></returns>
        public static string FormattedPhoneNumber(string phoneNumber, string mask)
        {
            if (string.IsNullOrEmpty(mask))
                return phoneNumber;

            // Empty input still emits the mask's leading literals up to the first 'x', e.g. "+7 ("
            // for mask "+7 (xxx)".
            var phoneDigits = DigitsPhoneNumber(phoneNumber) ?? string.Empty;

            string formattedPhoneNumber = string.Empty;
            int digitNumber = 0;                    // Цифру по этому индексу будем проверять/подставлять в номер телефона.

            for (int charIndex = 0; charIndex < mask.Length; charIndex++)
            {
                if (mask[charIndex] != 'x')
                {
                    formattedPhoneNumber += mask[charIndex];
                    // A digit written in the mask stands for the input digit at that position, so
                    // that digit is skipped; e.g. mask "+7 (xxx)" with "7999" gives "+7 (999)".
                    if (IsDigit(mask[charIndex]))           // Плюсы и скобочки не считаем.
                        digitNumber++;
                }
                else
                {
                    // Stops at the first placeholder with no digit left, dropping the literals
                    // after it; e.g. "799" with "+7 (xxx) xxx" gives "+7 (99".
                    if (digitNumber >= phoneDigits.Length)
                        break;

                    formattedPhoneNumber += phoneDigits[digitNumber];
                    digitNumber++;
                }
            }

            return formattedPhoneNumber;
        }

        /// <summary>
        /// Универсальный обработчик события Entry.TextChanged для маскированного ввода телефона.
        /// Для заставления использовать обработчик, необходимо объявить пустой метод события в XAML и
        /// подключить его в конструкторе класса окна.
        /// </summary>
        public static void PhoneNumber_Changed(object sender, TextChangedEventArgs e)
        {
            // Precondition: sender is an Entry.
            var phoneEntry = sender as Entry;

            // A shorter new text counts as a deletion; a null text counts as length 0.
            bool isBackspace = (e.NewTextValue?.Length ?? 0) < (e.OldTextValue?.Length ?? 0);
            string cleanPhone = isBackspace ? e.OldTextValue : e.NewTextValue;

            // Deleting only a literal such as ")" would let the formatter add it back, so the old
            // text is cut back past its last digit.
            if (isBackspace)
            {
                // Оставляем только цифры.
                for (int characterIndex = cleanPhone.Length - 1; characterIndex >= 0; characterIndex--)
                {
                    char character = cleanPhone[characterIndex];
                    cleanPhone = cleanPhone.Substring(0, characterIndex);

                    if (IsDigit(character))
                        break;
                }
            }

            // With no country mask set, the text is left as typed.
            phoneEntry.Text = FormattedPhoneNumber(cleanPhone, MFData.CurrentCountrySetting?.countryPhoneMask);
        }

        /// <summary>
        /// Проверяет, является ли символ цифрой (0-9).
        /// </summary>
        public static bool IsDigit(char c)
        {
            return Digits.Contains(c);
        }

        /// <summary>
        /// Формат сервиса - только цифры.
        /// </summary>
        /// <param name="phoneNumber"></param>
        /// <returns></returns>
        public static string DigitsPhoneNumber(string phoneNumber)
        {
            // Null or empty input gives null; input with no digits gives an empty string.
            if (string.IsNullOrEmpty(phoneNumber))
                return null;

            string phoneNumberDigits = string.Empty;

            // Оставляем здесь только цифры.
            foreach (char character in phoneNumber)
                if (IsDigit(character))
                    phoneNumberDigits += character;

            return phoneNumberDigits;
        }

        /// <summary>
        /// Возвращает параметр mask или null, если параметр phoneNumber не соответствует формату mask.
        /// Если параметр mask == null, то будет сделана попытка найти формат номера телефона по
        /// сохранённым в MFService.CountrySettings настройкам.
        /// </summary>
        /// <param name="mask">Возможные символы в маске - "-", " ", "+", "x", "(", ")".</param>
        public static string ValidPhoneMask(string phoneNumber, string mask)
        {
            var digitsPhone = DigitsPhoneNumber(phoneNumber);

            if (string.IsNullOrEmpty(digitsPhone))
                return null;

            var masks = new List<string>();

            if (!string.IsNullOrEmpty(mask))
                masks.Add(mask);
            else  // Получим все маски.
            {
                // With no mask given, every stored country mask is tried in list order and the
                // first match wins; no stored settings gives null.
                masks = MFService.CountrySettings?.Select(x => x.countryPhoneMask).ToList();
            }


            if (masks == null)
                return null;


            foreach (var curMask in masks)
            {
                // Если все символы введённого номера соотвествуют одной из масок.
                bool digitsEquals = true;

                // Сравниваем введённые пользователем цифры только в маске.
                int digitIndex = 0;

                for (int maskIndex = 0; maskIndex < curMask.Length; maskIndex++)
                {
                    char maskSymbol = curMask[maskIndex];

                    // Only digits and 'x' in the mask use up input digits; literals are not
                    // compared.
                    if (IsDigit(maskSymbol) || maskSymbol == 'x')
                    {
                        // A mask digit must equal the input digit at the same position, while 'x'
                        // accepts any digit. Input with fewer digits than the mask fails.
                        if (digitIndex >= digitsPhone.Length || (IsDigit(maskSymbol) && maskSymbol != digitsPhone[digitIndex]))
                        {
                            digitsEquals = false;
                            break;
                        }

                        digitIndex++;
                    }
                }


                // Input digits past the mask's digit count are not compared, so a longer number
                // also matches.
                if (digitsEquals)
                    return curMask;
            }

            return null;
        }

        /// <summary>
        /// Returns 0 rather than null when no mask matches. A digit string beyond the long range
        /// makes Convert.ToInt64 throw OverflowException.
        /// </summary>
        public static long? ValidPhoneNumber(string phoneNumber, string mask = null)
        {
            if (ValidPhoneMask(phoneNumber, mask) != null)
                return Convert.ToInt64(DigitsPhoneNumber(phoneNumber));
            else
                return 0;
        }

        /// <summary>
        /// Формат сервера - только цифры.
        /// </summary>
        /// <param name="num">Номер телефона без '+'.</param>
        /// <returns></returns>
        public static string ServicePhoneNumber(long num)
        {
            // num holds the country code and number without '+'.
            string phoneNumber = num.ToString();

            // С учётом ранее введённой маски.
            var mask = ValidPhoneMask(phoneNumber, null);

            if (mask != null)
                return FormattedPhoneNumber(phoneNumber, mask)?.Replace("+", "");

            else
            {
                // With no matching mask, 10 digits get a leading 7 and for 11 digits the first
                // digit is replaced by 7. E.g. 9991234567 gives "7 (999) 123-4567". Any other
                // length gives null.
                if (phoneNumber.Length == 10)
                    return $"7 ({phoneNumber.Substring(0, 3)}) {phoneNumber.Substring(3, 3)}-{phoneNumber.Substring(6, 4)}";
                else if (phoneNumber.Length == 11)
                    return $"7 ({phoneNumber.Substring(1, 3)}) {phoneNumber.Substring(4, 3)}-{phoneNumber.Substring(7, 4)}";
                else
                    return null;
            }
        }

        /// <summary>
        /// Формат - '+' и цифры.
        /// </summary>
        public static string FullPhoneNumber(long num)
        {
            // Null when ServicePhoneNumber cannot format the number.
            string phoneNumber = ServicePhoneNumber(num);

            if (phoneNumber != null)
                return "+" + phoneNumber;
            else
                return null;
        }

        #endregion

        #endregion
    }
}
