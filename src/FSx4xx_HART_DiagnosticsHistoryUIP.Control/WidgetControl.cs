/*
 * WPF user control that acts as a device widget by passing its work to an IWidgetController.
 * Callers set Device and Definition, then call Initialize, which creates the controller, hooks its
 * hot-state event and hands it the definition, device and this widget. ActivateWidget,
 * DeactivateWidget, CancelChanges and Close then forward to that controller and do nothing when
 * none exists. The controller's hot-state event is raised again as this widget's
 * WidgetHotStateChanged. Enabled and Visible apply their values on the UI thread, and Dispose
 * unhooks and disposes the controller.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.UI;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    public class WidgetControl : UserControl, IWidget, IControl, IDisposable
    {
        protected PropertyChangedEventHandler _PropertyChanged;
        public bool _Enabled;
        public bool _Visible;

        private bool _Closed = false;
        private WidgetHotStateChangeDelegate _WidgetHotStateChanged = null;

        public WidgetControl()
        {
        }

        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// Reads through to the controller, so it throws if accessed before Initialize has created
        /// one or after Dispose.
        /// </summary>
        public bool IsDirty { get { return Controller.IsDirty; } }
        public UIWidgetCollection Widgets { get; set; }
        public ILogger Logger { get; set; }

        public event WidgetHotStateChangeDelegate WidgetHotStateChanged
        {
            add { _WidgetHotStateChanged += value; }
            remove { _WidgetHotStateChanged -= value; }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        protected void OnPropertyChanged(string info)
        {
            if (_PropertyChanged == null) return;
            _PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        public virtual bool EnableCloseWidget { get; set; }
        public ControlDefinition Definition { get; set; }
        public IWidgetController Controller { get; set; }
        public IDeviceModel Device { get; set; }
        /// <summary>
        /// Stores the flag immediately, then applies it to IsEnabled on the UI thread, blocking
        /// through Dispatcher.Invoke when called from another thread.
        /// </summary>
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        IsEnabled = _Enabled;
                    }));
                }
                else
                {
                    IsEnabled = _Enabled;
                }
            }
        }

        public bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // True shows the control; false collapses it, so it also gives up its
                        // layout space.
                        Visibility = value == true ? Visibility.Visible : Visibility.Collapsed;
                    }));
                }
                else
                {
                    Visibility = value == true ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        public string WidgetName { get; set; }
        public OperationMode Mode { get; set; }

        /// <summary>
        /// Returns null when Device is unset, in which case Initialize leaves the widget without a
        /// controller. Being virtual, it lets subclasses supply another controller type.
        /// </summary>
        protected virtual IWidgetController CreateController()
        {
            return Device != null ? new WidgetController(Device, Device.Logger) : null;
        }

        public virtual void Initialize()
        {
            Controller = CreateController();
            if (Controller != null) Controller.WidgetHotStateChanged += OnWidgetHotStateChanged;

            // Definition must be a WidgetDefinition here; otherwise the cast yields null and
            // reading CanSubscribe throws.
            if (Controller != null && Device != null)
            {
                Controller.Definition = Definition as WidgetDefinition;
                Controller.IsSubscribable = (Definition as WidgetDefinition).CanSubscribe;
                Controller.Device = Device;
                Controller.Widget = this;
            }
        }

        /// <summary>
        /// Adapts the controller's (source, args) event to the parameterless hot-state delegate.
        /// </summary>
        private void OnWidgetHotStateChanged(object source, EventArgs ev)
        {
            OnWidgetHotStateChanged();
        }

        public virtual void ActivateWidget()
        {
            if (Controller == null)
            {
                return;
            }

            Controller.Activate();
        }

        public virtual void DeactivateWidget()
        {
            if (Controller == null)
            {
                return;
            }

            Controller.Deactivate();
        }

        public void CancelChanges()
        {
            if (Controller == null) return;
            Controller.CancelChanges();
        }

        public void OnWidgetHotStateChanged()
        {
            if (_WidgetHotStateChanged == null) return;
            _WidgetHotStateChanged();
        }

        /// <summary>
        /// _Closed makes repeated calls do nothing, so the controller is closed at most once.
        /// </summary>
        public virtual void Close()
        {
            if (_Closed) return;
            if (Controller != null) Controller.Close();
            _Closed = true;
        }

        /// <summary>
        /// Returns the definition's name, or an empty string when there is no definition or name.
        /// </summary>
        public override string ToString()
        {
            string text = string.Empty;
            if (Definition != null && Definition.Name != null)
            {
                text += Definition.Name;
            }

            return text;
        }

        public void SetHeaderLabel(String str)
        {
        }

        public virtual void SetEnableState(bool state)
        {
        }

        public void ClearHotItems()
        {
        }

        public void Remove(string widgetName)
        {
        }

        public void RemoveAll()
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Clears references whatever the flag is. The handler is removed before the controller is
        /// disposed, so the controller can no longer call back into this widget. The controller
        /// must implement IDisposable, or the cast throws.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        {
            if (Device != null)
            {
                Device = null;
            }

            if (Controller != null)
            {
                Controller.WidgetHotStateChanged -= OnWidgetHotStateChanged;
                ((IDisposable)Controller).Dispose();
                Controller = null;
            }
            Definition = null;
        }
    }
}
