/*
 * Keeps the app's local SQLite data and in-memory state in one static class. DBInit copies an
 * embedded database file to device storage on first run. DBConnect opens one shared connection and
 * runs DBUpdate's schema patching when that connection is first obtained. Lookup lists and entity
 * lists load lazily on first access and stay cached in static fields, so later reads come from the
 * cached objects rather than the database. GetAppData preloads the lookups and builds the active
 * client or booster, and SaveAppData writes that object graph back, one call at a time.
 * SetCurrentCulture picks a language, pulls the matching remote settings through MFService and
 * applies the culture.
 */
using SelriVio.Core.APILayer;
using SelriVio.Core.BusinessLayer.ObjectModel;
using SelriVio.Core.Helpers;
using SQLite;
using SQLiteNetExtensions.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace SelriVio.Core
{
    public static class MFData
    {
        /// <summary>
        /// The one connection every accessor uses. It stays null until DBConnect succeeds, and each
        /// accessor checks it or calls DBConnect before any query.
        /// </summary>
        private static SQLiteConnection conn;

        /// <summary>
        /// Lookup caches where null means not loaded yet. They are private and are only assigned in
        /// their getters, so after the first successful load they are never reread from the
        /// database.
        /// </summary>
        private static List<CarBrand> carBrands;
        private static List<CarModel> carModels;
        private static List<CarColor> carColors;
        private static List<FuelType> fuelTypes;
        private static List<OrderStatus> orderStatuses;

        /// <summary>
        /// Cached aggregate built by GetAppData. SaveAppData persists it, and ActiveClient and
        /// ActiveBooster read through it.
        /// </summary>
        private static AppData appData;

        public static bool LoggedIn;

        /// <summary>
        /// Set by DBInit. It decides whether GetAppData, AddClient, AddBooster and SaveAppData
        /// treat the client or the booster as the active party.
        /// </summary>
        public static AppType AppType { get; private set; }

        #region data base Connect and Update
        /// <summary>
        /// The device-side file name. It is passed both to IFileHelper for the copy and to
        /// ISQLiteHelper for opening the connection.
        /// </summary>
        static string DATABASE_NAME = "data.db";
        /// <summary>
        /// True once the database file is known to exist on the device, either found there or
        /// written by DBInit.
        /// </summary>
        static bool DBInited = false;

        /// <summary>
        /// Returns null when the file already exists or was copied, and a message string when the
        /// embedded resource is missing or the copy throws before the file is saved. AppType is
        /// stored before the early return, so it is set on every call.
        /// </summary>
        public static string DBInit(AppType appType)
        {
            AppType = appType;
            // The assignment inside the condition records whether the file exists. An existing
            // database is never overwritten, so stored user data survives restarts.
            if (DBInited = DependencyService.Get<IFileHelper>().FileExists(DATABASE_NAME))
                return null;

            try
            {
                var assembly = typeof(MFData).GetTypeInfo().Assembly;
                // The resource name must match the embedded file's namespace path. A wrong name
                // gives a null stream, which is handled just below.
                Stream dbFileStream = assembly.GetManifestResourceStream("SelriVio.Core.DataAccessLayer.SelriVio.db");

                if (dbFileStream == null)
                    return "Ошибка инициализации БД. В ресурсах не найден файл SelriVio.bd";

                // The whole resource is buffered in memory because SaveFile takes a byte array.
                byte[] dbFileBytes = null;
                using (var ms = new MemoryStream())
                {
                    dbFileStream.CopyTo(ms);
                    dbFileBytes = ms.ToArray();
                }
                dbFileStream.Dispose();

                // DBInited takes SaveFile's result. If SaveFile returns false, the method still
                // returns null but DBInited stays false, and DBConnect then reports no connection.
                if (dbFileBytes != null)
                    DBInited = DependencyService.Get<IFileHelper>().SaveFile(DATABASE_NAME, dbFileBytes);
            }
            catch (Exception ex)
            {
                GoogleAnalyticsHelper.SendException("MFData:DBInit " + ex.Message, true);
                // An exception thrown after the file was already saved is reported but not
                // returned, because the database is usable.
                if (!DBInited)
                    return "Ошибка инициализации БД [" + ex.Message + "]";
            }

            return null;
        }

        /// <summary>
        /// Returns true at once when a connection exists. Otherwise it tries DBInit with the stored
        /// AppType, opens the file, and runs DBUpdate only on the call that creates the connection.
        /// </summary>
        static bool DBConnect()
        {
            if (conn != null)
                return true;

            if (!DBInited)
                DBInit(AppType);

            if (!DBInited)
                return false;

            // The field is set before DBUpdate runs, because DBUpdate works through conn directly.
            conn = DependencyService.Get<ISQLiteHelper>().GetConnection(DATABASE_NAME);
            if (conn != null)
                DBUpdate();

            return conn != null;
        }

        /// <summary>
        /// Brings an older database to the columns the model classes expect. Each ALTER is guarded
        /// by a GetTableInfo name check, so running it again adds nothing twice. Any exception
        /// stops the remaining steps and is only reported, so DBConnect still returns true.
        /// </summary>
        static void DBUpdate()
        {
            try
            {
                object[] queryArgs = { };
                string queryText;

                // Turns off foreign-key enforcement for this connection before the Client table is
                // dropped and recreated. Nothing in this method turns it back on.
                queryText = "PRAGMA foreign_keys = 0;";
                conn.Execute(queryText, queryArgs);

                // GetTableInfo lists the table's current columns. A column is added only when no
                // entry has that exact name.
                var columns_Car = conn.GetTableInfo("Car");
                if (columns_Car.FirstOrDefault(x => x.Name == "TankVolume") == null)
                {
                    queryText = "ALTER TABLE Car ADD COLUMN TankVolume INTEGER";
                    conn.Execute(queryText, queryArgs);
                }
                if (columns_Car.FirstOrDefault(x => x.Name == "CarKind") == null)
                {
                    queryText = "ALTER TABLE Car ADD COLUMN CarKind INTEGER";
                    conn.Execute(queryText, queryArgs);
                }

                // These three Client columns must exist before the rebuild script below, because
                // its INSERT … SELECT reads them from the copy of the old table.
                var columns_Client = conn.GetTableInfo("Client");
                if (columns_Client.FirstOrDefault(x => x.Name == "CarNumber") == null)
                {
                    queryText = "ALTER TABLE Client ADD COLUMN CarNumber TEXT";
                    conn.Execute(queryText, queryArgs);
                }
                if (columns_Client.FirstOrDefault(x => x.Name == "PaymentCardsInfo") == null)
                {
                    queryText = "ALTER TABLE Client ADD COLUMN PaymentCardsInfo TEXT";
                    conn.Execute(queryText, queryArgs);
                }
                if (columns_Client.FirstOrDefault(x => x.Name == "AppLang") == null)
                {
                    queryText = "ALTER TABLE Client ADD COLUMN AppLang TEXT";
                    conn.Execute(queryText, queryArgs);
                }

                // The script copies Client to a temporary table, drops and recreates Client with
                // the listed columns, copies rows back by an explicit column list keeping Id, and
                // drops the copy. It has no column-existence guard, unlike the ALTER steps.
                // Columns of the old table that are not in both lists are not carried over.
                queryText = @"
                    PRAGMA foreign_keys = 0;
                    CREATE TABLE sqlitestudio_temp_table AS 
                        SELECT * FROM Client;

                    DROP TABLE Client;

                    CREATE TABLE Client(
                        Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                        PhoneNumber            BIGINT,
                        LastName               STRING(64),
                        FirstName              STRING(32),
                        MiddleName             STRING(32),
                        Photo                  BLOB,
                        Pass                   STRING(4),
                        AllowMessages          BOOLEAN     NOT NULL DEFAULT TRUE,
                        FullTankBlock          BOOLEAN     NOT NULL DEFAULT FALSE,
                        SendMessageBefore15Min BOOLEAN     NOT NULL DEFAULT TRUE,
                        CallBefore10Min        BOOLEAN     NOT NULL DEFAULT FALSE,
                        OfertaAcceptedId       INTEGER,
                        LastAuthDate           DATETIME,
                        ServiceID              BIGINT,
                        CarNumber              TEXT,
                        PaymentCardsInfo       TEXT,
                        AppLang                STRING(3)
                    );

                    INSERT INTO Client(
                        Id, 
                        PhoneNumber, 
                        LastName, 
                        FirstName, 
                        MiddleName, 
                        Photo,
                        Pass,
                        AllowMessages,
                        FullTankBlock,
                        SendMessageBefore15Min,
                        CallBefore10Min,
                        OfertaAcceptedId,
                        LastAuthDate,
                        ServiceID,
                        CarNumber,
                        PaymentCardsInfo,
                        AppLang)
                   SELECT 
                        Id,
                        PhoneNumber,
                        LastName,
                        FirstName,
                        MiddleName,
                        Photo,
                        Pass,
                        AllowMessages,
                        FullTankBlock,
                        SendMessageBefore15Min,
                        CallBefore10Min,
                        OfertaAcceptedId,
                        LastAuthDate,
                        ServiceID,
                        CarNumber,
                        PaymentCardsInfo,
                        AppLang
                    FROM sqlitestudio_temp_table;

                    DROP TABLE sqlitestudio_temp_table;";
                conn.Execute(queryText, queryArgs);

                // Order is a SQL keyword, so the ALTER statements below bracket the table name.
                var columns_Order = conn.GetTableInfo("Order");
                if (columns_Order.FirstOrDefault(x => x.Name == "YKIdempotenceKey") == null)
                {
                    queryText = "ALTER TABLE [Order] ADD COLUMN YKIdempotenceKey STRING(36)";
                    conn.Execute(queryText, queryArgs);
                }
                if (columns_Order.FirstOrDefault(x => x.Name == "YKIdentifier") == null)
                {
                    queryText = "ALTER TABLE [Order] ADD COLUMN YKIdentifier STRING(36)";
                    conn.Execute(queryText, queryArgs);
                }
                if (columns_Order.FirstOrDefault(x => x.Name == "Comment") == null)
                {
                    queryText = "ALTER TABLE [Order] ADD COLUMN Comment STRING(2000)";
                    conn.Execute(queryText, queryArgs);
                }

                // INSERT OR REPLACE keeps a fixed brand and model pair under Id 10002, with the
                // model linked to that brand. Running it again replaces the rows instead of adding
                // duplicates.
                queryText = "INSERT OR REPLACE INTO CarBrand (Id, Name, NameRus) VALUES (10002, 'Другое', 'Другое');";
                conn.Execute(queryText, queryArgs);
                queryText = "INSERT OR REPLACE INTO CarModel (Id, BrandId, Name, NameRus) VALUES (10002, 10002, 'Другое', 'Другое');";
                conn.Execute(queryText, queryArgs);

            }
            catch (Exception ex)
            {
                GoogleAnalyticsHelper.SendException("MFData:DBUpdate " + ex.Message, false);
            }
        }

        #endregion

        #region Business data
        public static List<CarBrand> CarBrands => GetCarBrands();
        /// <summary>
        /// Each CarBrands read calls this. After the first load it returns the same list instance,
        /// so callers that change that list change the cache.
        /// </summary>
        public static List<CarBrand> GetCarBrands()
        {
            if (carBrands != null)
                return carBrands;

            if (conn == null)
                DBConnect();

            if (conn == null)
                return null;

            // Loads brands with their related children and sorts them by Name. Brands whose Name
            // contains Car.CAR_KIND_BOAT are then removed from the cache itself, so GetCarModel
            // never matches them. Brands with a null Name are kept.
            carBrands = conn.GetAllWithChildren<CarBrand>().OrderBy(x=>x.Name).ToList();
            carBrands.RemoveAll(x => x.Name?.Contains(Car.CAR_KIND_BOAT) ?? false);
            return carBrands;
        }

        public static List<CarModel> CarModels => GetCarModels();
        public static List<CarModel> GetCarModels()
        {
            if (carModels != null)
                return carModels;

            if (conn == null)
                DBConnect();

            if (conn == null)
                return null;

            // Models are sorted by BrandId, not by name. Models of the removed boat brands are
            // still listed, because only brands are filtered.
            carModels = conn.GetAllWithChildren<CarModel>().OrderBy(x=>x.BrandId).ToList();
            return carModels;
        }

        public static List<CarColor> CarColors => GetCarColors();
        public static List<CarColor> GetCarColors()
        {
            if (carColors != null)
                return carColors;

            DBConnect();

            if (conn == null)
                return null;

            // Colors are read as plain rows without related children and sorted by Name.
            carColors = conn.Table<CarColor>().OrderBy(x => x.Name).ToList();
            return carColors;
        }

        public static List<FuelType> FuelTypes => GetFuelTypes();
        public static DateTime LastFuelTypeUpdate { get; set; } = DateTime.MinValue;
        public static string FuelCurrency { get; set; } = "руб.";
        public static string FuelVolumeItem { get; set; } = "л.";
        /// <summary>
        /// Built on every read from the two settable parts. With the defaults it gives "руб./л.".
        /// </summary>
        public static string FuelCostItem => FuelCurrency + "/" + FuelVolumeItem;
        public static List<FuelType> GetFuelTypes()
        {
            if (fuelTypes != null)
                return fuelTypes;

            DBConnect();

            if (conn == null)
                return null;

            fuelTypes = conn.Table<FuelType>().ToList();
            return fuelTypes;
        }
        /// <summary>
        /// Writes the cached fuel list back row by row with InsertOrReplace. If the list was never
        /// loaded, it is first read from the database. It does nothing when no connection can be
        /// made.
        /// </summary>
        public static void SaveFuelTypes()
        {
            if (!DBConnect())
                return;

            if (fuelTypes == null)
                GetFuelTypes();

            if (fuelTypes == null)
                return;


            // Entries with an empty Name are removed from the cache itself, so they also disappear
            // from FuelTypes. Rows already stored in the database are not deleted by this.
            fuelTypes.RemoveAll(x => string.IsNullOrEmpty(x.Name));

            foreach (var fuelType in fuelTypes)
                conn.InsertOrReplace(fuelType);
        }

        public static List<OrderStatus> OrderStatuses => GetOrderStatuses();
        public static List<OrderStatus> GetOrderStatuses()
        {
            if (orderStatuses != null)
                return orderStatuses;

            DBConnect();

            if (conn == null)
                return null;

            orderStatuses = conn.Table<OrderStatus>().ToList();
            return orderStatuses;
        }

        public static AppData AppData => GetAppData();
        /// <summary>
        /// Loads the aggregate once. It fills the lookup caches first, then reads the stored
        /// AppData and makes sure the party for the current AppType exists. It returns null only
        /// when no connection can be made.
        /// </summary>
        static AppData GetAppData()
        {
            if (appData != null)
                return appData;

            if (!DBConnect())
                return null;

            // The return values are discarded. These calls only fill the static caches before the
            // stored graph is read.
            GetCarBrands();
            GetCarModels();

            GetCarColors();
            GetFuelTypes();

            // The second argument asks for recursive loading, so nested children such as the
            // client's related objects come in too. Only the first stored AppData row is used, and
            // an empty table gives a fresh object.
            appData = conn.GetAllWithChildren<AppData>(null, true)?.FirstOrDefault();
            if (appData == null)
                appData = new AppData();

            if (AppType == AppType.Client)
            {
                if (appData.ActiveClient == null)
                    appData.ActiveClient = new Client();

                // In the client app, orders are re-sorted and car kinds checked each time the
                // aggregate is first built.
                appData.ActiveClient.SortOrders();
                appData.ActiveClient.CheckCarKinds();
            }
            else if (AppType == AppType.Booster)
            {
                if (appData.ActiveBooster == null)
                    appData.ActiveBooster = new Booster();
            }

            // Whatever the AppType, ActiveClient is non-null when this returns, so the
            // ActiveClient property yields an object after a successful load.
            if (appData.ActiveClient == null)
                appData.ActiveClient = new Client();

            return appData;
        }

        /// <summary>
        /// Makes concurrent SaveAppData calls wait for each other. A waiting call polls every 50 ms
        /// until the running call clears the flag in its finally block.
        /// </summary>
        static bool busy;
        /// <summary>
        /// Returns null on success, and also when AppData was never loaded. It returns a message
        /// when a write throws. It uses conn directly and relies on GetAppData having connected.
        /// </summary>
        public static async Task<string> SaveAppData()
        {
            if (appData == null)
                return null;

            while (busy)
                await Task.Delay(50);

            try
            {
                busy = true;
                if (appData.ActiveClient != null)
                {
                    if (appData.ActiveClient.Cars != null)
                    {
                        foreach (var car in appData.ActiveClient.Cars) // Связи на внешние ключи в субобъекте
                        {
                            // Missing related objects are looked up in the cached lists by their
                            // stored ids before the with-children write. An id that is not in the
                            // cache leaves the property null.
                            if (car.Color == null && car.ColorId > 0)
                                car.Color = CarColors.FirstOrDefault(x => x.Id == car.ColorId);

                            if (car.Model == null && car.ModelId > 0)
                                car.Model = CarModels.FirstOrDefault(x => x.Id == car.ModelId);

                            if (car.FuelType == null && car.FuelTypeId > 0)
                                car.FuelType = FuelTypes.FirstOrDefault(x => x.Id == car.FuelTypeId);
                        }
                        conn.InsertOrReplaceAllWithChildren(appData.ActiveClient.Cars);
                    }
                    if (appData.ActiveClient.Orders != null)
                        conn.InsertOrReplaceAllWithChildren(appData.ActiveClient.Orders.ToList());
                    conn.InsertOrReplaceWithChildren(appData.ActiveClient); 
                }

                if (appData.ActiveBooster != null)
                    conn.InsertOrReplaceWithChildren(appData.ActiveBooster);

                // Dependent rows are written first, then the client and booster, and the AppData
                // row last.
                conn.InsertOrReplaceWithChildren(appData);

                if (AppType == AppType.Client)
                    ActiveClient.SortOrders();
            }
            catch (Exception ex)
            {


                // The exception message is returned to the caller and is not reported elsewhere.
                return "Ошибка при сохранении данных в БД " + ex.Message;
            }
            finally
            {
                busy = false;
            }
            return null;
        }

        /// <summary>
        /// Reading ActiveClient goes through AppData, so the first access triggers the full
        /// GetAppData load.
        /// </summary>
        public static Client ActiveClient => AppData.ActiveClient;
        public static Booster ActiveBooster => AppData.ActiveBooster;

        /// <summary>
        /// In the client app, an active client with the same ServiceID is reused, and its phone is
        /// updated only when a positive number is given. Otherwise a stored client is matched by
        /// phone or ServiceID with the same IsOrg. A zero phone also matches stored clients whose
        /// phone is zero. A new client goes only into the cached list and reaches the database
        /// through a later SaveAppData while it is active.
        /// </summary>
        public static Client AddClient(long phoneNumber, long serviceID, string appLang="en", bool isOrg = false)
        {
            if (AppType == AppType.Client)
            {
                // With no active client, the null-conditional comparison is false, so the code
                // falls through to the search.
                if (ActiveClient?.ServiceID == serviceID)
                {
                    if (phoneNumber > 0)
                        ActiveClient.PhoneNumber = phoneNumber;
                    return ActiveClient;
                }
            }

            var cl = AllClients.FirstOrDefault(c => (c.PhoneNumber == phoneNumber || c.ServiceID == serviceID) && c.IsOrg == isOrg);

            if (cl == null)
            {
                cl = new Client
                {
                    IsOrg = isOrg,
                    PhoneNumber = phoneNumber,
                    ServiceID = serviceID,
                    AllowMessages = false,
                    SendMessageBefore15Min = false,
                    CallBefore10Min = false,
                    AppLang = appLang
                };
                AllClients.Add(cl);
            }
            // In the booster app, the client is found or created but does not become active.
            if (AppType == AppType.Client)
                AppData.ActiveClient = cl;
            return cl;
        }

        /// <summary>
        /// Finds or creates an organization client keyed by car number. The lookup matches on
        /// CarNumber alone, without checking IsOrg.
        /// </summary>
        public static Client AddClient(string carNumber, string appLang)
        {
            if (AppType == AppType.Client)
            {
                if (ActiveClient?.CarNumber == carNumber)
                    return ActiveClient;
            }

            var cl = AllClients.FirstOrDefault(c => c.CarNumber == carNumber);

            if (cl == null)
            {
                cl = new Client
                {
                    IsOrg = true,
                    CarNumber = carNumber,
                    AllowMessages = false,
                    SendMessageBefore15Min = false,
                    CallBefore10Min = false,
                    AppLang = appLang
                };
                AllClients.Add(cl);
            }
            if (AppType == AppType.Client)
                AppData.ActiveClient = cl;
            return cl;
        }

        /// <summary>
        /// Only the stored password is cleared before the client is detached. The client row itself
        /// stays in the database; the detached state is saved too, so the next start registers.
        /// </summary>
        public static async void DropActiveClient()
        {
            if (appData.ActiveClient != null)
            {
                appData.ActiveClient.Pass = null;
                await SaveAppData();
            }
            appData.ActiveClient = null;
            await SaveAppData();
        }

        /// <summary>
        /// A booster is matched by phone or ServiceID, and otherwise a blank one is added to the
        /// cached list. The ids are written only when positive, so a zero argument keeps the stored
        /// value. For example, AddBooster(0, 7) matches by ServiceID 7 and leaves the phone as
        /// stored.
        /// </summary>
        public static Booster AddBooster(long phoneNumber, long serviceID)
        {
            if (!DBConnect())
                return null;



            var boo = AllBoosters.Where(c => c.PhoneNumber == phoneNumber || c.ServiceID == serviceID).FirstOrDefault();

            if (boo == null)
            {
                boo = new Booster();
                AllBoosters.Add(boo);
            }

            if (phoneNumber > 0)
                boo.PhoneNumber = phoneNumber;
            if (serviceID > 0)
                boo.ServiceID = serviceID;
            if (AppType == AppType.Booster)
                AppData.ActiveBooster = boo;

            return boo;
        }

        /// <summary>
        /// Grows a brand name one word at a time and stops at the first prefix that names a cached
        /// brand. For "Land Rover Defender", "Land" fails, "Land Rover" matches, and the model name
        /// becomes "Defender". It returns null when no prefix matches or the brand has no Models
        /// list.
        /// </summary>
        public static CarModel GetCarModel(string fullModelName)
        {
            if (CarBrands == null || CarBrands.Count == 0)
                return null;

            var words = fullModelName.Split(' ');
            CarBrand brand = null;

            for (int wordCount = 0; wordCount < words.Length; wordCount++)
            {
                // The prefix is rebuilt from the first word on each pass: words 0 through
                // wordCount joined by spaces.
                var brandName = words[0];
                for (int i = 1; i <= wordCount; i++)
                    brandName += " " + words[i];

                brand = CarBrands.Where(x => x.Name == brandName).FirstOrDefault();
                if (brand != null)
                    break;
            }

            if (brand == null || brand.Models == null)
                return null;

            // Replace removes every occurrence of the brand name from the full string, not only
            // the leading one, and Trim then drops the surrounding spaces.
            var modelName = fullModelName.Replace(brand.Name, string.Empty).Trim();
            return brand.Models.Where(x => x.Name == modelName).FirstOrDefault();
        }

        public static CarColor GetCarColor(string colorHexString)
        {
            if (CarColors == null || CarColors.Count == 0)
                return null;

            // This is an exact, case-sensitive string comparison against HexString.
            return CarColors.Where(x => x.HexString == colorHexString).FirstOrDefault();
        }

        public static FuelType GetFuelType(int fuelTypeId)
        {
            if (FuelTypes == null || FuelTypes.Count == 0)
                return null;

            return FuelTypes.FirstOrDefault(x => x.Id == fuelTypeId);
        }

        /// <summary>
        /// Returns the cached fuel type with this exact name. Otherwise it returns a new, unsaved
        /// FuelType whose Id is one past the highest cached Id. For ids 1, 2 and 5 the new Id is 6,
        /// and for an empty list DefaultIfEmpty gives 0, so the new Id is 1. The new object is not
        /// added to the cache.
        /// </summary>
        public static FuelType GetFuelType(string fuelTypeName)
        {
            if (string.IsNullOrEmpty(fuelTypeName))
                return null;

            // With no connection, an empty list is stored in the cache. From then on the FuelTypes
            // getter returns this list and no longer tries the database.
            if (FuelTypes == null)
                fuelTypes = new List<FuelType>();

            var ft = FuelTypes.FirstOrDefault(x => x.Name == fuelTypeName);
            if (ft != null)
                return ft;

            return new FuelType
            {
                Id = fuelTypes.Select(x => x.Id).DefaultIfEmpty().Max() + 1,
                Name = fuelTypeName
            };
        }

        public static List<int> PaymentTypes = new List<int>
        {
            0
        };

        public static List<Client> AllClients => GetAllClients();
        static List<Client> allClients;
        public static List<Client> GetAllClients()
        {
            if (allClients != null)
                return allClients;

            if (!DBConnect())
                return null;

            // Clients are loaded with their direct children. Clients created by AddClient are
            // added to this cached list, not to the database.
            allClients = conn.GetAllWithChildren<Client>()?.ToList();
            return allClients;
        }

        public static List<Car> AllCars => GetAllCars();
        static List<Car> allCars;
        public static List<Car> GetAllCars()
        {
            if (allCars != null)
                return allCars;

            if (!DBConnect())
                return null;

            allCars = conn.GetAllWithChildren<Car>()?.ToList();
            return allCars;
        }

        static List<Order> freeOrders = new List<Order>();
        /// <summary>
        /// FreeOrders and BoosterOrders always return the same list instance, so callers fill and
        /// clear its contents in place.
        /// </summary>
        public static List<Order> FreeOrders { get => freeOrders; }

        static List<Order> boosterOrders = new List<Order>();
        public static List<Order> BoosterOrders { get => boosterOrders; }

        public static List<Booster> AllBoosters => GetAllBoosters();
        static List<Booster> allBoosters;
        public static List<Booster> GetAllBoosters()
        {
            if (allBoosters != null)
                return allBoosters;

            if (!DBConnect())
                return null;

            allBoosters = conn.GetAllWithChildren<Booster>()?.ToList();
            return allBoosters;
        }

        /// <summary>
        /// Held only in memory; nothing in this class loads or stores it.
        /// </summary>
        public static List<CompanyCar> CompanyCars = new List<CompanyCar>();

        static List<PayOnlineDeclined> payOnlineDeclinedList;
        public static List<PayOnlineDeclined> PayOnlineDeclinedList => GetPayOnlineDeclinedList();
        public static List<PayOnlineDeclined> GetPayOnlineDeclinedList()
        {
            if (payOnlineDeclinedList != null)
                return payOnlineDeclinedList;

            DBConnect();

            if (conn == null)
                return null;

            // Read as plain rows without related children, and cached like the other lists.
            payOnlineDeclinedList = conn.Table<PayOnlineDeclined>().ToList();
            return payOnlineDeclinedList;
        }

        #endregion

        #region Fuel History
        /// <summary>
        /// Returns null both on success and when no connection can be made. A write failure is
        /// reported and its message returned.
        /// </summary>
        public static string SaveEntity(Entity entity)
        {
            if (!DBConnect())
                return null;

            try
            {
                conn.InsertOrReplace(entity);
                return null;
            }
            catch (Exception ex)
            {
                GoogleAnalyticsHelper.SendException("MFData:SaveEntity " + ex.Message, false);
                return ex.Message;
            }
        }

        /// <summary>
        /// The same return rules as SaveEntity, applied to deleting the row.
        /// </summary>
        public static string DeleteEntity(Entity entity)
        {
            if (!DBConnect())
                return null;

            try
            {
                conn.Delete(entity);
                return null;
            }
            catch (Exception ex)
            {
                GoogleAnalyticsHelper.SendException("MFData:DeleteEntity " + ex.Message, false);
                return ex.Message;
            }
        }

        #endregion

        #region Localization

        private static readonly string DefaultAppLang = "en";
        /// <summary>
        /// Updated by SetCurrentCulture to the matched language's LangReduction.
        /// </summary>
        public static string CurrentAppLang { get; set; } = DefaultAppLang;
        public static Language CurrentAppLanguage { get; set; } = null;
        public static CountrySetting CurrentCountrySetting { get; set; } = null;
        public static System.Globalization.CultureInfo CurrentCulture { get; private set; } = null;

        public static Translations Translations { get; set; } = null;
        public static Dictionary<string, string> DefaultTranslationsEN { get; private set; } = new Dictionary<string, string>
        {
            { "system-request", "Запрос" },
            { "system-response", "Ответ" },
            { "system-closeapp", "Закрыть приложение?" },
            { "dialog-ok", "OK" },
            { "dialog-yes", "Да" },
            { "dialog-no", "Нет" },
            { "dialog-error", "Ошибка" }
        };
        /// <summary>
        /// DefaultTranslations is set from DefaultTranslationsEN through a static initializer, so it
        /// is declared after it: static initializers run in declaration order.
        /// </summary>
        public static Dictionary<string, string> DefaultTranslations = DefaultTranslationsEN;

        public static string CurrentPhoneMask { get; set; } = null;

        public static bool IsCultureSetUp { get; private set; } = false;
        /// <summary>
        /// Language precedence is the explicit argument, then the first two letters of the active
        /// client's AppLang, then the saved setting, then the device culture. Only the device path
        /// fills in the full culture code; for example, "ru-RU" gives lang "ru" and cultureCode
        /// "ru-RU"; the others use the language itself. IsCultureSetUp stays false if no language
        /// is found or a call throws.
        /// </summary>
        public static async Task<bool> SetCurrentCulture(string langCode = "")
        {
            // Cleared first, so a false result or a thrown call leaves it false.
            IsCultureSetUp = false;

            string lang = langCode;
            string cultureCode = string.Empty;
            // Languages are fetched before the match below, which searches MFService.Languages.
            await MFService.GetLanguages();

            var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

            if (string.IsNullOrEmpty(lang))
            {
                if (string.IsNullOrEmpty(ActiveClient?.AppLang))
                {
                    // The assignment inside the condition takes the saved setting into lang. The
                    // device culture is consulted only when that setting is empty too.
                    if (string.IsNullOrEmpty(lang = Settings.AppLang))
                    {
                        // With no device culture, the value falls back to DefaultAppLang, giving
                        // "en".
                        cultureCode = ci?.Name ?? DefaultAppLang;
                        if (cultureCode.Length >= 2)
                            lang = cultureCode.Substring(0, 2);
                    }
                }
                else
                {
                    // Only the first two letters of the client's AppLang are used. If that result
                    // is empty, the device's two-letter language is used, and then "en".
                    lang = ActiveClient?.AppLang.Substring(0, 2);
                    if (string.IsNullOrEmpty(lang))
                        lang = ci?.TwoLetterISOLanguageName?.ToLower() ?? DefaultAppLang;
                    cultureCode = lang;
                }
            }
            if (string.IsNullOrEmpty(cultureCode))
                cultureCode = lang;

            // The match is a case-insensitive prefix match on LangReduction. If nothing matches,
            // the first English entry is used, and if that is missing too, the method returns
            // false before changing any culture.
            CurrentAppLanguage = MFService.Languages?.FirstOrDefault(x => x.LangReduction.StartsWith(lang, StringComparison.OrdinalIgnoreCase));
            if (CurrentAppLanguage == null)
                CurrentAppLanguage = MFService.Languages?.FirstOrDefault(x => x.LangReduction.StartsWith(DefaultAppLang, StringComparison.OrdinalIgnoreCase));

            if (CurrentAppLanguage == null)
                return false;

            CurrentAppLang = CurrentAppLanguage.LangReduction;

            // The previous country's phone mask is kept so that a language switch stays on the
            // same country when the new settings list has it. Otherwise the first setting in the
            // list is chosen.
            var curMask = CurrentCountrySetting?.countryPhoneMask;

            await MFService.GetCountrySettings(CurrentAppLanguage.LangReduction);
            if (MFService.CountrySettings?.Count > 0)
            {
                CountrySetting cur = null;
                if (curMask != null)
                    cur = MFService.CountrySettings.FirstOrDefault(x => x.countryPhoneMask == curMask);

                if (cur == null)
                    cur = MFService.CountrySettings[0];
                CurrentCountrySetting = cur;
            }
            // Translations, colors and order statuses are fetched one after another in the chosen
            // language.
            await MFService.GetTranslations(CurrentAppLanguage.LangReduction);

            await MFService.GetCarColors(CurrentAppLanguage.LangReduction);

            await MFService.GetOrderStatuses(CurrentAppLanguage.LangReduction);

            await MFService.UpdateAboutInfo();



            Data.UpdateShopInfo(await MFService.GetShopData());

            // Fuel prices are refreshed only for a client with a service phone number. Without a
            // country setting, the coordinates are 0, 0.
            if (!string.IsNullOrEmpty(ActiveClient?.ServicePhoneNumber))
                await MFService.RefreshFuelList(CurrentCountrySetting?.Lat ?? 0, CurrentCountrySetting?.Lng ?? 0);

            // The culture is tried in this order: cultureCode, then the bare language, then the
            // device culture name or "en". The last constructor is not guarded, so if it throws,
            // the exception leaves the method.
            try
            {
                CurrentCulture = new System.Globalization.CultureInfo(cultureCode);
            }
            catch
            {
                try
                {
                    CurrentCulture = new System.Globalization.CultureInfo(lang);
                }
                catch
                {
                    cultureCode = ci?.Name ?? DefaultAppLang;
                    CurrentCulture = new System.Globalization.CultureInfo(cultureCode);
                }
            }
            // The culture becomes the default for threads created afterwards and is also passed to
            // the platform through ILocalize.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = CurrentCulture;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = CurrentCulture;
            DependencyService.Get<ILocalize>().SetCurrentCultureInfo(CurrentCulture);

            IsCultureSetUp = true;
            return true;
        }
        #endregion
    }
}
