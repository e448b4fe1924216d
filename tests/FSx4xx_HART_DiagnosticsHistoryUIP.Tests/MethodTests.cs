/*
 * Provides IWizard, IControl and MethodWidgetController implementations that run without WPF.
 * Tests walk the ClearHistoryMethod definition, then create its pages through EnterPage, which
 * follows the order MethodWidget.Load uses. They check how the method is launched and how its
 * pages link, that Next clears the device history, how controls are registered by name, and that
 * page subscriptions stop and restart with Leave and ReEnter.
 */
namespace FSx4xx_HART_DiagnosticsHistoryUIP.Tests
{
    using System;
    using System.Linq;
    using Fdi.DeviceAccess;
    using FSx4xx_HART_DiagnosticsHistoryUIP.BL;
    using FSx4xx_HART_DiagnosticsHistoryUIP.Control;
    using uFdiUIP.Core.Common;
    using uFdiUIP.Core.Configuration;
    using uFdiUIP.Core.Device;
    using uFdiUIP.Core.Log;
    using uFdiUIP.Core.UI;
    using uFdiUIP.DataTypes;
    using Xunit;

    /// <summary>What a method page asks of the method widget (MethodWidget is a WPF control): its buttons.</summary>
    public class TestWizard : IWizard
    {
        /// <summary>
        /// Holds the last button state a page set, so a test can assert it.
        /// </summary>
        public MethodPageButtonState Buttons { get; private set; }

        public void SetActionButtonState(MethodPageButtonState state) { Buttons = state; }

        /// <summary>
        /// The abort and error-page members have no effect here.
        /// </summary>
        public void AddAbortMethod(string name, bool hasGUI) { }
        public void RemoveAbortMethod(string name) { }
        public void LoadAbortOrErrorPageAfterWriteFail(DpiList<WriteResult> writeResponse, string customErrorMsg, string abortPage, string errorPage, LoadNextCallback resultCallback) { }
    }

    /// <summary>
    /// The method widget's controller with its widget as the method widget sets it; as in TestWidgetController, there is
    /// no UI dispatcher, so the completion callbacks a page passes are not run.
    /// </summary>
    public class TestMethodWidgetController : MethodWidgetController
    {
        public TestMethodWidgetController(IDeviceModel device, ILogger logger) : base(device, logger)
        {
            // Sets the base class's _Widget field, whose Controller points back to this
            // controller.
            _Widget = new TestWidget { Controller = this };
        }
    }

    /// <summary>A control of a method page without a view: what the controller registers it by.</summary>
    public class TestControl : IControl
    {
        public ControlDefinition Definition { get; set; }
        public IDeviceModel Device { get; set; }
        public IWidgetController Controller { get; set; }
        public ILogger Logger { get; set; }
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
        public void Initialize() { }
        public void Dispose() { }
    }

    /// <summary>The package's method ClearHistoryMethod and the method layer that runs it, up to the WPF method widget.</summary>
    public class MethodTests
    {
        private static MethodWidgetDefinition ClearHistoryMethod(TestHost host)
        {
            return (MethodWidgetDefinition)host.Model.UIConfiguration.GetWidgetDefinition("ClearHistoryMethod");
        }

        private static MethodPageDefinition Page(MethodWidgetDefinition method, string name)
        {
            // The pages are looked up in the method's first child, which must be a
            // MethodPagesDefinition, or the cast throws.
            return (MethodPageDefinition)((MethodPagesDefinition)method.Children.First()).GetElement(name);
        }

        /// <summary>Creates the page of the definition as MethodWidget.Load does.</summary>
        private static IMethodPage EnterPage(TestHost host, IWidgetController controller, IWizard wizard, string name)
        {
            MethodWidgetDefinition method = ClearHistoryMethod(host);
            // The page type is loaded by name and built with the logger as its only constructor
            // argument. Wizard, Controller and PageDefinition are set before Enter runs.
            var page = (IMethodPage)Activator.CreateInstance(host.Model.TypeLoader.LoadType(Page(method, name).Type), host.Logger);
            page.Wizard = wizard;
            page.Controller = controller;
            page.PageDefinition = (LayoutDefinition)method.View.GetElement(name);
            page.Enter();
            return page;
        }

        [Fact]
        public void Start_TheStateImageOfTheMethodsTabLaunchesTheMethodWithItsPages()
        {
            using (var host = new TestHost())
            {
                var page = (TabWidgetDefinition)host.Model.UIConfiguration.GetWidgetDefinition("DiagnosticsHistoryWidget");
                var methodsTab = (TabItemDefinition)((TabControlDefinition)page.View.Children.Single()).GetElement("MethodsTab");
                var image = (ImageStateDefinition)((TabBodyDefinition)methodsTab.GetElement("Body")).Children.Single();
                // The image's state enumeration comes from the enum of the variable the image is
                // bound to.
                var state = host.Model.FDADeviceConfiguration.GetEnumeration(host.Model.FDADeviceConfiguration.GetVariableDefinition(image.DataItem).Enum);
                string launched = null;
                host.Model.MethodRequested += name => launched = name;

                // The default state's NavigationWidget names the method to launch, and
                // MethodRequested reports that name.
                var target = ((EnumItemDefinition)state.GetElement(image.DefaultState)).NavigationWidget;
                host.Model.LaunchMethod(target);

                MethodWidgetDefinition method = ClearHistoryMethod(host);
                Assert.Same(method, host.Model.UIConfiguration.GetWidgetDefinition(launched));
                Assert.Equal("MethodWidget", method.TypeOf);
                // The default page leads to ClearHistoryConfirm, which loads as
                // ClearHistoryMethodPage.
                Assert.Equal("ClearHistoryConfirm", Page(method, method.DefaultMethodPage).NextPage);
                Assert.True(Page(method, "ClearHistoryDone").IsLast);
                Assert.True(Page(method, "ClearHistoryCancelled").IsCancelPage);
                Assert.IsType<MethodPageLayoutDefinition>(method.View.GetElement("ClearHistoryError"));
                Assert.Equal(typeof(ClearHistoryMethodPage), host.Model.TypeLoader.LoadType(Page(method, "ClearHistoryConfirm").Type));
            }
        }

        [Fact]
        public void Next_ClearsTheDeviceHistory()
        {
            using (var host = new TestHost())
            {
                host.Device.RaiseAlarm(0, 0, 1, 1, 1000, 0, 1000);
                var wizard = new TestWizard();
                IMethodPage page = EnterPage(host, new TestMethodWidgetController(host.Model, host.Logger), wizard, "ClearHistoryConfirm");
                // Entering the confirm page enables only Next.
                Assert.Equal(MethodPageButtonState.EnableNext, wizard.Buttons);

                // The completion callback is empty, and this controller does not run it.
                page.OnNext(() => { });

                // Eventually polls because the clear finishes asynchronously. The cast is needed
                // because GetParameter returns object.
                Assert.True(TestHost.Eventually(() => (byte)0 == (byte)host.Device.GetParameter("alarmHistory1")));
                Assert.Equal(DiagnosticsHistoryDevice.ClearHistory, host.Device.GetParameter("SlotValue"));
            }
        }

        [Fact]
        public void ErrorPage_ItsMessageControlIsTheLastOneRegisteredUnderTheName()
        {
            using (var host = new TestHost())
            {
                var controller = new TestMethodWidgetController(host.Model, host.Logger);
                var first = new TestControl { Definition = new ControlDefinition { Name = "ErrorMessage" } };
                var again = new TestControl { Definition = new ControlDefinition { Name = "ErrorMessage" } };
                controller.AddControl(first);
                // A second control under the same name replaces the first instead of throwing.
                controller.AddControl(again);

                Assert.Same(again, controller.GetControl("ErrorMessage"));
                controller.ClearControlDictionary();
                Assert.Null(controller.GetControl("ErrorMessage"));
            }
        }

        [Fact]
        public void Pages_LeaveStopsThePageSubscriptionsReEnterStartsThemAgainAndBackDropsEdits()
        {
            using (var host = new TestHost())
            {
                host.AddVariable("damping", 3u, "UInt32");
                // The page subscribes damping, with a publishing interval of 60000.
                var subscription = new SubscriptionDefinition { Name = "pageValues", PublishingInterval = 60000 };
                subscription.Add(new ConfigurationElement { Name = "damping" });
                var subscriptions = new SubscriptionCollctionDefinition();
                subscriptions.Add(subscription);
                var layout = new MethodPageLayoutDefinition { Name = "page" };
                layout.Add(subscriptions);
                var controller = new TestMethodWidgetController(host.Model, host.Logger);
                // The base MethodPage is built directly, without a type loader.
                var page = new MethodPage(host.Logger) { Controller = controller, PageDefinition = layout };

                page.Enter();
                // Enter starts exactly one widget subscription, and the same object is checked
                // through Leave and ReEnter.
                var running = controller.WidgetSubscriptions.Single();
                Assert.True(running.IsSubscribed);
                page.Leave();
                Assert.False(running.IsSubscribed);
                page.ReEnter();
                Assert.True(running.IsSubscribed);

                // The user value makes the controller dirty, and OnBack must drop that edit.
                controller.GetOrCreateBindableDataItem("damping").SetUserValue(5u);
                page.OnBack();
                Assert.False(controller.IsDirty);
            }
        }
    }
}
