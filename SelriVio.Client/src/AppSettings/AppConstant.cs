/*
 * Compile-time strings for a server host and the relative path that lists all cards.
 */
namespace SelriVio.Client.AppSettings
{
    public static class AppConstant
    {
        public const string DATA_PROCESSOR_SERVER_HOST_NAME_URL = "https://fuel-service.example";
        public const string CLIENT_GET_ALL_CARDS = "/api/cards";
    }
}
