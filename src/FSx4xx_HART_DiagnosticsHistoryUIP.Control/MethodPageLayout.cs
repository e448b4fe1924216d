/*
 * Hosts a method page as a content control whose single child is built from a layout definition.
 * Definition, Device, Controller and Logger must be set first. Initialize then checks that
 * Definition is a MethodPageLayoutDefinition. BuildLayout takes the first entry of the View's
 * children, has the device's control factory create it, and makes the result the Content. Enabled
 * and Visible update the WPF element and raise PropertyChanged, queuing cross-thread updates at
 * ApplicationIdle priority. Dispose disposes the hosted control and drops the references.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using uFdiUIP.Core.Common;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.UI;
namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    public class MethodPageLayout : ContentControl, IControl
    {
        #region Member
        /// <summary>
        /// _Enabled starts false even though IsEnabled starts true, so the getter reports false
        /// until Enabled is first set.
        /// </summary>
        public bool _Enabled;
        public bool _Visible;
        #endregion

        #region Properties
        public ControlDefinition Definition { get; set; }
        public IWidgetController Controller { get; set; }
        public IDeviceModel Device { get; set; }
        public ILogger Logger { get; set; }

        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                if (this.Dispatcher.CheckAccess() == false)
                {
                    // Invoke blocks the calling thread. At ApplicationIdle priority it waits until
                    // the dispatcher has finished input and rendering work, so a busy UI delays
                    // the caller.
                    this.Dispatcher.Invoke((Action)(() =>
                    {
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
                        // Value is the setter's captured argument, so a later write to _Visible
                        // does not change what this queued call applies.
                        this.Visibility = (value == true) ? Visibility.Visible : Visibility.Collapsed;
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.Visibility = (value == true) ? Visibility.Visible : Visibility.Collapsed;
                }
                OnPropertyChanged("Visible");
            }
        }
        #endregion

        #region Constructors
        public MethodPageLayout()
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
        /// Every failure path logs and returns, which leaves Content empty.
        /// </summary>
        public void Initialize()
        {
            if (Definition == null)
            {
                Logger.Error("MethodPageLayout::Initialize: Failed to Initialize MethodPage Layout. Definition is null");
                return;
            }

            // The as-cast turns a definition of another type into null, so that case is logged
            // rather than thrown.
            MethodPageLayoutDefinition layout = Definition as MethodPageLayoutDefinition;
            if (layout == null)
            {
                Logger.Error("MethodPageLayout::Initialize: Failed to Initialize MethodPage Layout. Unable to typecast Definition to MethodPageDefinition");
                return;
            }
            BuildLayout(layout);
        }
        private void BuildLayout(MethodPageLayoutDefinition layout)
        {
            if (layout == null)
            {
                Logger.Error("MethodPageLayout::BuildLayout: Failed to build MethodPage Layout. Layout Definition is null");
                return;
            }
            // layout.Children must be non-null even though only View.Children is read below.
            if ((layout.Children == null) || (layout.View == null) || (layout.View.Children == null))
            {
                Logger.Error("MethodPageLayout::BuildLayout: Failed to build MethodPage Layout. Children control definition is null ");
                return;
            }

            // Only the first view child is used. An empty list, or a first entry that is not a
            // LayoutDefinition, yields null and is logged. For example, a view holding three
            // layout definitions hosts only the first.
            LayoutDefinition childDef = layout.View.Children.FirstOrDefault() as LayoutDefinition;
            if (childDef == null)
            {
                Logger.Error("MethodPageLayout::BuildLayout: Failed to build MethodPage Layout. Children control definition is null ");
                return;
            }
            if ((Device == null) || (Device.ControlFactory == null) || (Controller == null))
            {
                Logger.Error("MethodPageLayout::BuildLayout: Failed to build MethodPage Layout. Device or ControlFactory or Controller object is null");
                return;
            }
            IControl control = Device.ControlFactory.CreateControl(Controller, childDef);
            if (control == null)
            {
                Logger.Error(string.Format("MethodPageLayout::BuildLayout: Failed to build MethodPage Layout. Failed to create control for the definition {0} ", childDef.Name));
                return;
            }
            // The created control becomes the sole content, which is where Dispose later finds it.
            this.Content = control;
        }
        #endregion
        #region IDispose
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// This overload is private, so derived classes cannot extend the cleanup. It runs on
        /// whichever thread calls Dispose.
        /// </summary>
        private void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (this.Content != null)
                {
                    // Only content that implements IControl is disposed, and Content itself stays
                    // assigned.
                    IControl control = this.Content as IControl;
                    if (control != null)
                    {
                        control.Dispose();
                        control = null;
                    }

                }
                // No event subscription is made in this class, so releasing these references is
                // the rest of the cleanup.
                Device = null;
                Controller = null;
                Definition = null;
            }
        }
        #endregion

    }
}
