/*
 * Builds a WPF WrapPanel from a WrapLayoutDefinition. Initialize applies orientation, alignment
 * and width limits, then creates each child control through Device.ControlFactory, and finally
 * applies the margin and tab navigation. Definition, Controller, Device and Logger must be set
 * before Initialize, because every failure path writes to Logger. Enabled and Visible store their
 * values in fields, pass the WPF property update to the dispatcher when set from another thread,
 * and raise PropertyChanged. Dispose disposes the child controls, clears the panel and drops the
 * Device reference.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using uFdiUIP.Core.Configuration;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.UI;
using uFdiUIP.Core.Log;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    public class WrapLayout : WrapPanel, IControl, IDisposable
    {
        public ControlDefinition Definition { get; set; }
        public IWidgetController Controller { get; set; }
        public IDeviceModel Device { get; set; }
        public ILogger Logger { get; set; }
        /// <summary>
        /// These are the backing fields for Enabled and Visible; writing them directly skips both
        /// the IsEnabled/Visibility update and the PropertyChanged event.
        /// </summary>
        public bool _Enabled;
        public bool _Visible;

        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                // From a non-UI thread the IsEnabled write is queued at ApplicationIdle priority,
                // so the getter returns the new value before the panel shows it; the lambda reads
                // _Enabled when it runs, so several queued sets all apply the latest stored value.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                    {
                        this.IsEnabled = _Enabled;
                    }));
                }
                else
                {
                    this.IsEnabled = _Enabled;
                }
                // This is raised on the calling thread at once, possibly before a queued IsEnabled
                // update has run.
                OnPropertyChanged("Enabled");
            }
        }
        public bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                if (!this.Dispatcher.CheckAccess())
                {
                    // Unlike Enabled, the queued lambda uses the captured value, so queued calls
                    // apply their own values in queue order; false maps to Collapsed, which
                    // removes the panel from layout rather than only hiding it.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                    {
                        this.Visibility = value == true ? Visibility.Visible : Visibility.Collapsed;
                    }));
                }
                else
                {
                    this.Visibility = value == true ? Visibility.Visible : Visibility.Collapsed;
                }

                OnPropertyChanged("Visible");
            }
        }
        /// <summary>
        /// The event uses explicit add/remove over a protected delegate so that OnPropertyChanged,
        /// and derived classes, can invoke the handlers.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        protected void OnPropertyChanged(string info)
        {
            if (_PropertyChanged != null)
                _PropertyChanged(this, new PropertyChangedEventArgs(info));
        }


        public void Initialize()
        {
            // Each failed check is logged to file only and returns without throwing, leaving the
            // panel with its WPF defaults.
            if (Definition == null)
            {
                Logger.Error("WrapLayout::Initialize: Failed to Initialize Wrap Layout. Definition is null", LogType.FileOnly);
                return;
            }

            WrapLayoutDefinition wrapLayout = Definition as WrapLayoutDefinition;
            if (wrapLayout == null)
            {
                Logger.Error("WrapLayout::Initialize: Failed to Initialize Wrap Layout. Unable to typecast Definition to WrapLayoutDefinition", LogType.FileOnly);
                return;
            }

            SetOrientation(wrapLayout);

            SetAlignments(wrapLayout);

            // Width and MinWidth treat -1 as unset while MaxWidth treats 0 as unset; for example,
            // Width -1 keeps the current Width, which is NaN (auto) by WPF default.
            this.Width = Definition.Width != -1 ? Definition.Width : this.Width;
            this.MinWidth = Definition.MinWidth != -1 ? Definition.MinWidth : this.MinWidth;
            this.MaxWidth = Definition.MaxWidth != 0 ? Definition.MaxWidth : this.MaxWidth;

            // Children are created after sizing and alignment and before the margin; a
            // WaveOptionSet child may also overwrite Height during this call.
            BuildLayout(wrapLayout);

            SetMargin(wrapLayout);

            this.SetValue(KeyboardNavigation.TabNavigationProperty, KeyboardNavigationMode.Continue);
            // This sets IsEnabled directly, not through Enabled, so _Enabled is left as it was and
            // no PropertyChanged is raised.
            this.IsEnabled = Definition.Enabled;
        }

        private void SetOrientation(WrapLayoutDefinition wrapLayout)
        {
            // Only the exact, case-sensitive string "Vertical" gives vertical; anything else,
            // including "vertical" or null, gives horizontal.
            this.Orientation = wrapLayout.Orientation == "Vertical" ? Orientation.Vertical : Orientation.Horizontal;
        }

        private void SetAlignments(WrapLayoutDefinition layout)
        {
            // Both alignment strings must be non-null for ToLower, and the comparisons ignore
            // case. Vertical alignment keeps its current value unless it is center or bottom,
            // whereas horizontal falls back to Center for anything other than right or left.
            if (layout.VerticalAlignment.ToLower() == "center")
            {
                this.VerticalAlignment = VerticalAlignment.Center;
            }
            else if (layout.VerticalAlignment.ToLower() == "bottom")
            {
                this.VerticalAlignment = VerticalAlignment.Bottom;
            }

            if (layout.HorizontalAlignment.ToLower() == "right")
            {
                this.HorizontalAlignment = HorizontalAlignment.Right;
            }
            else if (layout.HorizontalAlignment.ToLower() == "left")
            {
                this.HorizontalAlignment = HorizontalAlignment.Left;
            }
            else
            {
                this.HorizontalAlignment = HorizontalAlignment.Center;
            }
        }

        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("WrapLayout::SetMargin: Failed to set Margin. No Margin definitions found", LogType.FileOnly);
                return;
            }

            double left, top, right, bottom = 0.0;

            // The expected format is "left,top,right,bottom", so "5,0,5,10" gives
            // Thickness(5,0,5,10). Empty entries are dropped before counting, so "5,,5,10" yields
            // three parts and is rejected, and parts beyond the fourth are ignored.
            var marginValue = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (marginValue.Count() < 4)
            {
                Logger.Debug("WrapLayout::SetMargin: Failed to set Margin. Margin definition is invalid", LogType.FileOnly);
                return;
            }

            // Each part is parsed with the current culture. Any unparsable part aborts the whole
            // margin, leaving the previous Margin in place, and is logged at Debug level rather
            // than Error.
            if (!double.TryParse(marginValue[0].ToString(), out left))
            {
                Logger.Debug(string.Format("WrapLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", marginValue[0]), LogType.FileOnly);
                return;
            }
            if (!double.TryParse(marginValue[1].ToString(), out top))
            {
                Logger.Debug(string.Format("WrapLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", marginValue[1]), LogType.FileOnly);
                return;
            }
            if (!double.TryParse(marginValue[2].ToString(), out right))
            {
                Logger.Debug(string.Format("WrapLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", marginValue[2]), LogType.FileOnly);
                return;
            }
            if (!double.TryParse(marginValue[3].ToString(), out bottom))
            {
                Logger.Debug(string.Format("WrapLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", marginValue[3]), LogType.FileOnly);
                return;
            }

            this.Margin = new Thickness(left, top, right, bottom);
        }
        private void BuildLayout(LayoutDefinition layout)
        {
            // Device is checked once here; Controller and the ControlFactory are checked again for
            // every child in AddControl.
            if (layout == null)
            {
                Logger.Error("WrapLayout::BuildLayout: Failed to build Wrap Layout. Layout Definition is null", LogType.FileOnly);
                return;
            }
            if (layout.Children == null)
            {
                Logger.Error("WrapLayout::BuildLayout: Failed to build Wrap Layout. Children control definition is null ", LogType.FileOnly);
                return;
            }
            if (Device == null)
            {
                Logger.Error("WrapLayout::BuildLayout: Failed to build Wrap Layout. Device object is null", LogType.FileOnly);
                return;
            }

            foreach (IConfigurationElement child in layout.Children)
            {
                // The direct cast throws for an element that is not a ControlDefinition. A null
                // element passes the cast, then ends the loop, keeping the children already added
                // and skipping the rest.
                ControlDefinition wrapLayoutControlDefinition = (ControlDefinition)child;
                if (wrapLayoutControlDefinition == null)
                {
                    Logger.Error("WrapLayout::BuildLayout: Failed to build Wrap Layout. Children control definition is null", LogType.FileOnly);
                    return;
                }
                AddControl(wrapLayoutControlDefinition);

                // A WaveOptionSet with children adds the set itself and then each of its option
                // controls as further siblings in this same panel, in definition order.
                if (wrapLayoutControlDefinition.TypeOf == "WaveOptionSet" && wrapLayoutControlDefinition.Children.Count > 0)
                {
                    WaveOptionSetDefinition waveOptionSet = wrapLayoutControlDefinition as WaveOptionSetDefinition;
                    if (waveOptionSet != null && waveOptionSet.Height != -1)
                    {
                        // Each qualifying set overwrites Height, so the last set whose Height is
                        // not -1 decides the panel height.
                        this.Height = waveOptionSet.Height;
                    }
                    foreach (IConfigurationElement optionControl in wrapLayoutControlDefinition.Children)
                    {
                        ControlDefinition item = (ControlDefinition)optionControl;
                        AddControl(item);
                    }
                }
            }
        }

        private void AddControl(ControlDefinition controlDefinition)
        {
            // A missing dependency, or a null returned by the factory, is logged and skips only
            // this child; BuildLayout continues with the next definition.
            if ((Device == null || Device.ControlFactory == null) || Controller == null)
            {
                Logger.Error(string.Format("WrapLayout::AddControl: Failed to create control for the definition {0}. Device or ControlFactory or Controller object is null", controlDefinition.Name), uFdiUIP.Core.Log.LogType.FileOnly);
                return;
            }

            IControl control = Device.ControlFactory.CreateControl(Controller, controlDefinition);
            if (control == null)
            {
                Logger.Error(string.Format("WrapLayout::AddControl: Failed to create control for the definition {0} ", controlDefinition.Name), uFdiUIP.Core.Log.LogType.FileOnly);
                return;
            }
            // Controls are appended in the order AddControl is called, which is the order the
            // panel wraps them.
            this.Children.Add(control as System.Windows.UIElement);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the true path does work, and Dispose() always passes true. Each direct child that
        /// is an IControl, or a ScrollViewer whose Content is an IControl, is disposed; other
        /// children are only removed by Clear.
        /// </summary>
        public virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (this.Children != null)
                {
                    foreach (UIElement item in this.Children)
                    {
                        if (item == null)
                            continue;

                        IControl myItem = null;
                        if (item is IControl)
                        {
                            myItem = item as IControl;
                        }
                        else if (item is ScrollViewer)
                        {
                            ScrollViewer svCtrl = item as ScrollViewer;
                            if (svCtrl != null)
                            {
                                myItem = svCtrl.Content as IControl;
                            }
                        }

                        if (myItem != null)
                        {
                            myItem.Dispose();
                            myItem = null;
                        }
                    }
                    // Clearing after the loop keeps Children unchanged while it is being
                    // enumerated.
                    this.Children.Clear();
                }
                // With Device null, a later BuildLayout logs an error and adds nothing; Controller
                // and Logger are kept.
                Device = null;
            }
        }
    }
}
