// Stand-in for the maker's FDI DTM device UI model (uFdiDtm.DeviceUI.Model): edit contexts of the entry points, whose changes
// are kept by the DTM until they are committed (Apply) or reverted.
namespace uFdiDtm.DeviceUI.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using uDTM.Common;
    using uDTM.DataTypes;
    using uFDI.Infrastructure.DeviceAccess;
    using uFdiDtm.Common.Utility;
    using uFdiDtm.DeviceUI.DeviceAccessManagement;
    using uFdiDtm.DeviceUI.ViewModel;

    public delegate void ActiveEditContextChangedEventHandler(EditContext oldContext, EditContext newContext);

    public delegate void EditContextChangedEventHandler();

    /// <summary>An edit context opened by the DTM on the online or offline parameters: writes stay in it until committed or reverted.</summary>
    public class EditContext
    {
        public EditContext(DeviceUiHostViewModelBase deviceUiHostViewModel, DeviceAccess deviceAccess, EditContextReference reference)
        {
            this.DeviceUiHostViewModel = deviceUiHostViewModel;
            this.DeviceAccess = deviceAccess;
            this.Reference = reference;
        }

        public event EditContextChangedEventHandler Changed;

        public DeviceUiHostViewModelBase DeviceUiHostViewModel { get; private set; }

        public DeviceAccess DeviceAccess { get; private set; }

        public EditContextReference Reference { get; private set; }

        public bool HasChanges { get; private set; }

        private IUiDmsHandler Handler
        {
            get { return this.DeviceAccess.UiDmsHandler; }
        }

        public IAsyncResult BeginRead(uDTMList<ReadSpecifier> specifiers, AsyncCallback callback, object asyncState)
        {
            return this.Handler.BeginRead(this.DeviceAccess.InstanceId, this.Reference, specifiers, false, 0, callback, asyncState);
        }

        public uDTMList<ReadResult> EndRead(IAsyncResult asyncResult)
        {
            return this.Handler.EndRead(asyncResult);
        }

        public IAsyncResult BeginWrite(uDTMList<WriteSpecifier> specifiers, AsyncCallback callback, object asyncState)
        {
            return this.Handler.BeginWrite(this.DeviceAccess.InstanceId, this.Reference, specifiers, false, callback, asyncState);
        }

        public uDTMList<WriteResult> EndWrite(IAsyncResult asyncResult)
        {
            uDTMList<WriteResult> results = this.Handler.EndWrite(asyncResult);
            if (results != null && results.Any(r => r.Succeeded))
            {
                this.SetHasChanges(true);
            }

            return results;
        }

        /// <summary>Sends the context's changes to the device (or dataset).</summary>
        public IAsyncResult BeginCommit(AsyncCallback callback, object asyncState)
        {
            return this.Handler.BeginCommitEditContext(this.DeviceAccess.InstanceId, this.Reference, true, callback, asyncState);
        }

        /// <summary>Ends the commit; throws its failure, in which case the changes stay.</summary>
        public CommitResult EndCommit(IAsyncResult asyncResult)
        {
            CommitResult result = this.Handler.EndCommitEditContext(asyncResult);
            this.SetHasChanges(result == null || !result.Succeeded);
            return result;
        }

        /// <summary>Drops the context's changes.</summary>
        public IAsyncResult BeginRevert(AsyncCallback callback, object asyncState)
        {
            return this.Handler.BeginCommitEditContext(this.DeviceAccess.InstanceId, this.Reference, false, callback, asyncState);
        }

        public void EndRevert(IAsyncResult asyncResult)
        {
            CommitResult result = this.Handler.EndCommitEditContext(asyncResult);
            this.SetHasChanges(result == null || !result.Succeeded);
        }

        private void SetHasChanges(bool hasChanges)
        {
            this.HasChanges = hasChanges;
            EditContextChangedEventHandler changed = this.Changed;
            if (changed != null)
            {
                changed();
            }
        }
    }

    /// <summary>Keeps one edit context per entry point and the active one (the page shown).</summary>
    public class EditContextManager
    {
        private readonly DeviceUiHostViewModelBase _ViewModel;
        private readonly DeviceAccess _OnlineAccess;
        private readonly DeviceAccess _OfflineAccess;
        private readonly ILogger _Log;
        private readonly Dictionary<string, EditContext> _EntryPointEditContexts = new Dictionary<string, EditContext>();

        public EditContextManager(DeviceUiHostViewModelBase viewModel, DeviceAccess onlineAccess, DeviceAccess offlineAccess, ILogger log)
        {
            this._ViewModel = viewModel;
            this._OnlineAccess = onlineAccess;
            this._OfflineAccess = offlineAccess;
            this._Log = log;
        }

        public event ActiveEditContextChangedEventHandler ActiveEditContextChanged;

        public EditContext ActiveEditContext { get; private set; }

        public bool ContainsEntryPointEditContext(string nodePath)
        {
            lock (this._EntryPointEditContexts)
            {
                return this._EntryPointEditContexts.ContainsKey(nodePath);
            }
        }

        public EditContext GetEntryPointEditContext(string nodePath)
        {
            lock (this._EntryPointEditContexts)
            {
                EditContext editContext;
                return this._EntryPointEditContexts.TryGetValue(nodePath, out editContext) ? editContext : null;
            }
        }

        public void SelectActiveEditContext(EditContext editContext)
        {
            EditContext oldContext = this.ActiveEditContext;
            if (oldContext == editContext)
            {
                return;
            }

            this.ActiveEditContext = editContext;
            ActiveEditContextChangedEventHandler handler = this.ActiveEditContextChanged;
            if (handler != null)
            {
                handler(oldContext, editContext);
            }
        }

        /// <summary>Asks the DTM for an edit context on the node's parameter set and keeps it for the node's entry point.</summary>
        public IAsyncResult BeginCreateEntryPointEditContext(NodeSpecifier node, AsyncCallback callback)
        {
            DeviceAccess access = node.UseOnline ? this._OnlineAccess : this._OfflineAccess;
            ManualAsyncOperation<EditContext> operation = null;
            operation = new ManualAsyncOperation<EditContext>((result, cancelToken) =>
            {
                access.UiDmsHandler.BeginCreateEditContext(access.InstanceId, access.EditContextReference, asyncResult =>
                {
                    try
                    {
                        EditContext editContext = new EditContext(this._ViewModel, access, access.UiDmsHandler.EndCreateEditContext(asyncResult));
                        lock (this._EntryPointEditContexts)
                        {
                            this._EntryPointEditContexts[node.NodePath] = editContext;
                        }

                        operation.SetComplete(editContext);
                    }
                    catch (Exception ex)
                    {
                        operation.SetException(ex);
                    }
                }, null);
            }, callback, node, this._Log);
            operation.Execute();
            return operation;
        }

        public EditContext EndCreateEntryPointEditContext(IAsyncResult asyncResult)
        {
            ManualAsyncOperation<EditContext> operation = (ManualAsyncOperation<EditContext>)asyncResult;
            operation.AsyncWaitHandle.WaitOne();
            return operation.Result;
        }

        /// <summary>Forgets the edit context and asks the DTM to close it (dropping its changes).</summary>
        public IAsyncResult BeginCloseEditContext(EditContext editContext, AsyncCallback callback, object asyncState)
        {
            lock (this._EntryPointEditContexts)
            {
                foreach (var entry in this._EntryPointEditContexts.Where(e => e.Value == editContext).ToList())
                {
                    this._EntryPointEditContexts.Remove(entry.Key);
                }
            }

            if (this.ActiveEditContext == editContext)
            {
                this.SelectActiveEditContext(null);
            }

            return editContext.DeviceAccess.UiDmsHandler.BeginCloseEditContext(editContext.DeviceAccess.InstanceId, editContext.Reference, callback, asyncState);
        }

        public void EndCloseEditContext(IAsyncResult asyncResult)
        {
            if (asyncResult != null)
            {
                this._ViewModel.UiDmsHandler.EndCloseEditContext(asyncResult);
            }
        }

        public void CloseAllEditContexts()
        {
            List<EditContext> editContexts;
            lock (this._EntryPointEditContexts)
            {
                editContexts = this._EntryPointEditContexts.Values.Distinct().ToList();
            }

            foreach (EditContext editContext in editContexts)
            {
                this.EndCloseEditContext(this.BeginCloseEditContext(editContext, null, null));
            }
        }
    }
}

namespace uFdiDtm.DeviceUI.DeviceAccessManagement
{
    using uDTM.Common;
    using uFDI.Infrastructure.DeviceAccess;
    using uFDI.Infrastructure.Frame;
    using uFdiDtm.DeviceUI.ViewModel;

    /// <summary>Access to one parameter set (online or offline) of a package instance, through the view model's UiDmsHandler.</summary>
    public class DeviceAccess
    {
        private readonly DeviceUiHostViewModelBase _ViewModel;

        public DeviceAccess(DeviceUiHostViewModelBase viewModel, string instanceId, EditContextReference editContextReference, ILogger log)
        {
            this._ViewModel = viewModel;
            this.InstanceId = instanceId;
            this.EditContextReference = editContextReference;
        }

        public string InstanceId { get; private set; }

        public EditContextReference EditContextReference { get; private set; }

        public IUiDmsHandler UiDmsHandler
        {
            get { return this._ViewModel.UiDmsHandler; }
        }
    }

    /// <summary>Trace sink of the UID renderer, writing to the log.</summary>
    public class TraceErrorLog
    {
        private readonly ILogger _Log;

        public TraceErrorLog(ILogger log)
        {
            this._Log = log;
        }

        public void Trace(TraceEventTypes type, string message)
        {
            if (this._Log == null)
            {
                return;
            }

            if (type == TraceEventTypes.Error)
            {
                this._Log.Error(message);
            }
            else
            {
                this._Log.Info(message);
            }
        }
    }
}
