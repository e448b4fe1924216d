// Stand-in for the maker's command framework (namespace uFdiUIP.Core): Parameter, one field of a device
// command's request or reply (packed/unpacked by its derived class), and Command, the base of a device
// command that packs requests and unpacks replies.
namespace uFdiUIP.Core
{
    using System;
    using uFdiUIP.Core.Configuration;
    using uFdiUIP.Core.Log;
    using uFdiUIP.DataTypes;
    using uFdiUIP.DataTypes.Communication;

    public class Parameter
    {
        protected string _Name;
        protected string _DataType;
        protected int _Length;
        protected object _Value;
        protected object _ProcessItemValue;
        protected int _BitPosition;
        protected int _Bitmask;
        protected ILogger _Log;

        public Parameter(string name, string dataType, int length, ILogger logger)
        {
            _Name = name;
            _DataType = dataType;
            _Length = length;
            _Log = logger;
        }

        public string Name { get { return _Name; } set { _Name = value; } }
        public string DataType { get { return _DataType; } set { _DataType = value; } }
        public int Length { get { return _Length; } set { _Length = value; } }
        public object Value { get { return _Value; } set { _Value = value; } }

        /// <summary>Offset of the field in the command's data.</summary>
        public int Position { get; set; }

        /// <summary>Bit of the process item a Bit field stands for.</summary>
        public int BitPosition { get { return _BitPosition; } set { _BitPosition = value; } }
        public int Bitmask { get { return _Bitmask; } set { _Bitmask = value; } }
        public int ShiftLeft { get; set; }
        public int ShiftRight { get; set; }

        /// <summary>Name of the field whose bytes this one shares (Byte and Bit fields).</summary>
        public string ProcessItemName { get; set; }
        public object ProcessItemValue { get { return _ProcessItemValue; } set { _ProcessItemValue = value; } }

        public virtual byte[] Pack()
        {
            return new byte[_Length];
        }

        public virtual void Unpack(byte[] dataBuffer)
        {
        }
    }

    public abstract class Command
    {
        protected ILogger _Log;

        /// <summary>Request fields of the transaction being packed.</summary>
        protected DpiList<Parameter> _Requests;

        /// <summary>Reply fields of the transaction being unpacked.</summary>
        protected DpiList<Parameter> _Responses;

        protected Command(ILogger logger)
        {
            _Log = logger;
        }

        public abstract byte[] Pack(IConfigurationElement transaction, DpiList<ReadSpecifier> readSpecifiers);

        public abstract StatusCode Unpack(TransactionResponse response, out DpiList<Parameter> responseParameter, out string errorCode, out string errorInfo);

        public abstract bool Initialize();
    }
}
