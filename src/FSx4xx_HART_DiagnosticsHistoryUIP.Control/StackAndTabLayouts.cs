/*
 * Builds WPF containers from configuration definitions: StackLayout fills a StackPanel,
 * TabControlLayout fills a TabControl with tabs, and TabItemControl builds one tab's header and
 * body. Each class reads its Definition in Initialize and asks Device.ControlFactory, passing the
 * shared Controller, to create its child controls. It then applies size, margin and enabled state
 * from the definition. Definition, Device, Controller and Logger are read during Initialize, and
 * Logger receives a message for each failed step. Enabled and Visible move their changes onto the
 * UI thread and raise PropertyChanged. Dispose disposes the created children and then drops the
 * shared references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.ComponentModel;
using System.Windows.Input;

using uFdiUIP.Core.Common;
using uFdiUIP.Core.Configuration;
using uFdiUIP.Core.UI;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.Device;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// StackPanel that lays out the controls named in a StackLayoutDefinition in a single row or
    /// column, in the order the definition lists them.
    /// </summary>
    public class StackLayout : StackPanel, IControl
    {
        /// <summary>
        /// Backing value of Enabled. It starts false here, unlike the two tab classes, which start
        /// true, so the getter reads false until Initialize or a caller sets it.
        /// </summary>
        public bool _Enabled;
        /// <summary>
        /// Backing value of Visible. Only the Visible setter writes it, so it can disagree with the
        /// actual Visibility if that is set another way.
        /// </summary>
        public bool _Visible;

        /// <summary>
        /// Handler list behind the PropertyChanged event, kept as a field so that OnPropertyChanged
        /// can raise it directly.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;

        public new ControlDefinition Definition { get; set; }
        public new IWidgetController Controller { get; set; }
        public new IDeviceModel Device { get; set; }
        public new ILogger Logger { get; set; }

        /// <summary>
        /// implement property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        /// <summary>
        /// fire event when a property is changed
        /// </summary>
        /// <param name="info">the name of the property that changed</param>
        protected void OnPropertyChanged(string info)
        {
            // Nothing is raised when no handler is attached.
            if (_PropertyChanged != null)
                _PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Enable or Disable the control
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }

            // Stores the flag first, then applies it to IsEnabled on the UI thread, then notifies
            // listeners.
            set
            {
                _Enabled = value;

                // Off the UI thread, the change is queued with BeginInvoke at ApplicationIdle and
                // the setter returns at once. The notification below therefore fires before
                // IsEnabled has actually changed.
                if (!(this.Dispatcher.CheckAccess()))
                {
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // Reads the field when the queued call runs, not when it was queued.
                        // Setting false and then true from a worker thread queues two calls, and
                        // each one applies true.
                        IsEnabled = _Enabled;
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    IsEnabled = _Enabled;
                }

                OnPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// Show or Hide the control
        /// </summary>
        public bool Visible
        {
            get
            {
                return _Visible;
            }

            // Same shape as Enabled, except that the queued call captures value itself, so each
            // queued call applies the value it was given.
            set
            {
                _Visible = value;

                if (!(this.Dispatcher.CheckAccess()))
                {
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        Visibility = (value == true) ? Visibility.Visible : Visibility.Collapsed;
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    Visibility = (value == true) ? Visibility.Visible : Visibility.Collapsed;
                }
                OnPropertyChanged("Visible");

            }
        }

        /// <summary>
        /// Returns early with an error log if Definition is missing or is not a
        /// StackLayoutDefinition, leaving the panel empty and unchanged. Device, Controller and
        /// Logger must also be assigned before this is called.
        /// </summary>
        public void Initialize()
        {
            if (Definition == null)
            {
                Logger.Error("StackLayout::Initialize: Failed to Initialize Stack Layout. Definition is null");
                return;
            }
            StackLayoutDefinition item = Definition as StackLayoutDefinition;
            if (item == null)
            {
                Logger.Error("StackLayout::Initialize: Failed to Initialize Stack Layout. Unable to typecast Definition to StackLayoutDefinition");
                return;
            }

            // Orientation and alignment are set before any child control is created.
            SetOrientation(item);
            SetAlignments(item);
            // A value of -1 means keep the current size. For example, a Height of -1 keeps the
            // existing Height, while 120 sets it to 120; MinWidth and Width follow the same rule.
            Height = (Definition.Height == -1) ? Height : Definition.Height;
            MinWidth = (Definition.MinWidth == -1) ? MinWidth : Definition.MinWidth;
            Width = (Definition.Width == -1) ? Width : Definition.Width;
            // Runs after Height is applied, so a WaveOptionSet child whose Height is not -1
            // overrides the definition's Height.
            BuildLayout(item);

            SetMargin(item);

            // Continue lets Tab move focus through the children and then out of the panel once the
            // last one is reached.
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Continue);
            // Set through Enabled, so the getter and its notification follow the definition.
            Enabled = Definition.Enabled;
        }

        /// <summary>
        /// Comparison ignores case. Vertical alignment changes only for "center" or "bottom" and
        /// otherwise keeps its current value. Horizontal alignment becomes Right or Left for those
        /// words and Center for anything else, so "Stretch" gives Center.
        /// </summary>
        private void SetAlignments(StackLayoutDefinition stackLayout)
        {
            if (stackLayout.VerticalAlignment.ToLower() == "center")
            {
                VerticalAlignment = VerticalAlignment.Center;
            }
            else if (stackLayout.VerticalAlignment.ToLower() == "bottom")
            {
                VerticalAlignment = VerticalAlignment.Bottom;
            }

            if (stackLayout.HorizontalAlignment.ToLower() == "right")
            {
                HorizontalAlignment = HorizontalAlignment.Right;
            }
            else if (stackLayout.HorizontalAlignment.ToLower() == "left")
            {
                HorizontalAlignment = HorizontalAlignment.Left;
            }
            else
            {
                HorizontalAlignment = HorizontalAlignment.Center;
            }
        }

        private void SetOrientation(StackLayoutDefinition layout)
        {
            // Exact, case-sensitive match: only "Horizontal" gives a horizontal stack, while
            // "horizontal" or any other text gives Vertical.
            Orientation = (layout.Orientation == "Horizontal") ?
                      Orientation.Horizontal : Orientation.Vertical;
        }

        /// <summary>
        /// Expects left, top, right and bottom as comma-separated numbers. A missing or unparsable
        /// part leaves Margin as it was and logs at debug level.
        /// </summary>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("StackLayout::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }

            double leftMargin;
            double topMargin;
            double rightMargin;
            double bottomMargin = 0;

            // Empty entries are dropped, so "5,,10,5,10" yields the four parts 5, 10, 5 and 10.
            // Parts after the fourth are ignored.
            string[] margins = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (margins.Count() < 4)
            {
                Logger.Debug("StackLayout::SetMargin: Failed to set Margin. Margin definition is invalid");
                return;
            }

            // Parts are parsed in order with the current culture's number format, and the first
            // part that fails ends the method.
            if (!double.TryParse(margins[0].ToString(), out leftMargin))
            {
                Logger.Debug(string.Format("StackLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margins[0]));
                return;
            }

            if (!double.TryParse(margins[1].ToString(), out topMargin))
            {
                Logger.Debug(string.Format("StackLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", margins[1]));
                return;
            }

            if (!double.TryParse(margins[2].ToString(), out rightMargin))
            {
                Logger.Debug(string.Format("StackLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", margins[2]));
                return;
            }

            if (!double.TryParse(margins[3].ToString(), out bottomMargin))
            {
                Logger.Debug(string.Format("StackLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", margins[3]));
                return;
            }

            // For example, "5,10,5,10" becomes a Thickness of left 5, top 10, right 5 and bottom
            // 10.
            Margin = new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);
        }

        /// <summary>
        /// Creates one control per child definition, in definition order, and appends each one to
        /// Children.
        /// </summary>
        private void BuildLayout(LayoutDefinition layout)
        {
            if (layout == null)
            {
                Logger.Error("StackLayout::BuildLayout: Failed to build Stack Layout. Layout Definition is null");
                return;
            }
            if (layout.Children == null)
            {
                Logger.Error("StackLayout::BuildLayout: Failed to build Stack Layout. Children control definition is null ");
                return;
            }
            if (Device == null)
            {
                Logger.Error("StackLayout::BuildLayout: Failed to build Stack Layout. Device object is null");
                return;
            }
            // A null entry stops the whole loop, so later children are not built. A failed
            // creation inside AddControl skips only that one child.
            foreach (IConfigurationElement item in layout.Children)
            {
                ControlDefinition controlDef = (ControlDefinition)item;
                if (controlDef == null)
                {
                    Logger.Error("StackLayout::BuildLayout: Failed to build Stack Layout. Children control definition is null");
                    return;
                }
                AddControl(controlDef);

                // A WaveOptionSet's own children are added as siblings directly after it in this
                // panel, not inside it. For example, children A and W, where W has w1 and w2, give
                // the panel A, W, w1, w2.
                if (controlDef.TypeOf == "WaveOptionSet" && controlDef.Children.Count > 0)
                {
                    WaveOptionSetDefinition wos = controlDef as WaveOptionSetDefinition;
                    if (wos != null)
                    {
                        if (wos.Height != -1)
                        {
                            // The panel takes the option set's height. With several such children,
                            // the last one whose Height is not -1 sets it.
                            this.Height = wos.Height;
                        }
                    }

                    foreach (IConfigurationElement childitem in controlDef.Children)
                    {
                        ControlDefinition childControlDef = (ControlDefinition)childitem;
                        AddControl(childControlDef);
                    }
                }
            }
        }

        private void AddControl(ControlDefinition controlDefinition)
        {

            // Checked for every child, so a missing factory or controller logs once per definition
            // rather than once per layout.
            if (Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error(string.Format("StackLayout::AddControl: Failed to create control for the definition {0}. Device or ControlFactory or Controller object is null", controlDefinition.Name));
                return;
            }

            // The factory result must implement IControl, or nothing is added for this definition.
            IControl controlObj = Device.ControlFactory.CreateControl(Controller, controlDefinition) as IControl;
            if (controlObj == null)
            {
                Logger.Error(string.Format("StackLayout::AddControl: Failed to create control for the definition {0} ", controlDefinition.Name));
                return;
            }
            Children.Add(controlObj as UIElement);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes the IControl children, then drops Device, Controller and Definition; the child
        /// elements stay in Children. A call with false does nothing.
        /// </summary>
        public virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (Children != null)
                {
                    foreach (UIElement item in Children)
                    {
                        if (item == null)
                        {
                            continue;
                        }

                        IControl control = null;

                        // A child can be an IControl itself or a ScrollViewer wrapping one, in
                        // which case the ScrollViewer's content is what gets disposed. Other
                        // elements are skipped.
                        if (item is IControl)
                        {
                            control = item as IControl;
                        }
                        else if (item is ScrollViewer)
                        {
                            ScrollViewer sv = item as ScrollViewer;
                            if (sv != null)
                            {
                                control = sv.Content as IControl;
                            }
                        }

                        if (control != null)
                        {
                            control.Dispose();
                            control = null;
                        }
                    }
                }
                // Once these are cleared, a later Initialize logs that Definition is null and
                // returns.
                Device = null;
                Controller = null;
                Definition = null;
            }
        }
    }

    
    
    /// <summary>
    /// TabControl whose tabs are the controls created from the child TabItemDefinitions of a
    /// TabControlDefinition.
    /// </summary>
    public class TabControlLayout : TabControl, IControl
    {
        public bool _Visible;
        /// <summary>
        /// Starts true, so Enabled reads true before Initialize runs.
        /// </summary>
        public bool _Enabled = true;

        protected PropertyChangedEventHandler _PropertyChanged;

        public new ControlDefinition Definition { get; set; }
        public new IDeviceModel Device { get; set; }
        public new IWidgetController Controller { get; set; }
        public new ILogger Logger { get; set; }

        /// <summary>
        /// implement propertychanged event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        /// <summary>
        /// fire event when a property is changed
        /// </summary>
        /// <param name="info">the name of the property that changed</param>
        protected void OnPropertyChanged(String info)
        {
            if (_PropertyChanged == null)
                return;
            _PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
        /// <summary>
        /// Enable or Disable the control
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }

            set
            {
                _Enabled = value;

                // Unlike StackLayout, Invoke blocks the calling thread until the UI thread has
                // applied IsEnabled, so the notification below comes after the change.
                if (!(this.Dispatcher.CheckAccess()))
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        IsEnabled = _Enabled;
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    IsEnabled = _Enabled;
                }

                OnPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// Show or Hide the control
        /// </summary>
        public bool Visible
        {
            get
            {
                return _Visible;
            }

            set
            {
                _Visible = value;

                // Also blocking. The value is captured by the call, and PropertyChanged fires only
                // after Visibility is updated.
                if (!(this.Dispatcher.CheckAccess()))
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Visibility = (value == true) ? Visibility.Visible : Visibility.Collapsed;
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    Visibility = (value == true) ? Visibility.Visible : Visibility.Collapsed;
                }
                OnPropertyChanged("Visible");

            }
        }

        /// <summary>
        /// Initialize the Control
        /// </summary>
        public virtual void Initialize()
        {
            // Returns early with an error log if Definition is missing or is not a
            // TabControlDefinition. The margin is set first, the tabs are built next, and enabled
            // state comes last.
            if(Definition == null)
            {
                Logger.Error("TabControlLayout::Initialize: Failed to Initialize TabControl Layout. Definition is null");
                return;
            }
            TabControlDefinition item = Definition as TabControlDefinition;
            if (item == null)
            {
                Logger.Error("TabControlLayout::Initialize: Failed to Initialize TabControl Layout. Unable to typecast Definition to TabControlDefinition");
                return;
            }
            // MaxWidth is taken only when it is positive, so 0 or -1 keeps the current MaxWidth.
            MaxWidth = (Definition.MaxWidth > 0) ? Definition.MaxWidth : MaxWidth;
            SetMargin(item);

            BuildLayout(item);
            // Applied after the tabs exist, and IsEnabled on the TabControl is inherited by the
            // tabs inside it.
            Enabled = Definition.Enabled;
        }

        /// <summary>
        /// Set the specified control margin
        /// </summary>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            // Same four-part rule as the stack layout: fewer than four parts, or any unparsable
            // part, leaves Margin unchanged.
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("TabControlLayout::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }

            double leftMargin;
            double topMargin;
            double rightMargin;
            double bottomMargin = 0;

            string[] margins = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (margins.Count() < 4)
            {
                Logger.Debug("TabControlLayout::SetMargin: Failed to set Margin. Margin definition is invalid");
                return;
            }

            if (!double.TryParse(margins[0].ToString(), out leftMargin))
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margins[0]));
                return;
            }

            if (!double.TryParse(margins[1].ToString(), out topMargin))
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", margins[1]));
                return;
            }

            if (!double.TryParse(margins[2].ToString(), out rightMargin))
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", margins[2]));
                return;
            }
            

            if (!double.TryParse(margins[3].ToString(), out bottomMargin))
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", margins[3]));
                return;
            }

            Margin = new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);
        }

        /// <summary>
        /// Build the tab layout based on the definition
        /// </summary>
        private void BuildLayout(TabControlDefinition layout)
        {
            // All preconditions are checked before any tab is created, so a failure here leaves
            // Items untouched.
            if (layout == null)
            {
                Logger.Error("TabControlLayout::BuildLayout: Failed to build TabControl Layout. Layout Definition is null");
                return;
            }

            if (layout.Children == null)
            {
                Logger.Error("TabControlLayout::BuildLayout: Failed to build TabControl Layout. Children control definition is null ");
                return;
            }
            
            if ((Device == null || Device.ControlFactory == null) || Controller == null)
            {
                Logger.Error("TabControlLayout::BuildLayout: Failed to build TabControl Layout. Device or ControlFactory or Controller object is null");
                return;
            }

            // Each child is cast to TabItemDefinition, and each created control is appended to
            // Items, so the tab order follows the definition order.
            foreach (IConfigurationElement item in layout.Children)
            {
                TabItemDefinition controlDef = (TabItemDefinition)item;
                if (controlDef == null)
                {
                    Logger.Error("TabControlLayout::Initialize: Failed to Initialize TabControl Layout. Children control definition is null");
                    return;
                }

                IControl controlObj = Device.ControlFactory.CreateControl(Controller, controlDef) as IControl;
                // A failed creation stops the loop. Tabs already added stay, and those after it
                // are not created.
                if (controlObj == null)
                {
                    Logger.Error(string.Format("TabControlLayout::AddControl: Failed to create control for the definition {0} ", controlDef.Name));
                    return;
                }
                Items.Add(controlObj);
            }
        }



        public void Dispose()
        {
            Dispose(true);
        }

        public virtual void Dispose(bool disposable)
        {
            // The items and their header and content belong to the UI thread, so a call from
            // another thread runs the whole dispose there and blocks until it is done.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => Dispose(disposable));
                return;
            }
            // Disposes every tab control, then empties Items and drops the shared references. A
            // call with false does nothing.
            if (disposable)
            {
                if (Items != null)
                {
                    // Every item is cast to IControl, so an item of any other type would throw
                    // here.
                    foreach (IControl control in Items)
                    {
                        if (control == null)
                        {
                            continue;
                        }
                        // For a TabItemControl, this disposes its header and content in turn.
                        control.Dispose();
                    }
                    if (Dispatcher.CheckAccess())
                    {
                        Items.Clear();
                    }
                    else
                    {
                        Dispatcher.Invoke(() =>
                        {
                            Items.Clear();
                        });
                    }
                }
                // Once these are cleared, a later Initialize logs that Definition is null and
                // returns.
                Device = null;
                Controller = null;
                Definition = null;
            }
        }
    }

    /// <summary>
    /// Single tab whose header and content are each the first control built from the Header and
    /// Body elements of a TabItemDefinition.
    /// </summary>
    public class TabItemControl : TabItem, IControl
    {

        public bool _Visible;
        public bool _Enabled = true;

        protected PropertyChangedEventHandler _PropertyChanged;

        public new ControlDefinition Definition { get; set; }
        public new IWidgetController Controller { get; set; }
        public new IDeviceModel Device { get; set; }
        public new ILogger Logger { get; set; }

        /// <summary>
        /// implement propertychanged events
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        /// <summary>
        /// fire event when a property is changed
        /// </summary>
        /// <param name="info">the name of the property that changed</param>
        protected void OnPropertyChanged(String info)
        {
            if (_PropertyChanged == null)
                return;
            _PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
        /// <summary>
        /// Enable or Disable the control
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }

            set
            {
                _Enabled = value;

                // Blocks the caller until the UI thread applies the change, as TabControlLayout
                // does.
                if (!(this.Dispatcher.CheckAccess()))
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        IsEnabled = _Enabled;
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    IsEnabled = _Enabled;
                }

                OnPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// Show or Hide the control
        /// </summary>
        public bool Visible
        {
            get
            {
                return _Visible;
            }

            set
            {
                _Visible = value;

                if (!(this.Dispatcher.CheckAccess()))
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Visibility = (value == true) ? Visibility.Visible : Visibility.Collapsed;
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    Visibility = (value == true) ? Visibility.Visible : Visibility.Collapsed;
                }
                OnPropertyChanged("Visible");

            }
        }


        /// <summary>
        /// Initialize the Control
        /// </summary>
        public virtual void Initialize()
        {
            // Builds the header and body before setting the margin, then applies Enabled and
            // Visibility last. An early return leaves the tab without header or content.
            if(Definition == null)
                {
                    Logger.Error("TabItemControl::Initialize: Failed to Initialize TabItemControl. Definition is null");
                    return;
                }
                TabItemDefinition item = Definition as TabItemDefinition;
                if (item == null)
                {
                    Logger.Error("TabItemControl::Initialize: Failed to Initialize TabItemControl. Unable to typecast Definition to TabItemDefinition");
                    return;
                }
                // Only a positive MaxWidth is applied; 0 or -1 keeps the current one.
                MaxWidth = (Definition.MaxWidth > 0) ? Definition.MaxWidth : MaxWidth;

                BuildLayout(item);
                SetMargin(item);

                Enabled = Definition.Enabled;
                // Visibility is set directly rather than through Visible, so _Visible keeps its
                // old value and no Visible notification is raised.
                Visibility = (Definition.Visible) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Accepts either one value for all four sides, or at least four values for left, top,
        /// right and bottom.
        /// </summary>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("TabItemControl::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }

            double leftMargin;
            double topMargin;
            double rightMargin;
            double bottomMargin = 0;

            string[] margins = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            // For example, "8" gives a Thickness of 8 on every side, while "4,8" or "4,8,4" has
            // two or three parts and is rejected with a debug log.
            if (margins.Count() == 1) //set all margins with same value
            {
                if (!double.TryParse(margins[0].ToString(), out leftMargin))
                {
                    Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margins[0]));
                    return;
                }
                Margin = new Thickness(leftMargin);
                return;
            }
            else if (margins.Count() < 4)
            {
                Logger.Debug("TabItemControl::SetMargin: Failed to set Margin. Margin definition is invalid");
                return;
            }

            // From here on the parsing matches the other layouts: parts are read in order and the
            // first bad one ends the method.
            if (!double.TryParse(margins[0].ToString(), out leftMargin))
            {
                Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margins[0]));
                return;
            }

            if (!double.TryParse(margins[1].ToString(), out topMargin))
            {
                Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Top margin data {0} is invalid", margins[1]));
                return;
            }

            if (!double.TryParse(margins[2].ToString(), out rightMargin))
            {
                Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Right margin data {0} is invalid", margins[2]));
                return;
            }

            if (!double.TryParse(margins[3].ToString(), out bottomMargin))
            {
                Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", margins[3]));
                return;
            }

            Margin = new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);
        }

        /// <summary>
        /// Build the tab header and body based on the definition
        /// </summary>
        private void BuildLayout(TabItemDefinition layout)
        {
            // The header is built before the body, so a failure at the header stage leaves both
            // unset.
            if (layout == null)
            {
                Logger.Error("TabItemControl::BuildLayout: Failed to build TabItemControl. Layout Definition is null");
                return;
            }

            if ((Device == null || Device.ControlFactory == null) || Controller == null)
            {
                Logger.Error("TabItemControl::BuildLayout: Failed to build TabItemControl. Device or ControlFactory or Controller object is null");
                return;
            }

            // The header is looked up by the element name "Header" and must be a
            // TabHeaderDefinition; otherwise the method returns before the body is looked at.
            TabHeaderDefinition headerDef = layout.GetElement("Header") as TabHeaderDefinition;
            if (headerDef == null)
            {
                Logger.Error("TabItemControl::BuildLayout: Failed to Get Element Header. Unable to typeCast Header to TabHeaderDefinition");
                return;
            }

            // Only the first header child is created, because the break ends the loop after one
            // pass. An empty Children list leaves Header unset.
            foreach (IConfigurationElement childItem in headerDef.Children)
            {
                ControlDefinition childDef = (ControlDefinition)childItem;

                // Header receives whatever object the factory returns, whether or not it
                // implements IControl.
                Header = Device.ControlFactory.CreateControl(Controller, childDef);
                break;
            }

            // The body is found by the element name "Body" in the same way and must be a
            // TabBodyDefinition.
            TabBodyDefinition bodyDef = layout.GetElement("Body") as TabBodyDefinition;
            if (bodyDef == null)
            {
                Logger.Error("TabItemControl::BuildLayout: Failed to Get Element Body. Unable to typeCast Body to TabBodyDefinition");
                return;
            }

            // Likewise, only the first body child becomes Content, and any further children are
            // ignored.
            foreach (IConfigurationElement childItem in bodyDef.Children)
            {
                ControlDefinition childDef = (ControlDefinition)childItem;

                Content = Device.ControlFactory.CreateControl(Controller, childDef);
                break;
            }
            
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes the header and content only when they implement IControl; other values, such as
        /// plain text, are left alone. Header and Content are not reset afterwards.
        /// </summary>
        public virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                IControl control = Header as IControl;
                if (control != null)
                {
                    control.Dispose();
                    control = null;
                }

                IControl controlContent = Content as IControl;
                if (controlContent != null)
                {
                    controlContent.Dispose();
                    controlContent = null;
                }

                // Once these are cleared, a later Initialize logs that Definition is null and
                // returns.
                Device = null;
                Controller = null;
                Definition = null;
            }
        }
    }
}
