/*
 * Plain data contracts for order history, route points, calculation indices, estimated drivers,
 * pre-assignment and order totals, with no behaviour of their own. Only members marked DataMember
 * are serialized, and because none sets a Name, each property name is also its serialized name, so
 * renaming a property changes the wire format. CalculatedOrder is the one type that composes
 * others, bundling an Order with arrays of OrderPoint, OrderRoute and OrderCalcIndice. Nothing
 * here validates values, fills defaults or checks that related fields agree.
 */
using System;
using System.Runtime.Serialization;
using WelviRex.App.Enums;

namespace ManageOrders
{
    /// <summary>
    /// Each enum-typed code (EVENTTP, STT, SUBSTT) sits beside a separate string field ending in
    /// NM; nothing in the class keeps the pair in step, so setting one never updates the other.
    /// </summary>
    [DataContract]
    public class OrderHistory
    {
        [DataMember]
        public int RID { get; set; }

        [DataMember]
        public int SN { get; set; }

        [DataMember]
        public int PROVIDER { get; set; }

        [DataMember]
        public string PROVIDERNM { get; set; }

        /// <summary>
        /// Nullable, so a record with no creation time can be told apart from one holding
        /// DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime? CREATED { get; set; }

        /// <summary>
        /// With DataContractSerializer an enum is written by its member name, so a value that is
        /// not a defined member of OrderEvents cannot be serialized; the same holds for every other
        /// enum-typed member in this file.
        /// </summary>
        [DataMember]
        public OrderEvents EVENTTP { get; set; }

        [DataMember]
        public string EVENTTPNM { get; set; }

        [DataMember]
        public OrderStt STT { get; set; }

        [DataMember]
        public string STTNM { get; set; }

        [DataMember]
        public OrderSubStt SUBSTT { get; set; }

        [DataMember]
        public string SUBSTTNM { get; set; }

        [DataMember]
        public int DRIVERID { get; set; }

        [DataMember]
        public string DRIVERNM { get; set; }

        [DataMember]
        public int DRIVERSIGN { get; set; }

        [DataMember]
        public string NOTE { get; set; }

        [DataMember]
        public int CRTUSR { get; set; }

        [DataMember]
        public string CRTUSRNM { get; set; }

        [DataMember]
        public string CRTUSRLOGIN { get; set; }

        [DataMember]
        public int FYI { get; set; }
    }

    /// <summary>
    /// One route coordinate per instance, stored as raw latitude and longitude doubles rather than
    /// a Point.
    /// </summary>
    [DataContract]
    public class OrderRoute
    {
        [DataMember]
        public int RID { get; set; }

        [DataMember]
        public int NMR { get; set; }

        [DataMember]
        public int POINTNUM { get; set; }

        [DataMember]
        public double GPSLAT { get; set; }

        [DataMember]
        public double GPSLON { get; set; }
    }

    [DataContract]
    public class OrderCalcIndice
    {
        [DataMember]
        public int RID { get; set; }

        [DataMember]
        public int INDICE { get; set; }

        [DataMember]
        public string INDICENM { get; set; }

        [DataMember]
        public int PAYSUM { get; set; }

        [DataMember]
        public string NOTE { get; set; }
    }

    /// <summary>
    /// Driver and car details for one candidate driver, together with an assignment state and the
    /// last reported position.
    /// </summary>
    [DataContract]
    public class OrderEstimatedDrv
    {
        [DataMember]
        public int RID { get; set; }

        [DataMember]
        public int PROVIDER { get; set; }

        [DataMember]
        public int DRIVERID { get; set; }

        [DataMember]
        public string DRIVERNM { get; set; }

        [DataMember]
        public string DRIVERFIRSTNM { get; set; }

        [DataMember]
        public string DRIVERLASTNM { get; set; }

        [DataMember]
        public int DRIVERSIGN { get; set; }

        [DataMember]
        public string DRIVERWORKPHONE { get; set; }

        [DataMember]
        public Gender DRIVERGENDER { get; set; }

        [DataMember]
        public int DRIVERWORKINGPERIOD { get; set; }

        [DataMember]
        public DriverShiftStt DRVSTT { get; set; }

        [DataMember]
        public string DRVSTTNM { get; set; }

        [DataMember]
        public OrderAssignmentToDriverStt ASSIGNMENTSTT { get; set; }

        [DataMember]
        public string ASSIGNMENTSTTNM { get; set; }

        [DataMember]
        public int ASSIGNMENTTYPE { get; set; }

        [DataMember]
        public string NOTE { get; set; }

        [DataMember]
        public string CARNUM { get; set; }

        [DataMember]
        public string GARAGENUM { get; set; }

        [DataMember]
        public int CARMODELYEAR { get; set; }

        [DataMember]
        public string CARMAKERMODEL { get; set; }

        [DataMember]
        public string CARCOLORNM { get; set; }

        [DataMember]
        public string CARENDORSEMENTS { get; set; }

        /// <summary>
        /// Nullable, so a driver with no position request can be distinguished from one with a
        /// default timestamp.
        /// </summary>
        [DataMember]
        public DateTime? GPSREQ { get; set; }

        /// <summary>
        /// Unlike GPSREQ, the coordinates are plain doubles: an unset value reads as 0 and cannot
        /// be told apart from a real zero coordinate.
        /// </summary>
        [DataMember]
        public double GPSLAT { get; set; }

        [DataMember]
        public double GPSLON { get; set; }

        [DataMember]
        public double CURRENTRATE { get; set; }

        [DataMember]
        public bool Online { get; set; }
    }

    /// <summary>
    /// None of the arrays has an initializer, so each stays null until it is assigned or filled by
    /// deserialization; callers must check for null before iterating.
    /// </summary>
    [DataContract]
    public class CalculatedOrder
    {
        [DataMember]
        public Order Order { get; set; }
        [DataMember]
        public OrderPoint[] OrderPoints { get; set; }
        [DataMember]
        public OrderRoute[] OrderRoute { get; set; }
        [DataMember]
        public OrderCalcIndice[] OrderCalcIndices { get; set; }
    }

    /// <summary>
    /// The user who made the pre-assignment is stored both as an id and as a separate name string,
    /// which are not linked to each other.
    /// </summary>
    [DataContract]
    public class OrderDrvPreAssign
    {
        [DataMember]
        public int RID { get; set; }

        [DataMember]
        public int PROVIDER { get; set; }

        [DataMember]
        public int DRVPREASSIGN { get; set; }

        [DataMember]
        public int DRVPREASGNUSR { get; set; }

        [DataMember]
        public string DRVPREASGNUSRNM { get; set; }
    }

    /// <summary>
    /// All sums are int, so fractional amounts cannot be represented here.
    /// </summary>
    [DataContract]
    public class OpenedOrdersData
    {
        [DataMember]
        public int NonCashClientsSum { get; set; }
        [DataMember]
        public int NonCashClientsSumCurrent { get; set; }
        [DataMember]
        public int NonCashClientsSumPreorder { get; set; }
        [DataMember]
        public int LoyalBonuses { get; set; }
    }

    /// <summary>
    /// Every member is a plain flag or enum with no defaults beyond false, zero or the enum's zero
    /// value.
    /// </summary>
    [DataContract]
    public class OrderParameters
    {
        [DataMember]
        public bool OrderSoftwareBroadcastImmediately { get; set; }

        [DataMember]
        public bool OrderSoftwareCarSearchAuto { get; set; }

        [DataMember]
        public bool OrderSoftwareBroadcastAfterUnsuccessfulSearch { get; set; }

        [DataMember]
        public bool OrderSoftwareNeedCallClientBeforeProcess { get; set; }

        [DataMember]
        public int ClientAccountAutoPayment { get; set; }

        [DataMember]
        public OrderExecutionMethod ExecutionMethod { get; set; }

        [DataMember]
        public bool DriverCanCallClient { get; set; }

        [DataMember]
        public bool TaximeterForbidden { get; set; }
    }

    /// <summary>
    /// Each addition is a whole int, so any fractional part must be dropped before the value is
    /// stored here.
    /// </summary>
    [DataContract]
    public class CalculatedOrderAdditions
    {
        [DataMember]
        public int DriverCalcBalanceAdd { get; set; }

        [DataMember]
        public int DriverCalcBonusesAdd { get; set; }

        [DataMember]
        public int NonCashClientsBalanceAdd { get; set; }

        [DataMember]
        public int LoyalProgBalanceAdd { get; set; }
    }

    /// <summary>
    /// One coordinate pair recorded against an array of values; the array may be null or empty, and
    /// nothing enforces a minimum length.
    /// </summary>
    [DataContract]
    public class LogGPSOrderHistory
    {
        [DataMember]
        public double GPSLAT { get; set; }

        [DataMember]
        public double GPSLON { get; set; }

        [DataMember]
        public int[] SN { get; set; }
    }
}
