/*
 * Shows one image chosen by a data item's current enumeration value, with an invisible button over
 * part of it that opens a navigation target. The constructor builds the canvas, image and button
 * in code. Initialize sizes and aligns the control, subscribes to the data item and shows the
 * image of the definition's DefaultState enum entry. Each data item change finds the enum entries
 * whose Value matches the device value and loads their ImageSource from the device package through
 * SetImageSource, which moves onto the UI thread with BeginInvoke. A click uses the first enum
 * entry that names a NavigationWidget, run as a method or opened as a popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Linq;
using FSx4xx_HART_DiagnosticsHistoryUIP.Control;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.Common;
using System.ComponentModel;
using System.IO;
using uFdiUIP.Core.Configuration;
using System.Windows.Media.Imaging;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Interaction logic for ImageState.xaml
    /// </summary>
    public partial class ImageState : DataControl
    {
        #region Private Variable Declaration

        /// <summary>
        /// Holds the current state bitmap; it is added to the canvas first, so it sits beneath the
        /// button.
        /// </summary>
        Image _Icon = new Image();
        Canvas _Canvas = new Canvas();
        public Button _ImageButton = new Button();
        #endregion

        #region Public Functions

        /// <summary>
        /// Constructor initialisation
        /// </summary>
        public ImageState() : base()
        {
            InitializeComponent();
            _Icon.Stretch = Stretch.Uniform;
            // A 90×20 button at left 88, top 45 with opacity 0 is invisible but still takes
            // clicks, and z-index 1 keeps it above the image.
            _ImageButton.Width = 90;
            _ImageButton.Height = 20;
            _ImageButton.Opacity = 0;
            _ImageButton.Click += OnClick;
            Canvas.SetLeft(_ImageButton, 88);
            Canvas.SetTop(_ImageButton, 45);
            Panel.SetZIndex(_ImageButton, 1);
            _Canvas.Children.Add(_Icon);
            _Canvas.Children.Add(_ImageButton);
            // Replaces whatever content InitializeComponent set with the canvas built in code.
            Content = _Canvas;
        }

        /// <summary>
        /// Empty override, so the base class's state handling does nothing for this control.
        /// </summary>
        protected override void ApplyControlState()
        {
            //no-op
        }

        /// <summary>
        /// Initialize Control
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // Low-quality scaling applies to every bitmap drawn inside this control.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);
            if (Definition == null)
            {
                _Log.Error("ImageState:: Initialize : Failed to initialize. Definition is null", LogType.Debug);
                return;
            }
            SetDataItem(Definition.DataItem);
            // Once the item is bound, its PropertyChanged is hooked up before the definition type
            // is checked, so image updates still work if the sizing and default-state steps below
            // return early.
            if (DataItem == null)
            {
                _Log.Error(string.Format("ImageState:: Initialize : Failed to initialize for Definition. DataItem is null", Definition), LogType.Debug);
                return;
            }

            //Initialize the dataItem Property changed event
            DataItem.PropertyChanged += OnDataItemPropertyChanged;

            ImageStateDefinition imageStateDefinition = Definition as ImageStateDefinition;
            if (imageStateDefinition == null || imageStateDefinition.Type == null)
            {
                _Log.Error("ImageState:: Initialize : Failed to typecast Control Definition as Image State Definition. Image State Definition is null", LogType.Debug);
                return;
            }

            //Initialize with the default settings
            _Canvas.Height = imageStateDefinition.Height != -1 ? imageStateDefinition.Height : _Canvas.Height;
            // A definition size of -1 keeps the canvas's current size, which for a new Canvas is
            // unset (NaN), as it is for the height above.
            _Canvas.Width = imageStateDefinition.Width != -1 ? imageStateDefinition.Width : _Canvas.Width;
            SetMargin(imageStateDefinition);
            // Center is the fallback; SetHorizontalAlignment and SetVerticalAlignment may then
            // replace it from the definition.
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            SetHorizontalAlignment(imageStateDefinition.HorizontalAlignment);
            VerticalAlignment = System.Windows.VerticalAlignment.Center;
            SetVerticalAlignment(imageStateDefinition.VerticalAlignment);
            DataContext = this;

            //Initialize the defaultState
            if (imageStateDefinition != null && !string.IsNullOrEmpty(imageStateDefinition.DefaultState) && Device != null && DataItem != null && DataItem.Definition != null && !string.IsNullOrEmpty(DataItem.Definition.Enum))
            {
                // The default image is looked up by name: the enum entry whose Name exactly equals
                // DefaultState supplies the ImageSource file. This runs only when every part of
                // the chain is present; otherwise the image stays empty until a data item change
                // finds a match.
                EnumerationDefinition enumDef = Device.FDADeviceConfiguration.GetEnumeration(DataItem.Definition.Enum);
                if (enumDef == null)
                {
                    _Log.Error(string.Format("ImageState:: Initialize : Unable to initialize default image state, EnumItemDefinition is null for the DataItem {0}", DataItem.Definition.Name), LogType.Debug);
                    return;
                }
                var enumItem = enumDef.Children.Where(EI => EI.Name.Equals(imageStateDefinition.DefaultState)).FirstOrDefault();
                if (enumItem == null)
                {
                    _Log.Error(string.Format("ImageState:: Initialize : Failed to initialize default image state, Unable to get the defaultState from the Enumeration of DataItem {0}", DataItem.Definition.Name), LogType.Debug);
                    return;
                }
                EnumItemDefinition enum_ItemDefinition = enumItem as EnumItemDefinition;
                if (enum_ItemDefinition == null || string.IsNullOrEmpty(enum_ItemDefinition.ImageSource))
                {
                    _Log.Error(string.Format("ImageState:: Initialize : Failed to initialize default image state, Typecasting failed from IConfigurationElement to EnumItemDefinition for the dataItem {0}", DataItem.Definition.Name), LogType.Debug);
                    return;
                }
                SetImageSource(enum_ItemDefinition.ImageSource);
            }
        }

        /// <summary>
        /// Loads fileName from the device package and shows it. Off the UI thread the call is
        /// queued with BeginInvoke and returns at once, so the caller does not wait for the image.
        /// </summary>
        public void SetImageSource(string fileName)
        {
            if (Device == null || Device.Package == null)
            {
                _Log.Error(string.Format("ImageState::GetImageSource:Failed to load Image Source {0}. Device is Null", fileName), LogType.Debug);
                return;
            }
            if (this.Dispatcher.CheckAccess())
            {
                using (Stream stream = Device.Package.GetFileStream(fileName))
                {
                    if (stream == null)
                    {
                        _Log.Error(string.Format("ImageState::GetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", fileName), LogType.Debug);
                        return;
                    }                            
                    // OnLoad reads the whole image during Create, which lets the stream be closed
                    // and disposed right afterwards.
                    _Icon.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    stream.Close();
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate { SetImageSource(fileName); }));
            }

        }

        /// <summary>
        /// Runs for any property change of the item, not only Value. The enum entries are scanned
        /// in order, and each entry whose Value matches DeviceValue.ToString() ignoring case loads
        /// its image, so with several matches the last one is shown; device value 2 matches an
        /// entry with Value "2".
        /// </summary>
        protected override void OnDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (DataItem == null || DataItem.DeviceValue == null || DataItem.Definition == null || DataItem.Definition.Enum == null)
                {
                    _Log.Error("ImageState:: Initialize : Failed to initialize image state, DataItem or DataItem.Definition is null", LogType.Debug);
                    return;
                }
                
                EnumerationDefinition enumDef = Device.FDADeviceConfiguration.GetEnumeration(DataItem.Definition.Enum);
                if (enumDef == null)
                {
                    _Log.Error(string.Format("ImageState:: Initialize : Failed to initialize image state, EnumItemDefinition is null for the DataItem {0}", DataItem.Definition.Name), LogType.Debug);
                    return;
                }
                enumDef.Children.ToList().ForEach(delegate(IConfigurationElement EI)
                {
                    // Inside the ForEach delegate, return skips to the next entry as continue
                    // would in a loop; entries without an ImageSource are logged and skipped.
                    if (EI == null)
                        return;
                    if (EI is EnumItemDefinition)
                    {
                        EnumItemDefinition enum_ItemDefinition = EI as EnumItemDefinition;
                        if (enum_ItemDefinition == null || string.IsNullOrEmpty(enum_ItemDefinition.ImageSource))
                        {
                            _Log.Error(string.Format("ImageState:: Initialize : Failed to initialize image state, Typecasting failed from IConfigurationElement to EnumItemDefinition for the dataItem {0}", DataItem.Definition.Name), LogType.Debug);
                            return;
                        }
                        if (enum_ItemDefinition.Value.ToLower().Equals(DataItem.DeviceValue.ToString().ToLower()))
                        {
                            SetImageSource(enum_ItemDefinition.ImageSource);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Any exception during the lookup is logged and swallowed, and the current image
                // stays.
                Logger.Error("ImageState::OnDataItemPropertyChanged:" + ex.Message, LogType.Debug);
            }
        }

        /// <summary>
        /// Ignores the current value: the first enum entry with a NavigationWidget decides the
        /// target, and entries without one are skipped. The button is disabled while this runs and
        /// re-enabled before each return.
        /// </summary>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            _ImageButton.IsEnabled = false;
            if (Device == null || Controller == null || Controller.Device == null || Definition == null)
            {
                Logger.Error("ImageState::OnClick:Image Button Click event failed. Device or Controller is null", LogType.Debug);
                _ImageButton.IsEnabled = true;
                return;
            }
            EnumerationDefinition enumDef = Device.FDADeviceConfiguration.GetEnumeration(DataItem.Definition.Enum);
            if (enumDef == null)
            {
                _Log.Error(string.Format("ImageState::OnClick:Unable to initialize default image state, EnumItemDefinition is null for the DataItem {0}", DataItem.Definition.Name), LogType.Debug);
                _ImageButton.IsEnabled = true;
                return;
            }

            foreach (IConfigurationElement EI in enumDef.Children)
            {
                if (EI == null)
                    continue;
                if (EI is EnumItemDefinition)
                {
                    EnumItemDefinition enum_ItemDefinition = EI as EnumItemDefinition;
                    if (enum_ItemDefinition == null || string.IsNullOrEmpty(enum_ItemDefinition.NavigationWidget))
                    {
                        _Log.Debug(string.Format("ImageState::OnClick:Failed to initialize default image state, Typecasting failed from IConfigurationElement to EnumItemDefinition for the dataItem {0}", DataItem.Definition.Name), LogType.Debug);
                        continue;
                    }
                    // A widget whose definition is a MethodWidgetDefinition is run as a method;
                    // any other name, including one with no definition, opens as a popup.
                    MethodWidgetDefinition methodWidgetDefn = Device.UIConfiguration.GetWidgetDefinition(enum_ItemDefinition.NavigationWidget) as MethodWidgetDefinition;
                    if (methodWidgetDefn == null)
                    {
                        LaunchPopup(enum_ItemDefinition.NavigationWidget);
                         break;                      
                    }
                    else
                    {
                        //Method
                        LaunchMethod(enum_ItemDefinition.NavigationWidget);
                        break;
                    }
                }
            }
            _ImageButton.IsEnabled = true;
        }

        private void LaunchPopup(string navigationWidget)
        {
            if (Controller == null || Device == null)
            {
                _Log.Debug(string.Format("ImageState::LaunchPopup:Unable to launch popup {0}, Controller or Device is null", navigationWidget), LogType.Debug);
                return;
            }
            // The controller is deactivated before the device opens the popup; LaunchMethod does
            // the same for methods.
            Controller.Deactivate();
            Device.LaunchPopup(navigationWidget);
        }

        private void LaunchMethod(string navigationWidget)
        {
            if (Controller == null || Device == null)
            {
                _Log.Debug(string.Format("ImageState::LaunchMethod:Unable to launch method widget {0}, Controller or Device is null", navigationWidget), LogType.Debug);
                return;
            }
            Controller.Deactivate();
            Device.LaunchMethod(navigationWidget);
        }

        /// <summary>
        /// Dispose method implementation
        /// </summary>
        /// <param name="isDisposable">is Disposable flag</param>
        protected override void Dispose(bool isDisposable)
        {
            // Managed disposal detaches the click handler and drops the image source; base.Dispose
            // runs in both cases.
            if (isDisposable)
            {
                if (_ImageButton != null)
                    _ImageButton.Click -= OnClick;
                if (_Icon != null)
                    _Icon.Source = null;
            }
            base.Dispose(isDisposable);
        }
        #endregion
    }
}
