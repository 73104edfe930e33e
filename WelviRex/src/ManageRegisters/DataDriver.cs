/*
 * Defines serializable driver records: penalty entries for one operation, chat messages between
 * users and drivers, speed violation events tied to a car, and one stored string per RID. None of
 * these types holds logic, so every rule about the values lies with the code that fills them.
 */
using System;
using System.Runtime.Serialization;
using WelviRex.App.Enums;
using WelviRex.App.Enums.System;

namespace ManageRegisters
{
    [DataContract]
    public class DriverPenalties
    {
        [DataMember]
        public DateTime? OPERDT { get; set; }
        /// <summary>
        /// PENALTYIDS, PENALTYAMOUNTS and PENALTYBONUSES are separate arrays, and nothing here
        /// checks that they have the same length or that any of them is non-null.
        /// </summary>
        [DataMember]
        public int[] PENALTYIDS { get; set; }
        [DataMember]
        public int[] PENALTYAMOUNTS { get; set; }
        [DataMember]
        public int[] PENALTYBONUSES { get; set; }
        [DataMember]
        public string DESCR { get; set; }
        [DataMember]
        public int ORDERID { get; set; }
        [DataMember]
        public int USRID { get; set; }
    }

    [DataContract]
    public class DriverChats
    {
        /// <summary>
        /// Each message carries both user and driver fields for sender and recipient. A side that
        /// is not set keeps 0 for its id and null for its strings.
        /// </summary>
        [DataMember]
        public int RID { get; set; }
        [DataMember]
        public int PROVIDER { get; set; }
        [DataMember]
        public int USRFROMID { get; set; }
        [DataMember]
        public string USRFROMNM { get; set; }
        [DataMember]
        public string USRFROMLOGIN { get; set; }
        [DataMember]
        public int USRTOID { get; set; }
        [DataMember]
        public string USRTONM { get; set; }
        [DataMember]
        public string USRTOLOGIN { get; set; }
        [DataMember]
        public int DRVFROMID { get; set; }
        [DataMember]
        public string DRVFROMNM { get; set; }
        [DataMember]
        public string DRVFROMSIGN { get; set; }
        [DataMember]
        public int DRVTOID { get; set; }
        [DataMember]
        public string DRVTONM { get; set; }
        [DataMember]
        public string DRVTOSIGN { get; set; }
        [DataMember]
        public int ORDERID { get; set; }
        [DataMember]
        public MessageType MSGTYPE { get; set; }
        [DataMember]
        public int ACTUALITY { get; set; }
        [DataMember]
        public DateTime? CREATED { get; set; }
        [DataMember]
        public DateTime? ARCHIVED { get; set; }
        [DataMember]
        public int NOTFORDRV { get; set; }
        [DataMember]
        public DateTime? READEDUSR { get; set; }
        [DataMember]
        public DateTime? READEDDRV { get; set; }
        [DataMember]
        public string MSGTXT { get; set; }
        [DataMember]
        public bool Alien { get; set; }
    }

    [DataContract]
    public class DriverViolation
    {
        [DataMember]
        public int RID { get; set; }
        [DataMember]
        public DateTime? EVENTDT { get; set; }
        [DataMember]
        public int CAR { get; set; }
        [DataMember]
        public double GPSLAT { get; set; }
        [DataMember]
        public double GPSLON { get; set; }
        [DataMember]
        public string ADDRESS { get; set; }
        /// <summary>
        /// SPEED and SPEEDLIMIT are stored side by side with no units fixed here, and the class
        /// itself does not compare them.
        /// </summary>
        [DataMember]
        public double SPEED { get; set; }
        [DataMember]
        public double SPEEDLIMIT { get; set; }
    }

    [DataContract]
    public class DriverStoredData
    {
        [DataMember]
        public int RID { get; set; }
        /// <summary>
        /// STOREDDATA is an opaque string, and this class neither parses nor checks its contents.
        /// </summary>
        [DataMember]
        public string STOREDDATA { get; set; }
    }
}
