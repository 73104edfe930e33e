/*
 * Order state exchanged with the driver client: destination points, client data, fees, and planned
 * and actual figures. Fields marked JsonIgnore are client-side only and are never written or read
 * by Json.NET. The callbacks keep To derived: it is dropped before writing and rebuilt after
 * reading from the highest-numbered ObjectPoints entry, and that array is sorted in place.
 * DataOrder sets no Tag itself; DataOrderAppointedToDriver does.
 */
namespace WelviRex.Xchg
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using App.Enums;
    using Newtonsoft.Json;

    public class DataOrder : DataTag
    {
        #region Additional calculated properties

        [JsonIgnore]
        public bool UsingTaximeter
        {
            get
            {
                // True when UseTaximeter is set, or when Stt is Executable and SubStt is
                // ExecWithClient. For example, UseTaximeter false with Executable and
                // ExecWithClient gives true.
                var result = UseTaximeter || (Stt == OrderStt.Executable && SubStt == OrderSubStt.ExecWithClient);

                return result;
            }
        }

        [JsonIgnore]
        public int FactPaymentOwn
        {
            get
            {
                // No clamping: FactPayment 500 with AgentFeeFactAmount 50 gives 450, and a fee
                // above the payment gives a negative result.
                var result = FactPayment - AgentFeeFactAmount;

                return result;
            }
        }

        #endregion
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            // To is rebuilt from ObjectPoints on the receiving side. This also clears To on the
            // sending object itself, so after serializing locally To stays null until the order is
            // deserialized again.
            To = null;
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // With a null array the comparison is null > 0, which is false, so both null and empty
            // arrays take the else branch.
            if (ObjectPoints?.Length > 0)
            {
                // Sorts in place by Num ascending, so points numbered 3, 1, 2 become 1, 2, 3 and
                // To is the Num 3 point. The sort is not stable, so points with equal Num have no
                // guaranteed order.
                Array.Sort(ObjectPoints, (x, y) => x.Num.CompareTo(y.Num));
                // To refers to the same object as the last array element; it is not a copy.
                To = ObjectPoints.Last();
            }
            else
            {
                To = null;
            }

            _lastUpdated = DateTime.Now;
        }

        #endregion

        public DateTime? Acquired;

        public bool AfterLogin;

        public int AgentFeeAmount;

        public int AgentFeeFactAmount;

        public int AgentFeeFactPercent;

        public int AgentFeePercent;

        public bool AgentFeeSetManually;

        public bool AgentPresent;

        public int AppointmentDuration;

        public bool ByDriver;

        public int CalculatedDistance;

        public int CalculatedRadius;

        public CarClasses CarClass;

        public DriverClientRelations? ClientDriverRelation;

        public string ClientName;

        public int ClientOrdersCancelsCount;

        public int ClientOrdersCount;

        public string ClientPhone;

        public string ClientPhoneAux;

        public string ClientPhoneLast4;

        public bool ClientPresent;

        public bool DistanceCalculationComplete;

        public bool DistanceCalculationCompletionNeedProcess;

        public bool DistanceCalculationInProgress;

        public bool DriverCanCallClient;

        public bool DriverClaimed;

        public DriverClientRelations? DriverClientRelation;

        public int DriverId;

        public DateTime? FactBegin;

        public DateTime? FactCompleted;

        public int FactDistance;

        public int FactDuration;

        public int FactLate;

        public int FactPayment;

        public int FactWait;

        public ObjectPointFrom From;

        [JsonIgnore]
        public DateTime LastUpdated
        {
            // On the first read with no value, the current local time is stored and returned.
            // Later reads give that same time until a set or a deserialization replaces it.
            get { return _lastUpdated == null ? (DateTime)(_lastUpdated = DateTime.Now) : (DateTime)_lastUpdated; }
            set { _lastUpdated = value; }
        }

        public int LoyalBonuses;

        public int LoyalDiscount;

        public int LoyalDiscountPercent;

        public int LoyalDiscountSize;

        public string Meet;

        public ObjectPoint[] ObjectPoints;

        public int OrderId;

        public bool OrderUsePhoneAux;

        public bool OrderUsePhoneMain;

        public string Passenger;

        public bool PaymentDone;

        public PayTypes PayType;

        public DateTime? PlannedBegin;

        public int PlannedDistance;

        public int PlannedDuration;

        public int PlannedPayment;

        public bool Preorder;

        public int PreorderStartInterval;

        public OrderTypes[] Provisions;

        public bool RouteOffered;

        public OrderSources Source;

        public OrderSourceDetails? SrcDetail;

        public string SrcId;

        public OrderStt Stt;

        public OrderSubStt SubStt;

        public int TariffId;

        public string TaximeterCalculations;

        public bool TaximeterForbidden;

        public TaximeterStt? TaximeterStt;

        public ObjectPoint To;

        public bool ToHome;

        public bool UseTaximeter;

        public string NoteOrder;

        public string XchgNote;

        #region Driver

        /// <summary>
        /// Every field in this region is JsonIgnore, so it starts at its default on each
        /// deserialized instance.
        /// </summary>
        [JsonIgnore]
        public OrderStt? DriverHintStt;

        [JsonIgnore]
        public OrderSubStt? DriverHintSubStt;

        [JsonIgnore]
        public DateTime? DriverHintSttStartTime;

        [JsonIgnore]
        public bool DriverHintProposedCarWaiting;

        [JsonIgnore]
        public bool DriverHintProposedInProgress;

        /// <summary>
        /// A new lock object is created for each instance, including deserialized ones, because
        /// field initializers run when Json.NET constructs the order.
        /// </summary>
        [JsonIgnore]
        public readonly object DriverHintLock = new object();

        [JsonIgnore]
        public bool PreorderNotified;

        [JsonIgnore]
        public bool CarArrivedSent;

        [JsonIgnore]
        public bool WithClientSent;

        #endregion

        [JsonIgnore]
        private DateTime? _lastUpdated;
    }

    /// <summary>
    /// One address point of an order; DataOrder sorts ObjectPoints by Num and takes the last one as
    /// To.
    /// </summary>
    public class ObjectPoint
    {
        public Point Coordinates;

        public bool FillingComplete;

        public string FullAddressString;

        public string House;

        public string NearlyHouse;

        public int Num;

        public string PlaceAddress;

        public int StopId;

        public int StreetId;

        public string StreetName;

        public int TownId;
    }

    /// <summary>
    /// Used for DataOrder.From, adding Apart and Porch to the base point fields.
    /// </summary>
    public class ObjectPointFrom : ObjectPoint
    {
        public string Apart;

        public string Porch;
    }
}
