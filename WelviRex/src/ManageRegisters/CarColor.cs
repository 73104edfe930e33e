/*
 * Data contract holding a RID and an NM; ToString shows the NM.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	
	#region DTC's and Other types
	[DataContract]
	public class CarColor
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

		#endregion

		/// <summary>
		/// Returns NM unchanged, so an instance whose NM was never set gives null.
		/// </summary>
		public override string ToString()
		{
			return NM;
		}
	}
	#endregion
}
