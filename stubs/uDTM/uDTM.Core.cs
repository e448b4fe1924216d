// Stand-in for the maker's DTM core interfaces (uDTM.Core, uDTM.Core2): the DTM's connectors to its UI (called by the UI)
// and the UI's business object connectors (called back by the DTM).
namespace uDTM.Core
{
    using Jigfdt.Fdt100;

    public interface IUDtmUIConnector
    {
        /// <summary>Starts the UI opened for functionCall; returns its menu, hands out the frame container and the operation mode.</summary>
        string OnActiveXInit(string invokeId, string functionCall, IUDtmBOConnector boConnector, ref IFdtContainer fdtContainer, ref int operationMode);

        void OnActiveXRelease(string invokeId);

        /// <summary>The DtmInfo, XML serialized.</summary>
        string GetDtmInfo();

        /// <summary>Shows an FDT user message (XML) through the frame; returns the ResultMessage name of the answer.</summary>
        string ShowUserDialog(string userMessage);
    }

    /// <summary>The UI side that the DTM reports its states to.</summary>
    public interface IUDtmBOConnector
    {
        void NotifyCommunicationStatus(string status);

        void NotifyDtmDatasetState(string state);

        void NotifyDatasourceState(string state);

        void NotifyDeviceStatus(string value);

        void NotifyCommunicationProgrss(bool value);

        void OnOnlineStateChanged(bool state);
    }
}

namespace uDTM.Core2
{
    using System;
    using uDTM.DataTypes;
    using uFDI.Infrastructure.DeviceAccess;
    using uFdiDtm.DataContracts;
    using uFdiDtm.DataContracts.ActionManagement;

    /// <summary>
    /// Device access of the UI through the DTM. Each request carries an invoke id and its arguments as data contract XML;
    /// the DTM answers later through IUDtmBOConnector2.InvokeFdiResponse with the same invoke id.
    /// </summary>
    public interface IUDtmUIConnector2
    {
        void OnActiveXInit(string invokeId, IUDtmBOConnector2 boConnector);

        void OnActiveXRelease2(string invokeId);

        /// <summary>The PackageInfo, data contract XML.</summary>
        string GetPackageInstanceInfo();

        void Browse(string instanceId, string invokeId, string editContextReference, string nodeSpecifier);

        void Read(string instanceId, string invokeId, string editContextReference, string readSpecifiers, bool returnInnerErrorInfo, uint maxAge);

        void Write(string instanceId, string invokeId, string editContextReference, string writeSpecifiers, bool returnInnerErrorInfo);

        void CreateSubscription(string instanceId, string invokeId, string editContextReference, uint requestedUpdateRate);

        void DeleteSubscription(string instanceId, string invokeId, string subscriptionId);

        void Subscribe(string instanceId, string invokeId, string subscriptionId, string monitoredItems, bool returnInnerErrorInfo);

        void Unsubscribe(string instanceId, string invokeId, string subscriptionId, string monitoredItemIds);

        void InitLock(string instanceId, string invokeId, string nodeSpecifier, string context);

        void ExitLock(string instanceId, string invokeId, string nodeSpecifier);

        void InitDirectAccess(string instanceId, string invokeId, string context);

        void ExitDirectAccess(string instanceId, string invokeId, bool invalidateCache);

        void Transfer(string instanceId, string invokeId, string sendData);

        void CreateEditContext(string instanceId, string invokeId, string editContextReference);

        void CloseEditContext(string instanceId, string invokeId, string editContextReference);

        void CommitEditContext(string instanceId, string invokeId, string editContextReference, bool applyChanges);

        void InvokeAction(string invokeId, string instanceId, string editContextReference, Guid invokeActionId, string nodeSpecifier);

        void SendActionResponse(string instanceId, string invokeId, Guid transactionId, string response);

        void GetUipPackageStream(string invokeId, Guid uuid, string packageId, string packagePath);

        void Cancel(string invokeId);
    }

    /// <summary>The UI side that the DTM answers requests and reports data changes and action requests to.</summary>
    public interface IUDtmBOConnector2
    {
        void InvokeFdiResponse(FdiResponse response);

        void InvokeDataChangeCallback(SubscriptionId subscriptionId, uDTMList<ChangeNotificationData> values);

        void InvokeActionRequest(BuiltinArgs builtinArgs);

        void InvokeWarningDialogMessage(WarningMessageDialogData data);
    }
}
