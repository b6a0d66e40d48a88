#region Using Directives

using SendToHub5.Interfaces;

#endregion

namespace SendToHub5
{
	/// <summary>
	/// Summary description for WellInfo.
	/// </summary>
	public class WellInfo
	{
		private string _WellID;
		private string _GUID;
		private string _CreationTime;
		private string _WellName;
		private string _RigNum;
		private string _Contractor;
		private string _Operator;
		private string _Location;
		private string _ApiWellNum;
		private string _StartTime;

		/// <summary>
		/// Every field starts as an empty string rather than null, so callers such as the well list
		/// parser can test them with Equals("") without a null check.
		/// </summary>
		public WellInfo()
		{
			_WellID = "";
			_GUID = "";
			_CreationTime = "";
			_WellName = "";
			_RigNum = "";
			_Contractor = "";
			_Operator = "";
			_Location = "";
			_ApiWellNum = "";
			_StartTime = "";
		}

		/// <summary>
		/// Constructor to set all member variables
		/// </summary>
		/// <param name="sWellID">Well ID</param>
		/// <param name="sGuid">Well GUID</param>
		/// <param name="sCreationTime">Well's creation time</param>
		/// <param name="sWellName">Name of the well</param>
		/// <param name="sRigNum">Rig number/name</param>
		/// <param name="sContractor">Name of the contractor</param>
		/// <param name="sWellOperator">Name of the well operator</param>
		/// <param name="sLocation">Well location</param>
		/// <param name="sApiWellNum">API Well Number</param>
		public WellInfo(string sWellID, string sGuid, string sCreationTime, string sWellName, 
			string sRigNum, string sContractor, string sWellOperator, string sLocation, string sApiWellNum,string starttime)
		{
			_WellID=sWellID;
			_GUID = sGuid;
			_CreationTime = sCreationTime;
			_WellName = sWellName;
			_RigNum = sRigNum;
			_Contractor = sContractor;
			_Operator = sWellOperator;
			_Location = sLocation;
			_ApiWellNum = sApiWellNum;
			_StartTime = starttime;
		}

		public string wellID
		{
			get{return _WellID;}
			set{_WellID = value;}
		}

		public string guid
		{
			get	{return _GUID;}
			set	{_GUID = value;}
		}

		public string creationTime
		{
			get{return _CreationTime;}
			set{_CreationTime = value;}
		}

		public string wellName
		{
			get{return _WellName;}
			set{_WellName = value;}
		}

		public string rigNum
		{
			get{return _RigNum;}
			set{_RigNum = value;}
		}

		public string location
		{
			get{return _Location;}
			set{_Location = value;}
		}

		public string contractor
		{
			get{return _Contractor;}
			set{_Contractor = value;	}
		}

		public string wellOperator
		{
			get{return _Operator;}
			set{_Operator = value;}
		}

		public string apiWellNum
		{
			get{return _ApiWellNum;}
			set{_ApiWellNum = value;}
		}

		/// <summary>
		/// Passed to the server as the effective time when looking up a job name, so it must keep
		/// the format the well list supplies.
		/// </summary>
		public string starttime
		{
			get { return _StartTime; }
			set { _StartTime = value; }
		}
	}
}
