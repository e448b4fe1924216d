// Stand-in for the maker's UID layout model (namespaces uFdiUIP.DataTypes.DataValues and .Structures): the XML
// the device information model serves for a parameter's "/UID" node (label, unit, formats and the UI
// template that gives its data type and size), and the structures of enumerated and unit values.
namespace uFdiUIP.DataTypes.DataValues
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using uFdiUIP.DataTypes.DataValues.Structures;

    /// <summary>Root of a "/UID" node's XML.</summary>
    [XmlRoot("UidLayoutInformation")]
    public class UidLayoutInformation
    {
        public UidParameter Parameter { get; set; }
    }

    /// <summary>A value holding a list of values (e.g. a descriptive enumeration list).</summary>
    public class ArrayValue<T> : DataValue
    {
        public ArrayValue(List<T> values) : base(DataType.Unknown, values)
        {
        }

        public new List<T> Value { get { return (List<T>)base.Value; } }
    }

    /// <summary>One entry of a descriptive enumeration list.</summary>
    public class EnumEntry
    {
        public uint Index { get; set; }
        public LocalizedText Label { get; set; }
    }

    /// <summary>Engineering unit information of a parameter.</summary>
    public class EUInfo
    {
        public LocalizedText DisplayName { get; set; }
    }
}

namespace uFdiUIP.DataTypes.DataValues.Structures
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using uFdiUIP.Core.Configuration;

    public class UidParameter
    {
        public string NodePath { get; set; }
        public string Label { get; set; }
        public string Unit { get; set; }
        public string DisplayFormat { get; set; }
        public string EditFormat { get; set; }
        public UITemplate UITemplate { get; set; }
    }

    /// <summary>How a parameter is shown and edited: exactly one template is set; size is its byte length.</summary>
    public class UITemplate
    {
        [XmlAttribute("size")]
        public uint UiTemplateSize { get; set; }
        public DateTimeTemplate DateTime { get; set; }
        public StringTemplate String { get; set; }
        public ArithmeticTemplate Arithmetic { get; set; }
        public EnumerationTemplate Enumeration { get; set; }
        public BitEnumerationTemplate BitEnumeration { get; set; }
    }

    public class DateTimeTemplate
    {
    }

    public class StringTemplate
    {
        /// <summary>ASCII, VISIBLE or PACKED_ASCII.</summary>
        [XmlAttribute("dataType")]
        public string DataType { get; set; }
    }

    public enum ArithmeticDataType
    {
        UnsignedInteger,
        SignedInteger,
        Integer,
        FloatingPoint,
        Double
    }

    public class ArithmeticTemplate
    {
        [XmlAttribute("dataType")]
        public ArithmeticDataType DataType { get; set; }
    }

    public class EnumerationTemplate
    {
        [XmlArray("EnumerationItems"), XmlArrayItem("EnumerationItem")]
        public List<EnumerationItem> EnumerationItems { get; set; }
    }

    public class BitEnumerationTemplate
    {
        [XmlArray("BitEnumerationItems"), XmlArrayItem("BitEnumerationItem")]
        public List<BitEnumerationItem> BitEnumerationItems { get; set; }
    }
}
