/*
 * Relays the device screen's data requests to the DTM UI connector and turns the host's later
 * replies back into completed IAsyncResult operations. Each Begin method serializes its arguments
 * to strings and builds an operation whose delegate calls the connector with a fresh GUID invoke
 * id. It registers that id in _InvokeIdMap, executes the operation and returns it.
 * InvokeFdiResponse looks the id up, removes it and completes or fails the operation, while the
 * matching End method blocks on the wait handle and returns the result. Subscribe and Unsubscribe
 * also keep a local list of active subscriptions per menu, which OnUipActivated uses to pause them
 * while a plug-in screen is open and to subscribe them again when it closes. Host notifications
 * for data changes and action requests are passed on through two events, and Dispose fails every
 * request still pending.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Datatypes;
using uDTM.Core;
using uDTM.Core2;
using uDTM.Common;
using uDTM.DataTypes;

using uFdiDtm.Common;
using uFdiDtm.Common.Utility;
using uFdiDtm.DataContracts;
using uFdiDtm.DataContracts.ActionManagement;
using uFdiDtm.DataContracts.Catalog;
using uFdiDtm.DeviceUI;
using Jigfdt.fdt100;

namespace DTMFSx400HART.Ui.ViewModel
{
    /// <summary>
    /// Every Begin/End pair follows one pattern, and the End method casts back to the exact
    /// operation type its Begin method created. Passing an End method the IAsyncResult from a Begin
    /// method with a different result type makes the cast fail, so it logs an error and returns
    /// null or nothing instead of throwing.
    /// </summary>
    public class UiDmsHandler : IUiDmsHandler, IDisposable
    {
        #region Private Members
        /// <summary>
        /// Set only in the constructor. Every request lambda reads this field when it runs, and
        /// ShowUserDialog checks whether the same object also implements the older IUDtmUIConnector
        /// interface.
        /// </summary>
        private IUDtmUIConnector2 _DtmUIConnector;
        /// <summary>
        /// Used by every public method for entry and exit tracing and handed to each operation it
        /// creates. No method checks it for null, so the constructor needs a real logger, or the
        /// first log call throws.
        /// </summary>
        private ILogger _Log;

        /// <summary>
        /// Pending requests keyed by a GUID invoke id. An entry is added before the request is
        /// sent, so a quick reply can still find it, and it is removed when the reply arrives.
        /// Requests add entries on the UI thread while replies remove them on the DTM's threads,
        /// so the map is a concurrent one.
        /// </summary>
        protected IDictionary<string, IAsyncResult> _InvokeIdMap;

        /// <summary>
        /// Backing delegate for the DataChangeCallback event. InvokeDataChangeCallback tests it for
        /// null to tell whether any screen has subscribed before it calls it.
        /// </summary>
        private DataChangeCallback _OnDataChangeCallback;
        /// <summary>
        /// Backing delegate for the HandleActionRequest event. InvokeActionRequest tests it for
        /// null in the same way before it raises it with this handler as sender.
        /// </summary>
        private HandleActionRequest _OnHandleActionRequest;
        /// <summary>
        /// One entry per subscription id, together with its item ids and specifiers. The two item
        /// lists are kept at equal length and in the same order.
        /// </summary>
        private List<SubscriptionInfo> _ActiveSubscription;
        /// <summary>
        /// Pending Subscribe operations, mapped to what was requested, until EndSubscribe records
        /// the ids the host returned.
        /// </summary>
        private IDictionary<IAsyncResult, SubscriptionInfo> _SubscriptionIdMap;
        #endregion

        #region Events
        /// <summary>
        /// The explicit accessors store handlers in the private delegate, so the class can test it
        /// for null and invoke it directly, which a field-like event would only allow inside its
        /// own accessors.
        /// </summary>
        public event DataChangeCallback DataChangeCallback
        {
            add
            {
                _OnDataChangeCallback += value;
            }
            remove
            {
                _OnDataChangeCallback -= value;
            }
        }

        /// <summary>
        /// Same pattern as DataChangeCallback. Handlers combine with += and -=, so removing a
        /// handler that was never added has no effect.
        /// </summary>
        public event HandleActionRequest HandleActionRequest
        {
            add
            {
                _OnHandleActionRequest += value;
            }
            remove
            {
                _OnHandleActionRequest -= value;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Read-only view of the connector. Cancel and ShowUserDialog go through this property,
        /// while the request lambdas use the field directly.
        /// </summary>
        public IUDtmUIConnector2 DtmUIConnector
        {
            get { return _DtmUIConnector; }
        }

        /// <summary>
        /// BeginSubscribe reads this when it is called and stores it in the new SubscriptionInfo.
        /// OnUipActivated(false) later subscribes again only the entries whose Menu equals
        /// selectedMenu, so it must be set to the current menu before subscribing. A null value is
        /// stored as is and matches a null selectedMenu.
        /// </summary>
        public string ActiveMenu { get; set; }
        #endregion

        #region Constructors
        private Object _DtmUiConnectorLock = new Object();

        /// <summary>
        /// Does no null checks on its arguments. The two maps are concurrent dictionaries because
        /// replies arrive on other threads. The active subscription list is a plain List.
        /// </summary>
        public UiDmsHandler(IUDtmUIConnector2 dtmUIConnector, ILogger log)
        {
            _Log = log;
            _DtmUIConnector = dtmUIConnector;

            // Although the field is typed as IDictionary, the instance is a ConcurrentDictionary,
            // so Add goes through the explicit interface and throws on a duplicate key rather than
            // returning false.
            _InvokeIdMap = new ConcurrentDictionary<string, IAsyncResult>();
            // Starts empty, and only EndSubscribe adds entries to it. BeginUnsubscribe removes
            // entries, and OnUipActivated changes them in place.
            _ActiveSubscription = new List<SubscriptionInfo>();
            _SubscriptionIdMap = new ConcurrentDictionary<IAsyncResult, SubscriptionInfo>();
        }
        #endregion


        /// <summary>
        /// Asks the host to cancel a pending request. instanceId is not used. The operation stays
        /// in the map until the host sends a reply for it.
        /// </summary>
        public void Cancel(string instanceId, IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) Cancel");
            // Only a ManualAsyncOperation can be matched back to an invoke id. Any other
            // IAsyncResult, including null, is logged and ignored, and nothing is sent to the
            // host.
            ManualAsyncOperation asyncOperation = asyncResult as ManualAsyncOperation;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: CancelBrowse: asyncOperation is null");
                return;
            }
            // Reverse lookup from the operation to its invoke id, comparing operation Ids. With no
            // match, Key is null and the method returns early below.
            var invokeId = _InvokeIdMap.ToList().Find(ar => ar.Value != null && ar.Value is ManualAsyncOperation ? ((ManualAsyncOperation)ar.Value).Id.Equals(asyncOperation.Id) : false).Key;
            if (string.IsNullOrEmpty(invokeId))
            {
                _Log.Error("UiDmsHandler :: CancelBrowse: asyncOperation is null");
                return;
            }

            // With no connector, the cancel is not sent and no error is logged. The operation
            // remains registered, and only a later reply or Dispose completes it.
            if (DtmUIConnector != null)
                DtmUIConnector.Cancel(invokeId);

            _Log.Info("UiDmsHandler (-) Cancel");
        }

        #region IUiDmsHandler Members

        /// <summary>
        /// Both arguments are serialized here, on the calling thread, before the operation is
        /// built. The connector call in the delegate therefore receives only strings together with
        /// instanceId and invokeId.
        /// </summary>
        public IAsyncResult BeginBrowse(string instanceId, EditContextReference editContextReference, NodeSpecifier nodeToBrowse, AsyncCallback asyncCallback, Object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginBrowse");

            string nodeSpec = DataContractSerializer<NodeSpecifier>.Serialize(nodeToBrowse, null);
            String strEditContextReference = DataContractSerializer<EditContextReference>.Serialize(editContextReference, null);
            // The same string is captured by the delegate and used as the map key. The host echoes
            // it back in FdiResponse.InvokeId, which is how InvokeFdiResponse finds this operation
            // again.
            string invokeId = Guid.NewGuid().ToString();

            // The generic argument decides which InvokeFdiResponse branch can complete this
            // operation, here a reply whose ResponseData is a uDTMList<BrowseResult>. The lambda
            // ignores both of its own parameters.
            var operation = new ManualAsyncOperation<uDTMList<BrowseResult>>((result, cancelToken) =>
            {
                _DtmUIConnector.Browse(instanceId, invokeId, strEditContextReference, nodeSpec);
            }, asyncCallback, asyncState, _Log);

            // The id is registered before Execute so that a reply arriving during Execute is still
            // matched. Duplicate ids are not expected, since each one is a new GUID.
            _InvokeIdMap.Add(invokeId, operation);
            // From this point, only InvokeFdiResponse completes the operation, either with a
            // matching reply or through Dispose, which feeds an error reply for each pending id.
            operation.Execute();

            _Log.Info("UiDmsHandler (-) BeginBrowse");
            return operation;
        }

        public uDTMList<BrowseResult> EndBrowse(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndBrowse");

            // A null or mistyped IAsyncResult returns null here, the same value a failed or empty
            // reply may produce, so a caller cannot tell the two apart from the return value
            // alone.
            ManualAsyncOperation<uDTMList<BrowseResult>> operation = asyncResult as ManualAsyncOperation<uDTMList<BrowseResult>>;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndBrowse: asyncOperation is null");
                return null;
            }
            // Blocks until a reply or an error arrives. Calling this on the thread that delivers
            // InvokeFdiResponse would deadlock.
            operation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndBrowse");
            // The result is read without checking operation.Exception. EndSubscribe does check it
            // first.
            return operation.Result;
        }

        /// <summary>
        /// The update rate goes to the connector as a number without serialization. Creating a
        /// subscription does not touch _ActiveSubscription; only Subscribe and Unsubscribe keep
        /// that list.
        /// </summary>
        public IAsyncResult BeginCreateSubscription(string instanceId, EditContextReference editContextReference, uint requestedUpdateRate, AsyncCallback asyncCallback, Object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginCreateSubscription");

            string invokeId = Guid.NewGuid().ToString();
            String strEditContextReference = DataContractSerializer<EditContextReference>.Serialize(editContextReference, null);
            var operation = new ManualAsyncOperation<SubscriptionData>((result, cancelToken) =>
            {
                _DtmUIConnector.CreateSubscription(instanceId, invokeId, strEditContextReference, requestedUpdateRate);
            }, asyncCallback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, operation);
            operation.Execute();

            _Log.Info("UiDmsHandler (-) BeginCreateSubscription");
            return operation;
        }

        public SubscriptionData EndCreateSubscription(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndCreateSubscription");

            // Completed by the SubscriptionData branch of InvokeFdiResponse, or by its error
            // branch.
            ManualAsyncOperation<SubscriptionData> operation = asyncResult as ManualAsyncOperation<SubscriptionData>;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndCreateSubscription: asyncOperation is null");
                return null;
            }
            operation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndCreateSubscription");
            return operation.Result;
        }

        /// <summary>
        /// The operation is the non-generic kind, so no typed branch in InvokeFdiResponse matches
        /// it. It completes through the final fallback branch with no result, or through the error
        /// branch. Local entries in _ActiveSubscription for this subscription are not changed here.
        /// </summary>
        public IAsyncResult BeginDeleteSubscription(string instanceId, SubscriptionId subscriptionId, AsyncCallback asyncCallback, Object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginDeleteSubscription");

            string subscripId = DataContractSerializer<SubscriptionId>.Serialize(subscriptionId, null);
            string invokeId = Guid.NewGuid().ToString();
            var operation = new ManualAsyncOperation((result, cancelToken) =>
            {
                _DtmUIConnector.DeleteSubscription(instanceId, invokeId, subscripId);
            }, asyncCallback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, operation);
            operation.Execute();

            _Log.Info("UiDmsHandler (-) BeginDeleteSubscription");
            return operation;
        }

        public void EndDeleteSubscription(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndDeleteSubscription");

            // Waits only. The operation's Exception is not read, so an error reply ends this call
            // the same way a success does.
            ManualAsyncOperation operation = asyncResult as ManualAsyncOperation;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndDeleteSubscription: asyncOperation is null");
                return;
            }

            operation.AsyncWaitHandle.WaitOne();
            _Log.Info("UiDmsHandler (-) EndDeleteSubscription");
        }

        public IAsyncResult BeginSubscribe(string instanceId, SubscriptionId subscriptionId, uDTMList<MonitoredItemSpecifier> monitoredItemsToAdd, bool returnInnerErrorInfo, AsyncCallback callback, Object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginSubscribe");

            // The id and the item list are serialized for the connector. The unserialized objects
            // are also kept in the SubscriptionInfo built below.
            string subscripId = DataContractSerializer<SubscriptionId>.Serialize(subscriptionId, null);
            string monitorItems = DataContractSerializer<uDTMList<MonitoredItemSpecifier>>.Serialize(monitoredItemsToAdd, null);
            string invokeId = Guid.NewGuid().ToString();
            var operation = new ManualAsyncOperation<uDTMList<SubscribeResult>>((result, cancelToken) =>
            {
                _DtmUIConnector.Subscribe(instanceId, invokeId, subscripId, monitorItems, returnInnerErrorInfo);
            }, callback, asyncState, _Log);

            // Remembers what was asked for, tagged with the current ActiveMenu. EndSubscribe uses
            // this to record the returned item ids so the subscription can be restored later. It
            // is added before Execute, like the invoke id, because a reply arriving during Execute
            // may run a callback that calls EndSubscribe at once.
            SubscriptionInfo subscriptionInfo = new SubscriptionInfo { SubscriptionId = subscriptionId, MonitoredItemSpecifiers = monitoredItemsToAdd, Menu = ActiveMenu };
            // The key is the operation object itself, so EndSubscribe can find the request from
            // the IAsyncResult it receives without needing the invoke id.
            _SubscriptionIdMap.Add(operation, subscriptionInfo);

            // The two maps are filled in this order, so the SubscriptionInfo is already present by
            // the time the invoke id becomes visible to InvokeFdiResponse.
            _InvokeIdMap.Add(invokeId, operation);
            operation.Execute();

            _Log.Info("UiDmsHandler (-) BeginSubscribe");
            return operation;
        }
        /// <summary>
        /// Waits for the reply and then merges the granted item ids into the active subscription
        /// list. An existing entry is extended only while it is not paused by a plug-in screen; a
        /// paused entry keeps its saved items. A failed operation, or one answered without results,
        /// records nothing and leaves the pending map.
        /// </summary>
        public uDTMList<SubscribeResult> EndSubscribe(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndSubscribe");

            ManualAsyncOperation<uDTMList<SubscribeResult>> operation = asyncResult as ManualAsyncOperation<uDTMList<SubscribeResult>>;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndSubscribe: asyncOperation is null");
                return null;
            }
            // When this is called from the AsyncCallback given to BeginSubscribe, as
            // OnUipActivated does, the operation is already complete, so this wait returns at
            // once.
            operation.AsyncWaitHandle.WaitOne();

            var result = operation.Exception == null ? operation.Result : null;
            if (result == null)
                _SubscriptionIdMap.Remove(operation);
            // For a null result, the entry was removed just above, so this test is false and
            // result is never dereferenced when null. The test is also false for an operation that
            // BeginSubscribe never registered.
            if (_SubscriptionIdMap.ContainsKey(operation))
            {
                // Select is deferred, but the AddRange below enumerates it at once, so the ids are
                // copied while result is still in hand.
                var ids = result.Select(s => s.MonitoredItemId);
                var info = _SubscriptionIdMap[operation];
                // The parallel-list rule of _ActiveSubscription holds only if the host returns one
                // SubscribeResult for each requested specifier, in request order, because ids are
                // stored in result order and specifiers in request order.
                info.MonitoredItemIds = new uDTMList<MonitoredItemId>();
                info.MonitoredItemIds.AddRange(ids);
                // Entries are matched by SubscriptionId.Id, so repeated Subscribe calls on the
                // same subscription fold into one entry.
                var activeSubscriptionInfo = _ActiveSubscription.Find(s => s.SubscriptionId.Id == info.SubscriptionId.Id);
                if (activeSubscriptionInfo == null)
                {
                    // With no entry yet for this subscription id, the request's own info object
                    // becomes the entry, so its ids and specifiers are exactly those just granted.
                    _ActiveSubscription.Add(info);
                }
                else if (activeSubscriptionInfo.IsUipRequested == false)
                {
                    // Example: an entry with ids [a,b] and specifiers [A,B] that is subscribed
                    // again for specifier C, granted id c, becomes ids [a,b,c] and specifiers
                    // [A,B,C]. A paused entry skips this step, and the info built for the request
                    // is simply dropped.
                    activeSubscriptionInfo.MonitoredItemIds.AddRange(info.MonitoredItemIds);
                    activeSubscriptionInfo.MonitoredItemSpecifiers.AddRange(info.MonitoredItemSpecifiers);
                }
                // Removed only after the merge, so the pending map holds each request from
                // BeginSubscribe until its End call has recorded it.
                _SubscriptionIdMap.Remove(operation);
            }

            _Log.Info("UiDmsHandler (-) EndSubscribe");
            // Returns operation.Result rather than the local copy, so an operation with an
            // exception returns whatever ManualAsyncOperation reports as its Result.
            return operation.Result;
        }

        /// <summary>
        /// Sends the unsubscribe and, at the same time, drops the named items from the local record
        /// of active subscriptions. It does not wait for the host's reply. Paused entries are
        /// skipped, so their items survive for OnUipActivated to restore.
        /// </summary>
        public IAsyncResult BeginUnsubscribe(string instanceId, SubscriptionId subscriptionId, uDTMList<MonitoredItemId> monitoredItemIds, AsyncCallback callback, Object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginUnsubscribe");
            string subscripId = DataContractSerializer<SubscriptionId>.Serialize(subscriptionId, null);
            string monitorItemIds = DataContractSerializer<uDTMList<MonitoredItemId>>.Serialize(monitoredItemIds, null);
            string invokeId = Guid.NewGuid().ToString();
            var operation = new ManualAsyncOperation<uDTMList<UnsubscribeResult>>((result, cancelToken) =>
            {
                _DtmUIConnector.Unsubscribe(instanceId, invokeId, subscripId, monitorItemIds);
            }, callback, asyncState, _Log);

            // The local record is updated right after the request is sent, not when the reply
            // comes, so an error reply still leaves the items removed locally.
            _InvokeIdMap.Add(invokeId, operation);
            operation.Execute();

            // ToList takes a snapshot, because _ActiveSubscription may be changed in the loop
            // below.
            var items = _ActiveSubscription.ToList().Where(s => s.SubscriptionId == subscriptionId);
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item != null && !item.IsUipRequested)
                    {
                        // Only entries holding at least one of the requested ids are changed.
                        // Contains uses the equality of the id type.
                        if (item.MonitoredItemIds.Any(s => monitoredItemIds.Contains(s)))
                        {
                            // Finds the first entry whose SubscriptionId compares equal to item's.
                            // This is item itself when the list holds one entry per subscription,
                            // which is what EndSubscribe's folding keeps.
                            var info = _ActiveSubscription.Find(a => a.SubscriptionId == item.SubscriptionId);
                            if (info != null && info.MonitoredItemIds != null)
                            {
                                // Ids and specifiers are stored in parallel and at the same index,
                                // so each id's specifier is removed at the id's position. This
                                // must happen before the id itself is removed. Example: ids
                                // [a,b,c] and unsubscribing b gives index 1, which leaves ids
                                // [a,c] with their specifiers still aligned. An id this entry does not
                                // hold is skipped.
                                foreach (var id in monitoredItemIds)
                                {
                                    var index = info.MonitoredItemIds.IndexOf(id);
                                    if (index < 0)
                                        continue;
                                    // Remove deletes the first equal id, the same one IndexOf
                                    // returned, so both lists shrink at the same position.
                                    info.MonitoredItemIds.Remove(id);
                                    info.MonitoredItemSpecifiers.RemoveAt(index);
                                }
                            }
                            // An entry with no items left is dropped, so a later Subscribe adds a
                            // new entry instead of extending an empty one.
                            if (info.MonitoredItemIds.Count == 0)
                            {
                                _ActiveSubscription.Remove(info);
                            }
                        }
                    }
                }
            }
            _Log.Info("UiDmsHandler (-) BeginUnsubscribe");
            return operation;
        }

        public uDTMList<UnsubscribeResult> EndUnsubscribe(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndUnsubscribe");

            // Completed by the UnsubscribeResult branch of InvokeFdiResponse. In OnUipActivated,
            // this is called from the callback that BeginUnsubscribe runs on completion.
            ManualAsyncOperation<uDTMList<UnsubscribeResult>> operation = asyncResult as ManualAsyncOperation<uDTMList<UnsubscribeResult>>;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndUnsubscribe: asyncOperation is null");
                return null;
            }
            operation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndUnsubscribe");
            return operation.Result;
        }

        /// <summary>
        /// The edit context and read list are serialized, while returnInnerErrorInfo and maxAge go
        /// to the connector as plain values.
        /// </summary>
        public IAsyncResult BeginRead(string instanceId, EditContextReference editContextReference, uDTMList<ReadSpecifier> attributesToRead, bool returnInnerErrorInfo, uint maxAge, AsyncCallback callback, Object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginRead");

            string strEditContextRef = DataContractSerializer<EditContextReference>.Serialize(editContextReference, null);
            string strReadRequest = DataContractSerializer<uDTMList<ReadSpecifier>>.Serialize(attributesToRead, null);
            string invokeId = Guid.NewGuid().ToString();
            // Completed only by a reply whose ResponseData is a uDTMList<ReadResult>. A reply with
            // other data falls through to the fallback branch of InvokeFdiResponse.
            ManualAsyncOperation<uDTMList<ReadResult>> operation = new ManualAsyncOperation<uDTMList<ReadResult>>((result, cancelToken) =>
            {
                _DtmUIConnector.Read(instanceId, invokeId, strEditContextRef, strReadRequest, returnInnerErrorInfo, maxAge);
            }, callback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, operation);
            operation.Execute();

            _Log.Info("UiDmsHandler (-) BeginRead");
            return operation;
        }

        public uDTMList<ReadResult> EndRead(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndRead");

            ManualAsyncOperation<uDTMList<ReadResult>> operation = asyncResult as ManualAsyncOperation<uDTMList<ReadResult>>;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndRead: asyncOperation is null");
                return null;
            }
            operation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndRead");
            return operation.Result;
        }

        /// <summary>
        /// Same pattern as BeginRead, without maxAge. The reply must carry a
        /// uDTMList&lt;WriteResult&gt; to reach the typed branch.
        /// </summary>
        public IAsyncResult BeginWrite(string instanceId, EditContextReference editContextReference, uDTMList<WriteSpecifier> variablesToWrite, bool returnInnerErrorInfo, AsyncCallback callback, Object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginWrite");
            string strEditContextRef = DataContractSerializer<EditContextReference>.Serialize(editContextReference, null);
            string strWriteRequest = DataContractSerializer<uDTMList<WriteSpecifier>>.Serialize(variablesToWrite, null);
            string invokeId = Guid.NewGuid().ToString();
            ManualAsyncOperation<uDTMList<WriteResult>> operation = new ManualAsyncOperation<uDTMList<WriteResult>>((result, cancelToken) =>
            {
                _DtmUIConnector.Write(instanceId, invokeId, strEditContextRef, strWriteRequest, returnInnerErrorInfo);
            }, callback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, operation);
            operation.Execute();

            _Log.Info("UiDmsHandler (-) BeginWrite");
            return operation;
        }
        public uDTMList<WriteResult> EndWrite(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndWrite");

            ManualAsyncOperation<uDTMList<WriteResult>> operation = asyncResult as ManualAsyncOperation<uDTMList<WriteResult>>;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndWrite: asyncOperation is null");
                return null;
            }
            operation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndWrite");
            return operation.Result;
        }

        /// <summary>
        /// Lock operations are non-generic, so InvokeFdiResponse completes them through the error
        /// branch or the final fallback branch, and the End methods have nothing to return.
        /// </summary>
        public IAsyncResult BeginExitLock(string instanceId, NodeSpecifier node, AsyncCallback callback, Object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginExitLock");

            string nodeSpec = DataContractSerializer<NodeSpecifier>.Serialize(node, null);
            string invokeId = Guid.NewGuid().ToString();
            ManualAsyncOperation operation = new ManualAsyncOperation((result, cancelToken) =>
            {
                _DtmUIConnector.ExitLock(instanceId, invokeId, nodeSpec);
            }, callback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, operation);
            operation.Execute();

            _Log.Info("UiDmsHandler (-) BeginExitLock");
            return operation;
        }

        public void EndExitLock(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndExitLock");

            ManualAsyncOperation operation = asyncResult as ManualAsyncOperation;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndExitLock: asyncOperation is null");
                return;
            }
            operation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndExitLock");
        }

        /// <summary>
        /// The node is serialized, but context is passed to the connector unchanged.
        /// </summary>
        public IAsyncResult BeginInitLock(string instanceId, NodeSpecifier node, string context, AsyncCallback callback, Object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginInitLock");

            string nodeSpec = DataContractSerializer<NodeSpecifier>.Serialize(node, null);
            string invokeId = Guid.NewGuid().ToString();
            ManualAsyncOperation operation = new ManualAsyncOperation((result, cancelToken) =>
            {
                _DtmUIConnector.InitLock(instanceId, invokeId, nodeSpec, context);
            }, callback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, operation);
            operation.Execute();

            _Log.Info("UiDmsHandler (-) BeginInitLock");
            return operation;
        }

        public void EndInitLock(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndInitLock");

            ManualAsyncOperation operation = asyncResult as ManualAsyncOperation;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndInitLock: AsyncOperation is null");
                return;
            }
            operation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndInitLock");
        }

        /// <summary>
        /// Nothing is serialized here. invalidateCache and instanceId go to the connector as they
        /// are.
        /// </summary>
        public IAsyncResult BeginExitDirectAccess(string instanceId, bool invalidateCache, AsyncCallback callback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginExitDirectAccess");

            string invokeId = Guid.NewGuid().ToString();
            ManualAsyncOperation operation = new ManualAsyncOperation((result, cancelToken) =>
            {
                _DtmUIConnector.ExitDirectAccess(instanceId, invokeId, invalidateCache);
            }, callback, asyncState, _Log);
            _InvokeIdMap.Add(invokeId, operation);
            operation.Execute();

            _Log.Info("UiDmsHandler (-) BeginExitDirectAccess");
            return operation;
        }

        public void EndExitDirectAccess(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndExitDirectAccess");

            ManualAsyncOperation operation = asyncResult as ManualAsyncOperation;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndExitDirectAccess: AsyncOperation is null");
                return;
            }
            operation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndExitDirectAccess");
        }

        /// <summary>
        /// Like BeginExitDirectAccess, this creates a non-generic operation that completes only
        /// through the error or fallback branch of InvokeFdiResponse.
        /// </summary>
        public IAsyncResult BeginInitDirectAccess(string instanceId, string context, AsyncCallback callback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginInitDirectAccess");

            string invokeId = Guid.NewGuid().ToString();
            ManualAsyncOperation operation = new ManualAsyncOperation((result, cancelToken) =>
            {
                _DtmUIConnector.InitDirectAccess(instanceId, invokeId, context);
            }, callback, asyncState, _Log);
            _InvokeIdMap.Add(invokeId, operation);
            operation.Execute();

            _Log.Info("UiDmsHandler (-) BeginInitDirectAccess");
            return operation;
        }

        public void EndInitDirectAccess(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndInitDirectAccess");

            ManualAsyncOperation operation = asyncResult as ManualAsyncOperation;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndInitDirectAccess: AsyncOperation is null");
                return;
            }
            operation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndInitDirectAccess");
        }

        /// <summary>
        /// sendData is passed unchanged. The reply is matched by ResponseType Transfer rather than
        /// by the type of its data, and the data becomes the result string.
        /// </summary>
        public IAsyncResult BeginTransfer(string instanceId, string sendData, AsyncCallback callback, Object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginExitDirectAccess");

            string invokeId = Guid.NewGuid().ToString();
            ManualAsyncOperation<String> operation = new ManualAsyncOperation<String>((result, cancelToken) =>
            {
                _DtmUIConnector.Transfer(instanceId, invokeId, sendData);
            }, callback, asyncState, _Log);
            _InvokeIdMap.Add(invokeId, operation);
            operation.Execute();

            _Log.Info("UiDmsHandler (-) BeginExitDirectAccess");
            return operation;
        }

        public string EndTransfer(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndTransfer");

            ManualAsyncOperation<string> operation = asyncResult as ManualAsyncOperation<string>;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndTransfer: asyncOperation is null");
                return null;
            }
            // Blocks until the Transfer reply or an error arrives, then returns the text that
            // InvokeFdiResponse built from the reply data.
            operation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndTransfer");
            return operation.Result;
        }

        public IAsyncResult BeginCreateEditContext(String instanceId, EditContextReference editContextReference, AsyncCallback asyncCallback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginCreateEditContext");

            // Create, Close and Commit all send the edit context reference in serialized form.
            // Create and Close share the EditContextReference result type.
            string invokeId = Guid.NewGuid().ToString();
            string strEditContextRef = DataContractSerializer<EditContextReference>.Serialize(editContextReference, null);
            ManualAsyncOperation<EditContextReference> operation = new ManualAsyncOperation<EditContextReference>((result, cancelToken) =>
            {
                _DtmUIConnector.CreateEditContext(instanceId, invokeId, strEditContextRef);
            }, asyncCallback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, operation);
            operation.Execute();

            _Log.Info("UiDmsHandler (-) BeginCreateEditContext");
            return operation;
        }

        public EditContextReference EndCreateEditContext(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndCreateEditContext");

            ManualAsyncOperation<EditContextReference> operation = asyncResult as ManualAsyncOperation<EditContextReference>;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndCreateEditContext: asyncOperation is null");
                return null;
            }
            operation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndCreateEditContext");
            return operation.Result;
        }

        public IAsyncResult BeginCloseEditContext(String instanceId, EditContextReference editContextReference, AsyncCallback asyncCallback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginCloseEditContext");

            string invokeId = Guid.NewGuid().ToString();
            string strEditContextRef = DataContractSerializer<EditContextReference>.Serialize(editContextReference, null);
            // Typed as EditContextReference, so a reply carrying an edit context completes this
            // operation through the same branch that CreateEditContext uses.
            ManualAsyncOperation<EditContextReference> operation = new ManualAsyncOperation<EditContextReference>((result, cancelToken) =>
            {
                _DtmUIConnector.CloseEditContext(instanceId, invokeId, strEditContextRef);
            }, asyncCallback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, operation);
            operation.Execute();

            _Log.Info("UiDmsHandler (-) BeginCloseEditContext");
            return operation;
        }

        public void EndCloseEditContext(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndCloseEditContext");

            // Casts to the same generic type that BeginCloseEditContext created. Any returned
            // reference is not passed to the caller.
            ManualAsyncOperation<EditContextReference> operation = asyncResult as ManualAsyncOperation<EditContextReference>;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndCloseEditContext: asyncOperation is null");
                return;
            }
            operation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndCloseEditContext");
        }

        public IAsyncResult BeginCommitEditContext(String instanceId, EditContextReference editContextReference, Boolean applyChanges, AsyncCallback asyncCallback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginCommitEditContext");

            string invokeId = Guid.NewGuid().ToString();
            string strEditContextRef = DataContractSerializer<EditContextReference>.Serialize(editContextReference, null);
            // Completed by the CommitResult branch. applyChanges goes to the connector as it is.
            ManualAsyncOperation<CommitResult> operation = new ManualAsyncOperation<CommitResult>((result, cancelToken) =>
            {
                _DtmUIConnector.CommitEditContext(instanceId, invokeId, strEditContextRef, applyChanges);
            }, asyncCallback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, operation);
            operation.Execute();

            _Log.Info("UiDmsHandler (-) BeginCommitEditContext");
            return operation;
        }

        public CommitResult EndCommitEditContext(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndCommitEditContext");

            ManualAsyncOperation<CommitResult> operation = asyncResult as ManualAsyncOperation<CommitResult>;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndCommitEditContext: asyncOperation is null");
                return null;
            }
            operation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndCommitEditContext");
            return operation.Result;
        }

        public IAsyncResult BeginInvokeAction(String instanceId, EditContextReference editContextReference, Guid invokeActionId, NodeSpecifier node,
            AsyncCallback asyncCallback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginInvokeAction");

            string invokeId = Guid.NewGuid().ToString();
            string strEditContextRef = DataContractSerializer<EditContextReference>.Serialize(editContextReference, null);
            string nodeSpecifier = DataContractSerializer<NodeSpecifier>.Serialize(node, null);

            // Completed only by a reply whose data is a DataValue. invokeActionId is passed
            // through as a Guid and is separate from the GUID invoke id used for matching.
            ManualAsyncOperation<DataValue> operation = new ManualAsyncOperation<DataValue>((result, cancelToken) =>
            {
                // invokeId comes before instanceId in this connector call, unlike the other calls.
                _DtmUIConnector.InvokeAction(invokeId, instanceId, strEditContextRef, invokeActionId, nodeSpecifier);
            }, asyncCallback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, operation);
            operation.Execute();

            _Log.Info("UiDmsHandler (-) BeginInvokeAction");
            return operation;
        }

        public DataValue EndInvokeAction(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndInvokeAction");

            ManualAsyncOperation<DataValue> operation = asyncResult as ManualAsyncOperation<DataValue>;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndInvokeAction: asyncOperation is null");
                return null;
            }
            operation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndInvokeAction");
            return operation.Result;
        }

        public IAsyncResult BeginSendActionResponse(string instanceId, Guid transactionId, ActionResponseInfo response, AsyncCallback asyncCallback, Object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginSendActionResponse");

            string invokeId = Guid.NewGuid().ToString();
            // Only the response is serialized. transactionId goes to the connector as a Guid,
            // while invokeId is the handler's own matching key.
            string strData = DataContractSerializer<ActionResponseInfo>.Serialize(response, null);
            ManualAsyncOperation operation = new ManualAsyncOperation((result, cancelToken) =>
            {
                _DtmUIConnector.SendActionResponse(instanceId, invokeId, transactionId, strData);
            }, asyncCallback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, operation);
            operation.Execute();

            _Log.Info("UiDmsHandler (-) BeginSendActionResponse");
            return operation;
        }

        public void EndSendActionResponse(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndSendActionResponse");

            ManualAsyncOperation operation = asyncResult as ManualAsyncOperation;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndSendActionResponse: asyncOperation is null");
                return;
            }
            operation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndSendActionResponse");
        }

        public IAsyncResult BeginGetUipPackageStream(string instanceId, Guid uuid, string packageId, string packagePath, AsyncCallback asyncCallback, Object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginGetUipPackageStream");

            string invokeId = Guid.NewGuid().ToString();
            // No instanceId is given to the connector for this request. uuid, packageId and
            // packagePath are passed as they are.
            ManualAsyncOperation<UipDownloadResult> operation = new ManualAsyncOperation<UipDownloadResult>((result, cancelToken) =>
            {
                _DtmUIConnector.GetUipPackageStream(invokeId, uuid, packageId, packagePath);
            }, asyncCallback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, operation);
            operation.Execute();

            _Log.Info("UiDmsHandler (-) BeginGetUipPackageStream");
            return operation;
        }

        public UipDownloadResult EndGetUipPackageStream(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndGetUipPackageStream");

            ManualAsyncOperation<UipDownloadResult> operation = asyncResult as ManualAsyncOperation<UipDownloadResult>;
            if (operation == null)
            {
                _Log.Error("UiDmsHandler :: EndGetUipPackageStream: asyncOperation is null");
                return null;
            }
            // Blocks until InvokeFdiResponse has deserialized the package reply or an error
            // arrives.
            operation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndGetUipPackageStream");
            return operation.Result;
        }

        #endregion

        /// <summary>
        /// Shows a message box through the host and maps the button the user picked back to a WPF
        /// result. If the connector lacks the dialog interface, or the host returns empty text, the
        /// result is treated as Cancel. Text that is not a ResultMessage name makes Enum.Parse
        /// throw.
        /// </summary>
        public System.Windows.MessageBoxResult ShowUserDialog(string title, string messageBoxText, MessageBoxImage icon, MessageBoxButton buttons)
        {
            // The message has one text line and always defaults to the first button. The WPF
            // button set and icon are converted to the host's message types before serializing.
            string dialogMessage = uDTM.DataTypes.Serializer<FDTUserMessage>.Serialize(new FDTUserMessage
            {
                Title = title,
                TextLine = new List<TextLine> { new TextLine { String = messageBoxText } },
                MessageButtons = Extensions.ConvertToFdtMessageButtons(buttons),
                MessageType = Extensions.ConvertToFdtMessageType(icon),
                MessageDefault = MessageDefault.BUTTON1
            }, null, null);

            // Unlike the request methods, this call returns the user's answer directly, with no
            // invoke id and no pending operation.
            var result = DtmUIConnector is IUDtmUIConnector ? ((IUDtmUIConnector)DtmUIConnector).ShowUserDialog(dialogMessage) : string.Empty;
            object resultMessage = string.IsNullOrEmpty(result) ? null : Enum.Parse(typeof(ResultMessage), result);
            if (resultMessage == null)
                resultMessage = ResultMessage.CANCEL_PRESSED;
            // The parsed ResultMessage is converted back to a WPF MessageBoxResult, so callers
            // never see the host's own result values.
            return Extensions.ConvertToWinMsgBoxResult((ResultMessage)resultMessage);
        }

        #region IDisposable Members
        public void Dispose()
        {
            // The only caller of Dispose(bool). A second call finds the map already empty and does
            // nothing.
            Dispose(true);
        }

        /// <summary>
        /// Fails every pending request with an error reply. This releases any thread blocked in an
        /// End method and runs the callbacks. ToList is needed because each reply removes its own
        /// entry from the map.
        /// </summary>
        private void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_InvokeIdMap != null)
                {
                    foreach (var item in _InvokeIdMap.ToList())
                    {
                        // Each generated reply has IsErrorResponse set, so InvokeFdiResponse takes
                        // its error branch, removes the id and calls SetException. After this,
                        // replies that arrive late find no entry and are dropped.
                        InvokeFdiResponse(new FdiResponse { InvokeId = item.Key, IsErrorResponse = true });
                    }
                }
            }

        }
        #endregion IDisposable Members

        /// <summary>
        /// Passes a built-in action request from the host to the screen. If nobody has subscribed,
        /// the request is logged and dropped.
        /// </summary>
        public void InvokeActionRequest(BuiltinArgs builtinArgs)
        {
            if (_OnHandleActionRequest == null)
            {
                _Log.Error("DeviceUiHost::InvokeActionRequest : _OnHandleActionRequest is NULL.");
                return;
            }
            // Raised on the caller's thread with this handler as sender. Every subscribed handler
            // receives the same BuiltinArgs object.
            _OnHandleActionRequest(this, builtinArgs);
        }

        /// <summary>
        /// Forwards subscription data changes to the screen. If no handler is attached, the changes
        /// are logged and dropped.
        /// </summary>
        public void InvokeDataChangeCallback(SubscriptionId subscriptionId, uDTMList<ChangeNotificationData> values)
        {
            if (_OnDataChangeCallback == null)
            {
                _Log.Error("DeviceUiHost::InvokeDataChangeCallback : _OnDataChangeCallback is NULL.");
                return;
            }
            // The subscription id and values are passed on unchanged. Nothing here checks the
            // subscription id against _ActiveSubscription.
            _OnDataChangeCallback(subscriptionId, values);
        }

        /// <summary>
        /// When a plug-in screen opens, every active subscription is flagged as paused and
        /// unsubscribed on the host, but it is kept locally. When the screen closes, only the
        /// subscriptions recorded under selectedMenu are subscribed again from their saved
        /// specifiers.
        /// </summary>
        public void OnUipActivated(string instanceId, string selectedMenu, bool isActivated)
        {
            if (isActivated)
            {
                // Works on a snapshot, so later changes to _ActiveSubscription during the loop
                // cannot disturb the enumeration.
                foreach (var subscriptionInfo in _ActiveSubscription.ToList())
                {
                    if (subscriptionInfo != null)
                    {
                        // Looks the entry up by reference, so only an entry still in the live list
                        // is paused. Entries that are already paused are flagged and unsubscribed
                        // again, since the flag is not checked here.
                        var activeSubscriptionInfo = _ActiveSubscription.Find(s => s == subscriptionInfo);
                        if (activeSubscriptionInfo != null)
                        {
                            // The flag is set before BeginUnsubscribe runs. That way
                            // BeginUnsubscribe skips this entry and does not strip its saved items
                            // or remove it.
                            activeSubscriptionInfo.IsUipRequested = true;
                            // The entry's own id list is passed, and BeginUnsubscribe serializes
                            // it before it looks at the local record. The callback only ends the
                            // operation, with a null async state.
                            BeginUnsubscribe(instanceId, subscriptionInfo.SubscriptionId, subscriptionInfo.MonitoredItemIds, (asyncResult) =>
                            {
                                this.EndUnsubscribe(asyncResult);
                            }, null);
                        }
                    }
                }

            }
            else if (isActivated == false)
            {
                // Takes a snapshot of the entries for this menu only. Entries recorded under other
                // menus stay paused and keep their saved items.
                foreach (var subscriptionInfo in _ActiveSubscription.Where(s => s.Menu == selectedMenu).ToList())
                {
                    if (subscriptionInfo != null)
                    {
                        var activeSubscriptionInfo = _ActiveSubscription.Find(s => s == subscriptionInfo);
                        if (activeSubscriptionInfo != null)
                        {
                            // The callback runs after EndSubscribe, which skips merging into a
                            // paused entry. It then overwrites this entry's ids with the newly
                            // granted ones and clears IsUipRequested, so the entry is no longer
                            // marked as paused.
                            BeginSubscribe(instanceId, subscriptionInfo.SubscriptionId, subscriptionInfo.MonitoredItemSpecifiers, true, (asyncResult) =>
                            {
                                // This EndSubscribe usually finds the existing paused entry and
                                // drops the request's info, so the entry keeps its original Menu
                                // even though BeginSubscribe tagged the request with ActiveMenu.
                                var subscriptions = EndSubscribe(asyncResult);
                                // A null result, from an error or an empty reply, leaves the old
                                // ids in place. The flag below is still cleared, so the entry is
                                // unpaused either way.
                                if (subscriptions != null)
                                {
                                    // Only the ids are replaced; the specifiers stay as saved. The
                                    // lists stay aligned when the host grants one id per
                                    // specifier, in order.
                                    subscriptionInfo.MonitoredItemIds = new uDTMList<MonitoredItemId>();
                                    subscriptionInfo.MonitoredItemIds.AddRange(subscriptions.Select(S => S.MonitoredItemId));
                                }
                                subscriptionInfo.IsUipRequested = false;
                            }, null);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Completes the pending operation that matches the reply's invoke id. A branch is taken
        /// only when both the operation's result type and the reply's data type or response type
        /// match. Each branch removes the id before it completes the operation, so anything run on
        /// completion sees the map without it.
        /// </summary>
        public void InvokeFdiResponse(FdiResponse response)
        {
            // A null reply is logged and ignored, which leaves every pending operation untouched.
            if (response == null)
            {
                _Log.Error("UiDmsHandler :: OnFdiResponse: response is null");
                return;
            }

            IAsyncResult asyncResult = null;
            // Replies whose invoke id is not pending are dropped silently. That covers late
            // replies after a cancel, after Dispose, or after an earlier reply already completed
            // the operation.
            if (!_InvokeIdMap.TryGetValue(response.InvokeId, out asyncResult))
            {
                return;
            }

            // Checked before any typed branch, so an error reply fails every operation kind,
            // generic or not, instead of being matched by result type. This assumes the generic
            // operations derive from ManualAsyncOperation; the final fallback branch relies on the
            // same thing.
            if (asyncResult is ManualAsyncOperation && response.IsErrorResponse)
            {
                var operation = asyncResult as ManualAsyncOperation;
                // Called both for real error replies from the host and for the error replies that
                // Dispose generates.
                _InvokeIdMap.Remove(response.InvokeId);
                operation.SetException(response.ToException());
            }
            else if (asyncResult is ManualAsyncOperation<uDTMList<BrowseResult>> && response.ResponseData is uDTMList<BrowseResult>)
            {
                // Browse reply. A reply for this id whose data is not a BrowseResult list
                // continues down the chain and ends in the fallback branch.
                var operation = asyncResult as ManualAsyncOperation<uDTMList<BrowseResult>>;
                var result = response.ResponseData as uDTMList<BrowseResult>;
                _InvokeIdMap.Remove(response.InvokeId);
                operation.SetComplete(result);
            }
            else if (asyncResult is ManualAsyncOperation<uDTMList<ReadResult>> && response.ResponseData is uDTMList<ReadResult>)
            {
                // Read reply for an operation from BeginRead. The same type check on both sides
                // keeps read results from completing a write.
                var operation = asyncResult as ManualAsyncOperation<uDTMList<ReadResult>>;
                var result = response.ResponseData as uDTMList<ReadResult>;
                _InvokeIdMap.Remove(response.InvokeId);
                operation.SetComplete(result);
            }
            else if (asyncResult is ManualAsyncOperation<uDTMList<WriteResult>> && response.ResponseData is uDTMList<WriteResult>)
            {
                // Write reply for an operation from BeginWrite, matched on both the operation type
                // and the data type.
                var operation = asyncResult as ManualAsyncOperation<uDTMList<WriteResult>>;
                var result = response.ResponseData as uDTMList<WriteResult>;

                _InvokeIdMap.Remove(response.InvokeId);
                operation.SetComplete(result);
            }
            else if (asyncResult is ManualAsyncOperation<SubscriptionData> && response.ResponseData is SubscriptionData)
            {
                // CreateSubscription reply. The returned SubscriptionData is handed to
                // EndCreateSubscription unchanged.
                var operation = asyncResult as ManualAsyncOperation<SubscriptionData>;
                var result = response.ResponseData as SubscriptionData;
                _InvokeIdMap.Remove(response.InvokeId);
                operation.SetComplete(result);
            }

            else if (asyncResult is ManualAsyncOperation<uDTMList<SubscribeResult>> && response.ResponseData is uDTMList<SubscribeResult>)
            {
                // Subscribe reply, for both BeginSubscribe called directly and the resubscribe
                // from OnUipActivated. The bookkeeping happens later in EndSubscribe.
                var operation = asyncResult as ManualAsyncOperation<uDTMList<SubscribeResult>>;
                var result = response.ResponseData as uDTMList<SubscribeResult>;
                _InvokeIdMap.Remove(response.InvokeId);
                operation.SetComplete(result);
            }
            else if (asyncResult is ManualAsyncOperation<uDTMList<UnsubscribeResult>> && response.ResponseData is uDTMList<UnsubscribeResult>)
            {
                // Unsubscribe reply. The local record was already changed in BeginUnsubscribe, so
                // nothing more is updated here.
                var operation = asyncResult as ManualAsyncOperation<uDTMList<UnsubscribeResult>>;
                var result = response.ResponseData as uDTMList<UnsubscribeResult>;
                _InvokeIdMap.Remove(response.InvokeId);
                operation.SetComplete(result);
            }
            else if (asyncResult is ManualAsyncOperation<String> && response.ResponseType == FdiResponseTypes.Transfer)
            {
                // Matched by ResponseType, not data type. The result is ResponseData.ToString(),
                // which throws if ResponseData is null.
                var operation = asyncResult as ManualAsyncOperation<String>;
                _InvokeIdMap.Remove(response.InvokeId);
                operation.SetComplete(response.ResponseData.ToString());
            }
            else if (asyncResult is ManualAsyncOperation<EditContextReference> && response.ResponseData is EditContextReference)
            {
                // Serves both CreateEditContext and CloseEditContext, since both operations share
                // this result type.
                var operation = asyncResult as ManualAsyncOperation<EditContextReference>;
                var result = response.ResponseData as EditContextReference;
                _InvokeIdMap.Remove(response.InvokeId);
                operation.SetComplete(result);
            }
            else if (asyncResult is ManualAsyncOperation<CommitResult> && response.ResponseData is CommitResult)
            {
                // Commit reply. It is completed with the CommitResult the host sent.
                var operation = asyncResult as ManualAsyncOperation<CommitResult>;
                var result = response.ResponseData as CommitResult;
                _InvokeIdMap.Remove(response.InvokeId);
                operation.SetComplete(result);
            }
            else if (asyncResult is ManualAsyncOperation<DataValue> && response.ResponseData is DataValue)
            {
                // InvokeAction reply. It is completed with the DataValue the host returned.
                var operation = asyncResult as ManualAsyncOperation<DataValue>;
                var result = response.ResponseData as DataValue;
                _InvokeIdMap.Remove(response.InvokeId);
                operation.SetComplete(result);
            }
            else if (asyncResult is ManualAsyncOperation<UipDownloadResult> && response.ResponseType == FdiResponseTypes.GetUipPackageStream)
            {
                // Matched by ResponseType. ResponseData is read as serialized text and turned into
                // a UipDownloadResult. Deserialization happens before the id is removed, so if it
                // throws, the operation stays pending.
                var operation = asyncResult as ManualAsyncOperation<UipDownloadResult>;
                // These known types let the serializer rebuild the stream and style members nested
                // inside the download result.
                List<Type> knownTypes = new List<Type>() { typeof(UipDownloadResult), typeof(System.IO.MemoryStream), typeof(UipStyle) };
                var result = DataContractSerializer<UipDownloadResult>.Deserialize(response.ResponseData.ToString(), knownTypes);
                _InvokeIdMap.Remove(response.InvokeId);
                operation.SetComplete(result);
            }
            else if (asyncResult is ManualAsyncOperation)
            {
                // Completes the non-generic operations: delete subscription, locks, direct access
                // and action responses. Through the derivation that the error branch already
                // relies on, it also completes any generic operation whose reply data did not
                // match its type, and that operation ends with no result.
                var operation = asyncResult as ManualAsyncOperation;
                _InvokeIdMap.Remove(response.InvokeId);
                operation.SetComplete();
            }
        }
    }
}
