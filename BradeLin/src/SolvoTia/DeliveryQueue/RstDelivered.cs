#region Using

using System;
using SQLite.Net.Attributes;

#endregion

namespace BradeLin.SolvoTia.DeliveryQueue
{
    /// <summary>
    /// One received message ID. Because MSGID is the primary key, a second insert of the same ID
    /// fails.
    /// </summary>
    public class RstDelivered
    { 
        [NotNull, Indexed(Name = "IDX1")]
        public DateTime RECEIVED { get; set; } // время получения
        [PrimaryKey]
        public string MSGID { get; set; } = null!; // ID сообщения
    }
}
