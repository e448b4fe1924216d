// Stand-in for the maker's variable definitions (namespace uFdiUIP.Core.Configuration): what the framework
// knows of a device variable (name, label, data type and length, unit, enumeration, source, scaling).
namespace uFdiUIP.Core.Configuration
{
    using System.Xml.Serialization;

    public class VariableDefinition : ConfigurationElement
    {

        /// <summary>Wire data type (UInt8, UInt16, Float, String, Packed, Date, ...).</summary>
        public string DataType { get; set; }
        public int Length { get; set; }

        /// <summary>Name of the variable's enumeration ("name_enum") or bit enumeration ("name_bit").</summary>
        public string Enum { get; set; }
        public string Unit { get; set; }
        public string DisplayFormat { get; set; }
        public string Formatter { get; set; }

        /// <summary>Where the value lives: "local" (the data source's cache) or the device.</summary>
        public string Source { get; set; } = "device";
        public object Value { get; set; }
        public string DefaultValue { get; set; }

        /// <summary>Factor and operation (Addition, Subtraction, Multiplication, Division) applied to values.</summary>
        public string ScalingFactor { get; set; }
        public string Operation { get; set; }

        /// <summary>Read, Write or ReadWrite.</summary>
        public string Access { get; set; } = "ReadWrite";

        public string Description { get; set; }
        public string LowerLimit { get; set; }
        public string UpperLimit { get; set; }
        public string SpecialUnit { get; set; }
        public string DynamicPrecision { get; set; }
        public string StorageType { get; set; }

        /// <summary>Kind of the variable, e.g. "FixedUnitVariable".</summary>
        public string TypeOf { get; set; }
        public bool IsSort { get; set; }
    }

    /// <summary>One label of an enumerated variable.</summary>
    public class EnumerationItem
    {
        [XmlAttribute("label")]
        public string Label { get; set; }

        [XmlAttribute("value")]
        public uint Value { get; set; }
    }

    /// <summary>One bit (mask) of a bit-enumerated variable and its label.</summary>
    public class BitEnumerationItem
    {
        [XmlAttribute("label")]
        public string Label { get; set; }

        [XmlAttribute("value")]
        public uint Value { get; set; }
    }
}
