/*
 * Data contract for one DriverHome entry: a RID and an HID, an NM, a free-text ADDRESS, TOWN,
 * STREETID and HOUSE values with their name strings, GPSLAT and GPSLON doubles, and an Int32
 * ACTIVE.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	
	#region DTC's and Other types
	[DataContract]
	public class DriverHome
	{
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		[DataMember]
		public Int32 HID
		{
			get;
			set;
		}

		[DataMember]
		public string NM
		{
			get;
			set;
		} 

		/// <summary>
		/// ADDRESS is stored beside TOWN, STREETID and HOUSE; nothing here builds one from the
		/// other or checks that they agree.
		/// </summary>
		[DataMember]
		public string ADDRESS
		{
			get;
			set;
		} 

		[DataMember]
		public Int32 TOWN
		{
			get;
			set;
		}

		[DataMember]
		public string TOWNNM
		{
			get;
			set;
		}

		[DataMember]
		public Int32 STREETID
		{
			get;
			set;
		}

		[DataMember]
		public string STREETNM
		{
			get;
			set;
		}

		[DataMember]
		public string HOUSE
		{
			get;
			set;
		} 

		[DataMember]
		public double GPSLAT
		{
			get;
			set;
		}

		[DataMember]
		public double GPSLON
		{
			get;
			set;
		}

		[DataMember]
		public Int32 ACTIVE
		{
			get;
			set;
		}

		#endregion
	}
	#endregion
}
