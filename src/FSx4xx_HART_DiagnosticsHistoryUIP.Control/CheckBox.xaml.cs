/*
 * Binds a WPF check box to one device data item and keeps the two in step in both directions.
 * Initialize gets the shared item from the controller and makes it the data context. It then sets
 * the label, enabled state, width, margin and visibility, and subscribes to item property changes
 * and language changes. A toggle goes through OnChecked or OnUnChecked to OnDataChanged, which
 * stores the user value and then does one of two things: it marks the item hot (yellow, unwritten)
 * when it differs from the device value, or, for auto-write or default definitions, writes it to
 * the device. Item Value changes are queued onto the UI thread and parsed back into the checked
 * state, and Dispose removes every subscription.
 */
namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media;
    using uFdiUIP.Core;
    using uFdiUIP.Core.Configuration;
    using uFdiUIP.Core.Log;
    using uFdiUIP.Core.Util;
    using uFdiUIP.DataTypes;
    using uFdiUIP.DataTypes.DataValues;
    using uFdiUIP.Core.Common;

    /// <summary>
    ///     CheckBox Control
    /// </summary>
    public partial class CheckBox : DataControl
    {
        #region Private Member Variables

        /// <summary>
        /// Instance of ImageSourece
        /// </summary>
        private ImageSource _Source;

        #endregion

        #region Properties

        /// <summary>
        /// True to enable false to disable the control
        /// </summary>
        public override bool Enabled
        {
            get
            {
                // The enabled state lives on the grid, so it covers the inner box and the status
                // image together.
                return this.CheckBoxGrid.IsEnabled;
            }

            set
            {
                // Off the UI thread the assignment is marshalled with a synchronous Invoke, so the
                // caller waits until the grid has been updated.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() => { this.CheckBoxGrid.IsEnabled = value; }));
                }
                else
                {
                    this.CheckBoxGrid.IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// Source of the image 
        /// </summary>
        /// <value>
        /// The image content.
        /// </value>
        public ImageSource Source
        {
            get
            {
                return this._Source;
            }

            set
            {
                this._Source = value;
                // Raising the change lets XAML bindings on Source refresh after Initialize assigns
                // it.
                this.OnPropertyChanged(nameof(this.Source));
            }
        }

        #endregion

        /// <summary>
        /// Instance of CheckBox Control
        /// </summary>
        public CheckBox()
        {
            this.InitializeComponent();
            // WPF raises these events whenever IsChecked changes, whether a user clicks or code
            // assigns it, so every programmatic IsChecked change below also runs OnDataChanged.
            this.CheckBoxText.Checked += this.OnChecked;
            this.CheckBoxText.Unchecked += this.OnUnChecked;
        }

        #region Methods

        /// <summary>
        /// Sets CheckBox status depending on True or false
        /// </summary>
        /// <param name="value">status of CheckBox</param>
        public void CheckBoxChecked(bool value)
        {
            // Both objects are written in the last branch, so the call only logs and returns when
            // either is missing; no exception reaches the caller.
            if(this.Definition == null || this.DataItem == null)
            {
                this._Log.Error("CheckBox:: CheckBoxChecked : Check Box Checked event failed. Definition or DataItem is Null", LogType.Azure);
            }
            
            else if (!Dispatcher.CheckAccess())
            {
                // Re-enters the same method on the UI thread, where the null checks run again
                // before anything is written.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.CheckBoxChecked(value);
                }));
            }
            else
            {
                if (value)
                {
                    // IsDefault is set before IsChecked on purpose: the Checked event fired by the
                    // IsChecked change runs OnDataChanged, which then sees IsDefault true and
                    // takes the device-write path instead of marking the item hot.
                    this.Definition.IsDefault = true;
                    this.CheckBoxText.IsChecked = true;
                }
                else
                {
                    this.Definition.IsDefault = false;
                    this.CheckBoxText.IsChecked = false;
                }

                // Checked and Value are assigned after the event handler has already run, so they
                // end up holding the plain bool whatever the handler did.
                this.DataItem.Checked = value;
                this.DataItem.Value = value;
            }
        }

        /// <summary>
        /// returns status of checkBox
        /// </summary>
        /// <returns></returns>
        public bool IsChecked()
        {
            // Off the UI thread the checked state is read on the UI thread and returned.
            if (!Dispatcher.CheckAccess())
            {
                // Dispatcher.Invoke returns object, so the bool produced on the UI thread is
                // unboxed here.
                return (bool)this.Dispatcher.Invoke(new Func<bool>(() =>
                {
                    return this.IsChecked();
                }));
            }

            // Nullable.Value needs IsChecked to be true or false; the indeterminate state (null)
            // is not expected here.
            return this.CheckBoxText.IsChecked.Value;
        }

        /// <summary>
        /// sets dataItem attributes with provided value
        /// </summary>
        /// <param name="value"></param>
        public void SetDataItemChecked(bool value)
        {
            // Value and DeviceValue are assigned below, so only the item itself must be set up
            // before the call goes ahead.
            if (this.DataItem == null)
            {
                // Logs and returns without touching the box.
                this._Log.Error("CheckBox:: SetDataItemChecked : Failed to set DataItem checked. DataItem is Null", LogType.Azure);
            }
            
            else if (!Dispatcher.CheckAccess())
            {

                this.Dispatcher.Invoke(new Action(() => { this.SetDataItemChecked(value); }));
            }
            else
            {
                // The chained assignment sets DataItem.Checked first and copies the same value
                // into IsChecked; if that changes the box, OnDataChanged runs before Value and
                // DeviceValue are updated on the next two lines.
                this.CheckBoxText.IsChecked = this.DataItem.Checked = value;
                this.DataItem.Value = value;
                // Value and DeviceValue end up equal, so a later comparison in OnDataChanged finds
                // no difference and leaves the item not hot.
                this.DataItem.DeviceValue = value;
            }
        }

        /// <summary>
        /// Set DataItem to true or false depending uped value passed
        /// </summary>
        /// <param name="value">value to be set</param>
        public void SetDataItemEnabled(bool value)
        {
            if(this.DataItem == null)
            {
                this._Log.Error("CheckBox:: SetDataItemChecked : Failed to set DataItem. DataItem is Null", LogType.Azure);
            }
            
            else if (!Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => { this.SetDataItemEnabled(value); }));
            }
            else
            {
                // Both the visible box and the item's own flag are set, so the item reports the
                // same enabled state the user sees.
                this.CheckBoxText.IsEnabled = value;
                this.DataItem.Enabled = value;
            }
        }

        /// <summary>
        /// sets background color to Transparent and sets default status to false
        /// </summary>
        public void SetBackgroundempty()
        {
            // May be called from OnProcessPropertyChanged on the UI thread or from elsewhere; off
            // the UI thread it re-enters through a synchronous Invoke.
            if (!Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.SetBackgroundempty();
                }));
            }
            else
            {
                // A null background removes the yellow hot marker, and the item goes back to the
                // IsDefault status.
                this.CheckBoxText.Background = null;
                this.DataItem.Status = IOStatus.IsDefault;
            }
        }

        /// <summary>
        /// Called when check box is unchecked and sets the tooltip
        /// </summary>
        /// <param name="sender">sender instance</param>
        /// <param name="e">object of RoutedEventArgs</param>
        private void OnUnChecked(object sender, RoutedEventArgs e)
        {
            // The default argument false makes OnDataChanged store the box state as a user value;
            // the tooltip is read afterwards because OnDataChanged may change the item's status.
            this.OnDataChanged();
            StatusImage.ToolTip = this.DataItem.StatusToolTip;
        }

        /// <summary>
        /// Called when checkbox is checked and sets the toolTip
        /// </summary>
        /// <param name="sender">Object of sender</param>
        /// <param name="e">object of RoutedEventArgs</param>
        private void OnChecked(object sender, RoutedEventArgs e)
        {
            this.OnDataChanged();
            // Same order as for uncheck: update the item first, then show its status tooltip.
            StatusImage.ToolTip = this.DataItem.StatusToolTip;
        }

        /// <summary>
        /// Initially bind the definition's data item and resource keys into control
        /// </summary>
        public override void Initialize()
        {
            
            // Each guard only logs; the control then stays unbound with DataItem unset, and no
            // subscriptions are made.
            if (this.Device == null || this.Device.Package == null || this.Device.ResourceProvider == null)
            {
                this._Log.Error("CheckBox:: Initialize : Failed to initialize. Device is Null", LogType.Azure);
            }
            else if (this.Controller == null || this.Controller.ResourceProvider == null || this.Definition == null)
            {
                this._Log.Error("CheckBox:: Initialize : Failed to initialize. Controller or Definition is Null", LogType.Azure);
            }
            else
            {
                // The controller hands out one bindable item per definition data item, so several
                // controls can share it.
                this.DataItem = Controller.GetOrCreateBindableDataItem(Definition.DataItem) as DataItem;
                // OnDataChanged later reads the item back through DataContext, so this assignment
                // and DataItem point to the same object.
                this.DataContext = this.DataItem;
                this.DataItem.Status = IOStatus.Init;
                this.Source = this.DataItem.Source;
                this.StatusImage.ToolTip = this.DataItem.StatusToolTip;

                // The control's own label wins; the data item definition's label is the fallback,
                // and with neither the content is left unchanged.
                if (!string.IsNullOrEmpty(this.Definition.Label))
                {
                    this.CheckBoxText.Content = this.Device.ResourceProvider.GetString(this.Definition.Label);
                }
                else if (this.DataItem.Definition != null)
                {
                    this.CheckBoxText.Content = this.Device.ResourceProvider.GetString(this.DataItem.Definition.Label);
                }

                this.CheckBoxText.IsEnabled = this.Definition.Enabled;
                // IsDefault forces the box on, which raises Checked and so runs OnDataChanged on
                // the write path; otherwise the current state is kept.
                this.CheckBoxText.IsChecked = this.Definition.IsDefault ? true : this.CheckBoxText.IsChecked;

                // handling the width
                if (this.Definition.Width != -1)
                {
                    // A width of -1 leaves sizing to layout; for example 120 sets both the control
                    // and the inner box to 120.
                    this.Width = this.Definition.Width;
                    this.CheckBoxText.Width = this.Definition.Width;
                }

                // SetToolTip runs for every definition, but a margin is only applied when the
                // definition is a CheckBoxDefinition.
                CheckBoxDefinition checkBoxDefinition = this.Definition as CheckBoxDefinition;
                this.SetToolTip();
                if (checkBoxDefinition != null)
                {
                    this.SetMargin(checkBoxDefinition);
                }

                // Subscribing only after the initial state is set means the assignments above are
                // not reported back through OnProcessPropertyChanged.
                this.DataItem.PropertyChanged += this.OnDataItemPropertyChanged;

                // Visibilty changes.
                this.CheckBoxText.Visibility = this.Definition.Visible ? Visibility.Visible : Visibility.Collapsed;
                this.CheckBoxText.Visibility = this.Definition.Visible ? Visibility.Visible : Visibility.Collapsed;
                this.StatusImage.Visibility = this.Definition.Visible ? Visibility.Visible : Visibility.Collapsed;

                // When an EnableIf expression is given and the device's feature set does not match
                // it, the control and the box are both disabled, whatever Definition.Enabled said.
                if (!string.IsNullOrEmpty(this.Definition.EnableIf))
                {
                    if (!this.Device.IsFeatureSetMatch(this.Definition.EnableIf))
                    {
                        this.IsEnabled = false;
                        this.CheckBoxText.IsEnabled = false;
                        this.CheckBoxText.IsEnabled = false;
                    }
                }

                // This overrides the Visible-based setting above, so the status image ends up
                // shown exactly when the definition is enabled.
                this.StatusImage.Visibility = this.Definition.Enabled ? Visibility.Visible : Visibility.Collapsed;
                // Dispose removes this handler, so a disposed control no longer receives language
                // changes.
                this.Device.ResourceProvider.LanguageChanged += this.OnLanguageChanged;
            }
        }

        /// <summary>
        /// Called when resource provider language changed
        /// </summary>
        /// <param name="culture">apply culture as per the resource language.</param>
        private void OnLanguageChanged(string culture)
        {
            // The language is reapplied only through the resource provider; the culture argument
            // is used just in the error message.
            if (this.Device == null || this.Device.ResourceProvider == null || this.Definition == null)
            {
                this._Log.Error(string.Format("CheckBox:: ResourceProviderLanguageChanged : Failed to get string {0} from resource provider. Device or Definition is Null", culture), LogType.Azure);
            }
            else
            {
                // The labels are re-read in the order Initialize takes them: the control's own
                // label first, else the one from the data item definition.
                if (!string.IsNullOrEmpty(this.Definition.Label))
                {
                    this.CheckBoxText.Content = this.Device.ResourceProvider.GetString(this.Definition.Label);
                }
                else if (this.DataItem != null && this.DataItem.Definition != null)
                {
                    this.CheckBoxText.Content = this.Device.ResourceProvider.GetString(this.DataItem.Definition.Label);
                }
            }
        }

        /// <summary>
        /// Called when dataItem is changed 
        /// </summary>
        /// <param name="sender">object of sender.</param>
        /// <param name="e"> object of PropertyChangedEvents</param>
        protected override void OnDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // BeginInvoke queues the work on the UI thread and returns at once, so the thread
            // raising the change never blocks; the sender and arguments travel in the object
            // array.
            this.Dispatcher.BeginInvoke(
                (Action<object, PropertyChangedEventArgs>)this.OnProcessPropertyChanged,
                new object[] { sender, e });
        }

        /// <summary>
        /// Process Property Changed Event
        /// </summary>
        /// <param name="sender">DataItem type object</param>
        /// <param name="e">Properties value Changed</param>
        private void OnProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cast result is used only for the null check and for Visible; the Value branch
            // reads this.DataItem instead.
            DataItem dataItem = sender as DataItem;

            if(dataItem == null)
            {
                this._Log.Error("CheckBox:: ProcessPropertyChanged : Failed to typecast sender as DataItem. DataItem is Null", LogType.Azure);
            }
            else
            {
                // Example: Value 1 becomes "true" and checks the box, while a Value of "abc" fails
                // TryParse, which sets checkBoxState to false and unchecks the box.
                if (e.PropertyName == nameof(DataItem.Value))
                {
                    if(this.DataItem.Value == null)
                    {
                        this._Log.Error("CheckBox:: ProcessPropertyChanged : Process Property changed failed. DataItem value is Null", LogType.Azure);
                        // A null Value leaves the box and Checked untouched.
                        return;
                    }

                    bool checkBoxState = true;
                    string checkVal = string.Empty;

                    if (this.DataItem.Value.ToString() == "1" || this.DataItem.Value.ToString() == "0")
                    {
                        checkVal = this.DataItem.Value.ToString() == "1" ? "true" : "false";
                    }
                    else
                    {
                        checkVal = this.DataItem.Value.ToString();
                    }

                    // TryParse always overwrites checkBoxState, so the initial true is never what
                    // gets applied; a failure only goes to the debug log.
                    if(!bool.TryParse(checkVal, out checkBoxState))
                    {
                        this._Log.Debug(string.Format("CheckBox:: ProcessPropertyChanged :Failed to get converted value. Value {0} is not able to convert to bool type", this.DataItem.Value));
                    }

                    this.DataItem.Checked = checkBoxState;
                    // If this changes the box, the Checked or Unchecked handler runs OnDataChanged
                    // with result false before the lines below.
                    this.CheckBoxText.IsChecked = this.DataItem.Checked;

                    if (!checkBoxState)
                    {
                        // An unchecked result reruns OnDataChanged with result true, which
                        // recomputes hot state and status without storing a user value.
                        this.OnDataChanged(true);
                    }
                }
                // A separate check rather than else: each event names one property, so at most one
                // of the two branches runs.
                if (e.PropertyName == nameof(DataItem.IsHot))
                {
                    // Visibility follows the sender each time hotness changes.
                    this.Visible = dataItem.Visible;
                    if (!this.DataItem.IsHot)
                    {
                        this.SetBackgroundempty();
                    }
                    else
                    {
                        // Yellow is the hot marker, the same brush OnDataChanged uses when device
                        // and controller values differ.
                        this.CheckBoxText.Background = new SolidColorBrush(Colors.Yellow);
                    }
                }
            }
        }

        /// <summary>
        /// Called when Check Box value is changed.
        /// </summary>
        /// <param name="result">either true or false</param>
        private void OnDataChanged(bool result = false)
        {
            // Reads the item through DataContext, which Initialize set to the same object as
            // DataItem.
            DataItem dataItem = this.DataContext as DataItem;

            if(dataItem == null)
            {
                this._Log.Error("CheckBox:: OnDataChanged : Failed to typecast DataContext as DataItem. DataItem is Null", LogType.Azure);
            }
            else
            {
                if (!result)
                {
                    // result true means the change came from the device side, so it is not
                    // recorded as a user value.
                    dataItem.SetUserValue(this.CheckBoxText.IsChecked);
                }

                // The item's Checked flag always follows the box after a change, whichever branch
                // runs below.
                dataItem.Checked = (bool)this.CheckBoxText.IsChecked;
                CheckBoxDefinition checkBoxDefinition = this.Definition as CheckBoxDefinition;


                if (checkBoxDefinition == null)
                {
                    this._Log.Error(string.Format("CheckBox:: OnDataChanged : Failed to typecast Control definition {0} to CheckBox Definition. CheckBox Definition is Null", this.Definition), LogType.Azure);
                }
                else if (!checkBoxDefinition.AutoWrite && !this.Definition.IsDefault)
                {
                    bool deviceValue;
                    bool controllerValue = true;
                    string deviceValueText = string.Empty;
                    string controllerValueText = string.Empty;

                    // The device value is needed for the comparison, so without it nothing is
                    // marked.
                    if (this.DataItem == null || this.DataItem.DeviceValue == null)
                    {
                        this._Log.Error(string.Format("CheckBox:: OnDataChanged : Data Changed event failed for Definition {0}. DataItem is Null", this.Definition), LogType.Azure);
                    }
                    else
                    {
                        // Numeric text is turned into bool text first; for example DeviceValue 1
                        // and Value false give "true" and "false", which differ and make the item
                        // hot.
                        if (this.DataItem.DeviceValue.ToString() == "1" || this.DataItem.DeviceValue.ToString() == "0")
                        {
                            deviceValueText = this.DataItem.DeviceValue.ToString() == "1" ? "true" : "false";
                        }
                        else
                        {
                            deviceValueText = this.DataItem.DeviceValue.ToString();
                        }

                        if (this.DataItem.Value.ToString() == "1" || this.DataItem.Value.ToString() == "0")
                        {
                            controllerValueText = this.DataItem.Value.ToString() == "1" ? "true" : "false";
                        }
                        else
                        {
                            controllerValueText = this.DataItem.Value.ToString();
                        }

                        // On a parse failure TryParse leaves the value false, so unparsable text
                        // counts as false in the comparison.
                        if (!bool.TryParse(deviceValueText, out deviceValue))
                        {
                            this._Log.Debug(string.Format("CheckBox:: OnDataChanged :Failed to get converted value. Value {0} is not able to convert to bool type", this.DataItem.DeviceValue));
                        }

                        if (!bool.TryParse(controllerValueText, out controllerValue))
                        {
                            this._Log.Debug(string.Format("CheckBox:: OnDataChanged :Failed to get converted value. Value {0} is not able to convert to bool type", this.DataItem.Value));
                        }

                        if (this.Device == null)
                        {
                            this._Log.Error(string.Format("CheckBox:: OnDataChanged : Data Changed event failed for Definition {0}. Device is Null", this.Definition), LogType.Azure);
                        }
                        else    
                        {
                            // Both item references are set; they normally point to the same object
                            // through DataContext.
                            if (deviceValue != controllerValue)
                            {
                                this.DataItem.IsHot = dataItem.IsHot = true;
                                this.CheckBoxText.Background = new SolidColorBrush(Colors.Yellow);
                                this.DataItem.Status = IOStatus.UnWritten;
                            }
                            else if (this.DataItem.Definition.StorageType == "Dynamic" && this.Definition.IsDynamic)
                            {
                                this.DataItem.IsHot = dataItem.IsHot = false;
                                this.CheckBoxText.Background = null;
                                this.DataItem.Status = IOStatus.NotInUse;
                            }
                            else
                            {
                                // Equal values otherwise clear the hot flag and the yellow
                                // background.
                                this.DataItem.IsHot = dataItem.IsHot = false;
                                this.CheckBoxText.Background = null;
                                this.DataItem.Status = this.DataItem.Definition.StorageType == "Dynamic" && this.Definition.IsDynamic ? IOStatus.NotInUse : this.DataItem.Status = IOStatus.IsDefault;
                            }
                        }
                    }
                }
                else
                {
                    if (this.Device == null || this.DataItem == null || this.Controller == null || this.Controller.Widget == null)
                    {
                        this._Log.Error("CheckBox:: OnDataChanged : Process Property changed failed. Device or DataItem is Null", LogType.Azure);
                    }
                    else
                    {
                        
                        // The write uses the widget's current mode at normal priority.
                        OperationContext operationContext = new OperationContext()
                        {
                            OperationMode = this.Controller.Widget.Mode,
                            Priority = Priorities.Normal
                        };

                        DpiList<WriteSpecifier> writeSpecifierList = new DpiList<WriteSpecifier>();
                        // Converts Value into a typed DataValue using the item definition's data
                        // type; if no conversion is possible, nothing is written and nothing is
                        // logged.
                        DataValue dataValue = DataValue.GetDataValue(DPIUtility.GetDataType(this.DataItem.Definition.DataType), this.DataItem.Value);
                        if (dataValue == null)
                        {
                            return;
                        }

                        // One write specifier, keyed by the definition name, carries the single
                        // value.
                        writeSpecifierList.Add(new WriteSpecifier(this.DataItem.Definition.Name, dataValue));
                        // The result is handled in the callback; a null response leaves the item
                        // unchanged.
                        this.Device.Write(operationContext, writeSpecifierList, writeResponse =>
                        {
                            if (writeResponse == null)
                            {
                                return;
                            }

                            // Find returns the first result with a bad status, or null when every
                            // result is good.
                            WriteResult writeResult = writeResponse.Find(W => W.IsStatusBad());

                            if (writeResult == null)
                            {
                                // A fully good write clears the hot flag and yellow marker and
                                // resets the status to IsDefault.
                                this.DataItem.IsHot = dataItem.IsHot = false;
                                this.CheckBoxText.Background = null;
                                this.DataItem.Status = IOStatus.IsDefault;
                            }
                            else
                            {
                                // A bad status is only logged; the item keeps its hot flag and
                                // status.
                                this._Log.Error(string.Format("CheckBox:: OnDataChanged : DataItem {0} not able to write. Status Code is Bad", this.DataItem.Name));
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Called when check box is disposes
        /// </summary>
        /// <param name="disposable">bool value to true to dispose</param>
        protected override void Dispose(bool disposable)
        {
            // Managed cleanup runs only when disposing is requested; the base call below runs in
            // both cases.
            if (disposable)
            {
                // Removing these handlers stops box, provider and item events from reaching a
                // disposed control.
                this.CheckBoxText.Checked -= this.OnChecked;
                this.CheckBoxText.Unchecked -= this.OnUnChecked;

                if (this.Device != null && this.Device.ResourceProvider != null)
                {
                    this.Device.ResourceProvider.LanguageChanged -= this.OnLanguageChanged;
                }

                if (this.DataItem != null)
                {
                    this.DataItem.PropertyChanged -= this.OnDataItemPropertyChanged;
                }

                if (this.CheckBoxGrid != null)
                {
                    // The names are removed from the XAML name scope and the box from the grid
                    // before the fields are cleared.
                    this.UnregisterName("StatusImage");
                    this.CheckBoxGrid.Children.Remove(this.CheckBoxText);
                    this.UnregisterName("CheckBoxText");
                    this.CheckBoxText = null;
                    this.UnregisterName("CheckBoxGrid");
                    this.CheckBoxGrid = null;
                }

                // Dropping the definition and controller references releases them along with the
                // control.
                this.Definition = null;
                this.Controller = null;
            }

            // The base class finishes its own disposal after the control's cleanup.
            base.Dispose(disposable);
        }
        
        #endregion
    }
}
