/*
 * Data contract holding one byte array PHOTO together with a RID, an IID and a CarPhotoViews
 * value.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	using WelviRex.App.Enums;
	#region DTC's and Other types
	[DataContract]
	public class CarPhoto
	{
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		[DataMember]
		public Int32 IID
		{
			get;
			set;
		}

		[DataMember]
		public CarPhotoViews PHOTOVIEW
		{
			get;
			set;
		}

		/// <summary>
		/// PHOTO is serialized whole in every instance, so message size grows with the array; it is
		/// null when unset.
		/// </summary>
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
