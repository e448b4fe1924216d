// Stand-in for the maker's widget framework contracts (namespace uFdiUIP.Core.UI): controls, widgets, their
// controllers and mediators, the control factory, method pages, and Control, the base of a data control.
namespace uFdiUIP.Core.UI
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using uFdiUIP.Core.Common;
    using uFdiUIP.Core.Configuration;
    using uFdiUIP.Core.Data;
    using uFdiUIP.Core.Delegates;
    using uFdiUIP.Core.Device;
    using uFdiUIP.Core.Log;
    using uFdiUIP.Core.Subscription;
    using uFdiUIP.DataTypes;

    public delegate void WidgetHotStateChangeDelegate();

    public delegate void LoadNextCallback();

    public delegate void LoadCancelCallback();

    public delegate void AbortMethodCallback(bool result);

    public delegate void GenericCallback(object result);

    public enum MethodPageButtonState
    {
        Default,
        DisableNext,
        EnableNext,
        OnlyCancelEnabled,
        OnlyFinishEnabled,
        DisableAllButtons
    }

    /// <summary>A control built from a control definition by the control factory.</summary>
    public interface IControl : IDisposable
    {
        ControlDefinition Definition { get; set; }
        IDeviceModel Device { get; set; }
        IWidgetController Controller { get; set; }
        ILogger Logger { get; set; }
        bool Enabled { get; set; }
        bool Visible { get; set; }
        void Initialize();
    }

    /// <summary>A widget: a page of controls with its own controller.</summary>
    public interface IWidget : IDisposable
    {
        ControlDefinition Definition { get; set; }
        IWidgetController Controller { get; set; }
        OperationMode Mode { get; set; }
        string WidgetName { get; set; }
        UIWidgetCollection Widgets { get; set; }
        bool IsDirty { get; }
        void Initialize();
        void ActivateWidget();
        void DeactivateWidget();
        void SetEnableState(bool state);
        void CancelChanges();
        void Close();
    }

    public class UIWidgetCollection : List<IWidget>
    {
    }

    /// <summary>Watches a widget's reads, writes and edits; created from the package by type name.</summary>
    public interface IWidgetMediator : IDisposable
    {
        string Name { get; }
        void Initialize();
        void OnPreEditAction(object sender, DataItemEventArgs eventArgs);
        void OnPostEditAction(object sender, DataItemEventArgs eventArgs);
        void OnPreReadAction(object sender, ReadItemsEventArgs eventArgs);
        void OnPostReadAction(object sender, ReadResultItemsEventArgs eventArgs);
        void OnPreWriteAction(object sender, WriteItemsEventArgs eventArgs);
        void OnPostWriteAction(object sender, WriteResultItemsEventArgs eventArgs);
        void OnDeviceValueChanged(object sender, DataItemEventArgs eventArgs);
        void OnWidgetActivate();
        void OnWidgetDeactivate();
    }

    public class MediatorCollection : KeyedCollection<string, IWidgetMediator>, IDisposable
    {
        protected override string GetKeyForItem(IWidgetMediator item)
        {
            return item.Name;
        }

        public void Dispose()
        {
            Clear();
        }
    }

    /// <summary>A step operation of an event, created from the package by type name.</summary>
    public interface IOperation : IDisposable
    {
        bool Execute();
    }

    /// <summary>The controller of one widget: its data items, reads and writes, subscriptions and controls.</summary>
    public interface IWidgetController
    {
        string Name { get; }
        bool IsActive { get; }
        bool IsDirty { get; }
        bool IsHot { get; }
        bool IsSubscribable { get; set; }
        ControlDefinition Definition { get; set; }
        IDeviceModel Device { get; set; }
        IWidget Widget { get; set; }
        uFdiUIP.Core.Localization.IResourceProvider ResourceProvider { get; }
        DataItemCollection BindableItemCollection { get; }
        DeviceDataSubscriptionCollection WidgetSubscriptions { get; }
        event WidgetHotStateChangeDelegate WidgetHotStateChanged;
        event HelpTextChangedDelegate HelpTextChanged;
        event HelpLabelChangedDelegate HelpLabelChanged;
        bool Initialize();
        void Activate();
        void Deactivate();
        void Close();
        void Subscribe();
        void Subscribe(IDeviceDataSubscription subscription);
        void UnSubscribe();
        void UnSubscribe(IDeviceDataSubscription subscription);
        void AddControl(IControl control);
        void RemoveControl(IControl control);
        IControl GetControl(string name);
        void RefreshControls();
        void RefreshWidgetItems();
        void ClearControlDictionary();
        IDataItem GetItem(string itemName);
        IDataItem GetOrCreateBindableDataItem(string dataItemName);
        DpiList<WriteSpecifier> GetHotItems();
        bool IsInValidHotItemsExist();
        void ClearHotItems(DpiList<WriteResult> itemResultCollection);
        void ClearAllHotItems();
        void ClearInvalidHotItems();
        void CancelChanges();
        void CancelRequests();
        IAsyncResult ReadAsync(OperationContext context, DpiList<ReadSpecifier> itemsToRead, DeviceReadCallback deviceReadcallback);
        IAsyncResult WriteAsync(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, DeviceWriteCallback deviceWritecallback);
        IAsyncResult WriteHotItemsAsync(Priorities priority, DeviceWriteCallback callback = null);
        bool HandleErrorWarningMessages(DpiList<WriteResult> writeResponse);
        bool HandleErrorWarningMessages(DpiList<ReadResult> readResponse);
        bool ExecuteEvent(string eventName);
        IDeviceDataSubscription CreateSubscription(SubscriptionDefinition subscriptionDefintion);
        IDeviceDataSubscription CreateDDSubscription(DDSubscriptionDefinition subscriptionDefintion);
        void ShowControlHelp(string text);
        void ShowControlLabel(string text);
    }

    /// <summary>Creates widgets and controls from their definitions (the control dictionary maps TypeOf to a view).</summary>
    public interface IControlFactory
    {
        bool Initialize(IDPIPackage package, string ctrlDictionaryPath);
        IWidget CreateWidget(IDeviceModel device, ControlDefinition controlDefinition, OperationMode operationMode);
        IControl CreateControl(IWidgetController widget, ControlDefinition controlDefinition);
    }

    /// <summary>A page of a method widget's wizard.</summary>
    public interface IMethodPage : IDisposable
    {
        IWizard Wizard { get; set; }
        IWidgetController Controller { get; set; }
        LayoutDefinition PageDefinition { get; set; }
        void Enter();
        void Leave();
        void ReEnter();
        void OnNext(LoadNextCallback callback);
        void OnBack();
        void OnCancel(LoadCancelCallback callback);
        void OnFinish();
        void WidgetClosing();
        void GetFlow(GenericCallback callback);
    }

    /// <summary>What a method page sees of the method widget that runs it: its buttons, the abort methods queued for a Cancel, error pages.</summary>
    public interface IWizard
    {
        void SetActionButtonState(MethodPageButtonState state);
        void AddAbortMethod(string name, bool hasGUI);
        void RemoveAbortMethod(string name);
        void LoadAbortOrErrorPageAfterWriteFail(DpiList<WriteResult> writeResponse, string customErrorMsg, string abortPage, string errorPage, LoadNextCallback resultCallback);
    }

    /// <summary>Base of the framework's view models: property change notification.</summary>
    public class DPIBase : INotifyPropertyChanged
    {
        protected ILogger _Log;

        public DPIBase()
        {
        }

        public DPIBase(ILogger logger)
        {
            _Log = logger;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>Base of a data control: a WPF user control that the control factory builds from its definition.</summary>
    public class Control : System.Windows.Controls.UserControl, IControl, INotifyPropertyChanged
    {
        protected ILogger _Log;
        private bool _Enabled = true;
        private bool _Visible = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public ControlDefinition Definition { get; set; }
        public IDeviceModel Device { get; set; }
        public IWidgetController Controller { get; set; }

        public ILogger Logger
        {
            get { return _Log; }
            set { _Log = value; }
        }

        public virtual bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                IsEnabled = value;
            }
        }

        public virtual bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        public virtual void Initialize()
        {
            if (_Log == null && Device != null)
                _Log = Device.Logger;
        }

        /// <summary>Applies the definition's layout settings to the control.</summary>
        protected virtual void ApplyControlState()
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposable)
        {
            Definition = null;
            Controller = null;
            Device = null;
        }
    }

    /// <summary>A menu entry as the view shows it: the widget it launches, or its child entries.</summary>
    public class MenuDefinitionData : DPIBase
    {
        private bool _IsLauncher;

        public MenuDefinitionData(MenuItemDefinition definition)
        {
            Definition = definition;
            Children = new List<MenuDefinitionData>();
            foreach (MenuItemDefinition child in definition.Children.OfType<MenuItemDefinition>())
                Children.Add(new MenuDefinitionData(child));
            IsMenuItem = Children.Count == 0;
        }

        public MenuItemDefinition Definition { get; }
        public List<MenuDefinitionData> Children { get; }
        public string Label { get { return Definition.Label; } }
        public bool IsMenuItem { get; set; }

        /// <summary>Marks the entry whose widget is shown.</summary>
        public bool IsLauncher
        {
            get { return _IsLauncher; }
            set
            {
                _IsLauncher = value;
                OnPropertyChanged("IsLauncher");
            }
        }
    }

    /// <summary>
    /// View model of the device view: the menus of a menu group, and the widget of the selected menu (SelectedLauncher),
    /// created by the device's control factory and activated; it writes the widgets' edited (hot) values.
    /// </summary>
    public class DeviceViewModel : DPIBase, IDisposable
    {
        private readonly IDeviceModel _Device;
        private object _SelectedLauncher;
        private bool _IsEnabled = true;

        public DeviceViewModel(MenuGroupDefinition menuGroupDefinition, IDeviceModel device, ILogger logger) : base(logger)
        {
            _Device = device;
            var root = new MenuItemDefinition { Name = menuGroupDefinition.Name, Label = menuGroupDefinition.Label };
            foreach (IConfigurationElement child in menuGroupDefinition.Children)
                root.Add(child);
            MenuList = new MenuDefinitionData(root);
            WidgetSetLauncherMap = new List<IWidget>();
            WidgetStack = new Stack<IWidget>();
        }

        public MenuDefinitionData MenuList { get; }
        public MenuDefinitionData SelectedMenu { get; private set; }
        public object TreeSelectedItem { get; set; }
        public string Header { get; private set; }

        /// <summary>The widgets launched so far, one per menu.</summary>
        public List<IWidget> WidgetSetLauncherMap { get; }
        public Stack<IWidget> WidgetStack { get; }
        public bool IsOnlineStateChangeFired { get; set; }
        public int TabSelectedIndex { get; set; }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>The widget shown.</summary>
        public object SelectedLauncher
        {
            get { return _SelectedLauncher; }
            private set
            {
                _SelectedLauncher = value;
                OnPropertyChanged("SelectedLauncher");
            }
        }

        public void LoadHeaderSection(string dtmName, string dtmVersion)
        {
            Header = dtmName + " " + dtmVersion;
            OnPropertyChanged("Header");
        }

        /// <summary>Shows the widget of the menu: creates it the first time, deactivates the one shown before and activates it.</summary>
        public void LaunchWidget(MenuDefinitionData menu)
        {
            if (menu == null || menu.Definition == null || _Device == null || _Device.UIConfiguration == null || _Device.ControlFactory == null)
            {
                _Log?.Error("DeviceViewModel::LaunchWidget:Menu, device, UI configuration or control factory is missing");
                return;
            }
            ControlDefinition widgetDefinition = _Device.UIConfiguration.GetWidgetDefinition(menu.Definition.Widget);
            IWidget widget = WidgetSetLauncherMap.FirstOrDefault(w => w.Definition == widgetDefinition);
            if (widget == null)
            {
                OperationMode mode;
                if (!Enum.TryParse(menu.Definition.Mode, true, out mode))
                    mode = OperationMode.Online;
                widget = _Device.ControlFactory.CreateWidget(_Device, widgetDefinition, mode);
                if (widget == null)
                {
                    _Log?.Error("DeviceViewModel::LaunchWidget:Failed to create the widget " + menu.Definition.Widget);
                    return;
                }
                WidgetSetLauncherMap.Add(widget);
            }
            (SelectedLauncher as IWidget)?.DeactivateWidget();
            if (SelectedMenu != null)
                SelectedMenu.IsLauncher = false;
            SelectedMenu = menu;
            menu.IsLauncher = true;
            SelectedLauncher = widget;
            widget.ActivateWidget();
        }

        /// <summary>Writes the edited values of the widget shown; errors the device answers are shown to the user.</summary>
        public void WriteActiveWidgetItems()
        {
            WriteWidgetItems(SelectedLauncher as IWidget);
        }

        public void WriteAllWidgetItems()
        {
            foreach (IWidget widget in WidgetSetLauncherMap)
                WriteWidgetItems(widget);
        }

        private void WriteWidgetItems(IWidget widget)
        {
            if (widget == null || widget.Controller == null || !widget.IsDirty)
                return;
            IWidgetController controller = widget.Controller;
            controller.WriteHotItemsAsync(Priorities.UserRequest, response =>
            {
                if (response != null)
                    controller.HandleErrorWarningMessages(response);
            });
        }

        /// <summary>Drops the edited values of the widget shown.</summary>
        public void ClearHotItems()
        {
            (SelectedLauncher as IWidget)?.CancelChanges();
        }

        public void Refresh()
        {
            (SelectedLauncher as IWidget)?.Controller?.RefreshWidgetItems();
        }

        public void SetTabItemIndex()
        {
            TabSelectedIndex = 0;
        }

        public void SetFocusedTabItem(int index)
        {
            TabSelectedIndex = index;
            OnPropertyChanged("TabSelectedIndex");
        }

        public void Dispose()
        {
            foreach (IWidget widget in WidgetSetLauncherMap)
            {
                widget.DeactivateWidget();
                widget.Close();
                widget.Dispose();
            }
            WidgetSetLauncherMap.Clear();
            SelectedLauncher = null;
        }
    }
}
