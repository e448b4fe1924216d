// Stand-in for the FDI device UI managers (Fdi.Ui): the device instance UI manager, whose UID renderer is replaced by a plain
// page (one text box per parameter of the menu, written through the page's edit context, and one button per UIP of the menu),
// and the UIP manager, which fetches a UIP's package from the DTM and reports the UIP running (the UIP itself is not run).
namespace Fdi.Ui
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Fdi.Ui.View;
    using Fdi.Ui.View.LayoutViews;
    using Fdi.Ui.ViewModel;
    using uDTM.Common;
    using uDTM.DataTypes;
    using uFDI.Infrastructure.Datatypes;
    using uFDI.Infrastructure.DeviceAccess;
    using uFDI.Infrastructure.Dtm.Ui;
    using uFDI.Infrastructure.Frame;
    using uFdiDtm.Common;
    using uFdiDtm.Common.Utility;
    using uFdiDtm.DeviceUI;
    using uFdiDtm.DeviceUI.DeviceAccessManagement;
    using uFdiDtm.DeviceUI.Model;

    public interface IDeviceInstanceUiManager
    {
        IAsyncResult BeginCreateUidRenderer(EditContext editContext, string nodePath, TraceEventTypes traceLevel, Context context, object parameters, AsyncCallback callback, object asyncState);

        UidView EndCreateUidRenderer(IAsyncResult asyncResult);
    }

    public interface IDeviceInstanceUiManagerClientSite
    {
    }

    public interface IDefaultUipManagerClientSite
    {
    }

    public interface IDeviceWindowFactory
    {
    }

    public enum UipStatus
    {
        Running,
        Terminated
    }

    public interface IUipServiceCallbackProxy
    {
        IAsyncResult BeginShutdown(AsyncCallback callback, object asyncState);

        void EndShutdown(IAsyncResult asyncResult);
    }

    public interface IUipInfo
    {
        event EventHandler StatusChanged;

        event EventHandler UipCrashed;

        Guid InvokeId { get; }

        UipStatus Status { get; }

        IUipServiceCallbackProxy UipServiceCallbackProxy { get; }
    }

    public class UipCreatedEventArgs : EventArgs
    {
        public IUipInfo UipInfo { get; set; }
    }

    public interface IUipManager
    {
        event EventHandler<UipCreatedEventArgs> UipCreated;

        /// <summary>Starts a UIP of the package; started gets it once it runs (UipCreated is raised before).</summary>
        void StartUip(Guid uipId, Action<IUipInfo> started);
    }

    /// <summary>Starts the UIPs of a package instance: fetches the UIP's package from the DTM, then reports the UIP running.</summary>
    public class UipManager : IUipManager
    {
        private readonly IUiDmsHandler _UiDmsHandler;
        private readonly PackageInfo _PackageInfo;
        private readonly string _PackagePath;
        private readonly ILogger _Log;

        public UipManager(IUiDmsHandler uiDmsHandler, PackageInfo packageInfo, string packagePath, ILogger log)
        {
            this._UiDmsHandler = uiDmsHandler;
            this._PackageInfo = packageInfo;
            this._PackagePath = packagePath;
            this._Log = log;
        }

        public event EventHandler<UipCreatedEventArgs> UipCreated;

        public void StartUip(Guid uipId, Action<IUipInfo> started)
        {
            this._UiDmsHandler.BeginGetUipPackageStream(this._PackageInfo.InstanceInfo.InstanceId, uipId, this._PackageInfo.CatalogItem.PackageId, this._PackagePath, asyncResult =>
            {
                try
                {
                    this._UiDmsHandler.EndGetUipPackageStream(asyncResult);
                    var uip = new UipInfo();
                    this.UipCreated?.Invoke(this, new UipCreatedEventArgs { UipInfo = uip });
                    started(uip);
                }
                catch (Exception ex)
                {
                    this._Log.Exception("UipManager: UIP " + uipId + " could not be started", ex);
                }
            }, null);
        }
    }

    /// <summary>A started UIP: it runs until it is shut down, which terminates it (StatusChanged). It never crashes.</summary>
    public class UipInfo : IUipInfo, IUipServiceCallbackProxy
    {
        public UipInfo()
        {
            this.InvokeId = Guid.NewGuid();
            this.Status = UipStatus.Running;
        }

        public event EventHandler StatusChanged;

        public event EventHandler UipCrashed
        {
            add { }
            remove { }
        }

        public Guid InvokeId { get; private set; }

        public UipStatus Status { get; private set; }

        public IUipServiceCallbackProxy UipServiceCallbackProxy
        {
            get { return this; }
        }

        public IAsyncResult BeginShutdown(AsyncCallback callback, object asyncState)
        {
            var operation = new ManualAsyncOperation((result, cancelToken) => { }, callback, asyncState, null);
            this.Status = UipStatus.Terminated;
            this.StatusChanged?.Invoke(this, EventArgs.Empty);
            operation.SetComplete();
            return operation;
        }

        public void EndShutdown(IAsyncResult asyncResult)
        {
        }
    }

    /// <summary>
    /// Renders a menu's page: browses the menu in the edit context, shows each parameter in a text box and writes edits to the
    /// edit context; a UIP of the menu gets a button that starts it through the UIP manager, or shuts it down while it runs.
    /// </summary>
    public class DeviceInstanceUiManager : IDeviceInstanceUiManager
    {
        private readonly TraceErrorLog _Trace;
        private readonly IUipManager _UipManager;
        private readonly ILogger _Log;

        public DeviceInstanceUiManager(TraceErrorLog trace, IUipManager uipManager, ILogger log)
        {
            this._Trace = trace;
            this._UipManager = uipManager;
            this._Log = log;
        }

        /// <summary>Call on the UI thread: the page is built there and the callback runs before this returns.</summary>
        public IAsyncResult BeginCreateUidRenderer(EditContext editContext, string nodePath, TraceEventTypes traceLevel, Context context, object parameters, AsyncCallback callback, object asyncState)
        {
            var operation = new ManualAsyncOperation<UidView>((result, cancelToken) => { }, callback, asyncState, this._Log);
            try
            {
                IUiDmsHandler handler = editContext.DeviceAccess.UiDmsHandler;
                string instanceId = editContext.DeviceAccess.InstanceId;
                uDTMList<BrowseResult> nodes = handler.EndBrowse(handler.BeginBrowse(instanceId, editContext.Reference, new NodeSpecifier(nodePath, context == Context.Online), null, null));
                var page = new StackPanel();
                var specifiers = new uDTMList<ReadSpecifier>();
                specifiers.AddRange(nodes.Where(n => n.UipId == Guid.Empty).Select(n => new ReadSpecifier { NodePath = n.NodePath }));
                uDTMList<ReadResult> values = editContext.EndRead(editContext.BeginRead(specifiers, null, null));
                foreach (BrowseResult node in nodes.Where(n => n.UipId != Guid.Empty))
                {
                    page.Children.Add(this.UipButton(node));
                }

                foreach (BrowseResult node in nodes.Where(n => n.UipId == Guid.Empty))
                {
                    ReadResult value = values.FirstOrDefault(v => v.NodePath == node.NodePath);
                    var box = new TextBox { Text = value == null || value.Value == null ? string.Empty : Convert.ToString(value.Value.Value), Tag = node.NodePath };
                    box.LostFocus += (sender, e) => this.Write(editContext, box);
                    page.Children.Add(new Label { Content = node.Label });
                    page.Children.Add(box);
                }

                editContext.Changed += () => this.Refresh(editContext, page);
                var menuTree = new RootMenuView();
                menuTree.Items.Add(new TreeViewItem { Header = nodePath, DataContext = new RootMenuViewModel(nodePath, MenuItemKind.RootMenu) });
                operation.SetComplete(new UidView { View = page, MenuTreeView = menuTree });
            }
            catch (Exception ex)
            {
                this._Trace.Trace(TraceEventTypes.Error, "DeviceInstanceUiManager: rendering " + nodePath + " failed: " + ex.Message);
                operation.SetException(ex);
            }

            return operation;
        }

        public UidView EndCreateUidRenderer(IAsyncResult asyncResult)
        {
            return ((ManualAsyncOperation<UidView>)asyncResult).Result;
        }

        private Button UipButton(BrowseResult node)
        {
            IUipInfo running = null;
            var button = new Button { Content = node.Label, HorizontalAlignment = HorizontalAlignment.Left };
            button.Click += (sender, e) =>
            {
                if (running != null && running.Status == UipStatus.Running)
                {
                    running.UipServiceCallbackProxy.EndShutdown(running.UipServiceCallbackProxy.BeginShutdown(null, null));
                }
                else
                {
                    this._UipManager.StartUip(node.UipId, uip => running = uip);
                }
            };
            return button;
        }

        private void Write(EditContext editContext, TextBox box)
        {
            var specifiers = new uDTMList<WriteSpecifier> { new WriteSpecifier { NodePath = (string)box.Tag, Value = new DataValue(box.Text) } };
            editContext.BeginWrite(specifiers, asyncResult => editContext.EndWrite(asyncResult), null);
        }

        /// <summary>After Apply or Revert the page shows the values now held.</summary>
        private void Refresh(EditContext editContext, StackPanel page)
        {
            if (editContext.HasChanges)
            {
                return;
            }

            page.Dispatcher.BeginInvoke(new Action(() =>
            {
                var boxes = page.Children.OfType<TextBox>().ToList();
                var specifiers = new uDTMList<ReadSpecifier>();
                specifiers.AddRange(boxes.Select(b => new ReadSpecifier { NodePath = (string)b.Tag }));
                editContext.BeginRead(specifiers, asyncResult =>
                {
                    uDTMList<ReadResult> values = editContext.EndRead(asyncResult);
                    page.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        foreach (TextBox box in boxes)
                        {
                            ReadResult value = values.FirstOrDefault(v => v.NodePath == (string)box.Tag);
                            box.Text = value == null || value.Value == null ? string.Empty : Convert.ToString(value.Value.Value);
                        }
                    }));
                }, null);
            }));
        }
    }
}
