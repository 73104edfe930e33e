/*
 * Data contract pairing a RID with one OrderTypes value from WelviRex.App.Enums; both default to
 * zero when unset.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	using WelviRex.App.Enums;
	#region DTC's and Other types
	[DataContract]
	public class CarOrderTypes
	{
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		[DataMember]
		public OrderTypes ORDTYPE
		{
			get;
			set;
		}

		#endregion
	}
	#endregion
}
