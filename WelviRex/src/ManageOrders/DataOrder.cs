/*
 * Carries an order record, its route points and its type tag between processes as data contracts:
 * members marked DataMember are serialized, while the plain fields in Order hold working state
 * that stays in the in-memory object. Most values come in pairs of a numeric or enum key and a
 * display string ending in NM, and nothing here keeps the two in step. Order sorts by RID through
 * CompareTo. Both Order and OrderPoint build a Point and a PointNearly from their own GPSLAT and
 * GPSLON on each read. An OrderPoint can be seeded from an Order's pickup address as a fresh,
 * unnumbered point.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

using ManageGeoInfoCommon;

using WelviRex;
using WelviRex.App.Enums;
using ManageDriverShifts;
using ManageRegisters;

namespace ManageOrders
{
    /// <summary>
    /// Only members marked DataMember cross the contract. After deserialization the unmarked fields
    /// further down start at their type defaults, so values held there are lost in transfer.
    /// </summary>
    [DataContract]
    public class Order : IComparable<Order>
    {
        [DataMember]
        public int RID { get; set; }
        [DataMember]
        public int PROVIDER { get; set; }
        [DataMember]
        public string PROVIDERNM { get; set; }
        [DataMember]
        public int CREATOR { get; set; }
        [DataMember]
        public string CREATORNM { get; set; }
        [DataMember]
        public int CRTUSR { get; set; }
        [DataMember]
        public string CRTUSRNM { get; set; }
        [DataMember]
        public int DISPUSR { get; set; }
        [DataMember]
        public string DISPUSRNM { get; set; }
        [DataMember]
        public int CLSUSR { get; set; }
        [DataMember]
        public string CLSUSRNM { get; set; }

        /// <summary>
        /// STT and STTNM are set independently, so changing the enum does not refresh the name.
        /// Code that updates one should update the other, and the same holds for every other key
        /// and NM pair in this class.
        /// </summary>
        [DataMember]
        public OrderStt STT { get; set; }
        [DataMember]
        public string STTNM { get; set; }
        [DataMember]
        public OrderSubStt SUBSTT { get; set; }
        [DataMember]
        public string SUBSTTNM { get; set; }
        [DataMember]
        public OrderXchgStt XCHGSTT { get; set; }
        [DataMember]
        public CarClasses CARCLASS { get; set; }
        [DataMember]
        public string CARCLASSNM { get; set; }
        [DataMember]
        public int TARIFF { get; set; }
        [DataMember]
        public string TARIFFNM { get; set; }
        [DataMember]
        public string PASSENGER { get; set; }
        [DataMember]
        public int PREORDER { get; set; }
        [DataMember]
        public OrderSources SRC { get; set; }
        [DataMember]
        public string SRCNM { get; set; }
        /// <summary>
        /// SRCDETAIL is nullable, so null can mark an order with no source detail. SRC and the
        /// other enums here are not nullable and fall back to their zero value when unset.
        /// </summary>
        [DataMember]
        public OrderSourceDetails? SRCDETAIL { get; set; }
        [DataMember]
        public string SRCDETAILNM { get; set; }
        [DataMember]
        public string SRCID { get; set; }
        [DataMember]
        public string PHONE { get; set; }
        [DataMember]
        public string PHONEAUX { get; set; }

        [DataMember]
        public string ADDRESS { get; set; }

        [DataMember]
        public int TOWN { get; set; }
        [DataMember]
        public string TOWNNM { get; set; }
        [DataMember]
        public int STREETID { get; set; }
        [DataMember]
        public string STREETNM { get; set; }
        [DataMember]
        public string HOUSE { get; set; }

        [DataMember]
        public string NEARLYHOUSE { get; set; }
        [DataMember]
        public string PORCH { get; set; }
        [DataMember]
        public string APART { get; set; }

        [DataMember]
        public string DESTADDRESS { get; set; }
        [DataMember]
        public int DESTTOWN { get; set; }
        [DataMember]
        public string DESTTOWNNM { get; set; }
        [DataMember]
        public int DESTSTREETID { get; set; }
        [DataMember]
        public string DESTSTREETNM { get; set; }
        [DataMember]
        public string DESTHOUSE { get; set; }
        /// <summary>
        /// Destination coordinates are plain doubles, so an order without them carries 0 for both
        /// rather than null. By type alone, a 0,0 pair cannot be told apart from a real point at
        /// that spot.
        /// </summary>
        [DataMember]
        public double DESTGPSLAT { get; set; }
        [DataMember]
        public double DESTGPSLON { get; set; }
        [DataMember]
        public string FULLADDRFROM { get; set; }
        [DataMember]
        public string FULLADDRTO { get; set; }
        [DataMember]
        public string MEET { get; set; }

        // Остановка
        [DataMember]
        public double GPSLAT { get; set; }
        /// <summary>
        /// GPSLAT and GPSLON are the pickup coordinates that Point, PointNearly and the
        /// OrderPoint(Order) constructor read.
        /// </summary>
        [DataMember]
        public double GPSLON { get; set; }
        [DataMember]
        public int STOPID { get; set; }
        [DataMember]
        public string STOPNM { get; set; }

        /// <summary>
        /// CalculatedDistance is a public field with no DataMember, so it is not serialized, and
        /// nothing in this class assigns it.
        /// </summary>
        public int CalculatedDistance;

        [DataMember]
        public int CLIENTID { get; set; }
        [DataMember]
        public string CLIENTNM { get; set; }
        [DataMember]
        public int NCCCARD { get; set; }
        [DataMember]
        public string NCCACCOUNTNUM { get; set; }
        [DataMember]
        public string NCCCARDNUM { get; set; }
        [DataMember]
        public string NCCCARDNOTE { get; set; }
        [DataMember]
        public string NCCTICKET { get; set; }
        [DataMember]
        public string NCCPARTNERREGNUM { get; set; }
        [DataMember]
        public string NCCPARTNERNM { get; set; }
        [DataMember]
        public string NCCPARTNERADDRESS { get; set; }
        [DataMember]
        public int AGENTID { get; set; }
        [DataMember]
        public string AGENTPARTNERREGNUM { get; set; }
        [DataMember]
        public string AGENTPARTNERNM { get; set; }
        [DataMember]
        public string AGENTNOTE { get; set; }
        [DataMember]
        public int AGENTPRC { get; set; }
        [DataMember]
        public int AGENTAMOUNT { get; set; }
        [DataMember]
        public int AGENTFKPRC { get; set; }
        [DataMember]
        public int AGENTPLAMOUNT { get; set; }
        [DataMember]
        public int AGENTFKAMOUNT { get; set; }
        [DataMember]
        public int CLIENTORDCNT { get; set; }
        [DataMember]
        public int CLIENTORDCANCELS { get; set; }
        [DataMember]
        public int CLIENTGRP { get; set; }
        [DataMember]
        public string CLIENTGRPNM { get; set; }
        [DataMember]
        public string CLIENTINFO { get; set; }

        [DataMember]
        public int DRIVERID { get; set; }
        [DataMember]
        public string DRIVERNM { get; set; }
        [DataMember]
        public int DRIVERSIGN { get; set; }
        [DataMember]
        public string DRIVERWORKPHONE { get; set; }

        [DataMember]
        public int DRIVERSHIFTID { get; set; }

        /// <summary>
        /// The preferred driver pair is held apart from DRIVERID and DRIVERSIGN, so an order can
        /// name a preferred driver while a different one, or none, is assigned.
        /// </summary>
        [DataMember]
        public int DRIVERIDPREFERRED { get; set; }

        [DataMember]
        public int DRIVERSIGNPREFERRED { get; set; }

        [DataMember]
        public int CARID { get; set; }
        [DataMember]
        public string CARNUM { get; set; }
        [DataMember]
        public string GARAGENUM { get; set; }
        [DataMember]
        public string CARMAKERMODEL { get; set; }
        [DataMember]
        public string CARMAKER { get; set; }
        [DataMember]
        public string CARMODEL { get; set; }
        [DataMember]
        public string CARCOLORNM { get; set; }
        [DataMember]
        public string CARENDORSEMENTS { get; set; }
        [DataMember]
        public int PARTNER { get; set; }
        [DataMember]
        public string PARTNERNM { get; set; }
        [DataMember]
        public DateTime? CREATED { get; set; }
        [DataMember]
        public DateTime? COMPLETED { get; set; }
        [DataMember]
        public DateTime? ESTIMATEDCOMPLETED { get; set; }
        [DataMember]
        public PayTypes PAYTYPE { get; set; }
        [DataMember]
        public string PAYTYPENM { get; set; }
        [DataMember]
        public int CLIENTACCOUNT { get; set; }
        [DataMember]
        public int LOYALCARD { get; set; }
        [DataMember]
        public string LOYALCARDNUM { get; set; }
        [DataMember]
        public int LOYALDISCOUNT { get; set; }
        [DataMember]
        public int LOYALDISCSIZE { get; set; }
        [DataMember]
        public int LOYALDISCPRC { get; set; }
        [DataMember]
        public int LOYALBONUSES { get; set; }
        [DataMember]
        public int LOYALBONUSADD { get; set; }
        [DataMember]
        public int LOYALBONUSADDPAR { get; set; }
        [DataMember]
        public MessageStt? MSGSTT { get; set; }
        [DataMember]
        public MessageStt? MSGDRVSTT { get; set; }

        [DataMember]
        public TaximeterStt? TAXIMETERSTT { get; set; }
        [DataMember]
        public DateTime? TAXIMETERSTTDT { get; set; }
        /// <summary>
        /// PLDT with the PL figures, FKDT with the FK figures, and the ST figures each keep their
        /// own distance, duration and pay integers, and no property here derives one group from
        /// another. PLDTDELTA is nullable, so a missing delta is null rather than 0.
        /// </summary>
        [DataMember]
        public DateTime? PLDT { get; set; }
        [DataMember]
        public int? PLDTDELTA { get; set; }
        [DataMember]
        public int PLDISTANCE { get; set; }
        [DataMember]
        public int PLDURATION { get; set; }
        [DataMember]
        public int PLPAY { get; set; }

        [DataMember]
        public DateTime? FKDT { get; set; }
        [DataMember]
        public int FKDISTANCE { get; set; }
        [DataMember]
        public int FKDURATION { get; set; }
        [DataMember]
        public int FKWAIT  { get; set; }
        [DataMember]
        public int FKPAY { get; set; }
        [DataMember]
        public int STDISTANCE { get; set; }
        [DataMember]
        public int STDURATION { get; set; }
        [DataMember]
        public int STWAIT { get; set; }
        [DataMember]
        public int STPAY { get; set; }
        [DataMember]
        public int STAGENTFKAMOUNT { get; set; }
        [DataMember]
        public int PAYMENTDONE { get; set; }

        [DataMember]
        public int CALLCLIENT { get; set; }

        [DataMember]
        public int CALLDRIVER { get; set; }

        [DataMember]
        public string LINENUM { get; set; }

        [DataMember]
        public int CARSEARCHPER { get; set; }
        [DataMember]
        public int CARONROADPER { get; set; }
        [DataMember]
        public int PREORDSTARTPER { get; set; }
        [DataMember]
        public int DRIVERLATEPER { get; set; }
        [DataMember]
        public OrderPriority ORDPRIORITY { get; set; }
        [DataMember]
        public string ORDPRIORITYNM { get; set; }
        [DataMember]
        public string CARSEARCHRES { get; set; }
        [DataMember]
        public int DRVPREASSIGN { get; set; }           // назначен на заказ, а не закреплен
        [DataMember]
        public int DRVPREASGNUSR { get; set; } // оператор, который назначил водителя на заказ

        [DataMember]
        public string NOTE { get; set; }
        [DataMember]
        public string NOTEORDER { get; set; }
        [DataMember]
        public string NOTEDISPATCHER { get; set; }
        [DataMember]
        public string NOTEACCOUNT { get; set; }
        [DataMember]
        public string ORDERTYPES { get; set; }

        [DataMember]
        public string CALCULATIONLOG { get; set; }
        [DataMember]
        public string CARSEARCHLOG { get; set; }
        [DataMember]
        public string TaximeterCalculations { get; set; }

        /// <summary>
        /// Parameters is a reference that stays null until something sets it, so readers should
        /// check it before use.
        /// </summary>
        [DataMember]
        public OrderParameters Parameters { get; set; }

        [DataMember]
        public bool Locked { get; set; }

        [DataMember]
        public DateTime? OpenCreateForm { get; set; }

        [DataMember]
        public int CarSearchRemainingTime { get; set; }

        /// <summary>
        /// Colors holds field and RGB pairs of type TableConfiguredColor, and the array is null if
        /// it is never assigned.
        /// </summary>
        [DataMember]
        public TableConfiguredColor[] Colors { get; set; }

        /// <summary>
        /// Fields from here through DispatcherSelectsDriver carry no DataMember, so they live only
        /// in the in-memory object and are neither written to nor read from the contract.
        /// </summary>
        public DateTime BeginProcessInStatus;
        public DateTime BeginProcessInStatusServerTime;
        public Boolean DriverClaimed;
        public Boolean DriverStartsImmediately;
        public Boolean CurrentProcessingDriverRejectsOrder;
        /// <summary>
        /// CurrentProcessingDriver and MatchedDrivers refer to DriverShift objects and start null.
        /// No list is created for MatchedDrivers here, so one must be assigned before anything is
        /// added to it.
        /// </summary>
        public DriverShift CurrentProcessingDriver;
        public Boolean OrderCarClassMismatchDriver;
        public int DriverLateDuration;
        public int WaitingDuration;
        public List<DriverShift> MatchedDrivers;
        public PointSetRoute Route;
        /// <summary>
        /// LastAppointedDriver starts at DateTime.MinValue, the earliest value a comparison can
        /// see. A deserialized copy holds the same value, because it is also the DateTime default.
        /// </summary>
        public DateTime LastAppointedDriver = DateTime.MinValue;
        public Boolean DispatcherSelectsDriver;
        /// <summary>
        /// Point is rebuilt from GPSLAT and GPSLON on every read, so it reflects the current
        /// coordinates and two reads give two separate objects. It has no DataMember and is not
        /// serialized.
        /// </summary>
        public Point Point
        {
            get
            {
                return new Point(GPSLAT, GPSLON);
            }
        }

        /// <summary>
        /// PointNearly pairs the NEARLYHOUSE text with the same pickup coordinates and is built
        /// fresh on each read.
        /// </summary>
        public PointNearly PointNearly
        {
            get
            {
                return new PointNearly(NEARLYHOUSE, GPSLAT, GPSLON);
            }
        }

        /// <summary>
        /// CompareTo orders by RID through subtraction: RID 5 against RID 9 gives -4, so 5 sorts
        /// first, and equal RIDs give 0. The argument must not be null, because order.RID is read
        /// directly.
        /// </summary>
        public int CompareTo(Order order)
        {
            return this.RID - order.RID;
        }
    }

    /// <summary>
    /// OrderType ties a record RID to one OrderTypes value and has no link to Order within this
    /// file.
    /// </summary>
    [DataContract]
    public class OrderType
    {
        [DataMember]
        public int RID { get; set; }
        [DataMember]
        public OrderTypes ORDTYPE { get; set; }
    }

    [DataContract]
    public class OrderPoint
    {
        public OrderPoint(){}

        /// <summary>
        /// Seeds a route point from the order's pickup side only: address, full address taken from
        /// FULLADDRFROM, coordinates, house, nearby house, street and town. RID, NMR and the
        /// planned distance and duration are set to 0, and PlaceId keeps its default of 0. The
        /// point therefore has no position in a route until NMR is set.
        /// </summary>
        public OrderPoint(Order order)
        {
            this.RID        = 0;
            this.NMR        = 0;
            this.ADDRESS    = order.ADDRESS;
            this.FULLADDR   = order.FULLADDRFROM;
            this.GPSLAT     = order.GPSLAT;
            this.GPSLON     = order.GPSLON;
            this.HOUSE      = order.HOUSE;
            this.NEARLYHOUSE= order.NEARLYHOUSE;
            this.PLDISTANCE = 0;
            this.PLDURATION = 0;
            this.STREETID   = order.STREETID;
            this.STREETNM   = order.STREETNM;
            this.TOWN       = order.TOWN;
            this.TOWNNM     = order.TOWNNM;
        }

        [DataMember]
        public int RID { get; set; }

        /// <summary>
        ///  Номер точки в маршруте заказа
        /// </summary>
        [DataMember]
        public int NMR { get; set; }

        [DataMember]
        public string ADDRESS { get; set; }

        [DataMember]
        public int TOWN { get; set; }
        [DataMember]
        public string TOWNNM { get; set; }
        [DataMember]
        public int STREETID { get; set; }
        [DataMember]
        public string STREETNM { get; set; }
        [DataMember]
        public string HOUSE { get; set; }
        [DataMember]
        public string NEARLYHOUSE { get; set; }
        [DataMember]
        public double GPSLAT { get; set; }
        [DataMember]
        public double GPSLON { get; set; }

        [DataMember]
        public int PLDISTANCE { get; set; }
        [DataMember]
        public int PLDURATION { get; set; }

        [DataMember]
        public string FULLADDR { get; set; }

        /// <summary>
        /// PlaceId is not touched by the OrderPoint(Order) constructor.
        /// </summary>
        [DataMember]
        public int PlaceId { get; set; }

        public Point Point
        {
            get
            {
                return new Point(GPSLAT, GPSLON);
            }
        }

        public PointNearly PointNearly
        {
            get
            {
                return new PointNearly(NEARLYHOUSE, GPSLAT, GPSLON);
            }
        }

        /// <summary>
        /// The coordinates go through double.ToString() with the current culture, so 55.75 may
        /// print as 55,75 where the decimal separator is a comma. A null FULLADDR prints as empty
        /// quotes, because string concatenation treats null as empty.
        /// </summary>
        public override string ToString()
        {
            return "GPSLAT: '" + GPSLAT.ToString() + "', GPSLON: '" + GPSLON.ToString() + "', NMR: '" + NMR.ToString() + "', FULLADDR: '" + FULLADDR + "'";
        }
    }
}
