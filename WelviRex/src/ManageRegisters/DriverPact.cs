/*
 * Data contract carrying one byte array PACT for a RID; the array is serialized whole and may be
 * null.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	
	#region DTC's and Other types
	[DataContract]
	public class DriverPact
	{
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		[DataMember]
		public byte[] PACT
		{
			get;
			set;
		}

		#endregion
	}
	#endregion
}
