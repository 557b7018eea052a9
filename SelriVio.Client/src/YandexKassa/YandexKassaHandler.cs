/*
 * Creates and checks card payments through the payments REST API at YandexKassaPaymentUrl, writing
 * the results back onto the Order. CreatePaymentWithRedirect starts a bank-card payment and stores
 * the confirmation URL the user must open. CheckPayment later reads that payment by its stored
 * identifier and, once it is paid, records the card as a PaymentCard whose method id is the
 * payment id. CreatePaymentWithAncor then charges such a saved card directly. Every request method
 * builds a new client into the shared static httpClient, sets Basic credentials and an
 * Idempotence-Key header, and adds a BoosterApiResponse entry to MFService.ReqLog.
 */
using SelriVio.Core;
using SelriVio.Core.APILayer;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SelriVio.Client.YandexKassa
{
    public static class YandexKassaHandler
    {
        /// <summary>
        /// Shared by all request methods; each one replaces it through CreateHttpClient before
        /// setting its own headers.
        /// </summary>
        private static HttpClient httpClient;
        public static string YandexKassaPaymentUrl = "https://payment.yandex.net/api/v3/payments";
        /// <summary>
        /// Read from Data on every access, so ShopId, Secret, ReturnUrl, Currency and Description
        /// always come from the current payment settings.
        /// </summary>
        public static PaymentData Info => Data.YandexPaymentData;
        private static string ShopId => Info.ShopId;
        private static string Secret => Info.Secret;
        public static string YandexKassaReturnUrl => Info.ReturnUrl;

        private static void CreateHttpClient()
        {
            var handler = new ModernHttpClient.NativeCookieHandler();
            httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler(true, false, handler), false);
        }

        /// <summary>
        /// Charges an already saved card, passing its YKPaymentMethodId as payment_method_id, so no
        /// confirmation step is requested. Result is true only for a 2xx reply whose status is not
        /// "canceled".
        /// </summary>
        public static async Task<YandexKassaResult> CreatePaymentWithAncor(Order order, PaymentCard card)
        {
            // The key is created once and kept on the order, so the retry below and later calls
            // for the same order send the same Idempotence-Key.
            if (order.YKIdempotenceKey == Guid.Empty)
            {
                order.YKIdempotenceKey = Guid.NewGuid();
            }

            YandexKassaResult res = new YandexKassaResult();

            // A null card or an empty method id returns a result with nothing set, before any
            // request or log entry is made.
            if (string.IsNullOrWhiteSpace(card?.YKPaymentMethodId))
            {
                return res;
            }

            var data = new
            {
                amount = new { value = order.Cost.ToString("G").Replace(",", "."), currency = Info.Currency },
                description = string.Format(Info.Description, order.ServiceId),
                payment_method_id = card.YKPaymentMethodId,
                metadata = new
                {
                    orderId = order.ServiceId
                }
            };
            string jsonstr = JsonConvert.SerializeObject(data);

            var content = new StringContent(jsonstr, Encoding.UTF8, "application/json");
            var msg  = new BoosterApiResponse();
            try
            {
                MFService.Authorized = false;
                msg.request = jsonstr;
                MFService.ReqLog.Add(msg);

                CreateHttpClient();
                httpClient.DefaultRequestHeaders.Clear();
                // Basic credentials are ShopId and Secret joined by a colon, UTF-8 encoded and
                // then Base64 encoded.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(ShopId + ":" + Secret)));
                httpClient.DefaultRequestHeaders.Add("Idempotence-Key", order.YKIdempotenceKey.ToString());

                msg.response = "Start request";

                HttpResponseMessage response = await httpClient.PostAsync(YandexKassaPaymentUrl, content).ConfigureAwait(false);

                msg.response += Environment.NewLine + $"Request done with status code: {response.StatusCode.ToString()}";

                res.Response = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                msg.response += Environment.NewLine + $"Response: {res.Response}";

                res.StatusCode = response.StatusCode;
                res.Result = response.IsSuccessStatusCode;

                if (res.Result)
                {
                    // Parsed without a fixed type, so every field below is read by name from the
                    // reply.
                    dynamic answer = JsonConvert.DeserializeObject(res.Response);
                    bool check = false;
                    try
                    {
                        dynamic ansType = answer["type"];
                        dynamic ansRetryAfter = answer["retry_after"];
                        // A reply with type "processing" and a positive retry_after means the
                        // payment is not ready yet; if either field is missing or unreadable, the
                        // exception is swallowed and check stays false, so the reply is read as a
                        // payment.
                        check = ansType == "processing" && ansRetryAfter > 0;
                    }
                    catch
                    {

                    };
                    if (check)
                    {
                        // Waits a fixed two seconds rather than the retry_after value, then
                        // repeats the whole call with the same order, card and idempotence key.
                        await Task.Delay(2000);
                        return await CreatePaymentWithAncor(order, card);
                    }
                    order.YKIdentifier = answer["id"];
                    order.YKStatus = answer["status"];
                    order.YKPaid = answer["paid"];
                    // On a paid charge the card's last payment date and price are updated and the
                    // client's cards are saved.
                    if (order.YKPaid)
                    {
                        card.LastPaymentDate = DateTime.Now;
                        card.LastPaymentPrice = order.Cost;
                        MFData.ActiveClient.SavePaymentCards();
                    }
                    else
                    {
                        // A successful HTTP reply can still carry a canceled payment; other unpaid
                        // statuses leave Result true.
                        if (order.YKStatus == "canceled")
                        {
                            res.Result = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred when one exists. Fields already set
                // before the failure, such as StatusCode or Result, keep their values.
                var error = ex.InnerException?.Message ?? ex.Message;
                res.Error = error;
                msg.response += Environment.NewLine + $"Exception occured: {error}";
                return res;
            }

            return res;
        }

        /// <summary>
        /// Starts a bank-card payment that asks for a redirect confirmation and automatic capture;
        /// the caller has to send the user to YKConfirmationUrl and then call CheckPayment.
        /// </summary>
        public static async Task<YandexKassaResult> CreatePaymentWithRedirect(Order order)
        {
            YandexKassaResult res = new YandexKassaResult();
            // A new key is made on every call, so each call creates a separate payment request.
            order.YKIdempotenceKey = Guid.NewGuid();
            var data = new
            {
                amount = new { value = order.Cost.ToString("G").Replace(",", "."), currency = Info.Currency },
                description = string.Format(Info.Description, order.ServiceId),
                payment_method_data = new { type = "bank_card" },
                confirmation = new { type = "redirect", return_url = YandexKassaReturnUrl },
                metadata = new
                {
                    orderId = order.ServiceId
                },
                capture = true
            };
            string jsonstr = JsonConvert.SerializeObject(data);

            var content = new StringContent(jsonstr, Encoding.UTF8, "application/json");
            var msg = new BoosterApiResponse();
            try
            {
                MFService.Authorized = false;
                msg.request = jsonstr;
                MFService.ReqLog.Add(msg);

                CreateHttpClient();
                httpClient.DefaultRequestHeaders.Clear();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(ShopId + ":" + Secret)));
                httpClient.DefaultRequestHeaders.Add("Idempotence-Key", order.YKIdempotenceKey.ToString());

                msg.response = "Start request";

                HttpResponseMessage response = await httpClient.PostAsync(YandexKassaPaymentUrl, content).ConfigureAwait(false);

                // Log text here is joined with "; " instead of the line breaks used when charging
                // a saved card.
                msg.response += "; Request done with status code: " + response.StatusCode.ToString();

                res.Response = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                msg.response += "; Response: " + res.Response;

                res.StatusCode = response.StatusCode;
                res.Result = response.IsSuccessStatusCode;

                if (res.Result)
                {
                    dynamic answer = JsonConvert.DeserializeObject(res.Response);
                    order.YKIdentifier = answer["id"];
                    order.YKStatus = answer["status"];
                    // Only read after a 2xx reply; a reply without a confirmation object makes
                    // this throw, and the catch below records the error.
                    order.YKConfirmationUrl = answer["confirmation"]["confirmation_url"];
                }
            }
            catch (Exception ex)
            {
                var error = ex.InnerException?.Message ?? ex.Message;
                res.Error = error;
                msg.response += "; Exception occured: " + error;
                return res;
            }

            return res;
        }

        /// <summary>
        /// Reads the payment stored in YKIdentifier, so that identifier must already be set,
        /// normally by CreatePaymentWithRedirect.
        /// </summary>
        public static async Task<YandexKassaResult> CheckPayment(Order order)
        {
            YandexKassaResult res = new YandexKassaResult();
            var msg = new BoosterApiResponse();
            try
            {
                MFService.Authorized = false;
                msg.request = YandexKassaPaymentUrl + "/" + order.YKIdentifier;
                MFService.ReqLog.Add(msg);

                CreateHttpClient();
                httpClient.DefaultRequestHeaders.Clear();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(ShopId + ":" + Secret)));
                httpClient.DefaultRequestHeaders.Add("Idempotence-Key", order.YKIdempotenceKey.ToString());

                HttpResponseMessage response = await httpClient.GetAsync(YandexKassaPaymentUrl + "/" + order.YKIdentifier).ConfigureAwait(false);

                res.Response = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                res.StatusCode = response.StatusCode;
                res.Result = response.IsSuccessStatusCode;

                // The log entry receives only the reply body, with no status text.
                msg.response = res.Response;

                if (res.Result)
                {
                    dynamic answer = JsonConvert.DeserializeObject(res.Response);
                    order.YKStatus = answer["status"];
                    order.YKPaid = answer["paid"];
                    if (order.YKPaid)
                    {
                        try
                        {
                            // The payment id becomes the card's YKPaymentMethodId, which is what
                            // CreatePaymentWithAncor later sends as payment_method_id.
                            order.YKPaymentCard = new PaymentCard
                            {
                                YKPaymentMethodId = order.YKIdentifier,
                                CardFirst6 = answer["payment_method"]["card"]["first6"],
                                CardLast4 = answer["payment_method"]["card"]["last4"],
                                CardMonth = answer["payment_method"]["card"]["expiry_month"],
                                CardYear = answer["payment_method"]["card"]["expiry_year"],
                                CardType = answer["payment_method"]["card"]["card_type"],
                                PaymentTitle = answer["payment_method"]["title"],
                                LastPaymentDate = DateTime.Now,
                                LastPaymentPrice = order.Cost
                            };
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var error = ex.InnerException?.Message ?? ex.Message;
                res.Error = error;
                // An error is written to the log only when no reply body was recorded before the
                // failure.
                if (string.IsNullOrEmpty(msg.response))
                {
                    msg.response = error;
                }
                return res;
            }

            return res;
        }

        public static async Task<bool> CapturePayment(Order order)
        {
            // Always returns false without sending any request.
            return false;
        }
    }
}
