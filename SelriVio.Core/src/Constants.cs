/*
 * Defines the app's enums, mainly BoosterApiCommand, whose members each carry a query-string
 * template for one server command plus the number of {n} placeholders it takes. Each template
 * starts with the vCMD name and takes its arguments by position. The values given for a command
 * must therefore follow the placeholder numbers exactly. Some members share a command name or even
 * an identical template across the client, client-org and booster groups. Changing one template
 * does not change its twins.
 */
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace SelriVio.Core
{
    /// <summary>
    /// Names the two roles the app can run as.
    /// </summary>
    public enum AppType
    {
        Client,
        Booster
    }

    /// <summary>
    /// Holds a single member, so its only value is Registration (0).
    /// </summary>
    public enum ClientStatus
    {
        Registration
    }
    
    /// <summary>
    /// Members are numbered by declaration order, so inserting one shifts the numeric value of
    /// every member after it. In each template here the attribute's second argument equals the
    /// count of distinct placeholders, {0} up to count minus one.
    /// </summary>
    public enum BoosterApiCommand
    {
        [BoosterApiCommand("vCMD=RegStart&sLog={0}", 1)]
        RegStart,
        [BoosterApiCommand("vCMD=RegStartResp&uID={0}", 1)]
        RegStartResponse,
        [BoosterApiCommand("vCMD=RegCellSMSConfirm&uConfirm={0}&uID={1}", 2)]
        SmsConfirmation,
        /// <summary>
        /// Uses the same command as SmsConfirmation, but the confirmation value is written into the
        /// template, leaving only the user id as an argument.
        /// </summary>
        [BoosterApiCommand("vCMD=RegCellSMSConfirm&uConfirm=000000&uID={0}", 1)]
        SmsConfirmationFake,
        /// <summary>
        /// Takes eleven positional arguments, {0} through {10}, matching the count 11.
        /// </summary>
        [BoosterApiCommand("vCMD=RegData&ID={0}&FIO={1}&NAME={2}&Mark={3}&CarColor={4}&FuelType={5}&CarNumber={6}&CCD={7}&CVC={8}&ExpDate={9}&Pass={10}", 11)]
        RegData,
        [BoosterApiCommand("vCMD=vSendUsPin&ID={0}", 1)]
        RestorePassword,
        // Order.
        [BoosterApiCommand("vCMD=OrderCreation&ID={0}&FIO={1}&NAME={2}&AddRess={3}&NumOfLiters={4}&Cost={5}&Mark={6}&CarColor={7}&FuelType={8}&CarNumber={9}&OrderPeriodFrom={10}&OrderPeriodTo={11}&AddInformation={12}&FullTankBlock={13}&SendMessageBefore15Min={14}&CallBefore10Min={15}&sCallMeNow={16}&sLong={17}&sLat={18}&promo={19}&iscash={20}&type_top_cost={21}&orderComment={22}&CarKind={23}", 24)]
        OrderCreate,
        /// <summary>
        /// Response-named members are separate commands with their own templates; this one takes
        /// the user id and the order id.
        /// </summary>
        [BoosterApiCommand("vCMD=OrderCreationResp&ID={0}&OrderID={1}", 2)]
        OrderCreateResp,
        /// <summary>
        /// Takes twenty-three arguments in an order unlike OrderCreate's: NumOfLiters is {9} here
        /// but {4} there, so one argument list cannot serve both.
        /// </summary>
        [BoosterApiCommand("vCMD=OrderEdit&ID={0}&OrderID={1}&FIO={2}&NAME={3}&AddRess={4}&Cost={5}&Mark={6}&CarColor={7}&FuelType={8}&NumOfLiters={9}&CarNumber={10}&CCD={11}&CVC={12}&ExpDate={13}&OrderPeriodFrom={14}&OrderPeriodTo={15}&AddInformation={16}&FullTankBlock={17}&SendMessageBefore15Min={18}&CallBefore10Min={19}&sCallMeNow={20}&sLong={21}&sLat={22}", 23)]
        OrderEdit,
        [BoosterApiCommand("vCMD=setYKPayment&OrderId={0}&YKPaymentId={1}&PayedSum={2}&YKPaymentStatus={3}&ErrorMessage={4}", 5)]
        OrderSetYKPayment,
        /// <summary>
        /// The command name here is ReqOreder, which differs from the ReqOrder used by
        /// ClientOrgGetOrders and BoosterOrdersReq.
        /// </summary>
        [BoosterApiCommand("vCMD=ReqOreder&ID={0}", 1)]
        OrderGetInfo,
        [BoosterApiCommand("vCMD=ReqOrederResp&ID={0}", 1)]
        OrderGetInfoResp,
        [BoosterApiCommand("vCMD=OrderReject&ID={0}&OrderID={1}&RejectReason={2}", 3)]
        OrderReject,
        [BoosterApiCommand("vCMD=OrderRejectResp&ID={0}&OrderID={1}", 2)]
        OrderRejectResp,
        [BoosterApiCommand("vCMD=vComplitMobile&ORDER_ID={0}&COSTOPL={1}", 2)]
        OrderPaymentComplete,
        /// <summary>
        /// Has the same template as ClientOrgGetBoosters.
        /// </summary>
        [BoosterApiCommand("vCMD=TrakDetRequest&Track={0}", 1)]
        OrderGetBoosterInfo,
        /// <summary>
        /// A count of 0 means the template takes no values and is used as written.
        /// </summary>
        [BoosterApiCommand("vCMD=TrakDetRequestResp", 0)]
        OrderGetBoosterInfoResp,
        [BoosterApiCommand("vCMD=getCOORD&sLat={0}&vLong={1}", 2)]
        SetClientCoordinates,
        [BoosterApiCommand("vCMD=Fuel", 0)]
        FuelList,
        /// <summary>
        /// Shares the AuthReq command with ClientOrgAuth but sends ID, Phone and Pass instead of
        /// Anum, Pin and Lang.
        /// </summary>
        [BoosterApiCommand("vCMD=AuthReq&ID={0}&Phone={1}&Pass={2}", 3)]
        // Выполняется при загрузке страницы регистрации / аккаунта.
        Authorization,
        [BoosterApiCommand("vCMD=AuthReqResp&ID={0}&Pass={1}", 2)]
        AuthorizationResponse,
        [BoosterApiCommand("vCMD=sChangeUsPin&ID={0}&newUpin={1}&oldUpin={2}", 3)]
        ChangePass,
        [BoosterApiCommand("vCMD=sCardsAncor&Ancor={0}", 1)]
        CardAnchor,
        [BoosterApiCommand("vCMD=HasAnchor&ID={0}", 1)]
        HasCardAnchor,
        [BoosterApiCommand("vCMD=GetPayResponse&ID_ORDER={0}&Result={1}&Code={2}&Status={3}&errorCode={4}&pareq={5}&acsurl={6}&pd={7}&Transaction={8}", 9)]
        SendPayResponse,
        [BoosterApiCommand("vCMD=TransactionTreeDS&TransactionID={0}&OrderId={1}&Amount={2}", 3)]
        SendRebillTransactionParams,
        [BoosterApiCommand("vCMD=SetPushToken&ID={0}&Token={1}", 2)]
        // Отправка push-токена при запуске приложения
        SendPushToken,
        [BoosterApiCommand("vCMD=getPromo&promokod={0}", 1)]
        // Проверка промокода.
        GetPromo,
        [BoosterApiCommand("vCMD=getPaymentTypesOrder", 0)]
        // Проверка возможности заказа за наличный расчёт.
        GetPaymentTypes,
        [BoosterApiCommand("vCMD=getAllAutomobiles&AutoFuel={0}", 1)]
        GetAllBoosters,
        [BoosterApiCommand("vCMD=checkOrderDeliveryPeriod&OrderPeriodFrom={0}&OrderPeriodTo={1}", 2)]
        CheckOrderPeriod,
        [BoosterApiCommand("vCMD=changeUserData&userID={0}&userName={1}&userSurname={2}&allowMessages={3}&userMail={4}", 5)]
        ChangeUserData,

        /// <summary>
        /// Has the same template as BoosterGetLanguages, and the country-settings, translations,
        /// car-colors and order-statuses members below are likewise duplicated in the booster
        /// group.
        /// </summary>
        [BoosterApiCommand("vCMD=getLangs", 0)]
        GetLanguages,

        [BoosterApiCommand("vCMD=getCountryPhoneMask&Lang={0}", 1)]
        GetCountrySettings,

        // Получить словарь ключей перевода.
        [BoosterApiCommand("vCMD=getLangKeys&Lang={0}", 1)]
        GetTranslations,

        // Получить все доступные цвета в формате {код цвета; название}.
        [BoosterApiCommand("vCMD=getLangColors&Lang={0}", 1)]
        GetCarColors,

        // Получить все доступные статусы в формате {код статуса; название}.
        [BoosterApiCommand("vCMD=getOrderStatuses&Lang={0}", 1)]
        GetOrderStatuses,

        [BoosterApiCommand("vCMD=CheckUser&userPhone={0}", 1)]
        CheckUser,

        /// <summary>
        /// Takes six arguments: phone, name, surname, messages flag, pin and mail as {0} to {5}.
        /// </summary>
        [BoosterApiCommand("vCMD=RegisterUser&userPhone={0}&userName={1}&userSurname={2}&allowMessages={3}&userPin={4}&userMail={5}", 6)]
        RegisterUser,

        [BoosterApiCommand("vCMD=AuthUser&userID={0}&userPin={1}", 2)]
        AuthUser,

        [BoosterApiCommand("vCMD=getDeliveryArea", 0)]
        GetPolygons,

        // Получить информацию "О нас".
        [BoosterApiCommand("vCMD=getAbout", 0)]
        GetAbout,

        [BoosterApiCommand("vCMD=getShopData", 0)]
        GetShopData,

        #region Client org

        /// <summary>
        /// The client-org commands reuse the names AuthReq, ReqOrder, TrakDetRequest,
        /// OrderCreation, OrderReject and getAllAutomobiles with their own parameter sets.
        /// </summary>
        [BoosterApiCommand("vCMD=AuthReq&Anum={0}&Pin={1}&Lang={2}", 3)]
        ClientOrgAuth,

        [BoosterApiCommand("vCMD=ReqOrder&OrderID={0}", 1)]
        ClientOrgGetOrders,

        [BoosterApiCommand("vCMD=TrakDetRequest&Track={0}", 1)]
        ClientOrgGetBoosters,

        /// <summary>
        /// Takes eight arguments with field names such as OrderAddress and OrderLat, so it is not
        /// interchangeable with the OrderCreate template.
        /// </summary>
        [BoosterApiCommand("vCMD=OrderCreation&OrderAddress={0}&OrderFuelQuantity={1}&OrderDateFrom={2}&OrderDateTo={3}&OrderFuelFullTank={4}&OrderLat={5}&OrderLong={6}&orderComment={7}", 8)]
        ClientOrgCreateOrder,

        [BoosterApiCommand("vCMD=OrderReject&OrderID={0}", 1)]
        ClientOrgRejectOrder,

        [BoosterApiCommand("vCMD=setRegion&sLat={0}&vLong={1}", 2)]
        ClientOrgSetRegion,

        /// <summary>
        /// Uses the same command as GetAllBoosters but without the AutoFuel argument.
        /// </summary>
        [BoosterApiCommand("vCMD=getAllAutomobiles", 0)]
        ClientOrgGetAllBoosters,

        #endregion

        #region Booster
        [BoosterApiCommand("vCMD=vAuth&IDtrak={0}&Pass={1}", 2)]
        BoosterAuthReq,
        [BoosterApiCommand("vCMD=AuthResp", 0)]
        BoosterAuthResp,
        [BoosterApiCommand("vCMD=ReqOrder&IDtrak={0}", 1)]
        BoosterOrdersReq,
        [BoosterApiCommand("vCMD=ReqOrderResp&IDtrak={0}", 1)]
        BoosterOrdersResp,
        [BoosterApiCommand("vCMD=vAllOrdersWithState0", 0)]
        BoosterGetFreeOrders,
        [BoosterApiCommand("vCMD=OrderRelation&IDtrak={0}&ORDER_ID={1}", 2)]
        BoosterReserveOrder,
        /// <summary>
        /// OrderStatus=4 is fixed in the template, so only three values are supplied.
        /// </summary>
        [BoosterApiCommand("vCMD=OrderReject&IDtrak={0}&OrderID={1}&RejectReason={2}&OrderStatus=4", 3)]
        BoosterRejectOrder,
        /// <summary>
        /// Here the status travels as argument {3}, whereas BoosterRejectOrder fixes it in the
        /// template.
        /// </summary>
        [BoosterApiCommand("vCMD=OrderStatusUpdate&IDtrak={0}&DriverID={1}&OrderID={2}&OrderStatus={3}&NumOfLitres={4}", 5)]
        BoosterUpdateOrderStatus,
        /// <summary>
        /// sCallMeNow=False is part of the template, so this command always sends False for that
        /// field.
        /// </summary>
        [BoosterApiCommand("vCMD=CallMeNowEdit&IDuser={0}&ORDER_ID={1}&sCallMeNow=False", 2)]
        BoosterCallMeNowDone,
        [BoosterApiCommand("vCMD=SetDriverPushToken&DriverID={0}&token={1}", 2)]
        BoosterSetDriverPushToken,
        /// <summary>
        /// Takes four arguments: order id, latitude, longitude and arrival time.
        /// </summary>
        [BoosterApiCommand("vCMD=DriverPositionUpdate&OrderID={0}&DriverLat={1}&DriverLng={2}&DriverTimeArrival={3}", 4)]
        BoosterDriverPositionUpdate,
        [BoosterApiCommand("vCMD=getOrderSumma&OrderID={0}&DriverID={1}&NumOfLitres={2}", 3)]
        BoosterGetOrderCost,

        [BoosterApiCommand("vCMD=getAutosRegion", 0)]
        BoosterGetEligibleAutos,

        [BoosterApiCommand("vCMD=setAutoDriver&autoId={0}", 1)]
        BoosterSetAuto,

        /// <summary>
        /// These booster members repeat the client language, country, translation, color and status
        /// templates unchanged.
        /// </summary>
        [BoosterApiCommand("vCMD=getLangs", 0)]
        BoosterGetLanguages,

        [BoosterApiCommand("vCMD=getCountryPhoneMask&Lang={0}", 1)]
        BoosterGetCountrySettings,

        // Получить словарь ключей перевода.
        [BoosterApiCommand("vCMD=getLangKeys&Lang={0}", 1)]
        BoosterGetTranslations,

        // Получить все доступные цвета в формате {код цвета; название}.
        [BoosterApiCommand("vCMD=getLangColors&Lang={0}", 1)]
        BoosterGetCarColors,

        // Получить все доступные статусы в формате {код статуса; название}.
        [BoosterApiCommand("vCMD=getOrderStatuses&Lang={0}", 1)]
        BoosterGetOrderStatuses

        #endregion
    }
}
