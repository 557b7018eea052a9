using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Xamarin.Forms;

using SelriVio.Core.Common;
using SelriVio.Core.APILayer;

namespace SelriVio.Core.BusinessLayer.ObjectModel
{
    public enum PromoDiscountType
    {
        // Фиксированный процент от общей стоимости.
        Percent,
        // MDL или другая валюта.
        Value
    }

    public enum PromoDiscountKind
    {
        // На сервис.
        ServiceFee,
        // На топливо.
        Fuel
    }

    /// <summary>
    /// DiscountValue is read by DiscountType: a percentage for Percent, an amount for Value.
    /// Decimal keeps money amounts exact in base ten.
    /// </summary>
    public class PromoCodeInfo
    {
        // Размер скидки (единицы измерения зависят от типа скидки).
        public decimal DiscountValue { get; set; }
        // Тип скидки.
        public PromoDiscountType DiscountType { get; set; }

        // Прменение скидки.
        public PromoDiscountKind DiscountKind { get; set; }

        // Минимальная сумма, при которой купон действует.
        public decimal MinOrderCost { get; set; }

        // Название акции (описание).
        public string Name { get; set; }

        // Код промоакции с учётом регистра.
        public string Code { get; set; }
    }
}
