/*
 * Data contract nesting a Driver and one DriverHistory, each serialized as its own contract;
 * either may be null, and Driver.Provider is not carried.
 */
namespace ManageRegisters
{
	using System.Runtime.Serialization;

	#region DTC's and Other types
	[DataContract]
	public class DriverHistoryList
	{
		#region Properties

		[DataMember]
		public Driver Driver
		{
			get;
			set;
		}

		[DataMember]
		public DriverHistory DriverHistory
		{
			get;
			set;
		}

		#endregion
	}
	#endregion
}
