// Stand-in for the maker's typed values (namespace uFdiUIP.DataTypes.DataValues): a value with its data type.
namespace uFdiUIP.DataTypes.DataValues
{
    using System;
    using System.Globalization;

    public enum DataType
    {
        Unknown,
        Integer,
        Unsigned,
        Float,
        Double,
        String,
        Enumerated,
        BitEnumerated,
        Boolean,
        DateTime
    }

    public class DataValue : IDisposable
    {
        public DataValue(DataType dataType, object value)
        {
            DataType = dataType;
            Value = value;
        }

        public DataType DataType { get; }

        public object Value { get; set; }

        /// <summary>The value as XML text (a UID layout), or null when it is not text.</summary>
        public string ValXml { get { return Value as string; } }

        /// <summary>Converts the value to the data type (numbers from their text with the invariant culture).</summary>
        public static DataValue GetDataValue(DataType dataType, object value)
        {
            if (value == null)
                return new DataValue(dataType, null);
            if (value is DataValue)
                value = ((DataValue)value).Value;
            switch (dataType)
            {
                case DataType.Integer:
                    return new IntValue(Convert.ToInt32(value, CultureInfo.InvariantCulture));
                case DataType.Unsigned:
                case DataType.Enumerated:
                case DataType.BitEnumerated:
                    return new UIntValue(Convert.ToUInt32(value, CultureInfo.InvariantCulture));
                case DataType.Float:
                    return new DataValue(dataType, Convert.ToSingle(value, CultureInfo.InvariantCulture));
                case DataType.Double:
                    return new DataValue(dataType, Convert.ToDouble(value, CultureInfo.InvariantCulture));
                case DataType.Boolean:
                    return new DataValue(dataType, Convert.ToBoolean(value, CultureInfo.InvariantCulture));
                case DataType.String:
                    return new DataValue(dataType, Convert.ToString(value, CultureInfo.InvariantCulture));
                default:
                    return new DataValue(dataType, value);
            }
        }

        public override string ToString()
        {
            return Convert.ToString(Value, CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            Value = null;
        }
    }

    public class UIntValue : DataValue
    {
        public UIntValue(uint value) : base(DataType.Unsigned, value) { }
    }

    public class IntValue : DataValue
    {
        public IntValue(int value) : base(DataType.Integer, value) { }
    }
}
