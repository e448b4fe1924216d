// Stand-in for the DTM business object (the device's DTM) behind IUDtmUIConnector/IUDtmUIConnector2, with an in-memory device.
// It answers the UI's data contract requests from the device's parameters, keeps edit contexts, subscriptions and running
// actions, and answers on a worker thread through the UI's business object connector (InvokeFdiResponse).
namespace uDTMBase.Dtm
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using DeviceTypeMgr.DataContracts;
    using FdiDataTypes;
    using Jigfdt.Fdt100;
    using Jigfdt.fdt100;
    using uDTM.Common;
    using uDTM.Core;
    using uDTM.Core2;
    using uDTM.DataTypes;
    using uDTMBase.Common;
    using uFDI.Infrastructure.Datatypes;
    using uFDI.Infrastructure.DeviceAccess;
    using uFdiDtm.Common;
    using uFdiDtm.Common.Utility;
    using uFdiDtm.DataContracts;
    using uFdiDtm.DataContracts.ActionManagement;
    using uFdiDtm.DataContracts.Catalog;
    using uFdiDtm.DataContracts.PackageInstanceManagement;

    /// <summary>
    /// The device's parameters by node path: values in the device (online) and in the DTM's dataset (offline), the menus listing
    /// them, and the UIPs of the device's package.
    /// </summary>
    public class InMemoryDevice
    {
        public const string ResetTotalizer = "/Methods/ResetTotalizer";
        public const string DiagnosticsHistoryUip = "/UIPs/DiagnosticsHistory";

        public InMemoryDevice()
        {
            this.Labels = new Dictionary<string, string>
            {
                { "/ParameterSet/tag", "Tag" },
                { "/ParameterSet/descriptor", "Descriptor" },
                { "/ParameterSet/PV", "Flow" },
                { "/ParameterSet/PV_unit", "Flow unit" },
                { "/ParameterSet/damping", "Damping" },
                { "/ParameterSet/totalizer", "Totalizer" },
                { ResetTotalizer, "Reset the totalizer" },
                { DiagnosticsHistoryUip, "Diagnostics history" }
            };
            this.DeviceValues = new Dictionary<string, object>
            {
                { "/ParameterSet/tag", "FT-101" },
                { "/ParameterSet/descriptor", "Flow meter" },
                { "/ParameterSet/PV", 12.5 },
                { "/ParameterSet/PV_unit", "m3/h" },
                { "/ParameterSet/damping", 2.0 },
                { "/ParameterSet/totalizer", 3840.0 }
            };
            this.DatasetValues = new Dictionary<string, object>(this.DeviceValues);
            this.Menus = new Dictionary<string, List<string>>
            {
                { "root_menu", new List<string> { "/ParameterSet/tag", "/ParameterSet/descriptor", "/ParameterSet/PV", "/ParameterSet/PV_unit", "/ParameterSet/damping", "/ParameterSet/totalizer", DiagnosticsHistoryUip } },
                { "offline_root_menu", new List<string> { "/ParameterSet/tag", "/ParameterSet/descriptor", "/ParameterSet/PV_unit", "/ParameterSet/damping" } }
            };
            this.Uips = new Dictionary<string, Guid> { { DiagnosticsHistoryUip, Guid.NewGuid() } };
            this.UipPackages = this.Uips.ToDictionary(u => u.Value, u => Encoding.UTF8.GetBytes(u.Key));
        }

        public Dictionary<string, string> Labels { get; private set; }

        public Dictionary<string, object> DeviceValues { get; private set; }

        public Dictionary<string, object> DatasetValues { get; private set; }

        public Dictionary<string, List<string>> Menus { get; private set; }

        /// <summary>The UIP each UIP node opens.</summary>
        public Dictionary<string, Guid> Uips { get; private set; }

        /// <summary>The package content of each UIP.</summary>
        public Dictionary<Guid, byte[]> UipPackages { get; private set; }

        /// <summary>NE 107 health the device reports (0 good).</summary>
        public int Health { get; set; }

        public Dictionary<string, object> Values(bool online)
        {
            return online ? this.DeviceValues : this.DatasetValues;
        }
    }

    public class DtmBusinessObject : IDtm, IUDtmUIConnector, IUDtmUIConnector2
    {
        /// <summary>The function call (and the menu returned for it) that opens the About view.</summary>
        public const string AboutFunction = "About";

        private readonly object _Lock = new object();
        private readonly Dictionary<string, EditContextState> _EditContexts = new Dictionary<string, EditContextState>();
        private readonly Dictionary<Guid, Subscription> _Subscriptions = new Dictionary<Guid, Subscription>();
        private readonly Dictionary<Guid, string> _RunningActions = new Dictionary<Guid, string>();
        private IUDtmBOConnector _BOConnector;
        private IUDtmBOConnector2 _BOConnector2;
        private int _NextItemId;
        private bool _IsDirectAccess;

        public DtmBusinessObject(InMemoryDevice device)
        {
            this.Device = device;
            this.OperationMode = OperationMode.Online;
            this.DtmInfo = new DtmInfo
            {
                Name = "DTM FSx400 HART",
                Descriptor = "Flow meter FSV400/FSS400",
                VendorName = "DRAVEVIO",
                Date = new DateTime(2020, 1, 1),
                LanguageID = 1033,
                AppDataPath = Path.Combine(Path.GetTempPath(), "DTMFSx400HART"),
                StateMachine = DTMState.Idle,
                DtmDataState = Common.DtmDataState.AllDataLoaded,
                UserInfo = new UserInfo { FDTUserInformation = new FDTUserInformation { UserLevel = UserLevel.maintenance } }
            };
            this.PackageInfo = new PackageInfo
            {
                CatalogItem = new CatalogItem { PackageId = "6dc64d0b-c5d5-4a10-9bdb-bbed95c02d2d", DeviceName = "FSV400/FSS400", ManufacturerName = "DRAVEVIO", Version = "2" },
                InstanceInfo = new PackageInstanceInfo { InstanceId = Guid.NewGuid().ToString(), LicenseType = LicenseType.Trail }
            };
            this.RootMenu = new List<EntryPoint>
            {
                new EntryPoint { NodePath = "root_menu", Label = "Online parameters" },
                new EntryPoint { NodePath = "offline_root_menu", Label = "Offline parameters" }
            };
        }

        public InMemoryDevice Device { get; private set; }

        public DtmInfo DtmInfo { get; private set; }

        public PackageInfo PackageInfo { get; private set; }

        public List<EntryPoint> RootMenu { get; private set; }

        public OperationMode OperationMode { get; set; }

        /// <summary>The frame container handed to the UI at OnActiveXInit.</summary>
        public IFdtContainer FdtContainer { get; set; }

        /// <summary>True: each answer is given within the request's call, on the caller's thread (a DTM may answer so).</summary>
        public bool AnswersAtOnce { get; set; }

        /// <summary>Answers and notifications on worker threads wait while this is reset (a slow device); set at first.</summary>
        public ManualResetEvent Answering { get; } = new ManualResetEvent(true);

        #region IUDtmUIConnector
        public string OnActiveXInit(string invokeId, string functionCall, IUDtmBOConnector boConnector, ref IFdtContainer fdtContainer, ref int operationMode)
        {
            this._BOConnector = boConnector;
            // The view asks for data while it is built, before OnActiveXInit of the second connector: answers go to the same object.
            this._BOConnector2 = boConnector as IUDtmBOConnector2;
            fdtContainer = this.FdtContainer;
            operationMode = (int)this.OperationMode;
            return functionCall == AboutFunction ? AboutFunction : DataContractSerializer<List<EntryPoint>>.Serialize(this.RootMenu, null);
        }

        public void OnActiveXRelease(string invokeId)
        {
            this._BOConnector = null;
        }

        public string GetDtmInfo()
        {
            return Serializer<DtmInfo>.Serialize(this.DtmInfo, null, null);
        }

        /// <summary>The frame's user takes the message's default button.</summary>
        public string ShowUserDialog(string userMessage)
        {
            FDTUserMessage message = Serializer<FDTUserMessage>.Deserialize(userMessage);
            ResultMessage[] buttons;
            switch (message.MessageButtons)
            {
                case MessageButtons.OK_CANCEL: buttons = new[] { ResultMessage.OK_PRESSED, ResultMessage.CANCEL_PRESSED }; break;
                case MessageButtons.YES_NO: buttons = new[] { ResultMessage.YES_PRESSED, ResultMessage.NO_PRESSED }; break;
                case MessageButtons.YES_NO_CANCEL: buttons = new[] { ResultMessage.YES_PRESSED, ResultMessage.NO_PRESSED, ResultMessage.CANCEL_PRESSED }; break;
                default: buttons = new[] { ResultMessage.OK_PRESSED }; break;
            }

            return buttons[Math.Min((int)message.MessageDefault, buttons.Length - 1)].ToString();
        }
        #endregion

        /// <summary>Goes online and tells the UI (status bar) so.</summary>
        public void Connect()
        {
            this.DtmInfo.StateMachine = DTMState.Online;
            IUDtmBOConnector ui = this._BOConnector;
            if (ui != null)
            {
                ui.NotifyCommunicationStatus("Connected");
                ui.NotifyDatasourceState("Device");
                ui.NotifyDeviceStatus(this.Device.Health.ToString(CultureInfo.InvariantCulture));
                ui.OnOnlineStateChanged(true);
            }
        }

        #region IUDtmUIConnector2
        public void OnActiveXInit(string invokeId, IUDtmBOConnector2 boConnector)
        {
            this._BOConnector2 = boConnector;
        }

        public void OnActiveXRelease2(string invokeId)
        {
            this._BOConnector2 = null;
        }

        public string GetPackageInstanceInfo()
        {
            return DataContractSerializer<PackageInfo>.Serialize(this.PackageInfo, null);
        }

        public void Browse(string instanceId, string invokeId, string editContextReference, string nodeSpecifier)
        {
            NodeSpecifier node = DataContractSerializer<NodeSpecifier>.Deserialize(nodeSpecifier, null);
            List<string> paths;
            if (!this.Device.Menus.TryGetValue(node.NodePath, out paths))
            {
                this.Fail(invokeId, "Unknown menu " + node.NodePath);
                return;
            }

            var results = new uDTMList<BrowseResult>();
            results.AddRange(paths.Select(p => new BrowseResult { NodePath = p, Label = this.Device.Labels[p], UipId = this.Device.Uips.ContainsKey(p) ? this.Device.Uips[p] : Guid.Empty }));
            this.Respond(invokeId, FdiResponseTypes.Browse, results);
        }

        public void Read(string instanceId, string invokeId, string editContextReference, string readSpecifiers, bool returnInnerErrorInfo, uint maxAge)
        {
            EditContextReference reference = DataContractSerializer<EditContextReference>.Deserialize(editContextReference, null);
            var results = new uDTMList<ReadResult>();
            lock (this._Lock)
            {
                EditContextState state = this.GetEditContext(reference);
                foreach (ReadSpecifier specifier in DataContractSerializer<uDTMList<ReadSpecifier>>.Deserialize(readSpecifiers, null))
                {
                    object value = null;
                    bool found = (state != null && state.Pending.TryGetValue(specifier.NodePath, out value)) || this.Device.Values(reference.IsOnline).TryGetValue(specifier.NodePath, out value);
                    results.Add(new ReadResult { NodePath = specifier.NodePath, Value = found ? new DataValue(value) : null, Succeeded = found });
                }
            }

            this.Respond(invokeId, FdiResponseTypes.Read, results);
        }

        /// <summary>Writes into the edit context named, or straight into the device (dataset) for the plain parameter sets.</summary>
        public void Write(string instanceId, string invokeId, string editContextReference, string writeSpecifiers, bool returnInnerErrorInfo)
        {
            EditContextReference reference = DataContractSerializer<EditContextReference>.Deserialize(editContextReference, null);
            var results = new uDTMList<WriteResult>();
            var changed = new List<string>();
            lock (this._Lock)
            {
                EditContextState state = this.GetEditContext(reference);
                Dictionary<string, object> values = this.Device.Values(reference.IsOnline);
                foreach (WriteSpecifier specifier in DataContractSerializer<uDTMList<WriteSpecifier>>.Deserialize(writeSpecifiers, null))
                {
                    object value;
                    bool succeeded = this.TryConvert(values, specifier, out value);
                    if (succeeded && state != null)
                    {
                        state.Pending[specifier.NodePath] = value;
                    }
                    else if (succeeded)
                    {
                        values[specifier.NodePath] = value;
                        changed.Add(specifier.NodePath);
                    }

                    results.Add(new WriteResult { NodePath = specifier.NodePath, Succeeded = succeeded });
                }
            }

            this.Respond(invokeId, FdiResponseTypes.Write, results);
            this.NotifyChanges(reference.IsOnline, changed);
        }

        public void CreateSubscription(string instanceId, string invokeId, string editContextReference, uint requestedUpdateRate)
        {
            EditContextReference reference = DataContractSerializer<EditContextReference>.Deserialize(editContextReference, null);
            var subscription = new Subscription { Id = new SubscriptionId { Id = Guid.NewGuid() }, IsOnline = reference.IsOnline };
            lock (this._Lock)
            {
                this._Subscriptions.Add(subscription.Id.Id, subscription);
            }

            this.Respond(invokeId, FdiResponseTypes.Subscription, new SubscriptionData { SubscriptionId = subscription.Id, RevisedUpdateRate = requestedUpdateRate });
        }

        public void DeleteSubscription(string instanceId, string invokeId, string subscriptionId)
        {
            SubscriptionId id = DataContractSerializer<SubscriptionId>.Deserialize(subscriptionId, null);
            bool removed;
            lock (this._Lock)
            {
                removed = this._Subscriptions.Remove(id.Id);
            }

            if (removed)
            {
                this.Respond(invokeId, FdiResponseTypes.Subscription, null);
            }
            else
            {
                this.Fail(invokeId, "Unknown subscription " + id.Id);
            }
        }

        public void Subscribe(string instanceId, string invokeId, string subscriptionId, string monitoredItems, bool returnInnerErrorInfo)
        {
            SubscriptionId id = DataContractSerializer<SubscriptionId>.Deserialize(subscriptionId, null);
            var results = new uDTMList<SubscribeResult>();
            lock (this._Lock)
            {
                Subscription subscription;
                if (!this._Subscriptions.TryGetValue(id.Id, out subscription))
                {
                    this.Fail(invokeId, "Unknown subscription " + id.Id);
                    return;
                }

                foreach (MonitoredItemSpecifier item in DataContractSerializer<uDTMList<MonitoredItemSpecifier>>.Deserialize(monitoredItems, null))
                {
                    var itemId = new MonitoredItemId { Id = ++this._NextItemId };
                    bool known = this.Device.Labels.ContainsKey(item.NodePath);
                    if (known)
                    {
                        subscription.Items[itemId.Id] = item.NodePath;
                    }

                    results.Add(new SubscribeResult { MonitoredItemId = itemId, Succeeded = known });
                }
            }

            this.Respond(invokeId, FdiResponseTypes.Subscription, results);
        }

        public void Unsubscribe(string instanceId, string invokeId, string subscriptionId, string monitoredItemIds)
        {
            SubscriptionId id = DataContractSerializer<SubscriptionId>.Deserialize(subscriptionId, null);
            var results = new uDTMList<UnsubscribeResult>();
            lock (this._Lock)
            {
                Subscription subscription;
                if (!this._Subscriptions.TryGetValue(id.Id, out subscription))
                {
                    this.Fail(invokeId, "Unknown subscription " + id.Id);
                    return;
                }

                foreach (MonitoredItemId itemId in DataContractSerializer<uDTMList<MonitoredItemId>>.Deserialize(monitoredItemIds, null))
                {
                    results.Add(new UnsubscribeResult { MonitoredItemId = itemId, Succeeded = subscription.Items.Remove(itemId.Id) });
                }
            }

            this.Respond(invokeId, FdiResponseTypes.Subscription, results);
        }

        public void InitLock(string instanceId, string invokeId, string nodeSpecifier, string context)
        {
            this.Respond(invokeId, FdiResponseTypes.Lock, null);
        }

        public void ExitLock(string instanceId, string invokeId, string nodeSpecifier)
        {
            this.Respond(invokeId, FdiResponseTypes.Lock, null);
        }

        public void InitDirectAccess(string instanceId, string invokeId, string context)
        {
            this._IsDirectAccess = true;
            this.Respond(invokeId, FdiResponseTypes.DirectAccess, null);
        }

        public void ExitDirectAccess(string instanceId, string invokeId, bool invalidateCache)
        {
            this._IsDirectAccess = false;
            this.Respond(invokeId, FdiResponseTypes.DirectAccess, null);
        }

        /// <summary>Direct access to the device: "nodePath" reads a parameter, "nodePath=value" writes it; answers the value the device now holds.</summary>
        public void Transfer(string instanceId, string invokeId, string sendData)
        {
            string[] parts = (sendData ?? string.Empty).Split(new[] { '=' }, 2);
            object value = null;
            bool succeeded;
            lock (this._Lock)
            {
                succeeded = this._IsDirectAccess && this.Device.DeviceValues.ContainsKey(parts[0]);
                if (succeeded && parts.Length == 2)
                {
                    succeeded = this.TryConvert(this.Device.DeviceValues, new WriteSpecifier { NodePath = parts[0], Value = new DataValue(parts[1]) }, out value);
                    if (succeeded)
                    {
                        this.Device.DeviceValues[parts[0]] = value;
                    }
                }

                if (succeeded)
                {
                    value = this.Device.DeviceValues[parts[0]];
                }
            }

            if (!succeeded)
            {
                this.Fail(invokeId, this._IsDirectAccess ? "Direct access refused: " + sendData : "Direct access is not initialized");
                return;
            }

            this.Respond(invokeId, FdiResponseTypes.Transfer, Convert.ToString(value, CultureInfo.InvariantCulture));
            if (parts.Length == 2)
            {
                this.NotifyChanges(true, new List<string> { parts[0] });
            }
        }

        public void CreateEditContext(string instanceId, string invokeId, string editContextReference)
        {
            EditContextReference parent = DataContractSerializer<EditContextReference>.Deserialize(editContextReference, null);
            var reference = new EditContextReference { Id = Guid.NewGuid().ToString(), IsOnline = parent.IsOnline };
            lock (this._Lock)
            {
                this._EditContexts.Add(reference.Id, new EditContextState());
            }

            this.Respond(invokeId, FdiResponseTypes.EditContext, reference);
        }

        public void CloseEditContext(string instanceId, string invokeId, string editContextReference)
        {
            EditContextReference reference = DataContractSerializer<EditContextReference>.Deserialize(editContextReference, null);
            lock (this._Lock)
            {
                this._EditContexts.Remove(reference.Id);
            }

            this.Respond(invokeId, FdiResponseTypes.EditContext, reference);
        }

        /// <summary>applyChanges: the edit context's values go to the device (dataset); otherwise they are dropped.</summary>
        public void CommitEditContext(string instanceId, string invokeId, string editContextReference, bool applyChanges)
        {
            EditContextReference reference = DataContractSerializer<EditContextReference>.Deserialize(editContextReference, null);
            List<string> changed;
            lock (this._Lock)
            {
                EditContextState state = this.GetEditContext(reference);
                if (state == null)
                {
                    this.Fail(invokeId, "Unknown edit context " + reference.Id);
                    return;
                }

                changed = applyChanges ? state.Pending.Keys.ToList() : new List<string>();
                foreach (string path in changed)
                {
                    this.Device.Values(reference.IsOnline)[path] = state.Pending[path];
                }

                state.Pending.Clear();
            }

            this.Respond(invokeId, FdiResponseTypes.EditContext, new CommitResult { Succeeded = true, ChangedNodes = changed.Count });
            this.NotifyChanges(reference.IsOnline, changed);
        }

        /// <summary>Starts an action: the UI is asked to acknowledge it (an action request), and the action ends with the UI's answer.</summary>
        public void InvokeAction(string invokeId, string instanceId, string editContextReference, Guid invokeActionId, string nodeSpecifier)
        {
            NodeSpecifier node = DataContractSerializer<NodeSpecifier>.Deserialize(nodeSpecifier, null);
            if (node.NodePath != InMemoryDevice.ResetTotalizer)
            {
                this.Fail(invokeId, "Unknown action " + node.NodePath);
                return;
            }

            var transactionId = Guid.NewGuid();
            lock (this._Lock)
            {
                this._RunningActions.Add(transactionId, invokeId);
            }

            IUDtmBOConnector2 ui = this._BOConnector2;
            var request = new BuiltinArgs { TransactionId = transactionId, InstanceId = instanceId, BuiltinName = "ACKNOWLEDGE", Message = this.Device.Labels[node.NodePath] + "?" };
            if (ui != null)
            {
                this.Post(() => ui.InvokeActionRequest(request));
            }
        }

        public void SendActionResponse(string instanceId, string invokeId, Guid transactionId, string response)
        {
            ActionResponseInfo answer = DataContractSerializer<ActionResponseInfo>.Deserialize(response, null);
            string actionInvokeId;
            object totalizer;
            lock (this._Lock)
            {
                if (!this._RunningActions.TryGetValue(transactionId, out actionInvokeId))
                {
                    this.Fail(invokeId, "No action waits for transaction " + transactionId);
                    return;
                }

                this._RunningActions.Remove(transactionId);
                if (answer.Accepted)
                {
                    this.Device.DeviceValues["/ParameterSet/totalizer"] = 0.0;
                }

                totalizer = this.Device.DeviceValues["/ParameterSet/totalizer"];
            }

            this.Respond(invokeId, FdiResponseTypes.ActionResponse, null);
            if (answer.Accepted)
            {
                this.Respond(actionInvokeId, FdiResponseTypes.InvokeAction, new DataValue(totalizer));
                this.NotifyChanges(true, new List<string> { "/ParameterSet/totalizer" });
            }
            else
            {
                this.Fail(actionInvokeId, "The action was not acknowledged");
            }
        }

        /// <summary>Answers a UIP of this DTM's package with its content; the DTM holds the package itself, so packagePath is not needed.</summary>
        public void GetUipPackageStream(string invokeId, Guid uuid, string packageId, string packagePath)
        {
            byte[] package;
            if (packageId != this.PackageInfo.CatalogItem.PackageId || !this.Device.UipPackages.TryGetValue(uuid, out package))
            {
                this.Fail(invokeId, "No UIP " + uuid + " in package " + packageId);
                return;
            }

            var result = new UipDownloadResult { PackageId = packageId, PackageStream = new MemoryStream(package), Style = new UipStyle { Name = "Standard" } };
            this.Respond(invokeId, FdiResponseTypes.GetUipPackageStream, DataContractSerializer<UipDownloadResult>.Serialize(result, new[] { typeof(MemoryStream), typeof(UipStyle) }));
        }

        /// <summary>Stops a running action; it ends as cancelled. Requests already answered are not affected.</summary>
        public void Cancel(string invokeId)
        {
            lock (this._Lock)
            {
                var running = this._RunningActions.Where(a => a.Value == invokeId).ToList();
                if (running.Count == 0)
                {
                    return;
                }

                this._RunningActions.Remove(running[0].Key);
            }

            this.Fail(invokeId, "Cancelled", true);
        }
        #endregion

        private EditContextState GetEditContext(EditContextReference reference)
        {
            EditContextState state;
            return reference != null && this._EditContexts.TryGetValue(reference.Id ?? string.Empty, out state) ? state : null;
        }

        /// <summary>Converts the written value to the type of the parameter's current value; fails for unknown parameters.</summary>
        private bool TryConvert(Dictionary<string, object> values, WriteSpecifier specifier, out object value)
        {
            value = null;
            object current;
            if (specifier.Value == null || !values.TryGetValue(specifier.NodePath, out current))
            {
                return false;
            }

            try
            {
                value = Convert.ChangeType(specifier.Value.Value, current.GetType(), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void NotifyChanges(bool online, List<string> changedPaths)
        {
            IUDtmBOConnector2 ui = this._BOConnector2;
            if (ui == null || changedPaths.Count == 0)
            {
                return;
            }

            lock (this._Lock)
            {
                foreach (Subscription subscription in this._Subscriptions.Values.Where(s => s.IsOnline == online))
                {
                    var values = new uDTMList<ChangeNotificationData>();
                    values.AddRange(subscription.Items.Where(i => changedPaths.Contains(i.Value)).Select(i => new ChangeNotificationData { MonitoredItemId = new MonitoredItemId { Id = i.Key }, Value = new DataValue(this.Device.Values(online)[i.Value]) }));
                    if (values.Count > 0)
                    {
                        SubscriptionId id = subscription.Id;
                        this.Post(() => ui.InvokeDataChangeCallback(id, values));
                    }
                }
            }
        }

        private void Respond(string invokeId, FdiResponseTypes type, object data)
        {
            this.Send(new FdiResponse { InvokeId = invokeId, ResponseType = type, ResponseData = data });
        }

        private void Fail(string invokeId, string message, bool cancelled = false)
        {
            this.Send(new FdiResponse { InvokeId = invokeId, IsErrorResponse = true, IsCancelled = cancelled, ErrorMessage = message });
        }

        /// <summary>Answers on a worker thread (each on its own: an answer's callbacks may wait for the next answer), or at once.</summary>
        private void Send(FdiResponse response)
        {
            IUDtmBOConnector2 ui = this._BOConnector2;
            if (ui != null && this.AnswersAtOnce)
            {
                ui.InvokeFdiResponse(response);
            }
            else if (ui != null)
            {
                this.Post(() => ui.InvokeFdiResponse(response));
            }
        }

        private void Post(Action callback)
        {
            ThreadPool.QueueUserWorkItem(s => { this.Answering.WaitOne(); callback(); });
        }

        private class EditContextState
        {
            public readonly Dictionary<string, object> Pending = new Dictionary<string, object>();
        }

        private class Subscription
        {
            public readonly Dictionary<int, string> Items = new Dictionary<int, string>();

            public SubscriptionId Id;

            public bool IsOnline;
        }
    }
}
