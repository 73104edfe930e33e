/*
 * Data contract for a DriverAdd record: a RID, three nullable dates, a Gender value, an Int32
 * WORKINGPERIOD and free-text strings from PSPSN through NOTE. None of the members is checked or
 * required by the class.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	using WelviRex.App.Enums;
	#region DTC's and Other types
	[DataContract]
	public class DriverAdd
	{
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		/// <summary>
		/// BIRTHDATE, PSPDATE and EMPLOYED are DateTime?, so a missing date is null; GENDER is a
		/// non-nullable enum and reads as zero when unset.
		/// </summary>
		[DataMember]
		public DateTime? BIRTHDATE
		{
			get;
			set;
		}

		[DataMember]
		public Gender GENDER
		{
			get;
			set;
		}

		[DataMember]
		public Int32 WORKINGPERIOD
		{
			get;
			set;
		}

		[DataMember]
		public string PSPSN
		{
			get;
			set;
		} 

		[DataMember]
		public string PSPVENDOR
		{
			get;
			set;
		} 

		[DataMember]
		public DateTime? PSPDATE
		{
			get;
			set;
		}

		[DataMember]
		public string PSPADDR
		{
			get;
			set;
		} 

		[DataMember]
		public string REALADDR
		{
			get;
			set;
		} 

		[DataMember]
		public string DRVLICENSE
		{
			get;
			set;
		} 

		[DataMember]
		public string DRVCATEGORY
		{
			get;
			set;
		} 

		/// <summary>
		/// CONTACTPHONE, HOMEPHONE, ADDPHONE1 and ADDPHONE2 are independent strings; none is
		/// format-checked.
		/// </summary>
		[DataMember]
		public string CONTACTPHONE
		{
			get;
			set;
		} 

		[DataMember]
		public string HOMEPHONE
		{
			get;
			set;
		} 

		[DataMember]
		public string ADDPHONE1
		{
			get;
			set;
		} 

		[DataMember]
		public string ADDPHONE2
		{
			get;
			set;
		} 

		[DataMember]
		public DateTime? EMPLOYED
		{
			get;
			set;
		}

		[DataMember]
		public string NOTE
		{
			get;
			set;
		} 

		#endregion
	}
	#endregion
}
