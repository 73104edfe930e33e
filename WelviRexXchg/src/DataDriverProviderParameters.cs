/*
 * Provider-wide settings delivered to the driver client in
 * DataDriverAuthenticationResult.Parameters. It is a plain class with no Tag or serialization
 * callback, and in this document it appears only as that nested field. Most fields are booleans
 * that allow or forbid driver actions. The rest are integer limits and intervals, phone formatting
 * rules, payment options, price zones and taximeter settings. When it is sent through
 * DataTransportManager.CreateMessage(object), false and zero fields are left out of the JSON and
 * are read back as false and zero.
 */
namespace WelviRex.Xchg
{
    using System.Collections.Generic;
    using App.Enums;
    using OrderCalculations;

    public class DataDriverProviderParameters
    {
        public long BalanceLimit;

        public bool CheckSpeedLimit;

        public int ClientLocationAcquisitionInterval;

        public string CurrencyCode;

        public bool DeviceCanBeAssociatedToCar;

        /// <summary>
        /// An array, so several dispatch numbers can be listed; it is null when the JSON omits it.
        /// </summary>
        public string[] DispatchPhones;

        public bool DriverApplicationDetailLogging;

        public bool DriverCanAssignOrderWhenIsOnOrder;

        public bool DriverCanAutoCaptureOrders;

        public bool DriverCanBeginShift;

        public bool DriverCanBeginShiftOnlyWithTariff;

        public bool DriverCanCallClient;

        public bool DriverCanChangeAmountOrderDispatcher;

        public bool DriverCanContinueProcessOrderAfterStarts;

        public bool DriverCanCreateOrder;

        public bool DriverCanEditParameters;

        public bool DriverCanEndShift;

        public bool DriverCanEnterOrderTimeAndDistance;

        public bool DriverCanFiltrateOrders;

        public bool DriverCanProcessRejectedOrder;

        public bool DriverCanReplenishBalanceByBankCard;

        public bool DriverCanRequestDispatcherCall;
        
        public bool DriverCanSeeBalance;

        public bool DriverCanSeeCurrentPositionAddress;

        public bool DriverCanSeePreOrders;

        public bool DriverCanSelectCarForShift;

        public bool DriverCanSetClientRelation;

        public bool DriverCanSetShiftState;

        public bool DriverCanSetShiftStateOnOrder;

        public bool DriverCanSetToStop;

        public bool DriverCanSetToStopOnlyByGPS;

        public bool DriverCanTurnOffGPS;

        public bool DriverCanUseAGPS;

        public bool DriverCanWriteToChat;

        public int DriverConfirmOrderClaimedProcessingTime;

        public int DriverConfirmOrderProcessingTime;

        public bool DriverHighlightNonCashOrders;

        public int DriverNearStartFinishDistance;

        public int DriverNearStartFinishDuration;

        public bool DriverOnOrderCanSetToStop;

        public int DriverOrderCarToStartDrivingDistanceMax;

        public int DriverOrderCarToStartLinearDistanceMax;

        public int DriverOrderLateDurationMax;

        /// <summary>
        /// Integer values offered as a menu; DriverOrderLateWithoutTime is a separate flag beside
        /// it, and DriverOrderTakeTimeMenu follows the same pattern.
        /// </summary>
        public int[] DriverOrderLateTimeMenu;

        public bool DriverOrderLateWithoutTime;

        public int[] DriverOrderTakeTimeMenu;

        public bool DriverOrderTakeWithoutTime;

        public int DriverOrderWaitingDurationMax;

        public bool DriverPasswordsStrictRequirements;

        public bool DriverToClientCommutationByServer;

        /// <summary>
        /// Key strings for the Google and HERE geo services, delivered to the client inside this
        /// object.
        /// </summary>
        public string GoogleGeoInfoKey;

        public string HereGeoInfoKey;

        public SysLangs Language;

        public bool OfferCalculatedDistanceToDriver;

        public bool OfferClientNameToDriver;

        public bool OfferClientPhoneLast4ToDriver;

        public bool OfferOrderRouteToDriver;

        public bool OfferOrderRouteToDriverSttCarWaiting;

        public bool OrderUsePhoneAux;

        public double OutOfZonesSpeedLimit;

        /// <summary>
        /// Keyed by account type, with each entry listing payment systems; it uses the same
        /// PaymentAccountTypes enum as DataDriverPaymentSystemRegistration.AccountType.
        /// </summary>
        public Dictionary<PaymentAccountTypes, List<PaymentSystems>> PaymentAccountTypesAvailable;

        /// <summary>
        /// Indexed the other way, by payment system, with each entry listing account types; the two
        /// dictionaries are independent fields.
        /// </summary>
        public Dictionary<PaymentSystems, List<PaymentAccountTypes>> PaymentSystemsAvailable;

        /// <summary>
        /// PhoneMask, PhoneMobilePrefix, PhonePrefix, PhoneStationaryDigits and
        /// DriverPasswordsStrictRequirements repeat with the same names and types in
        /// DataDriverRegistrationParametersData, which carries them for registration.
        /// </summary>
        public string PhoneMask;

        public string PhoneMobilePrefix;

        public string PhonePrefix;

        public int PhoneStationaryDigits;

        public int PreorderNotificationInterval;

        public int PreorderStartInterval;

        public List<OrderPriceZone> PriceZones;

        public string RecommendedClientVersion;

        public bool RoundOrderPaySum;

        public bool TaximeterAllowNonPaidPause;

        public bool TaximeterAllowPause;

        public bool TaximeterAlways;

        public bool TaximeterBackgroundShowPaySum;

        /// <summary>
        /// Nested taximeter settings that sit alongside the separate Taximeter* and UseTaximeter
        /// flags.
        /// </summary>
        public OrderTaximeterParameters TaximeterParameters;

        public bool TaximeterRunsForAllOrders;

        public int Town;

        public string TownName;

        public bool TurnOffGPSWhenAppInBackground;

        public bool UseDriverRatings;

        public string UserData;

        public bool UseTaximeter;

        /// <summary>
        /// Nullable, so the serializer settings in DataTransportManager still write an offset of 0.
        /// An unknown offset stays null and is left out, and the same holds for UTCStandardOffset.
        /// </summary>
        public double? UTCOffset;

        public double? UTCStandardOffset;
    }
}
