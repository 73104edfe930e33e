/*
 * Data contract carrying one byte array PHOTO for a RID; the array is sent whole and is null when
 * unset.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	
	#region DTC's and Other types
	[DataContract]
	public class DriverPhoto
	{
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		[DataMember]
		public byte[] PHOTO
		{
			get;
			set;
		}

		#endregion
	}
	#endregion
}
