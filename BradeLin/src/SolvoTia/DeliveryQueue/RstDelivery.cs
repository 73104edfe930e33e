#region Using

using System;
using SQLite.Net;
using SQLite.Net.Attributes;

#endregion

namespace BradeLin.SolvoTia.DeliveryQueue
{
    /// <summary>
    /// One outgoing message waiting in the queue, keyed by MSGID and indexed by PROVIDER then
    /// CREATED. ManageDeliveryQueue stores PROVIDER, LOGIN and MSGID upper-cased.
    /// </summary>
    public class RstDelivery
    {
        [NotNull, Indexed(Name = "IDX1", Order = 1)]
        public string PROVIDER { get; set; } = null!; // ID провайдера
        public string LOGIN { get; set; } = null!; // Логин сервера, кому предназначена данное сообщение
        [NotNull]
        public int MSGCOMMAND { get; set; } // code operation (MSG_*)
        [NotNull]
        public int MSGCLASS { get; set; } // class operation (MSGC_*)
        [NotNull, Indexed(Name = "IDX1", Order = 2)]
        public DateTime CREATED { get; set; } // время регистрации сообщения в очереди
        [NotNull]
        public DateTime LASTTRY { get; set; } // время последней попытки
        public DateTime? DELIVERYLIMIT { get; set; } // время, после которого отправлять уже бессмысленно
        [PrimaryKey]
        public string MSGID { get; set; } = null!; // ID сообщения
        /// <summary>
        /// UTF-8 bytes of the message's Data. ResendQueue decodes them back into a string.
        /// </summary>
        public byte[]? STOREDDATA { get; set; } // сохраняемые данные
    }
}
