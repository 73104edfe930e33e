/*
 * Data contract linking a RID to a DRIVER value; both are Int32 and read as 0 when unset.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	
	#region DTC's and Other types
	[DataContract]
	public class CarDriver
	{
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		[DataMember]
		public Int32 DRIVER
		{
			get;
			set;
		}

		#endregion
	}
	#endregion
}
