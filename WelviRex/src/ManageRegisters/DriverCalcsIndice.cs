/*
 * Data contract for one DriverCalcsIndice line: RID, PID, an INDICE code with its INDICENM, an
 * Int32 PAYSUM and a NOTE.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	
	#region DTC's and Other types
	[DataContract]
	public class DriverCalcsIndice
	{
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		[DataMember]
		public Int32 PID
		{
			get;
			set;
		}

		[DataMember]
		public Int32 INDICE
		{
			get;
			set;
		}

		[DataMember]
		public string INDICENM
		{
			get;
			set;
		}

		/// <summary>
		/// PAYSUM is Int32, while DriverCalcs keeps its amounts as Int64.
		/// </summary>
		[DataMember]
		public Int32 PAYSUM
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
