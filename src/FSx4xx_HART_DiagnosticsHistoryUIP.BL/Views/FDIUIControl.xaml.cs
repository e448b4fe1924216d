namespace FSx4xx_HART_DiagnosticsHistoryUIP.BL.Views {
    using Fdi.Dtm.Ui;
    using FSx4xx_HART_DiagnosticsHistoryUIP.BL;
    using FSx4xx_HART_DiagnosticsHistoryUIP.Control;
    using System;
    using uFdiUIP.Core;
    using uFdiUIP.Core.Communication;
    using uFdiUIP.Core.Device;
    using uFdiUIP.Core.Interfaces;
    using uFdiUIP.Core.Log;
    using uFdiUIP.Core.Util;
    using uFdiUIP.Service;

    [UIPActivationClass]
    public partial class FDIUIControl : System.Windows.Controls.UserControl, IDtmUiFunction, IDisposable {
        #region Private Objects
        private ILogger _Log;
        private CloseMeRequestHandler _CloseMeRequestCallback;
        private Context _Context;
        private IDeviceModel _DeviceModel;
        private IStandardActions _StandardActions;
        private IApplicationSpecificActions _ApplicationSpecificActions;
        private IDeviceUIView _DeviceUiView;
        private UipState _UipState;
        private System.Threading.Tasks.Task _InitTask;
        private readonly System.Threading.CancellationTokenSource _InitCancellation = new System.Threading.CancellationTokenSource();
        #endregion
        #region Constructor
        public FDIUIControl() {
            InitializeComponent();
        }
        #endregion
        #region FDI Interfaces - IUIAdvanced2 Implementation
        #region Attributes
        // <summary>
        // Custom Actions supported by the DTM
        // </summary>
        public IApplicationSpecificActions CustomActions {
            get {
                return _ApplicationSpecificActions;
            }
            set {
                _ApplicationSpecificActions = value;
            }
        }

        // <summary>
        // Standard Actions supported by the DTM
        // </summary>
        public IStandardActions StandardActions {
            get {
                return _StandardActions;
            }
            set {
                _StandardActions = value;
            }
        }

        public string SystemGuiLabel { get; set; }

        public Fdi.Frame.TraceEventTypes TraceLevel { get; set; }

        #endregion
        #region Operations

        // <summary>
        // Deactivate a visual active DTM, since another visual DTM will be started.
        // </summary>
        // <param name="progress">address of the function to call to signal progress</param>
        // <param name="callback">delegate to callback on completion</param>
        // <param name="asyncState">State of the task.</param>
        // <returns>shall return an IAsyncResult interface,
        // or throws an exception if an problem occurred</returns>
        public IAsyncResult BeginClose(ProgressCallback progress, AsyncCallback callback, object asyncState) {

            // Any state other than Active is refused here, so closing is only possible after Init
            // has been called.
            if (_UipState != UipState.Active)
                throw new Fdi.FdiCannotCloseUiException();

            if (_UipState == UipState.DeActive) {
                throw new Fdi.FdiException();
            }

            // Returned at once; the host waits on it through EndClose.
            DpiAsyncOperation asyncOperation = new DpiAsyncOperation(callback, asyncState);
            // The Init work's UI-thread steps still pending are cancelled: EndClose holds the UI
            // thread, so they could not run before the close.
            _InitCancellation.Cancel();
            // Runs on a thread-pool thread once the Init work has ended, so the device model it
            // creates and the communication it enables are released by this close. It completes
            // even when no device model exists, for example when the Init work failed first.
            Action completeClose = () => {
                if (_DeviceModel == null) {
                    asyncOperation.Complete();
                    return;
                }

                // Communication is disabled before Complete is signalled, so the wait in EndClose
                // also covers the shutdown of the channel.
                _DeviceModel.DisableCommunication();

                asyncOperation.Complete();
            };
            _InitTask.ContinueWith(t => completeClose());
            return asyncOperation;
        }

        // <summary>
        // End the Asynchronous operation
        // </summary>
        // <param name="asyncResult">Asynchronous result handle</param>
        public void EndClose(IAsyncResult asyncResult) {
            // A result not created by BeginClose is ignored, and the state and resources are left
            // as they were.
            var dpiAsyncResult = asyncResult as DpiAsyncOperation;
            if (dpiAsyncResult == null) {
                return;
            }

            // Blocks until the close work has finished. Only then is the control marked DeActive,
            // which makes any later Init or BeginClose throw, and disposed.
            dpiAsyncResult.AsyncWaitHandle.WaitOne();
            _UipState = UipState.DeActive;
            Dispose();
        }

        // <summary>
        // This method must be called before the EtmUi is called with Activate.
        // The communication service implementation must be passed with deviceAccess.
        // If this parameter is null the DTM UI is allowed to create an instance of
        // a default implementation or to throw an exception.
        //
        // A valid pointer to the Frame must be passed to create a local instance.
        // It is not permitted to use the passed pointer at a later time.
        //
        // The close delegate must be called if DTM UI is closing.
        //
        // </summary>
        // <param name="deviceAccess">Interface pointer the service for communication services as needed by the user interface DTM.</param>
        // <param name="frame">Pointer to the FDI Frame (uFdiUIP.Service)</param>
        // <param name="closeMeRequestCallback">Function pointer to a callback that is called by the DTM for initiating a close.</param>
        // <param name="context">Indicate if context is online or offline.</param>
        // <param name="currentCountry">Current country.</param>
        // <param name="currentCulture">Current culture.</param>
        public void Init(Fdi.DeviceAccess.IDeviceAccess deviceAccess, Fdi.Frame.IFrame frame, CloseMeRequestHandler closeMeRequestCallback, Context context,
            System.Globalization.RegionInfo currentCountry, System.Globalization.CultureInfo currentCulture) {
            if (_UipState == UipState.Active)
                throw new Fdi.FdiException();

            if (_UipState == UipState.DeActive) {
                throw new Fdi.FdiException();
            }

            // The setup runs in the background and Init does not wait for it. The state below
            // becomes Active as soon as the task is queued.
            _InitTask = System.Threading.Tasks.Task.Run(() => {
                _CloseMeRequestCallback = closeMeRequestCallback;
                _Context = context;

                InitializeLogger();

                IFdiDeviceModel fdiDeviceModelService = new FdiDeviceModelService(deviceAccess, _Log);
                IFrameUiServices fdiFrameUiServices = new FdiFrameUiServices(frame, _Log);

                AssemblyPackageInformation packageInformation = GetPackageAssemblyInfo();

                // LCID is an int in CultureInfo; the device model takes it as uint.
                _DeviceModel = DeviceFactory.CreateDeviceModel(
                    (uint)currentCulture.LCID,
                    "FSx4xx_HART_DiagnosticsHistoryUIP.BL",
                    packageInformation,
                    null,
                    fdiFrameUiServices,
                    fdiDeviceModelService);

                bool bSuccessInit = false;
                // Initialize runs on the UI thread, and Invoke blocks this task until it returns,
                // so bSuccessInit holds its result by the check below; a close that comes first
                // cancels it, and the task ends.
                this.Dispatcher.Invoke(() => {
                    bSuccessInit = _DeviceModel.Initialize();
                    // The new task calls Dispatcher.Invoke itself, so building the view queues
                    // behind the dispatcher work in progress.
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        InitializeGUI();
                    });
                }, System.Windows.Threading.DispatcherPriority.Send, _InitCancellation.Token);

                if (!bSuccessInit) {
                    _Log.Error("FDIUIControl::Init:Failed to launch the UIP, device initialization failed", LogType.File);
                    return;
                }

                // Only an online context opens a channel; offline the view runs without device
                // communication.
                if (context == Context.Online) {
                    FdiCommunicationChannel communicationChannel = new FdiCommunicationChannel(deviceAccess, _Log);
                    // The history control is handed the channel before communication is enabled on
                    // the device model.
                    DiagnosticsHistoryControl.CommunicationChannel = communicationChannel;
                    _DeviceModel.EnableCommunication(communicationChannel);
                }

                SystemGuiLabel = "FSx4xx_HART_DiagnosticsHistoryUIP.BL";
            });
            // A failure of the setup is logged, as a failed device initialization is.
            _InitTask.ContinueWith(t => _Log?.Error("FDIUIControl::Init:Failed to launch the UIP: " + t.Exception.InnerException.Message, LogType.File),
                System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);

            _UipState = UipState.Active;
        }
        #endregion
        #endregion
        #region Private Helpers
        private void InitializeLogger() {
            // Log files go under the user's local application data folder, while logConfig.xml is
            // read from beside this assembly.
            string logFileDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

            string assemblyDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string logConfigPath = System.IO.Path.Combine(assemblyDirectory, "logConfig.xml");

            _Log = new Logger(
                "FSx4xx_HART_DiagnosticsHistoryUIP",
                logFileDirectory,
                logConfigPath);
        }

        private uFdiUIP.Core.AssemblyPackageInformation GetPackageAssemblyInfo() {
            // The package assembly is located in the directory this assembly was loaded from.
            var AssemblyDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            return new uFdiUIP.Core.AssemblyPackageInformation(
                "FSx4xx_HART_DiagnosticsHistoryUIP.Package",   // <-- Package assembly name, without extension
                "1.0.0.1",
                "6a89a77a1cacc8d6",
                AssemblyDirectory                               // <-- BL directory
            );
        }

        // <summary>
        // Used to Handle Standard Actions enabled/disabled from the Application,
        // </summary>
        // <param name="actionId">Action to Handle</param>
        private void OnStandardActionInvoked(StandardActionId actionId) {

            switch (actionId) {
                case StandardActionId.INITIALIZE:
                    break;
                case StandardActionId.SAVEAS:
                    break;
                case StandardActionId.ACQUIREFROMFILE:
                    break;
            }
        }

        // <summary>
        // Used to Handle Application-specific Actions enabled disabled from the Application
        // </summary>
        // <param name="actionId">Index of the action to handle within local list</param>
        private void OnCustomActionInvoked(int actionId) {

            switch (actionId) {

            }
        }

        private void InitializeGUI() {
            // Cancelled, like the Init work's other UI-thread step, by a close that comes first.
            Dispatcher.Invoke(() => {
                // Everything here runs on the UI thread, because the view is a WPF control added
                // to gridRoot.
                _DeviceUiView = new DeviceUIView(_DeviceModel, _Log, "FSx4xx_HART_DiagnosticsHistoryUIP.BL", "1.0.2");
                bool ok = _DeviceUiView.Initialize("OnlineMenuGroup");

                // On failure the view is not added and no Close handler is attached, so the grid
                // stays empty.
                if (!ok) {
                    _Log.Error("FDIUIControl::OnControlLoaded:Failed to initialize the device ui view host, return false", LogType.File);
                    return;
                }

                _DeviceUiView.Close += OnDeviceUiViewClose;
                _DeviceModel.OnlineStateChangedEvent += _DeviceUiView.OnOnlineStateChanged;
                gridRoot.Children.Add(_DeviceUiView as System.Windows.Controls.UserControl);
            }, System.Windows.Threading.DispatcherPriority.Send, _InitCancellation.Token);
        }

        private void OnDeviceUiViewClose() {
            // Unsubscribes before asking the host to close, so this handler runs at most once for
            // the view.
            if (_DeviceUiView != null) {
                _DeviceUiView.Close -= OnDeviceUiViewClose;
            }

            if (_CloseMeRequestCallback != null) {
                _CloseMeRequestCallback();
            }
        }
        #endregion
        #region Dispose
        public void Dispose() {
            Dispose(true);
        }

        private void Dispose(bool disposing) {
            // References are set to null after release, so a second call to Dispose does nothing.
            if (disposing) {
                if (_DeviceModel != null) {
                    if (_DeviceUiView != null)
                        _DeviceModel.OnlineStateChangedEvent -= _DeviceUiView.OnOnlineStateChanged;
                    _DeviceModel.Dispose();
                    _DeviceModel = null;
                }

                if (_DeviceUiView != null) {
                    // The handler is removed before the view is disposed, so disposing it cannot
                    // trigger the host close callback.
                    _DeviceUiView.Close -= OnDeviceUiViewClose;
                    _DeviceUiView.Dispose();
                    _DeviceUiView = null;
                }

                _StandardActions = null;
                _ApplicationSpecificActions = null;
                _Log = null;
            }
        }
        #endregion
    }
}
