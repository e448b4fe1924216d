// Stand-in for the maker's communication data types (namespaces uFdiUIP.DataTypes.Communication and
// .Communication.HART): the transaction request/response a communication channel carries to the device.
namespace uFdiUIP.DataTypes.Communication
{
    public enum CommunicationErrors
    {
        TransactionSuccess,
        TransactionFailed,
        DeviceNotConnected
    }

    public class ErrorInformation
    {
        public CommunicationErrors Error { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorDescriptor { get; set; }
    }

    public class TransactionRequest
    {
        public string Id { get; set; }
        public byte[] CommunicationData { get; set; }
    }

    public class TransactionResponse
    {
        public string Id { get; set; }
        public byte[] CommunicationData { get; set; }
        public ErrorInformation ErrorInformation { get; set; }
    }

    /// <summary>
    /// This stand-in's own transaction: the device model's read (or write) of one device parameter by node path, which
    /// the channel passes to the host's device access.
    /// </summary>
    public class ParameterTransactionRequest : TransactionRequest
    {
        public string NodePath { get; set; }
        public bool IsWrite { get; set; }
        public object Value { get; set; }
    }

    /// <summary>The device's answer to a ParameterTransactionRequest: its HART response code and the value read.</summary>
    public class ParameterTransactionResponse : TransactionResponse
    {
        public int ResponseCode { get; set; }
        public object Value { get; set; }
    }
}

namespace uFdiUIP.DataTypes.Communication.HART
{
    public class HartTransactionRequest : TransactionRequest
    {
        public ushort CommandNumber { get; set; }
    }

    /// <summary>Status bytes of a HART reply.</summary>
    public class HartResponseStatus
    {
        /// <summary>Set when the field device reports a communication error (first status byte, bit 7).</summary>
        public byte? CommunicationStatus { get; set; }
        public byte CommandStatus { get; set; }
        public byte DeviceStatus { get; set; }
    }

    public class HartTransactionResponse : TransactionResponse
    {
        public ushort CommandNumber { get; set; }
        public HartResponseStatus Status { get; set; }
    }
}
