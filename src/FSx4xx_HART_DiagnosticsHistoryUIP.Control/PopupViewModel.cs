namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    #region UIF References
    using uFdiUIP.Core;
    using uFdiUIP.Core.Configuration;
    using uFdiUIP.Core.Data;
    using uFdiUIP.Core.Device;
    using uFdiUIP.Core.Log;
    using uFdiUIP.Core.UI;
    using uFdiUIP.DataTypes;
    using MessageBoxResult = uFdiUIP.Core.Common.MessageBoxResult;
    #endregion
    #region WPF References
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using uFdiUIP.Service;
    using System.Windows;
    using uFdiUIP.Core.Common;
    #endregion

    /// <summary>
    /// Represents the popup window view model
    /// </summary>
    public class PopupViewModel : DPIBase
    {
        #region Private Variables

        /// <summary>
        /// Object of type <see cref="TabWidget"/> represents the tab control widget
        /// </summary>
        private TabWidget _SelectedLauncher = null;

        /// <summary>
        /// Field to keep track of number of widgets for which write is currently in progress
        /// </summary>
        private int _NoOfWidgetsBeingWritten = 0;

        /// <summary>
        /// Bool value to indicate if close button is clicked
        /// </summary>
        private bool _IsCloseRequestFired = false;

        /// <summary>
        /// represents the device object of type <see cref="IDeviceModel"/>
        /// </summary>
        public IDeviceModel _Device = null;

        /// <summary>
        /// represents the logger object of type <see cref="ILogger"/>
        /// </summary>
        public ILogger _Log = null;

        /// <summary>
        /// Instance of String contains Apply label
        /// </summary>
        private string _ApplyLabel = string.Empty;

        /// <summary>
        /// Instance of String contains ApplyAll label
        /// </summary>
        private string _ApplyAllLabel = string.Empty;

        /// <summary>
        /// Instance of String contains Close label
        /// </summary>
        private string _CloseLabel = string.Empty;

        /// <summary>
        /// Instance of boolean contains apply button enabled status
        /// </summary>
        private bool _IsApplyButtonEnabled = false;

        /// <summary>
        /// Instance of boolean contains applyall button enabled status
        /// </summary>
        private bool _IsApplyAllButtonEnabled = false;

        /// <summary>
        /// Field that holds the value of property Title
        /// </summary>
        private string _Title = string.Empty;

        /// <summary>
        /// Field that holds the value of property Icon
        /// </summary>
        private BitmapFrame _Icon = null;

        /// <summary>
        /// The dispatcher of the UI thread, which creates the view model and its window; write
        /// callbacks and hot-state changes from other threads are passed to it
        /// </summary>
        private readonly Dispatcher _Dispatcher = Dispatcher.CurrentDispatcher;

        #region Events

        /// <summary>
        /// Reference to event that is raised when foreground window is changed
        /// </summary>
        private ForegroundWindowDelegate _ForegroundWindowChanged = null;

        /// <summary>
        /// Reference to event that is raised when window is closed
        /// </summary>
        private CloseWindowDelegate _CloseWindow = null;

        /// <summary>
        /// Reference to event that is raised when window gets focus
        /// </summary>
        private ParentWindowHandlerDelegate _ParentWindowHandler = null;

        /// <summary>
        /// Reference to event that is raised when window lost the focus
        /// </summary>
        private BackWindowToFrontDelegate _BackWindowToFront = null;

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of <see cref="PopupViewModel"/> class
        /// </summary>
        public PopupViewModel()
            : base(null)
        {            
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the Apply button's label.
        /// </summary>
        public string ApplyLabel
        {
            get
            {
                // The label is fetched from the resources on each read and the last value is kept,
                // so it falls back to the empty string or the previous text when no provider is
                // present.
                if (_Device != null && _Device.ResourceProvider != null)
                {
                    _ApplyLabel = _Device.ResourceProvider.GetString("res_Apply");
                }

                return _ApplyLabel;
            }
        }

        /// <summary>
        /// Gets the ApplyAll button's label.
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

        /// <summary>
        /// Gets the Close button's label.
        /// </summary>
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

        /// <summary>
        /// This Property is used to identify Apply button status
        /// </summary>
        public bool IsApplyButtonEnabled
        {
            get
            {
                return _IsApplyButtonEnabled;
            }
            set
            {
                _IsApplyButtonEnabled = value;
                OnPropertyChanged("IsApplyButtonEnabled");
            }
        }

        /// <summary>
        /// This Property is used to identify ApplyAll button status
        /// </summary>
        public bool IsApplyAllButtonEnabled
        {
            get
            {
                return _IsApplyAllButtonEnabled;
            }
            set
            {
                _IsApplyAllButtonEnabled = value;
                OnPropertyChanged("IsApplyAllButtonEnabled");
            }
        }

        /// <summary>
        /// Gets the title of the window
        /// </summary>
        public string Title
        {
            get
            {
                return _Title;
            }
        }

        /// <summary>
        /// Gets the Icon of the window
        /// </summary>
        public BitmapFrame Icon
        {
            get
            {
                return _Icon;
            }
        }

        /// <summary>
        /// Gets the content of the window
        /// </summary>
        public FrameworkElement Content
        {
            get
            {
                return _SelectedLauncher;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when foreground window is changed
        /// </summary>
        public event ForegroundWindowDelegate ForegroundWindowChanged
        {
            add
            {
                _ForegroundWindowChanged += value;
            }
            remove
            {
                _ForegroundWindowChanged -= value;
            }
        }

        /// <summary>
        /// Occurs when window is closed
        /// </summary>
        public event CloseWindowDelegate CloseWindow
        {
            add
            {
                _CloseWindow += value;
            }
            remove
            {
                _CloseWindow -= value;
            }
        }

        /// <summary>
        /// Occurs when window gets focus
        /// </summary>
        public event ParentWindowHandlerDelegate ParentWindowHandler
        {
            add
            {
                _ParentWindowHandler += value;
            }
            remove
            {
                _ParentWindowHandler -= value;
            }
        }

        /// <summary>
        /// Occurs when window loses the focus
        /// </summary>
        public event BackWindowToFrontDelegate BackWindowToFront
        {
            add
            {
                _BackWindowToFront += value;
            }
            remove
            {
                _BackWindowToFront -= value;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Initializes the Icon from the package
        /// </summary>
        private void InitializeIcon()
        {
            _Icon = null;

            if (_Device == null)
            {                
                _Log.Error("PopupViewModel::InitializeIcon: Failed to initialize Icon. Device object is Null", LogType.General);
                return;
            }                        
            if (_Device.Package == null)
            {              
                _Log.Error("PopupViewModel::InitializeIcon: Failed to initialize Icon. Package object is Null", LogType.General);
                return;
            }
         
            // A missing icon resource only logs an error and leaves Icon null; the window opens
            // without it.
            using (Stream stream = _Device.Package.GetFileStream("devicesmall.ico"))
            {
                if (stream != null)
                {
                    this._Icon = BitmapFrame.Create(stream);
                    stream.Close();
                }
                else
                {                    
                    _Log.Error(string.Format("PopupViewModel::InitializeIcon:Failed to load Image Source. Unable to get stream object for the resource {0}", "devicesmall.ico"), LogType.General);
                }
            }            
        }

        /// <summary>
        /// Initializes the Title
        /// </summary>
        /// <param name="windowName">refers <see cref="string"/> to the window name</param>
        private void InitializeTitle(string windowName)
        {
            // Without a resource provider the window name itself becomes the title; with a
            // definition name it is prefixed, e.g. "Device - Window".
            this._Title = _Device != null && _Device.ResourceProvider != null ? _Device.ResourceProvider.GetString(windowName) : windowName;

            if (_Device != null && _Device.DeviceDefinition != null && !string.IsNullOrEmpty(_Device.DeviceDefinition.Name))
            {
                this._Title = string.Format("{0} - {1}", _Device.DeviceDefinition.Name, _Title);
            }
        }

        /// <summary>
        /// Writes the items of all widgets
        /// </summary>
        public virtual void OnApplyAll()
        {
            bool isInvalidItemsExist = false;

            if (_SelectedLauncher == null)
            {
                _Log.Error("PopupViewModel::OnApplyAll: Failed to write all widget items. Select launcher is Null", LogType.General);
                return;
            }           

            if (_SelectedLauncher.Widgets == null)
            {
                _Log.Error("PopupViewModel::OnApplyAll: Failed to write all widget items. Widgets is Null", LogType.General);
                return;
            }

            List<IWidget> widgets = _SelectedLauncher.Widgets;
            StringBuilder errorMsg = null;

            // The pending-write counter restarts for each apply, so counts from an earlier apply
            // are discarded.
            _NoOfWidgetsBeingWritten = 0;
            if (widgets != null)
            {
                isInvalidItemsExist = IsInvalidHotItemsExist(widgets, out errorMsg);                
            }

            // Invalid items are reported but writing still goes on; WriteWidgetItem skips widgets
            // that are not dirty.
            if (isInvalidItemsExist)
            {
                string invalidItems = errorMsg.ToString();
                ShowInvalidItems(invalidItems);
            }

            foreach (IWidget widget in widgets)
            {
                if (widget == null)
                {
                    _Log.Error("PopupViewModel::OnApplyAll: Failed to get widget from widgetSet. Widget is Null", LogType.General);
                    continue;
                }
               
                WriteWidgetItem(widget);
            }
        }

        /// <summary>
        /// Writes only the items of the selected widget
        /// </summary>
        public virtual void OnApply()
        {
            // The counter is reset before the null checks, so even a failed apply clears the
            // pending-write count.
            _NoOfWidgetsBeingWritten = 0;

            if (_SelectedLauncher == null)
            {
                _Log.Error("PopupViewModel::OnApply: Failed to write widget items. Select launcher is Null", LogType.General);
                return;
            }
                        
            if (_SelectedLauncher.ActiveWidget == null)
            {
                _Log.Error("PopupViewModel::OnApply: Failed to write widget items. Active Widget is Null", LogType.General);
                return;
            }

            // The active widget is wrapped in a list so the same validation path as OnApplyAll can
            // be reused.
            List<IWidget> widgets = new List<IWidget>();
            widgets.Add(_SelectedLauncher.ActiveWidget);
            StringBuilder errorMsg = null;
            bool isInvalidItemsExist = IsInvalidHotItemsExist(widgets, out errorMsg);

            if (isInvalidItemsExist)
            {
                string invalidItems = errorMsg.ToString();
                ShowInvalidItems(invalidItems);               
            }
            
            WriteWidgetItem(_SelectedLauncher.ActiveWidget);
        }

        /// <summary>
        /// Closes the popup window
        /// </summary>
        public virtual void OnCancel()
        {
            if (_SelectedLauncher == null)
            {
                _Log.Error("PopupWindow::OnCancel: Failed to close popup window. Select launcher is Null", LogType.General);
                return;
            }
            
            // The flag is set before the dirty check so that IsInvalidHotItemsExist, reached
            // through OnApplyAll, resets invalid items, and the write callbacks know to close the
            // window once all writes finish.
            _IsCloseRequestFired = true;

            if (_SelectedLauncher.IsDirty)
            {
                // The device and its resource provider are used here without a null check, unlike
                // elsewhere in this class.
                string applicationTitle = _Device.ResourceProvider.GetString("res_ApplicationTitle"); // Present the Notification to user
                MessageBoxResult result = _Device.ShowMessageBox("res_ApplyMsgbox", applicationTitle, MessageButtons.YesNoCancel, MessageType.Question, MessageBoxResult.Yes);                                               

                if (result == MessageBoxResult.Yes)
                {
                    // After OnApplyAll the launcher is still dirty while async writes are pending;
                    // the window then closes from the write callback instead of here.
                    OnApplyAll(); // UserSelects Yes

                    if (!_SelectedLauncher.IsDirty)
                    {
                        if (_CloseWindow != null)
                        {
                            _CloseWindow.Invoke(); // UserSelects Yes
                        }
                    }
                    if (_BackWindowToFront != null)
                    {
                        _BackWindowToFront.Invoke(); // Bring DTM in to Focus
                    }                    
                }
                else if(result == MessageBoxResult.Cancel)
                {
                    // Cancel withdraws the close request so later writes neither close the window
                    // nor roll back invalid entries.
                    _IsCloseRequestFired = false;

                    if (_ParentWindowHandler != null)
                    {
                        _ParentWindowHandler.Invoke();//UserSelects Cancel
                    }
                } 
                else 
                {
                    if (_CloseWindow != null)
                    {
                        _CloseWindow.Invoke(); // UserSelects No
                    }

                    if (_BackWindowToFront != null)
                    {
                        _BackWindowToFront.Invoke(); // Bring DTM in to Focus
                    }
                }
            }
            else
            {
                if (_CloseWindow != null)
                {
                    _CloseWindow.Invoke(); 
                }                
            }
        }

        /// <summary>
        /// Write Items of the widget
        /// </summary>
        /// <param name="widget">Widget object</param>
        private void WriteWidgetItem(IWidget widget)
        {
            if (widget == null)
            {
                _Log.Error("PopupViewModel::WriteWidgetItem: Failed to write the parameters. Widget object is Null", LogType.General);
                return;
            }

            // Clean widgets are skipped without touching the counter, so they never hold the
            // window open.
            if (!widget.IsDirty)
            {
                return;
            }

            if (widget.Controller == null)
            {
                _Log.Error("PopupViewModel::WriteWidgetItem: Failed to write the parameters. Widget Controller object is Null", LogType.General);
                return;
            }

            if (_Device == null)
            {
                _Log.Error("PopupViewModel::WriteWidgetItem: Failed to write the parameters. Device object is Null", LogType.General);
                return;
            }
            _NoOfWidgetsBeingWritten++;
           
            // The counter is raised before the async write starts and lowered in the callback, so
            // the close check below fires only after the last outstanding write answers; a null
            // response returns before the decrement, which leaves the count above zero and the
            // window open.
            widget.Controller.WriteHotItemsAsync(Priorities.Normal, (writeResponse) =>
            {
                if (writeResponse == null)
                {
                    _Log.Error(string.Format("PopupViewModel::WriteWidgetItem: Failed to write widget items for {0}. Write response is Null", widget), LogType.General);
                    return;
                }
                

                bool errorExist;
                // The decrement precedes the error handling so that later steps in this callback
                // see the count with this write already finished.
                _NoOfWidgetsBeingWritten--;
                errorExist = widget.Controller.HandleErrorWarningMessages(writeResponse);  
                // The callback may arrive off the UI thread; the same error routing and tab-style
                // clearing run either inline or marshalled through BeginInvoke, so both branches
                // must be kept in step.
                if (_Dispatcher.CheckAccess())
                {
                    if (errorExist)
                    {
                        if (_ForegroundWindowChanged != null)
                        {
                            _ForegroundWindowChanged();     // Route to DTM Window
                        }
                    }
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
                    _Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (errorExist)
                        {
                            if (_ForegroundWindowChanged != null)
                            {
                                _ForegroundWindowChanged();     // Route to DTM Window
                            }
                        }
                        if (!widget.IsDirty)
                        {
                            if (_SelectedLauncher != null)
                            {
                                _SelectedLauncher.ClearTabItemHotStyle(widget);
                                SetButtonEnableStatus();
                            }
                        }
                    }));

                }

                // Closing happens here only when the close request came from OnCancel's Yes choice
                // and no other widget write is still pending; the marshalled UI work above may not
                // have run yet when this fires.
                if (_IsCloseRequestFired && _NoOfWidgetsBeingWritten == 0)
                {
                    if (_CloseWindow != null)
                    {
                        _CloseWindow(); // UserSelects Apply
                    }
                }            
                
                // Clear the hot items only after checking for the errors
                if(widget != null && widget.Controller != null)
                {               
                    widget.Controller.ClearHotItems(writeResponse);
                }               
            });
        }

        /// <summary>
        /// To display invalid items in Messagebox
        /// </summary>
        /// <returns>returns true if IsHot and Validation Error exists for any widget items further more defines the error</returns>
        private bool IsInvalidHotItemsExist(List<IWidget> widgets, out StringBuilder errorMsg)
        {
            bool isInvalidItemsExist = false;            
            errorMsg = new StringBuilder();            

            if (widgets == null)
            {
                return isInvalidItemsExist;
            }

            // The loop casts each entry to WidgetControl; an IWidget of another type would throw here
            // rather than be skipped by the null check.
            foreach (WidgetControl eachWidget in widgets)
            {
                if (eachWidget == null || eachWidget.Controller == null || eachWidget.Controller.BindableItemCollection == null)
                {
                    _Log.Error("PopupViewModel::IsInvalidHotItemsExist: Failed to get widget from widgetSet. Widget is Null", LogType.General);
                    continue;
                }               

                // Only DataItem instances flagged IsInvalidData are collected; other IDataItem
                // kinds are ignored.
                List<IDataItem> invalidItemList = eachWidget.Controller.BindableItemCollection.Where(D => (D is DataItem) && (D as DataItem).IsInvalidData).ToList();

                if (invalidItemList == null)
                {
                    _Log.Error(string.Format("PopupViewModel::IsInvalidHotItemsExist: Failed to get invalid items from widget {0}. Invalid Items is Null", eachWidget), LogType.General);
                    continue;
                }

                foreach (DataItem item in invalidItemList)
                {                   
                    if (item == null)
                    {
                        _Log.Error(string.Format("PopupViewModel::IsInvalidHotItemsExist: Failed to get invalid item from invalid items for widget {0}. Invalid Item is Null", eachWidget), LogType.General);
                        continue;
                    }
                    string resItem = "res_Parameter";
                    // The label comes from the definition when present, else the raw item name;
                    // either is then used as a resource key, so an unlocalised name reaches the
                    // message as given.
                    string itemName = item.Definition == null ? item.Name : (item.Definition as ConfigurationElement).Label;
                     
                    if (_Device != null && _Device.ResourceProvider != null)
                    {
                        resItem = _Device.ResourceProvider.GetString(resItem);
                        itemName = _Device.ResourceProvider.GetString(itemName);
                    }
                    
                    // Each invalid item adds one line, e.g. two items give "Parameter : A
                    // \nParameter : B \n".
                    errorMsg.Append(String.Format("{0} : {1} \n", resItem, itemName));
                    if (!isInvalidItemsExist)
                    {
                        isInvalidItemsExist = true;
                    }

                    // While a close is in progress, invalid entries are rolled back to the device
                    // value and their hot and validation state is reset, so the widget no longer
                    // counts as dirty for those items and the close can go ahead.
                    if (_IsCloseRequestFired)
                    {
                        if (item.DeviceValue != null)
                        {
                            item.Value = item.DeviceValue;
                        }

                        item.IsHot = false;
                        item.ValidationError = null;
                    }
                }
            }
            return isInvalidItemsExist;
        }

        /// <summary>
        /// To display invalid items to end user
        /// </summary>
        /// <param name="invalidItems">Invalid Items (Hot and Validation error)</param>
        private void ShowInvalidItems(string invalidItems)
        {
            string message = "res_CharacterDoesNotMatchInputMask";
            
            if (_Device != null && _Device.ResourceProvider != null)
            {
                message = _Device.ResourceProvider.GetString("res_CharacterDoesNotMatchInputMask");
                string applicationTitle = _Device.ResourceProvider.GetString("res_ApplicationTitle");
                // The warning uses an OK button only, so its result does not change the flow;
                // without a resource provider no box is shown, but the parent window handler is
                // still raised.
                _Device.ShowMessageBox(string.Format("{0} \n\n{1}", message, invalidItems), applicationTitle, MessageButtons.OK, MessageType.Warning, MessageBoxResult.No);                                
            }

            if (_ParentWindowHandler != null)
            {
                _ParentWindowHandler();
            }
        }

        /// <summary>
        /// Verifies the hot items to enable or disable the apply and apply all buttons
        /// </summary>
        private void SetButtonEnableStatus()
        {
            // Both buttons are switched off first, so any early exit or missing launcher leaves
            // them disabled.
            IsApplyButtonEnabled = false;
            IsApplyAllButtonEnabled = false;

            // When not on the dispatcher thread the method re-queues itself through BeginInvoke
            // and the UI-bound properties are set there.
            if (_Dispatcher.CheckAccess())
            {
                if (_SelectedLauncher != null)
                {
                    if (_SelectedLauncher.ActiveWidget != null)
                    {
                        IWidget widget = _SelectedLauncher.ActiveWidget;
                        if ((widget != null) || (!string.IsNullOrEmpty(widget.WidgetName)))
                        {
                            IsApplyButtonEnabled = widget.IsDirty;
                        }
                    }

                    // Apply All is offered only when there is more than one widget; with a single
                    // tab only Apply applies.
                    if (_SelectedLauncher.Widgets != null && _SelectedLauncher.Widgets.Count > 1)
                    {
                        foreach (IWidget widget in _SelectedLauncher.Widgets)
                        {
                            if (widget != null && widget.IsDirty)
                            {
                                // One dirty widget is enough to enable Apply All, so the loop
                                // stops at the first match.
                                IsApplyAllButtonEnabled = widget.IsDirty;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                _Dispatcher.BeginInvoke(new Action(() =>
                {
                    SetButtonEnableStatus();
                }));
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Launches the widget set and registers the widget events
        /// </summary>
        public bool Launch(String widgetSetName)
        {
            // The icon is loaded before the argument checks, so it is attempted even when launch
            // fails; with a null device it logs and leaves the icon null.
            InitializeIcon();
            if (string.IsNullOrEmpty(widgetSetName))
            {
                _Log.Error("PopupViewModel :: Launch : Failed to launch widget. Widget name is null or Empty.", LogType.General);
                return false;
            }

            if (_Device == null)
            {
                _Log.Error("PopupViewModel :: Launch : Failed to launch widget. Device object is null.", LogType.General);
                return false;
            }

            if (_Device.UIConfiguration == null)
            {
                _Log.Error("PopupViewModel :: Launch : Failed to launch widget. UI Configuration is null.", LogType.General);
                return false;
            }

            WidgetDefinition widgetDef = _Device.UIConfiguration.GetWidgetDefinition(widgetSetName) as WidgetDefinition;
            if (widgetDef == null)
            {
                _Log.Error("PopupViewModel :: Launch : Failed to get widget definition. WidgetDefinition is null.", LogType.General);
                return false;
            }

            IWidget selectedWidget = _Device.ControlFactory.CreateWidget(_Device, widgetDef, OperationMode.Online);
            if (selectedWidget == null)
            {
                _Log.Error("PopupViewModel :: Launch : Failed to create widget. Widget is null.", LogType.General);
                return false;
            }

            // A widget that is already a tab control is used as it is. Any other widget is wrapped
            // in a new TabWidget holding a single page.
            if (selectedWidget is TabWidget)
            {
                _SelectedLauncher = selectedWidget as TabWidget;
                _SelectedLauncher.BuildWidget(widgetSetName);
            }
            else
            {
                _SelectedLauncher = new TabWidget() { Device = _Device };
                _SelectedLauncher.AddWidget(selectedWidget);
            }

            // The handlers subscribed here are removed in DisposeTabControlWidget.
            _SelectedLauncher.SelectionChanged += this.OnWidgetSelectionChanged;
            _SelectedLauncher.WidgetHotStateChanged += this.OnWidgetHotStateChanged;   
            
            InitializeTitle(widgetDef.Label);
            SetButtonEnableStatus();

            return true;
        }

        /// <summary>
        /// Apply and ApplyAll button enable status will be changed
        /// </summary>
        private void OnWidgetHotStateChanged()
        {
            SetButtonEnableStatus();
        }

        /// <summary>
        /// Apply and ApplyAll button enable status will be changed
        /// </summary>
        /// <param name="sender">refers the sender</param>
        /// <param name="e">refers <see cref="System.Windows.Controls.SelectionChangedEventArgs"/></param>
        private void OnWidgetSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SetButtonEnableStatus();
        }

        /// <summary>
        /// To Dispose TabWidget and deregister widget events
        /// </summary>
        public void DisposeTabControlWidget()
        {
            if (this._SelectedLauncher != null)
            {
                // Handlers are detached before Dispose so no button-state update reaches a
                // launcher that is being torn down.
                this._SelectedLauncher.SelectionChanged -= this.OnWidgetSelectionChanged;
                this._SelectedLauncher.WidgetHotStateChanged -= this.OnWidgetHotStateChanged;

                _SelectedLauncher.Dispose();
                _SelectedLauncher = null;
            }
        }
        #endregion

        #region Delegates


        /// <summary>
        /// Event handler for closing the window
        /// </summary>
        public delegate void CloseWindowDelegate();

        /// <summary>
        /// Event handler for foreground window
        /// </summary>
        public delegate void ForegroundWindowDelegate();

        /// <summary>
        /// Event handler for Window will gets focus
        /// </summary>
        public delegate void ParentWindowHandlerDelegate();

        /// <summary>
        /// Event handler for Window will lose focus
        /// </summary>
        public delegate void BackWindowToFrontDelegate();
        #endregion        
    }
}
