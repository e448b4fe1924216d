// Stand-in for the maker's data types (namespace uFdiUIP.DataTypes): the lists, read/write specifiers and results,
// status codes and operation context that pass between a plug-in and the device model.
namespace uFdiUIP.DataTypes
{
    using System;
    using System.Collections.Generic;
    using uFdiUIP.Core.Common;
    using uFdiUIP.DataTypes.DataValues;

    /// <summary>The list type of the framework's requests and results.</summary>
    public class DpiList<T> : List<T>
    {
        public DpiList() { }
        public DpiList(IEnumerable<T> items) : base(items) { }
    }

    /// <summary>Status of a read or write. Bad codes have the top bit set, warnings the next one.</summary>
    public enum StatusCode : uint
    {
        Ok = 0,
        FDI_OK = Ok,
        Warning = 0x40000000,
        Bad = 0x80000000,
        BadConfigurationError = 0x80890000,
        BadTypeMismatch = 0x80740000,
        BadUnexpectedError = 0x80010000,
        BadWriteProtected = 0x80AF0000,
        FDI_CB_ERR_COMMAND_RESPONSE_UNPACK = 0x80F10001,
        FDI_CB_ERR_HART_COMMAND_PACKING = 0x80F10002,
        FDI_CB_ERR_INVALID_PARAMS = 0x80F10003,
        FDI_DATA_CMD_ERROR = 0x80F10004
    }

    public enum Priorities
    {
        Low,
        Normal,
        UserRequest,
        ActiveObject,
        First,
        SYNCHRONOUS,
        RESOURCE_ACCESS_MICRO
    }

    public enum AccessType
    {
        Read,
        Write,
        ReadWrite
    }

    /// <summary>How a read or write is carried out: mode (online/offline) and priority.</summary>
    public class OperationContext
    {
        public OperationMode OperationMode { get; set; }
        public Priorities Priority { get; set; }
    }

    public class LocalizedText
    {
        public LocalizedText(string text, string locale)
        {
            Text = text;
            Locale = locale;
        }

        public string Text { get; set; }
        public string Locale { get; set; }
    }

    /// <summary>Why a read or write failed: the device's response code as SymbolicId and a text.</summary>
    public class DiagnosticInformation
    {
        public DiagnosticInformation(string symbolicId, LocalizedText errorText)
        {
            SymbolicId = symbolicId;
            ErrorText = errorText;
        }

        public string SymbolicId { get; set; }
        public LocalizedText ErrorText { get; set; }
    }

    public enum AttributeType
    {
        VALUE,
        LABEL,
        DATA_TYPE,
        DESCRIPTIVE_ENUM_LIST,
        EU_INFO
    }

    public class ReadSpecifier
    {
        public ReadSpecifier() { }

        public ReadSpecifier(string name)
        {
            Name = name;
        }

        public ReadSpecifier(string name, string subItem, AttributeType attribute)
        {
            Name = name;
            Attribute = attribute;
        }

        public string Name { get; set; }

        /// <summary>Which attribute of the node is read (its value by default).</summary>
        public AttributeType Attribute { get; set; }
    }

    public class WriteSpecifier
    {
        public WriteSpecifier() { }

        public WriteSpecifier(string name, DataValue value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public DataValue Value { get; set; }

        public object GetValue()
        {
            return Value == null ? null : Value.Value;
        }
    }

    public abstract class ResultBase
    {
        public string Name { get; set; }
        public StatusCode StatusCode { get; set; }
        public DiagnosticInformation DiagnosticInfo { get; set; }

        /// <summary>The device's response code of the transaction that gave the result.</summary>
        public byte TransactionStatus { get; set; }

        public bool IsStatusGood()
        {
            return StatusCode == StatusCode.Ok;
        }

        public bool IsStatusBad()
        {
            return ((uint)StatusCode & (uint)StatusCode.Bad) != 0;
        }

        public bool IsStatusWarning()
        {
            return !IsStatusBad() && ((uint)StatusCode & (uint)StatusCode.Warning) != 0;
        }
    }

    public class ReadResult : ResultBase
    {
        public DateTime SourceTimestamp { get; set; }
        public DateTime ServerTimestamp { get; set; }

        public DataValue Value { get; set; }

        public object GetValue()
        {
            return Value == null ? null : Value.Value;
        }
    }

    public class WriteResult : ResultBase
    {
        public WriteResult() { }

        public WriteResult(string name, StatusCode statusCode, DiagnosticInformation diagnosticInfo)
        {
            Name = name;
            StatusCode = statusCode;
            DiagnosticInfo = diagnosticInfo;
        }
    }

    public class ReadItemsEventArgs : EventArgs
    {
        public ReadItemsEventArgs(DpiList<ReadSpecifier> request) { Request = request; }
        public DpiList<ReadSpecifier> Request { get; }
    }

    public class ReadResultItemsEventArgs : EventArgs
    {
        public ReadResultItemsEventArgs(DpiList<ReadResult> response) { Response = response; }
        public DpiList<ReadResult> Response { get; }
    }

    public class WriteItemsEventArgs : EventArgs
    {
        public WriteItemsEventArgs(DpiList<WriteSpecifier> request) { Request = request; }
        public DpiList<WriteSpecifier> Request { get; }
    }

    public class WriteResultItemsEventArgs : EventArgs
    {
        public WriteResultItemsEventArgs(DpiList<WriteResult> response) { Response = response; }
        public DpiList<WriteResult> Response { get; }
    }

    /// <summary>An entry of the host's audit trail.</summary>
    public class AuditTrailNotification
    {
    }

    public class ParameterDescription
    {
        public ParameterDescription(string name, string value, string unit)
        {
            Name = name;
            Value = value;
            Unit = unit;
        }

        public string Name { get; }
        public string Value { get; }
        public string Unit { get; }
    }

    public class ParameterChangeNotification : AuditTrailNotification
    {
        public ParameterDescription BeforeChange { get; set; }
        public ParameterDescription AfterChange { get; set; }
    }
}
