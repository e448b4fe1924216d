using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using uFdiUIP.Core.Common;
using uFdiUIP.DataTypes;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Log;
using uFdiUIP.Core;
using uFdiUIP.Core.UI;
using uFdiUIP.Service;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using uFdiUIP.Core.Delegates;
using MessageBoxResult = uFdiUIP.Core.Common.MessageBoxResult;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Class implements IDeviceUIVIew and calls necessay methods for launching widgets
    /// and handling all top level methods from DTMHost
    /// </summary>
    public partial class DeviceUIView : UserControl, IDeviceUIView, IDisposable
    {
        #region Events

        /// <summary>
        /// For closing the dialog
        /// </summary>
        public event CloseEventDelegate Close
        {
            add { this._OnClose += value; }
            remove { this._OnClose -= value; }
        }

        public delegate void OutlookBarTreeView_Selected(MenuDefinitionData menuSelected);

        /// <summary>
        /// Event for menu selection
        /// </summary>
        public event OutlookBarTreeView_Selected MenuSelected
        {
            add { this._MenuSelected += value; }
            remove { this._MenuSelected -= value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Method initializes the components of the view and hooks the menu selection.
        /// </summary>
        public DeviceUIView()
        {
            InitializeComponent();
            // The constructor wires the view's own handler into MenuSelected, so raising
            // _MenuSelected from the tree always reaches OnNavigatorBarMenuSelected plus any
            // external subscribers.
            MenuSelected += new OutlookBarTreeView_Selected(OnNavigatorBarMenuSelected);
            // Cycle keeps Tab focus inside this control instead of letting it leave the hosted
            // panel.
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Cycle);
        }

        /// <summary>
        /// Method initializes device user control view.
        /// </summary>
        /// <param name="device">Receevices the device instance</param>
        /// <param name="logger">Receives the logger instance</param>
        /// <param name="dtmName">Receives the dtm name</param>
        /// <param name="dtmVersion">Receives the dtm version</param>
        public DeviceUIView(IDeviceModel device, ILogger logger, string dtmName, string dtmVersion) : this()
        {
            _Log = logger;
            _Device = device;
            _Package = _Device.Package;
            this.dtmname = dtmName;
            this.dtmversion = dtmVersion;
            // The theme dictionary is merged before Initialize builds the view model, so widgets
            // created later can resolve styles from it.
            InitializeControlDictionary();
            // Popup and method widgets that a control asks the device model for are shown over the view.
            _Device.PopupRequested += OnLaunchPopup;
            _Device.MethodRequested += OnLaunchMethod;
        }

        /// <summary>
        /// Shows the popup widget over the view (ctcPopup).
        /// </summary>
        private void OnLaunchPopup(string widgetName)
        {
            Overlay overlay = new Overlay(_Device, _Log);
            overlay.CloseOverlayClicked += OnCloseOverlay;
            overlay.Launch(widgetName, "Online");
            ctcPopup.Content = overlay;
        }

        /// <summary>
        /// Runs the method widget over the view (ctcPopup); its Finish closes it.
        /// </summary>
        private void OnLaunchMethod(string widgetName)
        {
            MethodOverlay overlay = new MethodOverlay(_Device, _Log);
            overlay.CloseMethodOverlayClicked += OnCloseOverlay;
            ctcPopup.Content = overlay;
            overlay.LaunchMethodWidget(widgetName, "Online");
        }

        /// <summary>
        /// Removes the popup or method overlay and activates the widget shown again (the control deactivated it); the
        /// popup or method may have changed the device, so the diagnostics history is read again.
        /// </summary>
        private void OnCloseOverlay(object sender)
        {
            (ctcPopup.Content as IDisposable)?.Dispose();
            ctcPopup.Content = null;
            IWidget widget = ViewModel?.SelectedLauncher as IWidget;
            widget?.ActivateWidget();
            (widget?.Controller?.GetControl("DiagnosticsHistory") as DiagnosticsHistoryControl)?.LoadDiagnosticsHistory();
        }

        /// <summary>
        /// Method initializes the view model depending on the current menu.
        /// It calls top tree menu and loads current menu item widgets.
        /// </summary>
        /// <param name="menuName">Receives the widget name</param>
        /// <returns>Returns true if initialization is successfuly.</returns>
        public bool Initialize(string menuName)
        {
            bool retval = false;

            if (_Device == null)
            {
                _Log.Error("DeviceView::Initialize: Failed to initialize the view. Device Pinter is null", LogType.FILE);
                return retval;
            }

            if (_Device.UIConfiguration == null)
            {
                _Log.Error("DeviceView::Initialize: Failed to initialize the view. UI Configuration Pinter is null", LogType.FILE);
                return retval;
            }
            MenuGroupDefinition menuGroupDefinition = _Device.UIConfiguration.GetMenuGroupDefinition(menuName);

            if (menuGroupDefinition == null)
            {
                _Log.Error(string.Format("DeviceView::Initialize: Failed to initialize the view. MenuGroupDefinition is not found " +
                    "for the menu {0}", menuName), LogType.FILE);
                return retval;
            }

            // Success is reported once the menu group is found; later failures in the view host
            // are only logged and do not change the result.
            retval = true;

            //Initialize view model
            ViewModel = new DeviceViewModel(menuGroupDefinition, _Device, _Log);

            //Sets the header section with Dtm name and Dtm version
            ViewModel.LoadHeaderSection(dtmname, dtmversion);

            //Initializes the view host for loading the widgets
            InitializeViewHost();

            return retval;
        }

        /// <summary>
        /// Refresh the view
        /// </summary>
        public void Refresh()
        {
            //call view model's refresh method.
            if (ViewModel != null)
            {
                ViewModel.Refresh();
            }

        }

        /// <summary>
        /// Method implementation for Prepare to Release
        /// </summary>
        /// <returns>Return type as bool</returns>
        public bool PrepareToRelease()
        {
            // Release is never blocked: every path returns true, whether the user answers yes or
            // no and whether or not writes succeed.
            const Boolean retval = true;
            if (!IsDirty)
            {
                // With no dirty launcher, no prompt is shown and nothing is written.
                return retval;
            }

            if (_Device == null || _Device.ResourceProvider == null)
            {
                return retval;
            }

            string message = _Device.ResourceProvider.GetString("res_ApplyMsgbox");
            string title = _Device.ResourceProvider.GetString("res_ApplicationTitle");

            MessageBoxResult selection = _Device.ShowMessageBox(message,
                                                                    title,
                                                                    MessageButtons.YESNO,
                                                                    MessageType.INFORMATION,
                                                                    MessageBoxResult.YES);

            if (selection == MessageBoxResult.YES)
            {
                if (ViewModel != null && ViewModel.SelectedLauncher != null)
                {
                    // Only the widgets of the currently selected launcher are written; dirty
                    // values in launchers not on screen are not covered here.
                    List<IWidget> widgets = (ViewModel.SelectedLauncher as IWidget).Widgets;
                    foreach (IWidget widget in widgets)
                    {
                        // Null or clean widgets are skipped so only changed values are sent.
                        if (widget == null || !widget.IsDirty)
                        {
                            continue;
                        }
                        DpiList<WriteSpecifier> hotItems = widget.Controller.GetHotItems();
                        OperationContext operationContext = new OperationContext
                        {
                            OperationMode = widget.Mode,
                            Priority = Priorities.SYNCHRONOUS
                        };
                        //params:- Operation, success/failure, widget(for extended widget)
                        IAsyncResult result = _Device.Write(operationContext, hotItems,
                        (DpiList<WriteResult> writeResult) =>
                        {
                        });
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Method implementation for Online State Changed
        /// </summary>
        /// <param name="state">Return type "bool" implementation for autoevent</param>
        public void OnOnlineStateChanged(bool state)
        {

            // The state flag and IsEnabled are set on the calling thread before the widget
            // updates, which are queued to the UI thread.
            ViewModel.IsOnlineStateChangeFired = true;
            ViewModel.IsEnabled = state;
            //needs to access dispatchar for updating widget in UI
            //Updating the UI must happen on the UI thread
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
        new Action(() =>
        {

            //Updating the UI for tabcontrolwidget
            foreach (TabWidget item in ViewModel.WidgetSetLauncherMap)
            {
                if (item != null)
                {
                    item.SetEnableState(state);
                }
            }

            if (_Device != null && _Device.WidgetCollection != null)
            {
                foreach (IWidgetController controller in _Device.WidgetCollection)
                {
                    if (controller == null || controller.Widget == null)
                    {
                        continue;
                    }
                    // A controller whose widget does not implement IWidget is logged and skipped
                    // rather than stopping the loop.
                    IWidget widget = controller.Widget as IWidget;

                    if (widget == null)
                    {
                        _Log.Error("DeviceView::OnOnlineStateChanged: Failed to typecast widget as IWidget. Widget is Null", LogType.FILE);
                        continue;
                    }
                    widget.SetEnableState(state);
                }
            }
        }));
        }
        /// <summary>
        /// Launches the default widget in the menu group on initialization
        /// </summary>
        private void InitializeViewHost()
        {
            if (ViewModel == null)
            {
                _Log.Error("DeviceView::InitializeViewHost: Failed to initialize the ViewModel.", LogType.FILE);
                return;
            }

            // Without at least one non-null child menu nothing is launched and the view stays
            // empty.
            if (ViewModel.MenuList == null
                || ViewModel.MenuList.Children == null
                || ViewModel.MenuList.Children.Count <= 0
                || ViewModel.MenuList.Children[0] == null)
            {
                _Log.Error("DeviceView::InitializeViewHost: Invalid menu list.", LogType.FILE);
                return;
            }
            // The first child of the menu list is the default widget shown on start.
            ViewModel.LaunchWidget(ViewModel.MenuList.Children[0]);
        }
        /// <summary>
        /// Initialize the widget from the package
        /// </summary>
        private void InitializeControlDictionary()
        {
            // A missing device, definition or package info means no theme is loaded and no error
            // is logged.
            if (_Device == null || _Device.DeviceDefinition == null
               || _Device.Package == null || _Device.DeviceDefinition.PacakgeInfo == null)
            {
                return;
            }
            using (System.IO.Stream stream = _Device.Package.GetFileStream(_Device.DeviceDefinition.PacakgeInfo.Theme))
            {
                // A null stream from the package is logged; the view still works with default
                // styles.
                if (stream != null)
                {
                    ResourceDictionary appStyleDictionary =
                       (ResourceDictionary)System.Windows.Markup.XamlReader.Load(stream);
                    Resources.MergedDictionaries.Add(appStyleDictionary);
                    stream.Close();
                }
                else _Log.Error(string.Format("DeviceView:: InitializeControlDictionary : Failed to load Theme file."), LogType.FILE);
            }

        }
        /// <summary>
        /// Calls when the menu item is selected from the tree control.
        /// It launches the widget.
        /// </summary>
        /// <param name="currentMenu">Receives the menudefinitiondata instance</param>
        private void OnNavigatorBarMenuSelected(MenuDefinitionData currentMenu)
        {
            #region Handling Launcher Selection
            // A menu with children is a group, not a widget: the launcher mark moves to its first
            // child instead of launching anything.
            if (currentMenu != null && currentMenu.Children != null && currentMenu.Children.Count > 0)
            {
                if (ViewModel.SelectedMenu != null && ViewModel.SelectedMenu.Children != null
                 && ViewModel.SelectedMenu.Children.Count > 0)
                {
                    currentMenu.Children[0].IsLauncher = true;
                    ViewModel.SelectedMenu.IsLauncher = false;
                }
            }
            #endregion
            else
            {
                #region Handling View movement to Top on Navigation
                // The tab index is reset before navigation so the new view starts at the top.
                ViewModel.SetTabItemIndex();
                #endregion
                try
                {
                    if (ViewModel.SelectedLauncher != null)
                    {
                        if ((ViewModel.SelectedLauncher as TabWidget).IsDirty)
                        {
                            // The prompt is deferred through the dispatcher so the tree selection
                            // event finishes before the message box opens.
                            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                // While the prompt and its answer are handled the tree and tab
                                // selection handlers do not react; the flag is cleared afterwards.
                                _CheckNavigation = true;
                                if (_Device == null || _Device.ResourceProvider == null)
                                {
                                    _CheckNavigation = false;
                                    return;
                                }
                                string message = _Device.ResourceProvider.GetString("res_ApplyMsgbox");
                                string title = _Device.ResourceProvider.GetString("res_ApplicationTitle");
                                MessageBoxResult selection = _Device.ShowMessageBox(message,
                                                                    title,
                                                                    MessageButtons.YESNO,
                                                                    MessageType.INFORMATION,
                                                                    MessageBoxResult.YES);

                                // Answering No restores the previous menu and reloads it, so the
                                // dirty values stay and navigation is undone.
                                if (selection == MessageBoxResult.NO)
                                {
                                    currentMenu.IsLauncher = false;
                                    ViewModel.SelectedMenu.IsLauncher = true;
                                    ViewModel.TreeSelectedItem = ViewModel.SelectedMenu;
                                    (ViewModel.SelectedLauncher as TabWidget).RemoveAll();
                                    ViewModel.LaunchWidget(ViewModel.SelectedMenu);
                                    ViewModel.SetFocusedTabItem(ViewModel.TabSelectedIndex);
                                    this.viewHost.Focus();
                                }
                                else
                                {
                                    // Any answer other than Yes or No discards the pending values
                                    // before moving on.
                                    if (selection == MessageBoxResult.YES)
                                    {
                                        ViewModel.WriteAllWidgetItems();
                                    }
                                    else
                                    {
                                        ViewModel.ClearHotItems();
                                        if (ViewModel.SelectedLauncher is TabWidget && !(ViewModel.SelectedLauncher as TabWidget).IsDirty)
                                            (ViewModel.SelectedLauncher as TabWidget).ClearHotItems();
                                    }
                                    (ViewModel.SelectedLauncher as TabWidget).RemoveAll();
                                    ViewModel.LaunchWidget(currentMenu);
                                    ViewModel.SetFocusedTabItem(0);
                                }
                                _CheckNavigation = false;
                            }));

                        }
                        else
                        {
                            (ViewModel.SelectedLauncher as TabWidget).RemoveAll();
                            ViewModel.LaunchWidget(currentMenu);
                            ViewModel.SetFocusedTabItem(0);
                        }
                    }
                    else
                    {
                        ViewModel.LaunchWidget(currentMenu);
                    }
                }
                catch (Exception ex)
                {
                    // Inner exception text is preferred because failures often arrive wrapped.
                    _Log.Fatal("DeviceView :: NavigatorBar_MenuSelected : Exception while navigating " +
                        (ex.InnerException != null ? ex.InnerException.Message : ex.Message), LogType.FILE);
                }
            }
        }



        #endregion

        #region Event_Handler for Controls
        /// <summary>
        /// Calls when the item is selected from view mode tree control..
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Routed event args object</param>
        private void OnTreeViewSelected(object sender, RoutedEventArgs e)
        {
            // The widget stack is cleared before the ViewModel null check, so a null view model
            // throws here.
            ViewModel.WidgetStack.Clear();
            if (this._MenuSelected != null)
            {
                TreeView tree = e.Source as TreeView;
                // While _CheckNavigation is set, tree selections are ignored so the restore during
                // a No answer does not trigger another navigation.
                if (tree != null && tree.SelectedItem != null && ViewModel != null && !this._CheckNavigation)
                {
                    MenuDefinitionData menu = tree.SelectedItem as MenuDefinitionData;
                    if (menu != null)
                    {
                        if (menu.IsMenuItem)
                        {
                            this._MenuSelected(menu);

                        }
                        else if (menu.Children.Count > 0 && _CheckTreeNavigation)
                        {
                            _CheckTreeNavigation = false;
                            menu.Children.ForEach(C => C.IsLauncher = false);
                            menu.Children[0].IsLauncher = true;
                            ViewModel.SelectedMenu.IsLauncher = false;
                        }
                        else if (!menu.IsMenuItem && menu.Children.Count > 0)
                        {
                            // A non-item group reached by keyboard navigates to its first child; a
                            // group with no children is left as it is.
                            this._MenuSelected(menu.Children[0]);
                        }
                    }
                }
            }
        }
        #endregion

        #region Event_Handlers for Buttons
        /// <summary>
        /// Calls when "Apply" button is clicked.
        /// It writes the active widget values in device.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Routed event args object</param>
        private void OnApply(object sender, RoutedEventArgs e)
        {
            ViewModel.WriteActiveWidgetItems();

        }
        /// <summary>
        /// Calls when "Apply" button is clicked.
        /// It writes the all the dirty widget values in device.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Routed event args object</param>
        private void OnApplyAll(object sender, RoutedEventArgs e)
        {
            ViewModel.WriteAllWidgetItems();
        }

        /// <summary>
        /// Triggers when Esc button is clicked.
        /// It closes the dialog.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {

            if (this._OnClose != null)
            {
                this._OnClose();
            }
        }



        /// <summary>
        /// Method implementation for PreviewMouseLeftButtonDown for Tab key.
        /// </summary>
        /// <param name="sender">Control's sender object</param>
        /// <param name="e">Keyboard event handler</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _CheckTreeNavigation = true;
        }

        /// <summary>
        /// Method implementation for PreviewKeyDown for Tab key.
        /// </summary>
        /// <param name="sender">Control's sender object</param>
        /// <param name="e">Keyboard event handler</param>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Tab and Ctrl+Shift+Tab are swallowed so keyboard users cannot switch tabs and
            // skip the dirty-value prompt.
            if (Keyboard.Modifiers == (ModifierKeys.Control) &&
                e.Key == Key.Tab)
            {
                e.Handled = true; // to prevent tab across different tabs.
            }
            else if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift)
               && e.Key == Key.Tab)
            {
                e.Handled = true; // to prevent shift tab across different tabs.
            }
        }

        /// <summary>
        /// Method implementation for Selectionchanged of tabcontrol used for synchronizing widget with left navigation pane.
        /// </summary>
        /// <param name="sender">Control's sender object</param>
        /// <param name="e">SelectionChangedEventArgs object</param>
        private void OnNavigatorBarSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tabControl = e.Source as TabControl;
            if (tabControl != null && tabControl.SelectedContent != null && ViewModel != null && !this._CheckNavigation)
            {
                MenuDefinitionData menu = tabControl.SelectedContent as MenuDefinitionData;
                if (menu != null)
                {
                    // Marking the shown menu as not a menu item makes a later tree selection of it
                    // take the group path instead of relaunching it.
                    menu.IsMenuItem = false;
                }
            }
        }

        #endregion

        #region Private Members

        private int _SelectedIndex = 0;
        private Boolean _CheckNavigation = false;
        private Boolean _CheckTreeNavigation = false;

        private IDeviceModel _Device = null;
        private ILogger _Log = null;
        public DeviceViewModel ViewModel
        {
            get
            {
                return _ViewModel;
            }
            set
            {
                // Null is ignored, so Dispose leaves the old view model in place and DataContext
                // still points to it.
                if (value != null)
                {
                    this._ViewModel = value;
                    this.DataContext = value;
                }
            }
        }
        private bool IsDirty
        {
            get
            {
                // Only the selected launcher's state counts; with no view model or launcher the
                // view is treated as clean.
                return (ViewModel != null && ViewModel.SelectedLauncher != null) ? (ViewModel.SelectedLauncher as IWidget).IsDirty : false;
            }
        }
        private IDPIPackage _Package = null;
        private CloseEventDelegate _OnClose = null;
        private OutlookBarTreeView_Selected _MenuSelected = null;
        private DeviceViewModel _ViewModel = null;

        #region IDeview Members

        #region "Dispose"
        public void Dispose()
        {
            Dispose(true);
        }
        private void Dispose(bool disposable)
        {
            if (disposable)
            {
                // Named elements are unregistered after removal so the name scope does not keep
                // references to them.
                if (gdParameter != null)
                {
                    gdParameter.Children.Remove(viewHost);
                    this.UnregisterName("viewHost");
                    this.viewHost = null;
                    this.UnregisterName("gdParameter");
                    this.gdParameter = null;
                }
                // The view model is disposed after the visual tree is detached, so bindings no
                // longer reach it.
                if (ViewModel != null)
                {
                    ViewModel.Dispose();
                    ViewModel = null;
                }
                if (_Device != null)
                {
                    _Device.PopupRequested -= OnLaunchPopup;
                    _Device.MethodRequested -= OnLaunchMethod;
                }
                _Device = null;
                _Package = null;
            }
        }

        #endregion
        #endregion

        #endregion
        #region Datum

        private string dtmname;
        private string dtmversion;
        #endregion

    }
}
