/*
 * Holds one Driver record as a data contract: name strings, numeric codes beside their name
 * strings (DRVCHANNEL and DRVCHANNELNM, TARIFF and TARIFFNM, PARTNER and PARTNERNM, STT and
 * STTNM), Int64 counters such as BALANCE and BONUSES, payment fields, status dates and device
 * strings. Each property stores what it is given; none validates input or derives one member from
 * another. The public field Provider sits outside the contract.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	using WelviRex.App.Enums;
	
	#region DTC's and Other types
	[DataContract]
	public class Driver
	{
        /// <summary>
        /// Provider has no [DataMember], so DataContractSerializer leaves it out: it never crosses
        /// the wire and reads 0 on a deserialized instance, because that serializer does not run
        /// constructors.
        /// </summary>
        public int Provider;
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		[DataMember]
		public string FIRSTNM
		{
			get;
			set;
		} 

		[DataMember]
		public string LASTNM
		{
			get;
			set;
		} 

		[DataMember]
		public string MIDNM
		{
			get;
			set;
		} 

		[DataMember]
		public string LOGINNM
		{
			get;
			set;
		} 

		[DataMember]
		public Int32 PRIORITY
		{
			get;
			set;
		}

		[DataMember]
		public Int32 DRVSIGN
		{
			get;
			set;
		}

		[DataMember]
		public Int32 DRVCHANNEL
		{
			get;
			set;
		}

		[DataMember]
		public Int32 DEFAULTCAR
		{
			get;
			set;
		}

		[DataMember]
		public string DRVCHANNELNM
		{
			get;
			set;
		}

		[DataMember]
		public Int32 TARIFF
		{
			get;
			set;
		}

		[DataMember]
		public string TARIFFNM
		{
			get;
			set;
		}

		/// <summary>
		/// BALANCE, BONUSES and BALANCELIMIT are unchecked Int64 values; nothing in this class
		/// compares BALANCE with BALANCELIMIT.
		/// </summary>
		[DataMember]
		public Int64 BALANCE
		{
			get;
			set;
		}

		[DataMember]
		public Int64 BONUSES
		{
			get;
			set;
		}

		[DataMember]
		public Int64 BALANCELIMIT
		{
			get;
			set;
		}

		[DataMember]
		public string WORKPHONE
		{
			get;
			set;
		} 

		[DataMember]
		public Int32 PARTNER
		{
			get;
			set;
		}

		[DataMember]
		public string PARTNERNM
		{
			get;
			set;
		}

		[DataMember]
		public string BANKCARDNUM
		{
			get;
			set;
		} 

		[DataMember]
		public string BANKCARDTOKEN
		{
			get;
			set;
		} 

		[DataMember]
		public string PAYMENTPHONE
		{
			get;
			set;
		} 

		/// <summary>
		/// PAYMENTSYS is a nullable enum, so an unset value (null) stays distinct from the enum's
		/// zero value; PAYMENTSYSNM is set separately and is not derived from it.
		/// </summary>
		[DataMember]
		public PaymentSystems? PAYMENTSYS
		{
			get;
			set;
		}

		[DataMember]
		public string PAYMENTSYSNM
		{
			get;
			set;
		}

		/// <summary>
		/// PAYMENTSAVAILABLE is the only Boolean here; ACCEPTBANKCARD, AGENTORDERS, CHATENABLED and
		/// ACTIVE are Int32 and accept any integer.
		/// </summary>
		[DataMember]
		public Boolean PAYMENTSAVAILABLE
		{
			get;
			set;
		}

		[DataMember]
		public Int32 ACCEPTBANKCARD
		{
			get;
			set;
		}

		[DataMember]
		public Int32 AGENTORDERS
		{
			get;
			set;
		}

		[DataMember]
		public DateTime? FORBIDEND
		{
			get;
			set;
		}

		[DataMember]
		public Int32 CHATENABLED
		{
			get;
			set;
		}

		[DataMember]
		public string CHATNOTE
		{
			get;
			set;
		} 

		[DataMember]
		public string ALLOWEDIMEI
		{
			get;
			set;
		} 

		[DataMember]
		public DriverStt STT
		{
			get;
			set;
		}

		[DataMember]
		public string STTNM
		{
			get;
			set;
		}

		[DataMember]
		public string STTNOTE
		{
			get;
			set;
		} 

		/// <summary>
		/// STTNEXTDT, like FORBIDEND, CREATED and LASTPAYMENTDATE, is DateTime? and stays null when
		/// not supplied.
		/// </summary>
		[DataMember]
		public DateTime? STTNEXTDT
		{
			get;
			set;
		}

		[DataMember]
		public DateTime? CREATED
		{
			get;
			set;
		}

		[DataMember]
		public Int32 CRTUSR
		{
			get;
			set;
		}

		[DataMember]
		public string CRTUSRNM
		{
			get;
			set;
		}

		[DataMember]
		public string CARS
		{
			get;
			set;
		} 

		[DataMember]
		public Int32 ACTIVE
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
		public DateTime? LASTPAYMENTDATE
		{
			get;
			set;
		}

		[DataMember]
		public Int64 LASTPAYMENTSUM
		{
			get;
			set;
		}

		[DataMember]
		public double CURRENTRATE
		{
			get;
			set;
		}

		/// <summary>
		/// Data members serialize under their exact names, so AppVersion, OSVersion, PlatformTp and
		/// Device go out in mixed case while the other members go out in upper case.
		/// </summary>
		[DataMember]
		public string AppVersion
		{
			get;
			set;
		}

		[DataMember]
		public string OSVersion
		{
			get;
			set;
		}

		[DataMember]
		public string PlatformTp
		{
			get;
			set;
		}

		[DataMember]
		public string Device
		{
			get;
			set;
		}

		#endregion
	}
	#endregion
}
