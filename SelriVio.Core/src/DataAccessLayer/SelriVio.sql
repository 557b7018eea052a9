-- The bundled database that MFData.DBInit copies on first start.
-- Build: sqlite3 SelriVio.db < SelriVio.sql
CREATE TABLE AppData (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, ActiveClientId INTEGER, ActiveBoosterId INTEGER);
CREATE TABLE Client (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, PhoneNumber BIGINT, LastName STRING(64), FirstName STRING(32), MiddleName STRING(32), Photo BLOB, Pass STRING(4),
    AllowMessages BOOLEAN NOT NULL DEFAULT TRUE, FullTankBlock BOOLEAN NOT NULL DEFAULT FALSE, SendMessageBefore15Min BOOLEAN NOT NULL DEFAULT TRUE, CallBefore10Min BOOLEAN NOT NULL DEFAULT FALSE,
    OfertaAcceptedId INTEGER, LastAuthDate DATETIME, ServiceID BIGINT, CarNumber TEXT, PaymentCardsInfo TEXT, AppLang STRING(3));
CREATE TABLE Car (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, ClientId INTEGER, Number TEXT, CarName TEXT, Photo BLOB, CarKind INTEGER, TankVolume INTEGER, ColorId INTEGER, ModelId INTEGER, FuelTypeId INTEGER);
CREATE TABLE CarBrand (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Name TEXT, NameRus TEXT);
CREATE TABLE CarModel (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, BrandId INTEGER, Name TEXT, NameRus TEXT);
CREATE TABLE CarColor (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Name TEXT, HexString TEXT);
CREATE TABLE FuelType (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Name TEXT, ServiceId INTEGER, Price REAL, ServiceFee REAL, FullTankCost REAL, MinQuantity REAL, MaxQuantity REAL, DateActual BIGINT);
CREATE TABLE OrderStatus (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Name TEXT, IsActive BOOLEAN);
CREATE TABLE [Order] (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Number INTEGER, ClientId INTEGER, CarId INTEGER, CreditCardId INTEGER, BoosterId INTEGER, StatusId INTEGER, FuelTypeId INTEGER,
    Liters REAL, Cost REAL, OrderDate BIGINT, DeliveryDate BIGINT, TimeToAllowRepeatCall BIGINT, FromDate BIGINT, ToDate BIGINT, Address TEXT, AdditionalInfo TEXT, RejectReason TEXT, Comment STRING(2000),
    Latitude REAL, Longitude REAL, ServiceId BIGINT, ExecuteId INTEGER, PaymentURL TEXT, POTID BIGINT, POTStatus TEXT, POTPareq TEXT, POTPD TEXT, POTAscUrl TEXT, POTPares TEXT, POTRebillAnchor TEXT,
    YKIdempotenceKey STRING(36), YKIdentifier STRING(36));
CREATE TABLE Booster (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, ServiceID BIGINT, PhoneNumber BIGINT, LastName TEXT, FirstName TEXT, MiddleName TEXT, CarNumber TEXT, Photo BLOB);
CREATE TABLE CreditCard (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, ClientId INTEGER, Actual BOOLEAN, Number TEXT, CVC INTEGER, ExpiredDate BIGINT);
CREATE TABLE Oferta (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Text TEXT, AcceptDate BIGINT);
CREATE TABLE PayOnlineLog (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, OrderId INTEGER);
CREATE TABLE PayOnlineDeclined (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL);

INSERT INTO CarBrand (Id, Name, NameRus) VALUES (1, 'BMW', 'БМВ'), (2, 'Lada', 'Лада'), (3, 'Toyota', 'Тойота'), (4, 'Лодка Yamaha', 'Лодка Ямаха');
INSERT INTO CarModel (Id, BrandId, Name, NameRus) VALUES (1, 1, 'X5', 'X5'), (2, 1, '320i', '320i'), (3, 2, 'Granta', 'Гранта'), (4, 2, 'Vesta', 'Веста'),
    (5, 3, 'Camry', 'Камри'), (6, 3, 'Corolla', 'Королла'), (7, 3, 'RAV4', 'RAV4'), (8, 4, 'F40', 'F40');
INSERT INTO CarColor (Id, Name, HexString) VALUES (1, 'White', 'FFFFFF'), (2, 'Black', '000000'), (3, 'Silver', 'C0C0C0'), (4, 'Red', 'FF0000');
INSERT INTO FuelType (Id, Name, ServiceId, Price, ServiceFee, FullTankCost, MinQuantity, MaxQuantity, DateActual) VALUES
    (1, 'AI-92', 1, 0, 0, 0, 10, 1000, 0), (2, 'AI-95', 2, 0, 0, 0, 10, 1000, 0), (3, 'Diesel', 3, 0, 0, 0, 10, 1000, 0);
INSERT INTO OrderStatus (Id, Name, IsActive) VALUES (0, 'New', 1), (1, 'Accepted', 1), (2, 'Cancelled', 0), (3, 'Delivered', 0), (4, 'Driver assigned', 1), (5, 'Driver on the way', 1);
