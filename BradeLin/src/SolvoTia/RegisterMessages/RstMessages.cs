/*
 * Row type for a SQLite.Net message log with three PrimaryKey-marked properties. Unlike RstChats,
 * MSGID here is a string. The command is stored as the Tags value that ProcessData dispatches on.
 */
using System;
using SQLite.Net.Attributes;
using BradeLin.Common.Registers;
using WelviRex.Xchg;
using EvbeBexConfig;

namespace BradeLin.SolvoTia.RegisterMessages
{
    public class RstMessages
    {
        [NotNull][Indexed("IDX1", 1)] public DateTime CREATED { get; set; }
        [PrimaryKey] public string MSGID { get; set; }
        [PrimaryKey] public string PROVIDER { get; set; }
        [PrimaryKey] public string LOGIN { get; set; }
        [NotNull] public Tags MSGCOMMAND { get; set; }
        [NotNull] public ManageMessages.Direction DIRECTION { get; set; }
        [NotNull] public MessageGroups GROUP { get; set; }
        public string MSGTEXT { get; set; }
    }
}
