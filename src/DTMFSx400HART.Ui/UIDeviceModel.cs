using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using DTMFSx400HART.Ui.View;
using DTMFSx400HART.Ui.ViewModel;
using uDTM.Common;
using uDTM.Core;
using uDTM.Core2;
using uDTM.DataTypes;
using uDTMBase.Common;
using uFDI.Infrastructure.DeviceAccess;
using uFdiDtm.Common;
using uFdiDtm.Common.Utility;
using uFdiDtm.DataContracts;
using uFdiDtm.DataContracts.ActionManagement;
using uFdiDtm.DataContracts.PackageInstanceManagement;
using uFdiDtm.DeviceUI;

namespace DTMFSx400HART.Ui
{
    /// <summary>
    /// The model behind the ActiveX control. It builds the view the DTM's menu asks for (the device UI host, or the About
    /// view) with its UiDmsHandler, and, as the business object connector handed to the DTM, routes the DTM's answers,
    /// data changes and action requests to the UiDmsHandler and its state notifications to the view.
    /// </summary>
    public class UIDeviceModel : IUDtmBOConnector, IUDtmBOConnector2, IDisposable
    {
        /// <summary>The menu the DTM returns for the About function; any other menu is the serialized list of entry points.</summary>
        public const string AboutMenu = "About";

        private IUDtmUIConnector2 _DtmUIConnector;
        private ILogger _Log;
        private UiDmsHandler _UiDmsHandler;
        private IDeviceUIView _View;

        public UIDeviceModel(IUDtmUIConnector2 dtmUIConnector)
        {
            _DtmUIConnector = dtmUIConnector;
        }

        /// <summary>The device access bridge to the DTM, created with the business object connector.</summary>
        public UiDmsHandler UiDmsHandler
        {
            get { return _UiDmsHandler; }
        }

        public ILogger InitializeLogger()
        {
            if (_Log == null)
            {
                _Log = new Logger(Path.Combine(Path.GetTempPath(), "DTMFSx400HART.Ui.log"));
            }
            return _Log;
        }

        /// <summary>The connector the DTM answers through; its UiDmsHandler exists from here on.</summary>
        public IUDtmBOConnector GetDtmBOConnector()
        {
            if (_UiDmsHandler == null)
            {
                _UiDmsHandler = new UiDmsHandler(_DtmUIConnector, _Log);
            }
            return this;
        }

        /// <summary>
        /// Builds the view on the calling (UI) thread and hands it to viewCallback; the operation is complete when this
        /// returns. Its result tells whether a view was built.
        /// </summary>
        public IAsyncResult BeginLoadDeviceUI(string invokeId, DtmInfo dtmInfo, string menu, Action<object> viewCallback, AsyncCallback callback, object asyncState)
        {
            var operation = new ManualAsyncOperation<bool>((result, cancelToken) => { }, callback, asyncState, _Log);
            try
            {
                GetDtmBOConnector();
                if (menu == AboutMenu)
                {
                    _View = new AboutView(_Log, dtmInfo, _DtmUIConnector);
                }
                else
                {
                    string packageInstanceInfo = _DtmUIConnector.GetPackageInstanceInfo();
                    PackageInfo packageInfo = string.IsNullOrEmpty(packageInstanceInfo) ? null : DataContractSerializer<PackageInfo>.Deserialize(packageInstanceInfo, null);
                    List<EntryPoint> rootMenuList = DataContractSerializer<List<EntryPoint>>.Deserialize(menu, null);
                    _View = new DeviceUiHost(_UiDmsHandler, packageInfo, dtmInfo, rootMenuList, _Log);
                }
                viewCallback(_View);
                operation.SetComplete(_View != null);
            }
            catch (Exception ex)
            {
                _Log.Exception("UIDeviceModel::BeginLoadDeviceUI: Failed to load the device UI " + ex.Message, ex);
                viewCallback(null);
                operation.SetException(ex);
            }
            return operation;
        }

        public bool EndLoadDeviceUI(IAsyncResult asyncResult)
        {
            ManualAsyncOperation<bool> operation = asyncResult as ManualAsyncOperation<bool>;
            if (operation == null)
            {
                return false;
            }
            operation.AsyncWaitHandle.WaitOne();
            return operation.Exception == null && operation.Result;
        }

        /// <summary>Shows a message box through the frame.</summary>
        public MessageBoxResult ShowMessageBox(string title, string messageBoxText, MessageBoxImage icon, MessageBoxButton buttons)
        {
            return GetDtmBOConnector() == null ? MessageBoxResult.None : _UiDmsHandler.ShowUserDialog(title, messageBoxText, icon, buttons);
        }

        #region IUDtmBOConnector Members
        public void NotifyCommunicationStatus(string status)
        {
            (_View as DeviceUiHost)?.NotifyCommunicationStatus(status);
        }

        public void NotifyDtmDatasetState(string state)
        {
            (_View as DeviceUiHost)?.NotifyDtmDatasetState(state);
        }

        public void NotifyDatasourceState(string state)
        {
            (_View as DeviceUiHost)?.NotifyDatasourceState(state);
        }

        public void NotifyDeviceStatus(string value)
        {
            (_View as DeviceUiHost)?.NotifyDeviceStatus(value);
        }

        public void NotifyCommunicationProgrss(bool value)
        {
            (_View as DeviceUiHost)?.NotifyCommunicationProgress(value);
        }

        public void OnOnlineStateChanged(bool state)
        {
            _View?.OnOnlineStateChanged(state);
        }
        #endregion IUDtmBOConnector Members

        #region IUDtmBOConnector2 Members
        public void InvokeFdiResponse(FdiResponse response)
        {
            _UiDmsHandler?.InvokeFdiResponse(response);
        }

        public void InvokeDataChangeCallback(SubscriptionId subscriptionId, uDTMList<ChangeNotificationData> values)
        {
            _UiDmsHandler?.InvokeDataChangeCallback(subscriptionId, values);
        }

        public void InvokeActionRequest(BuiltinArgs builtinArgs)
        {
            _UiDmsHandler?.InvokeActionRequest(builtinArgs);
        }

        public void InvokeWarningDialogMessage(WarningMessageDialogData data)
        {
            (_View as DeviceUiHost)?.InvokeWarningDialogMessage(data);
        }
        #endregion IUDtmBOConnector2 Members

        /// <summary>Fails the requests still waiting for the DTM. The view is disposed by the control.</summary>
        public void Dispose()
        {
            if (_UiDmsHandler != null)
            {
                _UiDmsHandler.Dispose();
                _UiDmsHandler = null;
            }
            _View = null;
            _DtmUIConnector = null;
        }
    }
}
