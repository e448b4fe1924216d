// Stand-in for the maker's FDI DTM device UI contracts (uFdiDtm.DeviceUI): the view contract, the device access handler
// contract and the WinForms host of the WPF view.
namespace uFdiDtm.DeviceUI
{
    using System;
    using System.Windows;
    using System.Windows.Forms.Integration;
    using uDTM.DataTypes;
    using uFDI.Infrastructure.Datatypes;
    using uFDI.Infrastructure.DeviceAccess;
    using uFdiDtm.DataContracts.ActionManagement;
    using uFdiDtm.DataContracts.Catalog;

    public delegate void CloseEventDelegate();

    public delegate void DataChangeCallback(SubscriptionId subscriptionId, uDTMList<ChangeNotificationData> values);

    public delegate void HandleActionRequest(object sender, BuiltinArgs builtinArgs);

    /// <summary>A view the ActiveX control hosts.</summary>
    public interface IDeviceUIView : IDisposable
    {
        event CloseEventDelegate Close;

        bool Initialize();

        void OnOnlineStateChanged(bool state);

        void Refresh();

        bool PrepareToRelease();
    }

    /// <summary>Device access of the device UI, carried to the DTM.</summary>
    public interface IUiDmsHandler
    {
        event DataChangeCallback DataChangeCallback;

        event HandleActionRequest HandleActionRequest;

        void Cancel(string instanceId, IAsyncResult asyncResult);

        IAsyncResult BeginBrowse(string instanceId, EditContextReference editContextReference, NodeSpecifier nodeToBrowse, AsyncCallback asyncCallback, object asyncState);

        uDTMList<BrowseResult> EndBrowse(IAsyncResult asyncResult);

        IAsyncResult BeginCreateSubscription(string instanceId, EditContextReference editContextReference, uint requestedUpdateRate, AsyncCallback asyncCallback, object asyncState);

        SubscriptionData EndCreateSubscription(IAsyncResult asyncResult);

        IAsyncResult BeginDeleteSubscription(string instanceId, SubscriptionId subscriptionId, AsyncCallback asyncCallback, object asyncState);

        void EndDeleteSubscription(IAsyncResult asyncResult);

        IAsyncResult BeginSubscribe(string instanceId, SubscriptionId subscriptionId, uDTMList<MonitoredItemSpecifier> monitoredItemsToAdd, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState);

        uDTMList<SubscribeResult> EndSubscribe(IAsyncResult asyncResult);

        IAsyncResult BeginUnsubscribe(string instanceId, SubscriptionId subscriptionId, uDTMList<MonitoredItemId> monitoredItemIds, AsyncCallback callback, object asyncState);

        uDTMList<UnsubscribeResult> EndUnsubscribe(IAsyncResult asyncResult);

        IAsyncResult BeginRead(string instanceId, EditContextReference editContextReference, uDTMList<ReadSpecifier> attributesToRead, bool returnInnerErrorInfo, uint maxAge, AsyncCallback callback, object asyncState);

        uDTMList<ReadResult> EndRead(IAsyncResult asyncResult);

        IAsyncResult BeginWrite(string instanceId, EditContextReference editContextReference, uDTMList<WriteSpecifier> variablesToWrite, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState);

        uDTMList<WriteResult> EndWrite(IAsyncResult asyncResult);

        IAsyncResult BeginInitLock(string instanceId, NodeSpecifier node, string context, AsyncCallback callback, object asyncState);

        void EndInitLock(IAsyncResult asyncResult);

        IAsyncResult BeginExitLock(string instanceId, NodeSpecifier node, AsyncCallback callback, object asyncState);

        void EndExitLock(IAsyncResult asyncResult);

        IAsyncResult BeginInitDirectAccess(string instanceId, string context, AsyncCallback callback, object asyncState);

        void EndInitDirectAccess(IAsyncResult asyncResult);

        IAsyncResult BeginExitDirectAccess(string instanceId, bool invalidateCache, AsyncCallback callback, object asyncState);

        void EndExitDirectAccess(IAsyncResult asyncResult);

        IAsyncResult BeginTransfer(string instanceId, string sendData, AsyncCallback callback, object asyncState);

        string EndTransfer(IAsyncResult asyncResult);

        IAsyncResult BeginCreateEditContext(string instanceId, EditContextReference editContextReference, AsyncCallback asyncCallback, object asyncState);

        EditContextReference EndCreateEditContext(IAsyncResult asyncResult);

        IAsyncResult BeginCloseEditContext(string instanceId, EditContextReference editContextReference, AsyncCallback asyncCallback, object asyncState);

        void EndCloseEditContext(IAsyncResult asyncResult);

        IAsyncResult BeginCommitEditContext(string instanceId, EditContextReference editContextReference, bool applyChanges, AsyncCallback asyncCallback, object asyncState);

        CommitResult EndCommitEditContext(IAsyncResult asyncResult);

        IAsyncResult BeginInvokeAction(string instanceId, EditContextReference editContextReference, Guid invokeActionId, NodeSpecifier node, AsyncCallback asyncCallback, object asyncState);

        DataValue EndInvokeAction(IAsyncResult asyncResult);

        IAsyncResult BeginSendActionResponse(string instanceId, Guid transactionId, ActionResponseInfo response, AsyncCallback asyncCallback, object asyncState);

        void EndSendActionResponse(IAsyncResult asyncResult);

        IAsyncResult BeginGetUipPackageStream(string instanceId, Guid uuid, string packageId, string packagePath, AsyncCallback asyncCallback, object asyncState);

        UipDownloadResult EndGetUipPackageStream(IAsyncResult asyncResult);

        /// <summary>Shows a message box through the frame.</summary>
        MessageBoxResult ShowUserDialog(string title, string messageBoxText, MessageBoxImage icon, MessageBoxButton buttons);
    }

    /// <summary>The WinForms element host that carries the WPF view inside the ActiveX control.</summary>
    public class DtmUIElementHost : ElementHost
    {
    }
}
