using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using Jigfdt.Fdt100;
using uDTM.Common;
using uDTM.Core;
using uDTM.Core2;
using uDTM.DataTypes;
using uDTMBase.Common;
using uFdiDtm.DeviceUI;

namespace DTMFSx400HART.Ui
{
    /// <summary>
    /// This implementation of the Activex control acts as the container for the UI Device
    /// for the associated DTM Driver
    /// 
    /// According to FDT 1.2.1  Activex Control should have both 
    /// a) Property (View or UI) and 
    /// b) Method Interface (for interaction with the container).
    /// 
    /// Whereas Property Interface is implemented by the DeviceUIView 
    /// this Activex control implements the Method interface IDtmActiveXControl which is used by the Frame container
    /// to interact with the UI View (Init, PrepareToRelease etc). 
    /// </summary>
    [ComVisible(true),
        ClassInterfaceAttribute(ClassInterfaceType.None),
      Guid("47f58eca-77d4-4313-975c-dbb4416b7384"),
      ProgId("DRAVEVIO-DTMFSx400HAR.UI.V10")]
    public class uFdiDtmActivexControl : UserControl, IDtmActiveXControl
    {
        #region Variables
        /// <summary>
        /// UI View
        /// </summary>
        protected IDeviceUIView _View;

        /// <summary>
        /// The invoke identifier associated with this instance of Activex control 
        /// as per the standard, during the Init (only first time during ActiveX control restart), 
        /// the container would send an Invoke Identifier
        /// which should be used by the DTM for all the communication back and forth.
        /// 
        /// </summary>
        private string _InvokeID;

        private IUDtmUIConnector _DtmUIConnector;
        private IUDtmUIConnector2 _DtmUIConnector2;

        /// <summary>
        /// The logger instance
        /// </summary>
        private ILogger _Log;

        /// <summary>
        /// The dtm information provided by the plugin
        /// </summary>
        private DtmInfo _DtmInfo;

        /// <summary>
        /// The FDT frame container
        /// </summary>
        private IFdtContainer _FdtContainer;

        private UIDeviceModel _UIDeviceModel;

        private OperationMode _OperationMode;

        /// <summary>
        /// The xml that is received during Init and passed on to OnActiveXInit
        /// </summary>
        private string _FunctionCall;

        /// <summary>
        /// An instance of the plugin dtm. It is the source of all the data and bridge for the final device
        /// </summary>
        private IDtm _Dtm;

        /// <summary>
        /// true if the Close button has been pressed on the activex control
        /// </summary>
        private bool _IsDtmCloseCalled = false;
        #endregion Variables

        #region UI elementss
        /// <summary>
        /// Creating a Host UI for WPF UI
        /// </summary>
        private System.Windows.Forms.Panel _Panel;
        private DtmUIElementHost _ElementHost;
        #endregion UI elementss

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public uFdiDtmActivexControl()
            : base()
        {
            // This creates _Panel and _ElementHost, which Init relies on for invoking and hosting.
            InitializeComponent();   //Initializing.Net UI related components
        }


        #endregion Constructors

        #region IDtmActiveXControl Members
        /// <summary>
        /// According to FDT , this should be the first function to be called by the container after the plugin
        /// is loaded. This function represents the initialization of the Activex control.
        /// </summary>
        /// <returns>true if init is success</returns>
        public bool Init(string invokeId, string functionCall, IDtm dtm)
        {
            // These as casts leave the fields null when dtm lacks the interface. UIDeviceModel
            // then receives that null.
            _DtmUIConnector = dtm as IUDtmUIConnector;
            _DtmUIConnector2 = dtm as IUDtmUIConnector2;
            _FunctionCall = functionCall;
            _InvokeID = invokeId;
            _Dtm = dtm;
            _UIDeviceModel = new UIDeviceModel(_DtmUIConnector2);

            // With a handle and a call from another thread, the load is only posted, so Init
            // returns before the view exists. On the owning thread it runs synchronously. Without a
            // handle there is nothing to invoke on yet: the handle is created first, on the calling
            // thread, which then owns the panel.
            if (_Panel.IsHandleCreated)
            {
                if (_Panel.InvokeRequired)
                {
                    _Panel.BeginInvoke(new InvokeDelegate(InvokeActiveX));
                }
                else
                {
                    _Panel.Invoke(new InvokeDelegate(InvokeActiveX));
                }

            }
            else
            {
                IntPtr handle = _Panel.Handle;
                _Panel.Invoke(new InvokeDelegate(InvokeActiveX));
            }
            // Failures inside InvokeActiveX are only logged and are not reflected in this result.
            return true;
        }

        /// <summary>
        /// Invoke
        /// </summary>
        private void InvokeActiveX()
        {
            _Log = _UIDeviceModel.InitializeLogger();
            if (_Log != null) _Log.Info("uDTM:loaded...");

            if (_Dtm == null)
            {
                _Log.Error("uFdiDtmActivexControl::Init: IDtm is null");
                return;
            }

            if (!(_Dtm is IUDtmUIConnector))
            {
                _Log.Error("uFdiDtmActivexControl::Init: IDtm is not type of IUDtmUIConnector");
                return;
            }

            IUDtmBOConnector boConnector = _UIDeviceModel.GetDtmBOConnector();
            int mode = (int)OperationMode.Unknown;
            //Invoking the OnActiveXInit of the DTM portion
            string menu = _DtmUIConnector.OnActiveXInit(_InvokeID, _FunctionCall, boConnector, ref _FdtContainer, ref mode);
            // A null or empty menu ends initialisation here, and no view is loaded.
            if (String.IsNullOrEmpty(menu))
            {
                _Log.Error("uFdiDtmActivexControl::Init:Menu not available");
                return;
            }

            IUDtmBOConnector2 boConnector2 = boConnector as IUDtmBOConnector2;
            // The mode set by OnActiveXInit is converted through its decimal string. Enum.Parse
            // accepts numeric strings, so 42 becomes (OperationMode)42 even when no member has
            // that value. If the DTM leaves mode alone, it stays Unknown.
            _OperationMode = (OperationMode)(Enum.Parse(typeof(OperationMode), mode.ToString()));

            //Get the DTM information, used by the UI as well.
            string dtmInformation = _DtmUIConnector.GetDtmInfo();
            if (dtmInformation == null)
            {
                _Log.Error("uFdiDtmActivexControl::Init:DtmInfo is null");
                return;
            }
            // The DTM returns its information as a serialized string. Name from this object is
            // later used as the message box title.
            _DtmInfo = Serializer<DtmInfo>.Deserialize(dtmInformation);

            IAsyncResult result = _UIDeviceModel.BeginLoadDeviceUI(_InvokeID, _DtmInfo, menu, delegate(object view)
            {
                if (view == null)
                {
                    _Log.Error("uFdiDtmActivexControl::Init: view is null");
                    return;
                }

                // The second connector receives its init call only once a view exists.
                if (_DtmUIConnector2 != null) _DtmUIConnector2.OnActiveXInit(_InvokeID, boConnector2);
                _View = view as IDeviceUIView;

                try
                {
                    // The hosting runs later on the element host's thread. It checks _ElementHost
                    // for null because Dispose may have cleared it before the queued action runs.
                    _ElementHost.BeginInvoke(new Action(() =>
                    {
                        if (_ElementHost != null)
                        {
                            _ElementHost.Child = (_View as FrameworkElement);
                            _View.Close += new CloseEventDelegate(OnClose);
                        }
                    }));
                }
                catch (Exception ex)
                {
                    _Log.Error("uFdiDtmActivexControl::InvokeActiveX:" + ex.ToString());
                }

            }, new AsyncCallback((callback) => { }), null);

            // This blocks until loading finishes, so EndLoadDeviceUI is only called with a
            // completed result. The view callback does not wait on the element host. It queues the
            // hosting work with BeginInvoke instead.
            result.AsyncWaitHandle.WaitOne();

            if (!_UIDeviceModel.EndLoadDeviceUI(result))
            {
                _Log.Error("uFdiDtmActivexControl::InvokeActiveX:Failed to load an Device UI, EndLoaddeviceUI return result false");
            }
        }

        /// <summary>
        /// This is the cleanup method which is expected to be called before the
        /// Activex control gets destroyed / released.
        /// </summary>
        /// <returns>true if cleanup is success</returns>
        public bool PrepareToRelease()
        {
            bool retVal = true;

            // In this host process the frame may release the control only after the control's own
            // close button has gone through OnClose. Otherwise the user is told to use that button
            // and false is returned, which keeps the control alive.
            if (GetProcessName().Equals("afwworkplaceapplication"))
            {
                if (_IsDtmCloseCalled)
                {
                    _DtmUIConnector?.OnActiveXRelease(_InvokeID);
                    _DtmUIConnector2?.OnActiveXRelease2(_InvokeID);
                    return retVal;
                }
                else
                {
                    if (_UIDeviceModel != null)
                    {
                        _UIDeviceModel.ShowMessageBox(_DtmInfo.Name, "Please close the DTM via the DTM close button", 
                            System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxButton.OK);
                    }
                    return false;
                }
            }
            //check if one or more transactions are in progress
            if (_ElementHost != null && _ElementHost.Child != null)
            {
                IDeviceUIView view = _ElementHost.Child as IDeviceUIView;
                if (view != null)
                {
                    retVal = view.PrepareToRelease();
                    if (!retVal)
                        return retVal;
                }
            }

            if (retVal == true)
            {
                //Sending the message to the DTM Driver saying this activex control is releasing
                //(to each connector interface the DTM implements)
                _DtmUIConnector?.OnActiveXRelease(_InvokeID);
                _DtmUIConnector2?.OnActiveXRelease2(_InvokeID);
            }
            return retVal;
        }

        protected override void Dispose(bool disposing)
        {
            // All teardown, including base.Dispose, is queued to the view's WPF dispatcher. It
            // therefore runs on the thread that owns the view, after this method returns.
            if (_View != null && _View is System.Windows.FrameworkElement)
            {
                (_View as System.Windows.FrameworkElement).Dispatcher.BeginInvoke(new Action(() =>
                {
                    base.Dispose(disposing);

                    if (disposing)
                    {
                        if (_ElementHost != null)
                        {
                            _ElementHost.Dispose();
                            _ElementHost = null;
                        }

                        if (_View != null)
                        {
                            _View.Dispose();
                            _View = null;
                        }

                        if (_UIDeviceModel != null)
                        {
                            _UIDeviceModel.Dispose();
                            _UIDeviceModel = null;
                        }
                        _Log = null;
                    }
                }));
            }

        }

        private void OnClose()
        {
            // _FdtContainer is filled only by the ref argument of OnActiveXInit. Before that, a
            // close request from the view is logged and ignored.
            if (_FdtContainer == null)
            {
                _Log.Error(string.Format("uFdiDtmActivexControl::OnActivexClose:Frame Container pointer is Null.Unable to release the ActivexControl {0}", _InvokeID));
                return;
            }

            //Check to see if the FDT container is an IFDT activex
            //Should be an IFdtActiveX interface for the FDT1.2.1 (DRAVEVIO Compliance)
            if ((_FdtContainer as IFdtActiveX) == null)
            {
                _Log.Error("uFdiDtmActivexControl::OnActivexClose : IFdtActiveX is NULL. Not able to close the ActiveX control.");
                return;
            }

            if (GetProcessName().Equals("afwworkplaceapplication"))
            {
                if (_ElementHost != null && _ElementHost.Child != null)
                {
                    IDeviceUIView view = _ElementHost.Child as IDeviceUIView;
                    if (view != null)
                    {
                        _Log.Error("uFDIDTMActivexControl::PrepareToRelease:QueueUserWorkItem inside");
                        // If the view refuses, the flag stays false and no close request reaches
                        // the frame.
                        if (!view.PrepareToRelease())
                        {
                            return;
                        }
                    }
                }
                // This is set only after the view has agreed to release. The following
                // PrepareToRelease from this host then calls the release callbacks without asking
                // the view a second time.
                _IsDtmCloseCalled = true;  // Setting dtm close call true for DRAVEVIO workplace application
            }


            //send the UI close request to FDT Container via IFdtActiveX
            if (!(_FdtContainer as IFdtActiveX).CloseActiveXControlRequest(_InvokeID))
            {
                _Log.Error(string.Format("uFdiDtmActivexControl::OnActivexClose: Frame container rejecting CloseActiveXControlRequest for the invoke ID: {0}", _InvokeID));
                return;
            }
        }


        private string GetProcessName()
        {
            // ProcessName excludes the ".exe" extension. Lowercasing lets the lowercase literal
            // comparisons match regardless of case.
            string name = System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToLower();
            _Log.Error("uFdiDtmActivexControl::GetProcessName:Current process name => " + name);
            return name;
        }
        #endregion IDtmActiveXControl Members

        /// <summary>
        /// Initializing the component
        /// </summary>
        private void InitializeComponent()
        {
            this._Panel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // panel
            // 
            this._Panel = new System.Windows.Forms.Panel();
            this._Panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._Panel.Location = new System.Drawing.Point(0, 0);
            this._Panel.Name = "panel";
            this._Panel.TabIndex = 0;
            // 
            // uFdiDtmActivexControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Name = "uFDIDTMActivexControl";

            this._ElementHost = new DtmUIElementHost();
            this._ElementHost.Dock = (DockStyle.Fill);
            this._Panel.Controls.Add(this._ElementHost);
            this.Controls.Add(_Panel);
            this.ResumeLayout(false);
        }
    }
}
