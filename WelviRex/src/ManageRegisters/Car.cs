/*
 * Holds one Car record as a data contract. Numeric codes such as MODELCD, COLOR, PARTNER and STT
 * travel beside the strings MODELNM, COLORNM, PARTNERNM and STTNM. The class only stores values:
 * it validates nothing and never derives a name from its code, so whoever fills it must set both.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	using WelviRex.App.Enums;
	#region DTC's and Other types
	[DataContract]
	public class Car
	{
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		[DataMember]
		public string NUM
		{
			get;
			set;
		} 

		[DataMember]
		public string GARAGENUM
		{
			get;
			set;
		} 

		[DataMember]
		public string REGCERT
		{
			get;
			set;
		} 

		/// <summary>
		/// OWNTYPE and STT are typed with CarOwnTypes and CarStt from WelviRex.App.Enums, so a
		/// change to those enums changes what this contract can carry.
		/// </summary>
		[DataMember]
		public CarOwnTypes OWNTYPE
		{
			get;
			set;
		}

		[DataMember]
		public Int32 MODELCD
		{
			get;
			set;
		}

		[DataMember]
		public string MAKERNM
		{
			get;
			set;
		}

		[DataMember]
		public string MODELNM
		{
			get;
			set;
		}

		[DataMember]
		public Int32 MODELYEAR
		{
			get;
			set;
		}

		[DataMember]
		public Int32 COLOR
		{
			get;
			set;
		}

		[DataMember]
		public string COLORNM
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
		public string NOTE
		{
			get;
			set;
		} 

		[DataMember]
		public string ENDORSEMENTS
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
		public CarStt STT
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
		/// CREATED is nullable, so a record without it holds null instead of DateTime.MinValue;
		/// CRTUSR is a plain Int32 and reads 0 when unset.
		/// </summary>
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
		public string CLASSES
		{
			get;
			set;
		} 

		[DataMember]
		public string DRIVERS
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

		#endregion
	}
	#endregion
}
