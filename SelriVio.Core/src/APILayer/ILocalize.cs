using System.Globalization;

namespace SelriVio.Core.APILayer
{
    /// <summary>
    /// Platform contract for reading and setting the current culture.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        string GetCurrentLanguage();        // Получить двубуквенный код языка (EN, UA, RU и тд).
        string GetCurrentCountry();
        void SetCurrentCultureInfo(CultureInfo ci);
    }
}
