/*
 * Holds one well's descriptive values, all as plain strings with no parsing or validation. The
 * constructor sets every field to "", so a property reads as null only if a caller assigns null.
 * WellInfo.parseSingleWellXml fills only Contractor, Operator, RigNumber, Confirmed, Waterdepth,
 * Syncstatus and Starttime, so the other twelve stay "" unless set elsewhere.
 */
namespace Server.Well
{
	public class WellObject
	{
		/// <summary>
		/// Each field backs exactly one public property of matching name with a plain get and set.
		/// </summary>
		private string _contractor;
		private string _operator;
		private string _rignumber;
		private string _waterdepth;
		private string _starttime;
		private string _confirmed;
		private string _syncstatus;
		private string _contractorbusinessunitguid;
		private string _displaycountry;
		private string _spudtime;
		private string _field;
		private string _wellname;
		private string _lease;
		private string _location;
		private string _downholelocation;
		private string _paused;
		private string _welltype;
		private string _operatorbusunitguid;
		private string _contractorbusunit;

		/// <summary>
		/// Starting every field at "" lets callers concatenate or compare values without null
		/// checks.
		/// </summary>
		public WellObject()
		{
			_contractor = "";
			_operator = "";
			_rignumber = "";
			_waterdepth = "";
			_confirmed = "";
			_syncstatus = "";
			_starttime = "";
			_contractorbusinessunitguid = "";
			_displaycountry = "";
			_spudtime = "";
			_field = "";
			_wellname = "";
			_lease = "";
			_location = "";
			_downholelocation = "";
			_paused = "";
			_welltype = "";
			_operatorbusunitguid = "";
			_contractorbusunit = "";
		}

		public string Contractor
		{
			get
			{
				return _contractor;
			}
			set
			{
				_contractor = value;
			}
		}
		public string Operator
		{
			get
			{
				return _operator;
			}
			set
			{
				_operator = value;
			}
		}

		/// <summary>
		/// Filled by WellInfo from the "rignamenum" element, not from an element named after this
		/// property.
		/// </summary>
		public string RigNumber
		{
			get
			{
				return _rignumber;
			}
			set
			{
				_rignumber = value;
			}
		}

		/// <summary>
		/// Kept as text, so any units or number format come through as the XML had them.
		/// </summary>
		public string Waterdepth
		{
			get
			{
				return _waterdepth;
			}
			set
			{
				_waterdepth = value;
			}
		}

		/// <summary>
		/// Start and spud times stay raw strings; nothing here converts them to DateTime.
		/// </summary>
		public string Starttime
		{
			get
			{
				return _starttime;
			}
			set
			{
				_starttime = value;
			}
		}
		/// <summary>
		/// Confirmed and Paused are strings, not booleans, so callers compare against whatever text
		/// the source sends.
		/// </summary>
		public string Confirmed
		{
			get
			{
				return _confirmed;
			}
			set
			{
				_confirmed = value;
			}
		}

		public string Syncstatus
		{
			get
			{
				return _syncstatus;
			}
			set
			{
				_syncstatus = value;
			}
		}

		/// <summary>
		/// Contractorbusinessunitguid, Operatorbusunitguid and Contractorbusunit are three
		/// independent values; setting one does not affect the others.
		/// </summary>
		public string Contractorbusinessunitguid
		{
			get
			{
				return _contractorbusinessunitguid;
			}
			set
			{
				_contractorbusinessunitguid = value;
			}
		}
		public string Displaycountry
		{
			get
			{
				return _displaycountry;
			}
			set
			{
				_displaycountry = value;
			}
		}
		public string Spudtime
		{
			get
			{
				return _spudtime;
			}
			set
			{
				_spudtime = value;
			}
		}
		public string Field
		{
			get
			{
				return _field;
			}
			set
			{
				_field = value;
			}
		}
		public string Wellname
		{
			get
			{
				return _wellname;
			}
			set
			{
				_wellname = value;
			}
		}
		public string Lease
		{
			get
			{
				return _lease;
			}
			set
			{
				_lease = value;
			}
		}
		public string Location
		{
			get
			{
				return _location;
			}
			set
			{
				_location = value;
			}
		}
		/// <summary>
		/// Stored separately from Location; neither property reads or updates the other.
		/// </summary>
		public string Downholelocation
		{
			get
			{
				return _downholelocation;
			}
			set
			{
				_downholelocation = value;
			}
		}
		public string Paused
		{
			get
			{
				return _paused;
			}
			set
			{
				_paused = value;
			}
		}
		public string Welltype
		{
			get
			{
				return _welltype;
			}
			set
			{
				_welltype = value;
			}
		}
		public string Operatorbusunitguid
		{
			get
			{
				return _operatorbusunitguid;
			}
			set
			{
				_operatorbusunitguid = value;
			}
		}
		public string Contractorbusunit
		{
			get
			{
				return _contractorbusunit;
			}
			set
			{
				_contractorbusunit = value;
			}
		}

	}
}
