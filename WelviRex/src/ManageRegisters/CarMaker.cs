/*
 * Data contract for a CarMaker holding RID, NM and DESCR; it displays as its NM.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	
	#region DTC's and Other types
	[DataContract]
	public class CarMaker
	{
		#region Properties

		[DataMember]
		public Int32 RID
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
		public string DESCR
		{
			get;
			set;
		} 

		#endregion

		/// <summary>
		/// Returns NM as is, which is null when NM was never set.
		/// </summary>
		public override string ToString()
		{
			return NM;
		}
	}
	#endregion
}
