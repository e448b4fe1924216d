/*
 * Defines the XML-mapped classes for transaction definitions, the view-model classes for the
 * import/export parameter list, and a generic XML serializer for any of them. A Transaction holds
 * one Request and one Reply; each holds a list of parameter elements whose attributes describe
 * position, data type, unit, format, length, bitmask and shifts. Most setters store the value and
 * then raise OnPropertyChanged from Base with the property name as a string literal.
 * ParameterGroup and ImportExportParameter hold the rows of a selectable parameter list, where
 * CheckAll pushes one selection state into every row. Serializer<T> turns objects into XML text
 * and back, from a string or a file, and returns null instead of throwing on any failure.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using uFdiUIP.Core;
using System.IO;
using VT5_HART_PrintUIP;
namespace VT5_HART_ImportExportUIP
{

    /// <summary>
    /// One "Param" element inside a Reply; every public property maps to an XML attribute of the
    /// same name in lower camel case, and every setter raises a change notification after storing.
    /// </summary>
    public class Param : Base
    {

        private string _Name;

        [XmlAttribute("name")]
        [System.ComponentModel.DefaultValue(default(Boolean))]
        public string Name
        {
            get { return this._Name; }
            set
            {
                this._Name = value;
                // The notified name is a string literal, so renaming the property without renaming
                // this string silently breaks any binding that listens for it.
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Integer attributes such as this one come back as 0 when the attribute is absent from the
        /// XML, so 0 cannot be told apart from "not given".
        /// </summary>
        private int _Position;

        [XmlAttribute("position")]
        [System.ComponentModel.DefaultValue(default(Boolean))]
        public int Position
        {
            get { return this._Position; }
            set
            {
                this._Position = value;
                OnPropertyChanged("Position");
            }
        }

        private string _DataType;

        [XmlAttribute("dataType")]
        [System.ComponentModel.DefaultValue(default(Boolean))]
        public string DataType
        {
            get { return this._DataType; }
            set
            {
                this._DataType = value;
                OnPropertyChanged("DataType");
            }
        }

        private string _Unit;

        [XmlAttribute("unit")]
        [System.ComponentModel.DefaultValue(default(Boolean))]
        public string Unit
        {
            get { return this._Unit; }
            set
            {
                this._Unit = value;
                OnPropertyChanged("Unit");
            }
        }

        private string _Value;

        [XmlAttribute("value")]
        [System.ComponentModel.DefaultValue(default(Boolean))]
        public string Value
        {
            get { return this._Value; }
            set
            {
                this._Value = value;
                OnPropertyChanged("Value");
            }
        }

        private string _Format;

        [XmlAttribute("format")]
        [System.ComponentModel.DefaultValue(default(Boolean))]
        public string Format
        {
            get { return this._Format; }
            set
            {
                this._Format = value;
                OnPropertyChanged("Format");
            }
        }

        private int _Length;

        [XmlAttribute("length")]
        [System.ComponentModel.DefaultValue(default(Boolean))]
        public int Length
        {
            get { return this._Length; }
            set
            {
                this._Length = value;
                OnPropertyChanged("Length");
            }
        }

        private string _Class;

        [XmlAttribute("class")]
        [System.ComponentModel.DefaultValue(default(Boolean))]
        public string Class
        {
            get { return this._Class; }
            set
            {
                this._Class = value;
                OnPropertyChanged("Class");
            }
        }

        private string _Condition;

        [XmlAttribute("condition")]
        [System.ComponentModel.DefaultValue(default(Boolean))]
        public string Condition
        {
            get { return this._Condition; }
            set
            {
                this._Condition = value;
                OnPropertyChanged("Condition");
            }
        }

        /// <summary>
        /// Bitmask, ShiftRight and ShiftLeft are parsed as decimal integers by the serializer; a
        /// value it cannot parse as int makes the whole deserialization fail.
        /// </summary>
        private int _Bitmask;

        [XmlAttribute("bitmask")]
        [System.ComponentModel.DefaultValue(default(Boolean))]
        public int Bitmask
        {
            get { return this._Bitmask; }
            set
            {
                this._Bitmask = value;
                OnPropertyChanged("Bitmask");
            }
        }

        private int _ShiftRight;

        [XmlAttribute("shiftRight")]
        [System.ComponentModel.DefaultValue(default(Boolean))]
        public int ShiftRight
        {
            get { return this._ShiftRight; }
            set
            {
                this._ShiftRight = value;
                OnPropertyChanged("ShiftRight");
            }
        }

        private int _ShiftLeft;

        [XmlAttribute("shiftLeft")]
        [System.ComponentModel.DefaultValue(default(Boolean))]
        public int ShiftLeft
        {
            get { return this._ShiftLeft; }
            set
            {
                this._ShiftLeft = value;
                OnPropertyChanged("ShiftLeft");
            }
        }

        /// <summary>
        /// Kept as a string, not a bool, so whatever text the isVisible attribute holds is passed
        /// through unchanged; unlike its siblings it carries no DefaultValue attribute.
        /// </summary>
        private string _Visible;

        [XmlAttribute("isVisible")]
        public string Visible
        {
            get { return this._Visible; }
            set
            {
                this._Visible = value;
                OnPropertyChanged("Visible");
            }
        }
    }

    /// <summary>
    /// Collects repeated Condition elements; because of XmlElement they sit directly under this
    /// element with no wrapping list element.
    /// </summary>
    public class Conditions : Base
    {
        private List<Condition> _ConditionList;

        [XmlElement("Condition")]
        public List<Condition> ConditionList
        {
            get { return _ConditionList; }
            set
            {
                _ConditionList = value;
                OnPropertyChanged("ConditionList");
            }
        }
    }

    /// <summary>
    /// Collects repeated Command elements placed directly under this element, the same way
    /// Conditions holds its Condition elements.
    /// </summary>
    public class CommandSection : Base
    {
        private List<Command> _Commands;

        [XmlElement("Command")]
        public List<Command> Commands
        {
            get { return _Commands; }
            set
            {
                _Commands = value;
                OnPropertyChanged("Commands");
            }
        }
    }

    /// <summary>
    /// A reply carries a name attribute and its Param children in document order, each read as a
    /// Param with condition and visibility attributes.
    /// </summary>
    public class Reply : Base
    {
        private string _Name;

        [XmlAttribute("name")]
        public string Name
        {
            get { return this._Name; }
            set
            {
                this._Name = value;
                OnPropertyChanged("Name");
            }
        }

        private List<Param> _Params;

        [XmlElement("Param")]
        public List<Param> Params
        {
            get { return _Params; }
            set
            {
                _Params = value;
                OnPropertyChanged("Params");
            }
        }
    }

    /// <summary>
    /// Children here are also named "Param" but are read as RequestParam, so the element name maps
    /// to a different class depending on whether it sits under Request or Reply.
    /// </summary>
    public class Request : Base
    {
        private List<RequestParam> _RequestParams;

        [XmlElement("Param")]
        public List<RequestParam> RequestParams
        {
            get { return _RequestParams; }
            set
            {
                _RequestParams = value;
                OnPropertyChanged("RequestParams");
            }
        }

        private string _Name;

        [XmlAttribute("name")]
        public string Name
        {
            get { return this._Name; }
            set
            {
                this._Name = value;
                OnPropertyChanged("Name");
            }
        }

    }

    /// <summary>
    /// Same attributes as Param except that it has no condition and no isVisible attribute.
    /// </summary>
    public class RequestParam : Base
    {
        private string _Name;

        [XmlAttribute("name")]
        public string Name
        {
            get { return this._Name; }
            set
            {
                this._Name = value;
                OnPropertyChanged("Name");
            }
        }

        private int _Position;

        [XmlAttribute("position")]
        public int Position
        {
            get { return this._Position; }
            set
            {
                this._Position = value;
                OnPropertyChanged("Position");
            }
        }

        private string _DataType;

        [XmlAttribute("dataType")]
        public string DataType
        {
            get { return this._DataType; }
            set
            {
                this._DataType = value;
                OnPropertyChanged("DataType");
            }
        }

        private string _Unit;

        [XmlAttribute("unit")]
        public string Unit
        {
            get { return this._Unit; }
            set
            {
                this._Unit = value;
                OnPropertyChanged("Unit");
            }
        }

        private string _Value;

        [XmlAttribute("value")]
        public string Value
        {
            get { return this._Value; }
            set
            {
                this._Value = value;
                OnPropertyChanged("Value");
            }
        }

        private string _Format;

        [XmlAttribute("format")]
        public string Format
        {
            get { return this._Format; }
            set
            {
                this._Format = value;
                OnPropertyChanged("Format");
            }
        }

        private int _Length;

        [XmlAttribute("length")]
        public int Length
        {
            get { return this._Length; }
            set
            {
                this._Length = value;
                OnPropertyChanged("Length");
            }
        }

        private string _Class;

        [XmlAttribute("class")]
        public string Class
        {
            get { return this._Class; }
            set
            {
                this._Class = value;
                OnPropertyChanged("Class");
            }
        }

        private int _Bitmask;

        [XmlAttribute("bitmask")]
        [System.ComponentModel.DefaultValue(default(Boolean))]
        public int Bitmask
        {
            get { return this._Bitmask; }
            set
            {
                this._Bitmask = value;
                OnPropertyChanged("Bitmask");
            }
        }

        private int _ShiftRight;

        [XmlAttribute("shiftRight")]
        [System.ComponentModel.DefaultValue(default(Boolean))]
        public int ShiftRight
        {
            get { return this._ShiftRight; }
            set
            {
                this._ShiftRight = value;
                OnPropertyChanged("ShiftRight");
            }
        }

        private int _ShiftLeft;

        [XmlAttribute("shiftLeft")]
        [System.ComponentModel.DefaultValue(default(Boolean))]
        public int ShiftLeft
        {
            get { return this._ShiftLeft; }
            set
            {
                this._ShiftLeft = value;
                OnPropertyChanged("ShiftLeft");
            }
        }
    }

    /// <summary>
    /// Pairs one Request and one Reply under a name; if either child element is missing, that
    /// property stays null after deserialization.
    /// </summary>
    public class Transaction : Base
    {
        private string _Name;

        [XmlAttribute("name")]
        public string Name
        {
            get { return this._Name; }
            set
            {
                this._Name = value;
                OnPropertyChanged("Name");
            }
        }

        private Reply _Reply;

        [XmlElement("Reply")]
        public Reply Reply
        {
            get { return this._Reply; }
            set
            {
                this._Reply = value;
                OnPropertyChanged("Reply");
            }
        }

        private Request _Request;

        [XmlElement("Request")]
        public Request Request
        {
            get { return this._Request; }
            set
            {
                this._Request = value;
                OnPropertyChanged("Request");
            }
        }
    }

    /// <summary>
    /// Holds the optional EnableCompare child element; when absent, EnableCompareItem stays null.
    /// </summary>
    public class DebugMode : Base
    {
        private EnableCompareItem _EnableCompareItem;
        [XmlElement("EnableCompare")]
        public EnableCompareItem EnableCompareItem
        {
            get { return _EnableCompareItem; }
            set
            {
                _EnableCompareItem = value;
                OnPropertyChanged("EnableCompareItem");
            }
        }
    }

    /// <summary>
    /// Does not derive from Base and raises no change notification, so bindings will not see later
    /// changes to Visibility.
    /// </summary>
    public class EnableCompareItem
    {
        private bool _Visibility;

        /// <summary>
        /// Parsed as an XML boolean ("true", "false", "1" or "0"); any other text makes
        /// deserialization fail, which Serializer turns into a null result.
        /// </summary>
        [XmlAttribute("visibility")]
        public bool Visibility
        {
            get { return _Visibility; }
            set
            {
                _Visibility = value;
            }
        }
    }
    /// <summary>
    /// Header, Group, Menu and SubMenu are plain auto-properties and raise no change notification
    /// when set.
    /// </summary>
    public class ParameterGroup : Base
    {
        public string Header { get; set; }

        public string Group { get; set; }

        public string Menu { get; set; }

        public string SubMenu { get; set; }

        /// <summary>
        /// Starts as false, so a new group reports its rows as unchecked even before any row is
        /// touched.
        /// </summary>
        private bool? _CheckAll = false;
        public Nullable<bool> CheckAll
        {
            get { return _CheckAll; }
            // True or false is pushed into every row's Selected; null is a third, mixed state that
            // leaves the rows untouched. ImportExportParameters must be assigned before true or
            // false is set, since ToList on a null collection throws.
            set
            {
                _CheckAll = value;
                if (_CheckAll == true)
                {
                    // ToList takes a snapshot, so the loop walks a copy and is not affected by
                    // changes to the collection while it runs.
                    ImportExportParameters.ToList().ForEach(itm => itm.Selected = true);
                }
                else if (_CheckAll == false)
                {
                    ImportExportParameters.ToList().ForEach(itm => itm.Selected = false);
                }
                // Raised after the rows are updated, so a listener reacting to CheckAll already
                // sees the new row states. Changing a row's Selected does not feed back into
                // CheckAll here.
                OnPropertyChanged("CheckAll");
            }
        }

        /// <summary>
        /// Replacing the whole collection raises no notification; only changes inside an existing
        /// ObservableCollection are reported to listeners.
        /// </summary>
        public ObservableCollection<ImportExportParameter> ImportExportParameters
        {
            get;
            set;
        }
    }
    /// <summary>
    /// One row of the import/export list, holding the current and saved configuration, a status
    /// message and a selection flag; every setter raises a change notification.
    /// </summary>
    public class ImportExportParameter : Base
    {
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        private string _Unit;
        public string Unit
        {
            get { return _Unit; }
            set
            {
                _Unit = value;
                OnPropertyChanged("Unit");
            }
        }

        private string _Label;
        public string Label
        {
            get { return _Label; }
            set
            {
                _Label = value;
                OnPropertyChanged("Label");
            }
        }

        private string _CurrentConfiguration;
        public string CurrentConfiguration
        {
            get { return _CurrentConfiguration; }
            set
            {
                _CurrentConfiguration = value;
                OnPropertyChanged("CurrentConfiguration");
            }
        }

        /// <summary>
        /// Stored independently of CurrentConfiguration and Unit, not computed from them, so
        /// whoever sets one must keep the other in step.
        /// </summary>
        private string _CurrentConfigurationWithUnit;
        public string CurrentConfigurationWithUnit
        {
            get { return _CurrentConfigurationWithUnit; }
            set
            {
                _CurrentConfigurationWithUnit = value;
                OnPropertyChanged("CurrentConfigurationWithUnit");
            }
        }

        /// <summary>
        /// Like the current pair, the saved value with unit is kept separately from
        /// SavedConfiguration and must be updated alongside it.
        /// </summary>
        private string _SavedConfigurationWithUnit;
        public string SavedConfigurationWithUnit
        {
            get { return _SavedConfigurationWithUnit; }
            set
            {
                _SavedConfigurationWithUnit = value;
                OnPropertyChanged("SavedConfigurationWithUnit");
            }
        }

        private string _SavedConfiguration;
        public string SavedConfiguration
        {
            get { return _SavedConfiguration; }
            set
            {
                _SavedConfiguration = value;
                OnPropertyChanged("SavedConfiguration");
            }
        }

        private string _StatusMessage;
        public string StatusMessage
        {
            get { return _StatusMessage; }
            set
            {
                _StatusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        /// <summary>
        /// Nullable so a row can be true, false or undetermined; ParameterGroup.CheckAll only ever
        /// writes true or false here.
        /// </summary>
        private Nullable<bool> _Selected;
        public Nullable<bool> Selected
        {
            get { return _Selected; }
            set
            {
                _Selected = value;
                OnPropertyChanged("Selected");
            }
        }
    }
    /// <summary>
    /// The class constraint lets every method return null on failure; an XmlSerializer is built
    /// from typeof(T) on every call.
    /// </summary>
    public class Serializer<T> where T : class
    {
        public static string SerializeObject(T dataToSerialize)
        {
            // Declared outside the try so the finally block can close it even when construction of
            // the serializer or serialization throws.
            StringWriter stringwriter = null;
            try
            {
                stringwriter = new System.IO.StringWriter();
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
                serializer.Serialize(stringwriter, dataToSerialize);
                // The string is taken before the finally block runs, so closing the writer
                // afterwards does not affect the returned text.
                return stringwriter.ToString();
            }
            catch (Exception)
            {
                // Any exception, including one from building the serializer for T, becomes a null
                // result, so callers must check for null instead of catching.
                return null;
            }
            finally
            {
                if (stringwriter != null)
                {
                    stringwriter.Close();
                    stringwriter.Dispose();
                    stringwriter = null;
                }
            }
        }

        /// <summary>
        /// Parses XML held in a string; a null xmlText makes the StringReader constructor throw,
        /// which is caught and returns null while the finally block skips the still-null reader.
        /// </summary>
        public static T DeserializeXmlText(string xmlText)
        {
            StringReader stringreader = null;
            try
            {
                stringreader = new StringReader(xmlText);
                var serializer = new XmlSerializer(typeof(T));
                // The root element must match the root name the serializer expects for T, or
                // Deserialize throws and the method returns null.
                return (T)serializer.Deserialize(stringreader);
            }
            catch (Exception)
            {
                // Malformed XML, a wrong root element or a value that cannot be converted all end
                // here with the same null result.
                return null;
            }
            finally
            {
                if (stringreader != null)
                {
                    stringreader.Close();
                    stringreader.Dispose();
                    stringreader = null;
                }
            }
        }

        /// <summary>
        /// Unlike DeserializeXmlText, this takes a file path, not XML text. A relative path is
        /// resolved against the process's current directory.
        /// </summary>
        public static T Deserialize(string xmlFilePath)
        {
            // Opened inside the try after the serializer is built, so a missing or unreadable file
            // is caught and yields null.
            System.IO.StreamReader streamreader = null;
            try
            {
                var serialize = new System.Xml.Serialization.XmlSerializer(typeof(T));
                // Path.Combine with a single argument returns that path unchanged, so the file
                // opened is exactly xmlFilePath.
                streamreader = new System.IO.StreamReader(System.IO.Path.Combine(xmlFilePath));
                return (T)serialize.Deserialize(streamreader);
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // The reader is null here when construction failed, so only a reader that was
                // actually opened is closed.
                if (streamreader != null)
                {
                    streamreader.Close();
                    streamreader.Dispose();
                    streamreader = null;
                }
            }
        }
    }
}
