/*
 * Holds the service's settings for the client in one shared instance, mostly public fields that
 * other code fills and reads, and builds the choice lists drivers see for take and late times.
 * CreateTakeTimeLists and CreateLateTimeLists start from a configured menu or, when none is set,
 * from 5-step values up to a maximum, then append sentinel values for an entered time or no time.
 * The take list is further split between direct buttons and an overflow menu.
 */
using  Android.Content;
using  System;
using  System.Collections.Generic;
using  System.Linq;
using  BradeLin.UI;
using  BradeLin.SolvoTia.RegisterMessages;
using  WelviRex;
using  WelviRex.App.Enums;
using  WelviRex.Exceptions;
using  WelviRex.Xchg;

namespace BradeLin.Common
{   public class ServiceSettings
    {   public  static  readonly    ServiceSettings     I = new ServiceSettings ();
        /// <summary>
        /// Non-positive sentinels placed among the positive durations in the time lists: 0 means
        /// taking or being late without a time, and -2 asks for a time to be entered.
        /// </summary>
        public  const               int                 WaitingDuration_TakeWithoutTime   =   0;
        /// <summary>
        /// -1 and -100 never appear in either list built by this class.
        /// </summary>
        public  const               int                 WaitingDuration_ConfirmCurrentTime =  -1;
        public  const               int                 WaitingDuration_EnterTime         =  -2;
        public  const               int                 WaitingDuration_Refuse            =-100;
        /// <summary>
        /// Spacing of the generated lists, e.g. 5, 10, 15 up to the maximum.
        /// </summary>
        public  const               int                 WaitingDurationStep = 5;

        /// <summary>
        /// Falls back to the general prefix when the mobile prefix is null, empty or whitespace.
        /// </summary>
        public string MobilePhonePrefix
        {   get
            {   return  ! string.IsNullOrWhiteSpace ( PhoneMobilePrefix ) ? PhoneMobilePrefix : PhonePrefix;
            }
        }

        public  long                            BalanceLimit                                = 0;
        public  bool                            CheckSpeedLimit                             = false;
        public  int                             ClientLocationAcquisitionInterval           ;
        public  string                          CurrencyCode                                ;
        public  string []                       DispatchPhones                              ;
        public  bool                            DriverCanAssignOrderWhenIsOnOrder           = false;
        public  bool                            DriverCanAutoCaptureOrders                  = false;
        public  bool                            DriverCanBeginShift                         ;
        public  bool                            DriverCanCallClient                         ;
        public  bool                            DriverCanChangeAmountOrderDispatcher        ;
        public  bool                            DriverCanContinueProcessOrderAfterStarts    ;
        public  bool                            DriverCanCreateOrder                        ;
        public  bool                            DriverCanEditParameters                     ;
        public  bool                            DriverCanEndShift                           ;
        public  bool                            DriverCanEnterOrderTimeAndDistance          ;
        public  bool                            DriverCanFiltrateOrders                     ;
        public  bool                            DriverCanProcessRejectedOrder               ;
        public  bool                            DriverCanReplenishBalanceByBankCard         ;
        public  bool                            DriverCanRequestDispatcherCall              ;
        public  bool                            DriverCanSeeBalance                         ;
        public  bool                            DriverCanSeePreOrders                       ;
        public  bool                            DriverCanSelectCarForShift                  ;
        public  bool                            DriverCanSetClientRelation                  ;
        public  bool                            DriverCanSetShiftState                      ;
        public  bool                            DriverCanSetShiftStateOnOrder               ;
        public  bool                            DriverCanSetToStop                          ;
        public  bool                            DriverCanSetToStopOnlyByGPS                 ;
        public  bool                            DriverCanWriteToChat                        ;
        public  bool                            DriverCanTurnOffGPS                         ;
        public  bool                            DriverCanUseAGPS                            ;
        public  bool                            DriverCanSeeCurrentPositionAddress          ;
        public  int                             DriverConfirmOrderClaimedProcessingTime     ;
        public  int                             DriverConfirmOrderProcessingTime            ;
        public  bool                            DriverHighlightNonCashOrders                ;
        public  int                             DriverNearStartFinishDistance               ;
        public  int                             DriverNearStartFinishDuration               ;
        public  bool                            DriverOnOrderCanSetToStop                   ;
        public  int                             DriverOrderCarToStartDrivingDistanceMax     ;
        public  int                             DriverOrderCarToStartLinearDistanceMax      ;
        /// <summary>
        /// Zero or negative means the generated late list runs to 240.
        /// </summary>
        public  int                             DriverOrderLateDurationMax                  ;
        /// <summary>
        /// When null or empty, CreateLateTimeLists generates steps up to DriverOrderLateDurationMax
        /// instead.
        /// </summary>
        public  int []                          DriverOrderLateTimeMenu                     ;
        public  bool                            DriverOrderLateWithoutTime                  ;
        /// <summary>
        /// Same fallback for the take list, bounded by DriverOrderWaitingDurationMax.
        /// </summary>
        public  int []                          DriverOrderTakeTimeMenu                     ;
        public  bool                            DriverOrderTakeWithoutTime                  ;
        /// <summary>
        /// Zero or negative means the generated take list runs to 180.
        /// </summary>
        public  int                             DriverOrderWaitingDurationMax               ;
        public  bool                            DriverPasswordsStrictRequirements           ;
        public  bool                            DriverSimplifiedRegistration                ;
        public  bool                            DriverToClientCommutationByServer           = false;
        public  string                          GoogleGeoInfoKey                            ;
        public  string                          HereGeoInfoKey                              ;
        public  SysLangs                        Language                                    ;
        public  bool                            OfferCalculatedDistanceToDriver             = false;
        public  bool                            OfferClientNameToDriver                     = false;
        public  bool                            OfferClientPhoneLast4ToDriver               = false;
        public  bool                            OfferOrderRouteToDriver                     = false;
        public  bool                            OfferOrderRouteToDriverSttCarWaiting        = false;
        public  bool                            OrderUsePhoneAux                            ;
        public  double                          OutOfZonesSpeedLimit                        ;
        public  Dictionary
                <   PaymentAccountTypes , List
                                            <   PaymentSystems
                                            >
                >                               PaymentAccountTypesAvailable                ; //  Для  данных  PaymentAccountType  доступны  перечисленные  в соответствующем  List  <PaymentSystems>  платёжные  системы.
        public  Dictionary
                <   PaymentSystems , List
                                            <   PaymentAccountTypes
                                            >
                >                               PaymentSystemsAvailable                     ; //  Для  данных  PaymentSystem     доступны  перечисленные  в соответствующем  List  <PaymentAccountType>  счета.
        /// <summary>
        /// Used by MobilePhonePrefix whenever PhoneMobilePrefix is blank.
        /// </summary>
        public  string                          PhonePrefix                                 ;
        public  string                          PhoneMobilePrefix                           ;
        public  string                          PhoneMask                                   ;
        public  int                             PhoneStationaryDigits                       ;
        public  int                             PreorderNotificationInterval                ;
        public  int                             PreorderStartInterval                       ;
        public  List
                <   OrderCalculations.OrderPriceZone
                >                               PriceZones                                  ;
        public  string                          RecommendedClientVersion                    ;
        public  bool                            RoundOrderPaySum                            ;
        /// <summary>
        /// Number format string: whole numbers when sums are rounded, two decimals otherwise.
        /// </summary>
        public  string                          PaymentFormat   { get
                                                                  {   if ( RoundOrderPaySum )
                                                                      {   return "0";
                                                                      }
                                                                      return "0.00";
                                                                  }
                                                                }
        public  bool                            TaximeterAllowNonPaidPause                  ;
        public  bool                            TaximeterAllowPause                         ;
        public  bool                            TaximeterAlways                             ;
        public  bool                            TaximeterBackgroundShowPaySum               ;
        public  OrderCalculations.OrderTaximeterRuleParameters TaximeterParameters          ;
        public  bool                            TaximeterRunsForAllOrders                   ;
        public  int                             Town                                        ;
        public  string                          TownName                                    ;
        public  bool                            TurnOffGPSWhenAppInBackground               = false;
        public  bool                            UseDriverRatings                            ;
        public  bool                            UseTaximeter                                ;
        /// <summary>
        /// Null stands for no offset set, which is distinct from an offset of zero.
        /// </summary>
        public  double?                         UTCOffset                                   ;
        public  double?                         UTCStandardOffset                           ;

        /// <summary>
        /// Builds the take-time choices and splits them: if the full list fits in
        /// maxQtApplyButtons, all of it becomes buttons and the menu is null; otherwise the first
        /// maxQtApplyButtons - 1 become buttons and the rest the menu. E.g. with no configured
        /// menu, a maximum of 0 and DriverOrderTakeWithoutTime set, the list is 5..180 (36 values),
        /// then -2, then 0, 38 in all; with 4 buttons allowed, the buttons are 5, 10, 15 and the
        /// menu holds the 35 values from 20 to 0.
        /// </summary>
        public  void    CreateTakeTimeLists ( int maxQtApplyButtons , out List<int> takeTimeButtons , out List<int> takeTimeMenu )
        {   List<int>   takeTimeList = (DriverOrderTakeTimeMenu?.Length??0) > 0 ? new List<int> ( DriverOrderTakeTimeMenu ) : new List<int> ();
            if  ( takeTimeList.Count <= 0 )
            {   int     timeLimit = DriverOrderWaitingDurationMax > 0 ? DriverOrderWaitingDurationMax : 180;
                for ( int i = WaitingDurationStep ;  i <= timeLimit ;  i += WaitingDurationStep )
                {   takeTimeList.Add ( i );
                }
            }
            // The enter-time sentinel always follows the durations, and the without-time sentinel,
            // when allowed, comes last.
            takeTimeList.Add ( WaitingDuration_EnterTime );
            if  ( DriverOrderTakeWithoutTime )
            {   takeTimeList.Add ( WaitingDuration_TakeWithoutTime );
            }
            // The whole list, sentinels included, is compared with the button count, so 5
            // durations plus -2 need 6 buttons to avoid the menu.
            if  ( takeTimeList.Count <= maxQtApplyButtons )
            {   takeTimeButtons = takeTimeList;
                takeTimeMenu = null;
            }
            else
            {   takeTimeButtons = takeTimeList.GetRange ( 0 , maxQtApplyButtons - 1 );
                // When the list is longer than maxQtApplyButtons, that count must be at least 1,
                // or the GetRange above gets a negative length and throws.
                takeTimeMenu = takeTimeList.GetRange ( takeTimeButtons.Count , takeTimeList.Count - takeTimeButtons.Count );
            }
        }

        /// <summary>
        /// Builds the lateness menu the same way but with a 240 default, no enter-time sentinel and
        /// no button split; e.g. a DriverOrderLateTimeMenu of {10, 20} with
        /// DriverOrderLateWithoutTime set gives 10, 20, 0.
        /// </summary>
        public  void    CreateLateTimeLists ( out List<int> lateTimeMenu )
        {   List<int>   lateTimeList = (DriverOrderLateTimeMenu?.Length??0) > 0 ? new List<int> ( DriverOrderLateTimeMenu ) : new List<int> ();
            if  ( lateTimeList.Count <= 0 )
            {   int     timeLimit = DriverOrderLateDurationMax > 0 ? DriverOrderLateDurationMax : 240;
                for ( int i = WaitingDurationStep ;  i <= timeLimit ;  i += WaitingDurationStep )
                {   lateTimeList.Add ( i );
                }
            }
            // 0 is appended last and only when lateness without a time is allowed.
            if  ( DriverOrderLateWithoutTime )
            {   lateTimeList.Add ( WaitingDuration_TakeWithoutTime );
            }
            // The list handed out is always a new one, never the configured array itself.
            lateTimeMenu = lateTimeList;
        }
    }
}
