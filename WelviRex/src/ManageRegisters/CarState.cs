/*
 * Data contract with a RID, a CarStt STT, a STTNOTE string and a USRID; unlike CarHistory it has
 * no CHGDT, STTNM or USRNM.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	using WelviRex.App.Enums;
	#region DTC's and Other types
	[DataContract]
	public class CarState
	{
		#region Properties

		[DataMember]
		public Int32 RID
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
		public string STTNOTE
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
