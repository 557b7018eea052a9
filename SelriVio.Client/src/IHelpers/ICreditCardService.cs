/*
 * Declares card types, with Unknown as the zero default, and an asynchronous card-info lookup.
 */
using System.Threading.Tasks;

namespace SelriVio.Client.IHelpers
{
    public enum CreditCardType
    {
        Unknown = 0,
        Visa = 1,
        Mastercard = 2,
        Maestro = 3
    }

    public interface ICreditCardService
    {
        Task<CreditCardInfo> GetCreditCardInfo();
    }


}
