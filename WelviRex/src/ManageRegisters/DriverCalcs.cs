/*
 * Describes one DriverCalcs entry as a data contract. It holds a RID and a PID, an OPERDT, enums
 * for OPERTYPE and OPERSRC with their name strings, terminal and payment identifiers, links such
 * as ORDERID, PENALTYID and DRIVERSHIFTID, and Int64 BALANCE* and BONUSES* amounts. The class
 * stores values only and does not compute BALANCEAFTER or BONUSESAFTER from the additions.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	using WelviRex.App.Enums;
	#region DTC's and Other types
	[DataContract]
	public class DriverCalcs
	{
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		[DataMember]
		public Int32 PID
		{
			get;
			set;
		}

		[DataMember]
		public DateTime? OPERDT
		{
			get;
			set;
		}

		[DataMember]
		public DriverCalculationOperation OPERTYPE
		{
			get;
			set;
		}

		[DataMember]
		public string OPERTYPENM
		{
			get;
			set;
		}

		[DataMember]
		public DriverCalculationSource OPERSRC
		{
			get;
			set;
		}

		[DataMember]
		public string OPERSRCNM
		{
			get;
			set;
		}

		/// <summary>
		/// TERMINALSYSID and PAYMENTSYS are nullable enums, so an entry with neither set carries
		/// null instead of each enum's zero value.
		/// </summary>
		[DataMember]
		public PaymentTerminalSystems? TERMINALSYSID
		{
			get;
			set;
		}

		[DataMember]
		public string TERMINALSYSNM
		{
			get;
			set;
		}

		[DataMember]
		public string TERMINALNUM
		{
			get;
			set;
		} 

		[DataMember]
		public string TRANSACTID
		{
			get;
			set;
		} 

		[DataMember]
		public string CHECKNUM
		{
			get;
			set;
		} 

		[DataMember]
		public PaymentSystems? PAYMENTSYS
		{
			get;
			set;
		}

		[DataMember]
		public string PAYTRANSACTID
		{
			get;
			set;
		} 

		/// <summary>
		/// ORDERID, PENALTYID and DRIVERSHIFTID are non-nullable Int32, so an absent link reads as
		/// 0; BACKOUTPID, by contrast, can be null.
		/// </summary>
		[DataMember]
		public Int32 ORDERID
		{
			get;
			set;
		}

		[DataMember]
		public Int32 PENALTYID
		{
			get;
			set;
		}

		[DataMember]
		public string PENALTYNM
		{
			get;
			set;
		}

		[DataMember]
		public Int32 DRIVERSHIFTID
		{
			get;
			set;
		}

		[DataMember]
		public Int64 BALANCEADDITION
		{
			get;
			set;
		}

		[DataMember]
		public Int64 BALANCEAFTER
		{
			get;
			set;
		}

		[DataMember]
		public Int64 BALANCEADDAMOUNT
		{
			get;
			set;
		}

		[DataMember]
		public Int64 BALANCEADDFEE
		{
			get;
			set;
		}

		[DataMember]
		public Int64 BONUSESADDITION
		{
			get;
			set;
		}

		[DataMember]
		public Int64 BONUSESAFTER
		{
			get;
			set;
		}

		/// <summary>
		/// UNCONFIRMEDSUM and BACKOUTPID are the nullable numbers here; BACKOUTED is a separate
		/// Boolean, and nothing ties it to whether BACKOUTPID is set.
		/// </summary>
		[DataMember]
		public Int64? UNCONFIRMEDSUM
		{
			get;
			set;
		}

		[DataMember]
		public Int32? BACKOUTPID
		{
			get;
			set;
		}

		[DataMember]
		public string DESCR
		{
			get;
			set;
		} 

		[DataMember]
		public Int32 USRID
		{
			get;
			set;
		}

		[DataMember]
		public string USRNM
		{
			get;
			set;
		}

		[DataMember]
		public Boolean BACKOUTED
		{
			get;
			set;
		}
		
		/// <summary>
		/// CALCULATIONLOG is an unbounded string that is serialized in full with every instance.
		/// </summary>
		[DataMember]
		public string CALCULATIONLOG
		{
			get;
			set;
		}

		#endregion
	}
	#endregion
}
