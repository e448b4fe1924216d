/*
 * Holds the device UI's status-bar state as bindable properties: user role, communication state,
 * data source, dataset state, device health and a marker for unsaved changes. The constructor
 * stores the DTM info, resources, dispatcher and edit-context manager, then calls
 * UpdateStatusBarInfo, which sets the first values from the DTM state machine and subscribes to
 * the manager's active-context changes. Each public Update method runs its work on the dispatcher
 * thread, posting itself with BeginInvoke when called from another thread. Each one turns a state
 * string or code into a pack-URI icon plus text from the ResourceManager. The edit-context
 * handlers move a Changed subscription to whichever context is active and show the changed-by-user
 * icon while that context has changes, and Dispose removes both subscriptions and clears images,
 * DTM info and dispatcher.
 */
using System;
using System.Resources;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using uDTM.DataTypes;
using uFdiDtm.DeviceUI.ViewModel;
using uDTMBase.Common;
using uFdiDtm.DeviceUI.Model;

namespace DTMFSx400HART.Ui.ViewModel
{
    /// <summary>
    /// Every setter calls ViewModelBase's OnPropertyChanged after storing, even when the value is
    /// unchanged. User and CommunicationInProgress are the only setters that transform or filter
    /// what they receive.
    /// </summary>
    public class FdtStatusBarViewModel : ViewModelBase, IDisposable
    {
        #region Private Variables

        /// <summary>
        /// Supplies the state machine, dataset state and user information; it is read in
        /// UpdateStatusBarInfo and again by UpdateDataSourceState for the locked and unlocked
        /// cases.
        /// </summary>
        private DtmInfo _DtmInfo;
        private Dispatcher _Dispatcher;
        private EditContextManager _EditContextManager;
        /// <summary>
        /// The context whose Changed event is currently hooked; Dispose needs it to remove that
        /// handler.
        /// </summary>
        private EditContext _ActiveEditContext;
        private ResourceManager _Resources;
        private string _CommunicationStatus;
        private ImageSource _CommStatusIcon;
        private ImageSource _InstanceDataSetState;
        private ImageSource _DatasourceState;
        private string _DataSourceStatus;
        private string _DtmDatasetTooltip;
        private string _User;
        private ImageSource _DeviceHealth;
        private string _DeviceHealthTooltip;
        /// <summary>
        /// Starts collapsed, so the activity indicator stays hidden until it is set visible while
        /// connected.
        /// </summary>
        private Visibility _CommunicationInProgress = Visibility.Collapsed;
        private ImageSource _ChangesInDevice;
        private ImageSource _DirectMode;

        #endregion Private Variables Ends

        #region Public Accessors

        /// <summary>
        /// Gets or sets communication status
        /// </summary>
        public string CommunicationStatus
        {
            get
            {
                return _CommunicationStatus;
            }
            set
            {
                _CommunicationStatus = value;
                OnPropertyChanged("CommunicationStatus");
            }
        }

        /// <summary>
        /// Gets or sets Communication Icon
        /// </summary>
        public ImageSource CommStatusIcon
        {
            get
            {
                return _CommStatusIcon;
            }

            set
            {
                _CommStatusIcon = value;
                OnPropertyChanged("CommStatusIcon");
            }
        }

        /// <summary>
        /// Gets or sets DTM dataset State
        /// </summary>
        public ImageSource InstanceDataSetState
        {
            get
            {
                return this._InstanceDataSetState;
            }

            set
            {
                this._InstanceDataSetState = value;
                OnPropertyChanged("InstanceDataSetState");
            }
        }

        /// <summary>
        /// Gets or sets DataSource status
        /// </summary>
        public ImageSource DatasourceState
        {
            get
            {
                return this._DatasourceState;
            }

            set
            {
                this._DatasourceState = value;
                OnPropertyChanged("DatasourceState");
            }
        }
 

        /// <summary>
        /// Gets or sets Datasource status
        /// </summary>
        public string DataSourceStatus
        {
            get
            {
                return _DataSourceStatus;
            }

            set
            {
                _DataSourceStatus = value;
                OnPropertyChanged("DataSourceStatus");
            }
        }

        /// <summary>
        /// Gets or sets DTM DataSet tooltip
        /// </summary>
        public string DtmDataSetTooltip
        {
            get
            {
                return _DtmDatasetTooltip;
            }
            set
            {
                _DtmDatasetTooltip = value;
                OnPropertyChanged("DtmDataSetTooltip");
            }
        }

        /// <summary>
        /// Gets or sets user role
        /// </summary>
        public string User
        {
            get
            {
                return this._User;
            }
            set
            {
                string userlevel = this.GetUserLevel(value);
                // The stored value is the composed label, not the input. For an input of operator,
                // reading User returns the Res_UserRole text, then " : {", the Res_Operator text
                // and "}".
                this._User = this._Resources.GetString("Res_UserRole") + " : {" + userlevel + "}";
                this.OnPropertyChanged("User");
            }
        }

        /// <summary>
        /// Gets or sets Device Health
        /// </summary>
        public ImageSource DeviceHealth
        {
            get
            {
                return this._DeviceHealth;
            }

            set
            {
                this._DeviceHealth = value;
                OnPropertyChanged("DeviceHealth");
            }
        }

        /// <summary>
        /// Gets or sets Device health tooltip
        /// </summary>
        public string DeviceHealthTooltip
        {
            get
            {
                return _DeviceHealthTooltip;
            }
            set
            {
                _DeviceHealthTooltip = value;
                OnPropertyChanged("DeviceHealthTooltip");
            }
        }

        /// <summary>
        /// Gets or sets DTM activity state
        /// </summary>
        public Visibility CommunicationInProgress
        {
            get
            {
                return this._CommunicationInProgress;
            }
            set
            {
                // The indicator is shown only while connected; once UpdateCommunicationStatus runs,
                // _CommunicationStatus holds the localized text. Hiding it is always allowed.
                if (value == Visibility.Collapsed || this._CommunicationStatus == "Connected" || this._CommunicationStatus == this._Resources.GetString("Res_Connected"))
                {
                    // A request to show the indicator while not connected is dropped without a
                    // notification, so the property keeps its previous value.
                    this._CommunicationInProgress = value;
                    OnPropertyChanged("CommunicationInProgress");
                }
            }
        }

        /// <summary>
        /// Gets or sets Changes In Device
        /// </summary>
        public ImageSource ChangesInDevice
        {
            get
            {
                return this._ChangesInDevice;
            }
            set
            {
                this._ChangesInDevice = value;
                OnPropertyChanged("ChangesInDevice");
            }
        }

        /// <summary>
        /// Gets or sets Direct mode
        /// </summary>
        public ImageSource DirectMode
        {
            get
            {
                return this._DirectMode;
            }
            set
            {
                this._DirectMode = value;
                OnPropertyChanged("DirectMode");
            }
        }

        #endregion Public accessors Ends

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the FdtStatusBarViewModel class
        /// </summary>
        public FdtStatusBarViewModel(DtmInfo dtmInfo, ResourceManager resource, Dispatcher dispatcher, EditContextManager editContextManager)
        {
            this._DtmInfo = dtmInfo;
            this._Dispatcher = dispatcher;
            this._EditContextManager = editContextManager;
            this._Resources = resource;
            // Runs the full refresh once, which also hooks the manager's active-context event;
            // ChangesInDevice stays null until a context raises Changed.
            this.UpdateStatusBarInfo();
        }
        #endregion Constructor ends

        #region Public Methods

        /// <summary>
        /// Update Status Bar information
        /// </summary>
        public void UpdateStatusBarInfo()
        {
            // Update User Details
            if (this._DtmInfo != null && this._DtmInfo.UserInfo != null && this._DtmInfo.UserInfo.FDTUserInformation != null)
            {
                // The ToString text of UserLevel goes to the User setter, which maps it through
                // GetUserLevel; without user information the User label stays unset.
                this.User = this._DtmInfo.UserInfo.FDTUserInformation.UserLevel.ToString();
            }

            // Update Communication State 
            switch (this._DtmInfo.StateMachine)
            {
                // These seven states and the default show Standby with the dataset as source.
                // Connecting and Disconnecting update only the communication status and leave the
                // data-source display as it was. Online shows Connected with the device as source.
                case DTMState.Uninitialized:
                case DTMState.Idle:
                case DTMState.OperationalDiagnosis:
                case DTMState.CheckSaveState:
                case DTMState.Connected:
                case DTMState.SimulationActive:
                case DTMState.DTMException:
                    this.UpdateCommunicationStatus(CommunicationStatusConst.Standby);
                    this.UpdateDataSourceState("Dataset");
                    break;
                case DTMState.Connecting:
                    this.UpdateCommunicationStatus(CommunicationStatusConst.Connecting);
                    break;
                case DTMState.Online:
                    this.UpdateCommunicationStatus(CommunicationStatusConst.Connected);
                    this.UpdateDataSourceState("Device");
                    break;
                case DTMState.Disconnecting:
                    this.UpdateCommunicationStatus(CommunicationStatusConst.Disconnecting);
                    break;
                default:
                    this.UpdateCommunicationStatus(CommunicationStatusConst.Standby);
                    this.UpdateDataSourceState("Dataset");
                    break;
            }

            // Update dataset status
            this.UpdateDtmDatasetState(this._DtmInfo.DtmDataState);

            // Initialize Device Health to not support
            this.UpdateDeviceStatus(-1);

            // Each call of this method adds the handler to the manager's event again; Dispose
            // removes it once.
            if (this._EditContextManager != null)
            {
                this._EditContextManager.ActiveEditContextChanged += this.ActiveEditContextChanged;
            }
        }

        /// <summary>
        /// Moves the Changed subscription from the previous context to the new one, so only the
        /// active context drives the changed-by-user icon. The icon is not refreshed here, only on
        /// that context's next Changed event.
        /// </summary>
        private void ActiveEditContextChanged(EditContext oldContext, EditContext newContext)
        {
            if (oldContext != null)
            {
                oldContext.Changed -= this.OnEditContextChanged;
            }

            if (newContext != null)
            {
                newContext.Changed += this.OnEditContextChanged;
            }

            this._ActiveEditContext = newContext;
        }

        private void OnEditContextChanged()
        {
            // Checked before any dispatcher access, so a call queued by BeginInvoke that runs
            // after Dispose has cleared the context returns here without touching the cleared
            // dispatcher.
            if (this._ActiveEditContext == null)
            {
                return;
            }

            if (this._Dispatcher.CheckAccess())
            {
                // A fresh BitmapImage is built on each change while changes are pending; null
                // hides the marker once the context reports no changes.
                this.ChangesInDevice = this._ActiveEditContext.HasChanges ? new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/value is changed by user.ico")) : null;
            }
            else
            {
                // Off the UI thread the work is posted asynchronously and this call returns at
                // once; the posted call repeats the null and thread checks.
                this._Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        this.OnEditContextChanged();
                    }));
            }
        }

        /// <summary>
        /// Change the Trace string value
        /// </summary>
        /// <param name="status"> Triggered state value </param>
        public void UpdateCommunicationStatus(string status)
        {
            // Null or empty input is ignored, leaving the previous status text and icon in place.
            if (string.IsNullOrEmpty(status))
            {
                return;
            }

            if (this._Dispatcher.CheckAccess())
            {
                // The activity indicator is hidden for any state other than Connected; its setter
                // shows it only while the status is Connected.
                if(status != CommunicationStatusConst.Connected)
                {
                    this.CommunicationInProgress = Visibility.Collapsed;
                }

                // NotConnected is shown as Disconnected, but the icon below is still chosen from
                // the original NotConnected value and so is Disconnected.ico.
                this.CommunicationStatus = status == CommunicationStatusConst.NotConnected ? CommunicationStatusConst.Disconnected : status;
                this.CommStatusIcon = this.GetCommStatusIcon(status);

                // This chain swaps the raw constant for its localized text, raising a second
                // CommunicationStatus notification. Trace: NotConnected became Disconnected above,
                // then the Disconnected check turns it into the Res_Disconnected text. Later
                // checks compare against that localized text, and a value matching no constant
                // stays as given, with the Standby icon.
                if (this.CommunicationStatus.Equals(CommunicationStatusConst.Connected))
                {
                    status = this.CommunicationStatus = this._Resources.GetString("Res_Connected");
                }

                if (this.CommunicationStatus.Equals(CommunicationStatusConst.Disconnected))
                {
                    status = this.CommunicationStatus = this._Resources.GetString("Res_Disconnected");
                }

                if (this.CommunicationStatus.Equals(CommunicationStatusConst.Aborted))
                {
                    status = this.CommunicationStatus = this._Resources.GetString("Res_Aborted");
                }

                if (this.CommunicationStatus.Equals(CommunicationStatusConst.Disturbed))
                {
                    status = this.CommunicationStatus = this._Resources.GetString("Res_Disturbed");
                }

                if (this.CommunicationStatus.Equals(CommunicationStatusConst.InvalidDevice))
                {
                    status = this.CommunicationStatus = this._Resources.GetString("Res_InvalidDevice");
                }

                if (this.CommunicationStatus.Equals(CommunicationStatusConst.NotConnected))
                {
                    status = this.CommunicationStatus = this._Resources.GetString("Res_NotConnected");
                }

                if (this.CommunicationStatus.Equals(CommunicationStatusConst.Standby))
                {
                    status = this.CommunicationStatus = this._Resources.GetString("Res_Standby");
                }

                if (this.CommunicationStatus.Equals(CommunicationStatusConst.Connecting))
                {
                    status = this.CommunicationStatus = this._Resources.GetString("Res_Connecting");
                }

                if (this.CommunicationStatus.Equals(CommunicationStatusConst.Disconnecting))
                {
                    status = this.CommunicationStatus = this._Resources.GetString("Res_Disconnecting");
                }

                if (this.CommunicationStatus.Equals(CommunicationStatusConst.Checking))
                {
                    status = this.CommunicationStatus = this._Resources.GetString("Res_Checking");
                }
            }
            else
            {
                // The lambda captures the original argument, so the posted call repeats the whole
                // mapping on the UI thread.
                this._Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        this.UpdateCommunicationStatus(status);
                    }));
            }
        }

        /// <summary>
        /// Update Dtm dataset
        /// </summary>
        /// <param name="state"> Current status</param>
        public void UpdateDtmDatasetState(string state)
        {
            if (this._Dispatcher.CheckAccess())
            {
                // The unequal-device icon appears for every state other than AllDataLoaded,
                // including null. A null state reaches GetDtmDatasetString's default and reads as
                // initial data.
                this.InstanceDataSetState = state != DtmDataState.AllDataLoaded ? new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/DataSetUnequalDevice.ico")) : null;
                this.DtmDataSetTooltip = this.GetDtmDatasetString(state);
            }
            else
            {
                this._Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        this.UpdateDtmDatasetState(state);
                    }));
            }
        }

        /// <summary>
        /// Update Datasource state
        /// </summary>
        /// <param name="datasourceState"> Datasource state</param>
        public void UpdateDataSourceState(string datasourceState)
        {
            if (string.IsNullOrEmpty(datasourceState))
            {
                return;
            }

            if (this._Dispatcher.CheckAccess())
            {
                // The raw value is published first. An input that matches none of the four names
                // below therefore still appears as text, while the icon keeps its previous image.
                this.DataSourceStatus = datasourceState;

                if (datasourceState.Equals("Dataset"))
                {
                    this.DatasourceState = new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/database.ico"));
                    this.DataSourceStatus = this._Resources.GetString("Res_DataSet");
                    return;
                }

                if (datasourceState.Equals("Datasetlocked"))
                {
                    this.DatasourceState = new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/Locked.ico"));
                    // The locked text depends on the live state machine: Online shows the
                    // device-locked text, any other state the dataset-locked text.
                    this.DataSourceStatus = this._DtmInfo.StateMachine == DTMState.Online ? this._Resources.GetString("Res_Devicesetlocked") : this._Resources.GetString("Res_Datasetlocked");
                    return;
                }

                if (datasourceState.Equals("Device"))
                {
                    this.DatasourceState = new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/device.ico"));
                    this.DataSourceStatus = this._Resources.GetString("Res_Device");
                    return;
                }

                if (datasourceState.Equals("Datasetunlocked"))
                {
                    // Unlocked restores the device or dataset icon depending on whether the DTM is
                    // Online. The text here is the plain Device or Dataset string, not the
                    // localized Res_Device or Res_DataSet used by those branches.
                    this.DatasourceState = this._DtmInfo.StateMachine == DTMState.Online ? new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/device.ico")) : new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/database.ico"));
                    this.DataSourceStatus = this._DtmInfo.StateMachine == DTMState.Online ? "Device" : "Dataset";
                    return;
                }
            }
            else
            {
                this._Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        this.UpdateDataSourceState(datasourceState);
                    }));
            }
        }

        /// <summary>
        /// Update Device status
        /// </summary>
        /// <param name="status"> health status</param>
        public void UpdateDeviceStatus(int status)
        {
            if (this._Dispatcher.CheckAccess())
            {
                // The integer is cast without a range check. Any value matching none of the six
                // named members falls to default and shows the not-supported tooltip with the
                // passive diagnosis icon; that includes -1 from UpdateStatusBarInfo, unless the
                // enum defines -1.
                Enum.deviceHealthStatus deviceHealth = (Enum.deviceHealthStatus)status;
                switch (deviceHealth)
                {
                    // Intermediate status shares its icon with the default branch; only the
                    // tooltip tells them apart.
                    case Enum.deviceHealthStatus.deviceDiagIntermediateStatus:
                        {
                            this.DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/device diagnosis passiv.ico"));
                            this.DeviceHealthTooltip = this._Resources.GetString("Res_Intermediate");
                            break;
                        }

                    case Enum.deviceHealthStatus.deviceDiagFailureStatus:
                        {
                            this.DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/device failure.ico"));
                            this.DeviceHealthTooltip = this._Resources.GetString("Res_Failure");
                            break;
                        }

                    case Enum.deviceHealthStatus.deviceDiagFunctionStatus:
                        {
                            this.DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/device under test.ico"));
                            this.DeviceHealthTooltip = this._Resources.GetString("Res_FunctionCheck");
                            break;
                        }

                    case Enum.deviceHealthStatus.deviceDiagOutOfSpecStatus:
                        {
                            this.DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/device off specification.ico"));
                            this.DeviceHealthTooltip = this._Resources.GetString("Res_OutofSpecification");
                            break;
                        }

                    case Enum.deviceHealthStatus.deviceDiagMaintenanceStatus:
                        {
                            this.DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/device maintenance required.ico"));
                            this.DeviceHealthTooltip = this._Resources.GetString("Res_MaintenanceRequired");
                            break;
                        }

                    case Enum.deviceHealthStatus.deviceDiagOkStatus:
                        {
                            this.DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/device ok.ico"));
                            this.DeviceHealthTooltip = this._Resources.GetString("Res_Good");
                            break;
                        }

                    default:
                        {
                            this.DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/device diagnosis passiv.ico"));
                            this.DeviceHealthTooltip = this._Resources.GetString("Res_NotSupported");
                            break;
                        }
                }
            }
            else
            {
                this._Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        this.UpdateDeviceStatus(status);
                    }));
            }
        }

        /// <summary>
        /// Maps the unlocalized status constant to an icon, building a new BitmapImage per call.
        /// Disturbed and Disconnected have no case and, like any unknown value, get the Standby
        /// icon. Checking shares the Connecting icon, and InvalidDevice shares the Aborted icon.
        /// </summary>
        private ImageSource GetCommStatusIcon(string status)
        {
            switch (status)
            {
                case CommunicationStatusConst.Connected:
                    return new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/Connected.ico"));
                case CommunicationStatusConst.NotConnected:
                    return new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/Disconnected.ico"));
                case CommunicationStatusConst.Aborted:
                case CommunicationStatusConst.InvalidDevice:
                    return new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/DisconnectedDisturbed.ico"));
                case CommunicationStatusConst.Checking:
                case CommunicationStatusConst.Connecting:
                    return new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/Connecting.ico"));
                case CommunicationStatusConst.Disconnecting:
                    return new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/Disconnecting.ico"));
                case CommunicationStatusConst.Standby:
                    return new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/Standby.ico"));
                default:
                    return new BitmapImage(new Uri("pack://application:,,,/DTMFSx400HART.Ui;component/Resources/Standby.ico"));
            }
        }

        /// <summary>
        /// Matches the dataset state by exact, case-sensitive text; an unknown or null state gets
        /// the same initial-data text as default.
        /// </summary>
        private string GetDtmDatasetString(string state)
        {
            switch (state)
            {
                case "default":
                    return this._Resources.GetString("Res_InitialData");
                case "validModified":
                    return this._Resources.GetString("Res_ValidModified");
                case "invalidModified":
                    return this._Resources.GetString("Res_InvalidModified");
                case "allDataLoaded":
                    return this._Resources.GetString("Res_AllDataLoaded");
                case "zombie":
                    return this._Resources.GetString("Res_Zombie");
                default:
                    return this._Resources.GetString("Res_InitialData");
            }
        }

        /// <summary>
        /// Role names are matched case-sensitively. Any unlisted or null value, including a
        /// differently cased name, shows the administrator text, the same as Administrator itself.
        /// </summary>
        private string GetUserLevel(string value)
        {
            switch (value)
            {
                case "planningEngineer":
                    return this._Resources.GetString("Res_PlanningEngineer");
                case "operator":
                    return this._Resources.GetString("Res_Operator");
                case "observer":
                    return this._Resources.GetString("Res_Observer");
                case "maintenance":
                    return this._Resources.GetString("Res_Maintenance");
                case "Administrator":
                    return this._Resources.GetString("Res_Administrator");
                default:
                    return this._Resources.GetString("Res_Administrator");
            }
        }

        #endregion Public Methods Ends

        #region IDisposable Members
        /// <summary>
        /// Disposes the resources used.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes the resources of members 
        /// of <see cref="FdtStatusBarViewModel" /> class.
        /// </summary>
        /// <param name="isDisposable">Controls whether managed resources are to be disposed.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Accept general Exception for exception logging")]
        private void Dispose(bool isDisposable)
        {
            // The manager subscription and the Changed handler on the active edit context are
            // removed here.
            if (isDisposable)
            {
                // Removing both handlers stops the manager and the last active context from
                // calling back into this instance after disposal.
                if(this._EditContextManager != null)
                {
                    this._EditContextManager.ActiveEditContextChanged -= this.ActiveEditContextChanged;
                    this._EditContextManager = null;
                }

                if (this._ActiveEditContext != null)
                {
                    this._ActiveEditContext.Changed -= this.OnEditContextChanged;
                    this._ActiveEditContext = null;
                }

                // The images are cleared through their setters, so bound views get change
                // notifications and release them.
                this.CommStatusIcon = null;
                this.ChangesInDevice = null;
                this.DirectMode = null;
                this.DeviceHealth = null;
                this.InstanceDataSetState = null;
                this.DatasourceState = null;
                // The Update methods use _Dispatcher and _DtmInfo, so they are not to be called
                // after this point.
                this._DtmInfo = null;
                this._Dispatcher = null;
            }
        }
    }
    #endregion

    /// <summary>
    /// Refer to Resource STRING_ID in Device_DtmIddUIResourceString.xml resource taken care
    /// </summary>
    public class CommunicationStatusConst
    {
        ////100907 Connected
        public const string Connected = "Connected";

        ////100905 Disconnected
        public const string Disconnected = "Disconnected";

        ////Not connected with Device
        public const string NotConnected = "NotConnected";

        ////100910 Disturbed
        public const string Disturbed = "Disturbed";

        ////100916 Ready
        public const string Standby = "Standby";

        ////100911 Aborted
        public const string Aborted = "Aborted";

        ////100909 Invalid device
        public const string InvalidDevice = "InvalidDevice";

        ////100902 Connecting
        public const string Connecting = "Connecting";

        ////100914 Connection checking
        public const string Checking = "Checking";

        ////100903 Disconnecting
        public const string Disconnecting = "Disconnecting";
    }

    /// <summary>
    /// Refer to Resource STRING_ID in Device_DtmIddUIResourceString.xml resource taken care
    /// </summary>
    public class DeviceHealthConst
    {
        // 107102 deviceDiagFailureStatus  101540 Failure
        public const string Failure = "Failure";

        // 107165 deviceDiagFunctionStatus  101542 Check function
        public const string Checkfunction = "Check function";

        // 107167 deviceDiagOutOfSpecStatus  101541 Out of specification
        public const string Outofspecification = "Out of specification";

        // 107166 deviceDiagMaintenanceStatus  101543 Maintenance required
        public const string Maintenancerequired = "Maintenance required";

        // 107164 deviceDiagIntermediateStatus  101544 Diagnosis active
        public const string Diagnosisactive = "Diagnosis active";

        ////// 107170 deviceDiagOkStatus  101546 Good
        public const string Good = "Good";
    }
}
