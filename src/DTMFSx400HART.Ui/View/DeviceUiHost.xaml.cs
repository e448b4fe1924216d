namespace DTMFSx400HART.Ui.View
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using DTMFSx400HART.Ui.ViewModel;
    using Fdi.Ui.View.LayoutViews;
    using Fdi.Ui.ViewModel;
    using uDTM.Common;
    using uDTMBase.Common;
    using uFdiDtm.Common;
    using uFdiDtm.DataContracts.PackageInstanceManagement;
    using uFdiDtm.DeviceUI;

    /// <summary>
    /// Interaction logic for DeviceUiHost.xaml
    /// </summary>
    public partial class DeviceUiHost : UserControl, IDisposable, IDeviceUIView
    {
        #region Private Fields        

        /// <summary>
        /// Binding with ViewModel
        /// </summary>
        private DeviceUiHostViewModel _DeviceUiHostViewModel;

        /// <summary>
        /// logger
        /// </summary>
        private ILogger _Log;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the DeviceUiHost class.
        /// </summary>
        /// <param name="uiDmsHandler">reference of the UiDmsHandler</param>
        /// <param name="packageInfo">Reference of the PackageInfo</param>
        /// <param name="dtmInfo">Reference of the DtmInfo</param>
        /// <param name="rootMenuList">Reference of the EntryPoint List</param>
        /// <param name="log">Reference of the logger.</param>
        public DeviceUiHost(uFdiDtm.DeviceUI.IUiDmsHandler uiDmsHandler, PackageInfo packageInfo, DtmInfo dtmInfo, List<EntryPoint> rootMenuList, ILogger log)
        {
            // The logger is set before the theme code because the catch below logs through it.
            this._Log = log;
            // This uses the same theme rule as the status bar. Failures are logged and
            // construction continues.
            try
            {
                string[] InFile;
                string filePath = string.Empty;
                ResourceDictionary resourceFile = new ResourceDictionary();
                var ExecutingAssemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (Directory.Exists(Path.Combine(ExecutingAssemblyLocation, "Theme")) == true)
                {
                    InFile = Directory.GetFiles(Path.Combine(ExecutingAssemblyLocation, "Theme\\"));
                    if (InFile.Count() != 0)
                    {
                        filePath = InFile.Where(package => Path.GetExtension(package).Equals(".xaml")).FirstOrDefault();
                        if (string.IsNullOrEmpty(filePath) == false)
                        {
                            this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(filePath, UriKind.Absolute) });
                        }
                    }
                    else
                    {
                        this.Resources.Clear();
                        this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/DTMFSx400HART.Ui;Component/Theme/StandardTheme.xaml") });
                    }
                }
                else
                {
                    this.Resources.Clear();
                    this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/DTMFSx400HART.Ui;Component/Theme/StandardTheme.xaml") });
                }  
            }
            catch (Exception ex)
            {
                this._Log.Exception($"DeviceUiHost:: DeviceUiHost Error in loading Theme File: Error Occured.{ex.Message}", ex);
            }

            this.InitializeComponent();
            // The view model is created only after InitializeComponent and receives this control's
            // Dispatcher.
            this.DataContext = this._DeviceUiHostViewModel = new DeviceUiHostViewModel(uiDmsHandler, packageInfo, dtmInfo, this.Dispatcher, rootMenuList, log);
        }

        #endregion Public Constructors

        #region Public Events

        /// <summary>
        /// Event to Close of DTM UI
        /// </summary>
        public event CloseEventDelegate Close;

        #endregion Public Events

        #region Public Methods

        /// <summary>
        /// main method used to initialize the ui dll and this->user control instance
        /// </summary>
        /// <returns>true if the ui dll initiaize is success or else false.</returns>
        public new bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// handled for keyboard inputs though view
        /// </summary>
        /// <param name="sender"> helps to get the sender object reference<</param>
        /// <param name="e">helps to get the key input state and also to help drag handling<</param>
        private void OnKeyBoardKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Keys are swallowed until a UIP is launched. Only the arrows, Home, End, PageUp and
            // PageDown pass, plus Tab while either overlay is visible. Because && binds tighter
            // than ||, the last term reads (no overlay visible) || (key is not Tab).
            if (!_DeviceUiHostViewModel.IsUIPLaunched && e.Key != Key.Down && e.Key != Key.Up && e.Key != Key.Right && e.Key != Key.Left
           && e.Key != Key.Home && e.Key != Key.End && e.Key != Key.PageUp && e.Key != Key.PageDown && (!(_DeviceUiHostViewModel?.OvelayVisibility == System.Windows.Visibility.Visible) && !(_DeviceUiHostViewModel?.MethodOvelayVisibility == System.Windows.Visibility.Visible) || e.Key != System.Windows.Input.Key.Tab))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// This method handles Network List mouse wheel events. 
        /// </summary>
        /// <param name="sender">reference of the object which raised the event</param>
        /// <param name="e">arguments regarding the mouse event</param>
        private void OnPreviewMouseWheelNetworkList(object sender, MouseWheelEventArgs e)
        {
            // This scrolls the outer ScrollViewer one line per wheel event. A positive Delta
            // (wheel turned away from the user) scrolls up; zero scrolls down. Marking the event
            // handled keeps the ListBox from scrolling as well.
            if (e.Delta > 0)
            {
                this.SV_NetworkList.LineUp();
            }
            else
            {
                this.SV_NetworkList.LineDown();
            }

            e.Handled = true;
        }

        /// <summary>
        /// This method invokes the warning dialog from sensor driver to UI. 
        /// </summary>
        /// <param name="data">warning data dialog contains header and message</param>
        public void InvokeWarningDialogMessage(uFDI.Infrastructure.DeviceAccess.WarningMessageDialogData data)
        {
            // If the view model is missing, as after Dispose, the warning is dropped (and logged
            // while the logger is still there).
            if (this._DeviceUiHostViewModel == null)
            {
                this._Log?.Error($"DeviceUiHost::InvokeWarningDialogMessage : _DeviceUiHostViewModel is NULL.");
                return;
            }

            this._DeviceUiHostViewModel.InvokeWarningDialogMessage(data);
        }

        /// <summary>
        /// NotifyCommunicationStatus.
        /// </summary>
        /// <param name="status">status of the communication.</param>
        public void NotifyCommunicationStatus(string status)
        {
            // Status notifications are dropped without error once the view model or its status-bar
            // view model is missing, as after Dispose.
            if (this._DeviceUiHostViewModel == null || this._DeviceUiHostViewModel.FdtStatusBarViewModel == null)
            {
                return;
            }

            this._DeviceUiHostViewModel.FdtStatusBarViewModel.UpdateCommunicationStatus(status);
        }

        /// <summary>
        /// NotifyDtmDatasetState.
        /// </summary>
        /// <param name="state">state message from dtm</param>
        public void NotifyDtmDatasetState(string state)
        {
            if (this._DeviceUiHostViewModel == null || this._DeviceUiHostViewModel.FdtStatusBarViewModel == null)
            {
                return;
            }

            this._DeviceUiHostViewModel.FdtStatusBarViewModel.UpdateDtmDatasetState(state);
        }

        /// <summary>
        /// NotifyDatasourceState.
        /// </summary>
        /// <param name="state">state message from dtm</param>
        public void NotifyDatasourceState(string state)
        {
            if (this._DeviceUiHostViewModel == null || this._DeviceUiHostViewModel.FdtStatusBarViewModel == null)
            {
                return;
            }

            this._DeviceUiHostViewModel.FdtStatusBarViewModel.UpdateDataSourceState(state);
        }

        /// <summary>
        /// NotifyDeviceStatus.
        /// </summary>
        /// <param name="value">device status</param>
        public void NotifyDeviceStatus(string value)
        {
            if (this._DeviceUiHostViewModel == null || this._DeviceUiHostViewModel.FdtStatusBarViewModel == null)
            {
                return;
            }

            // Only integer text is applied: "3" gives 3, while null, empty or non-numeric text
            // leaves the status unchanged.
            int status = 0;
            if (int.TryParse(value, out status))
            {
                this._DeviceUiHostViewModel.FdtStatusBarViewModel.UpdateDeviceStatus(status);
            }
        }

        /// <summary>
        /// NotifyCommunicationProgress.
        /// </summary>
        /// <param name="value">true if going to monitor device otherwise false</param>
        public void NotifyCommunicationProgress(bool value)
        {
            if (this._DeviceUiHostViewModel == null || this._DeviceUiHostViewModel.FdtStatusBarViewModel == null)
            {
                return;
            }

            this._DeviceUiHostViewModel.FdtStatusBarViewModel.CommunicationInProgress = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// OnOnlineStateChanged.
        /// </summary>
        /// <param name="state">state of the sensor whether it is online means TRUE or offline means FALSE</param>
        public void OnOnlineStateChanged(bool state)
        {
        }

        /// <summary>
        /// Refresh the Ui
        /// </summary>
        public void Refresh()
        {
        }

        /// <summary>
        /// Preparing the release call to close the ui and dtm
        /// </summary>
        /// <returns>true if closed sucessfully otherwise false</returns>
        public bool PrepareToRelease()
        {
            // Release is refused while an action is in progress: the user is told, false is
            // returned and nothing is shut down (nor is the progress view shown).
            if (_DeviceUiHostViewModel != null && _DeviceUiHostViewModel.IsActionInProgress == true)
            {
                string devName = _DeviceUiHostViewModel.PackageInfo.CatalogItem.GetDeviceName();
                _DeviceUiHostViewModel.ShowMessageBox(devName, "Please complete the action to Close!!!", System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxButton.OK);
                return false;
            }
            // This is only queued. It runs when the dispatcher next processes messages, at the
            // latest while the nested frame below pumps.
            this.Dispatcher.BeginInvoke(new Action(() => 
            {
                _DeviceUiHostViewModel.IsShowProgressView = true;            
            }));

            // Shutdown runs on a thread-pool thread while PushFrame keeps this UI thread pumping
            // messages, so work that marshals back to the UI thread can still run. The method
            // returns only after the worker clears frame.Continue.
            var frame = new System.Windows.Threading.DispatcherFrame();
            ThreadPool.QueueUserWorkItem((state) =>
            {
                try
                {
                    if (_DeviceUiHostViewModel != null)
                    {
                        _DeviceUiHostViewModel.CloseAllEntryPoints();
                        _DeviceUiHostViewModel.ShutdownUips();
                    }
                }
                catch (Exception)
                {
                    /* Exception Eaten to prevent DTM crash */
                }
                finally
                {
                    // This is in finally so the nested frame always ends. If Continue stayed true,
                    // PushFrame would never return.
                    frame.Continue = false;
                }
            });

            System.Windows.Threading.Dispatcher.PushFrame(frame);
            // Returns true once shutdown has ended, including when it threw, because exceptions
            // above are discarded.
            return true;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// OnCancel
        /// </summary>
        /// <param name="sender">reference of the object which raised the event</param>
        /// <param name="e">arguments regarding the routed event</param>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Closing is refused while an action is in progress; the user is told and Close is not
            // raised.
            if (this._DeviceUiHostViewModel != null && this._DeviceUiHostViewModel.IsActionInProgress == true)
            {
                string devName = this._DeviceUiHostViewModel.PackageInfo.CatalogItem.GetDeviceName();
                this._DeviceUiHostViewModel.ShowMessageBox(devName, "Please complete the action to Close!!!", System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxButton.OK);
                return;
            }
            
            // Invoke runs synchronously, so the progress view is requested before Close is raised.
            this.Dispatcher.Invoke(new Action(() =>
            {
                _DeviceUiHostViewModel.IsShowProgressView = true;
            }));
            
            /* Trigger close first */
            if (this.Close != null)
            {
                // Close is raised asynchronously on a thread-pool thread, so handlers do not run
                // inside the click. Delegate.BeginInvoke needs exactly one subscriber; with
                // several it throws ArgumentException.
                this.Close.BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// Dispose base μcontrol
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Releases the progress control, the view model and the event subscribers.
        /// </summary>
        /// <param name="isDisposable">indicates whether to dispose or not.</param>
        protected void Dispose(bool isDisposable)
        {
            // Releases the spinner (stopping its timer), the view model, the Close subscribers and
            // the logger. Fields are nulled, so a repeat call does nothing more.
            if (isDisposable == true)
            {
                if (this.progressCtrl != null)
                {
                    this.progressCtrl.Dispose();
                    this.progressCtrl = null;
                }

                if (this._DeviceUiHostViewModel != null)
                {
                    this._DeviceUiHostViewModel.Dispose();
                    this._DeviceUiHostViewModel = null;
                }

                this.Close = null;
                this._Log = null;
            }
        }

       
        /// <summary>
        /// Selects the first navigation item when it is an entry-point list, a subcomponent
        /// entry-point container or the root menu, and tags it "FirstItem". Loaded fires again
        /// whenever the tree re-enters the visual tree, which reselects it.
        /// </summary>
        private void OnTreeViewLoaded(object sender, RoutedEventArgs e)
        {
            RootMenuView rootColl = sender as RootMenuView;
            if (rootColl != null && rootColl.Items != null && rootColl.Items.Count > 0)
            {
                IRootMenuViewModel defaultModel = ((rootColl.Items[0] as System.Windows.Controls.TreeViewItem).DataContext as IRootMenuViewModel);
                if (defaultModel != null)
                {
                    if (defaultModel.MenuItemKind == MenuItemKind.EntryPoints ||
                        defaultModel.MenuItemKind == MenuItemKind.DTMSubComponentEntryPointContainer ||
                        defaultModel.MenuItemKind == MenuItemKind.RootMenu)
                    {
                        defaultModel.Tag = "FirstItem";
                        (rootColl.Items[0] as System.Windows.Controls.TreeViewItem).IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// While navigation is not pinned, IsNavigationUnpinned follows focus: it is true when
        /// focus leaves the navigation area and false when focus returns. LostFocus bubbles, so the
        /// Grid and Border handlers may both run for one change.
        /// </summary>
        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (!_DeviceUiHostViewModel.IsNavigationPinned)
            {
                _DeviceUiHostViewModel.IsNavigationUnpinned = true;
            }
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (!_DeviceUiHostViewModel.IsNavigationPinned)
            {
                _DeviceUiHostViewModel.IsNavigationUnpinned = false;
            }
        }

        #endregion Private Methods
    }
}
