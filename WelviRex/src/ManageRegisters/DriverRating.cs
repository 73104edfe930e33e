/*
 * Data contract for one DriverRating entry: a RID, a nullable CREATED, ORDERID and CLIENTID links,
 * CLIENTPHONE and CLIENTNM strings, RATE and RATETOTAL doubles, and a PUFF string.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	
	#region DTC's and Other types
	[DataContract]
	public class DriverRating
	{
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		[DataMember]
		public DateTime? CREATED
		{
			get;
			set;
		}

		[DataMember]
		public Int32 ORDERID
		{
			get;
			set;
		}

		[DataMember]
		public Int32 CLIENTID
		{
			get;
			set;
		}

		[DataMember]
		public string CLIENTPHONE
		{
			get;
			set;
		} 

		[DataMember]
		public string CLIENTNM
		{
			get;
			set;
		} 

		/// <summary>
		/// RATE and RATETOTAL are independent doubles; the class neither computes RATETOTAL nor
		/// bounds either value.
		/// </summary>
		[DataMember]
		public double RATE
		{
			get;
			set;
		}

		[DataMember]
		public double RATETOTAL
		{
			get;
			set;
		}

		[DataMember]
		public string PUFF
		{
			get;
			set;
		} 

		#endregion
	}
	#endregion
}
