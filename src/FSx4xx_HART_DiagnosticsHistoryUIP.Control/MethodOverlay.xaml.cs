/*
 * Hosts one method widget inside an overlay and closes it on request. The constructor loads a
 * device icon from a file beside the executing assembly and subscribes to the device's language
 * changes. LaunchMethodWidget looks up the widget definition, builds the widget through the
 * device's control factory, puts it in popupContent, launches it and shows its translated label as
 * the title. When the widget reports that its method finished, the overlay passes the sender on to
 * CloseMethodOverlayClicked subscribers. Dispose detaches both handlers, disposes the hosted
 * widget and clears the content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Reflection;
using System.IO;
using uFdiUIP.Core;
using uFdiUIP.Core.UI;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Device;
using uFdiUIP.DataTypes;
using uFdiUIP.Core.Log;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Interaction logic for MethodOverlay.xaml
    /// </summary>
    public partial class MethodOverlay : UserControl, IDisposable
    {
        /// <summary>
        /// Used by SetIcon and LaunchMethodWidget, and handed to the launched widget. It is
        /// assigned after the icon is loaded, so SetIcon runs before this is set.
        /// </summary>
        private ILogger Logger;

        /// <summary>
        /// sets scale factor for DPI
        /// </summary>
        public IDPIContainer _Container { get; set; }


        /// <summary>
        /// Event fired, when close button is clicked
        /// </summary>
        public event CloseMethodOverlayEventHandler CloseMethodOverlayClicked
        {
            add { _CloseMethodOverlayClicked += value; }
            remove { _CloseMethodOverlayClicked -= value; }
        }
        /// <summary>
        /// Backing delegate for the public event. OnMethodFinish invokes it directly.
        /// </summary>
        private CloseMethodOverlayEventHandler _CloseMethodOverlayClicked = null;
        /// <summary>
        /// Device model shared by every method here. When it is null, icon loading and language
        /// subscription are skipped, and launching logs an error and returns.
        /// </summary>
        private IDeviceModel _Device = null;

        /// <summary>
        /// Initializes a new instance of the MethodOverlay class.
        /// </summary>
        /// <param name="device">device model</param>
        /// <param name="log">logger</param>
        public MethodOverlay(IDeviceModel device, ILogger log)
        {
            this.InitializeComponent();
            _Device = device;
            Logger = log;
            if (_Device != null && _Device.DeviceDefinition != null && !string.IsNullOrEmpty(_Device.DeviceDefinition.Path))
            {
                this.SetIcon(_Device.DeviceDefinition.Path);
            }
            if (_Device != null && _Device.ResourceProvider != null)
            {
                // This subscription is removed in Dispose(bool), which keeps the add and remove
                // paired.
                _Device.ResourceProvider.LanguageChanged += OnLanguageChanged;
            }
        }

        /// <summary>
        /// Language changed Event Handler
        /// </summary>
        /// <param name="culture"></param>
        private void OnLanguageChanged(string culture)
        {
        }
        /// <summary>
        /// set device icon
        /// </summary>
        protected void SetIcon(string fileName)
        {
            string directoryPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase), fileName);
            if (directoryPath.Contains("file:\\"))
            {
                // Strips the URI scheme left by GetDirectoryName so that File.Open receives a
                // plain path such as C:\app\icons\dev.png.
                directoryPath = directoryPath.Replace("file:\\", "");
            }
            if (string.IsNullOrEmpty(directoryPath))
            {
                Logger.Error("MethodOverlay::SetIcon: Failed to initialize Icon. Invalid device Icon", LogType.Exception);
                return;
            }
            try
            {
                using (Stream iconStream = File.Open(directoryPath, FileMode.Open, FileAccess.Read))
                {
                    if (iconStream != null)
                    {
                        // OnLoad caching reads the whole image while the stream is open, so the
                        // bitmap stays usable after the stream is disposed.
                        imgIcon.Source = BitmapFrame.Create(iconStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        iconStream.Close();
                    }
                    else
                    {
                        Logger.Error(string.Format("MethodOverlay::SetIcon:Failed to load Image Source. Unable to get stream object for the resource {0}", fileName),LogType.Exception);
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing or unreadable file is only logged, and the icon stays empty.
                Logger.Error(string.Format("MethodOverlay::SetIcon.Failed to load Image Source.Exception occurred {0}", ex.Message),LogType.Exception);
            }
        }
        /// <summary>
        /// This method is called to launch method widget panel
        /// </summary>
        public void LaunchMethodWidget(string widgetName, string mode)
        {
            // All four parts of the device are used below, so a missing one stops the launch
            // before anything is shown.
            if (_Device == null || _Device.ResourceProvider == null || _Device.UIConfiguration == null || _Device.ControlFactory == null)
            {
                Logger.Error(string.Format("MethodOverlayWidget :: LaunchMethodWidget : Failed to launch method widget for {0}. Device or Configuration is Null", widgetName), LogType.Exception);
                return;
            }
            // The cast yields null when the name is unknown or names a widget of another kind.
            // Both cases are handled by the check that follows.
            MethodWidgetDefinition mwd = _Device.UIConfiguration.GetWidgetDefinition(widgetName) as MethodWidgetDefinition;
            if (mwd == null)
            {
                Logger.Error(string.Format("MethodOverlayWidget :: LaunchMethodWidget : Failed to create MethodWidgetDefinition."), LogType.Exception);
                return;
            }
            // The match is exact and case-sensitive: "Online" gives Online, while "online",
            // "Offline" or null all give Offline.
            OperationMode operationMode = mode == "Online" ? OperationMode.Online : OperationMode.Offline;
            MethodWidget mw = _Device.ControlFactory.CreateWidget(_Device, mwd, operationMode) as MethodWidget;
            if (mw == null)
            {
                Logger.Error(string.Format("MethodOverlayWidget :: LaunchMethodWidget : Failed to create method widget."), LogType.Exception);
                return;
            }
            // Dispose(bool) detaches this handler. It can remove it even though it builds a new
            // delegate, because delegates compare equal by target and method.
            mw.FinishMethodClicked += new OverlayFinishMethodEventHandler(OnMethodFinish);

            mw.Logger = Logger;
            mw.WidgetName = widgetName;
            mw.EnableCloseWidget = true;
            // The widget is placed before Launch, and Dispose later finds it again through
            // popupContent.Content.
            popupContent.Content = mw;
            mw.Launch();
            SetTitle(mwd.Label);
        }
        /// <summary>
        /// This method is called to set the title block with method widget label
        /// </summary>
        private void SetTitle(string title)
        {
            if (_Device != null && _Device.ResourceProvider != null)
            {
                // The label is used as a resource key and looked up in the current language.
                txtTitle.Text = _Device.ResourceProvider.GetString(title);
            }
            else
            {
                txtTitle.Text = title;
            }
        }

        /// <summary>
        /// Raised when the hosted method finishes; requests closing the overlay
        /// </summary>
        private void OnMethodFinish(object sender, IMethodPage currentPage)
        {
            // With no subscriber, a finished method leaves the overlay open.
            if (_CloseMethodOverlayClicked == null) return;
            _CloseMethodOverlayClicked(sender);
        }

        public void Dispose()
        {
            Dispose(true);
            // After the managed cleanup, this forces a full collection and waits for it.
            GC.Collect();
            GC.WaitForFullGCComplete();
        }

        private void Dispose(bool isDisposable)
        {
            if (!isDisposable) return;
            // Only MethodWidget content is unhooked. The widget itself is disposed only when its
            // Controller is non-null.
            if(popupContent.Content is MethodWidget)
            {
                MethodWidget mw = popupContent.Content as MethodWidget;
                if (mw != null)
                {
                    mw.FinishMethodClicked -= new OverlayFinishMethodEventHandler(OnMethodFinish);
                    if(mw.Controller != null)
                    {
                        mw.Dispose();
                        mw = null;
                    }
                }
            }
            if (_Device != null && _Device.ResourceProvider != null)
            {
                _Device.ResourceProvider.LanguageChanged -= OnLanguageChanged;
            }            
            if(popupContent != null)
            {
                // Clearing the content removes the widget from the overlay's visual tree.
                popupContent.Content = null;
            }
        }
    }
}
