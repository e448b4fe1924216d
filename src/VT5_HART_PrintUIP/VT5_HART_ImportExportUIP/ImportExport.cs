/*
 * Defines the object model that XmlSerializer maps to and from an ImportExport XML document. The
 * root holds group, device, condition, command and debug sections as child elements; groups nest
 * item lists, and commands carry transactions plus a status with its error list. Most classes
 * derive from Base and call its OnPropertyChanged with the property name after each store, but
 * Condition and Command do not derive from Base and raise nothing. No logic runs beyond storing
 * values, so the XML names in the attributes are the contract with existing files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using VT5_HART_PrintUIP;

namespace VT5_HART_ImportExportUIP
{
	/// <summary>
	/// Root element. Each section property below serializes as a child element under the name
	/// given, and a null section is left out of the output.
	/// </summary>
	[XmlRoot("ImportExport")]
	[DefaultValue(false)]
	public class ImportExport : Base
	{
		private GroupItems _GroupItems;
		private DeviceInfo _DeviceInfo;
		private Conditions _Conditions;
		private CommandSection _CommandSection;
		private DebugMode _DebugMode;

		[XmlElement("GroupItems")]
		[DefaultValue(false)]
		public GroupItems GroupItems
		{
			get
			{
				return _GroupItems;
			}
			set
			{
				_GroupItems = value;
				// The name passed to OnPropertyChanged is a plain string matching the property, so
				// it must be kept in step by hand if the property is renamed.
				OnPropertyChanged("GroupItems");
			}
		}

		[XmlElement("DeviceInfo")]
		public DeviceInfo DeviceInfo
		{
			get
			{
				return _DeviceInfo;
			}
			set
			{
				_DeviceInfo = value;
				OnPropertyChanged("DeviceInfo");
			}
		}
		[XmlElement("Conditions")]
		public Conditions Conditions
		{
			get
			{
				return _Conditions;
			}
			set
			{
				_Conditions = value;
				OnPropertyChanged("Conditions");
			}
		}

		[XmlElement("CommandSection")]
		public CommandSection CommandSection
		{
			get
			{
				return _CommandSection;
			}
			set
			{
				_CommandSection = value;
				OnPropertyChanged("CommandSection");
			}
		}

		[XmlElement("DebugMode")]
		public DebugMode DebugMode
		{
			get
			{
				return _DebugMode;
			}
			set
			{
				_DebugMode = value;
				OnPropertyChanged("DebugMode");
			}
		}
	}
	public class GroupItems : Base
	{
		private List<Group> _Group;
		/// <summary>
		/// Because XmlElement sits on a list, each Group is written as a repeated &lt;Group&gt;
		/// sibling directly inside &lt;GroupItems&gt;, with no extra wrapper element around them.
		/// </summary>
		[XmlElement("Group")]
		[DefaultValue(false)]
		public List<Group> Group
		{
			get
			{
				return _Group;
			}
			set
			{
				_Group = value;
				OnPropertyChanged("Group");
			}
		}
	}
	public class Group : Base
	{

		private Items _Items;
		private string _Label;
		private string _Condition;

		[XmlElement("Items")]
		[DefaultValue(false)]
		public Items Items
		{
			get
			{
				return _Items;
			}
			set
			{
				_Items = value;
				OnPropertyChanged("Items");
			}
		}

		/// <summary>
		/// Label and Condition are XML attributes of &lt;Group&gt;. The condition text is stored
		/// exactly as read, and nothing in this class evaluates it.
		/// </summary>
		[XmlAttribute("label")]
		[DefaultValue(false)]
		public string Label
		{
			get
			{
				return _Label;
			}
			set
			{
				_Label = value;
				OnPropertyChanged("Label");
			}
		}

		[XmlAttribute("condition")]
		[DefaultValue(false)]
		public string Condition
		{
			get
			{
				return _Condition;
			}
			set
			{
				_Condition = value;
				OnPropertyChanged("Condition");
			}
		}
	}

	public class Items : Base
	{
		private List<Param> _Params;
		private string _Condition;


		/// <summary>
		/// The same Param type appears here under &lt;Item&gt; elements and in ParameterList under
		/// &lt;Param&gt; elements. The element name, not the type, decides which tag is read.
		/// </summary>
		[XmlElement("Item")]
		[DefaultValue(false)]
		public List<Param> Params
		{
			get
			{
				return _Params;
			}
			set
			{
				_Params = value;
				OnPropertyChanged("Params");
			}
		}
		[XmlAttribute("condition")]
		[DefaultValue(false)]
		public string Condition
		{
			get
			{
				return _Condition;
			}
			set
			{
				_Condition = value;
				OnPropertyChanged("Condition");
			}
		}
	}
	/// <summary>
	/// Identifies the device through four attributes on one &lt;DeviceInfo&gt; element. All values
	/// stay strings, so codes are not parsed or range-checked here.
	/// </summary>
	public class DeviceInfo : Base
	{
		private string _Protocol;
		private string _DeviceTypeCode;
		private string _Manufacture;
		private string _Revision;
		[XmlAttribute("protocol")]
		public string Protocol
		{
			get
			{
				return _Protocol;
			}
			set
			{
				_Protocol = value;
				OnPropertyChanged("Protocol");
			}
		}

		[XmlAttribute("devicetypecode")]
		public string DeviceTypeCode
		{
			get
			{
				return _DeviceTypeCode;
			}
			set
			{
				_DeviceTypeCode = value;
				OnPropertyChanged("DeviceTypeCode");
			}
		}
		/// <summary>
		/// The property name differs from its XML attribute: files use manufactureid, while code
		/// uses Manufacture.
		/// </summary>
		[XmlAttribute("manufactureid")]
		public string Manufacture
		{
			get
			{
				return _Manufacture;
			}
			set
			{
				_Manufacture = value;
				OnPropertyChanged("Manufacture");
			}
		}
		[XmlAttribute("revision")]
		public string Revision
		{
			get
			{
				return _Revision;
			}
			set
			{
				_Revision = value;
				OnPropertyChanged("Revision");
			}
		}
	}

	public class ParameterList : Base
	{
		private List<Param> _Params;
		[XmlElement("Param")]
		public List<Param> Params
		{
			get
			{
				return _Params;
			}
			set
			{
				_Params = value;
				OnPropertyChanged("Params");
			}
		}
	}

	/// <summary>
	/// Unlike the Base-derived classes, these setters raise no change notification, so edits to a
	/// condition are not announced to bound listeners.
	/// </summary>
	public class Condition
	{
		private string _Name;
		private string _Parameter;
		private string _Value;
		private string _Expression;

		[XmlAttribute("name")]
		public string Name
		{
			get
			{
				return _Name;
			}

			set
			{
				_Name = value;
			}
		}
		[XmlAttribute("parameter")]
		public string Parameter
		{
			get
			{
				return _Parameter;
			}

			set
			{
				_Parameter = value;
			}
		}
		[XmlAttribute("value")]
		public string Value
		{
			get
			{
				return _Value;
			}

			set
			{
				_Value = value;
			}
		}
		/// <summary>
		/// The attribute is spelled expresion in the XML. Renaming it to match the property would
		/// stop existing files from filling Expression.
		/// </summary>
		[XmlAttribute("expresion")]
		public string Expression
		{
			get
			{
				return _Expression;
			}
			set
			{
				_Expression = value;
			}
		}
	}
	/// <summary>
	/// One command entry: identifying attributes plus zero or more &lt;Transaction&gt; children and
	/// an optional &lt;CommandStatus&gt; child. Like Condition, it raises no change notification.
	/// </summary>
	public class Command
	{
		private string _Operation;
		private string _Name;
		/// <summary>
		/// Number and Type are kept as text, so a value such as 3 round-trips as the string "3"
		/// with no numeric check.
		/// </summary>
		private string _Number;
		private string _Type;
		private List<Transaction> _Transaction;
		private CommandStatus _CommandStatus;

		[XmlAttribute("operation")]
		public string Operation
		{
			get
			{
				return _Operation;
			}

			set
			{
				_Operation = value;
			}
		}
		[XmlAttribute("name")]
		public string Name
		{
			get
			{
				return _Name;
			}

			set
			{
				_Name = value;
			}
		}
		[XmlAttribute("number")]
		public string Number
		{
			get
			{
				return _Number;
			}

			set
			{
				_Number = value;
			}
		}
		[XmlAttribute("type")]
		public string Type
		{
			get
			{
				return _Type;
			}

			set
			{
				_Type = value;
			}
		}
		[XmlElement("Transaction")]
		public List<Transaction> Transaction
		{
			get
			{
				return _Transaction;
			}

			set
			{
				_Transaction = value;
			}
		}
		[XmlElement("CommandStatus")]
		public CommandStatus CommandStatus
		{
			get
			{
				return _CommandStatus;
			}

			set
			{
				_CommandStatus = value;
			}
		}
	}
	public class CommandStatus : Base
	{
		private string _Name;
		private List<Error> _Errors;

		[XmlAttribute("name")]
		public string Name
		{
			get
			{
				return _Name;
			}

			set
			{
				_Name = value;
				OnPropertyChanged("Name");
			}
		}
		/// <summary>
		/// Each error is written as a repeated &lt;Error&gt; child directly inside
		/// &lt;CommandStatus&gt;.
		/// </summary>
		[XmlElement("Error")]
		public List<Error> Errors
		{
			get
			{
				return _Errors;
			}

			set
			{
				_Errors = value;
				OnPropertyChanged("Errors");
			}
		}
	}
	public class Error : Base
	{
		private string _Name;
		private string _Code;
		private string _Classification;
		private string _MessageID;
		[XmlAttribute("name")]
		public string Name
		{
			get
			{
				return _Name;
			}

			set
			{
				_Name = value;
				OnPropertyChanged("Name");
			}
		}
		[XmlAttribute("code")]
		public string Code
		{
			get
			{
				return _Code;
			}

			set
			{
				_Code = value;
				OnPropertyChanged("Code");
			}
		}
		[XmlAttribute("classification")]
		public string Classification
		{
			get
			{
				return _Classification;
			}

			set
			{
				_Classification = value;
				OnPropertyChanged("Classification");
			}
		}
		/// <summary>
		/// XML names are case-sensitive, so files must use the exact casing messageID for this
		/// attribute to be read.
		/// </summary>
		[XmlAttribute("messageID")]
		public string MessageID
		{
			get
			{
				return _MessageID;
			}

			set
			{
				_MessageID = value;
				OnPropertyChanged("MessageID");
			}
		}
	}
}
