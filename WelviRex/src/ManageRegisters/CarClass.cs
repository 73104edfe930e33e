/*
 * Data contract pairing an Int32 RID with a CarClasses CLASSID and an Int32 OWNORDER; all three
 * are unchecked auto-properties.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	using WelviRex.App.Enums;
	#region DTC's and Other types
	[DataContract]
	public class CarClass
	{
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		[DataMember]
		public CarClasses CLASSID
		{
			get;
			set;
		}

		[DataMember]
		public Int32 OWNORDER
		{
			get;
			set;
		}

		#endregion
	}
	#endregion
}
