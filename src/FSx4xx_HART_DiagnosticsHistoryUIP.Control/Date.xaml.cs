/*
 * A WPF date field that shows a definition-driven data item in a DatePickerControl named DateText,
 * arranges a label, a status image and the picker in a grid according to a style, tints the field
 * while an edit is pending and writes picked dates back into the data item with a status.
 * Initialize needs Definition, Controller and its ResourceProvider set; it derives ControlType
 * from the definition's runtime type, lets ApplyControlState place the elements, and subscribes to
 * DataItem.PropertyChanged, which Dispose removes again. Typing, Back or Delete, and pasting mark
 * the item hot, ProcessPropertyChanged recolors on IsHot, and OnComboSelectionChanged compares the
 * picked date with the current, stored and device values to choose a user value and an IOStatus.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using uFdiUIP.Core;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Log;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Interaction logic for Date.xaml
    /// </summary>
    public partial class Date : DataControl
    {
        /// <summary>
        /// Date Control constructor.
        /// </summary>
        public Date()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Enabled - to Enable or Disable control.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                // Reflects only the picker's enabled state, not that of the label or the status
                // image.
                return DateText.IsEnabled;
            }

            set
            {
                // The setter may be called from a worker thread, and WPF elements may only be
                // touched on their dispatcher thread, so it marshals synchronously with Invoke; a
                // direct write off-thread would throw InvalidOperationException.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        DateText.IsEnabled = value;
                    }));
                }
                else
                {
                    DateText.IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// Prepare the Date Control for display.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // On this early return the control keeps its markup layout, gets no tooltip or style
            // and never subscribes to the data item.
            if (Definition == null || Controller == null || Controller.ResourceProvider == null)
            {
                _Log.Error("Date:: Initialize : Failed to Initialize. Definition OR Controller is Null", LogType.FileAndServer);
                return;
            }

            if (DataItem != null)
            {
                // Marks the item as Updating before layout; later handlers move it to Enable,
                // Updated or InvalidOp.
                DataItem.Status = IOStatus.Updating;
            }

            // Must run before ApplyControlState, which switches on the ControlType set here.
            SetDefinitionType();
            SetBackGround();
            // A definition width of -1 means unspecified and falls back to 200, so -1 gives 200
            // while 150 stays 150.
            DateText.Width = Definition.Width != -1 ? Definition.Width : 200;
            SetMargin(Definition);
            // Relies on the guard above, since SetToolTip reads Controller.ResourceProvider
            // without checking it.
            SetToolTip();
            ApplyControlState();
            // Makes bindings in the markup resolve against this control's own properties.
            DataContext = this;
            if (this.DataItem != null)
            {
                // The same handler is detached in Dispose, which breaks the link from the data
                // item back to this control.
                this.DataItem.PropertyChanged += this.OnDataItemPropertyChanged;
            }
        }

        /// <summary>
        /// Tooltip
        /// </summary>
        private void SetToolTip()
        {
            // Without a device no tooltip is set, even when a description exists.
            if (Device == null)
            {
                _Log.Error(string.Format("Date :: SetToolTip : Failed to set tooltip for definition {0}. Device is Null", Definition), LogType.FileAndServer);
                return;
            }

            // The data item's definition description wins over the control's; either is a resource
            // key resolved through GetString, and when both are empty the tooltip is left as it
            // was.
            if (DataItem != null && DataItem.Definition != null && !string.IsNullOrEmpty(DataItem.Definition.Description))
            {
                DateText.ToolTip = Controller.ResourceProvider.GetString(DataItem.Definition.Description);
            }
            else if (!string.IsNullOrEmpty(Definition.Description))
            {
                DateText.ToolTip = Controller.ResourceProvider.GetString(Definition.Description);
            }
        }

        /// <summary>
        /// Set the SetDefinitionType from Definition.
        /// </summary>
        private void SetDefinitionType()
        {
            // The first matching check wins; a definition matching none leaves ControlType as it
            // was, and ApplyControlState then places nothing.
            if (Definition is WaveDateDefinition)
            {
                ControlType = ControlStyle.Wave;
            }
            else if (Definition is LineDateDefinition)
            {
                ControlType = ControlStyle.Line;
            }
            else if (Definition is DateDefinition)
            {
                ControlType = ControlStyle.Plain;
            }
        }

        /// <summary>
        /// Set the SetBackGround from Definition.
        /// </summary>
        private void SetBackGround()
        {
            if (Definition != null && !string.IsNullOrEmpty(Definition.Background))
            {
                var convertFromString = new BrushConverter();
                // BrushConverter accepts color strings such as "#EDEDED" or color names; a string
                // it cannot parse makes ConvertFrom throw, and nothing here catches it.
                var convertFromStringbr = (Brush)convertFromString.ConvertFrom(Definition.Background);
                DateText.Background = convertFromStringbr;
            }
        }

        /// <summary>
        /// Used to set Control Style
        /// </summary>
        protected override void ApplyControlState()
        {
            switch (ControlType)
            {
                case ControlStyle.Line:
                    SetLineStyle();
                    break;
                case ControlStyle.Wave:
                    SetWaveStyle();
                    break;
                case ControlStyle.Plain:
                    SetPlainStyle();
                    break;
                default:
                    // Any other style keeps the grid placement given in the markup.
                    break;
            }
        }

        /// <summary>
        /// On Data Changed
        /// </summary>
        private void OnDataChanged()
        {
            if (this.DataItem != null)
            {
                // Only flags the item; the yellow tint follows through ProcessPropertyChanged if
                // the item raises PropertyChanged for IsHot.
                this.DataItem.IsHot = true;
            }
        }

        /// <summary>
        /// Set Wave Style
        /// </summary>
        private void SetWaveStyle()
        {
            // Wave style is a two-row layout: the label on row 0 spans columns 1 and 2, and the
            // status image and picker sit below on row 2.
            Label.Width = 180d;
            Label.Margin = new Thickness(4, 0, 0, 0);
            Grid.SetColumn(Label, 1);
            Grid.SetRow(Label, 0);
            Grid.SetColumnSpan(Label, 2);
            if (StatusImage.Visibility == Visibility.Visible)
            {
                Grid.SetColumn(StatusImage, 0);
                Grid.SetRow(StatusImage, 2);
            }
            else
            {
                Grid.SetColumn(StatusImage, 0);
                Grid.SetRow(StatusImage, 2);
            }

            Grid.SetColumn(DateText, 1);
            Grid.SetRow(DateText, 2);
        }

        /// <summary>
        /// Set Line Style
        /// </summary>
        private void SetLineStyle()
        {
            // Line style puts label, status image and picker side by side on row 0 in columns 0, 1
            // and 2.
            Grid.SetColumn(Label, 0);
            Grid.SetRow(Label, 0);
            Grid.SetColumn(StatusImage, 1);
            Grid.SetRow(StatusImage, 0);
            Grid.SetColumn(DateText, 2);
            Grid.SetRow(DateText, 0);
        }

        /// <summary>
        /// Set Plain Style
        /// </summary>
        private void SetPlainStyle()
        {
            // Plain style hides the label, puts the status image and the picker in the same cell
            // and lets the picker span four columns.
            Label.Visibility = Visibility.Collapsed;
            Grid.SetColumn(StatusImage, 0);
            Grid.SetRow(StatusImage, 0);
            Grid.SetColumn(DateText, 0);
            Grid.SetRow(DateText, 0);
            Grid.SetColumnSpan(DateText, 4);
        }

        /// <summary>
        /// DisposeLogic - to Release resources
        /// </summary>
        /// <param name="disposable">disposable</param>
        protected override void Dispose(bool disposable)
        {
            // Event handlers are detached only on the managed path, where disposable is true.
            if (disposable)
            {
                if (this.DataItem != null)
                {
                    this.DataItem.PropertyChanged -= this.OnDataItemPropertyChanged;
                }

                DateText.PreviewTextInput -= this.OnDatePreviewTextInput;
                DateText.SelectedDateChanged -= this.OnComboSelectionChanged;
            }

            // The base class is disposed last, after this control's own handlers are gone.
            base.Dispose(disposable);
        }

        /// <summary>
        /// Checks for theDataItem Property changed.
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">Property changed Pevent</param>
        protected override void OnDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // PropertyChanged may be raised on any thread; Invoke blocks the raising thread until
            // the UI thread has handled the change.
            if (Dispatcher.CheckAccess())
            {
                this.ProcessPropertyChanged(sender, e);
            }
            else
            {
                Dispatcher.Invoke(
                  new PropertyChangedEventHandler(this.ProcessPropertyChanged),
                  new[] { sender, e });
            }
        }

        /// <summary>
        /// Processes the DataItem Property
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">Property changed Pevent</param>
        private void ProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsHot changes are handled; every other property name is ignored.
            if (e.PropertyName == "IsHot")
            {
                // Three colorings: hot gives yellow, not hot with a disabled definition gives gray
                // #EDEDED, otherwise white. TextBox is filled only once DatePickerControl has
                // rendered, so before that only the picker background changes and Status is not
                // reset.
                if (DataItem.IsHot)
                {
                    DateText.Background = Brushes.Yellow;
                    if (DateText.TextBox != null)
                    {
                        DateText.TextBox.Background = Brushes.Yellow;
                        DateText.TextBox.BorderBrush = Brushes.Yellow;
                    }
                }
                else if (Definition != null && Definition.Enabled == false)
                {
                    var convertFromString = new BrushConverter();
                    var convertFromStringbr = (Brush)convertFromString.ConvertFrom("#EDEDED");
                    DateText.Background = convertFromStringbr;
                    if (DateText.TextBox != null)
                    {
                        DateText.TextBox.BorderBrush = convertFromStringbr;
                        DateText.TextBox.Background = convertFromStringbr;
                        DataItem.Status = IOStatus.Enable;
                    }
                }
                else
                {
                    DateText.Background = Brushes.White;
                    if (DateText.TextBox != null)
                    {
                        DateText.TextBox.BorderBrush = Brushes.White;
                        DateText.TextBox.Background = Brushes.White;
                        DataItem.Status = IOStatus.Enable;
                    }
                }
            }
        }

        /// <summary>
        /// On Data Preview Text Input
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">TextCompositionEventArgs</param>
        private void OnDatePreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any typed character counts as an edit and marks the item hot.
            this.OnDataChanged();
        }

        /// <summary>
        /// On Combo Selection Changed
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void OnComboSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The sender is expected to be a DatePickerControl; its SelectedDate is read right
            // after the cast.
            var current = sender as DatePickerControl;
            DateTime? selectedDate = current.SelectedDate;
            // A cleared selection or a missing item ends the handler before any status change.
            if (this.DataItem == null || !selectedDate.HasValue)
            {
                return;
            }

            // Assumes the item is a DateDataItem; any other type makes this cast throw
            // InvalidCastException.
            var currentValue = ((DateDataItem)this.DataItem).GetCurrentDataItem();
            // The else branch runs when no date is stored yet (DateTime.MinValue).
            if (currentValue != DateTime.MinValue)
            {
                // With no device value but an existing user value, a picked date that differs from
                // the current one replaces the user value.
                if (this.DataItem.DeviceValue == null && this.DataItem.UserValue != null)
                {
                    if (selectedDate != currentValue)
                    {
                        this.DataItem.SetUserValue(selectedDate);
                    }
                }

                // From here on both Value and DeviceValue are required; if either is missing the
                // handler logs and returns without touching Status.
                if (this.DataItem.Value == null || this.DataItem.DeviceValue == null)
                {
                    _Log.Error("Date :: OnComboSelectionChanged : Combo Selection changed event failed. Value or Device Value is Null", LogType.FileAndServer);
                    return;
                }

                DateTime valueDate;
                // On a failed parse valueDate keeps DateTime.MinValue, and the comparison below still
                // runs.
                if (!DateTime.TryParse(this.DataItem.Value.ToString(), out valueDate))
                {
                    _Log.Error(string.Format("Date :: OnComboSelectionChanged : Combo Selection changed event failed. Failed to convert Date value to DateTime format.", this.DataItem.Value), LogType.FileAndServer);
                }

                DateTime deviceValueDate;
                // Parsed in the same way as Value; a failure leaves DateTime.MinValue and is only
                // logged.
                if (!DateTime.TryParse(this.DataItem.DeviceValue.ToString(), out deviceValueDate))
                {
                    _Log.Error(string.Format("Date :: OnComboSelectionChanged : Combo Selection changed event failed. Failed to convert Date device value to DateTime format.", this.DataItem.DeviceValue), LogType.FileAndServer);
                }

                // When the item's value and device value parse to the same day, the pending edit
                // is cleared and the item is enabled again.
                if (selectedDate.HasValue && valueDate == deviceValueDate && this.DataItem.IsHot)
                {
                    this.DataItem.IsHot = false;
                    this.DataItem.Status = IOStatus.Enable;
                }

                // The pick is kept only if it differs from the current date and the value still
                // differs from the device value, e.g. current D1, picked D2, Value D3 and
                // DeviceValue D1 calls SetUserValue with D2.
                if ((selectedDate != currentValue) && valueDate != deviceValueDate)
                {
                    this.DataItem.SetUserValue(selectedDate);
                }
            }
            else if (currentValue == DateTime.MinValue)
            {
                ((DateDataItem)this.DataItem).SetCurrentDataItem((DateTime)selectedDate);
            }

            // Reached after either branch above; without a device the status below is not updated.
            if (Device == null)
            {
                _Log.Error(string.Format("Date :: OnComboSelectionChanged : Combo Selection changed event failed for definition {0}. Device is Null", Definition), LogType.FileAndServer);
                return;
            }

            // The variable definition is looked up by the data item's name in the device
            // configuration.
            var variableDefinition = Device.FDADeviceConfiguration.GetVariableDefinition(this.DataItem.Name);
            if (variableDefinition == null)
            {
                _Log.Error(string.Format("Date:: OnComboSelectionChanged : Combo Selection changed event failed for definition {0}. Failed to get variable definition for {1}", Definition, this.DataItem.Name), LogType.FileAndServer);
                return;
            }

            // Status rule: a hot item is InvalidOp; otherwise Updated when the variable storage is
            // "Dynamic" and the definition is dynamic, else Enable.
            if (this.DataItem.IsHot)
            {
                this.DataItem.Status = IOStatus.InvalidOp;
            }
            else
            {
                if (variableDefinition.StorageType == "Dynamic" && Definition.IsDynamic)
                {
                    this.DataItem.Status = IOStatus.Updated;
                }
                else
                {
                    this.DataItem.Status = IOStatus.Enable;
                }
            }
        }

        /// <summary>
        /// On Date PreviewKey Down
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">KeyEventArgs</param>
        private void OnDatePreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Back and Delete raise no PreviewTextInput, so they are caught here; as a preview
            // event it fires before the key is applied, so the text passed on is the text before
            // the deletion.
            if (Key.Back == e.Key || Key.Delete == e.Key)
            {
                this.OnDataChanged();
                this.DataItem?.SetUserChangedValue(DateText.Text);
            }
        }

        /// <summary>
        /// On Date Paste
        /// </summary>
        /// <param name="sender">object sender</param>
        ///  <param name="e">DataObject</param>
        private void OnDateTextPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Only string data counts as a paste, and empty text is ignored; DateText.Text is read
            // before the pasted text is inserted.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = e.DataObject.GetData(typeof(string)) as string;

                if (!string.IsNullOrEmpty(text))
                {
                    this.OnDataChanged();
                    this.DataItem?.SetUserChangedValue(DateText.Text);
                }
            }
        }

        /// <summary>
        /// On Date value change focus lost
        /// </summary>
        /// <param name="sender">object sender</param>
        ///  <param name="e">RoutedEventArgs</param>
        private void OnDateLostFocus(object sender, RoutedEventArgs e)
        {
            DateTime parsedDate;
            // When the sender's string form does not parse as a date, the item reverts: user value
            // and user-changed value go back to the device value and IsHot is cleared.
            if (!DateTime.TryParse(sender.ToString(), out parsedDate))
            {
                this.DataItem.SetUserValue(this.DataItem.DeviceValue);
                this.DataItem.IsHot = false;
                this.DataItem.SetUserChangedValue(this.DataItem.DeviceValue);
            }
            else if (this.DataItem.DeviceValue != null && this.DataItem.UserValue != null)
            {
                // The values are compared as strings; when they match and the picker holds a date,
                // the edit is no longer pending and the shown text is recorded.
                if (this.DataItem.DeviceValue.ToString() == this.DataItem.UserValue.ToString() && DateText.SelectedDate.HasValue)
                {
                    this.DataItem.IsHot = false;
                    this.DataItem.SetUserChangedValue(DateText.Text);
                }
            }
        }
    }
}
