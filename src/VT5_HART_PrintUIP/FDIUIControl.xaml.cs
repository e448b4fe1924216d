/*
 * This WPF control is a device UI plug-in that the frame drives through IDtmUiFunction. Init first
 * reads the device tag UID as a compatibility probe. If that read fails or returns nothing, it
 * shows a message, closes and shuts the application down. Otherwise it builds frame services,
 * package information, the device model (initialized on the UI thread), a type loader and the view
 * model, then sets localized captions. BeginClose disables communication on a background delegate,
 * and EndClose waits for that before Dispose releases the device model and view model.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Fdi;
using Fdi.Dtm.Ui;
using Fdi.DeviceAccess;
using Fdi.Frame;
using uFdiUIP.Core;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Interfaces;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.Util;
using uFdiUIP.Service;
using uFdiUIP.DataTypes;
using VT5_HART_ImportExportUIP;

namespace VT5_HART_PrintUIP
{
    [UIPActivationClassAttribute]
    public partial class FDIUIControl : UserControl, IDtmUiFunction, IDisposable
    {
        #region Fields

        /// <summary>
        /// Created by InitializeLogger and stays null when the assembly directory cannot be found;
        /// it is handed as it stands to the device and view models.
        /// </summary>
        ILogger _Log = null;

        Context _Context = null;

        IStandardActions _StandardActions = null;

        CloseMeRequestHandler _CloseMeRequestCallback = null;

        /// <summary>
        /// Assigned only when Init's device check passes, so it is null before Init, after a
        /// blocked Init and after Dispose; BeginClose and Dispose test for null.
        /// </summary>
        IDeviceModel _DeviceModel = null;

        IApplicationSpecificActions _ApplicationSpecificActions = null;

        #endregion Fields

        #region Ctor

        public FDIUIControl()
        {
            InitializeComponent();
           
        }

        #endregion Ctor

        #region Properties

        /// <summary>
        /// The view model lives in DataContext so XAML bindings see it; the getter yields null
        /// while DataContext is unset or holds another type.
        /// </summary>
        public FDIUIControlViewModel ViewModel
        {
            get { return this.DataContext as FDIUIControlViewModel; }
            set { this.DataContext = value; }
        }
        public IApplicationSpecificActions CustomActions
        {
            get
            {
                return this._ApplicationSpecificActions;
            }
        }

        public IStandardActions StandardActions
        {
            get
            {
                return this._StandardActions;
            }
        }

        public string SystemGuiLabel
        {
            get;
            set;
        }

        public TraceEventTypes TraceLevel
        {
            get;
            set;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns at once; the work runs on a background delegate and signals only through the
        /// returned operation, which EndClose expects.
        /// </summary>
        public IAsyncResult BeginClose(ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            DpiAsyncOperation result = new DpiAsyncOperation(callback, asyncState);

            Action action = new Action(() =>
             {
                 if (this._DeviceModel == null)
                 {
                     result.Complete();
                 }
                 else
                 {
                     this._DeviceModel.DisableCommunication();
                     result.Complete();
                 }
             });

            // Both the callback and the state are null here, so completion is observable only
            // through result.
            action.BeginInvoke(null, null);

            return result;
        }

        /// <summary>
        /// A result not produced by BeginClose is ignored, and the control is then not disposed.
        /// </summary>
        public void EndClose(IAsyncResult asyncResult)
        {
            DpiAsyncOperation operation = asyncResult as DpiAsyncOperation;

            if (operation == null)
            {
                return;
            }

            // Waiting first makes DisableCommunication finish before Dispose releases the device
            // model it runs on.
            operation.AsyncWaitHandle.WaitOne();
            this.Dispose();
        }

        public void Init(IDeviceAccess deviceAccess, IFrame frame, CloseMeRequestHandler closeMeRequestCallback, Context context, RegionInfo currentCountry, CultureInfo currentCulture)
        {
            this._CloseMeRequestCallback = closeMeRequestCallback;
            this._Context = context;

            this.InitializeLogger();
            FdiDeviceModel fdiDeviceModel = new FdiDeviceModel(deviceAccess, this._Log, frame);
            object isValidDevice = null;
            try
            {
                uFdiUIP.DataTypes.DpiList<uFdiUIP.DataTypes.ReadSpecifier> readSpecifiers = new uFdiUIP.DataTypes.DpiList<uFdiUIP.DataTypes.ReadSpecifier>();
                uFdiUIP.DataTypes.ReadSpecifier tagSpecifier = new uFdiUIP.DataTypes.ReadSpecifier("/ParameterSet/tag/UID");
                readSpecifiers.Add(tagSpecifier);
                // Any exception from the probe leaves isValidDevice null, so a throwing device and
                // one returning an empty tag are both blocked.
                isValidDevice = fdiDeviceModel.CheckDeviceAccess(readSpecifiers);
            }
            catch (Exception) { }
            if (isValidDevice == null || String.IsNullOrEmpty(isValidDevice.ToString()))
            {
                string blockedMessage = "UIP may not be compatible with the connected device. Contact the DTM creator for more details.";
                // The device model is created only after this check, so the text comes from the
                // plug-in's own strings; the built-in English text stays where they lack it.
                string localizedMessage = new System.Resources.ResourceManager("VT5_HART_PrintUIP.Resources.Strings", Assembly.GetExecutingAssembly()).GetString("res_UIPblocked", currentCulture);
                if (!String.IsNullOrEmpty(localizedMessage))
                {
                    blockedMessage = localizedMessage;
                }
                frame.FrameUi.ShowMessageBox(blockedMessage);
                // _DeviceModel is still null here, so BeginClose completes without touching
                // communication, and EndClose then disposes the control.
                IAsyncResult closeResult = this.BeginClose(new ProgressCallback((ProgressInfo progressInfo) => { }), null, null);
                this.EndClose(closeResult);
                // This ends the whole hosting WPF application, not just this control.
                System.Windows.Application.Current.Shutdown();
                return;
            }

            IFrameUiServices frameUIServices = new FdiFrameUiServices(frame, this._Log);

            uFdiUIP.Core.AssemblyPackageInformation packageInformation = this.GetPackageAssemblyInfo();

            // The culture's LCID selects the model's language, e.g. en-US gives 1033.
            this._DeviceModel = DeviceFactory.CreateDeviceModel((UInt32)currentCulture.LCID, "VT5_HART_PrintUIP", packageInformation, null, frameUIServices, fdiDeviceModel);

            // Invoke runs Initialize synchronously on the control's dispatcher thread even when
            // Init is called from another thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this._DeviceModel.Initialize();
            }));

            IDPIPackage package = new DPIPackage(packageInformation, this._Log);
            TypeLoader typeLoader = new TypeLoader(package, this._Log);

            SystemGuiLabel = "VT5_HART_PrintUIP";
            this.ViewModel = new FDIUIControlViewModel(this._Context, frame, packageInformation, this._Log, typeLoader, deviceAccess, fdiDeviceModel, this._DeviceModel);
            if (this._DeviceModel != null)
            {
                if (this._DeviceModel.ResourceProvider != null)
                {
                    // These strings replace whatever captions the XAML declares; a missing
                    // resource provider leaves the XAML captions in place.
                    btnPrintDeviceConfig.Content = this._DeviceModel.ResourceProvider.GetString("res_printDeviceconfig");
                    btnLoadDeviceConfig.Content = this._DeviceModel.ResourceProvider.GetString("res_loadDeviceconfig");
                    grpboxLogs.Header = this._DeviceModel.ResourceProvider.GetString("res_logs");
                    btnSave.Content = this._DeviceModel.ResourceProvider.GetString("res_save");
                    btnClear.Content = this._DeviceModel.ResourceProvider.GetString("res_clear");
                }

               
            }
        }

        /// <summary>
        /// Method to initialize the logger
        /// </summary>
        private void InitializeLogger()
        {
            // Log output goes under the user's local application data folder, while the config
            // file is read from beside the assembly.
            string dpiContextPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);

            if (string.IsNullOrEmpty(assemblyPath))
            {
                return;
            }

            if (assemblyPath.Contains("file:\\"))
            {
                assemblyPath = assemblyPath.Replace("file:\\", "");
            }
            // If logConfig.xml is absent from that directory, the logger still receives this path.
            string configPath = Path.Combine(assemblyPath, "logConfig.xml");

            this._Log = new Logger("VT5_HART_PrintUIP", dpiContextPath, configPath);
        }
        /// <summary>
        /// Method to Get the PackageAssembly information
        /// </summary>
        private AssemblyPackageInformation GetPackageAssemblyInfo()
        {
            // Uses a fixed package name and version, with the directory of the executing assembly
            // as the location.
            return new AssemblyPackageInformation(
                 "VT5_HART_PrintUIP", //UIP Package Path
                "1.0.2.0",//Assembly Version
                 "<PACKAGE_KEY>",
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)); //Assembly Location
        }

        #endregion Methods

        #region IDisposable Members

        /// <summary>
        /// EndClose calls this after communication is disabled, so the frame's close path also
        /// releases resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Each member is nulled after disposal, so a second Dispose skips objects already
        /// released.
        /// </summary>
        private void Dispose(bool isDispose)
        {
            if (isDispose)
            {
                if (this._DeviceModel != null)
                {
                    this._DeviceModel.Dispose();
                    this._DeviceModel = null;
                }

                if (this.ViewModel != null)
                {
                    this.ViewModel.Dispose();
                    // Assigning null clears the DataContext, which detaches the XAML bindings from
                    // the disposed view model.
                    this.ViewModel = null;
                }

                this._ApplicationSpecificActions = null;
                this._StandardActions = null;
                this._Log = null;
            }
        }

        #endregion IDisposable Members
    }
}
