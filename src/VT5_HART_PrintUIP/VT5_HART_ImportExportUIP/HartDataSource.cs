/*
 * Reads and writes HART device variables over an online communication channel, and answers
 * local-source variables and unexpired cached values without going to the device. The public Read
 * and Write wrap the specifiers in DPI requests and return the async result that the protected
 * overrides complete. Each override builds a default result per item, groups the remaining names
 * by the command that serves them, then runs each command's transactions in turn and maps every
 * response onto that command's items. Write values are scaled before packing and inverse-scaled
 * into the cache, and read values are inverse-scaled on the way back. Initialize must run first;
 * the channel and progressModel are assigned from outside, and _isWriteInProgress, shared by both
 * paths, stops reads from reporting progress while a write runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using uFdiUIP.Core;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Communication;
using uFdiUIP.Core.Configuration;
using uFdiUIP.Core.DataAccess;
using uFdiUIP.Core.Delegates;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.Util;
using uFdiUIP.DataTypes;
using uFdiUIP.DataTypes.Communication;
using uFdiUIP.DataTypes.Communication.HART;
using uFdiUIP.DataTypes.DataValues;
using uFdiUIP.DataTypes.DataValues.Structures;
using uFdiUIP.Service;
using VT5_HART_PrintUIP;

namespace VT5_HART_ImportExportUIP
{
    public class HartDataSource : DataSource
    {
        #region Members
        /// <summary>
        /// Built in Initialize from the commands and variable definitions. Read, Write and every
        /// helper dereference it, so Initialize must run before any request is processed.
        /// </summary>
        private HartCommandConfiguration _HartCommandConfiguration;
        private System.Timers.Timer _ConfigTimer = null;
        /// <summary>
        /// Keyed by variable name. When Initialize meets the same name twice, the first definition
        /// is kept and later ones are dropped.
        /// </summary>
        private Dictionary<string, VariableDefinition> _VariableDefinitionDictionary = new Dictionary<string, VariableDefinition>();
        /// <summary>
        /// Assigned from outside the class. While it is null, the public Read returns null and both
        /// request overrides skip every transaction, so device-backed items stay at their default
        /// Bad status.
        /// </summary>
        public IOnlineCommunicationChannel _CommunicationChannel;
        /// <summary>
        /// Set for the whole of the protected Write and cleared on each of its exits. While it is
        /// set, the protected Read sends no progress reports, so only the write's percentages reach
        /// progressModel.
        /// </summary>
        bool _isWriteInProgress = false;
        /// <summary>
        /// Receives one report per transaction in both request paths. Report is called without a
        /// null check, so this must be assigned before any request reaches a transaction.
        /// </summary>
        public IProgress<ProgressReportModel> progressModel;
        /// <summary>
        /// Cache key under which UpdateWriteResults stores the DeviceStatus of each write response
        /// that unpacked successfully.
        /// </summary>
        private const string DEVICE_STATUS = "device_status";
        /// <summary>
        /// Compared with the lower-cased Source of a variable definition, so the match ignores
        /// case. Variables from this source are answered from the cache or from their configured
        /// values and are never packed into a transaction.
        /// </summary>
        private const string LOCAL_SOURCE = "local";
        #endregion

        #region Constructor 

        /// <summary>
        /// Initializes a new instance of the HartDataSource class.
        /// </summary>
        /// <param name="container">A reference to the IDPI container.</param>
        /// <param name="logger">A reference to the logger implementation.</param>
        /// <param name="deviceModelService">A reference to the <see cref="FdiDeviceModelService"/> instance.</param>
        public HartDataSource(IDPIContainer container, ILogger logger, FdiDeviceModelService deviceModelService) : base(container, logger)
        {
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Initialize the data source.
        /// </summary>
        /// <param name="configFilePath">The configuration file path.</param>
        /// <param name="commands">The collection of commands.</param>
        /// <param name="assemblyInfo">The assembly information.</param>
        /// <param name="variableDefinitions">The collection of variables.</param>
        /// <returns>true -or- false.</returns>
        public bool Initialize(string configFilePath, List<Command> commands, AssemblyPackageInformation assemblyInfo, List<VariableDefinition> variableDefinitions)
        {
            foreach (var item in variableDefinitions)
            {
                if (!_VariableDefinitionDictionary.ContainsKey(item.Name))
                {
                    _VariableDefinitionDictionary.Add(item.Name, item);
                }
            }
            // The configuration is created and initialized before the timer starts. Initialize
            // returns true on every path that reaches its end, whatever the configuration found.
            _HartCommandConfiguration = new HartCommandConfiguration(this, _Logger, commands, _VariableDefinitionDictionary, assemblyInfo);
            _HartCommandConfiguration.Initialize();

            // No Interval is set, so the timer uses the System.Timers.Timer default of 100 ms.
            // With AutoReset left true, it raises Elapsed repeatedly on thread-pool threads until
            // disabled.
            _ConfigTimer = new System.Timers.Timer();
            _ConfigTimer.Elapsed += OnConfigTimerElapsed;
            _ConfigTimer.Enabled = true;

            return true;
        }

        /// <summary>
        /// Read parameters from device and provide the output results.
        /// </summary>
        /// <param name="itemsToRead">Collection containing information about the parameters that needs to be read.</param>
        /// <returns>Read result for the parameters which are requested.</returns>
        public DpiList<ReadResult> Read(DpiList<ReadSpecifier> itemsToRead)
        {
            // Null or empty input returns an empty list at once, without touching the channel or
            // building a request.
            if (itemsToRead == null || itemsToRead.Count == 0)
            {
                return new DpiList<ReadResult>();
            }            
            // Unlike an empty request, a null channel yields null rather than an empty list, so
            // callers have to handle both outcomes.
            if (_CommunicationChannel == null)
            {
                _Logger.Error("Communication channel is null");
                return null;
            }

            // The protected Read completes this object through readRequest.AsyncResult in its
            // finally block with the results it built. The list returned below is read from it.
            DpiAsyncOperation<DpiList<ReadResult>> asyncResult = new DpiAsyncOperation<DpiList<ReadResult>>(null, null);
            // Reads and writes built by the public methods all carry the RESOURCE_ACCESS_MICRO
            // priority.
            OperationContext operationContext = new OperationContext
            {
                Priority = Priorities.RESOURCE_ACCESS_MICRO
            };

            DPIReadRequest readRequest = new DPIReadRequest(itemsToRead, operationContext, null, asyncResult);
            if (readRequest == null)
            {
                _Logger.Error("HartDataSource::Read:Failed to read the request parameters, unable to prepare the readRequest.");
                asyncResult.HandleException(new InvalidOperationException("ReadRequest is null"));
                return new DpiList<ReadResult>();
            }
            // Hands the request to the base DataSource implementation. The return value below
            // comes from asyncResult, not from this call.
            base.Read(readRequest);
           
            return asyncResult.Result;
        }


        /// <summary>
        /// Write parameters to device.
        /// </summary>
        /// <param name="itemsToWrite">Collection containing item name, value and type which needs to be written to device.</param>
        /// <returns>Write result for the parameters which are requested to write.</returns>
        public DpiList<WriteResult> Write(DpiList<WriteSpecifier> itemsToWrite)
        {
            // Same shape as Read, but there is no channel check here. With a null channel, the
            // protected Write skips every transaction, and only local-source items come back Ok.
            if (itemsToWrite == null || itemsToWrite.Count == 0)
            {
                return new DpiList<WriteResult>();
            }
            // Completed with the write results in the finally block of the protected Write, the
            // same way Read uses its operation.
            DpiAsyncOperation<DpiList<WriteResult>> asyncResult = new DpiAsyncOperation<DpiList<WriteResult>>(null, null);
            OperationContext operationContext = new OperationContext
            {
                Priority = Priorities.RESOURCE_ACCESS_MICRO
            };

            DPIWriteRequest writeRequest = new DPIWriteRequest(itemsToWrite, operationContext, null, asyncResult);
            if (writeRequest == null)
            {
                _Logger.Error("HartDataSource::Write:Failed to read the request parameters, unable to prepare the Write Request.");
                asyncResult.HandleException(new InvalidOperationException("WriteRequest is null"));
                return new DpiList<WriteResult>();
            }
            base.Write(writeRequest);
            

            return asyncResult.Result;
        }

        /// <summary>
        /// Occurs whenever theDPI reads parameters from the device.
        /// </summary>
        /// <param name="readRequest">Object containing information of the parameters to be read from the device.</param>
        protected override void Read(DPIReadRequest readRequest)
        {
            if (readRequest == null || readRequest.ReadSpecifiers == null)
            {
                _Logger.Error("HartDataSource::Read:Failed to process the read request, input argument is null or invalid");
                return;
            }
            // requestItems refers to the same list object as readRequest.ReadSpecifiers. The
            // local-source items that GetDefaultReadResult removes are therefore also gone from
            // the list passed to ValidateCache.
            var requestItems = readRequest.ReadSpecifiers;
            // Holds one entry per requested item and is built before any removal. Local-source
            // items therefore still appear in it, with their values and Ok status.
            var result = GetDefaultReadResult(ref requestItems);
            try
            {
                // The returned list keeps only device-backed items whose cache entry is absent or
                // expired. Items with a live cache entry are filled into result here, and items
                // with no variable definition are dropped and stay Bad.
                var readSpecifiers = ValidateCache(readRequest.ReadSpecifiers, ref result);

                // Groups item names by command number. For example, items a and b served by
                // command 1 and item c by command 2 give {1: [a, b], 2: [c]}. Items with no read
                // command are dropped and keep their Bad default.
                Dictionary<string, List<string>> commandMap = GetReadCommandMap(readSpecifiers);
                if (commandMap == null)
                {
                    _Logger.Error("HartDataSource::Read:Failed to get command information for request items, unable to process the request");
                    return;
                }
                // Progress denominator: the number of non-null transactions across all commands in
                // the map that have a configuration.
                int transactionCount = GetTransactionCountFromGetReadCommandMap(commandMap);
                int percentageCompletion = 0;

                // Each transaction is begun and then ended before the next one is packed, so
                // commands and their transactions are processed strictly one after another.
                foreach (var commandNumber in commandMap.Keys)
                {
                    if (string.IsNullOrEmpty(commandNumber))
                    {
                        continue;
                    }
                    var items = commandMap[commandNumber];
                    // Resolves the map key to its command configuration. When none exists, all of
                    // the command's items are skipped and keep their Bad default, or the Ok status
                    // set from the cache.
                    HartCommand cmd = _HartCommandConfiguration.GetCommand(commandNumber);
                    if (cmd == null)
                    {
                        _Logger.Error(string.Format("HartDataSource::Read:Command configuration is not avilable, failed to process the item for the command {0}", cmd));
                        continue;
                    }

                    // One Id per command, reused for every transaction of that command. A response
                    // counts only when its Id equals this one.
                    HartTransactionRequest transactionRequest = new HartTransactionRequest
                    {
                        Id = Guid.NewGuid().ToString()
                    };

                    // The command's transactions run in the order this collection returns them.
                    List<Transaction> transactionCollection = cmd.GetTransactionCollection();
                    foreach (var transaction in transactionCollection)
                    {
                        // The counter advances only when no write is running. With 3 transactions
                        // in total, the reports are 33, 66 and 100 after integer division.
                        if(!_isWriteInProgress)
                        {
                            ProgressReportModel progress = new ProgressReportModel();
                            percentageCompletion++;
                            progress.PercentageComplete = (percentageCompletion * 100) / transactionCount;
                            progressModel.Report(progress);
                        }
                        if(transaction == null)
                        {
                            continue;
                        }
                        // PackCommand receives all remaining specifiers, not only this command's
                        // items. A null packet skips the transaction and leaves its items' results
                        // unchanged.
                        transactionRequest.CommunicationData = cmd.PackCommand(transaction, readSpecifiers);
                        if (transactionRequest.CommunicationData == null)
                        {
                            continue;
                        }
                        transactionRequest.CommandNumber = cmd.CommandNumber;

                        if (_CommunicationChannel == null)
                        {
                            continue;
                        }
                        // The callback does nothing. The response is collected by calling
                        // EndTransaction straight afterwards with the returned cookie.
                        var cookie = _CommunicationChannel?.BeginTransaction(transactionRequest, asyncState => { }, null);

                        var response = _CommunicationChannel?.EndTransaction(cookie);
                        // A null response is only logged, and the items keep whatever status they
                        // had. Every branch below sets the status of all of the command's items,
                        // so with several transactions, the last one that returned a response
                        // decides their status.
                        if (response == null)
                        {
                            _Logger.Error("HartDataSource::Read: Failed. Transaction response is invalid or null");
                        }
                        else if (response.Id != transactionRequest.Id)
                        {
                            _Logger.Error($"HartDataSource::Read:Transaction Response Id is not matches with transaction Request, return Bad StatusCode");
                            UpdateReadResultsWithStatus(StatusCode.BadConfigurationError, string.Empty, "Transaction Response Id is not matches with transaction Request", ref result, items);
                        }
                        else if (response.ErrorInformation != null && response.ErrorInformation.Error != CommunicationErrors.TransactionSuccess)
                        {
                            _Logger.Error($"HartDataSource::Read:Command {cmd} execution fail, return error information");
                            UpdateReadResultsWithStatus(StatusCode.BadUnexpectedError, response.ErrorInformation.ErrorCode, response.ErrorInformation.ErrorDescriptor, ref result, items);
                        }
                        else if (!(response is HartTransactionResponse))
                        {
                            _Logger.Error($"HartDataSource::ExecuteReadRequest:Command {cmd} execution fail, Invalid Transaction Response Received");
                            UpdateReadResultsWithStatus(StatusCode.BadTypeMismatch, string.Empty, "Invalid Transaction Response Received", ref result, items);
                        }
                        else
                        {
                            HartTransactionResponse hartResponse = response as HartTransactionResponse;

                            DpiList<Parameter> parameters;
                            string errorDescriptor = string.Empty;
                            string errorDescriptorCode = string.Empty;

                            // On failure, Unpack supplies an error code and descriptor, which
                            // become the diagnostic of every item of this command.
                            var status = cmd.Unpack(response, out parameters, out errorDescriptorCode, out errorDescriptor);
                            if (status != StatusCode.Ok)
                            {                              
                                _Logger.Error("HartDataSource::Read:Command:Failed to read the transaction : " + transaction.Name);

                                UpdateReadResultsWithStatus(StatusCode.Bad, errorDescriptorCode, errorDescriptor, ref result, items);
                                
                            }
                            else if (parameters == null)
                            {
                                _Logger.Error($"HartDataSource::Read:Command {cmd} execution fail, Invalid Transaction Response Received, Data Conversion failed");
                                UpdateReadResultsWithStatus(StatusCode.BadUnexpectedError, string.Empty, "Invalid Transaction Response Received", ref result, items);
                                // This second call leaves the items at BadConfigurationError
                                // rather than BadUnexpectedError, and no value changes because
                                // parameters is null. The diagnostic set just above survives only
                                // when the response has no ErrorInformation.
                                UpdateReadResults(StatusCode.BadConfigurationError, hartResponse, parameters, ref result, items);
                            }
                            else
                            {
                                // Only this command's items take this status code, so an item of
                                // a command that failed earlier keeps its error. Values are
                                // replaced only for names present in parameters.
                                UpdateReadResults(StatusCode.Ok, hartResponse, parameters, ref result, items);
                                // The whole result list is passed after each successful
                                // transaction. That includes items of other commands and
                                // local-source items.
                                UpdateCacheValues(result);
                            }
                        }
                    }
                }
            }
            finally
            {
                (readRequest?.AsyncResult as DpiAsyncOperation<DpiList<ReadResult>>).Complete(result);
            }
        }

        /// <summary>
        /// Occurs whenever the DPI writes parameters from the device.
        /// </summary>
        /// <param name="writeRequest">Object containing information of the parameters to be written to the device.</param>
        protected override void Write(DPIWriteRequest writeRequest)
        {
            if (writeRequest == null || writeRequest.WriteSpecifiers == null)
            {
                _Logger.Error("HartDataSource::Write:Failed to process the write request, input argument is null or invalid");

                (writeRequest?.AsyncResult as DpiAsyncOperation<DpiList<WriteResult>>)?.Complete(null);
                return;
            }
            // Set before the default results are built. The early return below clears it itself,
            // and the finally block clears it on every other exit.
            _isWriteInProgress = true;
          // As in Read, this is the same list object as writeRequest.WriteSpecifiers. Local-source
          // items removed by GetDefaultWriteResults are therefore never packed or sent.
          var requestItems= writeRequest.WriteSpecifiers;
            // Local-source items go straight to the cache here with their values as given, before
            // GetWriteCommandMap applies any scaling to the remaining items.
            var result = GetDefaultWriteResults(ref requestItems);
            try
            {
                // After this call, the remaining specifiers hold the scaled, device-side values
                // that PackCommand sends below.
                Dictionary<string, List<string>> commandMap = GetWriteCommandMap(writeRequest.WriteSpecifiers);
                if (commandMap == null)
                {
                    _isWriteInProgress = false;
                    _Logger.Error("HartDataSource::Write:Failed to get command information for request items, unable to process the request");
                    return;
                }
                // The helper counts non-null transactions for any command map, so it also provides
                // the write progress denominator.
                int transactionCount = GetTransactionCountFromGetReadCommandMap(commandMap);
                int percentageCompletion = 0;
                foreach (var commandNumber in commandMap.Keys)
                {
                    if (string.IsNullOrEmpty(commandNumber))
                    {
                        continue;
                    }
                    var items = commandMap[commandNumber];
                    HartCommand cmd = _HartCommandConfiguration.GetCommand(commandNumber);

                    if (cmd == null)
                    {
                        _Logger.Error(string.Format("HartDataSource::Write:Command configuration is not avilable, failed to process the item for the command {0}", cmd));
                        continue;
                    }

                    // The command number is set once per command here, whereas Read sets it on
                    // each transaction after packing.
                    HartTransactionRequest transactionRequest = new HartTransactionRequest
                    {
                        Id = Guid.NewGuid().ToString(),
                        CommandNumber = cmd.CommandNumber
                    };                   

                    List<Transaction> transactionCollection = cmd.GetTransactionCollection();
                    foreach (var transaction in transactionCollection)
                    {                        
                        // Write progress is reported whatever the read flag says, and before the
                        // null check, so a null transaction still advances the percentage.
                        ProgressReportModel progress = new ProgressReportModel();
                          percentageCompletion++;
                        progress.PercentageComplete = (percentageCompletion * 100) / transactionCount;
                        progressModel.Report(progress);                                                                        
                        if (transaction == null)
                        {
                            continue;
                        }
                        // Every remaining write specifier is offered to PackCommand with its
                        // already-scaled value.
                        transactionRequest.CommunicationData = cmd.PackCommand(transaction, writeRequest.WriteSpecifiers);

                        if (transactionRequest.CommunicationData == null)
                        {
                            continue;
                        }

                        if (_CommunicationChannel == null)
                        {
                            continue;
                        }
                        var cookie = _CommunicationChannel?.BeginTransaction(transactionRequest, asyncState => { }, null);
                        var response = _CommunicationChannel?.EndTransaction(cookie);

                        // Response handling matches Read. On an unpack failure, however, only the
                        // names this transaction carried are marked Bad.
                        if (response == null)
                        {
                            _Logger.Error("HartDataSource::Write: Failed. Transaction response is invalid or null");
                        }
                        else if (response.Id != transactionRequest.Id)
                        {
                            _Logger.Error($"HartDataSource::Write:Transaction Response Id is not matches with transaction Request, return Bad StatusCode");
                            UpdateWriteResultsWithStatus(StatusCode.BadConfigurationError, string.Empty, "Transaction Response Id is not matches with transaction Request", ref result, items);
                        }
                        else if (response.ErrorInformation != null && response.ErrorInformation.Error != CommunicationErrors.TransactionSuccess)
                        {
                            _Logger.Error($"HartDataSource::Write:Command {cmd.CommandNumber} execution fail, return error information");
                            UpdateWriteResultsWithStatus(StatusCode.BadUnexpectedError, response.ErrorInformation.ErrorCode, response.ErrorInformation.ErrorDescriptor, ref result, items);
                        }
                        else if (!(response is HartTransactionResponse))
                        {
                            _Logger.Error($"HartDataSource::ExecuteReadRequest:Command {cmd} execution fail, Invalid Transaction Response Received");
                            UpdateWriteResultsWithStatus(StatusCode.BadTypeMismatch, string.Empty, "Invalid Transaction Response Received", ref result, items);
                        }
                        else
                        {
                            HartTransactionResponse hartResponse = response as HartTransactionResponse;

                            DpiList<Parameter> parameters;
                            string errorDescriptor = string.Empty;
                            string errorDescriptorCode = string.Empty;

                            var status = cmd.Unpack(response, out parameters, out errorDescriptorCode, out errorDescriptor);

                            if (status != StatusCode.Ok)
                            {
                                _Logger.Error("HartDataSource::Write:Failed to write the transaction : " + transaction.Name);

                                // Picks the command's items that appear among this transaction's
                                // request parameters. For example, items [a, b, c] and request
                                // parameters [b, c, d] give [b, c]. The command's other items keep
                                // their current status.
                                var names = new List<string>();
                                foreach (var requestParam in transaction.Request.RequestParams)
                                {
                                    var list = items?.FindAll(x => x == requestParam.Name);
                                    if (list == null)
                                    {
                                        continue;
                                    }
                                    foreach (var name in list)
                                    {
                                        names.Add(name);
                                    }
                                }
                                UpdateWriteResultsWithStatus(StatusCode.Bad, errorDescriptorCode, errorDescriptor, ref result, names);

                            }
                            else if (parameters == null)
                            {
                                _Logger.Error($"HartDataSource::Write:Command {cmd.CommandNumber} execution fail, Invalid Transaction Response Received, Data Conversion failed");
                                // Here every item of the command is marked, not just those that
                                // this transaction carried.
                                UpdateWriteResultsWithStatus(StatusCode.BadUnexpectedError, string.Empty, "Invalid Transaction Response Received", ref result, items);
                            }
                            else
                            {
                                // This caches what this transaction wrote: the items of this
                                // command among its request parameters, with the scaling undone
                                // so the cache holds the user's values.
                                UpdateCacheValues(new DpiList<WriteSpecifier>(writeRequest.WriteSpecifiers.Where(W => items.Contains(W.Name) && transaction.Request.RequestParams?.Any(P => P.Name == W.Name) != false)
                                    .Select(W => new WriteSpecifier(W.Name, DataValue.GetDataValue(W.Value.DataType, CalculateScalingFactor(W.Name, W.Value.Value, true))))));

                                // Marks the transaction's request parameters Ok, or every result
                                // when the transaction has no request parameter list. It then
                                // caches the device status from this response.
                                UpdateWriteResults(StatusCode.Ok, hartResponse, ref result, transaction);
                            }
                        }
                    }
                }

            }
            finally
            {
                (writeRequest?.AsyncResult as DpiAsyncOperation<DpiList<WriteResult>>).Complete(result);
                _isWriteInProgress = false;
            }
        }

        /// <summary>
        /// Applies the same filters the request loops use: empty keys, commands with no
        /// configuration and null transactions are skipped. For example, a command with 2
        /// transactions plus one with 1 gives 3.
        /// </summary>
        private int GetTransactionCountFromGetReadCommandMap(Dictionary<string,List<string>> commandMap)
        {
            int returnValue = 0;
            foreach (var commandNumber in commandMap.Keys)
            {
                if (string.IsNullOrEmpty(commandNumber))
                {
                    continue;
                }
                
                HartCommand cmd = _HartCommandConfiguration.GetCommand(commandNumber);
                if (cmd == null)
                {
                    _Logger.Error(string.Format("HartDataSource::Read:Command configuration is not avilable, failed to process the item for the command {0}", cmd));
                    continue;
                }


                List<Transaction> transactionCollection = cmd.GetTransactionCollection();
                foreach (var transaction in transactionCollection)
                {
                    if (transaction == null)
                    {
                        continue;
                    }
                    returnValue++;
                }
            }
            return returnValue;
        }

        #endregion

        #region Private Methods

        /*
         * Sends the configuration change counter request whenever the timer elapses.
         */
        private void OnConfigTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {   
            // Runs on every timer tick, independently of any read or write being processed.
            SendChangeCounterRequest();            
        }

        /// <summary>
        /// Builds one result per requested item, Bad by default, with both timestamps set to now. A
        /// local-source item is answered from its cache entry, or else from its converted
        /// DefaultValue, which is then cached. The item becomes Ok and is removed from the caller's
        /// list. When the DefaultValue cannot be converted, the item gets no result at all and
        /// stays in the list.
        /// </summary>
        private DpiList<ReadResult> GetDefaultReadResult(ref DpiList<ReadSpecifier> request)
        {
            if (request == null)
            {
                return null;
            }
            DpiList<ReadResult> results = new DpiList<ReadResult>();

            // Enumerating a copy lets request.Remove run inside the loop without invalidating the
            // enumerator.
            var requestRef= request.ToList();
            foreach (var readItem in requestRef)
            {
                ReadResult readResult = new ReadResult()
                {
                    Name = readItem.Name,
                    SourceTimestamp = DateTime.Now,
                    ServerTimestamp = DateTime.Now,
                    StatusCode = StatusCode.Bad
                };


                var definition = _HartCommandConfiguration.GetVariableDefinition(readItem.Name);
                if (definition != null && definition.Source.ToLower().Equals(LOCAL_SOURCE))
                {
                    var cachedValue = base.GetCacheParameter(readItem.Name);
                    if (cachedValue != null && cachedValue.Value != null)
                    {
                        readResult.Value = cachedValue.Value;
                    }
                    else
                    {
                        var dataValue = DataValue.GetDataValue(DPIUtility.GetDataType(definition.DataType), definition.DefaultValue);
                        if (dataValue == null)
                        {
                            continue;
                        }
                        readResult.Value   = dataValue;
                        base.SetCacheParameter(readItem.Name, dataValue);
                    }
                    readResult.StatusCode = StatusCode.Ok;
                    // Remove changes the list object itself, so every request sharing that list
                    // loses the item too.
                    request.Remove(readItem);
                }

                results.Add(readResult);
            }
            return results;
        }
        /// <summary>
        /// Write counterpart of GetDefaultReadResult: every item starts Bad with no diagnostic. A
        /// local-source item is cached with its value as given, marked Ok with TransactionStatus 0,
        /// and removed from the caller's list so it is never packed.
        /// </summary>
        private DpiList<WriteResult> GetDefaultWriteResults(ref DpiList<WriteSpecifier> request)
        {
            if (request == null)
            {
                return null;
            }
            DpiList<WriteResult> results = new DpiList<WriteResult>();
            var requestRef = request.ToList();
            foreach (var writeItem in requestRef)
            {
                WriteResult writeResult = new WriteResult(writeItem.Name, StatusCode.Bad, null);

                var definition = _HartCommandConfiguration.GetVariableDefinition(writeItem.Name);
                if (definition != null && definition.Source.ToLower().Equals(LOCAL_SOURCE))
                {
                    base.SetCacheParameter(writeItem.Name, writeItem.Value);
                    request.Remove(writeItem);
                    writeResult.StatusCode = StatusCode.Ok;
                    writeResult.TransactionStatus = 0;
                }
                results.Add(writeResult);
            }
            return results;
        }
        /// <summary>
        /// Items with no read command are logged and left out. A name requested twice under the
        /// same command is listed once.
        /// </summary>
        private Dictionary<string, List<string>> GetReadCommandMap(DpiList<ReadSpecifier> readSpecifiers)
        {
            if (readSpecifiers == null)
            {
                _Logger.Error("HartDataSource::GetReadCommandMap:Failed to prepare command map, input argument is invalid or null");
                return null;
            }

            Dictionary<string, List<string>> commandMap = new Dictionary<string, List<string>>();
            foreach (ReadSpecifier item in readSpecifiers)
            {
                if (item == null)
                {
                    continue;
                }
                string commandNumber = _HartCommandConfiguration.GetCommandNameByItem(item.Name, Operations.Read);
                if (commandNumber == null || commandNumber == string.Empty)
                {
                    _Logger.Error(string.Format("HartDataSource::GetReadCommandMap:Command is not available for the item {0}", item.Name));
                    continue;
                }
                if (commandMap.ContainsKey(commandNumber))
                {
                    var commandList = commandMap[commandNumber];
                    if (commandList == null || !commandList.Contains(item.Name))
                    {
                        commandList.Add(item.Name);
                    }
                }
                else
                {
                    List<string> items = new List<string>();
                    items.Add(item.Name);
                    commandMap.Add(commandNumber, items);
                }
            }
            return commandMap;
        }
        /// <summary>
        /// Same grouping as GetReadCommandMap, but resolved against write commands and with each
        /// value scaled along the way.
        /// </summary>
        private Dictionary<string, List<string>> GetWriteCommandMap(DpiList<WriteSpecifier> writeSpecifiers)
        {
            if (writeSpecifiers == null)
            {
                _Logger.Error("HartDataSource::GetWriteCommandMap:Failed to prepare command map, input argument is invalid or null");
                return null;
            }

            Dictionary<string, List<string>> commandMap = new Dictionary<string, List<string>>();
            foreach (WriteSpecifier item in writeSpecifiers)
            {
                if (item == null)
                {
                    continue;
                }

                // Scaling is applied here, in place on the caller's WriteSpecifier, before the
                // command lookup. The value packed for the device is therefore the scaled one;
                // Write undoes the scaling for the cache. Every call scales again, so
                // building the map twice for the same specifiers would apply the factor twice.
                // Items with no write command are still scaled.
                item.Value.Value = CalculateScalingFactor(item.Name, item.Value.Value);

                string commandNumber = _HartCommandConfiguration.GetCommandNameByItem(item.Name, Operations.Write);
                if (string.IsNullOrEmpty(commandNumber))
                {
                    _Logger.Error(string.Format("HartDataSource::GetWriteCommandMap:Command is not available for the item {0}", item.Name));
                    continue;
                }

                if (commandMap.ContainsKey(commandNumber))
                {
                    var commandList = commandMap[commandNumber];
                    if (commandList == null || !commandList.Contains(item.Name))
                    {
                        commandList.Add(item.Name);
                    }
                }
                else
                {
                    List<string> items = new List<string>();
                    items.Add(item.Name);
                    commandMap.Add(commandNumber, items);
                }
            }
            return commandMap;
        }
        /// <summary>
        /// Sets statusCode, transaction status and diagnostics on the results whose name appears in
        /// itemList. A value is replaced only where a parameter of the same name is in responses. A
        /// null responses list changes statuses only.
        /// </summary>
        private void UpdateReadResults(StatusCode statusCode, HartTransactionResponse transResponse, DpiList<Parameter> responses, ref DpiList<ReadResult> readResults, List<string> itemList)
        {
            // itemList decides which results change, so results belonging to other commands are
            // left untouched.
            foreach (ReadResult readResult in readResults)
            {
                if (!itemList.Contains(readResult.Name))
                {
                    continue;
                }
                readResult.StatusCode = statusCode;
                var status = transResponse?.Status;
                if (status != null)
                {
                    readResult.TransactionStatus = status.CommandStatus;
                }
                if (transResponse?.ErrorInformation != null)
                {
                    readResult.DiagnosticInfo = new DiagnosticInformation(transResponse.ErrorInformation.Error.ToString(), new LocalizedText(transResponse.ErrorInformation.ErrorDescriptor, transResponse.ErrorInformation.ErrorCode));
                }

                if (responses == null)
                {
                    continue;
                }
                // Names are matched exactly and case-sensitively through string.Equals.
                Parameter response = responses.Find(R => R.Name.Equals(readResult.Name));
                if (response == null)
                {
                    continue;
                }
                // Read values pass through CalculateScalingFactor inverted, back to the user's
                // value, then are converted to the parameter's data type.
                object userValue = CalculateScalingFactor(response.Name, response.Value, true);

                readResult.Value = DataValue.GetDataValue(DPIUtility.GetDataType(response.DataType), userValue);
            }
        }
        /// <summary>
        /// Only results named in itemList change. Each gets the given status and a diagnostic built
        /// from errorCode and errorInfo, and its value is left as it was. Find returns null for an
        /// absent name, which IsNullOrEmpty treats as a skip.
        /// </summary>
        private void UpdateReadResultsWithStatus(StatusCode statusCode, string errorCode, string errorInfo, ref DpiList<ReadResult> readResults, List<string> itemList)
        {
            foreach (ReadResult readResult in readResults)
            {
                if (string.IsNullOrEmpty(itemList.Find(I => I.Equals(readResult.Name))))
                {
                    continue;
                }
                readResult.DiagnosticInfo = new DiagnosticInformation(errorCode, new LocalizedText(errorInfo, string.Empty));
                readResult.StatusCode = statusCode;
            }
        }
        /// <summary>
        /// Splits the specifiers three ways. Local-source items get their cache entry set from the
        /// definition's Value and are not requested. Items with a live cache entry get that value
        /// and Ok in readResults. Items with no entry, or an expired one, are returned for a device
        /// read. Items with no variable definition fall into none of these and keep their Bad
        /// default.
        /// </summary>
        private DpiList<ReadSpecifier> ValidateCache(DpiList<ReadSpecifier> readSpecifiers, ref DpiList<ReadResult> readResults)
        {
            if (readSpecifiers == null)
            {
                _Logger.Error("DataSource::ValidateCache:Failed to validate the cache items, input argument is invalid.");
                return null;
            }

            DpiList<ReadSpecifier> requests = new DpiList<ReadSpecifier>();
            foreach (var item in readSpecifiers)
            {
                if (item == null)
                {
                    continue;
                }

                var definition = _HartCommandConfiguration.GetVariableDefinition(item.Name);
                if (definition == null)
                {
                    continue;
                }

                // Within Read, a local item reaches this branch only when GetDefaultReadResult
                // could not convert its DefaultValue, because all other local items were already
                // removed from the list.
                if (definition.Source.ToLower().Equals(LOCAL_SOURCE))
                {
                    var dataValue = DataValue.GetDataValue(DPIUtility.GetDataType(definition.DataType), definition.Value);
                    if (dataValue == null)
                    {
                        continue;
                    }

                    bool result = base.SetCacheParameter(definition.Name, dataValue);
                    if (!result)
                    {
                        continue;
                    }
                    continue;
                }

                var cacheEntry = base.GetCacheParameter(item.Name);
                // An expired entry is read from the device again, even though it still holds a
                // value.
                if (cacheEntry == null || cacheEntry.IsExpired)
                {
                    if (!requests.Contains(item))
                    {
                        requests.Add(item);
                    }
                    continue;
                }
                
                // Only the first result with a matching name is filled, so a name requested twice
                // gets the cached value in its first result only.
                var cachedResult = readResults.Where(R => R.Name.Equals(item.Name)).FirstOrDefault();
                if (cachedResult != null)
                {
                    cachedResult.Value = cacheEntry.Value;
                    cachedResult.StatusCode = StatusCode.Ok;
                }
            }
            return requests;
        }

        /// <summary>
        /// Applies the variable's configured scaling, taken from _FDAConfiguration. The value comes
        /// back unchanged when there is no name or configuration, no factor, or when either side
        /// does not parse as a double. value must be non-null whenever a factor exists, since
        /// ToString is called on it. Scaled results are boxed doubles. For example, Multiplication
        /// "10" with 2.5 gives 25, and Subtraction "4" with 20 gives 16. Inverse undoes the
        /// operation, turning a device value back into the user's value.
        /// </summary>
        internal object CalculateScalingFactor(string name, object value, bool inverse = false)
        {
            object result = null;

            if (string.IsNullOrEmpty(name) || _FDAConfiguration == null)
            {
                _Logger.Error("HartDataSource::CalculateScalingFactor:Failed to calculate scaling factor, invalid arguments");
                return value;
            }
            var definition = _FDAConfiguration.GetVariableDefinition(name);
            if (definition == null || string.IsNullOrEmpty(definition.ScalingFactor))
            {
                _Logger.Debug(string.Format("HartDataSource::CalculateScalingFactor:No scaling factor found for variable {0}", name));
                return value;
            }

            double currentValue = 0;
            // Both value.ToString() and the factor string are parsed by double.TryParse under the
            // current culture, so their decimal separators must match that culture.
            bool retValue = double.TryParse(value.ToString(), out currentValue);
            if (!retValue)
            {
                _Logger.Error(string.Format("HartDataSource::CalculateScalingFactor:Failed to convert the parameter value for the parameter {0}", name));
                return value;
            }

            double scalingFactor = 0;
            retValue = double.TryParse(definition.ScalingFactor, out scalingFactor);
            if (!retValue)
            {
                _Logger.Error(string.Format("HartDataSource::CalculateScalingFactor:Failed to convert the scalingFactor for the parameter {0}", name));
                return value;
            }

            // Operation names are matched exactly and case-sensitively; any other name leaves
            // result null, which is what gets returned. For example, Division "4" with 10 gives
            // 0.4, and its inverse turns 0.4 back into 4. A zero factor with Division, or with
            // inverse Multiplication, follows double arithmetic and gives infinity or NaN.
            switch (definition.Operation)
            {
                case "Addition":
                    result = inverse ? currentValue - scalingFactor : scalingFactor + currentValue;
                    break;
                case "Subtraction":
                    result = inverse ? currentValue + scalingFactor : currentValue - scalingFactor;
                    break;
                case "Multiplication":
                    result = inverse ? currentValue / scalingFactor : scalingFactor * currentValue;
                    break;
                case "Division":
                    result = inverse ? currentValue * scalingFactor : currentValue / scalingFactor;
                    break;
            }

            return result;
        }


        /// <summary>
        /// Write counterpart of UpdateReadResultsWithStatus: only results named in itemList change
        /// status and diagnostic, and empty or absent names are skipped.
        /// </summary>
        private void UpdateWriteResultsWithStatus(StatusCode statusCode, string errorCode, string errorInfo, ref DpiList<WriteResult> writeResults, List<string> itemList)
        {
            foreach (WriteResult writeResult in writeResults)
            {
                if (string.IsNullOrEmpty(itemList.Find(I => I.Equals(writeResult.Name))))
                {
                    continue;
                }
                writeResult.DiagnosticInfo = new DiagnosticInformation(errorCode, new LocalizedText(errorInfo, string.Empty));
                writeResult.StatusCode = statusCode;
            }
        }
        /// <summary>
        /// Applies a successful transaction to the write results. When the transaction has no
        /// request parameter list, every result takes the status, including local-source items and
        /// items of other commands; otherwise only results matching a request parameter do. Both
        /// paths then cache the response's DeviceStatus under DEVICE_STATUS, so the cache holds the
        /// status from the latest successful write.
        /// </summary>
        private void UpdateWriteResults(StatusCode statusCode, HartTransactionResponse transResponse, ref DpiList<WriteResult> writeResults, Transaction transaction)
        {
            List<RequestParam> requestParams = transaction.Request.RequestParams;
            if (requestParams == null)
            {
                foreach (WriteResult writeResult in writeResults)
                {
                    writeResult.StatusCode = statusCode;
                    var status = transResponse?.Status;
                    if (status != null)
                    {
                        writeResult.TransactionStatus = status.CommandStatus;
                    }
                    if (transResponse?.ErrorInformation != null)
                    {
                       writeResult.DiagnosticInfo =
                           new DiagnosticInformation(transResponse.ErrorInformation.Error.ToString(),
                               new LocalizedText(transResponse.ErrorInformation.ErrorDescriptor,
                                   transResponse.ErrorInformation.ErrorCode));
                    }
                }
                base.SetCacheParameter(DEVICE_STATUS, new IntValue(transResponse.Status.DeviceStatus));
            }
            else
            {
                foreach (RequestParam requestParameter in requestParams)                
                {
                    if (requestParameter?.Name == null)
                    {
                        continue;
                    }

                    // Only the first result with each name is updated, so when a request repeats a
                    // name, its later results keep their earlier status.
                    var writeResult = writeResults.Find(Item =>Item?.Name != null && Item.Name.Equals(requestParameter.Name));
                    if (writeResult == null)
                    {
                        continue;
                    }
                    writeResult.StatusCode = statusCode;
                    if (transResponse?.Status != null)
                    {
                        writeResult.TransactionStatus = transResponse.Status.CommandStatus;
                    }

                    if (transResponse?.ErrorInformation != null)
                    {
                        writeResult.DiagnosticInfo =
                            new DiagnosticInformation(transResponse.ErrorInformation.Error.ToString(),
                                new LocalizedText(transResponse.ErrorInformation.ErrorDescriptor,
                                    transResponse.ErrorInformation.ErrorCode));
                    }
                }
                base.SetCacheParameter(DEVICE_STATUS, new IntValue(transResponse.Status.DeviceStatus));
            }
        }
        #endregion
    }
}
