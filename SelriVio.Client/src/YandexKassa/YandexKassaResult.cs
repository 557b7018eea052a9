using System.Net;

namespace SelriVio.Client.YandexKassa
{
    /// <summary>
    /// Outcome of one request to the payment service.
    /// </summary>
    public class YandexKassaResult
    {
        public bool Result { get; set; }
        public string Error { get; set; }
        public string Response { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }
}
