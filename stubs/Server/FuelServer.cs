// Stand-in for the servers the app calls: the fuel-service API (client and organisation URLs),
// Google Places autocomplete and Geocoding, and Yandex Kassa payments. Users, sessions (by
// cookie), orders and payments live in memory, and all but the sessions are kept in a state file
// when one is given; languages, texts, prices, areas, drivers and the rest come from data.json
// beside it. Yandex Kassa is billing: every payment answers unpaid unless a test's own call to
// MarkPaid says otherwise.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

namespace SelriVio.Server
{
    public class FuelServer
    {
        const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        class User
        {
            public int Id;
            public string Phone, FirstName, LastName, Email, Pin;
            public bool AllowMessages;
            public int Discount;
            public JsonObject Car;
        }

        class Session
        {
            public int UserId;
            public JsonObject Org, Region;
            public string PendingOrder, PendingDriver, PendingReject;
        }

        class Order
        {
            public int Id, UserId, Status, IsCash, FullTank;
            public bool Org;
            public decimal Liters, Cost;
            public string Address, Mark, Color, Fuel, CarNumber, Comment, From, To;
            public double Lat, Lng;
            public DateTime Created, Completed;
            public JsonObject Driver, Region;
        }

        class Payment
        {
            public string Id, Key, MethodId, ReturnUrl, Amount;
        }

        /// <summary>
        /// What the server keeps from the requests across its starts.
        /// </summary>
        class State
        {
            public List<User> Users;
            public List<Order> Orders;
            public List<Payment> Payments;
            public int NextOrderId;
        }

        static readonly JsonSerializerOptions StateFormat = new JsonSerializerOptions { IncludeFields = true };

        readonly HttpListener listener = new HttpListener();
        readonly JsonObject data;
        readonly object sync = new object();
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        readonly List<User> users = new List<User>();
        readonly List<Order> orders = new List<Order>();
        readonly List<Payment> payments = new List<Payment>();
        readonly HashSet<string> paidPayments = new HashSet<string>();
        readonly string stateFile;
        int nextOrderId = 100;

        /// <summary>
        /// With a state file, starts from what it holds (when it exists) and keeps every change in it.
        /// </summary>
        public FuelServer(int port, string dataFile = null, string stateFile = null)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            data = JsonNode.Parse(File.ReadAllText(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json"))).AsObject();
            OrderStep = TimeSpan.FromSeconds((double)data["orderStepSeconds"]);
            this.stateFile = stateFile;
            if (File.Exists(stateFile))
            {
                var state = JsonSerializer.Deserialize<State>(File.ReadAllText(stateFile), StateFormat);
                (users, orders, payments, nextOrderId) = (state.Users, state.Orders, state.Payments, state.NextOrderId);
            }
            else
                foreach (JsonObject u in data["users"].AsArray())
                    users.Add(new User
                    {
                        Id = (int)u["id"], Phone = (string)u["phone"], FirstName = (string)u["firstName"], LastName = (string)u["lastName"],
                        Email = (string)u["email"], Pin = (string)u["pin"], AllowMessages = (bool)u["allowMessages"], Discount = (int)u["discount"],
                        Car = (JsonObject)u["car"]?.DeepClone()
                    });
            listener.Prefixes.Add(BaseUrl + "/");
        }

        public string BaseUrl { get; }

        /// <summary>
        /// How long an order waits before each move: a driver assigned, on the way, delivered.
        /// </summary>
        public TimeSpan OrderStep { get; set; }

        public void Start()
        {
            listener.Start();
            Task.Run(Loop);
        }

        public void Stop()
        {
            listener.Close();
        }

        /// <summary>
        /// For tests only: the payment (or the saved card it created) counts as paid from now on.
        /// </summary>
        public void MarkPaid(string paymentId)
        {
            lock (sync)
                paidPayments.Add(paymentId);
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            string type = "application/json", body;
            try
            {
                var raw = ctx.Request.RawUrl;
                var path = raw.Split('?')[0];
                var query = HttpUtility.ParseQueryString(raw.Contains('?') ? raw.Substring(raw.IndexOf('?') + 1) : "");
                string content = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                lock (sync)
                {
                    if (path.EndsWith("/apiClient.php") || path.EndsWith("/apiLegalClient.php"))
                        body = Api(ctx, query, path.EndsWith("/apiLegalClient.php")).ToJsonString();
                    else if (path.EndsWith("/place/autocomplete/json"))
                        body = Places(query["input"] ?? "");
                    else if (path.EndsWith("/geocode/json"))
                        body = Geocode(query["place_id"], query["latlng"]);
                    else if (path.Contains("/v3/confirm/"))
                    {
                        // On YooKassa the payer completes the payment on the confirmation page.
                        // This page only shows the amount and a link back to ReturnUrl, and
                        // opening it never changes the payment's status. Only MarkPaid does that.
                        var p = payments.FirstOrDefault(x => x.Id == path.Substring(path.LastIndexOf('/') + 1));
                        type = "text/html";
                        body = p == null ? "<html><body>Unknown payment</body></html>"
                            : $"<html><body><p>Payment of {p.Amount}</p><a href=\"{p.ReturnUrl}\">Return to the shop</a></body></html>";
                    }
                    else if (path.Contains("/v3/payments"))
                        body = Payments(ctx, path, content, out status);
                    else
                    {
                        status = 404;
                        body = "{}";
                    }
                    if (stateFile != null)
                        File.WriteAllText(stateFile, JsonSerializer.Serialize(new State { Users = users, Orders = orders, Payments = payments, NextOrderId = nextOrderId }, StateFormat));
                }
            }
            catch (Exception ex)
            {
                status = 500;
                body = new JsonObject { ["result"] = "ERROR", ["Error"] = ex.Message }.ToJsonString();
            }

            var bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type + "; charset=utf-8";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        #region The fuel-service API

        static JsonObject Ok(JsonObject reply = null)
        {
            reply = reply ?? new JsonObject();
            reply["result"] = "OK";
            return reply;
        }

        static JsonObject Error(string text)
        {
            return new JsonObject { ["result"] = "ERROR", ["Error"] = text };
        }

        Session GetSession(HttpListenerContext ctx)
        {
            var id = ctx.Request.Cookies["sid"]?.Value;
            if (id == null || !sessions.ContainsKey(id))
            {
                id = Guid.NewGuid().ToString("N");
                sessions[id] = new Session();
                ctx.Response.AppendHeader("Set-Cookie", "sid=" + id + "; Path=/");
            }
            return sessions[id];
        }

        static string Digits(string text)
        {
            return new string((text ?? "").Where(char.IsDigit).ToArray());
        }

        static decimal Number(string text)
        {
            decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var value);
            return value;
        }

        JsonNode Api(HttpListenerContext ctx, System.Collections.Specialized.NameValueCollection q, bool org)
        {
            var s = GetSession(ctx);
            var user = users.FirstOrDefault(x => x.Id == s.UserId);
            switch (q["vCMD"])
            {
                case "getLangs": return data["languages"].DeepClone();
                case "getCountryPhoneMask": return data["countries"].DeepClone();
                case "getLangKeys": return (data["texts"][q["Lang"] ?? "en"] ?? data["texts"]["en"]).DeepClone();
                case "getLangColors": return data["colors"].DeepClone();
                case "getOrderStatuses": return data["statuses"].DeepClone();
                case "getAbout": return data["about"].DeepClone();
                case "getShopData":
                    return user != null || s.Org != null ? data["shop"].DeepClone() : Error("Sign in first");

                case "CheckUser":
                    return Ok(new JsonObject { ["ID"] = users.FirstOrDefault(x => x.Phone == Digits(q["userPhone"]))?.Id ?? 0 });
                case "RegisterUser":
                    {
                        var phone = Digits(q["userPhone"]);
                        if (phone.Length == 0 || users.Any(x => x.Phone == phone))
                            return Error("This phone number is already registered");
                        var u = new User
                        {
                            Id = users.Max(x => x.Id) + 1, Phone = phone, FirstName = q["userName"], LastName = q["userSurname"],
                            AllowMessages = q["allowMessages"]?.ToUpper() == "TRUE", Pin = q["userPin"], Email = q["userMail"]
                        };
                        users.Add(u);
                        s.UserId = u.Id;
                        return Ok(new JsonObject { ["ID"] = u.Id });
                    }
                case "AuthUser":
                    {
                        var u = users.FirstOrDefault(x => x.Id.ToString() == q["userID"]);
                        if (u == null || u.Pin != q["userPin"])
                            return Error("Incorrect PIN");
                        s.UserId = u.Id;
                        return Ok();
                    }
                case "sChangeUsPin":
                    return user != null && user.Pin == q["oldUpin"] ? Ok() : Error("Incorrect PIN");
                case "vSendUsPin":
                    return users.Any(x => x.Id.ToString() == q["ID"]) ? Ok() : Error("User not found");
                case "RegData":
                    {
                        var u = users.FirstOrDefault(x => x.Id.ToString() == q["ID"]);
                        if (u == null || u != user)
                            return Error("Sign in first");
                        if (q["NAME"] != "1")
                        {
                            u.LastName = q["FIO"];
                            u.FirstName = q["NAME"];
                        }
                        if (q["CarNumber"] != "1")
                            u.Car = new JsonObject { ["markaavto"] = q["Mark"], ["CarCol"] = q["CarColor"], ["FTYPE"] = FuelName(q["FuelType"]), ["CarNUM"] = q["CarNumber"], ["CarKind"] = 1 };
                        return Ok(new JsonObject
                        {
                            ["ID"] = u.Id,
                            ["vUser"] = new JsonObject
                            {
                                ["NIC_ID"] = u.Id, ["NIC_PHONE"] = u.Phone, ["NIC_FAM"] = u.LastName, ["NIC_NAME"] = u.FirstName, ["NIC_OTCH"] = "",
                                ["NIC_USERSAPPIN"] = u.Pin, ["allowMessages"] = u.AllowMessages, ["Email"] = u.Email
                            },
                            ["vRegInform"] = new JsonArray(u.Car == null ? new JsonArray() : new JsonArray(u.Car.DeepClone())),
                            ["vAuto"] = new JsonArray(new JsonArray(orders.Where(x => x.UserId == u.Id && !x.Org).Select(x => (JsonNode)OrderRow(x)).ToArray()))
                        });
                    }
                case "changeUserData":
                    if (user == null || user.Id.ToString() != q["userID"])
                        return Error("Sign in first");
                    user.FirstName = q["userName"];
                    user.LastName = q["userSurname"];
                    user.AllowMessages = q["allowMessages"]?.ToUpper() == "TRUE";
                    user.Email = q["userMail"];
                    return Ok();
                case "SetPushToken":
                case "setYKPayment":
                    return Ok();

                case "getCOORD":
                case "setRegion":
                    {
                        double lat = (double)Number(q["sLat"]), lng = (double)Number(q["vLong"]);
                        s.Region = data["regions"].AsArray().Cast<JsonObject>().FirstOrDefault(r => r["areas"].AsArray().Any(a => InArea((string)a["Coords"], lat, lng)));
                        return s.Region == null ? Error("There is no fuel delivery at this point") : Ok();
                    }
                case "Fuel":
                    if (s.Region == null)
                        return Error("There is no fuel delivery at this point");
                    return Ok(new JsonObject
                    {
                        ["discountrate"] = user?.Discount ?? 0, ["Currency"] = s.Region["currency"].DeepClone(), ["VolumeItem"] = s.Region["volumeItem"].DeepClone(),
                        ["FUEL"] = new JsonArray(s.Region["fuels"].DeepClone())
                    });
                case "getPaymentTypesOrder":
                    return new JsonObject { ["PaymentTypes"] = new JsonArray(data["paymentTypes"].DeepClone()) };
                case "getDeliveryArea":
                    return new JsonObject { ["Polygons"] = s.Region?["areas"].DeepClone() ?? new JsonArray() };
                case "getAllAutomobiles":
                    return new JsonObject
                    {
                        ["Automobilies"] = new JsonArray(new JsonArray(Drivers(s.Region)
                            .Where(d => q["AutoFuel"] == null || d["fuels"].AsArray().Any(f => (string)f == q["AutoFuel"]))
                            .Select(d => (JsonNode)new JsonObject { ["AutoNomer"] = d["car"].DeepClone(), ["Glonass_lat"] = d["lat"].DeepClone(), ["Glonass_lng"] = d["lng"].DeepClone() }).ToArray()))
                    };
                case "checkOrderDeliveryPeriod":
                    {
                        if (!DateTime.TryParseExact(q["OrderPeriodFrom"], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var from)
                            || !DateTime.TryParseExact(q["OrderPeriodTo"], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var to))
                            return Error("The delivery window is not set");
                        if (to <= DateTime.Now)
                            return Error("The delivery window is already over");
                        if (to <= from)
                            return Error("The delivery window must end after it starts");
                        return Ok();
                    }
                case "getPromo":
                    {
                        var promo = data["promoCodes"].AsArray().FirstOrDefault(p => (string)p["code"] == q["promokod"])?.DeepClone().AsObject();
                        if (promo == null)
                            return new JsonObject { ["result"] = "ERROR", ["message"] = "Unknown promo code" };
                        promo.Remove("code");
                        return Ok(new JsonObject { ["promoparam"] = new JsonArray(promo) });
                    }

                case "OrderCreation":
                    return org ? CreateOrgOrder(s, q) : CreateOrder(s, user, q);
                case "ReqOreder":
                    s.PendingOrder = q["ID"];
                    return Ok();
                case "ReqOrederResp":
                    {
                        var o = orders.FirstOrDefault(x => x.Id.ToString() == q["ID"] && x.Id.ToString() == s.PendingOrder && x.UserId == s.UserId);
                        return Ok(new JsonObject { ["ORDERs"] = new JsonArray(o == null ? new JsonArray() : new JsonArray(OrderRow(o))) });
                    }
                case "TrakDetRequest":
                    s.PendingDriver = q["Track"];
                    return Ok();
                case "TrakDetRequestResp":
                    {
                        var d = data["drivers"].AsArray().FirstOrDefault(x => x["id"].ToString() == s.PendingDriver);
                        return Ok(new JsonObject
                        {
                            ["sBooster"] = new JsonArray(d == null ? new JsonArray() : new JsonArray(new JsonObject
                            {
                                ["vNIC_ID_BOOSTER"] = d["id"].DeepClone(), ["vGOSNOMER"] = d["car"].DeepClone(), ["vPHONE"] = d["phone"].DeepClone(), ["vFIO"] = d["name"].DeepClone()
                            }))
                        });
                    }
                case "OrderReject":
                    {
                        var o = orders.FirstOrDefault(x => x.Id.ToString() == q["OrderID"] && (org ? x.Org && s.Org != null : x.UserId == s.UserId && !x.Org));
                        if (o == null)
                            return Error("Order not found");
                        Advance(o);
                        if (o.Status >= 3 || o.Status == 5)
                            return Error("The order can no longer be cancelled");
                        if (org)
                        {
                            o.Status = 2;
                            return new JsonObject();
                        }
                        s.PendingReject = q["OrderID"];
                        return Ok();
                    }
                case "OrderRejectResp":
                    {
                        var o = orders.FirstOrDefault(x => x.Id.ToString() == q["OrderID"] && q["OrderID"] == s.PendingReject);
                        if (o == null)
                            return Error("Order not found");
                        o.Status = 2;
                        return Ok();
                    }

                case "AuthReq":
                    {
                        var o = data["organisations"].AsArray().FirstOrDefault(x => (string)x["carNumber"] == q["Anum"] && (string)x["pin"] == q["Pin"]);
                        if (o == null)
                            return new JsonObject { ["Error"] = "Incorrect car number or PIN" };
                        s.Org = o.AsObject();
                        return new JsonObject { ["UserId"] = o["UserId"].DeepClone(), ["UserAutoName"] = o["UserAutoName"].DeepClone(), ["UserFuel"] = o["UserFuel"].DeepClone() };
                    }
                case "ReqOrder":
                    if (s.Org == null)
                        return new JsonObject { ["Error"] = "Sign in first" };
                    return new JsonObject
                    {
                        ["Orders"] = new JsonArray(new JsonArray(orders.Where(x => x.Org && x.UserId == (int)s.Org["UserId"]).Select(x => (JsonNode)OrgOrderRow(x, s.Org)).ToArray()))
                    };
            }
            return Error("Unknown command " + q["vCMD"]);
        }

        string FuelName(string serviceId)
        {
            return data["regions"].AsArray().SelectMany(r => r["fuels"].AsArray()).FirstOrDefault(f => f["FuelType"].ToString() == serviceId)?["FuelName"]?.ToString();
        }

        IEnumerable<JsonNode> Drivers(JsonObject region)
        {
            return data["drivers"].AsArray().Where(d => region != null && region["areas"].AsArray().Any(a => InArea((string)a["Coords"], (double)d["lat"], (double)d["lng"])));
        }

        JsonObject CreateOrder(Session s, User user, System.Collections.Specialized.NameValueCollection q)
        {
            if (user == null || user.Id.ToString() != q["ID"])
                return Error("Sign in first");
            if (s.Region == null)
                return Error("There is no fuel delivery at this point");
            var o = new Order
            {
                Id = nextOrderId++, UserId = user.Id, Address = q["AddRess"], Liters = Number(q["NumOfLiters"]), Cost = Number(q["Cost"]),
                Mark = q["Mark"], Color = q["CarColor"], Fuel = FuelName(q["FuelType"]), CarNumber = q["CarNumber"], From = q["OrderPeriodFrom"],
                To = q["OrderPeriodTo"], FullTank = q["FullTankBlock"] == "1" ? 1 : 0, Lat = (double)Number(q["sLat"]), Lng = (double)Number(q["sLong"]),
                IsCash = (int)Number(q["iscash"]), Comment = q["orderComment"], Created = DateTime.Now, Region = s.Region
            };
            orders.Add(o);
            return Ok(new JsonObject { ["OrderID"] = o.Id, ["ID"] = user.Id });
        }

        JsonObject CreateOrgOrder(Session s, System.Collections.Specialized.NameValueCollection q)
        {
            if (s.Org == null)
                return new JsonObject { ["Error"] = "Sign in first" };
            var o = new Order
            {
                Id = nextOrderId++, UserId = (int)s.Org["UserId"], Org = true, Address = q["OrderAddress"], Liters = Number(q["OrderFuelQuantity"]),
                From = q["OrderDateFrom"], To = q["OrderDateTo"], FullTank = q["OrderFuelFullTank"] == "1" ? 1 : 0, Lat = (double)Number(q["OrderLat"]),
                Lng = (double)Number(q["OrderLong"]), Comment = q["orderComment"], Fuel = (string)s.Org["UserFuel"], Mark = (string)s.Org["UserAutoName"],
                CarNumber = (string)s.Org["carNumber"], Created = DateTime.Now, Region = s.Region
            };
            orders.Add(o);
            return new JsonObject { ["OrderID"] = o.Id };
        }

        /// <summary>
        /// Orders move on by themselves: a driver is assigned, then he is on the way, then the
        /// fuel is delivered, one step each OrderStep.
        /// </summary>
        void Advance(Order o)
        {
            if (o.Status == 2 || o.Status == 3)
                return;
            int steps = (int)((DateTime.Now - o.Created).Ticks / Math.Max(1, OrderStep.Ticks));
            if (steps >= 1 && o.Driver == null)
                o.Driver = (JsonObject)(Drivers(o.Region).FirstOrDefault(d => d["fuels"].AsArray().Any(f => (string)f == o.Fuel)) ?? data["drivers"][0]);
            o.Status = steps >= 3 ? 3 : steps == 2 ? 5 : steps == 1 ? 4 : 0;
            if (o.Status == 3)
                o.Completed = DateTime.Now;
        }

        /// <summary>
        /// The driver arrives when the order is delivered, three steps after it was made.
        /// </summary>
        JsonObject OrderRow(Order o)
        {
            Advance(o);
            var d = o.Driver;
            return new JsonObject
            {
                ["ID_ORDER"] = o.Id, ["ORDERDATE"] = o.Created.ToString(DateFormat), ["Progress"] = o.Status, ["DateFrom"] = o.From, ["DateTo"] = o.To,
                ["DateCompletion"] = o.Status == 3 ? o.Completed.ToString(DateFormat) : "", ["Amount_top"] = o.Liters, ["kFullTankBlock"] = o.FullTank,
                ["Type_top"] = o.Fuel, ["GOSNOMER"] = o.CarNumber, ["markaavto"] = o.Mark ?? "", ["clr"] = o.Color, ["Cost"] = o.Cost, ["COSTOPL"] = o.Cost,
                ["Address"] = o.Address, ["orderComment"] = o.Comment, ["orderCurrency"] = o.Region?["currency"]?.DeepClone(), ["orderVolumeItem"] = o.Region?["volumeItem"]?.DeepClone(),
                ["iscash"] = o.IsCash.ToString(), ["NIC_ID_BOOSTER"] = d == null ? 0 : d["id"].DeepClone(), ["BOOSTER_FIO"] = d?["name"]?.DeepClone(),
                ["BOOSTER_PHONE"] = d?["phone"]?.DeepClone(), ["BOOSTER_LAT"] = d == null ? 0 : d["lat"].DeepClone(), ["BOOSTER_LNG"] = d == null ? 0 : d["lng"].DeepClone(),
                ["BOOSTER_TIME_ARRIVAL"] = d == null || o.Status == 3 ? 0 : (int)(o.Created + 3 * OrderStep - DateTime.Now).TotalSeconds, ["BOOSTER_LAST_TIME_UPDATE"] = DateTime.Now.ToString(DateFormat)
            };
        }

        JsonObject OrgOrderRow(Order o, JsonObject org)
        {
            var row = OrderRow(o);
            return new JsonObject
            {
                ["OrderId"] = o.Id, ["OrderAutoName"] = org["UserAutoName"].DeepClone(), ["OrderFuelName"] = o.Fuel, ["OrderDate"] = row["ORDERDATE"].DeepClone(),
                ["OrderStatus"] = o.Status, ["OrderDateFrom"] = o.From, ["OrderDateTo"] = o.To, ["OrderFuelQuantity"] = o.Liters.ToString(CultureInfo.InvariantCulture),
                ["OrderFuelFullTank"] = o.FullTank, ["OrderAddress"] = o.Address, ["orderComment"] = o.Comment, ["DateCompletion"] = row["DateCompletion"].DeepClone(),
                ["BOOSTER_ID"] = row["NIC_ID_BOOSTER"].DeepClone(), ["BOOSTER_FIO"] = row["BOOSTER_FIO"]?.DeepClone(), ["BOOSTER_PHONE"] = row["BOOSTER_PHONE"]?.DeepClone(),
                ["BOOSTER_LAT"] = row["BOOSTER_LAT"].DeepClone(), ["BOOSTER_LNG"] = row["BOOSTER_LNG"].DeepClone(), ["BOOSTER_LAST_TIME_UPDATE"] = row["BOOSTER_LAST_TIME_UPDATE"].DeepClone()
            };
        }

        /// <summary>
        /// Coords is the app's bracket text: rings of [lat,lng], the first the outline, the rest
        /// holes.
        /// </summary>
        static bool InArea(string coords, double lat, double lng)
        {
            var rings = JsonNode.Parse(coords).AsArray().Select(r => r.AsArray().Select(p => ((double)p[0], (double)p[1])).ToList()).ToList();
            return rings.Count > 0 && InRing(rings[0], lat, lng) && !rings.Skip(1).Any(r => InRing(r, lat, lng));
        }

        static bool InRing(List<(double lat, double lng)> ring, double lat, double lng)
        {
            bool inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
                if ((ring[i].lng > lng) != (ring[j].lng > lng)
                    && lat < (ring[j].lat - ring[i].lat) * (lng - ring[i].lng) / (ring[j].lng - ring[i].lng) + ring[i].lat)
                    inside = !inside;
            return inside;
        }

        #endregion

        #region Google Places and Geocoding

        string Places(string input)
        {
            var found = data["addresses"].AsArray()
                .Where(a => Description(a).IndexOf(input, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(a => (JsonNode)new JsonObject
                {
                    ["place_id"] = a["place_id"].DeepClone(), ["description"] = Description(a),
                    ["structured_formatting"] = new JsonObject { ["main_text"] = a["main_text"].DeepClone(), ["secondary_text"] = a["secondary_text"].DeepClone() }
                });
            // Google's autocomplete answers ZERO_RESULTS when nothing matches, but this stub
            // always sends status "OK", even when the predictions list is empty; it also ignores
            // every query parameter but input, the API key included.
            return new JsonObject { ["predictions"] = new JsonArray(found.ToArray()), ["status"] = "OK" }.ToJsonString();
        }

        static string Description(JsonNode address)
        {
            return (string)address["main_text"] + ", " + (string)address["secondary_text"];
        }

        /// <summary>
        /// The address of a place id, or the known address nearest to a point ("lat,lng").
        /// </summary>
        string Geocode(string placeId, string latlng)
        {
            var point = latlng?.Split(',').Select(x => (double)Number(x)).ToArray();
            // With latlng, Google's reverse geocoding usually returns several results of differing
            // precision for the point. This stub returns at most one: the data.json address
            // nearest to the point, however far away it is. Nearness is judged by the squared
            // difference in degrees, not by distance on the ground.
            var a = point == null ? data["addresses"].AsArray().FirstOrDefault(x => (string)x["place_id"] == placeId)
                : data["addresses"].AsArray().MinBy(x => Math.Pow((double)x["lat"] - point[0], 2) + Math.Pow((double)x["lng"] - point[1], 2));
            var results = new JsonArray();
            if (a != null)
                results.Add(new JsonObject
                {
                    ["formatted_address"] = Description(a),
                    ["geometry"] = new JsonObject { ["location"] = new JsonObject { ["lat"] = a["lat"].DeepClone(), ["lng"] = a["lng"].DeepClone() } }
                });
            return new JsonObject { ["results"] = results, ["status"] = a == null ? "ZERO_RESULTS" : "OK" }.ToJsonString();
        }

        #endregion

        #region Yandex Kassa

        string Payments(HttpListenerContext ctx, string path, string content, out int status)
        {
            var shop = data["shop"];
            var auth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes((string)shop["ShopId"] + ":" + (string)shop["Secret"]));
            status = 200;
            if (ctx.Request.Headers["Authorization"] != auth)
            {
                status = 401;
                return new JsonObject { ["type"] = "error", ["description"] = "Authentication failed" }.ToJsonString();
            }

            Payment p;
            if (ctx.Request.HttpMethod == "POST")
            {
                // YooKassa returns the same payment again for a repeated Idempotence-Key, and this
                // stub does so too. Here the key is matched against every payment it holds, with
                // no expiry, and the body of a repeated POST is not read.
                var key = ctx.Request.Headers["Idempotence-Key"];
                p = payments.FirstOrDefault(x => x.Key == key);
                if (p == null)
                {
                    var request = JsonNode.Parse(content);
                    p = new Payment
                    {
                        Id = Guid.NewGuid().ToString(), Key = key, MethodId = (string)request["payment_method_id"],
                        ReturnUrl = (string)request["confirmation"]?["return_url"], Amount = request["amount"]?["value"] + " " + request["amount"]?["currency"]
                    };
                    payments.Add(p);
                    if (p.MethodId != null && paidPayments.Contains(p.MethodId))
                        paidPayments.Add(p.Id);
                }
            }
            else
                p = payments.FirstOrDefault(x => x.Id == path.Substring(path.LastIndexOf('/') + 1));

            if (p == null)
            {
                status = 404;
                return new JsonObject { ["type"] = "error", ["description"] = "Payment not found" }.ToJsonString();
            }

            bool paid = paidPayments.Contains(p.Id);
            // Here an unpaid payment is "canceled" whenever it is read. The one exception is the
            // reply to the POST that creates a payment with a return_url, which says "pending". So
            // a later GET on a redirect payment that MarkPaid has not touched gives "canceled",
            // where YooKassa would keep it pending until the payer confirms it or it expires. A
            // POST with a saved payment_method_id is settled at once, from the MarkPaid set alone.
            var reply = new JsonObject { ["id"] = p.Id, ["status"] = paid ? "succeeded" : "canceled", ["paid"] = paid };
            if (p.ReturnUrl != null && !paid && ctx.Request.HttpMethod == "POST")
            {
                reply["status"] = "pending";
                reply["confirmation"] = new JsonObject { ["type"] = "redirect", ["confirmation_url"] = BaseUrl + "/api/v3/confirm/" + p.Id };
            }
            // The card in a paid reply is always the same fixed card, whatever card was used. Its
            // id is the saved method's id when one was sent, otherwise the payment's own id. That
            // lets a later POST with this id as payment_method_id count as paid once MarkPaid has
            // been called with it.
            if (paid)
                reply["payment_method"] = new JsonObject
                {
                    ["id"] = p.MethodId ?? p.Id, ["title"] = "Bank card *4477",
                    ["card"] = new JsonObject { ["first6"] = "555555", ["last4"] = "4477", ["expiry_month"] = "12", ["expiry_year"] = "2030", ["card_type"] = "MasterCard" }
                };
            return reply.ToJsonString();
        }

        #endregion
    }
}
