/*
 * Tests drive UiDmsHandler through its Begin/End request pairs against the connected DTM that the
 * ConnectedDtmTests base provides, and check both what each End call returns and what _Dtm.Device
 * then holds. Most requests are begun and ended at once with no callback, so the End call waits
 * for the DTM's answer. Subscription tests collect change notifications from DataChangeCallback
 * into a BlockingCollection and wait on it with timeouts: 5000 ms where a change must arrive and
 * 500 ms where none may. Later tests toggle OnUipActivated to check that subscriptions pause while
 * a UIP runs. Others answer a pending request by its invoke id, and check error responses,
 * cancellation and disposal of the model.
 */
using System;
using System.Linq;
using DTMFSx400HART.Ui.ViewModel;
using Jigfdt.fdt100;
using uDTM.Core2;
using uDTM.DataTypes;
using uDTMBase.Dtm;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFdiDtm.DataContracts;
using uFdiDtm.DataContracts.ActionManagement;
using Xunit;

namespace DTMFSx400HART.Ui.Tests
{
    /// <summary>The device access bridge: UiDmsHandler's requests answered by the stand-in DTM.</summary>
    public class UiDmsHandlerTests : ConnectedDtmTests
    {
        /// <summary>
        /// Subscribes one monitored item per node path, in argument order, and waits for the result
        /// list; tests read the results by the position of their path, so items[0] belongs to the
        /// first path given.
        /// </summary>
        private uDTMList<SubscribeResult> Subscribe(SubscriptionId id, params string[] nodePaths)
        {
            var items = List(nodePaths.Select(p => new MonitoredItemSpecifier { NodePath = p }).ToArray());
            // No callback or state is passed, so EndSubscribe is called straight away and returns
            // once the request has completed.
            return _Handler.EndSubscribe(_Handler.BeginSubscribe(_InstanceId, id, items, false, null, null));
        }

        [Fact]
        public void WriteAndReadGoThroughTheDtmToTheDevice()
        {
            // The value is written as the text "3.5", and the asserts expect the device to hold
            // the number 3.5, so the write must convert the text to the parameter's numeric type.
            var write = List(new WriteSpecifier { NodePath = "/ParameterSet/damping", Value = new DataValue("3.5") });
            var written = _Handler.EndWrite(_Handler.BeginWrite(_InstanceId, EditContextReference.OnlineParameters, write, false, null, null));

            // The read goes through the same online context right after the write and must return
            // the value that was just written.
            var read = _Handler.EndRead(_Handler.BeginRead(_InstanceId, EditContextReference.OnlineParameters, List(new ReadSpecifier { NodePath = "/ParameterSet/damping" }), false, 0, null, null));

            Assert.True(written.Single().Succeeded);
            Assert.Equal(3.5, _Dtm.Device.DeviceValues["/ParameterSet/damping"]);
            Assert.Equal(3.5, read.Single().Value.Value);
        }

        [Fact]
        public void AnEditContextKeepsWritesUntilCommittedAndDropsThemWhenReverted()
        {
            // Writes into this edit context must not reach the device until the context is
            // committed with true.
            var editContext = _Handler.EndCreateEditContext(_Handler.BeginCreateEditContext(_InstanceId, EditContextReference.OnlineParameters, null, null));
            Action<string> edit = value => _Handler.EndWrite(_Handler.BeginWrite(_InstanceId, editContext, List(new WriteSpecifier { NodePath = "/ParameterSet/tag", Value = new DataValue(value) }), false, null, null));

            edit("FT-505");
            // FT-101 is the device's tag before any commit, which shows the edit was kept in the
            // context.
            Assert.Equal("FT-101", _Dtm.Device.DeviceValues["/ParameterSet/tag"]);
            // Committing with true applies the one pending write, so ChangedNodes is 1. The
            // context stays open and can take the next edit.
            var committed = _Handler.EndCommitEditContext(_Handler.BeginCommitEditContext(_InstanceId, editContext, true, null, null));
            edit("FT-606");
            // Committing with false drops the FT-606 edit, so ChangedNodes is 0 and the device
            // keeps FT-505.
            var reverted = _Handler.EndCommitEditContext(_Handler.BeginCommitEditContext(_InstanceId, editContext, false, null, null));
            _Handler.EndCloseEditContext(_Handler.BeginCloseEditContext(_InstanceId, editContext, null, null));

            Assert.Equal(1, committed.ChangedNodes);
            Assert.Equal(0, reverted.ChangedNodes);
            Assert.Equal("FT-505", _Dtm.Device.DeviceValues["/ParameterSet/tag"]);
        }

        [Fact]
        public void BrowseAndDirectAccessTransferAnswerFromTheDevice()
        {
            // The browse result must equal the device's node list for offline_root_menu, in the
            // same order, because Assert.Equal compares the sequences element by element.
            var nodes = _Handler.EndBrowse(_Handler.BeginBrowse(_InstanceId, EditContextReference.OfflineParameters, new NodeSpecifier("offline_root_menu", false), null, null));
            _Handler.EndInitDirectAccess(_Handler.BeginInitDirectAccess(_InstanceId, "test", null, null));
            // Within direct access, the transfer string sets the tag, and the answer returned is
            // the new value.
            string answer = _Handler.EndTransfer(_Handler.BeginTransfer(_InstanceId, "/ParameterSet/tag=FT-202", null, null));
            _Handler.EndExitDirectAccess(_Handler.BeginExitDirectAccess(_InstanceId, false, null, null));

            Assert.Equal(_Dtm.Device.Menus["offline_root_menu"], nodes.Select(n => n.NodePath));
            Assert.Equal("FT-202", answer);
            Assert.Equal("FT-202", _Dtm.Device.DeviceValues["/ParameterSet/tag"]);
        }

        [Fact]
        public void AUipPackageStreamArrivesWithItsContent()
        {
            // The UIP id comes from the device's Uips table under the DiagnosticsHistoryUip key,
            // and the package id comes from the DTM's catalog item.
            Guid uip = _Dtm.Device.Uips[InMemoryDevice.DiagnosticsHistoryUip];
            string packageId = _Dtm.PackageInfo.CatalogItem.PackageId;

            var download = _Handler.EndGetUipPackageStream(_Handler.BeginGetUipPackageStream(_InstanceId, uip, packageId, _Dtm.DtmInfo.AppDataPath, null, null));

            Assert.Equal(packageId, download.PackageId);
            // The stream must be a MemoryStream, or the cast throws, and its bytes must equal the
            // device's package for that UIP.
            Assert.Equal(_Dtm.Device.UipPackages[uip], ((System.IO.MemoryStream)download.PackageStream).ToArray());
        }

        [Fact]
        public void SubscribedDataChangesReachTheEventUntilUnsubscribed()
        {
            // TryTake with a timeout lets the test wait for notifications that arrive after the
            // write has returned.
            var changes = new System.Collections.Concurrent.BlockingCollection<ChangeNotificationData>();
            // One callback can carry several values, and each of them is queued.
            _Handler.DataChangeCallback += (id, values) => values.ForEach(changes.Add);
            var subscription = _Handler.EndCreateSubscription(_Handler.BeginCreateSubscription(_InstanceId, EditContextReference.OnlineParameters, 500, null, null));
            // Both tag and PV are subscribed but only the tag is written, so the first change must
            // be for items[0].
            var items = Subscribe(subscription.SubscriptionId, "/ParameterSet/tag", "/ParameterSet/PV");
            var write = List(new WriteSpecifier { NodePath = "/ParameterSet/tag", Value = new DataValue("FT-303") });

            _Handler.EndWrite(_Handler.BeginWrite(_InstanceId, EditContextReference.OnlineParameters, write, false, null, null));
            ChangeNotificationData change;
            Assert.True(changes.TryTake(out change, 5000));
            Assert.Equal(items[0].MonitoredItemId, change.MonitoredItemId);
            Assert.Equal("FT-303", change.Value.Value);

            // Only the tag's item is unsubscribed and PV stays. Rewriting the tag must then yield
            // no notification within 500 ms.
            var unsubscribed = _Handler.EndUnsubscribe(_Handler.BeginUnsubscribe(_InstanceId, subscription.SubscriptionId, List(items[0].MonitoredItemId), null, null));
            _Handler.EndWrite(_Handler.BeginWrite(_InstanceId, EditContextReference.OnlineParameters, write, false, null, null));

            Assert.True(unsubscribed.Single().Succeeded);
            Assert.False(changes.TryTake(out change, 500));
        }

        [Fact]
        public void SubscriptionsPauseWhileAUipRunsAndResumeWhenItEnds()
        {
            var changes = new System.Collections.Concurrent.BlockingCollection<ChangeNotificationData>();
            _Handler.DataChangeCallback += (id, values) => values.ForEach(changes.Add);
            // The active menu matches the menu name passed to OnUipActivated below.
            _Handler.ActiveMenu = "root_menu";
            var subscription = _Handler.EndCreateSubscription(_Handler.BeginCreateSubscription(_InstanceId, EditContextReference.OnlineParameters, 500, null, null));
            Subscribe(subscription.SubscriptionId, "/ParameterSet/tag");
            Action<string> write = value => _Handler.EndWrite(_Handler.BeginWrite(_InstanceId, EditContextReference.OnlineParameters, List(new WriteSpecifier { NodePath = "/ParameterSet/tag", Value = new DataValue(value) }), false, null, null));
            ChangeNotificationData change;

            // While the UIP is active, the write to the subscribed tag must raise no change within
            // 500 ms.
            _Handler.OnUipActivated(_InstanceId, "root_menu", true);
            write("FT-707");
            Assert.False(changes.TryTake(out change, 500));

            // After deactivation, the first change taken must carry FT-808 and not the FT-707
            // written while the subscription was paused.
            _Handler.OnUipActivated(_InstanceId, "root_menu", false);
            write("FT-808");
            Assert.True(changes.TryTake(out change, 5000));
            Assert.Equal("FT-808", change.Value.Value);
        }

        [Fact]
        public void ASubscriptionAnsweredWithinItsRequestAndEndedInItsCallbackIsPausedWhileAUipRuns()
        {
            var changes = new System.Collections.Concurrent.BlockingCollection<ChangeNotificationData>();
            _Handler.DataChangeCallback += (id, values) => values.ForEach(changes.Add);
            _Handler.ActiveMenu = "root_menu";
            var subscription = _Handler.EndCreateSubscription(_Handler.BeginCreateSubscription(_InstanceId, EditContextReference.OnlineParameters, 500, null, null));
            _Dtm.AnswersAtOnce = true;
            // With AnswersAtOnce set, the test name says the DTM answers inside BeginSubscribe,
            // and EndSubscribe runs in the completion callback. The test expects this item to be
            // paused by the UIP like one subscribed the usual way.
            _Handler.BeginSubscribe(_InstanceId, subscription.SubscriptionId, List(new MonitoredItemSpecifier { NodePath = "/ParameterSet/tag" }), false, asyncResult => _Handler.EndSubscribe(asyncResult), null);

            _Handler.OnUipActivated(_InstanceId, "root_menu", true);
            _Handler.EndWrite(_Handler.BeginWrite(_InstanceId, EditContextReference.OnlineParameters, List(new WriteSpecifier { NodePath = "/ParameterSet/tag", Value = new DataValue("FT-909") }), false, null, null));

            ChangeNotificationData change;
            Assert.False(changes.TryTake(out change, 500));
        }

        [Fact]
        public void AnItemUnsubscribedAfterAUipEndedIsNotSubscribedAgainByTheNextUip()
        {
            var changes = new System.Collections.Concurrent.BlockingCollection<ChangeNotificationData>();
            _Handler.DataChangeCallback += (id, values) => values.ForEach(changes.Add);
            _Handler.ActiveMenu = "root_menu";
            _Dtm.AnswersAtOnce = true;
            var subscription = _Handler.EndCreateSubscription(_Handler.BeginCreateSubscription(_InstanceId, EditContextReference.OnlineParameters, 500, null, null));
            Subscribe(subscription.SubscriptionId, "/ParameterSet/tag");
            Action<string> write = value => _Handler.EndWrite(_Handler.BeginWrite(_InstanceId, EditContextReference.OnlineParameters, List(new WriteSpecifier { NodePath = "/ParameterSet/tag", Value = new DataValue(value) }), false, null, null));
            // Activates and then deactivates the UIP at once, which is one complete UIP run.
            Action runUip = () => { _Handler.OnUipActivated(_InstanceId, "root_menu", true); _Handler.OnUipActivated(_InstanceId, "root_menu", false); };
            ChangeNotificationData change;

            runUip();
            write("FT-111");
            // After one UIP run the subscription has resumed, so the write reaches the event. The
            // change's MonitoredItemId is then used to unsubscribe that item.
            Assert.True(changes.TryTake(out change, 5000));
            _Handler.EndUnsubscribe(_Handler.BeginUnsubscribe(_InstanceId, subscription.SubscriptionId, List(change.MonitoredItemId), null, null));
            // A second UIP run must not subscribe the removed item again, so the FT-222 write
            // yields nothing.
            runUip();
            write("FT-222");

            Assert.False(changes.TryTake(out change, 500));
        }

        /// <summary>Exposes the invoke ids of the pending requests, so that a test can answer one as the DTM would.</summary>
        private class PendingUiDmsHandler : UiDmsHandler
        {
            public PendingUiDmsHandler(IUDtmUIConnector2 dtmUIConnector, uDTM.Common.ILogger log) : base(dtmUIConnector, log)
            {
            }

            public string[] PendingInvokeIds
            {
                // Snapshots the keys of the base class's _InvokeIdMap into an array, so the test
                // can read them while the map changes.
                get { return _InvokeIdMap.Keys.ToArray(); }
            }
        }

        [Fact]
        public void ASubscribeAnsweredWithoutResultsEndsWithoutResults()
        {
            // A separate handler on the same DTM and log, so that its only pending request is the
            // one begun below.
            var handler = new PendingUiDmsHandler(_Dtm, _Log);
            var asyncResult = handler.BeginSubscribe(_InstanceId, new SubscriptionId { Id = Guid.NewGuid() }, List(new MonitoredItemSpecifier { NodePath = "/ParameterSet/tag" }), false, null, null);

            // Single throws unless exactly one request is pending. The Subscription response
            // answers it without any results.
            handler.InvokeFdiResponse(new FdiResponse { InvokeId = handler.PendingInvokeIds.Single(), ResponseType = FdiResponseTypes.Subscription });

            // The expected result of a response without results is null, not an empty list.
            Assert.Null(handler.EndSubscribe(asyncResult));
        }

        [Fact]
        public void UnsubscribingAnIdTheSubscriptionDoesNotHoldLeavesTheOthers()
        {
            var subscription = _Handler.EndCreateSubscription(_Handler.BeginCreateSubscription(_InstanceId, EditContextReference.OnlineParameters, 500, null, null));
            var items = Subscribe(subscription.SubscriptionId, "/ParameterSet/tag");

            // Results follow the order of the ids: id 999 is not held and fails, while the real
            // item still succeeds, so one failing id leaves the others.
            var results = _Handler.EndUnsubscribe(_Handler.BeginUnsubscribe(_InstanceId, subscription.SubscriptionId, List(new MonitoredItemId { Id = 999 }, items[0].MonitoredItemId), null, null));

            Assert.Equal(new[] { false, true }, results.Select(r => r.Succeeded));
        }

        [Fact]
        public void AnErrorResponseFailsTheRequest()
        {
            // The menu does not exist on the device. The failure is expected to surface at
            // EndBrowse as InvalidOperationException, not at BeginBrowse.
            var asyncResult = _Handler.BeginBrowse(_InstanceId, EditContextReference.OnlineParameters, new NodeSpecifier("no_such_menu", true), null, null);

            Assert.Throws<InvalidOperationException>(() => _Handler.EndBrowse(asyncResult));
        }

        [Fact]
        public void AnActionRequestReachesTheEventAndItsAnswerEndsTheAction()
        {
            var requests = new System.Collections.Concurrent.BlockingCollection<BuiltinArgs>();
            // The DTM's action request arrives through this event, and its TransactionId is used
            // for the answer.
            _Handler.HandleActionRequest += (sender, args) => requests.Add(args);
            var action = _Handler.BeginInvokeAction(_InstanceId, EditContextReference.OnlineParameters, Guid.NewGuid(), new NodeSpecifier(InMemoryDevice.ResetTotalizer, true), null, null);

            BuiltinArgs request;
            Assert.True(requests.TryTake(out request, 5000));
            // Accepting the request lets the action finish. Its value is 0.0, and the device's
            // totalizer is reset to 0.0.
            _Handler.EndSendActionResponse(_Handler.BeginSendActionResponse(_InstanceId, request.TransactionId, new ActionResponseInfo { Accepted = true }, null, null));

            Assert.Equal(0.0, _Handler.EndInvokeAction(action).Value);
            Assert.Equal(0.0, _Dtm.Device.DeviceValues["/ParameterSet/totalizer"]);
        }

        [Fact]
        public void CancelEndsTheRunningActionAsCancelled()
        {
            var requests = new System.Collections.Concurrent.BlockingCollection<BuiltinArgs>();
            _Handler.HandleActionRequest += (sender, args) => requests.Add(args);
            var action = _Handler.BeginInvokeAction(_InstanceId, EditContextReference.OnlineParameters, Guid.NewGuid(), new NodeSpecifier(InMemoryDevice.ResetTotalizer, true), null, null);
            BuiltinArgs request;
            Assert.True(requests.TryTake(out request, 5000));

            // Cancel takes the pending async result. The totalizer keeps 3840.0, which shows the
            // reset never ran.
            _Handler.Cancel(_InstanceId, action);

            Assert.Throws<OperationCanceledException>(() => _Handler.EndInvokeAction(action));
            Assert.Equal(3840.0, _Dtm.Device.DeviceValues["/ParameterSet/totalizer"]);
        }

        [Fact]
        public void DisposingTheModelFailsTheRequestsStillWaiting()
        {
            // Nothing handles HandleActionRequest here, so the action is still waiting when the
            // model is disposed.
            var action = _Handler.BeginInvokeAction(_InstanceId, EditContextReference.OnlineParameters, Guid.NewGuid(), new NodeSpecifier(InMemoryDevice.ResetTotalizer, true), null, null);

            _Model.Dispose();

            // Disposal must signal the wait handle within 5000 ms, and the End call then throws
            // InvalidOperationException.
            Assert.True(action.AsyncWaitHandle.WaitOne(5000));
            Assert.Throws<InvalidOperationException>(() => _Handler.EndInvokeAction(action));
        }
    }
}
