/*
 * Tests the widget controller through a TestHost. Each test builds its own host, with an in-memory
 * device and a device model. It adds variables to the model's configuration, then drives the
 * controller through bindable data items, reads, writes, subscriptions and activation. Results of
 * reads and writes the test starts are taken with TestHost.Response. Work the controller starts by
 * itself, such as the read on Activate or a subscription's reads, is awaited with
 * TestHost.Eventually, because it ends at no fixed time.
 */
namespace FSx4xx_HART_DiagnosticsHistoryUIP.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using FSx4xx_HART_DiagnosticsHistoryUIP.Control;
    using uFdiUIP.Core.Common;
    using uFdiUIP.Core.Data;
    using uFdiUIP.Core.UI;
    using uFdiUIP.DataTypes;
    using uFdiUIP.Service;
    using Xunit;

    /// <summary>A widget mediator that counts the deactivations it is told of.</summary>
    public class TestMediator : IWidgetMediator
    {
        public string Name { get { return "counter"; } }
        public int Deactivations { get; private set; }
        public void Initialize() { }
        public void OnPreEditAction(object sender, DataItemEventArgs eventArgs) { }
        public void OnPostEditAction(object sender, DataItemEventArgs eventArgs) { }
        public void OnPreReadAction(object sender, ReadItemsEventArgs eventArgs) { }
        public void OnPostReadAction(object sender, ReadResultItemsEventArgs eventArgs) { }
        public void OnPreWriteAction(object sender, WriteItemsEventArgs eventArgs) { }
        public void OnPostWriteAction(object sender, WriteResultItemsEventArgs eventArgs) { }
        public void OnDeviceValueChanged(object sender, DataItemEventArgs eventArgs) { }
        public void OnWidgetActivate() { }
        /// <summary>
        /// The only counter here; the deactivation test expects exactly one call after one Activate
        /// and Deactivate pair.
        /// </summary>
        public void OnWidgetDeactivate() { Deactivations++; }
        public void Dispose() { }
    }

    /// <summary>The widget layer the page rests on: reads, edits (hot items), writes, subscriptions and enumerations.</summary>
    public class WidgetControllerTests
    {
        /// <summary>
        /// This assembly-qualified type name is given as a variable's Type, so
        /// GetOrCreateBindableDataItem builds an EnumDataItem for it, which the enum test casts to.
        /// </summary>
        private const string EnumDataItemType = "FSx4xx_HART_DiagnosticsHistoryUIP.Control.EnumDataItem, FSx4xx_HART_DiagnosticsHistoryUIP.Control";

        [Fact]
        public void Apply_WritesTheEditedItemToTheDeviceAndClearsItsHotState()
        {
            using (var host = new TestHost())
            {
                // The device holds 3u and the edit below passes an int 5. The asserts expect 5u on
                // the device and in the item, so the written value takes the variable's UInt32
                // type.
                host.AddVariable("damping", 3u, "UInt32");
                IDataItem item = host.Controller.GetOrCreateBindableDataItem("damping");
                // The edit makes the item hot, and a hot item makes the controller dirty.
                item.SetUserValue(5);
                Assert.True(host.Controller.IsDirty);

                var response = TestHost.Response<WriteResult>(host.Controller.WriteHotItemsAsync(Priorities.UserRequest));

                Assert.False(response.Single().IsStatusBad());
                Assert.Equal(5u, host.Device.GetParameter("damping"));
                // A good write clears the item's hot state, and with it IsDirty.
                Assert.False(host.Controller.IsDirty);
                Assert.Equal(5u, item.DeviceValue);
                // Written without a callback, the device model's own item has the new value too.
                Assert.Equal(5u, host.Model.GetOrCreateDataItem("damping", OperationMode.Online).Value);
            }
        }

        [Fact]
        public void HotItems_AReadKeepsTheEditAndCancelRestoresTheDeviceValue()
        {
            using (var host = new TestHost())
            {
                host.AddVariable("damping", 3u, "UInt32");
                IDataItem item = host.Controller.GetOrCreateBindableDataItem("damping");
                // Activate starts a read of the bound items in the background, so the value is
                // polled for, not checked at once; the widget stays enabled while online.
                host.Controller.Activate();
                Assert.True(TestHost.Eventually(() => 3u.Equals(item.Value)));
                Assert.True(host.Widget.Enabled);

                item.SetUserValue(7u);
                // A read result of 4 that arrives while the item holds the user's 7 must not
                // overwrite the edit, so the item stays hot.
                host.Controller.UpdateReadItemsValue(new DpiList<ReadResult> { new ReadResult { Name = "damping", Value = new uFdiUIP.DataTypes.DataValues.UIntValue(4) } });
                Assert.Equal(7u, item.Value);
                Assert.Equal("damping", host.Controller.GetHotItems().Single().Name);

                // Cancel restores 3, not the 4 from the read result, so that result reached
                // neither the value nor the device value of the hot item.
                host.Controller.CancelChanges();

                Assert.Equal(3u, item.Value);
                Assert.False(item.IsHot);
            }
        }

        [Fact]
        public void HotItems_ARefusedWriteLeavesTheItemHotUntilANewEditIsWritten()
        {
            using (var host = new TestHost())
            {
                host.AddVariable("damping", 3u, "UInt32");
                IDataItem item = host.Controller.GetOrCreateBindableDataItem("damping");
                item.SetUserValue(5u);
                // From here the device refuses writes, and the result carries the device's code as
                // its SymbolicId.
                host.Device.WriteProtected = true;

                var response = TestHost.Response<WriteResult>(host.Controller.WriteHotItemsAsync(Priorities.UserRequest));
                // After a refused write, clearing the hot items empties GetHotItems. The item
                // itself stays hot and marked invalid, so IsInValidHotItemsExist still reports it.
                host.Controller.ClearAllHotItems();

                Assert.Equal("7", response.Single().DiagnosticInfo.SymbolicId);
                Assert.True(item.IsHot && item.IsInvalidData);
                Assert.True(host.Controller.IsInValidHotItemsExist());
                Assert.Empty(host.Controller.GetHotItems());

                host.Device.WriteProtected = false;
                // A new edit of 6 puts the item back among the hot items; once the device accepts
                // it, the good write clears its hot state.
                item.SetUserValue(6u);
                response = TestHost.Response<WriteResult>(host.Controller.WriteHotItemsAsync(Priorities.UserRequest));

                Assert.False(response.Single().IsStatusBad());
                Assert.Equal(6u, host.Device.GetParameter("damping"));
                Assert.False(item.IsHot);
            }
        }

        [Fact]
        public void EnumDataItem_ShowsTheLabelOfTheDeviceValueAndWritesTheValueOfAChosenLabel()
        {
            using (var host = new TestHost())
            {
                // The arguments come in value, label pairs: 1 is mA and 2 is %. Each item's Name
                // is the enumeration name plus the value, e.g. unit_enum1.
                host.AddEnumeration("unit_enum", "1", "mA", "2", "%");
                // The device holds byte 2, so after the activation read the item's Text is the
                // label %.
                host.AddVariable("pv_unit", (byte)2, "UInt8", "unit_enum", EnumDataItemType);
                var item = (EnumDataItem)host.Controller.GetOrCreateBindableDataItem("pv_unit");
                host.Controller.Activate();
                Assert.True(TestHost.Eventually(() => item.Text == "%"));

                // Setting a label picks the item with that label: mA gives value 1, which the hot
                // item returns as 1u.
                item.SetUserValue("mA");

                Assert.Equal("mA", item.Text);
                Assert.Equal(1u, host.Controller.GetHotItems().Single().GetValue());
            }
        }

        [Fact]
        public void FixedUnitDataItem_ShowsItsLocalizedLabelWhateverItsValue()
        {
            using (var host = new TestHost())
            {
                var definition = host.AddVariable("unit_percent", (byte)0, "UInt8", null, "FSx4xx_HART_DiagnosticsHistoryUIP.Control.BindableFixedUnitDataItem, FSx4xx_HART_DiagnosticsHistoryUIP.Control");
                // The label is set after the definition was stored. The item built next reads this
                // label key, which resolves to the text Parameter.
                definition.Label = "res_Parameter";
                IDataItem item = host.Controller.GetOrCreateBindableDataItem("unit_percent");

                // Any value, here 42, leaves Text at the label.
                item.SetValue(42);

                Assert.IsType<BindableFixedUnitDataItem>(item);
                Assert.Equal("Parameter", item.Text);
            }
        }

        [Fact]
        public void BadRead_IsReportedWithItsParameterAndLeavesTheItemValue()
        {
            using (var host = new TestHost())
            {
                var definition = host.AddVariable("pv", 1.5f, "Float");
                definition.Label = "res_Parameter";
                IDataItem item = host.Controller.GetOrCreateBindableDataItem("pv");
                item.SetValue(1.5f);
                // The request pairs pv with a name that has neither a definition nor a device
                // value, so the response holds one good and one bad result.
                var request = new DpiList<ReadSpecifier> { new ReadSpecifier("pv"), new ReadSpecifier("not_in_device") };

                var response = TestHost.Response<ReadResult>(host.Controller.ReadAsync(new OperationContext(), request, null));
                // Applying the mixed response keeps the item at 1.5.
                host.Controller.UpdateReadItemsValue(response);

                Assert.True(response[1].IsStatusBad());
                // For this response HandleErrorWarningMessages returns true and posts exactly one
                // frame message, which holds the resolved label text Parameter followed by " : ".
                Assert.True(host.Controller.HandleErrorWarningMessages(response));
                Assert.Contains("Parameter : ", host.Frame.Messages.Single());
                Assert.Equal(1.5f, item.Value);
            }
        }

        [Fact]
        public void Subscription_PausedReadsNothingAndResumedReadsAgain()
        {
            using (var host = new TestHost())
            {
                host.AddVariable("pv", 1.5f, "Float");
                IDataItem item = host.Controller.GetOrCreateBindableDataItem("pv");
                // The subscription covers pv alone; Subscribe starts its reads, which bring the
                // device's 1.5 into the item.
                var subscription = host.Controller.CreateSubscription("pv_subscription", 50, new List<string> { "pv" }, Priorities.Normal);
                host.Controller.Subscribe(subscription);
                Assert.True(TestHost.Eventually(() => 1.5f.Equals(item.Value)));

                // While paused, the subscription reports not subscribed, and a device change to
                // 2.5 during the 300 ms wait doesn't reach the item.
                host.Controller.PauseSubscription(subscription.Name);
                host.Device.SetParameter("pv", 2.5f);
                Thread.Sleep(300);
                Assert.False(subscription.IsSubscribed);
                Assert.Equal(1.5f, item.Value);

                // Resume sets IsSubscribed again before it returns, and a later read brings 2.5.
                host.Controller.ResumeSubscription(subscription.Name);

                Assert.True(subscription.IsSubscribed);
                Assert.True(TestHost.Eventually(() => 2.5f.Equals(item.Value)));
            }
        }

        [Fact]
        public void Deactivate_TellsTheMediatorsOnADeviceWithoutFeatureManagers()
        {
            using (var host = new TestHost())
            {
                var mediator = new TestMediator();
                host.Controller.RegisterMediator(mediator);
                // The host's device model has no feature managers; Deactivate still tells the
                // registered mediator, once.
                host.Controller.Activate();

                host.Controller.Deactivate();

                Assert.Equal(1, mediator.Deactivations);
            }
        }

        [Fact]
        public void Close_DisablingCommunicationPausesTheActiveWidgetsSubscriptionsAndEndsReads()
        {
            using (var host = new TestHost())
            {
                host.AddVariable("pv", 1.5f, "Float");
                // Initialize and IsSubscribable = true come before CreateSubscription. Activate
                // then subscribes the subscription without a call to Subscribe, as the assert
                // shows.
                host.Controller.Initialize();
                host.Controller.IsSubscribable = true;
                var subscription = host.Controller.CreateSubscription("pv_subscription", 50, new List<string> { "pv" }, Priorities.Normal);
                host.Controller.Activate();
                Assert.True(subscription.IsSubscribed);

                // Disabling communication on the model pauses the active widget's subscription.
                // Reads after that end with the SymbolicId CommunicationDisabled.
                host.Model.DisableCommunication();

                Assert.False(subscription.IsSubscribed);
                var read = TestHost.Response<ReadResult>(host.Controller.ReadAsync(new OperationContext(), new DpiList<ReadSpecifier> { new ReadSpecifier("pv") }, null));
                Assert.Equal("CommunicationDisabled", read.Single().DiagnosticInfo.SymbolicId);
            }
        }
    }
}
