/*
 * Data contract nesting a Driver and one DriverRating, each serialized as its own contract; either
 * may be null.
 */
namespace ManageRegisters
{
	using System.Runtime.Serialization;

	#region DTC's and Other types
	[DataContract]
	public class DriverRatingList
	{
		#region Properties

		[DataMember]
		public Driver Driver
		{
			get;
			set;
		}

		[DataMember]
		public DriverRating DriverRating
		{
			get;
			set;
		}

		#endregion
	}
	#endregion
}
