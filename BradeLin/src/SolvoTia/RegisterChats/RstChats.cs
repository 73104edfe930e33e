/*
 * Row type for a SQLite.Net table of chat messages, with sender and receiver each stored as both a
 * driver and a user id-and-name pair, plus an order id. An index named IDX1 is placed on CREATED.
 * MSGID, PROVIDER and LOGIN all carry the PrimaryKey attribute. A copy constructor duplicates a
 * row property by property.
 */
using System;
using SQLite.Net.Attributes;
using BradeLin.Common.Registers;
using WelviRex.App;
using WelviRex.App.Enums;

namespace BradeLin.SolvoTia.RegisterChats
{
    public class RstChats
    {
        /// <summary>
        /// SQLite.Net needs a parameterless constructor to build rows read from the table.
        /// </summary>
        public RstChats()
        {
        }

        /// <summary>
        /// A null data throws here; strings are copied as references, and a property added later
        /// must also be added to this list.
        /// </summary>
        public RstChats(RstChats data)
        {
            CREATED = data.CREATED;
            MSGID = data.MSGID;
            MSGTYPE = data.MSGTYPE;
            ACTUALITY = data.ACTUALITY;
            DRIVERFROMID = data.DRIVERFROMID;
            DRIVERFROMNAME = data.DRIVERFROMNAME;
            USERFROMID = data.USERFROMID;
            USERFROMNAME = data.USERFROMNAME;
            DRIVERTOID = data.DRIVERTOID;
            DRIVERTONAME = data.DRIVERTONAME;
            USERTOID = data.USERTOID;
            USERTONAME = data.USERTONAME;
            ORDERID = data.ORDERID;
            MSGTEXT = data.MSGTEXT;
            PROVIDER = data.PROVIDER;
            LOGIN = data.LOGIN;
        }

        [NotNull][Indexed("IDX1", 1)] public DateTime CREATED { get; set; }
        [PrimaryKey] public int MSGID { get; set; }
        [NotNull] public MessageType MSGTYPE { get; set; }
        [NotNull] public int ACTUALITY { get; set; }
        [NotNull] public int DRIVERFROMID { get; set; }
        public string DRIVERFROMNAME { get; set; }
        [NotNull] public int USERFROMID { get; set; }
        public string USERFROMNAME { get; set; }
        [NotNull] public int DRIVERTOID { get; set; }
        public string DRIVERTONAME { get; set; }
        [NotNull] public int USERTOID { get; set; }
        public string USERTONAME { get; set; }
        [NotNull] public int ORDERID { get; set; }
        public string MSGTEXT { get; set; }
        [PrimaryKey] public string PROVIDER { get; set; }
        [PrimaryKey] public string LOGIN { get; set; }
    }
}
