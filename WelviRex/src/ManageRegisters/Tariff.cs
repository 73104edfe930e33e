/*
 * Data contract for one Tariff: a RID, Int32 ACTIVE and FORDRIVER, NM and DESCR, a CALCPROGRAM
 * string with a CompilationResult CALCPRGSTT, its CALCPRGSTTNM and a ProgrammingLanguage
 * CALCPRGTYPE, plus SELLAT and SELCYR strings.
 */
namespace ManageRegisters
{
	using System;
	using System.Runtime.Serialization;
	using WelviRex;
	using WelviRex.App.Enums;
	using PrileNia;
	#region DTC's and Other types
	[DataContract]
	public class Tariff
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
		public Int32 FORDRIVER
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

		/// <summary>
		/// CALCPROGRAM, CALCPRGSTT and CALCPRGSTTNM are plain auto-properties, so assigning a new
		/// CALCPROGRAM leaves CALCPRGSTT unchanged; nothing in this class links them.
		/// </summary>
		[DataMember]
		public string CALCPROGRAM
		{
			get;
			set;
		} 

		[DataMember]
		public CompilationResult CALCPRGSTT
		{
			get;
			set;
		}

		[DataMember]
		public string CALCPRGSTTNM
		{
			get;
			set;
		}

		[DataMember]
		public ProgrammingLanguage CALCPRGTYPE
		{
			get;
			set;
		}

		[DataMember]
		public string SELLAT
		{
			get;
			set;
		} 

		[DataMember]
		public string SELCYR
		{
			get;
			set;
		} 

		#endregion
	}
	#endregion
}
