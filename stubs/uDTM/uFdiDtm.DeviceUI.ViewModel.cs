// Stand-in for the maker's FDI DTM device UI view models (uFdiDtm.DeviceUI.ViewModel): the base of the device UI host's
// view model, its menu items and identification header.
namespace uFdiDtm.DeviceUI.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using Fdi.Ui.View;
    using uDTM.Common;
    using uFDI.Infrastructure.DeviceAccess;
    using uFdiDtm.Common;
    using uFdiDtm.DataContracts.PackageInstanceManagement;
    using uFdiDtm.DeviceUI.Model;

    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>Enumerations the device UI view models share.</summary>
        public static class Enum
        {
            /// <summary>NE 107 device health as the DTM reports it.</summary>
            public enum deviceHealthStatus
            {
                deviceDiagOkStatus = 0,
                deviceDiagFailureStatus = 1,
                deviceDiagFunctionStatus = 2,
                deviceDiagOutOfSpecStatus = 3,
                deviceDiagMaintenanceStatus = 4,
                deviceDiagIntermediateStatus = 5
            }
        }
    }

    /// <summary>An entry of the navigation list: an entry point of the device UI and the page rendered for it.</summary>
    public class DeviceUiHostContent : ViewModelBase
    {
        private object _TreeViewItemList;

        public string NodePath { get; set; }

        public string Label { get; set; }

        public UidView UidView { get; set; }

        /// <summary>The menu tree of the rendered page.</summary>
        public object TreeViewItemList
        {
            get { return this._TreeViewItemList; }
            set
            {
                this._TreeViewItemList = value;
                this.OnPropertyChanged("TreeViewItemList");
            }
        }
    }

    public class DeviceIdentificationHeaderViewModel : ViewModelBase
    {
        public string DeviceName { get; set; }

        public string Description { get; set; }

        public string Vendor { get; set; }

        public string Version { get; set; }

        public LicenseType LicenseType { get; set; }

        public string DeviceIcon { get; set; }

        public string ManufactureIcon { get; set; }
    }

    /// <summary>Base of the device UI host's view model: the navigation list, the selected page and the shared state of the host.</summary>
    public class DeviceUiHostViewModelBase : ViewModelBase, IDisposable
    {
        protected IUiDmsHandler _UiDmsHandler;
        protected PackageInfo _PackageInfo;
        protected Dispatcher _Dispatcher;
        protected ILogger _Log;
        protected EditContextManager _EditContextManager;
        protected string _PackagePath;
        private UidView _SelectedUidView;
        private bool _IsShowProgressView;

        public DeviceUiHostViewModelBase(IUiDmsHandler uiDmsHandler, PackageInfo packageInfo, Dispatcher dispatcher, List<EntryPoint> rootMenuList, ILogger log)
        {
            this._UiDmsHandler = uiDmsHandler;
            this._PackageInfo = packageInfo;
            this._Dispatcher = dispatcher;
            this._Log = log;
            this.NetworkList = new ObservableCollection<DeviceUiHostContent>((rootMenuList ?? new List<EntryPoint>()).Select(e => new DeviceUiHostContent { NodePath = e.NodePath, Label = e.Label }));
        }

        public IUiDmsHandler UiDmsHandler
        {
            get { return this._UiDmsHandler; }
        }

        public PackageInfo PackageInfo
        {
            get { return this._PackageInfo; }
        }

        public EditContextManager EditContextManager
        {
            get { return this._EditContextManager; }
        }

        public ObservableCollection<DeviceUiHostContent> NetworkList { get; private set; }

        public UidView SelectedUidView
        {
            get { return this._SelectedUidView; }
            set
            {
                this._SelectedUidView = value;
                this.OnPropertyChanged("SelectedUidView");
            }
        }

        public bool IsShowProgressView
        {
            get { return this._IsShowProgressView; }
            set
            {
                this._IsShowProgressView = value;
                this.OnPropertyChanged("IsShowProgressView");
            }
        }

        /// <summary>True while an action (method) of the device runs.</summary>
        public bool IsActionInProgress { get; set; }

        /// <summary>The popup and method overlays; the stand-in's pages open none.</summary>
        public Visibility OvelayVisibility
        {
            get { return Visibility.Collapsed; }
        }

        public Visibility MethodOvelayVisibility
        {
            get { return Visibility.Collapsed; }
        }

        public virtual bool Initialize(int languageID)
        {
            return true;
        }

        public virtual MessageBoxResult ShowMessageBox(string title, string messageBoxText, MessageBoxImage icon, MessageBoxButton buttons)
        {
            return MessageBox.Show(messageBoxText, title, buttons, icon);
        }

        public void InvokeWarningDialogMessage(WarningMessageDialogData data)
        {
            this.ShowMessageBox(data.Header, data.Message, MessageBoxImage.Warning, MessageBoxButton.OK);
        }

        /// <summary>Runs the action on the dispatcher's thread and waits for it.</summary>
        public void PerformActionOnUiThread(Action action)
        {
            if (this._Dispatcher == null || this._Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                this._Dispatcher.Invoke(action);
            }
        }

        /// <summary>Online unless the node lies in an offline menu (e.g. offline_root_menu).</summary>
        public bool IsOnlineNodePath(string nodePath)
        {
            return nodePath == null || nodePath.IndexOf("offline", StringComparison.OrdinalIgnoreCase) < 0;
        }

        /// <summary>Closes the edit contexts of all entry points.</summary>
        public void CloseAllEntryPoints()
        {
            if (this._EditContextManager != null)
            {
                this._EditContextManager.CloseAllEditContexts();
            }
        }

        public void Dispose()
        {
            this.OnDispose(true);
        }

        protected virtual void OnDispose(bool isDisposable)
        {
            if (isDisposable)
            {
                this._EditContextManager = null;
                this._UiDmsHandler = null;
            }
        }
    }
}
