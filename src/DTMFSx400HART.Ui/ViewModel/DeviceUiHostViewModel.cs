/*
 * Hosts a device's UI pages. The constructor picks localized strings by the DTM language ID,
 * builds the identification header from package catalog data and from icon files in the package
 * folder, then calls Initialize, which creates the edit context manager, UIP manager and device
 * instance UI manager and selects the first network item. Selecting an item runs OnMenuSelected
 * and LoadEntryPointUi, which reuse a cached UID view or find or asynchronously create an edit
 * context, after which CreateUIDRenderer builds the page on the UI thread. UIPs started along the
 * way are tracked in _RunningUips until a termination event removes them, and ShutdownUips stops
 * those left. OnDispose releases both commands and the status bar model before the base class.
 */
namespace DTMFSx400HART.Ui.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Resources;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Fdi.Ui;
    using Fdi.Ui.View;
    using uDTM.Common;
    using uDTMBase.Common;
    using uFDI.Infrastructure.DeviceAccess;
    using uFDI.Infrastructure.Dtm.Ui;
    using uFDI.Infrastructure.Frame;
    using uFdiDtm.Common;
    using uFdiDtm.DataContracts;
    using uFdiDtm.DataContracts.PackageInstanceManagement;
    using uFdiDtm.DeviceUI;
    using uFdiDtm.DeviceUI.DeviceAccessManagement;
    using uFdiDtm.DeviceUI.Model;
    using uFdiDtm.DeviceUI.ViewModel;
    using DTMFSx400HART.Ui.ViewModel.Commands;

    public class DeviceUiHostViewModel : DeviceUiHostViewModelBase 
    {
        #region Fields

        /// <summary>
        /// Created lazily by the ApplyCommand and RevertCommand getters and disposed, then cleared,
        /// in OnDispose.
        /// </summary>
        private ICommand _ApplyCommand;
        private ICommand _RevertCommand;
        private DtmInfo _DtmInfo;
        /// <summary>
        /// Set independently of _IsNavigationPinned; neither setter changes the other flag.
        /// </summary>
        private bool _IsNavigationUnpinned;
        private IDefaultUipManagerClientSite _UipManagerClientSite;
        private IDeviceInstanceUiManagerClientSite _DeviceInstanceUiManagerClientSite;
        private IDeviceInstanceUiManager _DeviceInstanceUiManager;
        /// <summary>
        /// Created in Initialize; its UipCreated event is the only place UIPs enter _RunningUips.
        /// </summary>
        private IUipManager _UIPManager;
        private IDeviceWindowFactory _DeviceWindowFactory;
        /// <summary>
        /// UIPs currently running: added in OnUipCreated and removed when a tracked UIP reports
        /// Terminated.
        /// </summary>
        private List<IUipInfo> _RunningUips;
        /// <summary>
        /// Localized button captions; readonly, so they are read once in the constructor and never
        /// change afterwards.
        /// </summary>
        private readonly string _RevertText;
        private readonly string _ApplyText;
        private readonly string _CancelText;
        private readonly string _CloseText;

        /// <summary>
        /// Chosen by GetResourceManager for the DTM language and also handed to the status bar view
        /// model.
        /// </summary>
        private ResourceManager _Resources;
        private string _IdentificationDeviceName;
        private string _IdentificationDescription;
        private DeviceIdentificationHeaderViewModel _IdentificationHeader;
        private FdtStatusBarViewModel _FdtStatusBarViewModel;
        /// <summary>
        /// Backing field for SelectedNetworkItem; its NodePath is reported to the DMS handler
        /// whenever a UIP starts or ends.
        /// </summary>
        private DeviceUiHostContent _SelectedNetworkItem;
        /// <summary>
        /// Tracks only the latest UIP event: each creation sets it true, and any tracked
        /// termination sets it false, even while other UIPs still run.
        /// </summary>
        private bool _IsUIPLaunched;
        internal string ErrorText;
        internal bool ShowCustomMessageBox;
        private bool _IsNavigationPinned;
        private string _MenuName;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Requires dtmInfo, packageInfo and packageInfo.CatalogItem to be non-null: the icon
        /// lookups below read them without checks, unlike the header initializer.
        /// </summary>
        public DeviceUiHostViewModel(IUiDmsHandler uiDmsHandler, PackageInfo packageInfo, DtmInfo dtmInfo, Dispatcher dispatcher, List<EntryPoint> rootMenuList, uDTM.Common.ILogger log)
            : base(uiDmsHandler, packageInfo, dispatcher, rootMenuList, log)
        {
            this._IsNavigationPinned = true; //Need to default to true.
            // Assigned straight to the field; the localized name replaces it through MenuName,
            // which also raises PropertyChanged.
            this._MenuName = "Navigation Menu";
            this._DtmInfo = dtmInfo;
            // LanguageID is cast to int and treated as a culture identifier, so an ID that names
            // no culture makes GetCultureInfo throw here.
            this._Resources = this.GetResourceManager(CultureInfo.GetCultureInfo((int)dtmInfo.LanguageID));
            // GetString returns null when a key is absent from the chosen resources, so a missing
            // caption becomes a null string.
            this._ApplyText = this._Resources.GetString("Res_Apply");
            this._CloseText = this._Resources.GetString("Res_Close");
            this._RevertText = this._Resources.GetString("Res_Revert");
            this._CancelText = this._Resources.GetString("Res_Cancel");

            this._IdentificationDescription = this._Resources.GetString("Res_Description");
            this._IdentificationDeviceName = this._Resources.GetString("Res_Device_Name");
            this.MenuName = this._Resources.GetString("Res_Navigation_Menu");

            //
            //Identification Header
            //
            this.IdentificationHeader = new DeviceIdentificationHeaderViewModel()
            {
                DeviceName = this._PackageInfo == null ? string.Empty : this._PackageInfo.CatalogItem == null ? string.Empty : this._PackageInfo.CatalogItem.GetDeviceName(),
                Description = dtmInfo.Descriptor,
                Vendor = this._PackageInfo == null ? string.Empty : this._PackageInfo.CatalogItem == null ? string.Empty : this._PackageInfo.CatalogItem.ManufacturerName,
                Version = this._PackageInfo == null ? string.Empty : this._PackageInfo.CatalogItem == null ? string.Empty : this._PackageInfo.CatalogItem.Version,
                LicenseType = this._PackageInfo == null ? default(LicenseType) : this._PackageInfo.InstanceInfo == null ? default(LicenseType) : this._PackageInfo.InstanceInfo.LicenseType
            };

            // The trailing backslash matters because the format strings below append the PackageId
            // directly: with AppDataPath D the icon path is
            // D\Package\<PackageId>\Resources\Device.ico.
            this._PackagePath = Path.Combine(this._DtmInfo.AppDataPath, @"Package\");
            // The icon is set only if the file exists; otherwise DeviceIcon keeps the header's
            // default.
            if (File.Exists(string.Format(@"{0}{1}\Resources\Device.ico", this._PackagePath, packageInfo.CatalogItem.PackageId)))
            {
                this.IdentificationHeader.DeviceIcon = string.Format(@"{0}{1}\Resources\Device.ico", this._PackagePath, packageInfo.CatalogItem.PackageId);
            }

            //Intentionally trying both .png and .jpg because we are unsure how the name was defined by catalogmaker
            if (File.Exists(string.Format(@"{0}{1}\Resources\Manufacturer.png", this._PackagePath, packageInfo.CatalogItem.PackageId)))
            {
                // When both files exist, the .png wins because the .jpg is checked only in the
                // else branch.
                this.IdentificationHeader.ManufactureIcon = string.Format(@"{0}{1}\Resources\Manufacturer.png", this._PackagePath, packageInfo.CatalogItem.PackageId);
            }
            else if (File.Exists(string.Format(@"{0}{1}\Resources\Manufacturer.jpg", this._PackagePath, packageInfo.CatalogItem.PackageId)))
            {
                this.IdentificationHeader.ManufactureIcon = string.Format(@"{0}{1}\Resources\Manufacturer.jpg", this._PackagePath, packageInfo.CatalogItem.PackageId);
            }

            //
            //Initialize View components
            //
            this.Initialize((int)this._DtmInfo.LanguageID);

            // Initialized after Initialize has already selected the first item.
            this._RunningUips = new List<IUipInfo>();

            //
            //Intialize the Fdt status bar component
            //
            this.FdtStatusBarViewModel = new FdtStatusBarViewModel(this._DtmInfo, this._Resources, this._Dispatcher, this.EditContextManager);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Replacing the header raises PropertyChanged so bindings pick up the new object.
        /// </summary>
        public DeviceIdentificationHeaderViewModel IdentificationHeader
        {
            get { return this._IdentificationHeader; }
            set
            {
                this._IdentificationHeader = value;
                this.OnPropertyChanged("IdentificationHeader");
            }
        }

        /// <summary>
        /// Cleared to null in OnDispose, which also notifies bindings.
        /// </summary>
        public FdtStatusBarViewModel FdtStatusBarViewModel
        {
            get
            {
                return this._FdtStatusBarViewModel;
            }

            set
            {
                this._FdtStatusBarViewModel = value;
                this.OnPropertyChanged("FdtStatusBarViewModel");
            }
        }

        /// <summary>
        /// Starts true from the constructor; the setter only stores the value and notifies.
        /// </summary>
        public bool IsNavigationPinned
        {
            get { return this._IsNavigationPinned; }
            set
            {
                this._IsNavigationPinned = value;
                this.OnPropertyChanged("IsNavigationPinned");
            }
        }

        public bool IsNavigationUnpinned
        {
            get { return this._IsNavigationUnpinned; }
            set
            {
                this._IsNavigationUnpinned = value;
                this.OnPropertyChanged("IsNavigationUnpinned");
            }
        }

        public string MenuName
        {
            get { return this._MenuName; }
            set
            {
                this._MenuName = value;
                this.OnPropertyChanged("MenuName");
            }
        }

        /// <summary>
        /// The caption properties below expose the constructor-loaded strings and have no setters,
        /// so they never raise PropertyChanged.
        /// </summary>
        public string RevertText
        {
            get { return this._RevertText; }
        }

        public string ApplyText
        {
            get { return this._ApplyText; }
        }

        public string CancelText
        {
            get { return this._CancelText; }
        }


        public string CloseText
        {
            get { return this._CloseText; }
        }

        public string IdentificationDeviceName
        {
            get { return this._IdentificationDeviceName; }
            set
            {
                this._IdentificationDeviceName = value;
                this.OnPropertyChanged("IdentificationDeviceName");
            }
        }

        public string IdentificationDescription
        {
            get { return this._IdentificationDescription; }
            set
            {
                this._IdentificationDescription = value;
                this.OnPropertyChanged("IdentificationDescription");
            }
        }

        /// <summary>
        /// Setting this property loads the page: the value is stored, OnMenuSelected starts the
        /// load, and only then is PropertyChanged raised. Setting the same item again reloads it,
        /// and null is ignored by OnMenuSelected.
        /// </summary>
        public DeviceUiHostContent SelectedNetworkItem
        {
            get
            {
                return this._SelectedNetworkItem;
            }

            set
            {
                // Stored before the load starts because the UIP event handlers read
                // _SelectedNetworkItem.NodePath when a UIP starts or ends.
                this._SelectedNetworkItem = value;
                
                //
                //Invoke Menu selection handler
                //
                this.OnMenuSelected(this.SelectedNetworkItem);

                // The load may still be running asynchronously when this notification fires.
                this.OnPropertyChanged("SelectedNetworkItem");
            }
        }

        /// <summary>
        /// Set by the UIP event handlers, not by the UIPs themselves.
        /// </summary>
        public bool IsUIPLaunched
        {
            get { return this._IsUIPLaunched; }

            set
            {
                this._IsUIPLaunched = value;
                this.OnPropertyChanged("IsUIPLaunched");
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Matches the culture name exactly against eight names; any other culture, including a
        /// regional variant such as fr-CA, gets the English resources.
        /// </summary>
        private ResourceManager GetResourceManager(CultureInfo culture)
        {
            if (culture.Name == "en-US")
            {
                return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-EN", typeof(DeviceUiHostViewModel).Assembly);
            }

            if (culture.Name == "ru-RU")
            {
                return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-RU", typeof(DeviceUiHostViewModel).Assembly);
            }

            if (culture.Name == "zh-CN")
            {
                return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-ZH", typeof(DeviceUiHostViewModel).Assembly);
            }

            if (culture.Name == "fr-FR")
            {
                return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-FR", typeof(DeviceUiHostViewModel).Assembly);
            }

            if (culture.Name == "de-DE")
            {
                return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-DE", typeof(DeviceUiHostViewModel).Assembly);
            }

            if (culture.Name == "ja-JP")
            {
                return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-JA", typeof(DeviceUiHostViewModel).Assembly);
            }

            if (culture.Name == "es-ES")
            {
                return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-ES", typeof(DeviceUiHostViewModel).Assembly);
            }


			if (culture.Name == "it-IT")
			{
				return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-IT", typeof(DeviceUiHostViewModel).Assembly);
			}


			// Fallback for every culture not matched above.
			return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-EN", typeof(DeviceUiHostViewModel).Assembly);
        }

        /// <summary>
        /// Built on first read with the edit context manager present at that moment, so it must not
        /// be read before Initialize has run.
        /// </summary>
        public ICommand RevertCommand 
        {
            get 
            {
                if (this._RevertCommand == null)
                {
                    this._RevertCommand = new RevertCommand(_Dispatcher, this._EditContextManager, this._Log);
                }

                return this._RevertCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern as RevertCommand; OnDispose casts it back to ApplyCommand to dispose
        /// it.
        /// </summary>
        public ICommand ApplyCommand
        {
            get
            {
                if (this._ApplyCommand == null)
                {
                    this._ApplyCommand = new ApplyCommand(this._Dispatcher, this._EditContextManager, this._Log);
                }

                return this._ApplyCommand;
            }
        }
        
        /// <summary>
        /// Returns false before creating anything when the DMS handler or package info is missing.
        /// Otherwise it builds online and offline device access, the edit context manager and both
        /// UI managers, shows the progress view and selects the first network item, which starts
        /// loading its page.
        /// </summary>
        public override bool Initialize(int languageID)
        {
            if (UiDmsHandler == null)
            {
                this._Log.Error("DeviceUiHostViewModelBase::Initialize:Failed to initialize the view, UDTMUIConnector is null");
                return false;
            }

            if (this._PackageInfo == null)
            {
                this._Log.Error("DeviceUiHostViewModelBase::Initialize: packageInfo is null");
                return false;
            }

            // Needs _PackageInfo.InstanceInfo to be non-null; only _PackageInfo itself is checked
            // above.
            var accessOnline = new DeviceAccess(this, this._PackageInfo.InstanceInfo.InstanceId, EditContextReference.OnlineParameters, this._Log);
            var accessOffline = new DeviceAccess(this, this._PackageInfo.InstanceInfo.InstanceId, EditContextReference.OfflineParameters, this._Log);
            var trace = new TraceErrorLog(this._Log);
            
            // Receives both accessors; LoadEntryPointUi later chooses online or offline per node
            // path through NodeSpecifier.
            this._EditContextManager = new EditContextManager(this, accessOnline, accessOffline, this._Log);

            // The UIP manager starts the UIPs a page opens; OnUipCreated keeps each one until it ends,
            // and ShutdownUips stops those still running at release.
            this._UIPManager = new UipManager(this._UiDmsHandler, this._PackageInfo, this._PackagePath, this._Log);
            this._UIPManager.UipCreated += this.OnUipCreated;

            // The UI manager renders the page of each selected menu (CreateUIDRenderer), tracing to the log.
            this._DeviceInstanceUiManager = new DeviceInstanceUiManager(trace, this._UIPManager, this._Log);

            // Shown before the first selection; the load started by SelectedNetworkItem clears it
            // when it finishes or fails at its checks.
            PerformActionOnUiThread(() => {
                this.IsShowProgressView = true;
            });

            // With an empty NetworkList this is null, so OnMenuSelected returns and no page is
            // loaded.
            this.SelectedNetworkItem = this.NetworkList.FirstOrDefault();
            this._Log.Info("DeviceUiHostViewModelBase::Initialize: Returing true");

            return true;
        }

        /// <summary>
        /// Records the new UIP, subscribes to both its termination signals, and reports activation
        /// (true) for the current menu node path when the handler is a UiDmsHandler.
        /// </summary>
        private void OnUipCreated(object sender, UipCreatedEventArgs e)
        {
            this._RunningUips.Add(e.UipInfo);
            e.UipInfo.StatusChanged += this.OnUipStatusChanged;
            e.UipInfo.UipCrashed += this.OnUipCrashed;
            (this._UiDmsHandler as UiDmsHandler)?.OnUipActivated(this._PackageInfo?.InstanceInfo?.InstanceId, this._SelectedNetworkItem.NodePath, true);
            this.IsUIPLaunched = true;
        }

        /// <summary>
        /// Acts only when the sender is an IUipInfo whose status is Terminated. The InvokeId lookup
        /// skips UIPs that are untracked or already removed, so if both the crash and status events
        /// report the same termination, deactivation is reported once.
        /// </summary>
        private void OnUipCrashed(object sender, EventArgs e)
        {
            IUipInfo uipInfo = sender as IUipInfo;

            if (uipInfo != null && uipInfo.Status == UipStatus.Terminated)
            {
                //
                //Check if the instance exits
                //
                IUipInfo uipInstance = this._RunningUips.Find(r => r.InvokeId.Equals(uipInfo.InvokeId));
                if (uipInstance == null)
                {
                    return;
                }

                this._RunningUips.Remove(uipInfo);
                (this._UiDmsHandler as UiDmsHandler)?.OnUipActivated(this._PackageInfo?.InstanceInfo?.InstanceId, this._SelectedNetworkItem.NodePath, false);
                this.IsUIPLaunched = false;
            }
        }

        //
        //Occurs, when display progres is completed.
        //
        private void OnUipStatusChanged(object sender, EventArgs e)
        {
            // Same handling as OnUipCrashed, with null-conditional access to _RunningUips;
            // whichever of the two handlers runs first removes the UIP and reports deactivation.
            IUipInfo uipInfo = sender as IUipInfo;
            if (uipInfo != null && uipInfo.Status == UipStatus.Terminated)
            {
                //
                //Check if the instance exits
                //
                IUipInfo uipInstance = this._RunningUips?.Find(r => r.InvokeId.Equals(uipInfo.InvokeId));
                if (uipInstance == null)
                {
                    return;
                }

                this._RunningUips?.Remove(uipInfo);
                (this._UiDmsHandler as UiDmsHandler)?.OnUipActivated(this._PackageInfo?.InstanceInfo?.InstanceId, this._SelectedNetworkItem.NodePath, false);
                this.IsUIPLaunched = false;
            }
        }

        /// <summary>
        /// Records the item's node path as the handler's ActiveMenu and then loads its page; a
        /// value that is not a DeviceUiHostContent is logged and ignored.
        /// </summary>
        protected void OnMenuSelected(object param)
        {
            if (param == null && !(param is DeviceUiHostContent))
            {
                return;
            }

            // A non-null param of another type becomes null here and takes the logged error path
            // below.
            DeviceUiHostContent deviceUIContent = param as DeviceUiHostContent;

            if (deviceUIContent == null)
            {
                this._Log.Error("DeviceUiHostViewModel::OnMenuSelected: deviceUIContent is returning null");
                return;
            }

            (this._UiDmsHandler as UiDmsHandler).ActiveMenu = deviceUIContent.NodePath;

            // The ActiveMenu assignment just above casts without a null check, so the handler must
            // be a UiDmsHandler.
            this.LoadEntryPointUi(deviceUIContent);
        }

        /// <summary>
        /// Has three paths. An item that already has a UidView reuses it and only reactivates its
        /// edit context. Otherwise an existing entry-point edit context is used synchronously, or a
        /// new one is created asynchronously, and both lead to CreateUIDRenderer.
        /// </summary>
        private void LoadEntryPointUi(DeviceUiHostContent deviceUIContent)
        {
            PerformActionOnUiThread(() => {
                this.IsShowProgressView = true;
            });

            // IsOnlineNodePath decides UseOnline, which selects both the online or offline edit
            // context and the Context passed to the renderer.
            var nodeSpecifier = new NodeSpecifier(deviceUIContent.NodePath.ToString(), IsOnlineNodePath(deviceUIContent.NodePath.ToString()));

            this._Log.Info($"DeviceUiHostViewModel::LoadEntryPointUi:<NodeSpecifier> Node Path={nodeSpecifier.NodePath}; UseOnlineDeviceModel={nodeSpecifier.UseOnline}");

            //The DTM model uses 2 contexts: Offline and Online.
            //The fdt frame uses a single context per "File" -A file could be offline or online
            if (deviceUIContent.UidView != null)
            {
                // UidView is set on the item by CreateUIDRenderer after a successful render, so a
                // later selection of the same item takes this path without building a new
                // renderer.
                base.SelectedUidView = deviceUIContent.UidView;
                var editContext = this._EditContextManager?.GetEntryPointEditContext(nodeSpecifier.NodePath);

                if (editContext == null)
                {
                    this._Log.Error("DeviceUiHostViewModel::LoadEntryPointUi:Unable to retrieve the editContext for Uid View");

                    PerformActionOnUiThread(() => {
                        this.IsShowProgressView = false;
                    });

                    return;
                }

                // Makes this item's context the active one, so edits and Apply or Revert act on
                // the page now shown.
                this._EditContextManager?.SelectActiveEditContext(editContext);

                PerformActionOnUiThread(() => {
                    this.IsShowProgressView = false;
                });

                return;
            }

            try
            {
                Guid invokeId = Guid.NewGuid();
                EditContext editContext = null;

                //
                //Check if the editcontext exists
                //
                if (this._EditContextManager.ContainsEntryPointEditContext(nodeSpecifier.NodePath) == false)
                {
                    try
                    {
                        // Begin returns at once and the callback runs when creation completes;
                        // CreateUIDRenderer marshals to the UI thread itself, so the callback may
                        // run on any thread.
                        this._EditContextManager.BeginCreateEntryPointEditContext(nodeSpecifier, (result) =>
                        {
                            try
                            {
                                // Exceptions thrown by End are caught below, logged, and clear the
                                // progress view, so no renderer is built.
                                editContext = this._EditContextManager.EndCreateEntryPointEditContext(result);

                                if (editContext == null)
                                {
                                    this._Log.Error("DeviceUiHostViewModel::LoadEntryPointUi: editContext is returning null");
                                    PerformActionOnUiThread(() => {
                                        this.IsShowProgressView = false;
                                    });

                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                this._Log.Error(string.Format("DeviceUiHostViewModel::LoadEntryPointUi: Failed: \n{0}", ex.ToString()));
                                PerformActionOnUiThread(() =>
                                {
                                    this.IsShowProgressView = false;
                                });
                                return;
                            }

                            // This runs only once the edit context has been created.
                            this.CreateUIDRenderer(editContext, deviceUIContent, nodeSpecifier);
                        });
                    }
                    catch (Exception ex)
                    {
                        // Catches failures raised while starting creation, before any callback
                        // runs.
                        this._Log.Error(string.Format("DeviceUiHostViewModel::LoadEntryPointUi: Failed: \n{0}", ex.ToString()));
                        PerformActionOnUiThread(() => {
                            this.IsShowProgressView = false;
                        });
                    }
                }
                else //use the available edit context
                {
                    // The context already exists, so the renderer is requested synchronously
                    // without a creation callback.
                    editContext = this._EditContextManager.GetEntryPointEditContext(nodeSpecifier.NodePath);

                    if (editContext == null)
                    {
                        this._Log.Error("DeviceUiHostViewModel::LoadEntryPointUi: editContext is returning null");
                        PerformActionOnUiThread(() =>
                        {
                            this.IsShowProgressView = false;
                        });

                        return;
                    }

                    this.CreateUIDRenderer(editContext, deviceUIContent, nodeSpecifier);
                }
            }
            catch (Exception ex)
            {
                // Last-resort catch for errors not handled by the inner paths, such as a null
                // _EditContextManager; it only logs.
                this._Log.Exception("DeviceUiHostViewModel::LoadEntryPointUi:Failed to load the request menu exception " + ex.Message, ex);
            }
        }

        /// <summary>
        /// On the UI thread, asks the device instance UI manager for a renderer of the node path
        /// with warning-level tracing and the online or offline context. The callback caches the
        /// view on the item, shows its menu tree, and activates the edit context.
        /// </summary>
        private void CreateUIDRenderer(EditContext editContext, DeviceUiHostContent deviceUIContent, NodeSpecifier nodeSpecifier)
        {
            PerformActionOnUiThread(() =>
            {
                this._DeviceInstanceUiManager.BeginCreateUidRenderer(editContext, nodeSpecifier.NodePath, TraceEventTypes.Warning, nodeSpecifier.UseOnline ? Context.Online : Context.Offline, null,
                    (IAsyncResult asyncResult) =>
                    {
                        try
                        {
                            // The chained assignment both shows the view and caches it on the
                            // item, which later sends LoadEntryPointUi down its cached-view path.
                            deviceUIContent.UidView = this.SelectedUidView = this._DeviceInstanceUiManager.EndCreateUidRenderer(asyncResult);
                            if (this.SelectedUidView != null && this.SelectedUidView.MenuTreeView != null)
                            {
                                // The renderer's menu tree is shown in the navigation pane of the
                                // item the page was loaded for.
                                deviceUIContent.TreeViewItemList = this.SelectedUidView.MenuTreeView as System.Windows.Controls.TreeView;
                            }

                            // The context is activated only after the renderer has been created.
                            this._EditContextManager?.SelectActiveEditContext(editContext);
                        }
                        catch (Exception ex)
                        {
                            // On failure the edit context is closed synchronously by pairing Begin
                            // and End, so a failed page keeps no open context.
                            IAsyncResult closeResult = this._EditContextManager?.BeginCloseEditContext(editContext, null, null);
                            this._EditContextManager?.EndCloseEditContext(closeResult);
                            this._Log.Exception("DeviceUiHostViewModel::CreateUIDRender:Failed to load the request menu " + ex.Message, ex);
                        }
                        finally
                        {
                            // Runs on both success and failure, so the progress view always clears
                            // once the renderer attempt ends.
                            PerformActionOnUiThread(() =>
                            {
                                this.IsShowProgressView = false;
                            });
                        }
                    }, null);
            });
        }

        /// <summary>
        /// Stops every tracked UIP one at a time. It iterates a copy, so the loop stays valid if a
        /// termination event removes an entry from _RunningUips meanwhile.
        /// </summary>
        public void ShutdownUips()
        {
            if (this._RunningUips != null && this._RunningUips.Count > 0)
            {
                var uipInstanceList = this._RunningUips.ToList();
                
                foreach (var runningUip in uipInstanceList)
                {
                    if (runningUip != null)
                    {
                        IAsyncResult asyncResult = null;
                        // BeginShutdown is issued on the UI thread; EndShutdown below waits on the
                        // calling thread using the asyncResult set by that action.
                        this.PerformActionOnUiThread(() =>
                        {
                            asyncResult = runningUip.UipServiceCallbackProxy.BeginShutdown(null, null);
                        });
                        
                        try
                        {
                            runningUip.UipServiceCallbackProxy.EndShutdown(asyncResult);
                        }
                        catch (Exception ex)
                        {
                            // A failed shutdown is logged and the loop continues with the next
                            // UIP.
                            this._Log.Exception("DeviceUiHostViewModel::ShutdownUips: EndShutdown is failed " + ex.Message, ex);
                        }
                    }
                }
            }
        }


        #endregion Methods

        #region Override for User Interactions
		
        /// <summary>
        /// Shows the dialog through the DMS handler's ShowUserDialog and returns its result.
        /// </summary>
        public override MessageBoxResult ShowMessageBox(string title, string messageBoxText, MessageBoxImage icon, MessageBoxButton buttons)
        {
            return this._UiDmsHandler.ShowUserDialog(title, messageBoxText, icon, buttons);
        }

        #endregion


        #region Disposable Pattern

        /// <summary>
        /// When disposing, it releases both commands through their concrete types and the status
        /// bar model, clears them so a second call skips them, and then lets the base class run.
        /// </summary>
        protected override void OnDispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (this._ApplyCommand != null)
                {
                    ((ApplyCommand)this._ApplyCommand).Dispose();
                    this._ApplyCommand = null;
                }

                if (this._RevertCommand != null)
                {
                    ((RevertCommand)this._RevertCommand).Dispose();
                    this._RevertCommand = null;
                }

                if (this.FdtStatusBarViewModel != null)
                {
                    this.FdtStatusBarViewModel.Dispose();
                    // Going through the property setter also raises PropertyChanged, so bindings
                    // see the status bar removed.
                    this.FdtStatusBarViewModel = null;
                }
            }

            base.OnDispose(isDisposable);
        }

        #endregion Disposable Pattern
    }
}
