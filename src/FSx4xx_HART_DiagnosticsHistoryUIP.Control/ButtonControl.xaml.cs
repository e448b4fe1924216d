/*
 * Configures a WPF button from a ButtonDefinition and runs the definition's action string through
 * the Controller when it is clicked. Initialize checks its inputs, then sets the tooltip, margin,
 * size, alignment, state and label, and only after that attaches the Click and language-change
 * handlers. Label and tooltip text are resource keys resolved by Controller.ResourceProvider,
 * while the language-change event comes from Device.ResourceProvider. Dispose detaches both
 * handlers and clears Controller and Definition.
 */
using FSx4xx_HART_DiagnosticsHistoryUIP.Control;
using FSx4xx_HART_DiagnosticsHistoryUIP;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using uFdiUIP.Core;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Localization;
using uFdiUIP.Core.Log;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    // APIS-
    // Controller.ExecuteEvent(action) - To execute the action defined in definition. Please refer to ExecuteEvent options definition
	/// <summary>
	/// Interaction logic for ButtonControl.xaml
	/// </summary>
	public partial class ButtonControl : DataControl
	{
		public ButtonControl()
		{
			// InitializeComponent loads the XAML that creates btn, which every other method here
			// reads or changes.
			InitializeComponent();
		}

        public override void Initialize()
        {

            // If any of these is missing, the control stays unconfigured and has no Click handler,
            // so clicks do nothing.
            if ((Definition == null) || (Controller == null) || ((Controller != null) && (Controller.ResourceProvider == null)))
            {
                _Log.Error(string.Format("ButtonControl:: Initialize : Failed to Initialize. Definition OR Controller is Null"), LogType.FILE);
                return;
            }


            // The as-cast gives null for any other definition type, which the next check catches.
            ButtonDefinition btnDefinition = Definition as ButtonDefinition;

            if (btnDefinition == null)
            {
                _Log.Error(string.Format("ButtonControl:: Initialize : Failed to typecast Control definition {0} to Button definition. Button Definition is Null", Definition), LogType.FILE);
                return;
            }

            // SetTooltip and ApplyLabels only log and return when Device is missing, and the rest
            // of Initialize still runs.
            SetTooltip();
            SetMargin(btnDefinition);

            // height/width can be specified in the application layout
            btn.Height = (btnDefinition.Height > 0) ? (double)btnDefinition.Height : 40;
            // A value of zero or less falls back to the defaults. For example, Width 0 gives 235
            // and Width 120 gives 120. Height does the same with 40.
            btn.Width = (btnDefinition.Width > 0) ? (double)btnDefinition.Width : 235;
            // When the definition gives no positive minimum, the minimum set in the XAML is kept.
            btn.MinWidth = (btnDefinition.MinWidth > 0) ? btnDefinition.MinWidth : btn.MinWidth;
            btn.MinHeight = (btnDefinition.MinHeight > 0) ? btnDefinition.MinHeight : btn.MinHeight;
            // Alignment and enabled state apply to the whole control, not just btn.
            this.SetHorizontalAlignment(btnDefinition.HorizontalAlignment);
            this.SetVerticalAlignment(btnDefinition.VerticalAlignment);
            this.IsEnabled = Definition.Enabled;
            this.Visible = Definition.Visible;
            // XAML bindings inside the button resolve against the definition.
            btn.DataContext = Definition;
            btn.IsDefault = btnDefinition.IsDefault;
            btn.Tag = btnDefinition.Tag;
            ApplyLabels();

            // The handler is attached only after every check above has passed.
            btn.Click += OnClick;

            // Register for language change
            if ((this.Device != null) && (this.Device.ResourceProvider != null))
                this.Device.ResourceProvider.LanguageChanged += this.OnLanguageChanged;

           
        }

        /// <summary>
        /// Both lookups run again so the content and tooltip follow the newly selected language.
        /// </summary>
        void OnLanguageChanged(string culture)
        {
            this.ApplyLabels();
            this.SetTooltip();
        }

        private void SetTooltip()
        {
            // Unlike ApplyLabels, this method also checks FDADeviceConfiguration before looking up
            // the variable.
            if ((Device == null) || (Device.FDADeviceConfiguration == null))
            {
                _Log.Error(string.Format("ButtonControl :: SetTooltip : Failed to set tooltip for definition {0}. Device is Null", Definition), LogType.FILE);
                return;
            }

            // Getting Variable Tooltip from device configuration
            //
            VariableDefinition variableDefinition = Device.FDADeviceConfiguration.GetVariableDefinition(Definition.Name);

            // if tooltip is not available in application layout, look for the tooltip in variable definition
            //
            if (!string.IsNullOrEmpty(Definition.Description))
            {
                // A description in the layout takes priority over the variable's description. This
                // is the reverse of the label order in ApplyLabels.
                this.btn.ToolTip = Controller.ResourceProvider.GetString(Definition.Description);
            }
            else if ((variableDefinition != null) && (!string.IsNullOrEmpty(variableDefinition.Description)))
            {
                this.btn.ToolTip = Controller.ResourceProvider.GetString(variableDefinition.Description);
            }
            else
            {
                // This hack is required to display a invisible tooltip. Tooltip being null the default from the application 
                // overrides the specific use case
                System.Windows.Controls.ToolTip tt = new ToolTip();
                // A collapsed tooltip object is assigned instead of null.
                tt.Visibility = Visibility.Collapsed;
                this.btn.ToolTip = tt;
            }
        }

        /// <summary>
        /// Accepts either "left" or "left,top,right,bottom". One value sets this.Margin on the
        /// whole control, for example "5" gives Thickness(5). Four values set btn.Margin, for
        /// example "1,2,3,4". Two or three entries are rejected, and entries after the fourth are
        /// ignored.
        /// </summary>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {

            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                _Log.Debug(string.Format("ButtonControl::SetMargin: Failed to set Margin. No Margin definitions found"), LogType.FILE);
                return;
            }

            double left, top, right;
            double bottom = 0;
            // Empty entries are dropped, so "1,,2" counts as two entries and is rejected.
            string[] margin = ctrlDefinition.Margin.Split(new string[] { (",") }, StringSplitOptions.RemoveEmptyEntries);

            if (margin.Count() == 1)
            {
                if (!double.TryParse(margin[0].ToString(), out left))
                {
                    Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margin[0]), LogType.FILE);
                    return;
                }
                // This return skips the four-value path below.
                this.Margin = new Thickness(left);
                return;
            }
            else if (margin.Count() < 4)
            {
                _Log.Debug("ButtonControl::SetMargin: Failed to set Margin for Control Definition {0}. Margin definition is invalid", LogType.FILE);
                return;
            }

            // Each side is parsed in order, and the first value that fails to parse stops the
            // method with no margin applied.
            if (!double.TryParse(margin[0].ToString(), out left))
            {
                _Log.Debug(string.Format("ButtonControl::SetMargin: Failed to set Margin for Control Definition {0}. Left margin data is invalid", margin[0]), LogType.FILE);
                return;
            }

            if (!double.TryParse(margin[1].ToString(), out top))
            {
                _Log.Debug(string.Format("ButtonControl::SetMargin: Failed to set Margin for Control Definition {0}. Top margin data is invalid", margin[1]), LogType.FILE);
                return;
            }

            if (!double.TryParse(margin[2].ToString(), out right))
            {
                _Log.Debug(string.Format("ButtonControl::SetMargin: Failed to set Margin for Control Definition {0}. Right margin data is invalid", margin[2]), LogType.FILE);
                return;

            }

            if (!double.TryParse(margin[3].ToString(), out bottom))
            {
                _Log.Debug(string.Format("ButtonControl::SetMargin: Failed to set Margin for Control Definition {0}. Bottom margin data is invalid", margin[3]), LogType.FILE);
                return;
            }

            btn.Margin = new Thickness(left, top, right, bottom);

        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            // The control stays disabled while the action runs so repeat clicks are blocked. Every
            // early return below enables it again.
            this.IsEnabled = false;

            if (Definition == null)
            {
                _Log.Error(string.Format("ButtonControl:: OnClick : Button click event failed. Definition is Null"), LogType.FILE);
                this.IsEnabled = true;
                return;
            }

            if ((Device == null) || (Controller == null))
            {
                _Log.Error(string.Format("ButtonControl:: OnClick : Button click event failed. Device or Controller is Null"), LogType.FILE);
                this.IsEnabled = true;
                return;
            }

            ButtonDefinition btnDefinition = Definition as ButtonDefinition;

            if (btnDefinition == null)
            {
                _Log.Error(string.Format("ButtonControl:: OnClick : Failed to typecast Control definition {0} to Button definition. Button Definition is Null", Definition), LogType.FILE);
                this.IsEnabled = true;
                return;
            }

            var source = sender as Button;
            if (source != null)
            {
                // Moving focus to the button makes whatever control had focus lose it before the
                // action runs.
                source.Focus();
            }
            // Get Action Defined in definition and call accordingly
            //
            if (string.IsNullOrEmpty(btnDefinition.Action))
            {
                _Log.Error(string.Format("ButtonControl:: OnClick : Button click event failed for definition {0}. Button action is null or empty", Definition.Name), LogType.FILE);
                this.IsEnabled = true;
                return;
            }

            // The Controller interprets the action string. The control is enabled again only after
            // this call returns.
            Controller.ExecuteEvent(btnDefinition.Action);
            this.IsEnabled = true;
        }

        private void ApplyLabels()
        {
            if ((Controller == null) || (Controller.ResourceProvider == null) || (Definition == null ))
            {
                _Log.Error(string.Format("ButtonControl:: ApplyLabels : Failed to apply label. Controller or Definition is Null"), LogType.FILE);
                return;
            }

            if (Device == null)
            {
                _Log.Error(string.Format("ButtonControl :: SetLabel : Failed to set label for definition {0}. Device is Null", Definition), LogType.FILE);
                return;
            }

            // The variable is looked up by the definition's name, the same key SetTooltip uses.
            VariableDefinition variableDefinition = Device.FDADeviceConfiguration.GetVariableDefinition(Definition.Name);
           
            // Label from the variable definition takes priority over the screen layout label
            //
            if ((variableDefinition != null) && (!string.IsNullOrEmpty(variableDefinition.Label)))
            {
                // A label from the variable definition wins. The layout label is used only when
                // the variable has no label.
                this.btn.Content = Controller.ResourceProvider.GetString(variableDefinition.Label);
            }
            else
            {
                // This runs even when the layout label is empty, and passes it straight to
                // GetString.
                this.btn.Content = Controller.ResourceProvider.GetString(Definition.Label);
            }
        }

        /// <summary>
        /// After Dispose, Controller and Definition are null. Any later call to ApplyLabels or
        /// OnClick would log and return.
        /// </summary>
        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (btn != null)
                    btn.Click -= this.OnClick;

                // The language handler is removed only if Device and its ResourceProvider still
                // exist at this point.
                if ((Device != null) && (Device.ResourceProvider != null))
                    Device.ResourceProvider.LanguageChanged -= this.OnLanguageChanged;

                Controller = null;
                Definition = null;
            }

            // The base Dispose runs whether or not disposable is true.
            base.Dispose(disposable);
        }
    }

}
