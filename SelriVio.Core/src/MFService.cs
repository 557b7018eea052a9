/*
 * Sends every request the app makes to the fuel-delivery backend and copies the answers into the
 * shared MFData state. All traffic goes through ExecuteCommand. It picks a base URL from the
 * command, MFData.AppType and IsOrg, and fills the command attribute's format string with
 * URL-escaped parameters. It waits on the isBusy flag so only one request is in flight, then sends
 * a GET over a lazily built HttpClient that keeps cookies, and populates a BoosterApiResponse from
 * the JSON. The public wrappers usually call AuthorizeExistUser first, run one or two commands in
 * a fixed order, and write the results into the active client, orders, fuel types, colors or
 * statuses, often ending with MFData.SaveAppData. Failures come back as translated strings rather
 * than exceptions, and a null or empty string means success.
 */
using System;
using System.Threading.Tasks;
using ModernHttpClient;
using Newtonsoft.Json;
using System.Net.Http;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
using SelriVio.Core.Helper;
using SelriVio.Core.BusinessLayer.ObjectModel;
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace SelriVio.Core
{
    /// <summary>
    /// Holds static session state shared by every caller: the HTTP client and its cookie jar, the
    /// busy gate, the Authorized and IsOrg switches, and the push token with its change flag.
    /// </summary>
    public static class MFService
    {
        /// <summary>
        /// Base address for client-app commands, and for GetCountrySettings whatever the app type.
        /// Every base address ends in '?', so the command's formatted query string is simply
        /// appended to it.
        /// </summary>
        public static string CLIENT_API_URL = "https://fuel-service.example/api/apiClient.php?";
        /// <summary>
        /// Client base address used when IsOrg is true; ExecuteCommand picks it only for
        /// AppType.Client.
        /// </summary>
        public static string CLIENT_API_ORG_URL = "https://corporate-fuel.example/api/apiLegalClient.php?";
        /// <summary>
        /// Booster base addresses for the non-org and org cases, chosen in ExecuteCommand when
        /// MFData.AppType is Booster.
        /// </summary>
        private const string BOOSTER_API_URL = "https://fuel-service.example/api/apiMobile.php?";
        private const string BOOSTER_API_ORG_URL = "https://corporate-fuel.example/api/API.php?";
        /// <summary>
        /// Compared with the lowercase result field of a parsed response; the comparison is
        /// case-sensitive, so only the exact text counts as success here.
        /// </summary>
        private const string RESP_OK = "OK";

        /// <summary>
        /// Every BoosterApiResponse is appended before its request is even validated, and request
        /// and response text are filled in as the call proceeds. Nothing in this class removes
        /// entries, so the list holds one entry per ExecuteCommand call for the life of the
        /// process.
        /// </summary>
        public static readonly List<BoosterApiResponse> ReqLog = new List<BoosterApiResponse>();

        /// <summary>
        /// Fixed 3-D Secure return and cancel addresses exposed as public constants.
        /// </summary>
        public const string CLIENT_3DS_RETURN_URL = "https://fuel-service.example/vponline/vreturn_3ds.php";
        public const string CLIENT_3DS_CANCEL_URL = "https://fuel-service.example/minus_otmenatrzaction";

        public static bool TestMode = false;

        static object reqLock = new object();

        /// <summary>
        /// The cookie handler, message handler and client are created together in ExecuteCommand
        /// when httpClient is null, and dropped together by CloseSession. The cookie handler
        /// carries cookies between requests, so replacing it starts a new cookie session.
        /// </summary>
        private static NativeMessageHandler httpMessageHandler;
        private static NativeCookieHandler httpCookieHandler;
        private static HttpClient httpClient;

        /// <summary>
        /// Returns the current client, which is null before the first request and again after
        /// CloseSession until the next ExecuteCommand rebuilds it.
        /// </summary>
        public static HttpClient HttpClient
        {
            get
            {
                return httpClient;
            }
        }


        /// <summary>
        /// Last push token handed to FCMToken, and a flag set whenever that token changes;
        /// SendPushToken and BoosterSetDriverPushToken send nothing unless the token is non-empty
        /// and the flag is set.
        /// </summary>
        private static string fcmToken;
        private static bool fcmTokenChanged;
        /// <summary>
        /// Switches ExecuteCommand to the org endpoints and switches many wrappers to the ClientOrg
        /// command set, which checks resp.Error instead of resp.ErrorMessage. BoosterAuthorize
        /// assigns it before its own request.
        /// </summary>
        public static bool IsOrg = false;

        /// <summary>
        /// Set true by ClientAuthUser, SmsConfirmation and CheckPassword, set from the SMS flag by
        /// PhoneValidation, and cleared by CloseSession. Most wrappers call AuthorizeExistUser
        /// while it is false.
        /// </summary>
        public static bool Authorized
        {
            get;
            set;
        }

        public static string FCMToken
        {
            get
            {
                return fcmToken;
            }
            // Assigning the same token again leaves the change flag untouched, so repeated
            // assignments do not trigger another push-token upload.
            set
            {
                if (fcmToken != value)
                {
                    fcmToken = value;
                    fcmTokenChanged = true;
                }
            }
        }

        /// <summary>
        /// A plain flag that serializes ExecuteCommand and CloseSession. Waiters poll it with
        /// Task.Delay instead of blocking a thread, and each holder clears it in a finally block.
        /// </summary>
        private static bool isBusy = false;

        /// <summary>
        /// Ends the server session locally. It waits for any in-flight request, discards the client
        /// and both handlers so the next ExecuteCommand builds new ones, clears platform cookies
        /// through IAPIHelper, then clears Authorized and the active client. Being async void,
        /// callers cannot await its completion or observe its exceptions.
        /// </summary>
        public static async void CloseSession()
        {
            // Polls every 50 ms until ExecuteCommand releases the gate, so a running request never
            // sees its client nulled mid-call.
            while (isBusy)
            {
                await Task.Delay(50);
            }
                
            try
            {
                // Holding the gate during teardown keeps a queued ExecuteCommand from starting
                // until the client, handlers and cookies have all been cleared.
                isBusy = true;

                httpClient = null;
                httpCookieHandler = null;
                httpMessageHandler = null;
                DependencyService.Get<IAPIHelper>().ClearCookies();

                Authorized = false;
                MFData.DropActiveClient();
            }
            finally
            {
                isBusy = false;
            }
        }

        /// <summary>
        /// Guards the MFData rebuilds in RefreshFuelList and GetFreeOrders against each other; the
        /// lock is taken only after the awaits, since C# forbids await inside lock.
        /// </summary>
        static object lockObject = new object();


        /// <summary>
        /// Builds, sends and parses one backend command and never returns null. The returned
        /// response has Result, ErrorMessage and Error set to describe the outcome, request and
        /// response hold the raw texts, and RequestDone marks that a non-empty body arrived.
        /// completed runs after successful JSON parsing, even for a negative answer. failed runs
        /// only on a transport or parse exception, not on a parameter-count mismatch or an empty
        /// body.
        /// </summary>
        public static async Task<BoosterApiResponse> ExecuteCommand(BoosterApiCommand command,
            string[] pars,
            Action completed = null, Action failed = null)
        {
            // The response is logged first, so rejected and failed calls also appear in ReqLog.
            var ret = new BoosterApiResponse();
            ReqLog.Add(ret);

            // Clears the result and list fields explicitly; PopulateObject later overwrites only
            // the properties present in the JSON, so anything the server omits stays null or
            // false.
            ret.Result = false;
            ret.ErrorMessage = null;
            ret.ServiceID = null;
            ret.FUEL = null;
            ret.ORDERs = null;
            ret.sBooster = null;

            // The enum attribute supplies the expected parameter count and the query format
            // string. A mismatch, for example ParamCount 2 with a three-element array, returns the
            // translated create-request error at once without touching the network or the busy
            // gate.
            BoosterApiCommandAttribute attribute = command.GetAttribute<BoosterApiCommandAttribute>();
            if (attribute.ParamCount != pars.Length)
            {
                ret.ErrorMessage = "system-createrequest-error".Translate();
                return ret;
            }

            // GetCountrySettings always goes to the client address. Otherwise AppType and IsOrg
            // pick one of four bases, and any other AppType leaves baseUrl null so only the
            // formatted query remains.
            string baseUrl = null;
            if (command == BoosterApiCommand.GetCountrySettings)
            {
                baseUrl = CLIENT_API_URL;
            }
            else if (MFData.AppType == AppType.Booster)
            {
                baseUrl = IsOrg ? BOOSTER_API_ORG_URL : BOOSTER_API_URL;
            }
            else if (MFData.AppType == AppType.Client)
            {
                baseUrl = IsOrg ? CLIENT_API_ORG_URL : CLIENT_API_URL;
            }

            // Each parameter is passed through Uri.EscapeDataString, and a null becomes an empty
            // string. With a placeholder {0}, the value "a b&c" is inserted as "a%20b%26c", so
            // user text cannot add extra query fields.
            ret.request = baseUrl + string.Format(attribute.FormatString, pars.Select(x => Uri.EscapeDataString(x ?? string.Empty)).ToArray());
            ret.response = null;

            // Waits in 200 ms steps for any other request or CloseSession to finish; the request
            // URL is built before waiting, so it reflects IsOrg at the time of the call.
            while (isBusy)
            {
                await Task.Delay(200);
            }

            try
            {
                // Taken only after the URL is built and released in the finally block on every
                // exit path, including the early returns inside.
                isBusy = true;

                // Lazily creates the shared handler chain. The client is built with disposeHandler
                // set to false, so disposing the client would not dispose the native handler.
                if (httpClient == null)
                {
                    httpCookieHandler = new NativeCookieHandler();
                    httpMessageHandler = new NativeMessageHandler(true, false, httpCookieHandler);
                    httpMessageHandler.ClientCertificateOptions = ClientCertificateOption.Automatic;
                    httpClient = new HttpClient(httpMessageHandler, false);
                }

                try
                {
                    // The HTTP status code is not inspected; whatever body arrives is read as text
                    // and handled as the response. ConfigureAwait(false) lets the rest of the
                    // method continue off the calling thread.
                    var content = await
                        (await HttpClient.GetAsync(ret.request).ConfigureAwait(false))
                        .Content.ReadAsStringAsync().ConfigureAwait(false);

                    ret.response = content;
                    // Strips the exact text "vUser":[], so an empty array does not reach
                    // PopulateObject, where vUser is read as a single object with fields such as
                    // NIC_FAM. Only this exact spelling with no spaces and a trailing comma is
                    // removed.
                    ret.response = ret.response.Replace(@"""vUser"":[],", string.Empty);
                    // An empty body sets both Error and ErrorMessage to the no-response text and
                    // leaves RequestDone false, which SmsConfirmation relies on.
                    if (string.IsNullOrEmpty(ret.response))
                    {
                        ret.Error = ret.ErrorMessage = "system-servernotresponse-error".Translate();
                        return ret;
                    }
                    ret.RequestDone = true;
                }
                catch (Exception reqEx)
                {
                    failed?.Invoke();
                    ret.Error = ret.ErrorMessage = "system-sendrequest-error".Translate() + " " + Environment.NewLine + reqEx.Message;
                    return ret;
                }

                // These five commands return raw lists or dictionaries that their wrappers parse
                // themselves. They leave Result false and ErrorMessage null, so callers must test
                // ErrorMessage, not Result.
                if (command == BoosterApiCommand.GetLanguages ||
                    command == BoosterApiCommand.GetCountrySettings ||
                    command == BoosterApiCommand.GetTranslations ||
                    command == BoosterApiCommand.GetCarColors ||
                    command == BoosterApiCommand.GetOrderStatuses)
                {
                    //for some commands no need parse response
                    return ret;
                }

                try
                {
                    long serviceId = 0;
                // Fills ret's own properties from the JSON object, so server fields such as
                // result, Error, ErrorMessage, ID and the nested lists land directly on the
                // response.
                JsonConvert.PopulateObject(ret.response.Trim(), ret);

                    // For these commands the server's ID string becomes ServiceID. A missing or
                    // non-numeric ID leaves serviceId at 0, so ServiceID is 0 rather than null.
                    if (command == BoosterApiCommand.OrderCreate ||
                    command == BoosterApiCommand.RegData ||
                    command == BoosterApiCommand.SmsConfirmation ||
                    command == BoosterApiCommand.CheckUser ||
                    command == BoosterApiCommand.RegisterUser)
                    {
                        long.TryParse(ret.ID, out serviceId);
                        ret.ServiceID = serviceId;
                    }

                    // Called before Result is computed, so it also fires for a well-formed
                    // negative answer.
                    completed?.Invoke();

                    // Success comes from a boolean Result in the JSON, the exact text "OK", or any
                    // casing of "true". For example, {"result":"True"} upper-cases to "TRUE" and
                    // succeeds, while {"result":"ok"} fails because "ok" is not "OK" and "OK" is
                    // not "TRUE".
                    ret.Result = ret.Result || ret.result == RESP_OK || ret.result?.ToUpper() == "TRUE";

                    // On a negative answer the server's Error wins, then any ErrorMessage the
                    // server sent, then the generic negative-result text. A failed answer
                    // therefore always leaves ErrorMessage non-empty, which most wrappers use as
                    // their only test.
                    if (!ret.Result)
                    {
                        if (!string.IsNullOrEmpty(ret.Error))
                        {
                            ret.ErrorMessage = ret.Error;
                        }
                        else if (string.IsNullOrEmpty(ret.ErrorMessage))
                        {
                            ret.ErrorMessage = "system-requestnegativeresult-error".Translate();
                        }
                    }
                    return ret;
                }
                catch (Exception parseEx)
                {
                    failed?.Invoke();
                    ret.ErrorMessage = "system-requestnparseerror-error".Translate();
                    return ret;
                }
            }
            finally
            {
                isBusy = false;
            } 
        }

        /// <summary>
        /// Asks the backend whether a phone number is known. An empty number returns null without a
        /// request. A server failure comes back in ErrorMessage. Otherwise ServiceID is the parsed
        /// ID, converted from a null long? to 0, and Result is true only when that ID is positive.
        /// </summary>
        public static async Task<PhoneValidationData> ClientCheckUser(string phoneNumber)
        {
            if (string.IsNullOrEmpty(phoneNumber))
            {
                return null;
            }
            var ret = new PhoneValidationData();

            string[] pars = { phoneNumber };

            var resp = await ExecuteCommand(BoosterApiCommand.CheckUser, pars);
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                ret.ErrorMessage = resp.ErrorMessage;
                return ret;
            }

            ret.ServiceID = Convert.ToInt64(resp.ServiceID);
            ret.Result = resp.ServiceID > 0;

            return ret;
        }

        /// <summary>
        /// Registers a new client with the same result pattern as ClientCheckUser. allowMessages is
        /// sent as lowercase "true" or "false", and the six values must stay in the order the
        /// RegisterUser format string expects.
        /// </summary>
        public static async Task<PhoneValidationData> ClientRegisterUser(
            string phoneNumber, string name, string surname, bool allowMessages, string pin, string email)
        {
            if (string.IsNullOrEmpty(phoneNumber))
            {
                return null;
            }
            var ret = new PhoneValidationData();

            string[] pars = { phoneNumber, name, surname, allowMessages ? "true" : "false", pin, email };

            var resp = await ExecuteCommand(BoosterApiCommand.RegisterUser, pars);
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                ret.ErrorMessage = resp.ErrorMessage;
                return ret;
            }

            ret.ServiceID = Convert.ToInt64(resp.ServiceID);
            ret.Result = resp.ServiceID > 0;

            return ret;
        }

        /// <summary>
        /// Logs in with a stored service ID and pin and returns null on success. Because a negative
        /// answer always yields a non-empty ErrorMessage, Authorized becomes true only after a
        /// positive answer.
        /// </summary>
        public static async Task<string> ClientAuthUser(long userId, string pin)
        {
            string[] pars = { userId.ToString(), pin };

            var resp = await ExecuteCommand(BoosterApiCommand.AuthUser, pars);
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                return resp.ErrorMessage;
            }

            Authorized = true;

            return null;
        }

        /// <summary>
        /// Runs two steps: RegStart with the phone, then RegStartResponse with the ServiceID that
        /// came back. RegStart is not among the commands whose ID is copied in ExecuteCommand, so
        /// ServiceID here comes only from a ServiceID field in the JSON; without one it converts to
        /// 0.
        /// </summary>
        public static async Task<PhoneValidationData> PhoneValidation(string phone)
        {
            if (string.IsNullOrEmpty(phone))
            {
                return null;
            }
            var ret = new PhoneValidationData();

            var resp = await ExecuteCommand(BoosterApiCommand.RegStart, new string[] { phone });
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                ret.ErrorMessage = resp.ErrorMessage;
                return ret;
            }
            ret.ServiceID = Convert.ToInt64(resp.ServiceID);

            resp = await ExecuteCommand(BoosterApiCommand.RegStartResponse, new string[] { ret.ServiceID.ToString() });
            // Only the generic negative-result text is tolerated at the second step, and the test
            // uses Contains on the translated text. A server-supplied Error or ErrorMessage still
            // aborts.
            if (resp.ErrorMessage != null && resp.ErrorMessage.Contains("system-requestnegativeresult-error".Translate()))
            {
                resp.ErrorMessage = null;
            }
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                ret.ErrorMessage = resp.ErrorMessage;
                return ret;
            }

            // The SMS-confirmation flag must be exactly "1". Authorized copies the outcome, so a
            // "0" also clears an earlier authorization.
            ret.Result = resp.kSMSConfirmation == "1";
            Authorized = ret.Result;

            return ret;
        }

        /// <summary>
        /// Confirms an SMS code for a service ID. ErrorMessage is copied only when the request
        /// never completed. A well-formed negative answer returns Result false with no message, and
        /// Authorized and ServiceID are set only on success.
        /// </summary>
        public static async Task<PhoneValidationData> SmsConfirmation(string smsCode, long serviceID)
        {
            var ret = new PhoneValidationData();

            var resp = await ExecuteCommand(BoosterApiCommand.SmsConfirmation, new string[] { smsCode, serviceID.ToString() });
            ret.Result = resp.Result;

            if (!resp.RequestDone)
            {
                ret.ErrorMessage = resp.ErrorMessage;
            }

            if (!resp.Result)
            {
                return ret;
            }
            ret.ServiceID = Convert.ToInt64(resp.ServiceID);

            Authorized = true;

            return ret;
        }

        /// <summary>
        /// Sends the full registration record and returns the result of SaveAppData, or an error.
        /// During registration (isReg) the authorization attempt is skipped, and an empty newPass
        /// reuses the stored password.
        /// </summary>
        public static async Task<string> ClientRegData(string newPass, bool isReg)
        {
            if (!Authorized && !isReg)
            {
                var errAuth = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(errAuth))
                {
                    return errAuth;
                }
            }

            BoosterApiResponse resp = null;


            if (string.IsNullOrEmpty(newPass))
            {
                newPass = MFData.ActiveClient.Pass;
            }
            
            // Missing car details are sent as "1", as are three fixed positions. The eleven values
            // must match the RegData format string's order and count, or ExecuteCommand rejects
            // the call.
            resp = await ExecuteCommand(BoosterApiCommand.RegData, new string[] {
                MFData.ActiveClient.ServiceID.ToString(),
                MFData.ActiveClient.LastName,
                MFData.ActiveClient.FirstName,
                MFData.ActiveClient.ActiveCar?.ModelFullName ?? "1",
                MFData.ActiveClient.ActiveCar?.Color?.HexString ?? "1",
                MFData.ActiveClient.ActiveCar?.FuelType?.Id.ToString() ?? "1",
                MFData.ActiveClient.ActiveCar?.Number ?? "1",
                "1",
                "1",
                "1",
                newPass
            });

            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                return resp.ErrorMessage;
            }

            // The password and the ServiceID from the response ID are stored only after the server
            // accepts the data. A response without a numeric ID sets ServiceID to 0 before the
            // data is saved.
            MFData.ActiveClient.Pass = newPass;
            MFData.ActiveClient.ServiceID = Convert.ToInt64(resp.ServiceID);

            return await MFData.SaveAppData();
        }

        /// <summary>
        /// Org clients skip the server entirely and only persist local data. Other clients send
        /// names, the message preference and e-mail first. AllowMessages goes as "TRUE" or "FALSE"
        /// because bool.ToString is upper-cased.
        /// </summary>
        public static async Task<string> ClientChangeData()
        {
            if (!Authorized && !IsOrg)
            {
                var errAuth = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(errAuth))
                {
                    return errAuth;
                }
            }

            if (!IsOrg)
            {
                BoosterApiResponse resp = null;

                resp = await ExecuteCommand(BoosterApiCommand.ChangeUserData, new string[]
                {
                    MFData.ActiveClient.ServiceID.ToString(),
                    MFData.ActiveClient.FirstName,
                    MFData.ActiveClient.LastName,
                    MFData.ActiveClient.AllowMessages.ToString().ToUpper(),
                    MFData.ActiveClient.Email
                });

                if (!string.IsNullOrEmpty(resp.ErrorMessage))
                {
                    return resp.ErrorMessage;
                }
            }
            return await MFData.SaveAppData();
        }

        /// <summary>
        /// Reloads the active client's profile, cars and orders from the server, then saves. Org
        /// clients read ClientOrgGetOrders; other clients reuse RegData with "1" in every field
        /// except the ID and password, and read vUser, vRegInform and vAuto from the answer. The
        /// order list is cleared and rebuilt in both branches.
        /// </summary>
        public static async Task<string> ClientGetData()
        {
            if (!Authorized && !IsOrg)
            {
                var errAuth = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(errAuth))
                {
                    return errAuth;
                }
            }

            BoosterApiResponse resp = null;

            if (IsOrg)
            {
                // The single slot holds a null, which passes the count check and is escaped to an
                // empty string. Only resp.Error is checked, so a negative answer carrying just the
                // generic ErrorMessage still continues.
                resp = await ExecuteCommand(BoosterApiCommand.ClientOrgGetOrders, 
                    new string[1]
                );
                if (!string.IsNullOrEmpty(resp.Error))
                {
                    return resp.Error;
                }

                if (MFData.ActiveClient.Orders != null)
                {
                    MFData.ActiveClient.Orders.Clear();
                }

                if (resp.Orders != null && resp.Orders.Count > 0 && resp.Orders[0] != null)
                {
                    // Orders are sorted by server id ascending before being added, so local order
                    // follows server creation order.
                    resp.Orders[0] = resp.Orders[0].OrderBy(x => x.OrderId).ToList();
                    for(var i = 0; i < resp.Orders[0].Count; i++)
                    {
                        BoosterApiOrder data = resp.Orders[0][i];
                        var order = new Order();
                        order.ServiceId = data.OrderId;
                        // A car is built from the order's name and fuel and registered through
                        // AddCar. It is then replaced further down by the first car in the
                        // client's list with the same name.
                        var car = new Car()
                        {
                            CarName = data.OrderAutoName,
                            FuelType = MFData.GetFuelType(data.OrderFuelName),
                        };
                        car.SetCarKind(data.CarKind);
                        MFData.ActiveClient.AddCar(car);
                        order.Car = car;
                        // The same variable is reused for every date. DateTime.TryParse resets it
                        // to MinValue on failure, so each "greater than MinValue" test reflects
                        // only its own field, and absent dates stay null.
                        DateTime orderDate = DateTime.MinValue;
                        DateTime.TryParse(data.OrderDate, out orderDate);
                        order.OrderDate = orderDate;
                        order.Status = MFData.GetOrderStatuses().Where(x => x.Id == data.OrderStatus).FirstOrDefault();
                        order.DeliveryDate = null;
                        DateTime.TryParse(data.DateCompletion, out orderDate);
                        if (orderDate > DateTime.MinValue)
                        {
                            order.DeliveryDate = orderDate;
                        }
                        order.FromDate = null;
                        DateTime.TryParse(data.OrderDateFrom, out orderDate);
                        if (orderDate > DateTime.MinValue)
                        {
                            order.FromDate = orderDate;
                        }
                        order.ToDate = null;
                        DateTime.TryParse(data.OrderDateTo, out orderDate);
                        if (orderDate > DateTime.MinValue)
                        {
                            order.ToDate = orderDate;
                        }
                        // Quantities are parsed with the invariant culture, so a server value
                        // "12.5" reads as 12.5 whatever the device locale.
                        order.Liters = Convert.ToDecimal(data.OrderFuelQuantity, CultureInfo.InvariantCulture);
                        // A full-tank order is stored as -1 litres. OrderCreate and OrderEdit read
                        // any negative Liters as the full-tank flag.
                        if (data.OrderFuelFullTank == 1)
                        {
                            order.Liters = Decimal.MinusOne;
                        }
                        order.FuelType = MFData.GetFuelType(data.OrderFuelName);
                        order.Car = MFData.ActiveClient.Cars?.Where(x => x.CarName == data.OrderAutoName).FirstOrDefault();
                        order.Address = data.OrderAddress;
                        order.Comment = data.orderComment;

                        // A positive BOOSTER_ID means a booster is assigned; its phone is
                        // normalized by PhoneHelper before MFData.AddBooster registers or finds
                        // it.
                        if (data.BOOSTER_ID > 0)//Booster data present
                        {
                            var boosterPhone = PhoneHelper.ValidPhoneNumber(data.BOOSTER_PHONE);
                            var booster = MFData.AddBooster(boosterPhone.Value, (long)data.BOOSTER_ID);
                            booster.LastName = data.BOOSTER_FIO;
                            // A location is stored only when both coordinates are above zero; zero
                            // or negative values are treated as absent.
                            if (data.BOOSTER_LAT > 0.0 && data.BOOSTER_LNG > 0.0)
                            {
                                booster.Location = new GeoLocation()
                                {
                                    Latitude = (double)data.BOOSTER_LAT,
                                    Longitude = (double)data.BOOSTER_LNG,
                                };
                            }
                            DateTime bdt;
                            // The last-update time is kept only if it parses, so an earlier
                            // DateLastLocationUpdate survives a blank field.
                            DateTime.TryParse(data.BOOSTER_LAST_TIME_UPDATE, out bdt);
                            if (bdt > DateTime.MinValue)
                            {
                                booster.DateLastLocationUpdate = bdt;
                            }
                            order.Booster = booster;
                        }

                        order.Checked = true;
                        MFData.ActiveClient.AddOrder(order);
                    }
                }
            }
            else
            {
                // Uses RegData as a read: only the service ID and stored password are real values,
                // and the answer carries the profile, registration record and orders.
                resp = await ExecuteCommand(BoosterApiCommand.RegData, new string[]
                {
                    MFData.ActiveClient.ServiceID.ToString(),
                    "1",
                    "1",
                    "1",
                    "1",
                    "1",
                    "1",
                    "1",
                    "1",
                    "1",
                    MFData.ActiveClient.Pass
                });
                if (!string.IsNullOrEmpty(resp.ErrorMessage))
                {
                    return resp.ErrorMessage;
                }

                // vUser is null when the server sent an empty array, because ExecuteCommand
                // removed it; in that case the stored profile is left as it was.
                var userData = resp.vUser;
                if (userData != null)
                {
                    MFData.ActiveClient.LastName = userData.NIC_FAM;
                    MFData.ActiveClient.FirstName = userData.NIC_NAME;
                    MFData.ActiveClient.MiddleName = userData.NIC_OTCH;
                    MFData.ActiveClient.Pass = userData.NIC_USERSAPPIN;
                    MFData.ActiveClient.AllowMessages = userData.allowMessages;
                    MFData.ActiveClient.Email = userData.Email;
                }


                // Only the first registration record is used, and its car is added only when it
                // has a plate number.
                if (resp.vRegInform != null && resp.vRegInform.Count > 0 &&
                    resp.vRegInform[0].Count > 0 && resp.vRegInform[0][0] != null)
                {
                    var data = resp.vRegInform[0][0];

                    if (!string.IsNullOrEmpty(data.CarNUM))
                    {
                        var car = new Car()
                        {
                            Number = data.CarNUM,
                            Model = MFData.GetCarModel(data.markaavto),
                            Color = MFData.GetCarColor(data.CarCol),
                            FuelType = MFData.GetFuelType(data.FTYPE),
                        };
                        car.SetCarKind(data.CarKind);
                        MFData.ActiveClient.AddCar(car);
                    }
                }

                if (MFData.ActiveClient.Orders != null)
                {
                    MFData.ActiveClient.Orders.Clear();
                }

                // Rebuilds orders from the first vAuto list sorted by ID_ORDER. An entry is kept
                // only when both ID_ORDER and COSTOPL are non-zero; RefreshOrder stores COSTOPL as
                // PayedSum.
                if (resp.vAuto != null && resp.vAuto.Count > 0 &&
                    resp.vAuto[0] != null)
                {
                    var orders = resp.vAuto?[0];
                    orders = orders.OrderBy(x => x.ID_ORDER).ToList();

                    for (var i = 0; i < orders.Count; i++)
                    {
                        var data = orders[i];
                        if (data.ID_ORDER != null && data.ID_ORDER != 0)
                        {
                            if (data.COSTOPL != null && data.COSTOPL != 0)
                            {
                                var order = new Order();
                                order.ServiceId = data.ID_ORDER;
                                var car = new Car()
                                {
                                    Number = data.GOSNOMER,
                                    Model = MFData.GetCarModel(data.markaavto),
                                    Color = MFData.GetCarColor(data.clr),
                                    FuelType = MFData.GetFuelType(data.Type_top),
                                };
                                car.SetCarKind(data.CarKind);
                                MFData.ActiveClient.AddCar(car);
                                order.Car = car;
                                DateTime orderDate = DateTime.MinValue;
                                DateTime.TryParse(data.ORDERDATE, out orderDate);
                                order.OrderDate = orderDate;
                                order.Status = MFData.GetOrderStatuses().Where(x => x.Id == data.Progress).FirstOrDefault();
                                order.DeliveryDate = null;
                                // iscash is converted only when present, so a missing value keeps
                                // the Order's default.
                                if (data.iscash != null)
                                {
                                    order.IsCash = Convert.ToInt16(data.iscash);
                                }
                                DateTime.TryParse(data.DateCompletion, out orderDate);
                                if (orderDate > DateTime.MinValue)
                                {
                                    order.DeliveryDate = orderDate;
                                }
                                order.FromDate = null;
                                DateTime.TryParse(data.DateFrom, out orderDate);
                                if (orderDate > DateTime.MinValue)
                                {
                                    order.FromDate = orderDate;
                                }
                                order.ToDate = null;
                                DateTime.TryParse(data.DateTo, out orderDate);
                                if (orderDate > DateTime.MinValue)
                                {
                                    order.ToDate = orderDate;
                                }
                                order.Liters = Convert.ToDecimal(data.Amount_top, CultureInfo.InvariantCulture);
                                if (data.kFullTankBlock == 1)
                                {
                                    order.Liters = Decimal.MinusOne;
                                }
                                order.FuelType = MFData.GetFuelType(data.Type_top);
                                // The order's car is re-pointed to the first stored car with the
                                // same plate, which may be an earlier entry rather than the one
                                // just built.
                                order.Car = MFData.ActiveClient.Cars?.Where(x => x.Number == data.GOSNOMER).FirstOrDefault();
                                order.Cost = data.Cost != null ? (decimal)data.Cost : 0.0M;
                                order.Address = data.Address;
                                order.Comment = data.orderComment;
                                order.Currency = data.orderCurrency;
                                order.VolumeItem = data.orderVolumeItem;

                                // For an assigned booster only the id is known here, so AddBooster
                                // gets phone 0 and BoosterGetInfo fills name, phone and plate.
                                // That costs two extra requests per such order, and its error
                                // string is ignored.
                                if (data.NIC_ID_BOOSTER != null && data.NIC_ID_BOOSTER > 0)//Booster data present
                                {
                                    var booster = MFData.AddBooster(0, (long)data.NIC_ID_BOOSTER);
                                    await BoosterGetInfo(booster);
                                    order.Booster = booster;
                                }

                                order.Checked = true;
                                MFData.ActiveClient.AddOrder(order);
                            }
                        }
                    }
                }
            }
            // Returns SaveAppData's error string, or its empty result on success.
            return await MFData.SaveAppData();
        }

        public static List<Language> Languages
        {
            get;
            private set;
        }

        /// <summary>
        /// Loads the language list once per process. A non-empty Languages returns immediately. A
        /// parse failure is swallowed and leaves an empty list, so the next call fetches again.
        /// </summary>
        public static async Task<string> GetLanguages()
        {
            if (Languages?.Count > 0)
            {
                return null;
            }

            BoosterApiResponse resp = null;

            // GetLanguages is a raw-response command, so the JSON array is parsed here with
            // PopulateObject into the new list rather than inside ExecuteCommand.
            resp = await ExecuteCommand(BoosterApiCommand.GetLanguages, new string[] {  });
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                return resp.ErrorMessage;
            }

            Languages = new List<Language>();
            try
            {
                JsonConvert.PopulateObject(resp.response, Languages);
            }
            catch (Exception ex)
            {
            }

            return null;
        }

        public static List<CountrySetting> CountrySettings
        {
            get;
            private set;
        }

        /// <summary>
        /// Replaces CountrySettings on every call, always through the client address. A parse
        /// failure leaves an empty list and still returns null.
        /// </summary>
        public static async Task<string> GetCountrySettings(string lang)
        {
            BoosterApiResponse resp = null;

            resp = await ExecuteCommand(BoosterApiCommand.GetCountrySettings, new string[] { lang });
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                return resp.ErrorMessage;
            }

            CountrySettings = new List<CountrySetting>();
            try
            {
                JsonConvert.PopulateObject(resp.response, CountrySettings);
            }
            catch (Exception ex)
            {
            }

            return null;
        }

        /// <summary>
        /// Loads translations as a flat key-to-text dictionary. A JSON object casts to key/value
        /// pairs, and each value's ToString gives the text. An array or any other shape makes the
        /// cast null, so ToDictionary throws and the catch falls back to
        /// MFData.DefaultTranslations.
        /// </summary>
        public static async Task<string> GetTranslations(string lang)
        {
            BoosterApiResponse resp = null;

            resp = await ExecuteCommand(BoosterApiCommand.GetTranslations, new string[] { lang });
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                return resp.ErrorMessage;
            }
            try
            {
                var dict = (JsonConvert.DeserializeObject(resp.response) as IEnumerable<KeyValuePair<string, JToken>>)
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToString());

                MFData.Translations = new Translations
                {
                    Items = dict
                };
            }
            catch (Exception ex)
            {
                MFData.Translations.Items = MFData.DefaultTranslations;
            }

            return null;
        }

        public static List<BoosterCarColor> BoosterCarColors
        {
            get;
            private set;
        }

        /// <summary>
        /// Synchronizes MFData.CarColors with the server by mark and sweep, keyed on hex text. For
        /// local {#FFF, #000} and server {#000, #F00}, #000 is renamed and kept, #F00 is added and
        /// #FFF is removed. A parse error returns its message before any marking, so the local list
        /// is untouched.
        /// </summary>
        public static async Task<string> GetCarColors(string lang)
        {
            BoosterApiResponse resp = null;

            resp = await ExecuteCommand(BoosterApiCommand.GetCarColors, new string[] { lang });
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                return resp.ErrorMessage;
            }

            BoosterCarColors = new List<BoosterCarColor>();
            try
            {
                JsonConvert.PopulateObject(resp.response, BoosterCarColors);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            foreach (var item in MFData.CarColors)
            {
                item.Actual = false;
            }

            foreach (var bcc in BoosterCarColors)
            {
                var color = MFData.CarColors.FirstOrDefault(x => x.HexString == bcc.colorHex);
                if (color == null)
                {
                    color = new CarColor() { HexString = bcc.colorHex };
                    MFData.CarColors.Add(color);
                }
                color.Name = bcc.colorName;
                color.Actual = true;
            }

            // Sweeps every color the server did not mention; objects that survive keep their
            // identity, so existing car references stay valid.
            MFData.CarColors.RemoveAll(x => !x.Actual);

            return null;
        }

        public static List<BoosterOrderStatus> BoosterOrderStatuses
        {
            get;
            private set;
        }

        /// <summary>
        /// Same mark-and-sweep as GetCarColors, matching MFData.OrderStatuses by numeric Id and
        /// updating names in place.
        /// </summary>
        public static async Task<string> GetOrderStatuses(string lang)
        {
            BoosterApiResponse resp = null;

            resp = await ExecuteCommand(BoosterApiCommand.GetOrderStatuses, new string[] { lang });
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                return resp.ErrorMessage;
            }

            BoosterOrderStatuses = new List<BoosterOrderStatus>();
            try
            {
                JsonConvert.PopulateObject(resp.response, BoosterOrderStatuses);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            foreach (var item in MFData.OrderStatuses)
            {
                item.Actual = false;
            }

            foreach (var bos in BoosterOrderStatuses)
            {
                var status = MFData.OrderStatuses.FirstOrDefault(x => x.Id == bos.Value);
                if (status == null)
                {
                    status = new OrderStatus() { Id = bos.Value };
                    MFData.OrderStatuses.Add(status);
                }
                status.Name = bos.Name;
                status.Actual = true;
            }

            MFData.OrderStatuses.RemoveAll(x => !x.Actual);

            return null;
        }

        /// <summary>
        /// Re-logs the stored client when needed. It returns null without a request when there is
        /// no active client, the session is already authorized, or IsOrg is set; otherwise it calls
        /// ClientAuthUser with the saved ServiceID and password.
        /// </summary>
        public static async Task<string> AuthorizeExistUser()
        {
            if (MFData.ActiveClient == null || Authorized || IsOrg)
            {
                return null;
            }
            return await ClientAuthUser(MFData.ActiveClient.ServiceID, MFData.ActiveClient.Pass);
        }

        /// <summary>
        /// Fetches prices for the current position and rebuilds MFData.FuelTypes. The steps are:
        /// skip a near-zero position, authorize, send the coordinates, reset every local fuel type,
        /// fetch FuelList, then update under the lock. Returns true only when the whole chain
        /// succeeds.
        /// </summary>
        public static async Task<bool> RefreshFuelList(double latitude, double longitude)
        {
            // A position within 0.5 degrees of 0,0 on both axes is taken as no fix; for example
            // (0.3, -0.2) returns false before any request.
            if (Math.Abs(latitude) < 0.5 && Math.Abs(longitude) < 0.5)
            {
                return false;
            }
            if (!Authorized)
            {
                var err = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(err))
                {
                    return false;
                }
            }

            BoosterApiResponse resp = null;

            // Numbers are formatted with the device culture and any comma is turned into a dot, so
            // "55,75" in a comma-decimal locale is sent as "55.75".
            resp = await ExecuteCommand(BoosterApiCommand.SetClientCoordinates, new string[]
            {
                latitude.ToString().Replace(",", "."),
                longitude.ToString().Replace(",", ".")
            });
            if (!resp.Result)
            {
                return false;
            }

            // Every fuel type is cleared to defaults before the fetch. If FuelList then fails, the
            // types stay reset but are not removed, because the sweep runs only on success.
            foreach (var item in MFData.FuelTypes)
            {
                item.Actual = false;
                item.Price = default(decimal);
                item.ServiceFee = default(decimal);
                item.ServiceId = 0;
                item.MinQuantity = FuelType.MIN_QUANTITY;
                item.MaxQuantity = FuelType.MAX_QUANTITY;
                item.DiscountByTime.Clear();
            }

            resp = await ExecuteCommand(BoosterApiCommand.FuelList, new string[] { });
            // The update time is stamped even when FuelList fails.
            MFData.LastFuelTypeUpdate = DateTime.Now;
            if (!resp.Result)
            {
                return false;
            }

            lock (lockObject)
            {
                // discountrate is parsed invariantly and later cast to int, which truncates toward
                // zero: 7.9 becomes 7.
                var discount = Convert.ToDecimal(resp.discountrate, CultureInfo.InvariantCulture);
                if (resp.FUEL?[0] != null)
                {
                    foreach (var data in resp.FUEL[0])
                    {
                        // Entries without a service fuel type are skipped, and will be swept below
                        // if nothing else marks a local type with the same name.
                        if (data.FuelType == null)
                            continue;
                        // Fuel types are matched by name. An unknown one gets the next id above
                        // the current maximum, so with ids 1, 2 and 5 it gets 6.
                        var found = MFData.FuelTypes.Where(x => x.Name == data.FuelName).FirstOrDefault();
                        if (found == null)
                        {
                            if (data.FuelType != null)
                            {
                                found = new FuelType() { Id = MFData.FuelTypes.Max(x => x.Id) + 1 };
                                MFData.FuelTypes.Add(found);
                            }
                        }
                        found.ServiceId = (int)data.FuelType;
                        found.Name = data.FuelName;
                        found.Price = Convert.ToDecimal(data.FuelCost, CultureInfo.InvariantCulture);
                        found.ServiceFee = Convert.ToDecimal(data.Dostavka, CultureInfo.InvariantCulture);
                        found.FullTankCost = Convert.ToDecimal(data.FULLTANK, CultureInfo.InvariantCulture);
                        // A zero or negative minimum or maximum from the server falls back to the
                        // FuelType defaults.
                        found.MinQuantity = Convert.ToDecimal(data.minQuantity, CultureInfo.InvariantCulture);
                        if (found.MinQuantity <= 0)
                        {
                            found.MinQuantity = FuelType.MIN_QUANTITY;
                        }
                        found.MaxQuantity = Convert.ToDecimal(data.maxQuantity, CultureInfo.InvariantCulture);
                        if (found.MaxQuantity <= 0)
                        {
                            found.MaxQuantity = FuelType.MAX_QUANTITY;
                        }

                        // Each time-based discount window is parsed with TimeSpan.TryParse, so
                        // "08:30" becomes 8 h 30 min; an unparsable bound stays at TimeSpan zero.
                        if (data.DiscountByTime?.Count > 0)
                        {
                            foreach (var dbt in data.DiscountByTime)
                            {
                                var ds = new FuelTypeDiscountByTime();
                                if (TimeSpan.TryParse(dbt.TimeFrom, out var ts))
                                {
                                    ds.TimeFrom = ts;
                                }
                                if (TimeSpan.TryParse(dbt.TimeTo, out var ts1))
                                {
                                    ds.TimeTo = ts1;
                                }

                                ds.DiscountInMoney = dbt.DiscountInMoney;
                                ds.DiscountInPercent = dbt.DiscountInPercent;
                                ds.PromoAllowed = dbt.PromoAllowed == 1;
                                ds.ConsiderTime = dbt.ConsiderTime == 1;

                                found.DiscountByTime.Add(ds);
                            }
                        }

                        // Written on every fuel entry with the same value, so the client discount
                        // ends up as the truncated rate whenever at least one entry was processed.
                        if (MFData.ActiveClient != null)
                            MFData.ActiveClient.Discount = (int)discount;

                        found.DateActual = DateTime.Now;
                        found.Actual = true;
                    }
                }

                // Currency and volume labels fall back to fixed literals when the response omits
                // them.
                MFData.FuelCurrency = resp.Currency ?? "руб.";
                MFData.FuelVolumeItem = resp.VolumeItem ?? "л.";

                // Removes types the server no longer lists, then persists the result through
                // MFData.SaveFuelTypes while still holding the lock.
                MFData.FuelTypes.RemoveAll(x => !x.Actual);

                MFData.SaveFuelTypes();
            }

            return true;
        }

        /// <summary>
        /// Refreshes every stored order with the two-step OrderGetInfo and OrderGetInfoResp
        /// exchange, then saves. The returned flag comes from SaveAppData returning no error.
        /// </summary>
        public static async Task<bool> RefreshOrders()
        {
            if (!Authorized)
            {
                var err = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(err))
                {
                    return false;
                }
            }

            // With no stored orders there is nothing to refresh and nothing is saved.
            if (MFData.ActiveClient.Orders == null || MFData.ActiveClient.Orders.Count == 0)
            {
                return true;
            }

            var ret = true;
            // Iterates over a copy, so the client's list can change during the awaits inside the
            // loop without breaking the enumeration.
            var orderList = MFData.ActiveClient.Orders.ToList();
            foreach (var order in orderList)
            {
                BoosterApiResponse resp = null;
                resp = await ExecuteCommand(BoosterApiCommand.OrderGetInfo, new string[] {
                        order.ServiceId.ToString()
                        });
                ret = ret && resp.Result;
                if (resp.Result)
                {
                    resp = await ExecuteCommand(BoosterApiCommand.OrderGetInfoResp, new string[] {
                        order.ServiceId.ToString()
                        });
                    ret = ret && resp.Result;

                    // Only the first record of the first list is read, and an order is updated in
                    // place only when both steps succeeded.
                    if (resp.Result && resp.ORDERs?.Count > 0 &&
                        resp.ORDERs[0].Count > 0 &&resp.ORDERs?[0]?[0] != null)
                    {
                        DateTime orderDate = DateTime.MinValue;
                        var data = resp.ORDERs[0][0];

                        DateTime.TryParse(data.ORDERDATE, out orderDate);
                        order.OrderDate = orderDate;
                        order.Status = MFData.GetOrderStatuses().Where(x => x.Id == data.Progress).FirstOrDefault();
                        order.DeliveryDate = null;
                        DateTime.TryParse(data.DateCompletion, out orderDate);
                        if (orderDate > DateTime.MinValue)
                        {
                            order.DeliveryDate = orderDate;
                        }
                        order.FromDate = null;
                        DateTime.TryParse(data.DateFrom, out orderDate);
                        if (orderDate > DateTime.MinValue)
                        {
                            order.FromDate = orderDate;
                        }
                        order.ToDate = null;
                        DateTime.TryParse(data.DateTo, out orderDate);
                        if (orderDate > DateTime.MinValue)
                        {
                            order.ToDate = orderDate;
                        }
                        order.Liters = Convert.ToDecimal(data.Amount_top, CultureInfo.InvariantCulture);
                        if (data.kFullTankBlock == 1)
                        {
                            order.Liters = Decimal.MinusOne;
                        }
                        order.FuelType = MFData.GetFuelType(data.Type_top);
                        order.Car = MFData.ActiveClient.Cars?.Where(x => x.Number == data.GOSNOMER).FirstOrDefault();
                        order.Cost = data.Cost != null ? (decimal)data.Cost : 0.0M;
                        order.Address = data.Address;
                        order.Comment = data.orderComment;
                        order.Currency = data.orderCurrency;
                        order.VolumeItem = data.orderVolumeItem;
                        // A local display number is assigned only once, the first time the order
                        // has none.
                        if (order.Number == 0)
                        {
                            order.Number = MFData.ActiveClient.GetNextOrderNumber();
                        }
                        if (data.iscash != null)
                        {
                            order.IsCash = Convert.ToInt16(data.iscash);
                        }
                        order.BoosterFio = data.BOOSTER_FIO;
                        order.BoosterPhone = data.BOOSTER_PHONE;
                        order.BoosterLattitude = (double)data.BOOSTER_LAT;
                        order.BoosterLongitude = (double)data.BOOSTER_LNG;
                        order.BoosterArriveTime = null;
                        // Arrival is the last booster update plus BOOSTER_TIME_ARRIVAL seconds;
                        // for an update at 12:00:00 and 600 seconds it is 12:10:00. It stays null
                        // if either value is missing or the time does not parse.
                        if (data.BOOSTER_TIME_ARRIVAL > 0)
                        {
                            DateTime.TryParse(data.BOOSTER_LAST_TIME_UPDATE, out orderDate);
                            if (orderDate > DateTime.MinValue)
                            {
                                order.BoosterArriveTime = orderDate.AddSeconds((int)data.BOOSTER_TIME_ARRIVAL);
                            }
                        }

                        // The booster profile is fetched only when the order carries no booster
                        // name, which saves two requests for orders that already include it.
                        if (data.NIC_ID_BOOSTER != null && data.NIC_ID_BOOSTER > 0 && string.IsNullOrEmpty(order.BoosterFio))
                        {
                            var booster = MFData.AddBooster(0, (long)data.NIC_ID_BOOSTER);
                            await BoosterGetInfo(booster);
                            order.Booster = booster;
                        }
                    }
                }
            }
            var saveErr = await MFData.SaveAppData();
            return string.IsNullOrEmpty(saveErr);
        }

        /// <summary>
        /// Refreshes a single order through the same two-step exchange, additionally recording
        /// PayedSum. It returns false for a null or zero ServiceId, a failed authorization, a
        /// failed step or an empty record. It does not call SaveAppData.
        /// </summary>
        public static async Task<bool> RefreshOrder(Order order)
        {
            if (order?.ServiceId == null || order.ServiceId == 0)
            {
                return false;
            }
            if (!Authorized)
            {
                var err = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(err))
                {
                    return false;
                }
            }

            BoosterApiResponse resp = null;

            resp = await ExecuteCommand(BoosterApiCommand.OrderGetInfo, new string[] {
                        order.ServiceId.ToString()
                        });
            if (!resp.Result)
            {
                return false;
            }

            resp = await ExecuteCommand(BoosterApiCommand.OrderGetInfoResp, new string[] {
                        order.ServiceId.ToString()
                        });
            if (!resp.Result)
            {
                return false;
            }

            if (resp.Result && resp.ORDERs?.Count > 0 &&
                        resp.ORDERs[0].Count > 0 && resp.ORDERs?[0]?[0] != null)
            {
                DateTime orderDate = DateTime.MinValue;
                var data = resp.ORDERs[0][0];

                DateTime.TryParse(data.ORDERDATE, out orderDate);
                order.OrderDate = orderDate;
                order.Status = MFData.GetOrderStatuses().Where(x => x.Id == data.Progress).FirstOrDefault();
                order.DeliveryDate = null;
                DateTime.TryParse(data.DateCompletion, out orderDate);
                if (orderDate > DateTime.MinValue)
                {
                    order.DeliveryDate = orderDate;
                }
                order.FromDate = null;
                DateTime.TryParse(data.DateFrom, out orderDate);
                if (orderDate > DateTime.MinValue)
                {
                    order.FromDate = orderDate;
                }
                order.ToDate = null;
                DateTime.TryParse(data.DateTo, out orderDate);
                if (orderDate > DateTime.MinValue)
                {
                    order.ToDate = orderDate;
                }
                order.Liters = Convert.ToDecimal(data.Amount_top, CultureInfo.InvariantCulture);
                if (data.kFullTankBlock == 1)
                {
                    order.Liters = Decimal.MinusOne;
                }
                order.FuelType = MFData.GetFuelType(data.Type_top);
                order.Car = MFData.ActiveClient.Cars?.Where(x => x.Number == data.GOSNOMER).FirstOrDefault();
                order.Cost = data.Cost != null ? (decimal)data.Cost : 0.0M;
                order.PayedSum = data.COSTOPL != null ? (decimal)data.COSTOPL : 0.0M;
                order.Address = data.Address;
                order.Comment = data.orderComment;
                if (order.Number == 0)
                {
                    order.Number = MFData.ActiveClient.GetNextOrderNumber();
                }

                // Unlike RefreshOrders, the booster profile is fetched whenever a booster id is
                // present.
                if (data.NIC_ID_BOOSTER != null && data.NIC_ID_BOOSTER > 0)
                {
                    var booster = MFData.AddBooster(0, (long)data.NIC_ID_BOOSTER);
                    await BoosterGetInfo(booster);
                    order.Booster = booster;
                }

                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Creates an order on the server and fills in ServiceId, the local Number and the payment
        /// URL. Org clients use ClientOrgCreateOrder and are judged by resp.Error; other clients
        /// send the full OrderCreate record and are judged by ErrorMessage. Success returns an
        /// empty string, not null.
        /// </summary>
        public static async Task<string> OrderCreate(Order order)
        {
            if (!Authorized && !IsOrg)
            {
                var err = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(err))
                {
                    return err;
                }
            }

            BoosterApiResponse resp = null;

            if (IsOrg)
            {
                // Full tank travels as litres "0" plus flag "1". Liters of -1 sends "0" and "1";
                // 12.5 sends "12.5" and "0". Missing dates are the literal "null", others use
                // "yyyy-MM-dd HH:mm".
                resp = await ExecuteCommand(BoosterApiCommand.ClientOrgCreateOrder, new string[] {
                    order.Address,
                    order.Liters <= 0 ? "0" : order.Liters.ToString().Replace(",", "."),
                    !order.FromDate.HasValue ? "null" : order.FromDate.Value.ToString("yyyy-MM-dd HH:mm"),
                    !order.ToDate.HasValue ? "null" : order.ToDate.Value.ToString("yyyy-MM-dd HH:mm"),
                    order.Liters < 0 ? "1" : "0",
                    order.Latitude.ToString().Replace(",", "."),
                    order.Longitude.ToString().Replace(",", "."),
                    order.Comment
                });
                if (!string.IsNullOrEmpty(resp.Error))
                {
                    return resp.Error;
                }
            }
            else
            {
                // The client record sends longitude before latitude, while the org record sends
                // latitude first; each order must match its format string. A missing "Additional
                // info" is replaced by a fixed literal.
                resp = await ExecuteCommand(BoosterApiCommand.OrderCreate, new string[] {
                MFData.ActiveClient.ServiceID.ToString(),
                MFData.ActiveClient.LastName,
                MFData.ActiveClient.FirstName,
                order.Address,
                order.Liters <= 0 ? "0": order.Liters.ToString().Replace(",", "."),
                    order.Cost.ToString().Replace(",", "."),
                    order.Car?.ModelFullName,
                    order.Car?.Color?.HexString,
                    order.FuelType?.ServiceId.ToString(),
                    order.Car?.Number,
                    !order.FromDate.HasValue ? "null" : order.FromDate.Value.ToString("yyyy-MM-dd HH:mm"),
                    !order.ToDate.HasValue ? "null" : order.ToDate.Value.ToString("yyyy-MM-dd HH:mm"),
                string.IsNullOrEmpty(order.AdditionalInfo) ? "Нет" : order.AdditionalInfo,
                order.Liters < 0 ? "1" : "0",
                    order.MessageBefore15Min.ToString(),
                    order.CallBefore10Min.ToString(),
                    false.ToString(),
                    order.Longitude.ToString().Replace(",", "."),
                    order.Latitude.ToString().Replace(",", "."),
                    order.PromoCode,
                    order.IsCash.ToString(),
                    order.FuelCostByLiter.ToString().Replace(",", "."),
                    order.Comment,
                    (order.Car?.CarKind + 1).ToString()
                });
                if (!string.IsNullOrEmpty(resp.ErrorMessage))
                {
                    return resp.ErrorMessage;
                }
            }

            // ServiceId and a local Number are assigned even when OrderID is 0, and that case is
            // reported as the empty-order-id error.
            order.ServiceId = resp.OrderID;
            order.Number = MFData.ActiveClient.GetNextOrderNumber();
            order.PaymentURL = resp.sURL;

            return resp.OrderID == 0 ? "system-emptyorderid-error".Translate() : string.Empty;
        }


        /// <summary>
        /// Sends the edited order. Unlike OrderCreate, the full-tank flag goes as bool text ("True"
        /// or "False"), and the reminder settings come from the active client rather than the
        /// order. callMeNow defaults to false.
        /// </summary>
        public static async Task<string> OrderEdit(Order order, bool callMeNow = false)
        {
            if (!Authorized)
            {
                var err = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(err))
                {
                    return err;
                }
            }

            var resp = await ExecuteCommand(BoosterApiCommand.OrderEdit, new string[] {
                MFData.ActiveClient.ServiceID.ToString(),
                    order.ServiceId.ToString(),
                    MFData.ActiveClient.LastName,
                    MFData.ActiveClient.FirstName,
                    order.Address,
                    order.Cost.ToString().Replace(",", "."),
                    order.Car?.ModelFullName,
                    order.Car?.Color?.HexString,
                    order.FuelType?.ServiceId.ToString(),
                    order.Liters < 0 ? "0" : order.Liters.ToString().Replace(",", "."),
                    order.Car?.Number,
                    "1",
                    "1",
                    "1",
                    !order.FromDate.HasValue ? "null" : order.FromDate.Value.ToString("yyyy-MM-dd HH:mm"),
                    !order.ToDate.HasValue ? "null" : order.ToDate.Value.ToString("yyyy-MM-dd HH:mm"),
                    string.IsNullOrEmpty(order.AdditionalInfo) ? "Нет" : order.AdditionalInfo,
                    (order.Liters < 0).ToString(),
                    MFData.ActiveClient.SendMessageBefore15Min.ToString(),
                    MFData.ActiveClient.CallBefore10Min.ToString(),
                    callMeNow.ToString(),
                    order.Longitude.ToString().Replace(",", "."),
                    order.Latitude.ToString().Replace(",", ".")
                });
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                return resp.ErrorMessage;
            }

            return null;
        }

        /// <summary>
        /// Reports the payment identifier, amount, status and any error text for an order,
        /// returning ErrorMessage, which is null on success.
        /// </summary>
        public static async Task<string> OrderSetYKPayment(Order order, string error)
        {
            if (!Authorized)
            {
                var err = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(err))
                {
                    return err;
                }
            }
            var resp = await ExecuteCommand(BoosterApiCommand.OrderSetYKPayment, new string[] {
                    order.ServiceId.ToString(),
                    order.YKIdentifier,
                    order.Cost.ToString().Replace(",", "."),
                    order.YKStatus,
                    error
                });
            return resp.ErrorMessage;
        }

        /// <summary>
        /// Cancels an order. Org clients send one command and check Error. Other clients send
        /// OrderReject with the reason, then OrderRejectResp, and stop at the first ErrorMessage.
        /// On success the local status becomes the status with Id 2 and the data is saved.
        /// </summary>
        public static async Task<string> OrderReject(Order order)
        {
            if (!Authorized && !IsOrg)
            {
                var err = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(err))
                {
                    return err;
                }
            }

            BoosterApiResponse resp = null;

            if (IsOrg)
            {
                resp = await ExecuteCommand(BoosterApiCommand.ClientOrgRejectOrder, new string[] { order.ServiceId.ToString() });
                if (!string.IsNullOrEmpty(resp.Error))
                {
                    return resp.Error;
                }

                order.Status = MFData.GetOrderStatuses().FirstOrDefault(x => x.Id == 2);
            }
            else
            {
                resp = await ExecuteCommand(BoosterApiCommand.OrderReject, new string[] {
                    MFData.ActiveClient.ServiceID.ToString(),
                    order.ServiceId.ToString(),
                    order.RejectReason
                });

                if (!string.IsNullOrEmpty(resp.ErrorMessage))
                {
                    return resp.ErrorMessage;
                }

                resp = await ExecuteCommand(BoosterApiCommand.OrderRejectResp, new string[] {
                    MFData.ActiveClient.ServiceID.ToString(),
                    order.ServiceId.ToString()
                });

                if (!string.IsNullOrEmpty(resp.ErrorMessage))
                {
                    return resp.ErrorMessage;
                }

                order.Status = MFData.GetOrderStatuses().FirstOrDefault(x => x.Id == 2);
            }


            return await MFData.SaveAppData();
        }

        /// <summary>
        /// Forwards a payment gateway result to the backend. On a positive answer it stores tdsURL
        /// and extracts everything after "TermUrl=" into POTTermUrl. For
        /// "a=1&amp;TermUrl=xyz&amp;MD=2" that gives "xyz&amp;MD=2", since the tail is not cut at
        /// the next '&amp;'.
        /// </summary>
        public static async Task<string> SendPayResponse(Order order, PayOnlineResponse response)
        {
            if (!Authorized)
            {
                var err = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(err))
                {
                    return err;
                }
            }

            var resp = await ExecuteCommand(BoosterApiCommand.SendPayResponse, new string[] {
                order.ServiceId.ToString(),
                response.Result,
                response.Code.ToString(),
                response.Status,
                response.ErrorCode.ToString(),
                response.PaReq,
                response.ASCUrl,
                response.PD,
                response.Id.ToString()
            });

            if (resp.Result)
            {
                order.TDSUrl = resp.tdsURL;
                var termUrlIdx = -1;
                if (!string.IsNullOrEmpty(resp.tdsURL))
                {
                    termUrlIdx = resp.tdsURL.IndexOf("TermUrl=", StringComparison.Ordinal);
                }
                if (termUrlIdx >= 0)
                {
                    order.POTTermUrl = resp.tdsURL.Substring(termUrlIdx).Replace("TermUrl=", string.Empty);
                }
            }

            return resp.ErrorMessage;
        }

        /// <summary>
        /// Sends a rebill transaction id with the order's id and cost; the cost uses a dot as
        /// decimal separator regardless of locale.
        /// </summary>
        public static async Task<string> SendRebillTransactionParams(Order order, long transactionId)
        {
            if (!Authorized)
            {
                var err = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(err))
                {
                    return err;
                }
            }

            var resp = await ExecuteCommand(BoosterApiCommand.SendRebillTransactionParams, new string[] {
                transactionId.ToString(),
                order.ServiceId.ToString(),
                order.Cost.ToString().Replace(",", ".")
            });

            return resp.ErrorMessage;
        }

        /// <summary>
        /// Uploads the client push token, but only when one is set and has changed since start-up.
        /// </summary>
        public static async Task<string> SendPushToken(long serviceId)
        {
            if (string.IsNullOrEmpty(fcmToken) || !fcmTokenChanged)
            {
                return null;
            }


            if (!Authorized)
            {
                var err = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(err))
                {
                    return err;
                }
            }

            var resp = await ExecuteCommand(BoosterApiCommand.SendPushToken, new string[] { serviceId.ToString(), fcmToken });

            return resp.ErrorMessage;
        }

        /// <summary>
        /// Fills a booster's name, phone and plate in two steps: OrderGetBoosterInfo with the id,
        /// then the parameterless OrderGetBoosterInfoResp. It returns null without a request for a
        /// missing or zero id, and leaves fields unchanged when the answer has no record.
        /// </summary>
        public static async Task<string> BoosterGetInfo(Booster booster)
        {
            if (booster == null || booster.ServiceID == null || booster.ServiceID == 0)
            {
                return null;
            }
            BoosterApiResponse resp = null;

            resp = await ExecuteCommand(BoosterApiCommand.OrderGetBoosterInfo, new string[] { booster.ServiceID.ToString() });
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                return resp.ErrorMessage;
            }

            resp = await ExecuteCommand(BoosterApiCommand.OrderGetBoosterInfoResp, new string[] { });
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                return resp.ErrorMessage;
            }

            if (resp.sBooster != null && resp.sBooster.Count > 0 &&
                resp.sBooster[0].Count > 0 && resp.sBooster[0][0] != null)
            {
                var data = resp.sBooster[0][0];
                booster.LastName = data.vFIO;
                // The phone is reduced to digits by PhoneHelper before being stored as a number.
                booster.PhoneNumber = Convert.ToInt64(PhoneHelper.DigitsPhoneNumber(data.vPHONE));
                booster.CarNumber = data.vGOSNOMER;
            }

            return null;
        }

        /// <summary>
        /// Asks the server to restore the active client's password; no authorization is attempted
        /// first.
        /// </summary>
        public static async Task<string> RestorePassword()
        {
            BoosterApiResponse resp = null;

            resp = await ExecuteCommand(BoosterApiCommand.RestorePassword, new string[] { MFData.ActiveClient.ServiceID.ToString() });
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                return resp.ErrorMessage;
            }

            return null;
        }

        /// <summary>
        /// Verifies a password and marks the session authorized. Org clients log in with their car
        /// number, the password and the app language, then store the returned user id and a car
        /// built from the answer, and save. Other clients send ChangePass with the same password in
        /// both new-password slots.
        /// </summary>
        public static async Task<string> CheckPassword(string pass)
        {
            string err = null;
            if (!IsOrg && !Authorized)
            {
                err = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(err))
                {
                    return err;
                }
            }
            BoosterApiResponse resp = null;
            if (IsOrg)
            {
                resp = await ExecuteCommand(BoosterApiCommand.ClientOrgAuth, 
                    new string[] { MFData.ActiveClient.CarNumber, pass, MFData.CurrentAppLang });
                if (!string.IsNullOrEmpty(resp?.Error))
                {
                    return resp.Error;
                }

                MFData.ActiveClient.ServiceID = resp.UserId;

                var car = new Car()
                {
                    CarKind = 0,
                    Number = MFData.ActiveClient.CarNumber,
                    CarName = resp.UserAutoName,
                    FuelType = MFData.GetFuelType(resp.UserFuel),
                };

                MFData.ActiveClient.AddCar(car);

                err = await MFData.SaveAppData();
                if (!string.IsNullOrEmpty(err))
                {
                    return err;
                }
            }
            else
            {
                resp = await ExecuteCommand(BoosterApiCommand.ChangePass,
                    new string[] { MFData.ActiveClient.ServiceID.ToString(), pass, pass });
                if (!string.IsNullOrEmpty(resp?.ErrorMessage))
                {
                    return resp.ErrorMessage;
                }
            }
            Authorized = true;

            return null;
        }

        /// <summary>
        /// Logs a booster in by phone and password. IsOrg is set before the request, so the login
        /// itself goes to the org or non-org booster address. Both the rights value and the booster
        /// id must be present, or the credentials error is returned. The booster is registered
        /// locally and app data saved.
        /// </summary>
        public static async Task<string> BoosterAuthorize(long phone, string pass, bool isOrg = false)
        {
            IsOrg = isOrg;
            BoosterApiResponse resp = null;

            resp = await ExecuteCommand(BoosterApiCommand.BoosterAuthReq, new string[] {
                PhoneHelper.ServicePhoneNumber(phone),
                pass
            });
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                return resp.ErrorMessage;
            }
            if (!resp.right.HasValue || !resp.NIC_ID_BOOSTER.HasValue)
            {
                return "auth-incorrectcredentials".Translate();
            }

            MFData.AddBooster(phone, (long)resp.NIC_ID_BOOSTER);
            var err = await MFData.SaveAppData();
            return err;
        }

        /// <summary>
        /// Rebuilds MFData.FreeOrders from one response, clearing the list under the lock first.
        /// The two record shapes depend on IsOrg. Nothing is added unless Result is true and the
        /// first list has a first record.
        /// </summary>
        public static async Task<string> GetFreeOrders()
        {
            BoosterApiResponse resp = null;

            resp = await ExecuteCommand(BoosterApiCommand.BoosterGetFreeOrders, new string[] { });
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                return resp.ErrorMessage;
            }
            lock (lockObject)
            {
                MFData.FreeOrders.Clear();
                if (resp.Result && resp.vODERS != null && resp.vODERS.Count > 0 &&
                    resp.vODERS[0].Count > 0 && resp.vODERS?[0]?[0] != null)
                {
                    foreach (var data in resp.vODERS[0])
                    {
                        if (!IsOrg)
                        {
                            // Outside org mode an entry counts only with a non-zero order id, a
                            // non-zero client id and no booster assigned; entries repeating an id
                            // already added are skipped.
                            if (data.ID_ORDER != null && data.ID_ORDER != 0 && data.FK_NIC_ID != null && data.FK_NIC_ID != 0 && (data.NIC_ID_BOOSTER == null || data.NIC_ID_BOOSTER <= 0))
                            {
                                if (MFData.FreeOrders.Where(x => x.ServiceId == data.ID_ORDER).Count() == 0)
                                {
                                    DateTime orderDate = DateTime.MinValue;
                                    var freeOrder = new Order();
                                    MFData.FreeOrders.Add(freeOrder);
                                    freeOrder.ServiceId = data.ID_ORDER;
                                    freeOrder.Address = data.Address;
                                    freeOrder.Comment = data.orderComment;
                                    freeOrder.Currency = data.orderCurrency;
                                    freeOrder.VolumeItem = data.orderVolumeItem;
                                    freeOrder.Liters = data.Amount_top ?? 0.0M;
                                    if (data.kFullTankBlock == 1)
                                    {
                                        freeOrder.Liters = Decimal.MinusOne;
                                    }
                                    // The full-tank litre cap is kept separately, so a full-tank
                                    // order still carries the maximum quantity.
                                    freeOrder.MaxLitersForFullTank = data.vTOTALLITRS ?? 0.0M;
                                    freeOrder.FuelType = MFData.GetFuelType(data.Type_top);
                                    freeOrder.Cost = data.Cost != null ? (decimal)data.Cost : 0.0M;
                                    DateTime.TryParse(data.ORDERDATE, out orderDate);
                                    freeOrder.OrderDate = orderDate;
                                    freeOrder.Status = MFData.OrderStatuses.Where(x => x.Id == data.Progress).FirstOrDefault();
                                    freeOrder.DeliveryDate = null;
                                    DateTime.TryParse(data.DateCompletion, out orderDate);
                                    if (orderDate > DateTime.MinValue)
                                    {
                                        freeOrder.DeliveryDate = orderDate;
                                    }
                                    freeOrder.FromDate = null;
                                    DateTime.TryParse(data.DateFrom, out orderDate);
                                    if (orderDate > DateTime.MinValue)
                                    {
                                        freeOrder.FromDate = orderDate;
                                    }
                                    freeOrder.ToDate = null;
                                    DateTime.TryParse(data.DateTo, out orderDate);
                                    if (orderDate > DateTime.MinValue)
                                    {
                                        freeOrder.ToDate = orderDate;
                                    }

                                    var phone = Convert.ToInt64(PhoneHelper.ValidPhoneNumber(data.PHONE));
                                    // The client is looked up or added by phone and id with a
                                    // fixed "en" language. The order's coordinates, car and cash
                                    // flag are filled only when AddClient returns a client.
                                    freeOrder.Client = MFData.AddClient(phone, (long)data.FK_NIC_ID, "en");
                                    if (freeOrder.Client != null)
                                    {
                                        freeOrder.Client.FirstName = data.NAME;
                                        freeOrder.Client.LastName = data.FAM;
                                        freeOrder.Latitude = Convert.ToDouble(data.sLatitude, CultureInfo.InvariantCulture);
                                        freeOrder.Longitude = Convert.ToDouble(data.vLongitude, CultureInfo.InvariantCulture);
                                        // Cars are shared through MFData.AllCars by plate, so two
                                        // orders for the same plate reuse one Car, and the last
                                        // order processed sets its color and model.
                                        freeOrder.Car = MFData.AllCars.Where(x => x.Number == data.GOSNOMER).FirstOrDefault();
                                        if (freeOrder.Car == null)
                                        {
                                            freeOrder.Car = new Car()
                                            {
                                                Number = data.GOSNOMER
                                            };
                                            MFData.AllCars.Add(freeOrder.Car);
                                        }
                                        freeOrder.Car.Color = MFData.CarColors.Where(x => x.HexString == data.clr).FirstOrDefault();
                                        freeOrder.Car.CarColorHex = data.clr;
                                        // Color.FromHex turns the server's hex text into a
                                        // Xamarin.Forms color; the raw hex is kept in CarColorHex
                                        // too.
                                        freeOrder.Car.CarColor = Color.FromHex(data.clr);
                                        freeOrder.Car.Model = MFData.GetCarModel(data.markaavto);
                                        freeOrder.Car.CarName = data.markaavto;
                                        freeOrder.Car.SetCarKind(data.CarKind);
                                        freeOrder.Checked = true;
                                        // A malformed cash flag is ignored and the order keeps its
                                        // default.
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(data.iscash))
                                            {
                                                freeOrder.IsCash = Convert.ToInt16(data.iscash);
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Org records carry their own field names and need only a non-zero
                            // OrderID.
                            if (data.OrderID != null && data.OrderID != 0)
                            {
                                if (MFData.FreeOrders.Where(x => x.ServiceId == data.OrderID).FirstOrDefault() == null)
                                {
                                    DateTime orderDate = DateTime.MinValue;
                                    var freeOrder = new Order();
                                    MFData.FreeOrders.Add(freeOrder);
                                    freeOrder.ServiceId = data.OrderID;
                                    freeOrder.Address = data.OrderAddress;
                                    freeOrder.Comment = data.orderComment;
                                    freeOrder.Liters = data.OrderCarLiters ?? 0.0M;
                                    if (data.OrderCarFullTank == 1)
                                    {
                                        freeOrder.Liters = Decimal.MinusOne;
                                    }
                                    freeOrder.FuelType = MFData.GetFuelType(data.CarFuelType);
                                    freeOrder.Status = MFData.OrderStatuses.Where(x => x.Id == data.OrderStatus).FirstOrDefault();
                                    DateTime.TryParse(data.OrderDateCompletion, out orderDate);
                                    if (orderDate > DateTime.MinValue)
                                    {
                                        freeOrder.DeliveryDate = orderDate;
                                    }
                                    freeOrder.FromDate = null;
                                    DateTime.TryParse(data.OrderDateFrom, out orderDate);
                                    if (orderDate > DateTime.MinValue)
                                    {
                                        freeOrder.FromDate = orderDate;
                                    }
                                    freeOrder.ToDate = null;
                                    DateTime.TryParse(data.OrderDateTo, out orderDate);
                                    if (orderDate > DateTime.MinValue)
                                    {
                                        freeOrder.ToDate = orderDate;
                                    }
                                    var phone = Convert.ToInt64(PhoneHelper.ValidPhoneNumber(data.ClientPhone));
                                    freeOrder.Client = MFData.AddClient(phone, (long)data.ClientID, "en", true);
                                    if (freeOrder.Client != null)
                                    {
                                        freeOrder.Client.OrgName = data.ClientName;
                                        freeOrder.Client.OrgContactName = data.ClientContactName;
                                        freeOrder.Latitude = Convert.ToDouble(data.OrderPosY, CultureInfo.InvariantCulture);
                                        freeOrder.Longitude = Convert.ToDouble(data.OrderPosX, CultureInfo.InvariantCulture);

                                        string name = null, number = null;
                                        // CarName holds "name,number". "Sedan,A123" gives name
                                        // "Sedan" and number "A123"; without a comma the number
                                        // stays null, and a space after the comma stays in the
                                        // number.
                                        if (!string.IsNullOrWhiteSpace(data.CarName))
                                        {
                                            var nameAndNumber = data.CarName.Split(',');
                                            if (nameAndNumber != null && nameAndNumber.Length > 0)
                                            {
                                                name = nameAndNumber[0];
                                                if (nameAndNumber.Length > 1)
                                                {
                                                    number = nameAndNumber[1];
                                                }
                                            }
                                        }
                                        freeOrder.Car = MFData.AllCars.Where(x => x.Number == number).FirstOrDefault();
                                        if (freeOrder.Car == null)
                                        {
                                            freeOrder.Car = new Car()
                                            {
                                                Number = number
                                            };
                                            MFData.AllCars.Add(freeOrder.Car);
                                        }
                                        // Org records carry no color, so the car is drawn
                                        // transparent.
                                        freeOrder.Car.CarColor = Color.Transparent;
                                        freeOrder.Car.Model = MFData.GetCarModel(name);
                                        freeOrder.Car.CarName = name;
                                        freeOrder.Car.SetCarKind(data.CarKind);
                                        freeOrder.Checked = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds MFData.BoosterOrders for the active booster's phone. The list is cleared first,
        /// so the lookup below only catches repeated ids within this response; a later duplicate
        /// overwrites the fields of the earlier order.
        /// </summary>
        public static async Task<string> GetBoosterOrders()
        {
            BoosterApiResponse resp = null;

            resp = await ExecuteCommand(BoosterApiCommand.BoosterOrdersReq, new string[] { MFData.ActiveBooster.ServicePhoneNumber });
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                return resp.ErrorMessage;
            }
            MFData.BoosterOrders.Clear();
            if (resp.Result && resp.ReqOrder != null && resp.ReqOrder.Count > 0 && 
                resp.ReqOrder[0].Count > 0 && resp.ReqOrder[0][0] != null)
            {
                foreach (var data in resp.ReqOrder[0])
                {
                    if (data.OrderID != null && data.OrderID != 0)
                    {
                        var order = MFData.BoosterOrders.FirstOrDefault(x => x.ServiceId == data.OrderID);
                        if (order == null)
                        {
                            order = new Order();
                            MFData.BoosterOrders.Add(order);
                        }
                        DateTime orderDate = DateTime.MinValue;
                        order.ServiceId = data.OrderID;
                        order.Address = data.Address;
                        order.Comment = data.orderComment;
                        order.Liters = data.Liters ?? 0.0M;
                        order.MaxLitersForFullTank = data.vTOTALLITRS ?? 0.0M;
                        if (data.FullTankBlock == 1)
                        {
                            order.Liters = Decimal.MinusOne;
                        }
                        order.FuelType = MFData.GetFuelType(data.FuelName);
                        order.Cost = data.Price == null ? 0.0M : (decimal)data.Price;
                        order.Status = MFData.OrderStatuses.Where(x => x.Id == data.Status).FirstOrDefault();
                        order.DeliveryDate = null;
                        order.FromDate = null;
                        // For booster orders the window comes from OrderTimeSt and
                        // ApprDelivTimeSt, and DeliveryDate is always reset to null.
                        DateTime.TryParse(data.OrderTimeSt, out orderDate);
                        if (orderDate > DateTime.MinValue)
                        {
                            order.FromDate = orderDate;
                        }
                        order.ToDate = null;
                        DateTime.TryParse(data.ApprDelivTimeSt, out orderDate);
                        if (orderDate > DateTime.MinValue)
                        {
                            order.ToDate = orderDate;
                        }

                        var phone = Convert.ToInt64(PhoneHelper.ValidPhoneNumber(data.PHONE));
                        order.Client = MFData.AddClient(phone, (long)data.ID, "en");
                        if (order.Client  != null)
                        {
                            order.Client.FirstName = data.NAME;
                            order.Client.LastName = data.FAM;
                            order.Latitude = Convert.ToDouble(data.OrderPosY, CultureInfo.InvariantCulture);
                            order.Longitude = Convert.ToDouble(data.OrderPosX, CultureInfo.InvariantCulture);

                            try
                            {
                                if (!string.IsNullOrEmpty(data.iscash))
                                {
                                    order.IsCash = Convert.ToInt16(data.iscash);
                                }
                            }
                            catch { }

                            string name = null, number = null;
                            // Org records split CarName into name and number; other records use
                            // CarID as the name and CarNumber as the plate.
                            if (IsOrg)
                            {
                                var nameAndNumber = data.CarName.Split(',');
                                if (nameAndNumber != null && nameAndNumber.Length > 0)
                                {
                                    name = nameAndNumber[0];
                                    if (nameAndNumber.Length > 1)
                                    {
                                        number = nameAndNumber[1];
                                    }
                                }
                            }
                            else
                            {
                                name = data.CarID;
                                number = data.CarNumber;
                            }
                            order.Car = MFData.AllCars.Where(x => x.Number == number).FirstOrDefault();
                            if (order.Car == null)
                            {
                                order.Car = new Car()
                                {
                                    Number = number
                                };
                                MFData.AllCars.Add(order.Car);
                            }
                            order.Car.Color = MFData.CarColors.Where(x => x.HexString == data.CarColor).FirstOrDefault();
                            order.Car.CarColorHex = data.CarColor;
                            // Transparent is the default; a non-blank hex value replaces it.
                            order.Car.CarColor = Color.Transparent;
                            if (!string.IsNullOrWhiteSpace(data.CarColor))
                            {
                                order.Car.CarColor = Color.FromHex(data.CarColor);
                            }
                            order.Car.Model = MFData.GetCarModel(name);
                            order.Car.CarName = name;
                            order.Car.SetCarKind(data.CarKind);

                            // Reminder and call-back flags are the integer 1 for yes; any other
                            // value reads as no.
                            order.CallMeNow = data.CallMeNow == 1;
                            order.CallBefore10Min = data.CallBefore10Min == 1;
                            order.MessageBefore15Min = data.vSendMessageBefore15Min == 1;
                            order.Checked = true;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reserves an order for the active booster, identified by its service phone; returns
        /// ErrorMessage, null on success.
        /// </summary>
        public static async Task<string> BoosterReserveOrder(Order order)
        {
            BoosterApiResponse resp = null;

            resp = await ExecuteCommand(BoosterApiCommand.BoosterReserveOrder, 
                new string[] { MFData.ActiveBooster.ServicePhoneNumber, order.ServiceId.ToString() });

            return resp.ErrorMessage;
        }

        /// <summary>
        /// Declines an order with a reason for the active booster.
        /// </summary>
        public static async Task<string> BoosterRejectOrder(Order order, string rejectReason)
        {
            BoosterApiResponse resp = null;

            resp = await ExecuteCommand(BoosterApiCommand.BoosterRejectOrder,
                new string[] { MFData.ActiveBooster.ServicePhoneNumber, order.ServiceId.ToString(), rejectReason });

            return resp.ErrorMessage;
        }

        /// <summary>
        /// Moves an order to a new numeric status with the delivered litres, formatted with a dot,
        /// so 10,5 in a comma locale is sent as "10.5".
        /// </summary>
        public static async Task<string> BoosterUpdateOrderStatus(Order order, int newStatus, decimal liters)
        {
            BoosterApiResponse resp = null;

            resp = await ExecuteCommand(BoosterApiCommand.BoosterUpdateOrderStatus,
                new string[] { MFData.ActiveBooster.ServicePhoneNumber, MFData.ActiveBooster.ServiceID.ToString(),
                    order.ServiceId.ToString(), newStatus.ToString(), liters.ToString().Replace(",", ".") });

            return resp.ErrorMessage;
        }

        /// <summary>
        /// Tells the server the requested call-back for an order has been made, using the order
        /// client's service id.
        /// </summary>
        public static async Task<string> BoosterCallMeNowDone(Order order)
        {
            BoosterApiResponse resp = null;

            resp = await ExecuteCommand(BoosterApiCommand.BoosterCallMeNowDone,
                new string[] { order.Client.ServiceID.ToString(),
                    order.ServiceId.ToString() }
                    );

            return resp.ErrorMessage;
        }

        /// <summary>
        /// Uploads the booster's push token only for a positive id, a non-empty token and a token
        /// that has changed.
        /// </summary>
        public static async Task<string> BoosterSetDriverPushToken(long? serviceId)
        {
            if (serviceId == null || serviceId <= 0 || string.IsNullOrEmpty(fcmToken) || !fcmTokenChanged)
            {
                return null;
            }

            var resp = await ExecuteCommand(BoosterApiCommand.BoosterSetDriverPushToken,
                new string[] { serviceId.ToString(), fcmToken });

            return resp.ErrorMessage;
        }

        /// <summary>
        /// Reports the booster's position and seconds to arrival for an order; float coordinates
        /// are formatted with a dot.
        /// </summary>
        public static async Task<string> BoosterDriverPositionUpdate(Int64 orderId, float lat, float lng, int secondsLeft)
        {
            BoosterApiResponse resp = null;

            resp = await ExecuteCommand(BoosterApiCommand.BoosterDriverPositionUpdate,
                new string[] { orderId.ToString(),
                    lat.ToString().Replace(",", "."), lng.ToString().Replace(",", "."), secondsLeft.ToString() });

            return resp.ErrorMessage;
        }

        /// <summary>
        /// Looks up a promo code and returns its details together with the server message or error
        /// text; the info object is returned even when the lookup failed.
        /// </summary>
        public static async Task<Tuple<PromoCodeInfo, string>> GetPromoInfo(string promoCode, double tempLat, double tempLong)
        {
            string resp = null;
            if (!IsOrg && !Authorized)
            {
                resp = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(resp))
                {
                    return new Tuple<PromoCodeInfo, string>(null, resp);
                }
            }

            BoosterApiResponse result = await ExecuteCommand(BoosterApiCommand.GetPromo,
                new string[] { promoCode });

            // Only the first promoparam entry is read. Missing numbers default to 0 and the name
            // to null.
            var ret = new PromoCodeInfo()
            {
                DiscountValue = result.promoparam?.FirstOrDefault()?.pvalue ?? 0,
                MinOrderCost = result.promoparam?.FirstOrDefault()?.pmin_threshold ?? 0,
                Name = result.promoparam?.FirstOrDefault()?.pname,
            };

            var pType = result.promoparam?.FirstOrDefault()?.ptype;
            if (pType != null)
            {
                // ptype 0 means a discount on the service fee and 1 a discount on fuel; any other
                // value leaves DiscountKind at its default.
                switch (pType)
                {
                    case 0:
                        ret.DiscountKind = PromoDiscountKind.ServiceFee;
                        break;
                    case 1:
                        ret.DiscountKind = PromoDiscountKind.Fuel;
                        break;
                }
            }
            // The same local is reused for ppercent_value, where 0 means percent and 1 means a
            // fixed value.
            pType = result.promoparam?.FirstOrDefault()?.ppercent_value;
            if (pType != null)
            {
                switch (pType)
                {
                    case 0:
                        ret.DiscountType = PromoDiscountType.Percent;
                        break;
                    case 1:
                        ret.DiscountType = PromoDiscountType.Value;
                        break;
                }
            }

            return new Tuple<PromoCodeInfo, string>(ret, result.message ?? result.ErrorMessage);
        }

        /// <summary>
        /// Asks the server to price an order for a litre amount. It returns the error text and 0 on
        /// failure, or null and Summa on success.
        /// </summary>
        public static async Task<Tuple<string, decimal>> BoosterGetOrderCost(Order order, decimal liters)
        {
            var resp = await ExecuteCommand(BoosterApiCommand.BoosterGetOrderCost,
                new string[] { order.ServiceId.ToString(), MFData.ActiveBooster.ServiceID.ToString(),
                    liters.ToString().Replace(",", ".") });
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                return new Tuple<string, decimal>(resp.ErrorMessage, 0.0M);
            }

            if (resp.Result)
            {
                return new Tuple<string, decimal>(null, (decimal)resp.Summa);
            }
            else
            {
                return new Tuple<string, decimal>(resp.mess, 0.0M);
            }
        }

        /// <summary>
        /// Reloads MFData.PaymentTypes from the first list of the response. Every failure path is
        /// swallowed, and the list is guaranteed to hold at least one entry, the value 1, when
        /// nothing else arrived.
        /// </summary>
        public static async Task<string> GetPaymentTypes()
        {
            string resp = null;
            if (!IsOrg && !Authorized)
            {
                resp = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(resp))
                {
                    return resp;
                }
            }
            try
            {
                MFData.PaymentTypes.Clear();

                BoosterApiResponse result = await ExecuteCommand(BoosterApiCommand.GetPaymentTypes,
                    new string[] { });
                if (!string.IsNullOrEmpty(result.Error))
                {
                    if (MFData.PaymentTypes.Count == 0)
                    {
                        MFData.PaymentTypes.Add(1);
                    }
                    return result.Error;
                }

                try
                {
                    foreach (var pt in result.PaymentTypes[0])
                    {
                        MFData.PaymentTypes.Add(pt);
                    }
                }
                catch { }
            }
            catch
            {
            }

            if (MFData.PaymentTypes.Count == 0)
            {
                MFData.PaymentTypes.Add(1);
            }

            return null;
        }

        /// <summary>
        /// Rebuilds MFData.AllBoosters from the vehicles near a position. Org clients first send
        /// ClientOrgSetRegion with the coordinates, then fetch the list. Other clients need the
        /// active car's fuel name and return an empty string without a request when it is missing.
        /// </summary>
        public static async Task<string> GetAllBoosters(double latitude, double longitude)
        {
            if (MFData.ActiveClient == null)
            {
                return null;
            }
            string resp = null;
            if (!IsOrg && !Authorized)
            {
                resp = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(resp))
                {
                    return resp;
                }
            }
            BoosterApiResponse result = null;

            if (IsOrg)
            {
                result = await ExecuteCommand(BoosterApiCommand.ClientOrgSetRegion,
                    new string[] { latitude.ToString().Replace(",", "."), longitude.ToString().Replace(",", ".") });
                if (!string.IsNullOrEmpty(result.Error))
                {
                    return result.Error;
                }

                result = await ExecuteCommand(BoosterApiCommand.ClientOrgGetAllBoosters, new string[] { });
            }
            else
            {
                if (string.IsNullOrEmpty(MFData.ActiveClient.ActiveCar?.FuelType?.Name))
                {
                    return "";
                }
                result = await ExecuteCommand(BoosterApiCommand.GetAllBoosters,
                    new string[] { MFData.ActiveClient.ActiveCar?.FuelType?.Name });
            }

            if (!string.IsNullOrEmpty(result.Error))
            {
                return result.Error;
            }

            MFData.AllBoosters.Clear();
            if (result.Automobilies != null && result.Automobilies.Count > 0 && result.Automobilies[0] != null)
            {
                // Each vehicle needs both coordinates; reading Value on a missing one throws, and
                // the catch skips that vehicle.
                foreach (var b in result.Automobilies[0])
                {
                    try
                    {
                        MFData.AllBoosters.Add(new Booster()
                        {
                            CarNumber = b.AutoNomer,
                            Location = new GeoLocation()
                            {
                                Latitude = b.Glonass_lat.Value,
                                Longitude = b.Glonass_lng.Value,
                            }
                        });
                    }
                    catch { }
                }
            }

            return null;
        }

        /// <summary>
        /// Checks a delivery window with the server. Dates use "yyyy-MM-dd HH:mm" or the literal
        /// "null", and the method returns null when the window is accepted.
        /// </summary>
        public static async Task<string> ValidateOrderDeliveryPeriod(Order order)
        {
            string resp = null;
            if (!IsOrg && !Authorized)
            {
                resp = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(resp))
                {
                    return resp;
                }
            }
            BoosterApiResponse result = await ExecuteCommand(BoosterApiCommand.CheckOrderPeriod,
                new string[] { 
                    !order.FromDate.HasValue ? "null" : order.FromDate.Value.ToString("yyyy-MM-dd HH:mm"),
                    !order.ToDate.HasValue ? "null" : order.ToDate.Value.ToString("yyyy-MM-dd HH:mm")
                });

            return result.Result ? null : result.ErrorMessage;
        }
        
        /// <summary>
        /// Replaces MFData.CompanyCars with the vehicles the booster may choose; returns the server
        /// Error or null.
        /// </summary>
        public static async Task<string> BoosterGetEligibleAutos()
        {
            var result = await ExecuteCommand(BoosterApiCommand.BoosterGetEligibleAutos, new string[] { });
            if (!string.IsNullOrEmpty(result.Error))
            {
                return result.Error;
            }

            MFData.CompanyCars.Clear();

            if (result.Automobilies != null && result.Automobilies.Count > 0 && result.Automobilies[0] != null)
            {
                foreach (var b in result.Automobilies[0])
                {
                    try
                    {
                        MFData.CompanyCars.Add(new CompanyCar() { Name = b.AutoName, Id = b.AutoId });
                    }
                    catch { }
                }
            }

            return null;
        }

        /// <summary>
        /// Selects a vehicle by id for the booster; a negative answer returns the server's Error
        /// field.
        /// </summary>
        public static async Task<string> BoosterSetAuto(string id)
        {
            var result = await ExecuteCommand(BoosterApiCommand.BoosterSetAuto, new string[] { id });

            return result.Result ? null : result.Error;
        }

        /// <summary>
        /// Sends the client's coordinates with a dot decimal separator and reports only whether the
        /// server answered positively.
        /// </summary>
        public static async Task<bool> SetCurrentCoord(double latitude, double longitude)
        {
            var resp = await ExecuteCommand(BoosterApiCommand.SetClientCoordinates, new string[]
            {
                latitude.ToString().Replace(",", "."),
                longitude.ToString().Replace(",", ".")
            });
            if (!resp.Result)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the delivery areas around a position as a DeliveryAreaData, or null. It first
        /// authorizes, then sends the coordinates with SetCurrentCoord, then deserializes the raw
        /// response text. Any exception, including unparsable JSON, gives null.
        /// </summary>
        public static async Task<object> GetPolygons(double latitude, double longitude)
        {
            if (MFData.ActiveClient == null)
            {
                return null;
            }

            if (!Authorized)
            {
                var err = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(err))
                {
                    return null;
                }
            }

            if (!await SetCurrentCoord(latitude, longitude))
            {
                return null;
            }

            try
            {
                var data = await ExecuteCommand(BoosterApiCommand.GetPolygons, new string[] { });
                return JsonConvert.DeserializeObject<DeliveryAreaData>(data.response);
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// Reads a string dictionary and updates the about address and support phone only when
        /// their values are non-empty. A missing key throws KeyNotFoundException inside the try, so
        /// the method returns null and leaves both settings unchanged.
        /// </summary>
        public static async Task<object> UpdateAboutInfo()
        {
            try
            {
                var data = await ExecuteCommand(BoosterApiCommand.GetAbout, new string[] { });
                var info = JsonConvert.DeserializeObject<Dictionary<string, string>>(data.response);

                if (!string.IsNullOrEmpty(info["urlAbout"]))
                {
                    Data.AboutUrl = info["urlAbout"];
                }
                if (!string.IsNullOrEmpty(info["supportPhone"]))
                {
                    Data.SupportPhone = info["supportPhone"];
                }
                return info;
            }
            catch (Exception ex)
            {

            }

            return null;
        }

        /// <summary>
        /// Returns the shop data as key/value pairs, which works when the JSON is an object. Any
        /// other shape casts to null, and failed authorization or a server Error also gives null.
        /// </summary>
        public static async Task<object> GetShopData()
        {
            if (!IsOrg && !Authorized)
            {
                var err = await Task.Run(() => AuthorizeExistUser());
                if (!string.IsNullOrEmpty(err))
                {
                    return null;
                }
            }

            try
            {
                BoosterApiResponse resp = await ExecuteCommand(BoosterApiCommand.GetShopData, new string[] { });
                if (!string.IsNullOrEmpty(resp.Error))
                {
                    return null;
                }

                try
                {
                    return JsonConvert.DeserializeObject(resp.response) as IEnumerable<KeyValuePair<string, JToken>>;
                }
                catch { }
            }
            catch { }

            return null;
        }
    }
}
