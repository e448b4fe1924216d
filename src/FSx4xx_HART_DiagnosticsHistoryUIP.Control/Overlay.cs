/*
 * Hosts a device widget inside a scrollable overlay and drives the Apply, Apply All and Close
 * buttons that write edited parameters back to the device. Launch finds a widget definition by
 * name, creates the widget and keeps it as a TabWidget launcher, wrapping any other widget in a
 * new one. Launch must run before the button handlers, which log and return while the launcher is
 * null. Applying first gathers invalid items into one error box, then starts one asynchronous
 * write per dirty widget and counts the outstanding writes in a shared field. A close request sets
 * a flag so the last write callback raises the internal close event, which empties the launcher
 * and raises CloseOverlayClicked to the host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using MessageBoxResult = uFdiUIP.Core.Common.MessageBoxResult;

using uFdiUIP.Core;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.UI;
using uFdiUIP.Core.Data;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.Common;
using uFdiUIP.DataTypes;
using uFdiUIP.Core.Localization;
using uFdiUIP.Core.Configuration;
using System.Windows.Threading;
using uFdiUIP.Core.Delegates;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    public partial class Overlay : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region NotifyProperty

        /// <summary>
        /// Backing delegate for PropertyChanged, kept as a field so OnPropertyChanged can invoke it
        /// directly; it stays null until a binding subscribes.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        /// <summary>
        /// Raises PropertyChanged for the given name and does nothing when there are no
        /// subscribers. The bound Apply and Apply All enable states depend on this call.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (_PropertyChanged != null)
                _PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Events

        // Launcher Close Event
        private CloseOverlayEventHandler _CloseOverlayClicked = null;
        /// <summary>
        /// Raised by OnCloseWindow, passing this overlay, after the launcher's pages have been
        /// removed; the host listens here to take the overlay down.
        /// </summary>
        public event CloseOverlayEventHandler CloseOverlayClicked
        {
            add { _CloseOverlayClicked += value; }
            remove { _CloseOverlayClicked -= value; }
        }
        public delegate void CloseOverlayDelegate();
        /// <summary>
        /// Internal close request. Launch subscribes OnCloseWindow to it, and OnCancel and the
        /// write callback invoke it, so every close passes through OnCloseWindow.
        /// </summary>
        private Overlay.CloseOverlayDelegate _CloseOverlay = null;

        // Close event
        public event CloseOverlayDelegate CloseOverlay
        {
            add { _CloseOverlay += value; }
            remove { _CloseOverlay -= value; }
        }

        #endregion

        #region Public Properties

        private string _ApplyLabel = string.Empty;
        /// <summary>
        /// Reads the localized text on every get while a device with a resource provider exists and
        /// stores it in the field; without one it returns the last stored value, which starts
        /// empty.
        /// </summary>
        public string ApplyLabel
        {
            get
            {
                if (_Device != null && _Device.ResourceProvider != null)
                {
                    _ApplyLabel = _Device.ResourceProvider.GetString("res_Apply");
                }
                return _ApplyLabel;
            }
        }
        private string _ApplyAllLabel = string.Empty;
        /// <summary>
        /// Same lookup as ApplyLabel, for the Apply All button text.
        /// </summary>
        public string ApplyAllLabel
        {
            get
            {
                if (_Device != null && _Device.ResourceProvider != null)
                {
                    _ApplyAllLabel = _Device.ResourceProvider.GetString("res_ApplyAll");
                }
                return _ApplyAllLabel;
            }
        }
        private string _CloseLabel = string.Empty;
        public string CloseLabel
        {
            get
            {
                if (_Device != null && _Device.ResourceProvider != null)
                {
                    _CloseLabel = _Device.ResourceProvider.GetString("res_Close");
                }
                return _CloseLabel;
            }
        }
        private bool _IsApplyButtonEnabled = false;
        /// <summary>
        /// Bound enable state of Apply; SetButtonEnableStatus sets it from the active widget's
        /// IsDirty. The setter notifies even when the value does not change.
        /// </summary>
        public bool IsApplyButtonEnabled
        {
            get { return _IsApplyButtonEnabled; }
            set
            {
                _IsApplyButtonEnabled = value;
                OnPropertyChanged("IsApplyButtonEnabled");
            }
        }
        private bool _IsApplyAllButtonEnabled = false;
        /// <summary>
        /// Bound enable state of Apply All; SetButtonEnableStatus makes it true only when the
        /// launcher holds more than one widget and at least one of them is dirty.
        /// </summary>
        public bool IsApplyAllButtonEnabled
        {
            get { return _IsApplyAllButtonEnabled; }
            set
            {
                _IsApplyAllButtonEnabled = value;
                OnPropertyChanged("IsApplyAllButtonEnabled");
            }
        }

        private string _Title = string.Empty;
        /// <summary>
        /// Set by InitializeTitle during Launch. It has no setter and raises no change
        /// notification, so Launch also copies it into txtTitle directly.
        /// </summary>
        public string Title
        {
            get { return _Title; }
        }

        private BitmapFrame _Icon = null;
        /// <summary>
        /// Device icon loaded by InitializeIcon; it stays null when the device, its definition or
        /// the image file cannot be read.
        /// </summary>
        public BitmapFrame Icon
        {
            get { return _Icon; }
        }

        /// <summary>
        /// Current TabWidget launcher: null before Launch and again after DisposeTabControlWidget.
        /// </summary>
        public FrameworkElement Launcher
        {
            get { return _SelectedLauncher; }
        }
        #endregion

        #region Private fields

        private ILogger _Log = null;
        private IDeviceModel _Device = null;

        #endregion

        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="device"></param>
        /// <param name="log"></param>
        public Overlay(IDeviceModel device, ILogger log)
        {
            // InitializeComponent must run first so that svOverlay exists before its
            // PreviewMouseWheel handler is attached.
            InitializeComponent();
            _Log = log;
            _Device = device;

            svOverlay.PreviewMouseWheel += OnPreviewMouseWheel;
            // The device and its resource provider are used here without null checks, so both must
            // be non-null when the overlay is built; Dispose removes this subscription.
            _Device.ResourceProvider.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Refreshes the three stored button labels; the culture argument is not read, because the
        /// provider already returns strings for the current culture.
        /// </summary>
        void OnLanguageChanged(string culture)
        {
            _ApplyLabel = _Device.ResourceProvider.GetString("res_Apply");
            _ApplyAllLabel = _Device.ResourceProvider.GetString("res_ApplyAll");
            _CloseLabel = _Device.ResourceProvider.GetString("res_Close");
        }
        #endregion

        #region Private & Protected Methods
        /// <summary>
        /// While some element holds mouse capture, the wheel event is marked handled and a new
        /// MouseWheel event with the same device, timestamp and delta is raised on svOverlay, so
        /// the overlay scrolls instead of the captured element. With no capture the event routes
        /// normally.
        /// </summary>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.MouseDevice != null && e.MouseDevice.Captured != null)
            {
                Type itemType = e.MouseDevice.Captured.GetType();
                // The type comparison is exact, so only a plain ComboBox keeps its own wheel
                // handling; a class derived from ComboBox is redirected like any other element.
                if (itemType != null && !itemType.Equals(typeof(ComboBox)))
                {
                    e.Handled = true;
                    MouseWheelEventArgs evnt = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    evnt.RoutedEvent = MouseWheelEvent;
                    svOverlay.RaiseEvent(evnt);
                }
            }
        }

        /// <summary>
        /// Number of asynchronous widget writes still outstanding. It is reset to zero when Apply
        /// or Apply All starts, raised once per dirty widget in WriteWidgetItem and lowered in each
        /// write callback.
        /// </summary>
        private int _NoOfWidgetsBeingWritten = 0;
        /// <summary>
        /// Set by OnCancel when the user asks to close. The write callback closes the overlay once
        /// this is set and the counter is back to zero, and IsInvalidHotItemsExist reverts invalid
        /// items while it is set.
        /// </summary>
        private bool _IsCloseRequestFired = false;

        /// <summary>
        /// Apply button event handler, writes the active widget parameters
        /// </summary>
        private void OnApply(object sender, System.Windows.RoutedEventArgs e)
        {
            _NoOfWidgetsBeingWritten = 0;
            if (_SelectedLauncher == null)
            {
                _Log.Error("Overlay::OnApply: Failed to write widget items. Select launcher is Null", LogType.FILE);
                return;
            }
            if (_SelectedLauncher.ActiveWidget == null)
            {
                _Log.Error("Overlay::OnApply: Failed to write widget items. Active Widget is Null", LogType.FILE);
                return;
            }

            // The active widget is put in a one-element list so that the same invalid-item check
            // Apply All uses can run on it; the write is still started after the error box is
            // closed.
            List<IWidget> activeWidgetSet = new List<IWidget>();
            activeWidgetSet.Add(_SelectedLauncher.ActiveWidget);
            StringBuilder errorMsg = null;
            bool isInvalidItemsExist = IsInvalidHotItemsExist(activeWidgetSet, out errorMsg);
            if (isInvalidItemsExist)
            {
                string invalidItems = errorMsg.ToString();
                ShowInvalidItems(invalidItems);
            }
            // WriteWidgetItem returns without writing when the widget has no unapplied changes.
            WriteWidgetItem(_SelectedLauncher.ActiveWidget);
        }

        /// <summary>
        /// Apply All button event handler, writes all the widget parameters
        /// </summary>
        private void OnApplyAll(object sender, System.Windows.RoutedEventArgs e)
        {
            OnApplyAll();
        }

        /// <summary>
        /// Cancel button event handler, closes the popup window, 
        /// any unapplied write parameters will be discarded
        /// </summary>
        private void OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_SelectedLauncher == null)
            {
                _Log.Error("PopupWindow::OnCancel: Failed to close popup window. Select launcher is Null", LogType.FILE);
                return;
            }
            // The flag is raised before any write starts, so both the write callbacks and the
            // invalid-item check see the close request; choosing Cancel in the dialog lowers it
            // again.
            _IsCloseRequestFired = true;
            if (_SelectedLauncher.IsDirty)
            {
                string applicationTitle = _Device.ResourceProvider.GetString("res_ApplicationTitle");
                string message = _Device.ResourceProvider.GetString("res_ApplyMsgbox");
                MessageBoxResult result = _Device.ShowMessageBox(message, applicationTitle, MessageButtons.YesNoCancel, MessageType.QUESTION, MessageBoxResult.YES);
                if (result == MessageBoxResult.YES)
                {
                    // Writes are asynchronous, so the launcher can still be dirty right after
                    // OnApplyAll returns; in that case no close happens here, and the write
                    // callback closes once the last write has answered.
                    OnApplyAll();
                    if (!_SelectedLauncher.IsDirty)
                    {
                        if (_CloseOverlay != null)
                        {
                            _CloseOverlay();
                        }
                    }
                }
                else if (result == MessageBoxResult.CANCEL)
                {
                    _IsCloseRequestFired = false;
                    return;
                }
                else
                {
                    // Answering No closes without writing, so the unapplied edits are dropped
                    // together with the launcher's pages.
                    if (_CloseOverlay != null)
                    {
                        _CloseOverlay();
                    }
                }
            }
            else
            {
                if (_CloseOverlay != null)
                {
                    _CloseOverlay();
                }
            }
        }

        private TabWidget _SelectedLauncher = null;

        /// <summary>
        /// The setter only stores the reference; the event subscriptions for a launcher are made in
        /// Launch and removed in DisposeTabControlWidget.
        /// </summary>
        public TabWidget SelectedLauncher
        {
            get { return _SelectedLauncher; }
            set { _SelectedLauncher = value; }
        }

        /// <summary>
        /// Popup window launch method, dynamically loads the widget, build it and renders the same.
        /// </summary>
        /// <param name="widgetName"></param>
        /// <param name="mode"></param>
        public void Launch(string widgetName, string mode)
        {
            if (String.IsNullOrEmpty(widgetName))
            {
                _Log.Error("OverLayPopup::Launch :Failed to launch widget, Widget name is Null or Empty", LogType.FILE);
                return;
            }

            // Makes the XAML bindings resolve against this control's own properties, such as the
            // labels, enable states and Icon.
            DataContext = this;
            InitializeIcon();
            if (string.IsNullOrEmpty(widgetName))
            {
                _Log.Error("Overlay :: Launch : Failed to launch widget. Widget name is null or Empty.", LogType.FILE);
                return;
            }
            if (_Device == null)
            {
                _Log.Error("Overlay :: Launch : Failed to launch widget. Device object is null.", LogType.FILE);
                return;
            }
            if (_Device.UIConfiguration == null)
            {
                _Log.Error("Overlay :: Launch : Failed to launch widget. UI Configuration is null.", LogType.FILE);
                return;
            }

            WidgetDefinition widgetDef = _Device.UIConfiguration.GetWidgetDefinition(widgetName) as WidgetDefinition;

            if (widgetDef == null)
            {
                _Log.Error("Overlay :: Launch : Failed to get widget definition. WidgetDefinition is null.", LogType.FILE);
                return;
            }
            // The comparison is exact and case-sensitive: "Online" gives ONLINE, while "online",
            // null or any other text gives OFFLINE.
            OperationMode opMode = mode == "Online" ? OperationMode.ONLINE : OperationMode.OFFLINE;
            IWidget selectedWidget = _Device.ControlFactory.CreateWidget(_Device, widgetDef, opMode);

            if (selectedWidget == null)
            {
                _Log.Error("Overlay :: Launch : Failed to Create widget. widget is null.", LogType.FILE);
                return;
            }
            (selectedWidget as IControl).Logger = _Log;

            // A widget that is already a tab control is used as it is. Any other widget is wrapped
            // in a new TabWidget holding a single page, so the rest of the class always
            // works with a launcher.
            if (selectedWidget is TabWidget)
            {
                _SelectedLauncher = selectedWidget as TabWidget;
                // A tab widget builds its own pages from the widget name, whereas a wrapped widget
                // is added to the new launcher through AddWidget.
                _SelectedLauncher.BuildWidget(widgetName);
            }
            else
            {
                _SelectedLauncher = new TabWidget() { Device = _Device };
                _SelectedLauncher.AddWidget(selectedWidget);
            }
            // These subscriptions keep the button states current as the user switches tabs or
            // edits values; DisposeTabControlWidget removes them.
            _SelectedLauncher.SelectionChanged += OnWidgetSelectionChanged;
            _SelectedLauncher.WidgetHotStateChanged += OnWidgetHotStateChanged;

            InitializeTitle(widgetDef.Label);
            SetButtonEnableStatus();

            txtTitle.Text = Title;

            // Routes the internal close request to OnCloseWindow; Dispose removes this
            // subscription.
            CloseOverlay += OnCloseWindow;
        }

        /// <summary>
        /// Initializes the Icon object with device icon
        /// </summary>
        private void InitializeIcon()
        {
            _Icon = null;
            if (_Device == null)
            {
                _Log.Error("Overlay::InitializeIcon: Failed to initialize Icon. Device object is Null", LogType.FILE);
                return;
            }
            if (_Device.DeviceDefinition == null)
            {
                _Log.Error("Overlay::InitializeIcon: Failed to initialize Icon. device definition is Null", LogType.FILE);
                return;
            }

            string modulePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            // The definition's Path is taken relative to the assembly directory; if Path is
            // rooted, Combine returns it unchanged.
            string imgPath = System.IO.Path.Combine(modulePath, _Device.DeviceDefinition.Path);
            if (imgPath.Contains("file:\\")) { imgPath = imgPath.Replace("file:\\", ""); }

            if (string.IsNullOrEmpty(imgPath))
            {
                _Log.Error("Overlay::InitializeIcon: Failed to initialize Icon. Invalid device Icon", LogType.FILE);
                return;
            }
            try
            {
                using (Stream iconStream = File.Open(imgPath, FileMode.Open, FileAccess.Read))
                {
                    if (iconStream != null)
                    {
                        // OnLoad decodes the whole image into memory when the frame is created, so
                        // the frame stays usable after the stream is closed.
                        _Icon = BitmapFrame.Create(iconStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        iconStream.Close();
                    }
                    else
                    {
                        _Log.Error(string.Format("Overlay::InitializeIcon:Failed to load Image Source. Unable to get stream object for the resource {0}", "devicesmall.ico"), LogType.FILE);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure to open or decode the file is logged and leaves Icon null, and
                // Launch carries on without an icon.
                _Log.Error(string.Format("OverLay::InitializeIcon.Failed to load Image Source.Exception occurred {0}", ex.Message), LogType.FILE);
            }
        }
        private void InitializeTitle(string windowName)
        {
            // The widget label is used as a resource key when a provider exists; otherwise it is
            // used as it stands.
            _Title = _Device == null || _Device.ResourceProvider == null ? windowName : _Device.ResourceProvider.GetString(windowName);
            // For example, a device named DeviceA and a label that resolves to History give
            // "DeviceA - History"; with no device name the title is just the resolved label.
            if (_Device != null && _Device.DeviceDefinition != null && !string.IsNullOrEmpty(_Device.DeviceDefinition.Name))
            {
                _Title = string.Format("{0} - {1}", _Device.DeviceDefinition.Name, _Title);
            }
        }
        /// <summary>
        /// Writes the parameter (entire widget)
        /// </summary>
        public virtual void OnApplyAll()
        {
            if (_SelectedLauncher == null)
            {
                _Log.Error("Overlay::OnApplyAll: Failed to write all widget items. Select launcher is Null", LogType.FILE);
                return;
            }
            if (_SelectedLauncher.Widgets == null)
            {
                _Log.Error("Overlay::OnApplyAll: Failed to write all widget items. Widgets is Null", LogType.FILE);
                return;
            }
            // Invalid items from all widgets are reported in a single box before any write starts.
            // A write is then started for every dirty widget, and null entries are logged and
            // skipped.
            List<IWidget> widgetSet = _SelectedLauncher.Widgets;
            bool isInvalidItemsExist = false;
            StringBuilder errorMsg = null;
            _NoOfWidgetsBeingWritten = 0;
            if (widgetSet != null)
            {
                isInvalidItemsExist = IsInvalidHotItemsExist(widgetSet, out errorMsg);
            }
            if (isInvalidItemsExist)
            {
                string invalidItems = errorMsg.ToString();
                ShowInvalidItems(invalidItems);
            }
            foreach (IWidget widget in widgetSet)
            {
                if (widget == null)
                {
                    _Log.Error("Overlay::OnApplyAll: Failed to get widget from widgetSet. Widget is Null", LogType.FILE);
                    continue;
                }
                WriteWidgetItem(widget);
            }
        }
        /// <summary>
        /// Write widget item
        /// </summary>
        /// <param name="widget"></param>
        private void WriteWidgetItem(IWidget widget)
        {
            // Starts one asynchronous write of the widget's hot items at user-request priority.
            // The callback may run off the UI thread, so the UI work inside it goes through the
            // dispatcher.
            if (widget == null)
            {
                _Log.Error("Overlay::WriteWidgetItem: Failed to write the parameters. Widget object is Null", LogType.FILE);
                return;
            }
            if (!widget.IsDirty)
            {
                return;
            }
            IWidgetController controller = (widget as IControl).Controller;
            if (controller == null)
            {
                _Log.Error("Overlay::WriteWidgetItem: Failed to write the parameters. Widget Controller object is Null", LogType.FILE);
                return;
            }
            if (_Device == null)
            {
                _Log.Error("Overlay::WriteWidgetItem: Failed to write the parameters. Device object is Null", LogType.FILE);
                return;
            }

            // The counter is raised before the call, so it already covers this write if the
            // callback runs at once. For example, three dirty widgets give 3, and the third
            // callback brings it back to 0.
            _NoOfWidgetsBeingWritten++;
            controller.WriteHotItemsAsync(Priorities.UserRequest, new DeviceWriteCallback((DpiList<WriteResult> writeResponse) =>
            {
                if (writeResponse == null)
                {
                    _Log.Error(string.Format("Overlay::WriteWidgetItem: Failed to write widget items for {0}. Write response is Null", widget), LogType.FILE);
                    return;
                }

                _NoOfWidgetsBeingWritten--;

                // Lets the controller report any errors or warnings in the response before the tab
                // styling is updated.
                controller.HandleErrorWarningMessages(writeResponse);
                // On the UI thread the tab's hot styling and the button states are updated
                // directly; otherwise the same work is queued with BeginInvoke. Either way this
                // happens only when the widget is no longer dirty, so a widget that is still dirty
                // keeps its tab highlight.
                if (this.Dispatcher.CheckAccess())
                {
                    if (!widget.IsDirty)
                    {
                        if (_SelectedLauncher != null)
                        {
                            _SelectedLauncher.ClearTabItemHotStyle(widget);
                            SetButtonEnableStatus();
                        }
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke((System.Action)delegate()
                    {
                        if (!widget.IsDirty)
                        {
                            if (_SelectedLauncher != null)
                            {
                                _SelectedLauncher.ClearTabItemHotStyle(widget);
                                SetButtonEnableStatus();
                            }
                        }
                    });
                }

                // Closes only after the last outstanding write of a close request has answered;
                // with two writes pending, the first callback leaves the count at 1 and does
                // nothing here.
                if (_IsCloseRequestFired && _NoOfWidgetsBeingWritten == 0)
                {
                    if (_CloseOverlay == null)
                    {
                        return;
                    }
                    _CloseOverlay();
                }

                if (widget != null && widget.Controller != null)
                {
                    // Hot items are cleared from the response after the close check, so this also
                    // runs when the close has just been raised.
                    widget.Controller.ClearHotItems(writeResponse);
                }
            }));
        }
        /// <summary>
        /// Method captures invalid hot items for the given widget
        /// </summary>
        /// <param name="widget"></param>
        /// <returns></returns>
        private bool IsInvalidHotItemsExist(List<IWidget> widgets, out StringBuilder errorMsg)
        {
            bool invalidItemExist = false;
            // errorMsg is assigned before any early return, so callers can call ToString on it
            // even when the result is false.
            errorMsg = new StringBuilder();
            if (widgets == null)
            {
                return invalidItemExist;
            }
            // The loop casts every entry to WidgetControl, so a list entry that is an IWidget but not a
            // WidgetControl throws here.
            foreach (WidgetControl widget in widgets)
            {
                if (widget == null || widget.Controller == null || widget.Controller.BindableItemCollection == null)
                {
                    _Log.Error("Overlay::IsInvalidHotItemsExist: Failed to get widget from widgetSet. Widget is Null", LogType.FILE);
                    continue;
                }

                // Selects the items that are DataItem instances flagged IsInvalidData; other
                // IDataItem kinds are never reported.
                List<IDataItem> invalidItemList = widget.Controller.BindableItemCollection.Where(D => D is DataItem && (D as DataItem).IsInvalidData).ToList();
                if (invalidItemList == null)
                {
                    _Log.Error(string.Format("Overlay::IsInvalidHotItemsExist: Failed to get invalid items from widget {0}. Invalid Items is Null", widget), LogType.FILE);
                    continue;
                }

                foreach (DataItem invalidDataItem in invalidItemList)
                {
                    if (invalidDataItem == null)
                    {
                        _Log.Error(string.Format("Overlay::IsInvalidHotItemsExist: Failed to get invalid item from invalid items for widget {0}. Invalid Item is Null", widget), LogType.FILE);
                        continue;
                    }

                    string strParam = "res_Parameter";
                    // The item's label, or its name when it has no definition, is used as a
                    // resource key when a provider exists.
                    string param = (invalidDataItem.Definition == null) ? invalidDataItem.Name : invalidDataItem.Definition.Label;
                    if (_Device != null && _Device.ResourceProvider != null)
                    {
                        strParam = _Device.ResourceProvider.GetString(strParam);
                        param = _Device.ResourceProvider.GetString(param);
                    }
                    // Each invalid item adds one line in the form "Parameter : label", with both
                    // parts localized when a provider exists.
                    errorMsg.Append(string.Format("{0} : {1} \n", strParam, param));
                    if (!invalidItemExist)
                    {
                        invalidItemExist = true;
                    }
                    // During a close request each invalid item is reverted: the device value, when
                    // there is one, replaces the edited value, and the item loses its hot flag and
                    // its validation error.
                    if (_IsCloseRequestFired)
                    {
                        //discarding item values
                        if (invalidDataItem.DeviceValue != null)
                        {
                            invalidDataItem.Value = invalidDataItem.DeviceValue;
                        }
                        invalidDataItem.IsHot = false;
                        invalidDataItem.ValidationError = null;
                    }
                }
            }
            return invalidItemExist;
        }

        private void ShowInvalidItems(string invalidItems)
        {
            // Nothing is shown when there is no device or resource provider.
            string errorMsg = "res_CharacterDoesNotMatchInputMask";
            if (_Device != null && _Device.ResourceProvider != null)
            {
                errorMsg = _Device.ResourceProvider.GetString("res_CharacterDoesNotMatchInputMask");
                string title = _Device.ResourceProvider.GetString("res_ApplicationTitle");
                // The box shows the localized header, a blank line, and then the lines built by
                // IsInvalidHotItemsExist.
                _Device.ShowMessageBox(string.Format("{0} \n\n {1}", errorMsg, invalidItems), title,
                    MessageButtons.OK, MessageType.ERROR, MessageBoxResult.OK);
            }
        }


        /// <summary>
        /// Dispose the TabWidget object.
        /// </summary>
        public void DisposeTabControlWidget()
        {
            // The handlers are removed before Dispose so that the disposed launcher cannot call
            // back into this overlay; after the field is cleared, the button handlers log and
            // return.
            if (_SelectedLauncher != null)
            {
                _SelectedLauncher.SelectionChanged -= OnWidgetSelectionChanged;
                _SelectedLauncher.WidgetHotStateChanged -= OnWidgetHotStateChanged;
                _SelectedLauncher.Dispose();
                _SelectedLauncher = null;
            }
        }
        /// <summary>
        /// Set the Apply, ApplyAll button enable/disable state
        /// </summary>
        private void SetButtonEnableStatus()
        {
            // Both buttons start disabled and stay disabled for an observer device.
            IsApplyButtonEnabled = false;
            IsApplyAllButtonEnabled = false;
            if (_Device != null && _Device.IsObserver)
                return;
            // Off the UI thread the whole method is queued on the dispatcher and runs again there,
            // so the enable states are worked out only on the UI thread.
            if (this.Dispatcher.CheckAccess())
            {
                if (_SelectedLauncher != null)
                {
                    if (_SelectedLauncher.ActiveWidget != null)
                    {
                        IWidget activeWidget = _SelectedLauncher.ActiveWidget;
                        if (activeWidget != null || !string.IsNullOrEmpty(activeWidget.WidgetName))
                        {
                            IsApplyButtonEnabled = activeWidget.IsDirty;
                        }
                    }

                    // Apply All is enabled only when there is more than one widget, so a single
                    // wrapped widget leaves it disabled even when that widget is dirty. The loop
                    // stops at the first dirty widget.
                    if (_SelectedLauncher.Widgets != null && _SelectedLauncher.Widgets.Count > 1)
                    {
                        List<IWidget> widgetSet = _SelectedLauncher.Widgets;
                        foreach (IWidget widget in widgetSet)
                        {
                            if (widget != null && widget.IsDirty)
                            {
                                IsApplyAllButtonEnabled = widget.IsDirty;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke((System.Action)delegate()
                {
                    SetButtonEnableStatus();
                });
            }
        }

        private void OnWidgetHotStateChanged()
        {
            SetButtonEnableStatus();
        }

        private void OnWidgetSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetButtonEnableStatus();
        }

        /// <summary>
        /// Closes the launcher
        /// </summary>
        private void OnCloseWindow()
        {
            // Runs for every close request: the launcher's pages are removed first, and then the
            // host is told through CloseOverlayClicked. The launcher itself is disposed later,
            // through Dispose.
            if (_SelectedLauncher != null)
            {
                _SelectedLauncher.RemoveAll();
            }
            if (_CloseOverlayClicked != null)
                _CloseOverlayClicked(this);
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // After handlers and named elements are released, a full garbage collection is forced
            // and waited for before Dispose returns.
            Dispose(true);
            GC.Collect();
            GC.WaitForFullGCComplete();
        }

        private void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // Handlers are detached before the launcher and the named elements are released,
                // so no event reaches a half-released overlay.
                if (svOverlay != null)
                {
                    svOverlay.PreviewMouseWheel -= OnPreviewMouseWheel;
                }
                CloseOverlay -= OnCloseWindow;
                DisposeTabControlWidget();
                if (_Device != null && _Device.ResourceProvider != null)
                {
                    _Device.ResourceProvider.LanguageChanged -= OnLanguageChanged;
                }

                // svOverlay is set to null below, so a second Dispose skips clearing the binding
                // and unregistering the names.
                if (svOverlay != null)
                {
                    BindingOperations.ClearBinding(popupContent, ContentControl.ContentProperty);
                    this.UnregisterName("popupContent");
                    popupContent = null;

                    this.UnregisterName("svOverlay");
                    svOverlay = null;
                }
            }
        }
        #endregion
    }
}
