// Stand-in for the maker's utilities (namespace uFdiUIP.Core.Util): the data type of a wire data type name,
// and the type loader of a plug-in package.
namespace uFdiUIP.Core.Util
{
    using uFdiUIP.Core.Interfaces;
    using uFdiUIP.Core.Log;
    using uFdiUIP.DataTypes.DataValues;

    public static class DPIUtility
    {
        /// <summary>The value type of a wire data type (UInt8, Int16, Float, Packed, Date, ...).</summary>
        public static DataType GetDataType(string dataType)
        {
            switch (dataType)
            {
                case "Byte":
                case "UInt8":
                case "UInt16":
                case "UInt24":
                case "UInt32":
                    return DataType.Unsigned;
                case "Int8":
                case "Int16":
                case "Int24":
                case "Int32":
                    return DataType.Integer;
                case "Float":
                    return DataType.Float;
                case "Double":
                    return DataType.Double;
                case "Bit":
                case "Bool":
                    return DataType.Boolean;
                case "String":
                case "Packed":
                case "HexDecimal":
                    return DataType.String;
                case "Date":
                case "Time":
                    return DataType.DateTime;
                default:
                    return DataType.Unknown;
            }
        }
    }

    /// <summary>Loads types from a plug-in package's assembly.</summary>
    public class TypeLoader
    {
        public TypeLoader(IDPIPackage package, ILogger logger)
        {
            Package = package;
        }

        public IDPIPackage Package { get; }

        /// <summary>The type of the full name, from the package assembly or an assembly already loaded; null when there is none.</summary>
        public System.Type LoadType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                return null;
            System.Type type = Package?.Assembly?.GetType(typeName) ?? System.Type.GetType(typeName);
            foreach (var assembly in System.AppDomain.CurrentDomain.GetAssemblies())
                type = type ?? assembly.GetType(typeName);
            return type;
        }
    }

    /// <summary>The feature names of a feature expression (names joined by | or &amp;, ! negates).</summary>
    public class ExpressionParser
    {
        public ExpressionParser(string expression)
        {
            FeatureList = new System.Collections.Generic.List<string>();
            foreach (string term in (expression ?? string.Empty).Split('|', '&'))
            {
                string name = term.Trim().TrimStart('!').Trim();
                if (name.Length > 0 && !FeatureList.Contains(name))
                    FeatureList.Add(name);
            }
        }

        public System.Collections.Generic.List<string> FeatureList { get; }
    }

    public static class Guard
    {
        public static void ArgumentNotNull(object argument, string name)
        {
            if (argument == null)
                throw new System.ArgumentNullException(name);
        }
    }
}
