/*
 * Joins a client's last, first and middle names with single spaces into one display name.
 */
using SelriVio.Core;

namespace SelriVio.Client.ClientSide.Helper
{
    public class ClientHelper
    {
        public static string GetClientFIO(SelriVio.Core.Client Client)
        {
            return $"{Client.LastName} {Client.FirstName} {Client.MiddleName}";
        }
    }
}
