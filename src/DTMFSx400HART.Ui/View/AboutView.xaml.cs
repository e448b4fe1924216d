/*
 * Builds an About panel for a device UI host. The constructor picks a localized string table from
 * the DTM language ID, deserializes the package instance info from the UI connector, merges a
 * theme, probes for a device picture and only then creates the XAML content and fills it through
 * OnLoadDeviceDetail. The control is its own DataContext, so bindings read IdentificationHeader,
 * DeviceInfoIcon, CloseText and the identification strings from this instance. Cancel raises Close
 * to subscribers, Help opens a manual PDF when present, and Dispose drops the image, handler and
 * collaborator references.
 */
using DTMFSx400HART.Ui.ViewModel;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using uDTM.Common;
using uDTMBase.Common;
using uDTM.Core2;
using DeviceTypeMgr.DataContracts;
using uFdiDtm.Common;
using uFdiDtm.DeviceUI;
using uFdiDtm.DeviceUI.ViewModel;
using System.ComponentModel;
using FdiDataTypes;
using DTMFSx400HART.Ui.View;
using System.Xml.Serialization;
using System.Reflection;
using System.Xml.Schema;

namespace DTMFSx400HART.Ui.View
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl, IDeviceUIView, IDisposable, INotifyPropertyChanged
    {
        #region Member Attributes
        /// <summary>
        /// Built in OnLoadDeviceDetail and stays null when the constructor returns early; its
        /// setter raises no PropertyChanged, unlike IdentificationDeviceName and
        /// IdentificationDescription.
        /// </summary>
        private DeviceIdentificationHeaderViewModel _IdentificationHeader = null;
        protected IUDtmUIConnector2 _UDTMUIConnector;

        private string _ManufacturerLogo = null;
        private string _DeviceLogo = null;
        private string _DeviceInfoIcon;
        private UiDmsHandler _UiDmsHandler = null;
        private string _InvokeId = String.Empty;
        /// <summary>
        /// Read once from the Res_Close entry in the constructor, so the label is fixed for the
        /// life of the control.
        /// </summary>
        private readonly string _CloseText;
        /// <summary>
        /// String table chosen by GetResourceManager; every label written in OnLoadDeviceDetail
        /// comes from it.
        /// </summary>
        private ResourceManager _Resources;
        private string _IdentificationDeviceName;
        private string _IdentificationDescription;
        #endregion Member Attributes

        #region Properties
        public DeviceIdentificationHeaderViewModel IdentificationHeader
        {
            get
            {
                return _IdentificationHeader;
            }
            set
            {
                _IdentificationHeader = value;
            }
        }
        /// <summary>
        /// Holds the full path of Device.png or Device.jpg found in the constructor before
        /// InitializeComponent; stays null when neither file exists, and changes raise no
        /// notification.
        /// </summary>
        public string DeviceInfoIcon
        {
            get
            {
                return _DeviceInfoIcon;
            }
            set
            {
                _DeviceInfoIcon = value;
            }
        }
        public string CloseText
        {
            get
            {
                return _CloseText;
            }
        }
        public string IdentificationDeviceName
        {
            get { return _IdentificationDeviceName; }
            set
            {
                _IdentificationDeviceName = value;
                OnPropertyChanged("IdentificationDeviceName");
            }
        }
        public string IdentificationDescription
        {
            get { return _IdentificationDescription; }
            set
            {
                _IdentificationDescription = value;
                OnPropertyChanged("IdentificationDescription");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion Properties

        #region Private
        private ILogger _Log;
        private DtmInfo _DtmInfo;
        /// <summary>
        /// Backing delegate for the Close event; OnCancel invokes it and Dispose clears it so
        /// subscribers are no longer referenced.
        /// </summary>
        private CloseEventDelegate _OnClose;
        #endregion
        #region IDeviceUIView  Implementation

        /// <summary>
        /// Close Event Declaration
        /// </summary>
        public event CloseEventDelegate Close
        {
            // Handlers are stored in _OnClose rather than a field-like event so OnCancel can
            // invoke the combined delegate directly.
            add { _OnClose += value; }
            remove { _OnClose -= value; }
        }

        #endregion
        #region Constructor / Destructor
        public AboutView(ILogger log, DtmInfo dtmInfo, IUDtmUIConnector2 dtmUIConnector)
        {
            // LanguageID is cast to an integer culture identifier; this runs before the early
            // returns below, so CloseText is set even when the view gets no content, while an
            // identifier unknown to .NET makes GetCultureInfo throw outside the try block.
            _Resources = GetResourceManager(CultureInfo.GetCultureInfo((int)dtmInfo.LanguageID));
            _CloseText = _Resources.GetString("Res_Close");
            _DtmInfo = dtmInfo;
            _Log = log;
            string strPackageInstanceInfo = dtmUIConnector.GetPackageInstanceInfo();
            // An empty package info string is logged (when a logger is present) and construction
            // stops before InitializeComponent, which leaves the control without content.
            if (string.IsNullOrEmpty(strPackageInstanceInfo))
            {
                _Log?.Error("DeviceUiHost::BeginLoadDeviceUI:Failed to initialize the view, PackageInstanceInfo is null or invalid");
                return;
            }
            // A null result is logged and stops construction the same way an empty string does,
            // again before InitializeComponent.
            PackageInfo packageInfo = uFdiDtm.Common.Utility. DataContractSerializer<PackageInfo>.Deserialize(strPackageInstanceInfo, null);
            if (packageInfo == null)
            {
                _Log?.Error("DeviceUiHost::BeginLoadDeviceUI:Failed to initialize the view, unbale to deserialize PackageInstanceInfo");
                return;
            }
            // Any exception from theme loading, file probing, InitializeComponent or
            // OnLoadDeviceDetail is logged and swallowed, so the control can exist with partial
            // content.
            try
            {
                string[] path;//Load Theme
                string themeFilePath = "";
                // The Theme folder is looked up next to the executing assembly, not in the working
                // directory.
                string loadFromCurPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (Directory.Exists(Path.Combine(loadFromCurPath, "Theme")))
                {
                    path = Directory.GetFiles(Path.Combine(loadFromCurPath, @"Theme\"));
                    if (path.Count() != 0)
                    {
                        // The first file whose extension equals ".xaml" exactly is merged; for a
                        // folder holding a.txt and dark.xaml, dark.xaml is used, while a folder
                        // holding only non-xaml files merges nothing and keeps the existing
                        // resources.
                        themeFilePath = path.Where(package => Path.GetExtension(package).Equals(".xaml")).FirstOrDefault();
                        if (!string.IsNullOrEmpty(themeFilePath))
                        {
                            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(themeFilePath, UriKind.Absolute) });
                        }
                    }
                    else
                    {
                        // An empty Theme folder clears local resources and falls back to the theme
                        // compiled into this assembly.
                        this.Resources.Clear();
                        Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(@"pack://application:,,,/DTMFSx400HART.Ui;Component/Theme/StandardTheme.xaml") });
                    }
                }
                else
                {
                    // Same fallback when there is no Theme folder at all.
                    this.Resources.Clear();
                    Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(@"pack://application:,,,/DTMFSx400HART.Ui;Component/Theme/StandardTheme.xaml") });
                }
                // Set before InitializeComponent so bindings in the XAML resolve against this
                // control's own properties.
                this.DataContext = this;
                string fullPath = Path.Combine(_DtmInfo.AppDataPath, "Package");
                // Device.png is preferred over Device.jpg; if neither exists DeviceInfoIcon keeps
                // its null value.
                if (File.Exists(Path.Combine(fullPath, packageInfo.CatalogItem.PackageId + "\\\\Resources\\\\Device.png")))
                {
                    DeviceInfoIcon = Path.Combine(fullPath, packageInfo.CatalogItem.PackageId + "\\\\Resources\\\\Device.png");

                }
                else if (File.Exists(Path.Combine(fullPath, packageInfo.CatalogItem.PackageId + "\\\\Resources\\\\Device.jpg")))
                {
                    DeviceInfoIcon = Path.Combine(fullPath, packageInfo.CatalogItem.PackageId + "\\\\Resources\\\\Device.jpg");

                }
                // Must follow the theme merge and icon lookup so the XAML sees them, and must
                // precede OnLoadDeviceDetail because the named controls it writes exist only after
                // this call.
                InitializeComponent();
                OnLoadDeviceDetail(dtmInfo, packageInfo);
            }

            catch (Exception ex)
            {
                _Log?.Exception($"AboutView::Error in loading Theme File: {ex.Message} ", ex);
                return;
            }
        }

        /// <summary>
        /// Matches the culture name exactly against eight names; any other culture, including
        /// neutral "en" or a regional variant such as "de-AT", falls back to the EN table.
        /// </summary>
        private ResourceManager GetResourceManager(CultureInfo culture)
        {
            if (culture.Name == "en-US")
            {
                return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-EN", typeof(AboutView).Assembly);
            }
            else if (culture.Name == "ru-RU")
            {
                return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-RU", typeof(AboutView).Assembly);
            }
            else if (culture.Name == "zh-CN")
            {
                return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-ZH", typeof(AboutView).Assembly);
            }
            else if (culture.Name == "fr-FR")
            {
                return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-FR", typeof(AboutView).Assembly);
            }
            else if (culture.Name == "de-DE")
            {
                return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-DE", typeof(AboutView).Assembly);
            }
            else if (culture.Name == "es-ES")
            {
                return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-ES", typeof(AboutView).Assembly);
            }
            else if (culture.Name == "it-IT")
            {
                return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-IT", typeof(AboutView).Assembly);
            }
            else if (culture.Name == "ja-JP")
            {
                return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-JA", typeof(AboutView).Assembly);
            }
            return new ResourceManager("DTMFSx400HART.Ui.Resources.Strings.Resources-EN", typeof(AboutView).Assembly);
        }
        /// <summary>
        /// Writes localized captions first, then values taken from fixed text or dtmInfo, then
        /// builds the identification header and decides whether the trial notice is shown.
        /// </summary>
        private void OnLoadDeviceDetail(DtmInfo dtmInfo, uFdiDtm.Common.PackageInfo packageInfo)
        {
            grp_DTMInformation.Header = _Resources.GetString("Res_DTM_Information");
            grp_DeviceInformation.Header = _Resources.GetString("Res_Device_Information");

            txt_Vendor.Text = _Resources.GetString("Res_Vendor");
            txt_DtmVersion.Text = _Resources.GetString("Res_DTM_Version");
            txt_Date.Text = _Resources.GetString("Res_Date");
            txt_FDTVersion.Text = _Resources.GetString("Res_FDT_Version");

            txt_DeviceName.Text = _Resources.GetString("Res_Device_Name");
            tb_Version.Text = _Resources.GetString("Res_Version");
            txt_DtmVendor.Text = _Resources.GetString("Res_Vendor");

            // These two go through the notifying properties, so bound header captions update even
            // though the bindings already exist.
            IdentificationDeviceName = _Resources.GetString("Res_Device_Name");
            IdentificationDescription = _Resources.GetString("Res_Description");
            tb_DeviceName.Text = "FSV400/FSS400";
            tb_Vendor.Text = dtmInfo.VendorName;
            tb_DeviceVersion.Text = "2";
            tb_DtmVendorName.Text = dtmInfo.VendorName;
            // The date uses a fixed year-month-day pattern, independent of the UI culture.
            tb_DtmDate.Text = dtmInfo.Date.ToString("yyyy-MM-dd");
            tb_DtmVersion.Text = "07.02.00";
            tb_FdtVersion.Text = "1.2";

            if (dtmInfo != null)
            {
                IdentificationHeader = new DeviceIdentificationHeaderViewModel()
                {
                    DeviceName = dtmInfo.Name,
                    Description = dtmInfo.Descriptor
                };
                // The trailing separator matters because the paths below are formed by plain
                // string concatenation, giving
                // <AppDataPath>\Package\<PackageId>\Resources\Device.ico.
                string fullPath = Path.Combine(_DtmInfo.AppDataPath, @"Package\");
                if (File.Exists(string.Format(@"{0}{1}\Resources\Device.ico", fullPath, packageInfo.CatalogItem.PackageId)))
                {
                    IdentificationHeader.DeviceIcon = string.Format(@"{0}{1}\Resources\Device.ico", fullPath, packageInfo.CatalogItem.PackageId);
                }
                // Manufacturer.png is preferred over Manufacturer.jpg; with neither,
                // ManufactureIcon is left unset.
                if (File.Exists(string.Format(@"{0}{1}\Resources\Manufacturer.png", fullPath, packageInfo.CatalogItem.PackageId)))
                {
                    IdentificationHeader.ManufactureIcon = string.Format(@"{0}{1}\Resources\Manufacturer.png", fullPath, packageInfo.CatalogItem.PackageId);
                }
                else if (File.Exists(string.Format(@"{0}{1}\Resources\Manufacturer.jpg", fullPath, packageInfo.CatalogItem.PackageId)))
                {
                    IdentificationHeader.ManufactureIcon = string.Format(@"{0}{1}\Resources\Manufacturer.jpg", fullPath, packageInfo.CatalogItem.PackageId);
                }
                // LicenseType is copied only when instance info exists; otherwise the header keeps
                // its default value.
                if (packageInfo != null && packageInfo.InstanceInfo != null)
                {
                    IdentificationHeader.LicenseType = packageInfo.InstanceInfo.LicenseType;
                }

                // The trial notice is made visible when instance info is absent or the license
                // type is Trail; in every other case it keeps the visibility defined in the XAML.
                if (packageInfo == null || packageInfo.InstanceInfo == null || packageInfo.InstanceInfo.LicenseType == LicenseType.Trail)
                {
                    TrailLicenseStack.Visibility = Visibility.Visible;
                }
            }
            _Log.Info("AboutView (-) OnLoadDeviceDetail");
        }
        #endregion Constructor / Destructor

        #region IDeviceUIView Implementation

        /// <summary>
        /// Reports success without further work, since all content was prepared in the constructor.
        /// </summary>
        public bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// Contents are read once at construction, so online state changes and refreshes leave the
        /// view unchanged.
        /// </summary>
        public void OnOnlineStateChanged(bool state)
        {

        }

        public void Refresh()
        {
        }

        /// <summary>
        /// Always returns true, so the host may release the view at any time.
        /// </summary>
        public bool PrepareToRelease()
        {
            return true;
        }
        #endregion IDeviceUIView Implementation

        #region IDisposable Implementation

        /// <summary>
        /// Standard dispose pattern; SuppressFinalize avoids a finalizer pass for an already
        /// disposed instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases only managed references; called with false it does nothing. The image source is
        /// cleared before the field reference is dropped.
        /// </summary>
        protected void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (Img_Device != null)
                {
                    if (Img_Device.Source != null)
                    {
                        Img_Device.Source = null;
                    }
                    Img_Device = null;
                }

                if (_UiDmsHandler != null)
                {
                    _UiDmsHandler.Dispose();
                    _UiDmsHandler = null;
                }
                _IdentificationHeader = null;
                _UDTMUIConnector = null;
                _DtmInfo = null;
                _OnClose = null;
                _Log = null;
            }
        }

        #endregion IDisposable Implementation

        #region  Events
        /// <summary>
        /// Raised when Cancel button is clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Routed event args.</param>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // With no Close subscribers the click has no effect.
            if (_OnClose != null)
            {
                _OnClose();
            }
        }

        private void HelpButtonClick(object sender, RoutedEventArgs e)
        {
            // The manual path is built under the common application data folder and does not use
            // the AppDataPath from DtmInfo; when the PDF is absent the click does nothing.
            string specialFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var path = Path.Combine(specialFolderPath, @"DRAVEVIO\DTM\DRAVEVIO DTM700\DTM FSx400 HART\Package\");
            path = Path.Combine(path, "6dc64d0b-c5d5-4a10-9bdb-bbed95c02d2d");
            path = Path.Combine(path, "fdipackage");
            path = Path.Combine(path, "attachments");
            path = Path.Combine(path, "OI_FSV_FSS_430_450_EN_G.pdf");
            if (File.Exists(path))
            {
                Process.Start(path);
            }
        }
        #endregion
    }
}
