/*
 * Builds HART request frames from a transaction's configured request parameters and reads reply
 * frames back into its reply parameters. Initialize must run first, because it sets the command
 * number that UnpackData uses to find where the reply data starts. Each PackCommand overload
 * chooses the request values, stores them in _Requests and the reply parameters in _Responses,
 * then calls PackData. Unpack later checks the reply status and calls UnpackData, which fills
 * those same _Responses objects and hands them back. On the write path, request values that are
 * neither given nor configured are first read from the HART data source, and bit or byte items
 * that share a position are merged into one container field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using uFdiUIP.Core;
using uFdiUIP.Core.Configuration;
using uFdiUIP.Core.DataAccess;
using uFdiUIP.Core.Log;
using uFdiUIP.DataTypes;
using uFdiUIP.DataTypes.Communication;
using uFdiUIP.DataTypes.Communication.HART;

namespace VT5_HART_ImportExportUIP
{
    /// <summary>
    /// Hart Command
    /// </summary>
    public class HartCommand : uFdiUIP.Core.Command
    {
        /// <summary>
        /// Hart Command Number
        /// </summary>
        protected UInt16 _CommandNumber;

        /// <summary>
        /// Used for converting the command into hart frame.
        /// </summary>
        public UInt16 CommandNumber
        {
            get
            {
                return _CommandNumber;
            }
            set
            {
                _CommandNumber = value;
            }
        }

        /// <summary>
        /// Hart Data Source
        /// </summary>
        private IDataSource _DataSource = null;

        /// <summary>
        /// Application level Command
        /// </summary>
        private Command _CommandDefinition = null;

        /// <summary>
        /// Hart Command configuration
        /// </summary>
        private HartCommandConfiguration _Configuration = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="HartCommand"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="commandDefinition">The command definition.</param>
        /// <param name="config">The configuration.</param>
        /// <param name="logger">The logger.</param>
        public HartCommand(IDataSource dataSource, Command commandDefinition, HartCommandConfiguration config, ILogger logger)
            : base(logger)
        {
            // Nothing is checked here. A null command definition is reported by Initialize, which
            // then returns false.
            _Configuration = config;
            _DataSource = dataSource;
            _CommandDefinition = commandDefinition;
        }

        /// <summary>
        /// Logic for packing the command inot communication frame.
        /// </summary>
        /// <param name="transaction">Command transaction to use for packing/unpacking</param>
        /// <param name="readSpecifiers">Process item read specifier</param>
        /// <returns>
        /// Packed command request
        /// </returns>
        public override Byte[] Pack(IConfigurationElement transaction, DpiList<ReadSpecifier> readSpecifiers)
        {
            return null;
        }

        /// <summary>
        /// Packs the command.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        /// <param name="readSpecifiers">Item list requesting for read</param>
        /// <returns>Packed request</returns>
        public Byte[] PackCommand(Transaction transaction, DpiList<ReadSpecifier> readSpecifiers)
        {
            // A null transaction is logged and gives a null frame, the same result as a
            // transaction that no requested item belongs to.
            if (transaction == null)
            {
                _Log.Error("HartCommand::Pack:Failed. No transaction is available to pack the data.");
                return null;
            }
            // The frame is built only if at least one read specifier names a reply parameter of
            // this transaction, so a request for unrelated items sends nothing.
            if (!IsReadTransactionRequested(transaction, readSpecifiers))
            {
                return null;
            }

            // The reply parameters are kept in the shared _Responses field because Unpack later
            // fills these exact objects and returns them to the caller.
            _Responses = _Configuration.GetReplyParameters(transaction);

            DpiList<Parameter> requestCollection = _Configuration.GetRequestParameters(transaction);

            // Calculate index of request parameters that are to be packed.
            if (requestCollection.Count > 0)
            {
                // Each value is turned into an integer. A null value becomes 0, "12" becomes 12,
                // and an item whose value fails to parse, such as "abc", is left out of the frame.
                requestCollection = CalculateDataToWrite(requestCollection);
            }

            _Requests = requestCollection;

            // PackData works only from _Requests, so that field must be set before this call.
            return PackData();
        }

        /// <summary>
        /// Unpack the response data.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="responseParameter">The response parameter.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="errorInfo">The error information.</param>
        /// <returns>Status Code</returns>
        public override StatusCode Unpack(TransactionResponse response, out DpiList<Parameter> responseParameter, out string errorCode, out string errorInfo)
        {
            // The out values start empty, so every early return gives the caller defined outputs.
            responseParameter = null;
            errorInfo = string.Empty;
            errorCode = string.Empty;

            // A missing response or one that is not a HART response is treated as invalid input,
            // and no reply parameters are returned.
            if (response == null || response as HartTransactionResponse == null)
            {
                _Log.Error(string.Format("HartCommand::Unpack:Failed to unpack the response data for command {0}, input arguments are invalid.", _CommandNumber));
                return StatusCode.FDI_CB_ERR_INVALID_PARAMS;
            }

            var hartResponse = response as HartTransactionResponse;

            if (hartResponse == null)
            {
                _Log.Error(string.Format("HartCommand::Unpack:Failed to unpack the response data for command {0}, Received response is not Hart Response.", _CommandNumber));
                return StatusCode.FDI_CB_ERR_HART_COMMAND_PACKING;
            }

            // A nonzero communication status is checked before the command status, so a
            // communication fault is reported even when the command status is also set.
            if (hartResponse != null && hartResponse.Status != null && hartResponse.Status.CommunicationStatus.HasValue && hartResponse.Status.CommunicationStatus != 0)
            {
                errorCode = hartResponse.Status.CommunicationStatus.ToString();
                errorInfo = string.Format("Error in Communication. Code - {0}", hartResponse.Status.CommunicationStatus.ToString());
                return StatusCode.FDI_DATA_CMD_ERROR;
            }
            // A nonzero command status means the device answered with an error. The payload is
            // then not unpacked, and the raw code is returned as errorCode.
            if (hartResponse != null && hartResponse.Status != null && hartResponse.Status.CommandStatus != 0)
            {
                errorCode = hartResponse.Status.CommandStatus.ToString();
                _Log.Error(string.Format("HartCommand::ExecuteWriteRequest:Command {0} execution fail, received response code {1} for transaction", _CommandNumber, hartResponse.Status.CommandStatus));
                errorInfo = string.Format("Received Command Status {0}", hartResponse.Status.CommandStatus.ToString());
                // The generic text is replaced only when the command definition lists an error
                // whose code string equals the received status, for example "5" matched against a
                // status of 5.
                if (_CommandDefinition != null && _CommandDefinition.CommandStatus != null)
                {
                    var error = _CommandDefinition?.CommandStatus.Errors?.Find(C => C.Code.Equals(hartResponse.Status.CommandStatus.ToString()));
                    if (error != null)
                    {
                        errorInfo = error.MessageID;
                    }
                }
                return StatusCode.FDI_DATA_CMD_ERROR;
            }
            // The payload is read into the _Responses objects in place. On failure, the error code
            // is the numeric value of the unpack status code, written as a string.
            var result = UnpackData(hartResponse.CommunicationData);
            if (!result)
            {
                _Log.Error("HartCommand::Unpack:Unpack failed for the received response data.");
                errorCode = ((UInt32)StatusCode.FDI_CB_ERR_COMMAND_RESPONSE_UNPACK).ToString();
                errorInfo = string.Format("Unpack failed for the received response data for the command. {0}", _CommandNumber.ToString());
                return StatusCode.FDI_CB_ERR_COMMAND_RESPONSE_UNPACK;
            }

            // The parameters returned here are the same objects that PackCommand stored and
            // UnpackData has just filled.
            responseParameter = _Responses;

            return StatusCode.FDI_OK;
        }

        /// <summary>
        /// Initialization logic for the command implementation
        /// </summary>
        /// <returns></returns>
        public override Boolean Initialize()
        {
            Boolean result = false;
            // Pack and unpack read _CommandNumber, so a failed Initialize leaves it unset and the
            // caller should not go on.
            if (_CommandDefinition == null)
            {
                _Log.Error("HartCommand::Initialize:Command Definition is null, failed to initialize");
                return result;
            }

            // The definition's number is parsed from its string form, so any value outside 0 to
            // 65535, or one that is not numeric, makes initialization fail.
            result = UInt16.TryParse(_CommandDefinition.Number.ToString(), out _CommandNumber);
            if (!result)
            {
                _Log.Error("HartCommand::Initialize:Unable to parse the command number, returning false");
            }

            return result;
        }

        /// <summary>
        /// Gets the transaction collection.
        /// </summary>
        /// <returns>Transaction collection</returns>
        public List<Transaction> GetTransactionCollection()
        {
            var transactions = new List<Transaction>();
            if (_CommandDefinition == null)
            {
                return transactions;
            }

            // Only transactions that have both a request and a reply are returned. Null entries
            // and one-sided transactions are skipped.
            foreach (var transaction in _CommandDefinition.Transaction)
            {
                if (transaction == null)
                {
                    continue;
                }

                if (transaction.Reply == null || transaction.Request == null)
                {
                    continue;
                }

                transactions.Add(transaction);
            }
            return transactions;
        }

        /// <summary>
        /// Packs the command.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        /// <param name="writeSpecifiers">Write specifier</param>
        /// <returns>Packed request</returns>
        public Byte[] PackCommand(Transaction transaction, DpiList<WriteSpecifier> writeSpecifiers)
        {
            // Same guard as the read overload: without a transaction no frame is built.
            if (transaction == null)
            {
                _Log.Error("HartCommand::Pack:Failed. No transaction is available to pack the data.");
                return null;
            }

            // The frame is built only when some write specifier names a request parameter of this
            // transaction.
            if (!IsWriteTransactionRequested(transaction, writeSpecifiers))
            {
                return null;
            }

            // This configured list is used unchanged only when GetReadSpecifiers returns null.
            DpiList<Parameter> requestParameters = _Configuration.GetRequestParameters(transaction);

            // The request parameters that have no configured value and are not being written must
            // be read from the device, so that the frame can carry their current values alongside
            // the written ones.
            DpiList<ReadSpecifier> readSpecifier = GetReadSpecifiers(transaction, writeSpecifiers);

            if (readSpecifier == null)
            {
                _Log.Info("HartCommand::Pack:No items available to read the request items");
            }
            else
            {
                // The cast assumes the data source is a HartDataSource. The read results supply
                // the values for request parameters that the caller did not write.
                DpiList<ReadResult> readResults = (_DataSource as HartDataSource).Read(readSpecifier);

                //Read requests are converted back to the write request as the value of the parameter is available.
                requestParameters = GetRequest(transaction, readResults, writeSpecifiers);
            }

            // The write path sets _Requests before _Responses, but both are ready before PackData
            // runs, and Unpack reads _Responses afterwards.
            _Requests = requestParameters;

            _Responses = _Configuration.GetReplyParameters(transaction);

            return PackData();
        }

        /// <summary>
        /// Unpacks the data.
        /// </summary>
        /// <param name="dataBuffer">The data buffer.</param>
        /// <returns>Returns the unpacked data</returns>
        public virtual Boolean UnpackData(Byte[] dataBuffer)
        {
            // Without reply parameters there is nothing to fill, so unpacking fails. This also
            // happens when Unpack is called before any PackCommand.
            if (_Responses == null || dataBuffer == null)
            {
                _Log.Error("HartCommand :: Unpack : Unable to unpack the data buffer. Response is Null.");
                return false;
            }

            Byte[] responseMessage = null;

            // HART extended commands, those numbered above 255, carry the 16-bit command number in
            // the first two data bytes. Those bytes are dropped so that parameter positions count
            // from the real payload. For command 1024 with a 6-byte reply, positions index into
            // the last 4 bytes.
            if (_CommandNumber > 255)
            {
                responseMessage = new Byte[dataBuffer.Length - 2];
                Array.Copy(dataBuffer, 2, responseMessage, 0, responseMessage.Length);
            }
            else
            {
                responseMessage = dataBuffer;
            }

            foreach (var item in _Responses)
            {
                if (item == null)
                {
                    continue;
                }

                // Each parameter gets a fresh buffer of exactly its own length, taken from its
                // configured position.
                Byte[] itemValue = new Byte[item.Length];

                // A reply too short for any parameter fails the whole unpack. For example, a
                // 3-byte payload cannot serve a parameter at position 2 with length 2. Parameters
                // before it may already have been filled.
                if (responseMessage.Length < (item.Length + item.Position))
                {
                    return false;
                }

                try
                {
                    //copy the bytes that belongs to the current parameter
                    Array.Copy(responseMessage, item.Position, itemValue, 0, item.Length);
                    // The parameter decodes its own bytes and keeps the value, which is why the
                    // _Responses objects later carry the results.
                    item.Unpack(itemValue);
                }
                catch (Exception ex)
                {
                    _Log.Exception(string.Format("HartCommand::Unpack:Exception thrown while unpacking the response data for the parameter {0} of command number {1}", item.Name, _CommandNumber), ex);
                    // One parameter that fails to decode fails the whole reply. No partial success
                    // is reported.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Package Request Data
        /// </summary>
        /// <returns>Returns packed Message</returns>
        public virtual Byte[] PackData()
        {
            Byte[] dataBuffer = null;

            // A null request list gives a null frame instead of an empty one.
            if (_Requests == null)
            {
                _Log.Error("HartCommand :: Pack : Failed to pack data. Hart Request is Null");
                return dataBuffer;
            }

            // First pass: the frame length is the sum of lengths over distinct positions. Only
            // adjacent parameters with the same position are merged. For lengths and positions
            // (len 1 at pos 0), (len 2 at pos 1), (len 1 at pos 1), the total is 3 bytes.
            int totalLength = 0;
            int currentPosition = -1;

            foreach (var parameter in _Requests)
            {
                if (parameter.Position == currentPosition)
                {
                    continue;
                }

                totalLength = totalLength + parameter.Length;
                currentPosition = parameter.Position;
            }

            // Second pass: the write offset in the frame. It moves only when a new position
            // starts, so all items sharing a position write into the same span.
            int currentPacketIndex = 0;

            dataBuffer = new Byte[totalLength];

            currentPosition = -1;
            int requestParameterValueIndex = 0;
            int requestParameterValueCount = 0;
            int requestParameterBitIndex = 0;
            // These locals keep the state of the current position group between loop iterations:
            // where its bytes start, its length, and where its span ends.
            int[] requestParameterBytesValues = new int[requestParameterValueCount];
            int parameterStartIndex = 0;
            int parameterLength = 0;

            foreach (var param in _Requests)
            {
                if (param == null)
                {
                    continue;
                }
                try
                {
                    // The first parameter at a new position writes its own packed bytes and opens
                    // a group. Later parameters at the same position are merged into that span.
                    if (param.Position != currentPosition)
                    {
                        Byte[] packedValue = param.Pack();
                        Array.Copy(packedValue, 0, dataBuffer, currentPacketIndex, param.Length);

                        parameterStartIndex = currentPacketIndex;
                        parameterLength = param.Length;

                        currentPacketIndex += param.Length;
                        currentPosition = param.Position;
                        // This counts the parameters at this position so that there is one slot
                        // for each in the byte-item value array.
                        requestParameterValueCount = _Requests.Count(P => P != null && P.Position == param.Position);
                        requestParameterBytesValues = new int[requestParameterValueCount];
                        // This records the end of the group's span. Container writes below step
                        // back from this point by the container's length to find their start.
                        requestParameterBitIndex = currentPacketIndex;
                    }
                    else
                    {
                        // A UInt8 item is joined to the byte already in the group. The existing
                        // byte's binary digits are followed by the new value's digits, each padded
                        // to at least four. Existing 0x3 ("0011") and new 0x5 ("0101") give
                        // "00110101", which is 0x35.
                        if (param.DataType == "UInt8")
                        {
                            Byte[] packedValue = param.Pack();
                            String strCurrentByte = Convert.ToString(dataBuffer[parameterStartIndex], 2).PadLeft(4, '0');
                            String strParamByte = Convert.ToString(packedValue[0], 2).PadLeft(4, '0');
                            int iBinary = Convert.ToInt32(strCurrentByte + strParamByte, 2);
                            byte[] bytes = new byte[1];
                            bytes[0] = (byte)iBinary;
                            Array.Copy(bytes, 0, dataBuffer, parameterStartIndex, parameterLength);
                        }

                        else if (param.DataType == "Byte")
                        {
                            // A byte item's value is taken from its container parameter, the one
                            // named by ProcessItemName, and ORed into one byte.
                            Byte packedValue = PackProcessItemValues(param);
                            requestParameterBytesValues[requestParameterValueIndex] = packedValue;
                            requestParameterValueIndex++;

                            Byte packedByte = 0;
                            foreach (int value in requestParameterBytesValues)
                            {
                                packedByte = (Byte)(packedByte | (Byte)value);
                            }

                            // The merged byte goes into the last byte of the container's span, and
                            // every earlier byte of the span is zeroed. With a 2-byte container
                            // and merged value 0x06, the span becomes 0x00 0x06.
                            Parameter container = _Requests.Where(P => P.Name.Equals(param.ProcessItemName)).FirstOrDefault();

                            if (container != null)
                            {
                                int containerIndex = requestParameterBitIndex - container.Length;
                                byte[] bytes = new byte[container.Length];
                                bytes[container.Length - 1] = packedByte;
                                Array.Copy(bytes, 0, dataBuffer, containerIndex, container.Length);

                            }

                            requestParameterValueIndex = 0;

                        }

                        else if (param.DataType == "Bit")
                        {
                            // A bit item updates the container's stored value through
                            // PackProcessItemValues. That running value, not the single bit, is
                            // what is written back into the frame.
                            Byte packedValue = PackProcessItemValues(param);
                            requestParameterValueIndex++;

                            // The container is found by name among the request parameters. If none
                            // matches, the frame keeps whatever the group's first parameter
                            // packed.
                            Parameter container = _Requests.Where(P => P.Name.Equals(param.ProcessItemName)).FirstOrDefault();

                            if (container != null)
                            {
                                int containerIndex = requestParameterBitIndex - container.Length;
                                Byte[] bytes = null;

                                // The container's value, updated by PackProcessItemValues, is
                                // written big-endian over its span: its low container.Length
                                // bytes. With length 2, 258 becomes 0x01 0x02. A value that fails
                                // to parse is written as zero.
                                switch (container.Length)
                                {
                                    case 1:
                                        byte byteValue = 0;
                                        Byte.TryParse(container.Value.ToString(), out byteValue);
                                        bytes = new byte[container.Length];
                                        bytes[container.Length - 1] = byteValue;
                                        break;

                                    case 2:
                                        Int16 int16Value = 0;
                                        Int16.TryParse(container.Value.ToString(), out int16Value);
                                        bytes = BitConverter.GetBytes(int16Value);
                                        Array.Reverse(bytes);
                                        break;

                                    case 3:
                                    case 4:
                                        Int32 int32Value = 0;
                                        Int32.TryParse(container.Value.ToString(), out int32Value);
                                        bytes = BitConverter.GetBytes(int32Value);
                                        Array.Reverse(bytes);
                                        break;

                                }

                                // The copy takes the last container.Length bytes, which are the
                                // low-order bytes after the reversal. A 3-byte container therefore
                                // drops the top byte of the 4-byte integer.
                                Array.Copy(bytes, bytes.Length - container.Length, dataBuffer, containerIndex, container.Length);

                            }

                            requestParameterValueIndex = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A parameter that throws is logged, and no frame is returned, so the caller
                    // sends nothing rather than a frame with missing bytes.
                    _Log.Exception(string.Format("HartCommand::Pack:Failed to pack the parameter {0}", param.Name), ex);
                    return null;
                }
            }

            // The frame contains only the request data bytes. The command number is not added
            // here.
            return dataBuffer;
        }

        /// <summary>
        /// Logic for packing the process item values
        /// </summary>
        /// <param name="param">Parameter</param>
        /// <returns>Packed process item values</returns>
        private byte PackProcessItemValues(Parameter param)
        {
            // When the item is null or has no process value, the result is 0, so it adds nothing
            // to an OR merge.
            byte bitValue = 0;
            if (param == null)
            {
                return bitValue;
            }
            // The first request parameter whose name equals this item's ProcessItemName is treated
            // as the container. Its current value, if any, seeds the item.
            Parameter parameter = _Requests.Where(P => P.Name.Equals(param.ProcessItemName)).FirstOrDefault<Parameter>();
            if (parameter != null && parameter.Value != null)
            {
                param.ProcessItemValue = parameter.Value;
            }

            // The item is packed before its process value is read back, so the value parsed below
            // is whatever the item holds after this call.
            param.Pack();

            if (param.ProcessItemValue == null)
            {
                _Log.Debug(string.Format("HartCommand::Write:Unable to pack the data, processItemvalue is null for the parameter {0}", param.Name));
                return bitValue;
            }
            // The value must parse as a byte, 0 to 255. Anything else leaves 0 and is only logged
            // at debug level.
            var result = Byte.TryParse(param.ProcessItemValue.ToString(), out bitValue);
            if (!result)
            {
                _Log.Debug(string.Format("HartCommand::Write:Failed to parse the processItemvalue for the parameter {0}", param.Name));
            }
            // The item's value is written back to the container, so the next bit or byte item of
            // the same container starts from the updated value.
            parameter.Value = param.ProcessItemValue;
            return bitValue;
        }

        /// <summary>
        /// Check whether transaction is read or write
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        /// <param name="itemRequest">Item request</param>
        /// <returns>
        ///   <c>true</c> if [is read transaction requested] [the specified transaction]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsReadTransactionRequested(Transaction transaction, DpiList<ReadSpecifier> itemRequest)
        {
            bool isRequested = false;
            // The result is true as soon as any specifier matches a reply parameter name. An empty
            // specifier list gives false.
            foreach (var item in itemRequest)
            {
                if (item == null)
                {
                    continue;
                }

                // The reply parameters are fetched again from the configuration for each
                // specifier, not once before the loop.
                DpiList<Parameter> responses = _Configuration.GetReplyParameters(transaction);

                var resultItem = (responses).Where(P => P.Name == item.Name).FirstOrDefault();
                if (resultItem != null)
                {
                    isRequested = true;
                    break;
                }
            }
            return isRequested;
        }

        /// <summary>
        /// Calculate Index of Requested Parameters that needs to Write
        /// </summary>
        /// <param name="requestCollection">Collection of all requests</param>
        /// <returns>Collection to Write</returns>
        private DpiList<Parameter> CalculateDataToWrite(DpiList<Parameter> requestCollection)
        {
            // A new list is returned, but the kept items are the same objects, with their Value
            // replaced by the parsed integer.
            DpiList<Parameter> writeData = new DpiList<Parameter>();
            foreach (var item in requestCollection)
            {
                if (item == null)
                {
                    continue;
                }

                int value = 0;
                if (item.Value != null)
                {
                    var result = Int32.TryParse(item.Value.ToString(), out value);

                    if (!result)
                    {
                        _Log.Error(string.Format("ReadCommand::CalculateDataToWrite:Failed to parse the request value for the parameter {0}", item.Name));
                        continue;
                    }
                }
                item.Value = value;
                writeData.Add(item);
            }

            return writeData;
        }

        /// <summary>
        /// Check whether transaction is read or write
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        /// <param name="itemRequest">Write item request</param>
        /// <returns>
        ///   <c>true</c> if [is write transaction requested] [the specified transaction]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsWriteTransactionRequested(Transaction transaction, DpiList<WriteSpecifier> itemRequest)
        {
            bool isRequested = false;
            // Names are matched exactly against the transaction's request parameters, and the
            // first match is enough.
            foreach (var item in itemRequest)
            {
                if (item == null)
                {
                    continue;
                }

                DpiList<Parameter> requests = _Configuration.GetRequestParameters(transaction);

                var resultItem = (requests).Where(P => P.Name == item.Name).FirstOrDefault();
                if (resultItem != null)
                {
                    isRequested = true;
                    break;
                }
            }
            return isRequested;
        }

        /// <summary>
        /// Gets read request
        /// </summary>
        /// <param name="transaction">Hart transaction to use for the processing the request/response messages</param>
        /// <param name="readResults">Read Result</param>
        /// <param name="writeSpecifiers">List of process item write specifiers</param>
        /// <returns>
        /// Returns the updated Request which needed to send to command
        /// </returns>
        protected DpiList<Parameter> GetRequest(Transaction transaction, DpiList<ReadResult> readResults, DpiList<WriteSpecifier> writeSpecifiers)
        {
            // This is the list returned whether or not read results exist. Its items' values are
            // overwritten in place below.
            var requests = _Configuration.GetRequestParameters(transaction);

            if (readResults == null)
            {
                return requests;
            }
            foreach (var item in requests)
            {
                if (item == null)
                {
                    continue;
                }

                // A value the caller writes takes precedence over a value read from the device for
                // the same parameter.
                var resultItem = writeSpecifiers.Find(R => R.Name.Equals(item.Name));
                if (resultItem != null)
                {
                    item.Value = resultItem?.Value?.Value;
                    continue;
                }

                var readResult = readResults.Find(R => R.Name.Equals(item.Name));
                // A parameter found in neither the write specifiers nor the read results keeps its
                // configured value.
                if (readResult == null) continue;
                // A read gives the user's value, so it is scaled back to the device's value as the
                // written items are.
                item.Value = readResult?.Value?.Value == null ? null : (_DataSource as HartDataSource).CalculateScalingFactor(item.Name, readResult.Value.Value);
            }

            return requests;
        }

        /// <summary>
        /// Used to get read specifiers for read all
        /// </summary>
        /// <param name="transaction">Transaction</param>
        /// <param name="itemRequest">Write specifier</param>
        /// <returns>Read specifier</returns>
        protected DpiList<ReadSpecifier> GetReadSpecifiers(Transaction transaction, DpiList<WriteSpecifier> itemRequest)
        {
            // A null request list gives null, which tells PackCommand to use the configured
            // request parameters as they are.
            if (itemRequest == null)
            {
                return null;
            }
            var itemSpecifier = new DpiList<ReadSpecifier>();
            var parameters = _Configuration.GetRequestParameters(transaction);
            foreach (var item in parameters)
            {
                if (item == null)
                {
                    continue;
                }
                // Parameters that already have a configured value need no read.
                if (item.Value != null)
                {
                    continue;
                }

                // Parameters that the caller is writing are not read, because their new value
                // comes from the write specifier.
                if (itemRequest.Find(P => P.Name.Equals(item.Name)) != null)
                {
                    continue;
                }

                ReadSpecifier readSpecifier = new ReadSpecifier(item.Name);
                if (readSpecifier == null)
                {
                    continue;
                }
                itemSpecifier.Add(readSpecifier);
            }
            // The list can be empty when every request parameter is configured or being written.
            return itemSpecifier;
        }
    }
}
