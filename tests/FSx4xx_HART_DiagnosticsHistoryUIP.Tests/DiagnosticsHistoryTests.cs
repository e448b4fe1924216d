/*
 * Tests follow the package's UI configuration from OnlineMenuGroup to the DiagnosticsHistory
 * control, then run the reads and writes the page issues through host.Controller against
 * host.Device. TestHost.Response waits for each asynchronous result. Results are checked by status
 * code and by the exact boxed types the controller returns.
 */
namespace FSx4xx_HART_DiagnosticsHistoryUIP.Tests
{
    using System.Linq;
    using Fdi.DeviceAccess;
    using FSx4xx_HART_DiagnosticsHistoryUIP.Control;
    using uFdiUIP.Core.Common;
    using uFdiUIP.Core.Configuration;
    using uFdiUIP.DataTypes;
    using uFdiUIP.DataTypes.DataValues;
    using Xunit;

    /// <summary>The jobs of the diagnostics history page, up to what the WPF control shows.</summary>
    public class DiagnosticsHistoryTests
    {
        [Fact]
        public void Start_PackageLeadsFromOnlineMenuGroupToTheDiagnosticsHistoryControl()
        {
            using (var host = new TestHost())
            {
                // Single throws unless OnlineMenuGroup has exactly one menu child, and the tab
                // control below likewise has one child.
                var menu = host.Model.UIConfiguration.GetMenuGroupDefinition("OnlineMenuGroup").Children.OfType<MenuDefinition>().Single();
                var widget = (TabWidgetDefinition)host.Model.UIConfiguration.GetWidgetDefinition(menu.Widget);
                var tabItem = (TabItemDefinition)((TabControlDefinition)widget.View.Children.Single()).GetElement("DiagnosticsHistoryTab");
                var body = (TabBodyDefinition)tabItem.GetElement("Body");

                Assert.Equal("TabWidget", widget.TypeOf);
                Assert.IsType<DiagnosticsHistoryDefinition>(body.Children.Single());
                Assert.Equal("DiagnosticsHistory", ((ControlDefinition)body.Children.Single()).TypeOf);
                Assert.Equal("FSx4xx_HART_DiagnosticsHistoryUIP.Control.DeviceControlFactory, FSx4xx_HART_DiagnosticsHistoryUIP.Control", host.Model.DeviceDefinition.ControlFactory);
                // Checks that the package's resources resolve, using one alarm name string.
                Assert.Equal("Sensor failure", host.Model.ResourceProvider.GetString("res_Diag_F01_Name"));
            }
        }

        [Fact]
        public void Load_ReadsTheAlarmMaskAndThePerAlarmValuesFromTheDevice()
        {
            using (var host = new TestHost())
            {
                // The expected values tie this alarm to the readings: alarmHistory1 stays 0,
                // alarmHistory2 reads 4, and alarm 10's counter, last timestamp and day counter
                // read 2, 3723000 and 1.
                host.Device.RaiseAlarm(10, 10, 2, 30, 3723000, 1, 60000);
                var request = new DpiList<ReadSpecifier>(new[] { "alarmHistory1", "alarmHistory2", "AlarmCounter_10", "TimeStampLastAlarmMsec_10", "AlarmTimeCounterDay_10" }
                    .Select(n => new ReadSpecifier(n)));

                var response = TestHost.Response<ReadResult>(host.Controller.ReadAsync(new OperationContext { OperationMode = OperationMode.Offline }, request, null));

                Assert.All(response, r => Assert.Equal(StatusCode.Ok, r.StatusCode));
                // Values are compared as objects, so the types must match too: bytes for the mask
                // and uints for the per-alarm values.
                Assert.Equal(new object[] { (byte)0, (byte)4, 2u, 3723000u, 1u }, response.Select(r => r.GetValue()).ToArray());
            }
        }

        [Fact]
        public void Clear_WritesSlotValueAndTheReloadFindsNoAlarm()
        {
            using (var host = new TestHost())
            {
                host.Device.RaiseAlarm(0, 0, 1, 1, 1000, 0, 1000);
                var write = new DpiList<WriteSpecifier> { new WriteSpecifier("SlotValue", new UIntValue(30)) };

                // Writing 30 to SlotValue is expected to clear the raised alarm, so the reload of
                // alarmHistory1 reads 0.
                var response = TestHost.Response<WriteResult>(host.Controller.WriteAsync(new OperationContext(), write, null));
                var reload = TestHost.Response<ReadResult>(host.Controller.ReadAsync(new OperationContext(), new DpiList<ReadSpecifier> { new ReadSpecifier("alarmHistory1") }, null));

                Assert.Equal(StatusCode.Ok, response.Single().StatusCode);
                Assert.Equal((byte)0, reload.Single().GetValue());
            }
        }

        [Fact]
        public void SetTimestamp_WritesTheHostTimeStampToTheDevice()
        {
            using (var host = new TestHost())
            {
                var write = new DpiList<WriteSpecifier>
                {
                    new WriteSpecifier("hostTimeStamp_day", new UIntValue(24)),
                    new WriteSpecifier("hostTimeStamp_year", new UIntValue(124))
                };

                var response = TestHost.Response<WriteResult>(host.Controller.WriteAsync(new OperationContext(), write, null));

                // Any status that is not bad passes here, and the device must then hold the
                // written year.
                Assert.All(response, r => Assert.False(r.IsStatusBad()));
                Assert.Equal(124u, host.Device.GetParameter("hostTimeStamp_year"));
            }
        }
    }
}
