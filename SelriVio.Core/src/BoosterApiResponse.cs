/*
 * Plain data classes with settable members and no logic. They hold an order record, registration,
 * user, driver, promo, cost, vehicle, color and status records, and a response type that nests
 * several of them. A second group holds phone-validation, language and country settings. Nothing
 * here validates or converts a value, so each member keeps whatever is assigned to it. Most
 * value-typed members are nullable, so an unset number or date stays null rather than reading as
 * zero. The non-nullable ones start at 0 or false.
 */
using System;
using System.Collections.Generic;

namespace SelriVio.Core
{
    /// <summary>
    /// Members with similar names, such as ID_ORDER, OrderID and OrderId, are independent
    /// properties with different types. Setting one leaves the others unchanged, so code reading an
    /// order has to pick the one that was actually filled.
    /// </summary>
    public class BoosterApiOrder
    {
        public string FAM { get; set; }

        public string NAME { get; set; }

        public string PHONE { get; set; }

        public long? ID_ORDER { get; set; }

        public long? OrderID { get; set; }

        public long? FK_NIC_ID { get; set; }

        public long? ID { get; set; }

        public string GOSNOMER { get; set; }

        public string CarNumber { get; set; }

        public string clr { get; set; }

        public string CarColor { get; set; }

        /// <summary>
        /// Date- and time-like values in this class are plain strings, so no format is enforced and
        /// parsing is left to the caller. Only podtvergdenie is typed as DateTime?.
        /// </summary>
        public string ORDERDATE { get; set; }

        public int? HATCH { get; set; }

        public string Address { get; set; }

        public string OrderAddress { get; set; }

        public int? NIC_ID_BOOSTER { get; set; }

        public string Type_top { get; set; }

        public string FuelName { get; set; }

        public decimal? Amount_top { get; set; }

        public decimal? OrderCarLiters { get; set; }

        public decimal? vTOTALLITRS { get; set; }

        public decimal? Liters { get; set; }

        public string DateFrom { get; set; }

        public string OrderTimeSt { get; set; }

        public string DateTo { get; set; }

        public string ApprDelivTimeSt { get; set; }

        public int? Progress { get; set; }

        public int? Status { get; set; }

        public string DateCompletion { get; set; }

        public decimal? Cost { get; set; }

        public decimal? Price { get; set; }

        public decimal? COSTOPL { get; set; }

        public string markaavto { get; set; }

        public string CarID { get; set; }

        public DateTime? podtvergdenie { get; set; }

        public int? kFullTankBlock { get; set; }

        public int? OrderCarFullTank { get; set; }

        public int? FullTankBlock { get; set; }

        public decimal? ostatok_sredstv { get; set; }

        public string paymentID { get; set; }

        public string vdesc { get; set; }

        public int? sCallBefore10Min { get; set; }

        public int? sCallMeNow { get; set; }

        public int? CallBefore10Min { get; set; }

        public int? CallMeNow { get; set; }

        public int? vSendMessageBefore15Min { get; set; }

        public string orderComment { get; set; }

        public string orderCurrency { get; set; }

        public string orderVolumeItem { get; set; }

        public int? CarKind { get; set; }

        public int? ClientID { get; set; }

        public string ClientName { get; set; }

        public string ClientContactName { get; set; }

        public string ClientPhone { get; set; }

        public int? OrderStatus { get; set; }

        public string OrderDateCompletion { get; set; }

        public string OrderDateFrom { get; set; }

        public string OrderDateTo { get; set; }

        /// <summary>
        /// These position values are strings, unlike BOOSTER_LAT and BOOSTER_LNG below, which are
        /// double?. Turning one into the other needs explicit parsing, and double.Parse follows the
        /// current culture's decimal separator.
        /// </summary>
        public string OrderPosX { get; set; }

        public string OrderPosY { get; set; }

        public string CarName { get; set; }

        public string CarFuelType { get; set; }

        public string sLatitude { get; set; }

        public string vLongitude { get; set; }

        public string iscash { get; set; }

        public string BOOSTER_FIO { get; set; }

        public string BOOSTER_PHONE { get; set; }

        public double? BOOSTER_LAT { get; set; }

        public double? BOOSTER_LNG { get; set; }

        public int? BOOSTER_TIME_ARRIVAL { get; set; }

        public string BOOSTER_LAST_TIME_UPDATE { get; set; }

        /// <summary>
        /// Unlike the nullable identifiers above, OrderId is a plain int. An instance where it was
        /// never assigned reads 0, which cannot be told apart from a real 0.
        /// </summary>
        public int OrderId { get; set; }
        public string OrderDate { get; set; }
        public string OrderAutoName { get; set; }
        public string OrderFuelName { get; set; }
        public string OrderFuelQuantity { get; set; }
        public int? OrderFuelFullTank { get; set; }
        public long? BOOSTER_ID { get; set; }
    }

    /// <summary>
    /// Flat record of strings plus a nullable CarKind. None of its values is checked or formatted
    /// here, so a new instance has every member null.
    /// </summary>
    public class BoosterApiRegData
    {
        public string markaavto { get; set; }

        public string type { get; set; }

        public string CarCol { get; set; }

        public string FTYPE { get; set; }

        public string CarNUM { get; set; }

        public string NAME { get; set; }

        public string SECONDNAME { get; set; }

        public string CCD { get; set; }

        public string CVC { get; set; }

        public string ExpDate { get; set; }

        public int? CarKind { get; set; }
    }

    public class BoosterApiUser
    {
        public int? NIC_ID { get; set; }

        public string NIC_PHONE { get; set; }

        public string NIC_FAM { get; set; }

        public string NIC_NAME { get; set; }

        public string NIC_OTCH { get; set; }

        /// <summary>
        /// Null when no date was assigned, rather than DateTime.MinValue.
        /// </summary>
        public DateTime? NIC_id_reg_date { get; set; }

        public string NIC_USERSAPPIN { get; set; }

        /// <summary>
        /// Non-nullable, so an unset value reads as false.
        /// </summary>
        public bool allowMessages { get; set; }

        public string Email { get; set; }
    }

    public class BoosterApiBooster
    {
        public int? vNIC_ID_BOOSTER { get; set; }

        public string vGOSNOMER { get; set; }

        public string vPHONE { get; set; }

        public string vFIO { get; set; }
    }

    /// <summary>
    /// ptype and ppercent_value are short?, which limits them to -32768..32767. Every member starts
    /// as null.
    /// </summary>
    public class BoosterApiPromo
    {
        public decimal? pvalue { get; set; }
        public short? ptype { get; set; }
        public short? ppercent_value { get; set; }
        public decimal? pmin_threshold { get; set; }
        public string pname { get; set; }
    }

    public class BoosterOrderCost
    {
        public string result { get; set; }
        public string Descriptor { get; set; }
        public string mess { get; set; }
        public decimal? Summa { get; set; }
    }

    public class BoosterAutomobile
    {
        public string AutoNomer { get; set; }
        public string AutoName { get; set; }
        public string AutoId { get; set; }
        public double? Glonass_lat { get; set; }
        public double? Glonass_lng { get; set; }
    }

    public class BoosterCarColor
    {
        public string colorName { get; set; }

        public string colorHex { get; set; }
    }

    public class BoosterOrderStatus
    {
        /// <summary>
        /// IsActive is an int rather than a bool, so callers compare it with a number. A new
        /// instance has Value 0 and IsActive 0.
        /// </summary>
        public int Value { get; set; }
        public string Name { get; set; }
        public int IsActive { get; set; }
    }

    public class BoosterApiResponse
    {
        /// <summary>
        /// request and response are public fields, not auto-properties. Code that enumerates only
        /// properties through reflection will skip them.
        /// </summary>
        public string request;

        public string response;

        public string result { get; set; }

        public string vDescriptor { get; set; }

        public string Cell { get; set; }

        public string vdescript { get; set; }

        public string ID { get; set; }

        public long? OrderID { get; set; }

        public string kSMSConfirmation { get; set; }

        public long ? ID_BOOSTER { get; set; }

        public BoosterApiUser vUser { get; set; }

        public string uPin { get; set; }

        public string sURL { get; set; }

        public int? right { get; set; }

        public int? NIC_ID_BOOSTER { get; set; }

        public bool hasAnchor { get; set; }

        public decimal? discountrate { get; set; }

        public string Currency { get; set; }

        public string VolumeItem { get; set; }

        public string message { get; set; }

        public string mess { get; set; }

        public decimal ? Summa { get; set; }

        /// <summary>
        /// These collections are nested: each outer element is itself a list, and either level can
        /// be null or empty. Reading ORDERs[0][0] therefore needs checks on both levels. promoparam
        /// is the only single-level list of records in this class.
        /// </summary>
        public List<List<BoosterApiRegData>> vRegInform { get; set; }

        public List<List<BoosterApiFuel>> FUEL { get; set; }

        public List<List<BoosterApiOrder>> ORDERs { get; set; }

        public List<List<BoosterApiOrder>> vODERS { get; set; }

        public List<List<BoosterApiOrder>> ReqOrder { get; set; }

        public List<List<BoosterApiBooster>> sBooster { get; set; }

        public List<List<BoosterApiOrder>> vAuto { get; set; }

        public List<BoosterApiPromo> promoparam { get; set; }

        public string tdsURL { get; set; }

        public List<List<int>> PaymentTypes { get; set; }

        public List<List<BoosterAutomobile>> Automobilies { get; set; }

        /// <summary>
        /// Result (bool) and result (string) are separate properties that differ only in case. An
        /// unassigned Result reads as false.
        /// </summary>
        public bool Result { get; set; }

        public string ErrorMessage { get; set; }

        public long? ServiceID { get; set; }

        public string Error { get; set; }

        /// <summary>
        /// UserId and OrdersCount are non-nullable ints, so they read 0 when never assigned.
        /// </summary>
        public int UserId { get; set; }

        public string UserAutoName { get; set; }

        public string UserFuel { get; set; }

        public int OrdersCount { get; set; }

        public List<List<BoosterApiOrder>> Orders { get; set; }

        /// <summary>
        /// Public field, not a property. It starts as false.
        /// </summary>
        public bool RequestDone;
    }

    public class PhoneValidationData
    {
        public bool Result { get; set; }

        public bool SMSSended { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// ServiceID is a plain long here but long? in BoosterApiResponse. Copying it across needs
        /// a null check or GetValueOrDefault(), since a long? does not convert implicitly to long.
        /// </summary>
        public long ServiceID { get; set; }
    }

    public class Language
    {
        public string LangName { get; set; }
        public string LangReduction { get; set; }
    }

    public class CountrySetting
    {
        /// <summary>
        /// The initializer runs on construction, so a new instance holds "RU" until something
        /// assigns another value. Assigning null replaces it with null.
        /// </summary>
        public string countryCode { get; set; } = "RU";
        public string countryName { get; set; }
        public string countryPhoneMask { get; set; }
        /// <summary>
        /// Lat and Lng stay null when not set, as do countryName and countryPhoneMask. Only
        /// countryCode has a starting value.
        /// </summary>
        public double? Lat { get; set; }
        public double? Lng { get; set; }
    }
}
