/*
 * Shows a definition's group of child controls as an expandable tree node whose header is a
 * localized label. Device, Definition, Controller and Logger must be set before Initialize.
 * Initialize subscribes to language changes, sets the header, and asks the device's control
 * factory for one control per child definition, adding each as a tree item. Enabled and Visible
 * keep their own fields, push the value onto the WPF element (marshalling to the dispatcher thread
 * when needed) and then raise PropertyChanged. Dispose reverses Initialize: it disposes and clears
 * the child items, removes the language handler and drops the references.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using uFdiUIP.Core.Common;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Localization;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.UI;
using uFdiUIP.Core.Widget;
namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    public class GroupLayout : TreeViewItem, IControl
    {
        #region Members

        /// <summary>
        /// _Visible starts false while the element itself starts visible, so the getter can
        /// disagree with what is shown until Visible is first set.
        /// </summary>
        public bool _Visible;
        /// <summary>
        /// Starts true, which matches WPF's default IsEnabled.
        /// </summary>
        public bool _Enabled = true;

        #endregion

        #region Properties
        public ILogger Logger { get; set; }
        public ControlDefinition Definition { get; set; }
        public IWidgetController Controller { get; set; }
        public IDeviceModel Device { get; set; }
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                // IsEnabled may only be set on the dispatcher thread, so other callers go through
                // a blocking Invoke. The field itself is written first, on the caller's thread.
                if (this.Dispatcher.CheckAccess() == false)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        this.IsEnabled = _Enabled;
                    }));
                }
                else
                {
                    this.IsEnabled = _Enabled;
                }
                // Raised on the caller's thread, after the element has been updated.
                OnPropertyChanged("Enabled");
            }
        }
        public bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                if (this.Dispatcher.CheckAccess() == false)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        // False maps to Collapsed, so a hidden group gives up its space in the
                        // tree rather than leaving a gap.
                        this.Visibility = (value == true) ? Visibility.Visible : Visibility.Collapsed;
                    }));
                }
                else
                {
                    this.Visibility = (value == true) ? Visibility.Visible : Visibility.Collapsed;
                }
                OnPropertyChanged("Visible");
            }
        }
        #endregion                

        #region Contructors
        public GroupLayout()
        {
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }
        protected PropertyChangedEventHandler _PropertyChanged;
        protected void OnPropertyChanged(string info)
        {
            if (_PropertyChanged != null)
                _PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Each guard logs and returns before anything is subscribed or added.
        /// </summary>
        public void Initialize()
        {
            if (this.Device == null)
            {
                Logger.Error("GroupLayout::Initialize: Failed to Initialize Group Layout. Device object is null");
                return;
            }
            if ((Definition == null) || (Definition.Children == null))
            {
                Logger.Error("GroupLayout::Initialize: Failed to Initialize Group Layout. Definition is null");
                return;
            }
            // Subscribed before the first ApplyLabels, so later language switches re-read the
            // header. Dispose removes this handler.
            this.Device.ResourceProvider.LanguageChanged += new LanguageChangedDelegate(OnResourceProviderLanguageChanged);
            ApplyLabels();
            foreach (var childDefinition in Definition.Children)
            {
                // Null entries are logged at debug level and skipped. The rest are added in
                // definition order, so tree item order follows Definition.Children.
                ControlDefinition controlDefinition = (ControlDefinition)childDefinition;
                if (controlDefinition == null)
                {
                    Logger.Debug("GroupLayout::Initialize: Failed to Initialize Group Layout. Children control definition is null");
                    continue;
                }
                else
                    AddControl(controlDefinition);
            }

            // Expanded so the children show without any user action.
            this.IsExpanded = true;
            // Set through Enabled, so the getter and its notification follow the definition.
            this.Enabled = Definition.Enabled;
            // Local mode orders the TabIndex values of this group's items among themselves only,
            // and focus then moves on past the group.
            System.Windows.Input.KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Local);
        }
        /// <summary>
        /// The culture argument is unused. The header is fetched again for the same label key.
        /// </summary>
        private void OnResourceProviderLanguageChanged(string culture)
        {
            ApplyLabels();
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// A null factory result is logged and skipped, so one failed child leaves the rest of the
        /// group in place.
        /// </summary>
        private void AddControl(ControlDefinition controlDefinition)
        {
            if ((Device == null) || (Device.ControlFactory == null) || (Controller == null))
            {
                Logger.Error(String.Format("GroupLayout::AddControl: Failed to create control for the definition {0}. Device or ControlFactory or Controller object is null", controlDefinition.Name));
                return;
            }
            var control = Device.ControlFactory.CreateControl(Controller, controlDefinition);
            if (control == null)
            {
                Logger.Error(string.Format("GroupLayout::AddControl: Failed to create control for the definition {0} ", controlDefinition.Name));
                return;
            }
            this.Items.Add(control);
        }
        /// <summary>
        /// Definition.Label serves as a resource key. The header becomes the provider's string for
        /// it.
        /// </summary>
        private void ApplyLabels()
        {
            if ((this.Device == null) || (this.Device.ResourceProvider == null))
            {
                Logger.Error("GroupLayout::ApplyLabels: Failed to Get Resource String. Device object is null");
            }
            if (this.Definition == null)
            {
                Logger.Error("GroupLayout::ApplyLabels: Failed to Get Resource String. Definition is null");
            }
            else
                this.Header = this.Device.ResourceProvider.GetString(this.Definition.Label);
        }
        #endregion
        #region IDispose
        public void Dispose()
        {
            Dispose(true);
        }
        public virtual void Dispose(bool disposable)
        {
            // The items belong to the UI thread, so a call from another thread runs the whole
            // dispose there and blocks until it is done.
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.Invoke(new Action(() => Dispose(disposable)));
                return;
            }
            if (disposable)
            {
                if (this.Items != null)
                {
                    // Each item is cast to IControl. Only items that also implement IDisposable
                    // are disposed, and all of this happens before the collection is cleared.
                    foreach (IControl item in this.Items)
                    {
                        IDisposable disposableItem = item as IDisposable;
                        if (disposableItem == null)
                        {
                            continue;
                        }
                        disposableItem.Dispose();
                    }
                    if (this.Dispatcher.CheckAccess() == false)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                            {
                                this.Items.Clear();
                            }));
                    }
                    else
                    {
                        this.Items.Clear();
                    }
                }
                if (this.Device != null)
                {
                    // A new delegate for the same instance and method compares equal, so this
                    // removes the handler added in Initialize.
                    this.Device.ResourceProvider.LanguageChanged -= new LanguageChangedDelegate(OnResourceProviderLanguageChanged);
                    this.Device = null;
                }
                // Clearing these ends the group's hold on the controller and definition.
                this.Controller = null;
                this.Definition = null;
            }
        }
        #endregion
    }
}
