/*
 * Data contract for one DriverHistory entry: a RID, nullable CHGDT and STTNEXTDT, a DriverStt STT
 * with its STTNM and STTNOTE, and a USRID with its USRNM.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	using WelviRex.App.Enums;
	#region DTC's and Other types
	[DataContract]
	public class DriverHistory
	{
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		[DataMember]
		public DateTime? CHGDT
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
		/// STTNEXTDT appears here but not in CarHistory; it is null when not supplied.
		/// </summary>
		[DataMember]
		public DateTime? STTNEXTDT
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

		#endregion
	}
	#endregion
}
