/*
 * Data contract carrying three byte arrays, PSP1, PSP2 and PSP3, for one RID; each is independent,
 * may be null and is serialized in full.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	
	#region DTC's and Other types
	[DataContract]
	public class DriverPassportPhoto
	{
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		[DataMember]
		public byte[] PSP1
		{
			get;
			set;
		}

		[DataMember]
		public byte[] PSP2
		{
			get;
			set;
		}

		[DataMember]
		public byte[] PSP3
		{
			get;
			set;
		}

		#endregion
	}
	#endregion
}
