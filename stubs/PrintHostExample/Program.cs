// Example of what an FDI host does to run the print plug-in: it creates the plug-in's activation class,
// calls Init with its device access (here the demo device stand-in) and frame, shows the control in a
// window and closes the plug-in with BeginClose/EndClose when the window closes.
using System;
using System.Globalization;
using System.Windows;
using Fdi.Dtm.Ui;
using Fdi.Frame;
using VT5_HART_PrintUIP;

namespace PrintHostExample
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application application = new Application();
            Window window = new Window { Title = "VT5 HART print", Width = 800, Height = 600 };
            FDIUIControl control = new FDIUIControl();
            window.Content = control;
            window.Closed += (sender, e) => control.EndClose(control.BeginClose(info => { }, null, null));
            // The host calls Init on its UI thread once the window is up.
            window.Loaded += (sender, e) => control.Init(DemoDevice.Create(), new Frame(), () => window.Close(), Context.Online, RegionInfo.CurrentRegion, CultureInfo.CurrentCulture);
            application.Run(window);
        }
    }
}
