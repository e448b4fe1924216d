// The hosts load the package assembly from the same file; Mono's LoadFrom fails when two do it at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Tests
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using Fdi.DeviceAccess;
    using Fdi.Frame;
    using FSx4xx_HART_DiagnosticsHistoryUIP.Control;
    using uFdiUIP.Core;
    using uFdiUIP.Core.Common;
    using uFdiUIP.Core.Configuration;
    using uFdiUIP.Core.DataAccess;
    using uFdiUIP.Core.Device;
    using uFdiUIP.Core.Log;
    using uFdiUIP.Core.UI;
    using uFdiUIP.Service;
    using uFdiUIP.DataTypes;

    /// <summary>A widget without a view: the mode and enable state a widget controller asks of its widget.</summary>
    public class TestWidget : IWidget
    {
        public ControlDefinition Definition { get; set; }
        public IWidgetController Controller { get; set; }
        public OperationMode Mode { get; set; } = OperationMode.Online;
        public string WidgetName { get; set; }
        public UIWidgetCollection Widgets { get; set; }
        public bool IsDirty { get { return Controller.IsDirty; } }
        public bool Enabled { get; private set; } = true;
        public void Initialize() { }
        public void ActivateWidget() { Controller.Activate(); }
        public void DeactivateWidget() { Controller.Deactivate(); }
        public void SetEnableState(bool state) { Enabled = state; }
        public void CancelChanges() { Controller.CancelChanges(); }
        public void Close() { Controller.Close(); }
        public void Dispose() { }
    }

    /// <summary>
    /// The widget controller with its widget set as a WPF widget sets it. It has no UI dispatcher, so the callbacks a
    /// widget passes are not run; the tests take the response from the operation ReadAsync/WriteAsync return.
    /// </summary>
    public class TestWidgetController : WidgetController
    {
        public TestWidgetController(IDeviceModel device, ILogger logger, IWidget widget) : base(device, logger)
        {
            _Widget = widget;
            widget.Controller = this;
        }
    }

    /// <summary>
    /// The plug-in as the host starts it online: the in-memory device behind the host's device access, the device model of
    /// the plug-in's package with its communication channel, and a widget controller whose callbacks run on a UI dispatcher thread.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        public TestHost()
        {
            Device = new DiagnosticsHistoryDevice();
            Frame = new Frame();
            Logger = new Logger("FSx4xx_HART_DiagnosticsHistoryUIP.Tests", Path.GetTempPath(), string.Empty);
            // The host has loaded the plug-in (FDIUIControl's assembly, which holds the package's method pages).
            Assembly.Load("FSx4xx_HART_DiagnosticsHistoryUIP.BL");
            string location = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            Model = (DeviceModel)DeviceFactory.CreateDeviceModel(1033, "FSx4xx_HART_DiagnosticsHistoryUIP.BL",
                new AssemblyPackageInformation("FSx4xx_HART_DiagnosticsHistoryUIP.Package", "1.0.0.1", "6a89a77a1cacc8d6", location),
                null, new FdiFrameUiServices(Frame, Logger), new FdiDeviceModelService(new DeviceAccess(Device), Logger));
            Model.Logger = Logger;
            Model.Initialize();
            // Online, as FDIUIControl.Init enables it.
            Model.EnableCommunication(new FdiCommunicationChannel(new DeviceAccess(Device), Logger));
            Widget = new TestWidget();
            Controller = new TestWidgetController(Model, Logger, Widget);
        }

        public DiagnosticsHistoryDevice Device { get; }
        public Frame Frame { get; }
        public ILogger Logger { get; }
        public DeviceModel Model { get; }
        public TestWidget Widget { get; }
        public TestWidgetController Controller { get; }

        /// <summary>Adds a device variable (and its device value) to the device model's configuration.</summary>
        public VariableDefinition AddVariable(string name, object deviceValue, string dataType = "UInt8", string enumeration = null, string type = null)
        {
            var definition = new VariableDefinition { Name = name, DataType = dataType, Enum = enumeration, Type = type };
            ((FDAConfiguration)Model.FDADeviceConfiguration).VariableDefinitions[name] = definition;
            Device.SetParameter(name, deviceValue);
            return definition;
        }

        /// <summary>Adds an enumeration of (value, label) items.</summary>
        public void AddEnumeration(string name, params string[] valueLabels)
        {
            var enumeration = new EnumerationDefinition { Name = name };
            for (int i = 0; i < valueLabels.Length; i += 2)
                enumeration.Add(new EnumItemDefinition { Name = name + valueLabels[i], Value = valueLabels[i], Label = valueLabels[i + 1] });
            ((FDAConfiguration)Model.FDADeviceConfiguration).Enumerations[name] = enumeration;
        }

        /// <summary>The response of a read or write the controller started (waits at most 10 s).</summary>
        public static DpiList<T> Response<T>(IAsyncResult operation)
        {
            if (!operation.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10)))
                throw new TimeoutException();
            return ((DpiAsyncOperation<DpiList<T>>)operation).Result;
        }

        /// <summary>Waits (at most 10 s) until the condition holds.</summary>
        public static bool Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }

        public void Dispose()
        {
            Controller.Dispose();
            Model.Dispose();
        }
    }
}
