/*
 * Data contract for one CarHistory entry: a RID, a nullable CHGDT, a CarStt STT with its STTNM and
 * STTNOTE strings, and a USRID with its USRNM.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	using WelviRex.App.Enums;
	#region DTC's and Other types
	[DataContract]
	public class CarHistory
	{
		#region Properties

		[DataMember]
		public Int32 RID
		{
			get;
			set;
		}

		/// <summary>
		/// CHGDT is DateTime?, so an entry whose time was not supplied stays null.
		/// </summary>
		[DataMember]
		public DateTime? CHGDT
		{
			get;
			set;
		}

		[DataMember]
		public CarStt STT
		{
			get;
			set;
		}

		[DataMember]
		public string STTNM
		{
			get;
			set;
		}

		[DataMember]
		public string STTNOTE
		{
			get;
			set;
		} 

		[DataMember]
		public Int32 USRID
		{
			get;
			set;
		}

		[DataMember]
		public string USRNM
		{
			get;
			set;
		}

		#endregion
	}
	#endregion
}
