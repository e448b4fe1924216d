/*
 * Shows a data item's value on a circular gauge (GaugeText) whose scale is either fixed from the
 * definition's LowerLimit and UpperLimit strings ("Static") or read from two other device items
 * named by the variable definition ("Dynamic"). Initialize binds the data item, stores the type,
 * applies Static limits and then a 0–100 range, and the Loaded handler applies the type's limits
 * and optimal ranges again. Values arrive through OnDataItemRead and ValueChanged, and limit
 * changes through the two limit property callbacks; both paths move onto the UI thread with
 * Dispatcher.Invoke before touching GaugeText. _OldLowerLimit and _OldUpperLimit are shared by
 * SetGaugeType and SetMinimumGaugeRange to decide when a Dynamic scale is rebuilt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using FSx4xx_HART_DiagnosticsHistoryUIP.Control;
using uFdiUIP.Core.Log;
using System.Windows.Threading;
using uFdiUIP.Core.Common;
using System.Windows.Media;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Interaction logic for Gauge.xaml
    /// </summary>
    public partial class Gauge : DataControl
    {

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of Gauge class
        /// </summary>
        public Gauge()
        {
            this.InitializeComponent();
            // Loaded can fire again each time the control re-enters the visual tree, and each time
            // the handler re-applies limits and optimal ranges; Dispose removes this subscription.
            this.Loaded += GaugeControl_Loaded;
        }

        /// <summary>
        /// Gauge Control Loaded event to get refresh and sets its attributes 
        /// after render is completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void GaugeControl_Loaded(object sender, RoutedEventArgs e)
        {
            // For Static this repeats the definition limits and replaces the 0–100 range that
            // Initialize set last; for Dynamic, a still-null Controller or Device only logs and
            // leaves the scale as it was.
            SetGaugeType(_GaugeType);
            SetOptimalRanges();
            // Makes the control its own binding source, so a binding path such as MinimumValue
            // resolves to the dependency property declared below.
            DataContext = this;
        }

        /// <summary>
        /// DataItemHasChanged Event Handler
        /// </summary>
        protected override void OnDataItemRead()
        {
            // A missing item or value only logs; CurrentValue keeps its last value.
            if (this.DataItem == null || this.DataItem.DeviceValue == null)
            {
                _Log.Error("Gauge:: DataItemHasChanged :DataItem changed event failed. DataItem is Null", LogType.Debug);
                return;
            }
            // Matches a DeviceValue boxed as a double NaN, because Double.Equals treats NaN as
            // equal to itself; that NaN is written straight to CurrentValue instead of going
            // through float parsing.
            if (this.DataItem.DeviceValue.Equals(double.NaN))
            {
                GaugeText.CurrentValue = double.NaN;
                return;
            }
             
            // Any other value, boxed number or string, goes through ValueChanged for float parsing
            // and the move onto the UI thread.
            ValueChanged(this.DataItem.DeviceValue);
        }

        /// <summary>
        /// Value changed even handler
        /// </summary>
        /// <param name="newValue">Value as object type"</param>
        public void ValueChanged(object newValue)
        {
            // A null newValue skips parsing and is shown as 0. A string such as "12.5" parses with
            // the current culture to 12.5f, and a non-numeric one is logged and ignored.
            float value =0.0F;
            if (newValue != null)
            {
                if (!(float.TryParse(newValue.ToString(), out value)))
                {
                    _Log.Error(string.Format("Gauge::ValueChanged: DataItem changed event failed. Value {0} is not able to convert to float type", newValue), LogType.Debug);
                    return;
                }
            }
            // CurrentValue is written on the UI thread. Off it, this method runs again there
            // through Invoke, which blocks until it is done.
            if (Dispatcher.CheckAccess())
            {
              GaugeText.CurrentValue = value;
              GaugeText.UpdateLayout();
            }
            else
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    ValueChanged(newValue);
                }));
                // The queued call has already done the whole update on the UI thread, so the
                // background caller stops here and does not touch GaugeText.
                return;
            }
            // When value is zero or equals CurrentValue, CurrentValue is raised by 0.00001;
            // otherwise it is reassigned to itself. If CurrentValue reads back exactly what was
            // written above, 42 becomes 42.00001 and 0 becomes 0.00001.
            GaugeText.CurrentValue = ((value != GaugeText.CurrentValue) && (value != 0)) ? GaugeText.CurrentValue : GaugeText.CurrentValue += 0.00001;
            GaugeText.UpdateLayout();
        }

        /// <summary>
        /// Calls base Initialize method and initializes 
        /// the gauge control datamodel and presentation properties
        /// </summary>
        public override void Initialize()
        {
            // base.Initialize runs first. The checks below return early on a null or non-gauge
            // Definition, which leaves the gauge unbound and _GaugeType empty, so later
            // SetGaugeType calls do nothing.
            base.Initialize();
            if (Definition == null)
            {
                _Log.Error("Gauge::Initialize: Failed to initialize. Definition is Null", LogType.Debug);
                return;

            }
            GaugeControlDefinition gaugeControlDefinition = Definition as GaugeControlDefinition;
            if (gaugeControlDefinition == null)
            {
                _Log.Error("Gauge::Initialize: Failed to typecast Control Definition as Gauge Control Definition. Gauge Control Definition is Null", LogType.Debug);
                return;
            }
            // From here the definition is known to be a GaugeControlDefinition. The data item is
            // bound before the gauge type is read, because the Dynamic branch of SetGaugeType
            // looks up limits by DataItem.Name.
            GaugeText.IsWaitingForCallback = false;
            //Initialize DataModel properties
            SetDataItem(Definition.DataItem);

            UpdateText();

            //save the gauge type
            _GaugeType = (Definition as GaugeControlDefinition).GaugeType;

            //Initialize Presentation properties
            SetMargin(gaugeControlDefinition);
            SetHorizontalAlignment(gaugeControlDefinition.HorizontalAlignment);

            // Only Static limits are set during Initialize; Dynamic ones depend on Controller
            // items and are applied from the Loaded handler and the limit callbacks.
            if (_GaugeType == "Static")
            {
                SetGaugeType(_GaugeType);
            }

            // Runs for both types, so right after a Static pair is set the scale is back at 0–100;
            // GaugeControl_Loaded is what applies the type's limits again.
            SetMinimumGaugeRange();
            SetOptimalRanges();
            DataContext = this;
        }

        /// <summary>
        /// Applies the scale for the given type; any other string, including the empty default,
        /// leaves the scale unchanged. Parse and lookup failures log and return without changing
        /// MinimumValue or MaximumValue.
        /// </summary>
        private void SetGaugeType(string gaugeType)
        {
            if (!string.IsNullOrEmpty(gaugeType))
            {
                switch (gaugeType)
                {
                    case "Static":
                        // Static parses the definition's two strings, so "-10" and "50" give
                        // SetLimits(-10, 50). No check is made that lower is below upper, and if
                        // either string fails to parse the previous scale stays.
                        float lowerlimit = 0.0F, upperlimit = 0.0F;
                        if (Definition != null && !float.TryParse((Definition as GaugeControlDefinition).LowerLimit, out lowerlimit))
                        {
                            _Log.Debug(string.Format("Gauge::SetGaugeType: Failed to set Gauge limit. Gauge Definition {0} lowerlimit value is not able to convert to float type", Definition.DataItem), LogType.Debug);
                            return;
                        }
                        if (Definition != null && !float.TryParse((Definition as GaugeControlDefinition).UpperLimit, out upperlimit))
                        {
                            _Log.Debug(string.Format("Gauge::SetGaugeType: Failed to set Gauge limit. Gauge Definition {0} upperlimit value is not able to convert to float type", Definition.DataItem), LogType.Debug);
                            return;
                        }
                        SetLimits(lowerlimit, upperlimit);
                        break;

                    case "Dynamic":
                        // The flag is cleared before any lookup, so it stays false even if the
                        // lookups below fail.
                        GaugeText.IsFixedLimit = false;
                        if (Controller == null || Controller.Device == null)
                        {
                            _Log.Error(string.Format("Gauge::SetGaugeType : Failed to set the Gauge limit for variable {0}. Controller or Device is Null", DataItem.Name), LogType.Debug);
                            return;
                        }
                        // The variable definition names two other device items whose current
                        // values are the limits.
                        VariableDefinition variableDefinition = Controller.Device.FDADeviceConfiguration.GetVariableDefinition(DataItem.Name);
                        if (variableDefinition == null)
                        {
                            _Log.Error(string.Format("Gauge::SetGaugeType : Failed to get variable definition for variable {0}. Variable definition is Null", DataItem.Name), LogType.Debug);
                            return;
                        }
                        _LowerLimitItemName = variableDefinition.LowerLimit;
                        _UpperLimitItemName = variableDefinition.UpperLimit;
                        DataItem lowerLimitItem = Controller.GetItem(_LowerLimitItemName) as DataItem;
                        DataItem upperLimitItem = Controller.GetItem(_UpperLimitItemName) as DataItem;
                        // If either limit item is not found, nothing is logged and the scale is
                        // not changed.
                        if (lowerLimitItem == null || upperLimitItem == null)
                            break;
                        object lowerlimitvalue = lowerLimitItem.Value;
                        object upperlimitvalue = upperLimitItem.Value;
                        if (lowerlimitvalue != null && upperlimitvalue != null)
                        {
                            float lowerLimit = 0.0F;
                            if (!(float.TryParse(lowerlimitvalue.ToString(), out lowerLimit)))
                            {
                                _Log.Error(string.Format("Gauge::SetGaugeType: Failed to set the Gauge limit. Gauge Definition {0} lowerlimit value {1} is not able to convert to float type", Definition.DataItem, lowerlimitvalue), LogType.Debug);
                                return;
                            }
                            float upperLimit;
                            if (!(float.TryParse(upperlimitvalue.ToString(), out upperLimit)))
                            {
                                _Log.Error(string.Format("Gauge::SetGaugeType: Failed to set the Gauge limit. Gauge Definition {0} upperlimit value {1} is not able to convert to float type", Definition.DataItem, upperlimitvalue), LogType.Debug);
                                return;
                            }
                            // The pair is parsed again as double to check order and range. A lower
                            // bound at or above the upper one, such as 100 and 100 or 200 and 100,
                            // or an infinite bound, falls back to 0–100 instead of being applied.
                            double lowerLimitDouble = 0.0d, upperLimitDouble = 0.0d;
                            if (!(double.TryParse(lowerlimitvalue.ToString(), out lowerLimitDouble)))
                            {
                                _Log.Error(string.Format("Gauge::SetGaugeType: Failed to set the Gauge limit. Gauge Definition {0} lowerlimit value {1} is not able to convert to double type", Definition.DataItem, lowerlimitvalue), LogType.Debug);
                                return;
                            }
                            if (!(double.TryParse(upperlimitvalue.ToString(), out upperLimitDouble)))
                            {
                                _Log.Error(string.Format("Gauge::SetGaugeType: Failed to set the Gauge limit. Gauge Definition {0} upperlimit value {1} is not able to convert to double type", Definition.DataItem, upperlimitvalue), LogType.Debug);
                                return;
                            }
                            if ((lowerLimitDouble >= upperLimitDouble) || double.IsInfinity(lowerLimitDouble) || double.IsInfinity(upperLimitDouble))
                            {
                                SetMinimumGaugeRange();
                                return;
                            }
                            if ((lowerlimitvalue != null && upperlimitvalue != null))
                            {
                                if (!(float.TryParse(lowerlimitvalue.ToString(), out lowerLimit)))
                                {
                                    _Log.Error(string.Format("Gauge::SetGaugeType: Failed to set the Gauge limit. Gauge Definition {0} lowerlimit value {1} is not able to convert to float type", Definition.DataItem, lowerLimit), LogType.Debug);
                                    return;
                                }
                                if (!(float.TryParse(upperlimitvalue.ToString(), out upperLimit)))
                                {
                                    _Log.Error(string.Format("Gauge::SetGaugeType: Failed to set the Gauge limit. Gauge Definition {0} upperlimit value {1} is not able to convert to float type", Definition.DataItem, upperLimit), LogType.Debug);
                                    return;
                                }
                                // The scale is rebuilt only when this pair differs from the last
                                // pair applied here. Both start at 0 and any accepted pair has
                                // lower < upper, so the first accepted pair always applies. A
                                // fallback to 0–100 resets them, so a pair applied before it
                                // applies again.
                                if ((_OldLowerLimit != lowerLimit) || (_OldUpperLimit != upperLimit))
                                {
                                    _OldLowerLimit = lowerLimit;
                                    _OldUpperLimit = upperLimit;
                                    SetLimits(lowerLimit, upperLimit);
                                    // SetLimits has already called SetGaugeScale once before this
                                    // flag was set; the scale is applied again here with
                                    // _CanApplyScale true.
                                    GaugeText._CanApplyScale = true;
                                    GaugeText.SetGaugeScale();
                                }
                            }
                        }
                        
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the mimimum and maximum value of the gauge limit ranges
        /// </summary>
        private void SetMinimumGaugeRange()
        {
            // Used by Initialize as the starting scale and by the Dynamic branch when the limit
            // pair is out of order or infinite; unlike SetLimits, it does not re-send the current
            // value.
            MinimumValue = 0.0F;
            MaximumValue = 100.0F;
            _OldLowerLimit = _OldUpperLimit = 0.0F;
            GaugeText.MinValue = MinimumValue;
            GaugeText.MaxValue = MaximumValue;
            GaugeText._CanApplyScale = true;
            GaugeText.SetGaugeScale();
        }

        /// <summary>
        /// Sets the mimimum and maximum value of the gauge limit ranges
        /// </summary>
        public void SetLimits(float lowerLimit, float upperLimit)
        {
            // Public entry point, also used by the Static and Dynamic branches. It stores the
            // pair, copies it to GaugeText, re-sends the current device value so it is shown
            // against the new bounds, and then applies the scale.
            MinimumValue = lowerLimit;
            MaximumValue = upperLimit;

            GaugeText.MinValue = MinimumValue;
            GaugeText.MaxValue = MaximumValue;

            if (this.DataItem != null && this.DataItem.DeviceValue != null)
            {
                // Goes through ValueChanged, so the value is parsed and written on the UI thread
                // like any other update.
                ValueChanged(this.DataItem.DeviceValue);
            }
            GaugeText.SetGaugeScale();
        }

        /// <summary>
        /// Initialises the optimal range values and updates the same on the UI
        /// </summary>
        private void SetOptimalRanges()
        {
            // Optimal ranges come only from the definition strings. Nothing is set unless
            // OptimalRangeLow is non-empty, so a High value on its own is ignored; "20" and "80"
            // give 20 and 80.
            if (Definition != null && !string.IsNullOrEmpty((Definition as GaugeControlDefinition).OptimalRangeLow))
            {
                // The dial text turns white as soon as a low value is present, even if that value
                // then fails to parse.
                GaugeText.DialTextColor = System.Windows.Media.Colors.White;
                float optimalrangelowvalue = 0.0F;
                if (!(float.TryParse((Definition as GaugeControlDefinition).OptimalRangeLow, out optimalrangelowvalue)))
                {
                    _Log.Error(string.Format("Gauge::SetOptimalRanges: Failed to set Optimal Range. Gauge Definition {0} lower optimal range value is not able to convert to float type", Definition.DataItem), LogType.Debug);
                    return;
                }
                OptimalRangeMinValue = optimalrangelowvalue;
                // The high value is read only after the low one has parsed, and it reuses the same
                // local variable.
                if (!string.IsNullOrEmpty((Definition as GaugeControlDefinition).OptimalRangeHigh))
                {
                    if (!(float.TryParse((Definition as GaugeControlDefinition).OptimalRangeHigh, out optimalrangelowvalue)))
                    {
                        _Log.Error(string.Format("Gauge::SetOptimalRanges: Failed to set Optimal Range. Gauge Definition {0} higher optimal range value is not able to convert to float type", Definition.DataItem), LogType.Debug);
                        return;
                    }
                    OptimalRangeMaxValue = optimalrangelowvalue;
                }
            }
        }

        /// <summary>
        /// Dispose method implementation
        /// </summary>
        /// <param name="isDisposable">is Disposable flag</param>
        protected override void Dispose(bool isDisposable)
        {
            // Only managed disposal detaches the Loaded handler; base.Dispose runs in both cases.
            if(isDisposable)
                this.Loaded -= GaugeControl_Loaded;
            base.Dispose(isDisposable);
        }

        /// <summary>
        /// Lower Limit data item property changed call back
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void LowerLimitDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to the item's Value property reach the base handler and cause the
            // limits to be read again; for a Static gauge the base handler still runs but the
            // scale is left alone.
            if (e.PropertyName == "Value")
            {
                base.LowerLimitDataItemPropertyChanged(sender, e);
                if (_GaugeType == "Dynamic")
                {
                    // The notification may arrive off the UI thread. Invoke runs SetGaugeType
                    // there and waits for it to finish.
                    if (Dispatcher.CheckAccess())
                    {
                        SetGaugeType(_GaugeType);
                    }
                    else
                    {
                        Dispatcher.Invoke(new Action(delegate
                        {
                            SetGaugeType(_GaugeType);
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Upper Limit data item property changed call back
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void UpperLimitDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                base.UpperLimitDataItemPropertyChanged(sender, e);
                // Same path as for the lower limit: a change to either limit re-reads both limit
                // items in SetGaugeType.
                if (_GaugeType == "Dynamic")
                {
                    if (Dispatcher.CheckAccess())
                    {
                        SetGaugeType(_GaugeType);
                    }
                    else
                    {
                        Dispatcher.Invoke(new Action(delegate
                        {
                            SetGaugeType(_GaugeType);
                        }));
                    }
                   
                }
            }
        }

        private void GaugeDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Copies the DataItem of a Gauge found as a CircularGaugeControl's DataContext onto
            // this control; any other sender or DataContext type changes nothing.
            CircularGaugeControl ctrl = sender as CircularGaugeControl;
            if (ctrl != null)
            {
                Gauge gaugeControl = ctrl.DataContext as Gauge;
                if (gaugeControl != null)
                {
                    this.DataItem = gaugeControl.DataItem;
                }
            }
        }



        #endregion

        #region DependencyProperty

        /// <summary>
        /// Registered with null metadata, so its default is 0.0 and no change callback runs; the
        /// float properties below likewise default to 0.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
           DependencyProperty.Register("Value", typeof(double), typeof(Gauge), null);

        /// <summary>
        /// Dependency property for OptimalRangeMinValue
        /// </summary>
        public static readonly DependencyProperty OptimalRangeMinValueProperty =
            DependencyProperty.Register("OptimalRangeMinValue", typeof(float), typeof(Gauge), new UIPropertyMetadata());


        /// <summary>
        /// Dependency property for OptimalRangeMaxValue
        /// </summary>
        public static readonly DependencyProperty OptimalRangeMaxValueProperty =
            DependencyProperty.Register("OptimalRangeMaxValue", typeof(float), typeof(Gauge), new UIPropertyMetadata());

        /// <summary>
        /// Dependency property for MinimumValue
        /// </summary>
        public static readonly DependencyProperty MinimumValueProperty =
            DependencyProperty.Register("MinimumValue", typeof(float), typeof(Gauge), new UIPropertyMetadata());

        /// <summary>
        /// Dependency property for MaximumValue
        /// </summary>
        public static readonly DependencyProperty MaximumValueProperty =
            DependencyProperty.Register("MaximumValue", typeof(float), typeof(Gauge), new UIPropertyMetadata());

        #endregion


        #region Properties
        
        /// <summary>
        /// Value Property of gauge 
        /// </summary>
        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Minimum Value Property of gauge
        /// </summary>
        public float MinimumValue
        {
            get
            {
                return (float)GetValue(MinimumValueProperty);
            }
            set
            {
                 SetValue(MinimumValueProperty, value);
            }
        }

        /// <summary>
        /// Maximum Value Property of gauge
        /// </summary>
        public float MaximumValue
        {
            get
            {
                return (float)GetValue(MaximumValueProperty);
            }
            set
            {
                SetValue(MaximumValueProperty, value);
            }
        }

        /// <summary>
        /// Optimal Range Minimum Value
        /// </summary>
        public float OptimalRangeMinValue
        {
            get
            {
                return (float)GetValue(OptimalRangeMinValueProperty);
            }
            set
            {
                SetValue(OptimalRangeMinValueProperty, value);
            }
        }

        /// <summary>
        /// Optimal Range Maximum Value
        /// </summary>
        public float OptimalRangeMaxValue
        {
            get
            {
                return (float)GetValue(OptimalRangeMaxValueProperty);
            }
            set
            {
                SetValue(OptimalRangeMaxValueProperty, value);
            }
        }
        #endregion


        #region Private Variable Declaration

        /// <summary>
        /// Holds "Static" or "Dynamic" from the definition and is set in Initialize. While it is
        /// empty, SetGaugeType does nothing.
        /// </summary>
        private string _GaugeType = string.Empty;

        /// <summary>
        /// Subscription name
        /// </summary>
        private string _SubscriptionName = string.Empty;

        /// <summary>
        /// Lower Limit Item Name
        /// </summary>
        private string _LowerLimitItemName = string.Empty;

        /// <summary>
        /// Upper Limit Item Name
        /// </summary>
        private string _UpperLimitItemName = string.Empty;

        /// <summary>
        /// Old Lower limit
        /// </summary>
        private float _OldLowerLimit = 0.0F;

        /// <summary>
        /// Old upper limit
        /// </summary>
        private float _OldUpperLimit = 0.0F;
        #endregion
    }
}
