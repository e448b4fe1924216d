using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.UI;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Class that represents the Dock Layout.
    /// </summary>
    public class DockLayout : DockPanel, IControl, IDisposable
    {
        /// <summary>
        /// Event Handler for the control using the PropertyChanged event.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;

        /// <summary>
        /// These members are assigned from outside before Initialize; Logger is used without a null
        /// check.
        /// </summary>
        public ControlDefinition Definition { get; set; }
        public IDeviceModel Device { get; set; }
        public IWidgetController Controller { get; set; }
        public ILogger Logger { get; set; }

        /// <summary>
        /// Enable member to enable or disable a control.  May not be valid on all controls.
        /// </summary>
        public bool _Enabled;

        /// <summary>
        /// Enable/Disable the control.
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
                // Off the UI thread the change is queued at ApplicationIdle priority, so IsEnabled
                // lags behind Enabled and PropertyChanged fires before the visual change.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The field is read when the queued action runs, so the last value set
                        // wins if several updates are queued.
                        this.IsEnabled = _Enabled;
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.IsEnabled = _Enabled;
                }

                OnPropertyChanged("Enabled");
            }
        }


        /// <summary>
        /// Visible member to show or hide a control.
        /// </summary>
        public bool _Visible;

        /// <summary>
        /// Visible property to show or hide the control.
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
                // Unlike Enabled, the queued action uses the captured value, so each queued update
                // applies its own value in order.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed;
                        }),
                        System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed;
                }
                OnPropertyChanged("Visible");
            }
        }

        /// <summary>
        /// Dictionary to help identify the three dock that are defined as strings
        /// </summary>
        /// <remarks>
        /// Dictionary, could be implemented as mapping/hashtable. But, small set, dictionary should be fine.
        /// </remarks>
        private Dictionary<string, Dock> _DockDictionary = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public DockLayout()
            : base()
        {
            // Keys are case-sensitive: "left" is not found and the child keeps its default dock.
            _DockDictionary = new Dictionary<string, Dock>();
            _DockDictionary["Left"] = Dock.Left;
            _DockDictionary["Right"] = Dock.Right;
            _DockDictionary["Top"] = Dock.Top;
            _DockDictionary["Bottom"] = Dock.Bottom;
        }

        /// <summary>
        /// Event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        /// <summary>
        /// Property changed method for the dock container
        /// </summary>
        /// <param name="info">Property information</param>
        protected void OnPropertyChanged(string info)
        {
            _PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Method to initialize the DockLayout control
        /// </summary>
        public void Initialize()
        {
            // Initialize stops before building anything when Definition is missing or is not a
            // DockLayoutDefinition.
            if (Definition == null)
            {
                Logger.Error("DockLayout::Initialize: Failed to Initialize Dock Layout. Definition is null");
                return;
            }

            DockLayoutDefinition layout = Definition as DockLayoutDefinition;

            if (layout == null)
            {
                Logger.Error("DockLayout::Initialize: Failed to Initialize Dock Layout. Unable to typecast Definition to DockLayoutDefinition");
                return;
            }

            // Children are added before tab navigation, margin and enabled state are applied.
            BuildLayout(layout);
            // Setup for panel tabbing
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Continue);

            SetMargin(layout);

            // Set through Enabled, so the getter and its notification follow the definition.
            this.Enabled = this.Definition.Enabled;
        }

        /// <summary>
        /// Helper Methods that assists in setting the margin from a margin string ("length,top,right,bottom").
        /// Delegates the actual implementation to the platform.
        /// </summary>
        /// <param name="ctrlDefinition">Control Definition we wish to set the Margin for.</param>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            if (String.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("DockLayout::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }

            double left, top, right;
            double bottom = 0.0;
            string[] marginList = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            // Only four-value margins are accepted here; a single value, valid for DataControl, is
            // rejected and logged.
            if (marginList.Count() < 4)
            {
                Logger.Debug(String.Format("DockLayout::SetMargin: Failed to set Margin. Margin definition is invalid"));
                return;
            }

            // Any part that fails to parse leaves the current Margin unchanged.
            if (!Double.TryParse(marginList[0].ToString(), out left))
            {
                Logger.Debug(String.Format("DockLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", marginList[0]));
                return;
            }

            if (!Double.TryParse(marginList[1].ToString(), out top))
            {
                Logger.Debug(String.Format("DockLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", marginList[1]));
                return;
            }

            if (!Double.TryParse(marginList[2].ToString(), out right))
            {
                Logger.Debug(String.Format("DockLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", marginList[2]));
                return;
            }

            if (!Double.TryParse(marginList[3].ToString(), out bottom))
            {
                Logger.Debug(String.Format("DockLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", marginList[3]));
                return;
            }

            this.Margin = new Thickness(left, top, right, bottom);
        }

        /// <summary>
        /// Method which retrieves DockLayoutDefinition and adds the controls into DockLayout control
        /// </summary>
        /// <param name="layout">Definition of DockLayout </param>
        private void BuildLayout(DockLayoutDefinition layout)
        {
            if (layout == null)
            {
                Logger.Error("DockLayout::BuildLayout: Failed to build Dock Layout. Layout Definition is null");
                return;
            }

            if (layout.Children == null)
            {
                Logger.Error("DockLayout::BuildLayout: Failed to build Dock Layout. Children control definition is null ");
                return;
            }

            // Get the last child fill from the definition
            LastChildFill = layout.IsLastChildFill;

            if (Device != null)
            {
                // The Children collection is cast to ReadOnlyCollection; a different collection
                // type makes this null and the foreach throws.
                foreach (var control in layout.Children as ReadOnlyCollection<uFdiUIP.Core.Configuration.IConfigurationElement>)
                {
                    // An explicit cast throws on a wrong type rather than giving null; a null
                    // entry stops the loop and leaves the later children unadded.
                    uFdiUIP.Core.Common.ControlDefinition def = (uFdiUIP.Core.Common.ControlDefinition)control;
                    if (def == null)
                    {
                        Logger.Error("DockLayout::BuildLayout: Failed to build Dock Layout. Children control definition is null");
                        return;
                    }
                    AddControl(def);
                }
            }
            else
            {
                Logger.Error("DockLayout::BuildLayout: Failed to build Dock Layout. Device object is null");
            }

        }

        /// <summary>
        /// Helper method which adds control to the dock panel.
        /// </summary>
        /// <param name="controlDefinition">Control Definition</param>
        private void AddControl(ControlDefinition controlDefinition)
        {
            if (Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error(string.Format("DockLayout::AddControl: Failed to create control for the definition {0}. Device or ControlFactory or Controller object is null", controlDefinition.Name));
                return;
            }

            var control = Device.ControlFactory.CreateControl(this.Controller, controlDefinition);

            if (control == null)
            {
                Logger.Error(string.Format("DockLayout::AddControl: Failed to create control for the definition {0} ", controlDefinition.Name));
                return;
            }

            // A missing or unknown dock value leaves the child at DockPanel's default, Left.
            if (!String.IsNullOrEmpty(controlDefinition.Dock) && _DockDictionary.ContainsKey(controlDefinition.Dock))
            {
                DockPanel.SetDock(control as UIElement, _DockDictionary[controlDefinition.Dock]);
            }
            else
            {
                Logger.Debug(String.Format("DockLayout::AddControl: Failed to set the Dock for {0} ", controlDefinition.Name));
            }

            // Control creation failures are logged and skipped, so later children are still added.
            this.Children.Add(control as UIElement);

        }

        #region Disposable

        /// <summary>
        /// Method that removes the children controls from the stack panel
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Private Dispose method.
        /// </summary>
        /// <param name="disposable">Parameter that decides if we can dispose the class</param>
        /// <remarks>
        /// Design: The below piece of code iterates through the children and calls those children that implment
        /// IDisposable Interface. If the root control is not disposable, it checks if the container is a scrollviewer.
        /// </remarks>
        private void Dispose(bool disposable)
        {
            // The children belong to the UI thread, so a call from another thread runs the whole
            // dispose there and blocks until it is done.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => Dispose(disposable)));
                return;
            }
            if (disposable)
            {
                if (this.Children != null)
                {
                    // Children are disposed in this loop before Clear, so they can still reach
                    // their own state while disposing.
                    foreach (var child in this.Children)
                    {
                        if (child == null)
                            continue;

                        IControl control = null;

                        if (child is IControl)
                        {
                            control = child as IControl;
                        }
                        else if (child is ScrollViewer)
                        {
                            ScrollViewer sv = child as ScrollViewer;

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

                    // Children can only be changed on the UI thread, so Clear is marshalled
                    // synchronously when called from elsewhere.
                    if (this.Dispatcher.CheckAccess())
                    {
                        this.Children.Clear();
                    }
                    else
                    {
                        this.Dispatcher.Invoke(
                         new Action(() =>
                         {
                             this.Children.Clear();
                         }));
                    }
                }

                if (_DockDictionary != null)
                {
                    _DockDictionary.Clear();
                }

                // References are dropped last so the layout no longer keeps the device, controller
                // or definition alive.
                this.Device = null;
                this.Controller = null;
                this.Definition = null;
            }
        }

        #endregion
    }

}
