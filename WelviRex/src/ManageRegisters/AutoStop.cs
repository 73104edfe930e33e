/*
 * Carries one AutoStop record as a data contract. With DataContractSerializer, each [DataMember]
 * auto-property is written under its exact name and in alphabetical order rather than source
 * order, so renaming a property changes the wire format.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	
	#region DTC's and Other types
	[DataContract]
	public class AutoStop
	{
		#region Properties

		[DataMember]
		public Int32 RID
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

		[DataMember]
		public Int32 TOWN
		{
			get;
			set;
		}

		[DataMember]
		public Int32 ORDERNUM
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

		/// <summary>
		/// GPSLAT and GPSLON are plain doubles with no range check, so an unset pair reads as 0 and
		/// 0 rather than as missing.
		/// </summary>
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
		public Int32 NUMBEROFCARS
		{
			get;
			set;
		}

		#endregion
	}
	#endregion
}
