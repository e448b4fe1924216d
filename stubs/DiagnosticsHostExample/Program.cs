// Example of the FDI host's part for the diagnostics history plug-in: it creates the plug-in's FDIUIControl, calls
// Init with the host stand-ins (device access to an in-memory device with two recorded alarms, a frame), shows the
// control in a window, closes it when the plug-in asks to (Cancel) and ends it with BeginClose/EndClose.
namespace DiagnosticsHostExample
{
    using System;
    using System.Globalization;
    using System.Windows;
    using Fdi.DeviceAccess;
    using Fdi.Dtm.Ui;
    using Fdi.Frame;
    using FSx4xx_HART_DiagnosticsHistoryUIP.BL.Views;

    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var device = new DiagnosticsHistoryDevice();
            device.RaiseAlarm(0, 0, 3, 12, 3723000, 0, 60000);
            device.RaiseAlarm(10, 10, 1, 30, 43200000, 1, 0);

            var application = new Application();
            var window = new Window { Title = "FSx4xx HART diagnostics history", Width = 1000, Height = 500 };
            var control = new FDIUIControl();
            window.Content = control;
            control.Init(new DeviceAccess(device), new Frame(), () => window.Dispatcher.BeginInvoke(new Action(window.Close)),
                Context.Online, RegionInfo.CurrentRegion, CultureInfo.CurrentCulture);
            window.Closing += (sender, e) => control.EndClose(control.BeginClose(progress => { }, null, null));
            application.Run(window);
        }
    }
}
