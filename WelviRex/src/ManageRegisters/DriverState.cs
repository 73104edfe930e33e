/*
 * Data contract with a RID, a DriverStt STT, a STTNOTE, a nullable STTNEXTDT and a USRID; it
 * matches DriverHistory but has no CHGDT, STTNM or USRNM.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	using WelviRex.App.Enums;
	#region DTC's and Other types
	[DataContract]
	public class DriverState
	{
		#region Properties

		[DataMember]
		public Int32 RID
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
		public string STTNOTE
		{
			get;
			set;
		} 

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

		#endregion
	}
	#endregion
}
