/*
 * Data contract for a CarModel that refers to a maker by MAKERID, carries MAKERNM beside it and
 * displays as its NM.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	
	#region DTC's and Other types
	[DataContract]
	public class CarModel
	{
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		/// <summary>
		/// MAKERID and MAKERNM are independent auto-properties; nothing here checks that the name
		/// fits the id.
		/// </summary>
		[DataMember]
		public Int32 MAKERID
		{
			get;
			set;
		}

		[DataMember]
		public string MAKERNM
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
		public Int32 PRODYEAR
		{
			get;
			set;
		}

		[DataMember]
		public string DESCR
		{
			get;
			set;
		} 

		#endregion

		/// <summary>
		/// Returns NM, or null when it is unset.
		/// </summary>
		public override string ToString()
		{
			return NM;
		}
	}
	#endregion
}
