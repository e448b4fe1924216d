// Stand-in for the maker's FDI services (namespace uFdiUIP.Service): the device model service that reads the
// host's device information model, the frame UI services, and the communication channel that carries
// HART transactions through the host's device access to the device.
namespace uFdiUIP.Service
{
    using System;
    using System.Threading;
    using Fdi.DeviceAccess;
    using Fdi.Frame;
    using uFdiUIP.Core;
    using uFdiUIP.Core.Communication;
    using uFdiUIP.Core.Interfaces;
    using uFdiUIP.Core.Log;
    using uFdiUIP.DataTypes;
    using uFdiUIP.DataTypes.Communication;
    using uFdiUIP.DataTypes.Communication.HART;
    using uFdiUIP.DataTypes.DataValues;

    /// <summary>Reads nodes of the host's device information model ("/UID" nodes hold a UID layout's XML).</summary>
    public class FdiDeviceModelService : IFdiDeviceModel
    {
        private readonly IDeviceAccess _DeviceAccess;

        public FdiDeviceModelService(IDeviceAccess deviceAccess, ILogger logger)
        {
            _DeviceAccess = deviceAccess;
        }

        /// <summary>Reads the nodes on a worker thread; an attribute other than VALUE is read from the node's "/ATTRIBUTE" child.</summary>
        public IAsyncResult BeginRead(OperationContext context, DpiList<ReadSpecifier> readSpecifiers, bool readFromDevice, int timeout, AsyncCallback callback, object asyncState)
        {
            var operation = new DpiAsyncOperation<DpiList<ReadResult>>(callback, asyncState);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var results = new DpiList<ReadResult>();
                foreach (ReadSpecifier specifier in readSpecifiers ?? new DpiList<ReadSpecifier>())
                {
                    string path = specifier.Attribute == AttributeType.VALUE ? specifier.Name : specifier.Name + "/" + specifier.Attribute;
                    object value;
                    int code = _DeviceAccess.ReadNode(path, out value);
                    var result = new ReadResult { Name = specifier.Name, StatusCode = code == 0 ? StatusCode.Ok : StatusCode.Bad };
                    if (code == 0)
                        result.Value = ToDataValue(value);
                    else
                        result.DiagnosticInfo = new DiagnosticInformation(code.ToString(), new LocalizedText("Node " + path + " could not be read", string.Empty));
                    results.Add(result);
                }
                operation.Complete(results);
            });
            return operation;
        }

        /// <summary>A node's value as a DataValue: a string keeps its type, other plain values are of unknown type.</summary>
        public static DataValue ToDataValue(object value)
        {
            return value as DataValue ?? new DataValue(value is string ? DataType.String : DataType.Unknown, value);
        }

        public DpiList<ReadResult> EndRead(IAsyncResult asyncResult)
        {
            return (asyncResult as DpiAsyncOperation<DpiList<ReadResult>>)?.Result;
        }

        /// <summary>Writes the nodes on a worker thread; a node the device refuses gets its response code as SymbolicId.</summary>
        public IAsyncResult BeginWrite(OperationContext context, DpiList<WriteSpecifier> writeSpecifiers, AsyncCallback callback, object asyncState)
        {
            var operation = new DpiAsyncOperation<DpiList<WriteResult>>(callback, asyncState);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var results = new DpiList<WriteResult>();
                foreach (WriteSpecifier specifier in writeSpecifiers ?? new DpiList<WriteSpecifier>())
                {
                    int code = _DeviceAccess.WriteNode(specifier.Name, specifier.GetValue());
                    results.Add(code == 0 ? new WriteResult(specifier.Name, StatusCode.Ok, null)
                        : new WriteResult(specifier.Name, StatusCode.Bad, new DiagnosticInformation(code.ToString(), new LocalizedText("Node " + specifier.Name + " could not be written", string.Empty))));
                }
                operation.Complete(results);
            });
            return operation;
        }

        public DpiList<WriteResult> EndWrite(IAsyncResult asyncResult)
        {
            return (asyncResult as DpiAsyncOperation<DpiList<WriteResult>>)?.Result;
        }
    }

    public interface IFrameUiServices
    {
        void ShowMessageBox(string message);
    }

    /// <summary>Passes the plug-in's messages to the host frame.</summary>
    public class FdiFrameUiServices : IFrameUiServices
    {
        private readonly IFrame _Frame;

        public FdiFrameUiServices(IFrame frame, ILogger logger)
        {
            _Frame = frame;
        }

        public void ShowMessageBox(string message)
        {
            _Frame.FrameUi.ShowMessageBox(message);
        }
    }

    /// <summary>
    /// Carries HART transactions, and the device model's parameter reads and writes, through the host's device access to
    /// the device, one at a time.
    /// </summary>
    public class FdiCommunicationChannel : IOnlineCommunicationChannel
    {
        private readonly IDeviceAccess _DeviceAccess;
        private readonly ILogger _Logger;
        private readonly object _Lock = new object();

        public FdiCommunicationChannel(IDeviceAccess deviceAccess, ILogger logger)
        {
            _DeviceAccess = deviceAccess;
            _Logger = logger;
        }

        public IAsyncResult BeginTransaction(TransactionRequest request, AsyncCallback callback, object asyncState)
        {
            var operation = new DpiAsyncOperation<TransactionResponse>(callback, asyncState);
            ThreadPool.QueueUserWorkItem(_ => operation.Complete(Execute(request)));
            return operation;
        }

        public TransactionResponse EndTransaction(IAsyncResult asyncResult)
        {
            return (asyncResult as DpiAsyncOperation<TransactionResponse>)?.Result;
        }

        private TransactionResponse Execute(TransactionRequest request)
        {
            var hartRequest = request as HartTransactionRequest;
            var parameterRequest = request as ParameterTransactionRequest;
            if (hartRequest == null && parameterRequest == null)
            {
                return new TransactionResponse { Id = request?.Id, ErrorInformation = new ErrorInformation { Error = CommunicationErrors.TransactionFailed, ErrorDescriptor = "Not a HART transaction" } };
            }
            try
            {
                if (parameterRequest != null)
                {
                    object value = parameterRequest.Value;
                    int code;
                    lock (_Lock)
                        code = parameterRequest.IsWrite ? _DeviceAccess.WriteNode(parameterRequest.NodePath, value) : _DeviceAccess.ReadNode(parameterRequest.NodePath, out value);
                    return new ParameterTransactionResponse { Id = request.Id, ResponseCode = code, Value = value, ErrorInformation = new ErrorInformation { Error = CommunicationErrors.TransactionSuccess } };
                }
                int responseCode;
                byte deviceStatus;
                byte[] reply;
                lock (_Lock)
                    reply = _DeviceAccess.Transfer(hartRequest.CommandNumber, hartRequest.CommunicationData, out responseCode, out deviceStatus);
                return new HartTransactionResponse
                {
                    Id = hartRequest.Id,
                    CommandNumber = hartRequest.CommandNumber,
                    CommunicationData = reply,
                    Status = new HartResponseStatus { CommandStatus = (byte)responseCode, DeviceStatus = deviceStatus },
                    ErrorInformation = new ErrorInformation { Error = CommunicationErrors.TransactionSuccess }
                };
            }
            catch (Exception ex)
            {
                _Logger?.Exception("FdiCommunicationChannel::Execute:Transaction failed", ex);
                return new TransactionResponse { Id = request.Id, ErrorInformation = new ErrorInformation { Error = CommunicationErrors.DeviceNotConnected, ErrorDescriptor = ex.Message } };
            }
        }
    }
}
