/*
 * Data contract holding two byte arrays, LICENPHOTOFRONT and LICENPHOTOBACK, for one RID; either
 * may be null, and both are serialized whole.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	
	#region DTC's and Other types
	[DataContract]
	public class DriverLicensePhoto
	{
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		[DataMember]
		public byte[] LICENPHOTOFRONT
		{
			get;
			set;
		}

		[DataMember]
		public byte[] LICENPHOTOBACK
		{
			get;
			set;
		}

		#endregion
	}
	#endregion
}
