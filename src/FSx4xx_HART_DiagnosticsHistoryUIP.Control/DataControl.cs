using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using uFdiUIP.Core.UI;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Configuration;
using System.Windows.Threading;
using System.IO;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// This is the base class for Data Controls. Custom classes for DataControls can inherit from this class and 
    /// customize the class for their needs, but ensuring it follows MVVM architecture pattern.
    /// </summary>
    public class DataControl : uFdiUIP.Core.UI.Control
    {
        #region Constructor
        /// <summary>
        /// Initialize DataItem, and UnitDataItem
        /// </summary>
        public override void Initialize()
        {
            // Base initialization runs first so that Controller, Device and Definition are
            // available to every step below.
            base.Initialize();

            // setup the DataItem
            SetDataItem(this.Definition.DataItem);

            // Labels are applied after the DataItem is set because the fallback label is read from
            // the DataItem definition.
            ApplyLabels();

            // A UnitItem named on the control wins over the unit in the DataItem definition; when
            // both are empty no unit item is bound and UnitText keeps its previous value.
            if (this.Definition.ShowUnit)
            {
                // Get the unit name
                try
                {
                    String unitName;

                    if (!String.IsNullOrEmpty(this.Definition.UnitItem))
                        unitName = this.Definition.UnitItem;
                    else
                        unitName = DataItem != null ?
                            DataItem.Definition.Unit :
                            string.Empty;

                    if (!string.IsNullOrEmpty(unitName))
                        this.SetUnitDataItem(unitName);
                }
                catch (Exception ex)
                {
                    // A failure while resolving the unit is logged and swallowed, so limits, label
                    // item and the language handler below are still set up.
                    _Log.Exception(string.Format("Failed to set Unit in DPIDataControl for the definition {0} Typeof {1}", Definition.Name, Definition.TypeOf), ex);
                }
            }

            // Limit items are bound only when the DataItem definition names them; without a
            // DataItem nothing is bound.
            if (DataItem != null && !String.IsNullOrEmpty(DataItem.Definition.LowerLimit))
            {
                SetLowerLimitItem(DataItem.Definition.LowerLimit);
            }

            if (DataItem != null && !String.IsNullOrEmpty(DataItem.Definition.UpperLimit))
            {
                SetUpperLimitItem(DataItem.Definition.UpperLimit);
            }


            // A label data item is bound after ApplyLabels, so once its value changes it replaces
            // the resource label text.
            if (!string.IsNullOrEmpty(this.Definition.LabelItem))
            {
                SetLabelDataItem(this.Definition.LabelItem);
            }


            // The handler is attached on every Initialize call, so calling Initialize twice makes
            // each language change apply labels twice.
            if (this.Device != null && this.Device.ResourceProvider != null)
            {
                Device.ResourceProvider.LanguageChanged += OnLanguageChanged;
            }
        }

        /// <summary>
        /// When the device language is changed, updated the control language
        /// </summary>
        /// <param name="culture">The new culture for the device</param>
        private void OnLanguageChanged(string culture)
        {
            // Labels are re-read from the resource provider so they follow the new language; a
            // label taken from a label data item is overwritten here until that item raises Value
            // again.
            ApplyLabels();
        }

        #endregion

        #region Unit Properties

        /// <summary>
        /// String data for the Unit text
        /// </summary>
        private string _UnitText;

        /// <summary>
        /// Property that returns the Unit Text. Will raise the OnPropertyChange event when it is set.
        /// </summary>
        public string UnitText
        {
            get
            {
                return _UnitText;
            }
            protected set
            {
                _UnitText = value;
                OnPropertyChanged("UnitText");
            }
        }

        /// <summary>
        /// Data Item instance for the Units
        /// </summary>
        private DataItem _UnitDataItem = null;

        /// <summary>
        /// Property that returns the Unit DataItem. Will raise the OnPropertyChange event when it is set.
        /// </summary>
        public DataItem UnitDataItem
        {
            get
            {
                return _UnitDataItem;
            }
            protected set
            {
                _UnitDataItem = value;
                OnPropertyChanged("UnitDataItem");
            }
        }

        /// <summary>
        /// Generic Event Handler for the units data item. Controls can add their own event handler using the method OnUnitDataItemPropertyChanged or 
        /// simply uses SetUnitText method.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">PropertyChanged event argument</param>
        protected virtual void OnUnitDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Unit text is rebuilt only on "DeviceValue" changes; other notifications from the
            // unit item leave UnitText unchanged.
            string finalText = string.Empty;
            if (e.PropertyName == "DeviceValue")
            {
                DataItem dataItem = (sender as DataItem);
                if (dataItem != null)
                {
                    String formatter = GetUnitFormatterType();  //Gets the DataFormatter to be applied for a particular label
                    String formattedValue = dataItem.Text;

                    // The unit formatter is applied only when a Device exists, the item has text
                    // and GetUnitFormatterType returned a name; otherwise the raw item text is
                    // used, and empty text becomes an empty string.
                    if (Device != null && !string.IsNullOrEmpty(dataItem.Text) && !string.IsNullOrEmpty(formatter))
                    {
                        finalText = Device.GetFormattedText(formatter, dataItem.Text, string.Empty);
                    }
                    else
                    {
                        finalText = (!string.IsNullOrEmpty(dataItem.Text)) ? dataItem.Text : string.Empty;
                    }

                    SetUnitText(finalText);
                }
            }
        }

        /// <summary>
        /// Sets the Unit text using a string method
        /// </summary>
        /// <param name="text">Unit Text</param>
        public void SetUnitText(String text)
        {
            UnitText = text;
        }

        /// <summary>
        /// Sets the unit label using string Id
        /// </summary>
        /// <param name="stringLabel">String Id</param>
        public void SetUnitLabel(String stringLabel)
        {
            // The string id is looked up through the Controller's resource provider, so Controller
            // must be set before this is called.
            string localString = this.Controller.ResourceProvider.GetString(stringLabel);
            SetUnitText(localString);
        }

        #endregion

        #region Unit DataItem Property

        /// <summary>
        /// Method that sets up the UnitDataItem
        /// </summary>
        /// <param name="unitName">Unit Data Item Name</param>
        public void SetUnitDataItem(String unitName)
        {
            // The handler is detached from the previous unit item before replacing it, so a
            // rebound control does not react to the old unit.
            if (_UnitDataItem != null)
            {
                try
                {
                    _UnitDataItem.PropertyChanged -= OnUnitDataItemPropertyChanged;
                }
                catch (Exception e)
                {
                    _Log.Exception("Exception Captured", e);
                }
            }

            // Controller must be set here; unlike the limit setters this method has no null check.
            UnitDataItem = Controller.GetOrCreateBindableDataItem(unitName) as DataItem;

            if (_UnitDataItem != null)
            {
                _UnitDataItem.PropertyChanged += OnUnitDataItemPropertyChanged;

                // The initial text is shown only when the item already holds a value; otherwise
                // UnitText waits for the first "DeviceValue" change.
                if (_UnitDataItem.Value != null)
                {
                    this.SetUnitText(_UnitDataItem.Text);
                }

            }
            else
            {
                // Clearing the text when no item is found keeps a stale unit from an earlier
                // binding off screen.
                SetUnitText(string.Empty);
            }

        }
        #endregion

        #region UpperLimit and LowerLimit Properties

        /// <summary>
        /// Data Item instance for the LowerLimit associated with the Value
        /// </summary>
        private DataItem _LowerLimitDataItem = null;

        /// <summary>
        /// Property that returns the LowerLimit DataItem. Will raise the OnPropertyChange event when it is set.
        /// </summary>
        public DataItem LowerLimitDataItem
        {
            get
            {
                return _LowerLimitDataItem;
            }
            protected set
            {
                _LowerLimitDataItem = value;
                OnPropertyChanged("LowerLimitDataItem");
            }
        }

        /// <summary>
        /// Data Item instance for the UpperLimit associated with the Value
        /// </summary>
        private DataItem _UpperLimitDataItem = null;

        /// <summary>
        /// Property that returns the UpperLimit DataItem. Will raise the OnPropertyChange event when it is set.
        /// </summary>
        public DataItem UpperLimitDataItem
        {
            get
            {
                return _UpperLimitDataItem;
            }
            protected set
            {
                _UpperLimitDataItem = value;
                OnPropertyChanged("UpperLimitDataItem");
            }
        }

        /// <summary>
        /// Stores the data of the Lower Limit Value
        /// </summary>
        private object _LowerLimitDataItemValue = null;

        /// <summary>
        /// Property that returns the value of LowerLimitDataItem, stored in _LowerLimitDataItemValue
        /// </summary>
        public object LowerLimitDataItemValue
        {
            get
            {
                return _LowerLimitDataItemValue;
            }
            // This setter raises no change notification, unlike the DataItem properties; bindings
            // to this value are not refreshed when it changes.
            protected set
            {
                _LowerLimitDataItemValue = value;
            }
        }

        /// <summary>
        /// Stores the data of the Upper Limit Value
        /// </summary>
        private object _UpperLimitDataItemValue = null;


        /// <summary>
        /// Property that returns the value of UpperLimitDataItem, stored in _UpperLimitDataItemValue
        /// </summary>
        public object UpperLimitDataItemValue
        {
            get
            {
                return _UpperLimitDataItemValue;
            }
            protected set
            {
                _UpperLimitDataItemValue = value;
            }
        }


        /// <summary>
        /// Method that sets up the LowerLimitDataItem
        /// </summary>
        /// <param name="lowerLimitName">LowerLimit Data Item Name</param>
        public void SetLowerLimitItem(string lowerLimitName)
        {
            // The old handler is removed before the Controller check, so with no Controller the
            // previous item stays referenced but no longer updates the cached value.
            if (_LowerLimitDataItem != null)
            {
                _LowerLimitDataItem.PropertyChanged -= LowerLimitDataItemPropertyChanged;
            }

            if (Controller == null)
            {
                return;
            }

            LowerLimitDataItem = Controller.GetOrCreateBindableDataItem(lowerLimitName) as DataItem;

            if (_LowerLimitDataItem != null)
            {
                _LowerLimitDataItem.PropertyChanged += LowerLimitDataItemPropertyChanged;
            }

        }


        /// <summary>
        /// Method that reads the value of the LowerLimit. If additional property fo the LowerLimit is to be used, apply similar logic
        /// and override on the derived class.
        /// </summary>
        /// <param name="sender">LowerLimit instance that sent the property change</param>
        /// <param name="e">PropertyChanged event arg</param>
        protected virtual void LowerLimitDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "Value" changes are cached; the cached limit stays null until the item raises
            // its first Value change.
            if (e.PropertyName == "Value")
            {
                DataItem dataItem = (sender as DataItem);
                if (dataItem != null)
                {
                    _LowerLimitDataItemValue = dataItem.Value;
                }
            }
        }

        /// <summary>
        /// Method that sets up the UpperLimitDataItem
        /// </summary>
        /// <param name="upperLimitName">UpperLimit Data Item Name</param>
        public void SetUpperLimitItem(string upperLimitName)
        {
            // Same order as the lower limit: detach first, then bail out without a Controller.
            if (_UpperLimitDataItem != null)
            {
                _UpperLimitDataItem.PropertyChanged -= UpperLimitDataItemPropertyChanged;
            }

            if (Controller == null)
            {
                return;
            }

            UpperLimitDataItem = Controller.GetOrCreateBindableDataItem(upperLimitName) as DataItem;

            if (_UpperLimitDataItem != null)
            {
                _UpperLimitDataItem.PropertyChanged += UpperLimitDataItemPropertyChanged;
            }
        }


        /// <summary>
        /// Method that reads the value of the UpperLimit. If additional property fo the UpperLimit is to be used, apply similar logic
        /// and override on the derived class.
        /// </summary>
        /// <param name="sender">UpperLimit instance that sent the property change</param>
        /// <param name="e">PropertyChanged event arg</param>
        protected virtual void UpperLimitDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cached upper limit is updated only on "Value" notifications.
            if (e.PropertyName == "Value")
            {
                DataItem dataItem = (sender as DataItem);
                if (dataItem != null)
                {
                    _UpperLimitDataItemValue = dataItem.Value;
                }
            }
        }

        #endregion

        #region DataItem Property

        /// <summary>
        /// Data Item instance for the Value
        /// </summary>
        private DataItem _DataItem = null;

        /// <summary>
        /// Property that returns the Data Item. Will raise the OnPropertyChange event when it is set. The Controller is assigned prior to 
        /// the added to the parent control within the DeviceCreationHelper class.
        /// </summary>
        public DataItem DataItem
        {
            get
            {
                return _DataItem;
            }
            protected set
            {
                _DataItem = value;
                OnPropertyChanged("DataItem");
            }
        }

        /// <summary>
        /// Data member for the Formatted data item text
        /// </summary>
        private String _Text;
        /// <summary>
        /// The formatted text that is stored in the DataItem
        /// </summary>
        public String Text
        {
            get
            {
                return _Text;
            }
            set
            {
                _Text = value;
                OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// Layout style (plain, line or wave) a derived control picks from its definition type.
        /// </summary>
        protected ControlStyle ControlType { get; set; }

        /// <summary>
        /// Allow for a control to be notified after the data item has been read.
        /// </summary>
        protected virtual void OnDataItemRead()
        {
        }


        /// <summary>
        /// Method that sets up the DataItem
        /// </summary>
        /// <param name="dataItemName">The Data Item Name</param>
        public void SetDataItem(String dataItemName)
        {
            // The previous item is detached first so rebinding to another name does not leave two
            // items updating this control.
            if (this.DataItem != null)
            {
                this.DataItem.PropertyChanged -= OnDataItemPropertyChanged;
            }

            // Without a Controller the old item is detached but DataItem keeps pointing at it.
            if (Controller != null)
            {
                this.DataItem = Controller.GetOrCreateBindableDataItem(dataItemName) as DataItem;
                if (this.DataItem != null)
                {
                    this.DataItem.PropertyChanged += OnDataItemPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Generic Event Handler for the data item. Controls can add their own event handler using the method OnDataItemPropertyChanged or 
        /// simply uses UpdateText method.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">PropertyChanged event argument</param>
        protected virtual void OnDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // DataItem notifications can arrive off the UI thread; WPF properties may only be
            // touched on the dispatcher thread, so the work is marshalled there.
            if (this.Dispatcher.CheckAccess())
            {
                ProcessPropertyChanged(sender, e);
                return;
            }

            // Invoke is synchronous, so the raising thread waits until the UI thread has processed
            // the change.
            this.Dispatcher.Invoke(new PropertyChangedEventHandler(ProcessPropertyChanged), new object[] { sender, e });
        }

        /// <summary>
        /// Sets the text from the formatted value of the data item
        /// </summary>
        protected void UpdateText()
        {
            string formatter = GetFormatterType();
            string formatString = GetFormatString();

            // A device formatter is used only when a Device, a value and a formatter name exist;
            // GetFormatterType falls back to "Generic", so in practice the else branch runs when
            // Device, DataItem or its value is missing.
            if (Device != null && DataItem != null && DataItem.Value != null && !string.IsNullOrEmpty(formatter))
            {
                this.Text = Device.GetFormattedText(formatter, DataItem.Value, formatString);
            }
            else
            {
                // A null value shows as an empty string rather than the text "null".
                Text = (DataItem != null && DataItem.Value != null) ? DataItem.Value.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// Property Changed for the data item.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">PropertyChanged event argument</param>
        private void ProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DataItem di = sender as DataItem;

            if (di == null)
                return;

            // Enabled, Visible and Value are checked independently, and OnDataItemRead is called
            // for every notification, including ones matching none of them.
            if (e.PropertyName == "Enabled")
            {
                Enabled = di.Enabled;
            }

            if (e.PropertyName == "Visible")
            {
                Visible = di.Visible;
            }

            if (e.PropertyName == "Value")
            {
                UpdateText();
            }

            OnDataItemRead();
        }

        #endregion

        #region Formatter Properties
        /// <summary>
        /// Return the format string from the DataItem definition
        /// </summary>
        public virtual String GetFormatString()
        {
            String formatString = String.Empty;

            // DynamicPrecision from the DataItem definition overrides any DisplayFormat; this
            // check reads DataItem without a null check, so it needs a bound DataItem.
            if (this.Definition != null && !String.IsNullOrEmpty(this.DataItem.Definition.DynamicPrecision))
            {
                formatString = this.DataItem.Definition.DynamicPrecision;
                return formatString;

            }
            //Get the Display Format from the control or the data item definition
            if (this.Definition != null && !String.IsNullOrEmpty(this.Definition.DisplayFormat))
            {
                formatString = this.Definition.DisplayFormat;
            }
            else if (DataItem != null && DataItem.Definition != null && !String.IsNullOrEmpty(DataItem.Definition.DisplayFormat))
            {
                formatString = DataItem.Definition.DisplayFormat;
            }

            return formatString;
        }

        /// <summary>
        /// Used to get the Formatter type defined in ddconfig file for the labels
        /// </summary>
        public virtual String GetUnitFormatterType()
        {
            String unitFormat = String.Empty;
            PropertyDefinition unitPropertyDef;

            if (this.Definition != null && DataItem != null)
            {
                // This line needs a bound DataItem with a definition.
                unitPropertyDef = DataItem.Definition.GetElement("Unit") as PropertyDefinition;
                if (unitPropertyDef != null && unitPropertyDef.Value != null)
                {
                    VariableDefinition unitVariableDefinition = Device.FDADeviceConfiguration.GetVariableDefinition(unitPropertyDef.Value);
                    // Only a unit variable whose formatter is exactly "UnitFormatter" yields a
                    // formatter; any other formatter is ignored.
                    if (unitVariableDefinition != null && unitVariableDefinition.Formatter != null && (unitVariableDefinition.Formatter == "UnitFormatter"))
                    {
                        unitFormat = unitVariableDefinition.Formatter;
                        return unitFormat;
                    }

                }
            }
            // Returns null, not an empty string, when no unit formatter applies; callers check
            // with IsNullOrEmpty.
            return null;
        }

        /// <summary>
        /// Method that gets the formatter type. This method always first check the Class definition to return the formatter type.
        /// If the given definition does not contain a formatter type, we look for the dataitem definition. If the data item definition does not contain
        /// the formatter type, we return the generic formatter type.
        /// </summary>
        public String GetFormatterType()
        {
            string formatter = string.Empty;

            // Fallback order: control formatter, DataItem formatter, DataItem data type, then
            // "Generic", so the result is never empty.
            if (this.Definition != null && !String.IsNullOrEmpty(this.Definition.Formatter))
            {
                formatter = this.Definition.Formatter;
            }
            else if (this.DataItem != null && this.DataItem.Definition != null && !string.IsNullOrEmpty(this.DataItem.Definition.Formatter))
            {
                formatter = this.DataItem.Definition.Formatter;
            }
            else if (this.DataItem != null && this.DataItem.Definition != null && !string.IsNullOrEmpty(this.DataItem.Definition.DataType))
            {
                formatter = this.DataItem.Definition.DataType;
            }
            else
            {
                formatter = "Generic";
            }

            return formatter;
        }

        #endregion

        #region Resource file management

        /// <summary>
        /// gets image source from resource file
        /// </summary>
        /// <param name="resource">image filename</param>
        protected System.Windows.Media.ImageSource GetImageSource(String resource)
        {
            if ((Device == null) || (Device.Package == null))
            {
                return null;
            }

            // The stream is disposed when the using block ends, so CacheOption OnLoad decodes the
            // pixels while it is open.
            using (Stream imageStream = Device.Package.GetFileStream(resource))
            {
                //This is to identify if it is a Valid image or not
                if (imageStream != null)
                {
                    BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage();
                    bi.BeginInit();
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.StreamSource = imageStream;
                    bi.EndInit();
                    // Freezing lets the image be used from threads other than the one that created
                    // it.
                    bi.Freeze();
                    imageStream.Close();

                    return bi;
                }
                // A null stream means the resource was not found in the package; it is logged and
                // null is returned.
                _Log.Error(String.Format("DataControl::GetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", resource));
                return null;
            }
        }
        #endregion

        #region UI Property Helper Methods

        /// <summary>
        /// Helper Methods that assists in setting the margin from a margin string ("length,top,right,bottom").
        /// Delegates the actual implementation to the platform.
        /// </summary>
        /// <param name="ctrlDefinition">Control Definition we wish to set the Margin for.</param>
        protected void SetMargin(ControlDefinition ctrlDefinition)
        {
            if (String.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                _Log.Debug("DataControl::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }

            double left, top, right;
            double bottom = 0.0;
            // RemoveEmptyEntries drops empty parts, so "1,,2,3,4" gives four values and "1,2,3,,,"
            // gives three, which is rejected.
            string[] marginList = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            // covering when only one value is provided for margin.
            if ((marginList.Count() == 1))
            {
                if (!Double.TryParse(marginList[0].ToString(), out left))
                {
                    Logger.Debug(String.Format("TabItemControl::SetMargin: Failed to set Margin. Left margin data {0} is invalid", marginList[0]));
                    return;
                }
                this.Margin = new Thickness(left);
                return;
            }

            // Two or three values are rejected; only the first four of five or more are used, e.g.
            // "1,2,3,4,9" gives Thickness(1,2,3,4).
            if (marginList.Count() < 4)
            {
                _Log.Debug(String.Format("DataControl::SetMargin: Failed to set Margin for Control Definition {0}. Margin definition is invalid", ctrlDefinition.Name));
                return;
            }

            // Any part that fails to parse leaves the current Margin unchanged.
            if (!Double.TryParse(marginList[0].ToString(), out left))
            {
                _Log.Debug(String.Format("DataControl::SetMargin: Failed to set Margin for Control Definition {0}. Left margin data {1} is invalid", ctrlDefinition.Name, marginList[0]));
                return;
            }

            if (!Double.TryParse(marginList[1].ToString(), out top))
            {
                _Log.Debug(String.Format("DataControl::SetMargin: Failed to set Margin for Control Definition {0}. Top margin data {1} is invalid", ctrlDefinition.Name, marginList[1]));
                return;
            }

            if (!Double.TryParse(marginList[2].ToString(), out right))
            {
                _Log.Debug(String.Format("DataControl::SetMargin: Failed to set Margin for Control Definition {0}. Right margin data {1} is invalid", ctrlDefinition.Name, marginList[2]));
                return;
            }

            if (!Double.TryParse(marginList[3].ToString(), out bottom))
            {
                _Log.Debug(String.Format("DataControl::SetMargin: Failed to set Margin for Control Definition {0}. Bottom margin data {1} is invalid", ctrlDefinition.Name, marginList[3]));
                return;
            }

            this.Margin = new Thickness(left, top, right, bottom);
        }

        /// <summary>
        /// set the horizontal alignment
        /// </summary>
        /// <param name="hAlignment">horizontal alignment to be set </param>
        protected void SetHorizontalAlignment(String hAlignment)
        {
            if (!String.IsNullOrEmpty(hAlignment))
            {
                // Matching is case-insensitive; unknown values keep the current alignment.
                switch (hAlignment.ToLower())
                {
                    case "left":
                        this.HorizontalAlignment = HorizontalAlignment.Left;
                        break;

                    case "right":
                        this.HorizontalAlignment = HorizontalAlignment.Right;
                        break;

                    case "center":
                        this.HorizontalAlignment = HorizontalAlignment.Center;
                        break;

                    case "stretch":
                        this.HorizontalAlignment = HorizontalAlignment.Stretch;
                        break;
                }
            }
        }

        /// <summary>
        /// set the vertical alignment
        /// </summary>
        /// <param name="vAlignment">vertical alignment to be set</param>
        protected void SetVerticalAlignment(String vAlignment)
        {
            if (!String.IsNullOrEmpty(vAlignment))
            {
                // Matching is case-insensitive; unknown values keep the current alignment.
                switch (vAlignment.ToLower())
                {
                    case "bottom":
                        this.VerticalAlignment = VerticalAlignment.Bottom;
                        break;

                    case "center":
                        this.VerticalAlignment = VerticalAlignment.Center;
                        break;

                    case "stretch":
                        this.VerticalAlignment = VerticalAlignment.Stretch;
                        break;

                    case "top":
                        this.VerticalAlignment = VerticalAlignment.Top;
                        break;
                }
            }
        }

        /// <summary>
        /// To set ToolTip for the control 
        /// </summary>
        protected void SetToolTip()
        {
            if (Device == null)
            {
                _Log.Error(String.Format("DataControl :: SetToolTip : Failed to set tooltip for definition {0}. Device is Null", Definition));
                return;
            }

            if (Controller == null || Controller.ResourceProvider == null)
            {
                _Log.Error(String.Format("DataControl :: SetToolTip : Failed to set tooltip for definition {0}. Controller or ResourceProvider is Null", Definition));
                return;
            }

            // A description on the control wins over the DataItem's; the DataItem branch needs a
            // bound DataItem.
            if (!String.IsNullOrEmpty(this.Definition.Description))
            {
                this.ToolTip = this.Controller.ResourceProvider.GetString(Definition.Description);
            }
            else if ((this.DataItem.Definition != null) && (!String.IsNullOrEmpty(this.DataItem.Definition.Description)))
            {
                this.ToolTip = this.Controller.ResourceProvider.GetString(this.DataItem.Definition.Description);
            }
            else
            {
                // With no description a collapsed ToolTip is set, so no empty tooltip appears on
                // hover.
                ToolTip tTip = new ToolTip { Visibility = Visibility.Collapsed };
                this.ToolTip = tTip;
            }
        }

        #endregion

        #region Label Properties

        /// <summary>
        /// Data Members for the Labels
        /// </summary>
        private String _LabelText;

        /// <summary>
        /// Property that returns the text of the Label associated with the Control. Raises OnPropertyChanged() event whenever set.
        /// </summary>
        public String LabelText
        {
            get
            {
                return this._LabelText;
            }
            set
            {
                this._LabelText = value;
                OnPropertyChanged("LabelText");
            }
        }

        /// <summary>
        /// This method reads the labels using the definition on the label
        /// </summary>
        protected virtual void ApplyLabels()
        {
            if (Device == null)
            {
                _Log.Error(String.Format("DataControl :: ApplyLabels : Failed to apply label for definition {0}. Device is Null", Definition));
                return;
            }

            string label = string.Empty;

            //Label item defined at the Control level overwrites the data item definition 
            if (!String.IsNullOrEmpty(Definition.Label))
            {
                label = (!String.IsNullOrEmpty(this.Definition.Label)) ? this.Definition.Label : this.DataItem.Definition.Label;
            }
            else if (this.DataItem != null && this.DataItem.Definition != null && !String.IsNullOrEmpty(this.DataItem.Definition.Label))
            {
                label = this.DataItem.Definition.Label;
            }

            // The resource provider check runs after the label is chosen; with an empty label
            // GetString is still called with that empty id.
            if (Device.ResourceProvider == null)
            {
                _Log.Error(String.Format("DataControl :: ApplyLabels : Failed to apply label for definition {0}. Device ResourceProvider is Null", Definition));
                return;
            }

            LabelText = Device.ResourceProvider.GetString(label);
        }

        /// <summary>
        /// Allow public modification of the labelText
        /// </summary>
        /// <param name="text">Label text</param>
        public void SetLabelText(String text)
        {
            this.LabelText = text;
        }

        /// <summary>
        /// Data Item instance for the Label
        /// </summary>
        protected DataItem _LabelDataItem;

        /// <summary>
        /// Property that returns the Label DataItem and keeps its change handler attached.
        /// </summary>
        public DataItem LabelDataItem
        {
            get
            {
                return _LabelDataItem;
            }
            set
            {
                // The setter keeps exactly one handler attached to the current label item and none
                // to a replaced one.
                if (this._LabelDataItem != null)
                {
                    this._LabelDataItem.PropertyChanged -= _LabelDataItem_PropertyChanged;
                }

                this._LabelDataItem = value;

                if (this._LabelDataItem != null)
                {
                    this._LabelDataItem.PropertyChanged += _LabelDataItem_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Updates the label text when the value of the Label DataItem changes.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">PropertyChanged event argument</param>
        protected virtual void _LabelDataItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                DataItem dataItem = (sender as DataItem);

                if (dataItem != null)
                {
                    // The item's formatted Text is shown, not its raw Value.
                    LabelText = dataItem.Text;
                }
            }
        }


        /// <summary>
        /// Method that sets up the LabelDataItem
        /// </summary>
        /// <param name="labelItemName">Label Data Item Name</param>
        public void SetLabelDataItem(String labelItemName)
        {
            // Controller must be set; GetOrCreateBindableDataItem results that are not a DataItem
            // clear the label item.
            this.LabelDataItem = Controller.GetOrCreateBindableDataItem(labelItemName) as DataItem;
        }
        #endregion

        #region Disposable

        /// <summary>
        /// Overriden Dispose method to appropriately Dispose all the DataItem instances
        /// </summary>
        /// <param name="disposable">Indicator if the class can be disposed.</param>
        protected override void Dispose(bool disposable)
        {
            // Each item is detached before disposal so no late notification reaches a control
            // being disposed.
            if (disposable)
            {
                if (_UnitDataItem != null)
                {
                    _UnitDataItem.PropertyChanged -= OnUnitDataItemPropertyChanged;
                    _UnitDataItem.Dispose();
                    _UnitDataItem = null;
                }

                if (_DataItem != null)
                {
                    _DataItem.PropertyChanged -= OnDataItemPropertyChanged;
                    (_DataItem as IDisposable)?.Dispose();
                    _DataItem = null;
                }

                if (_LabelDataItem != null)
                {
                    _LabelDataItem.PropertyChanged -= _LabelDataItem_PropertyChanged;
                    _LabelDataItem.Dispose();
                    _LabelDataItem = null;
                }

                if (_LowerLimitDataItem != null)
                {
                    _LowerLimitDataItem.PropertyChanged -= LowerLimitDataItemPropertyChanged;
                    _LowerLimitDataItem.Dispose();
                    _LowerLimitDataItem = null;
                }

                if (_UpperLimitDataItem != null)
                {
                    _UpperLimitDataItem.PropertyChanged -= UpperLimitDataItemPropertyChanged;
                    _UpperLimitDataItem.Dispose();
                    _UpperLimitDataItem = null;
                }
            }

            // The base dispose runs last so the handlers above are removed while the base state is
            // still intact.
            base.Dispose(disposable);
        }

        #endregion
    }
}
