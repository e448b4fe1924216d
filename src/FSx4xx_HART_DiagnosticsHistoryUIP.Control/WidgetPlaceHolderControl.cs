using System;
using System.Collections;
using System.Windows.Controls;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.UI;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Items control that hosts launched widgets.
    /// </summary>
    public class WidgetPlaceHolderControl : ItemsControl, IWidgetLauncher, IDisposable
    {
        /// <summary>
        /// Gets or sets the current device.
        /// </summary>
        public IDeviceModel Device { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WidgetPlaceHolderControl" /> class.
        /// </summary>
        public WidgetPlaceHolderControl()
        {
        }

        /// <summary>
        /// Launches the specified widget.
        /// </summary>
        /// <param name="widgetName">Name of the widget.</param>
        /// <param name="mode">The operation mode.</param>
        public void Launch(string widgetName, string mode)
        {
            // Launch does nothing if no device is set, the name has no widget definition, or the
            // factory returns no widget.
            if (Device != null)
            {
                WidgetDefinition wd = Device.UIConfiguration.GetWidgetDefinition(widgetName) as WidgetDefinition;

                if (wd == null)
                {
                    return;
                }

                // Only the exact, case-sensitive string "Online" selects online mode. Any other
                // value, including null, means offline.
                OperationMode operationMode = mode == "Online" ? OperationMode.OnlineMode : OperationMode.OfflineMode;

                IWidget widget = Device.ControlFactory.CreateWidget(Device, wd, operationMode);

                if (widget != null)
                {
                    // Each call appends a new widget, so launching the same name twice shows two
                    // widgets.
                    this.Items.Add(widget);
                }
            }
        }

        /// <summary>
        /// Removes the specified widget.
        /// </summary>
        /// <param name="widgetName">Name of the widget.</param>
        public void Remove(string widgetName)
        {
        }

        /// <summary>
        /// Removes all widgets.
        /// </summary>
        public void RemoveAll()
        {
            // This only detaches the widgets. They are disposed only in Dispose.
            if (this.Items != null)
            {
                this.Items.Clear();
            }
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (this.Items != null)
                {
                    // Widgets are disposed during enumeration and the collection is cleared
                    // afterwards, because changing it mid-enumeration would invalidate the
                    // enumerator.
                    IEnumerator e = this.Items.SourceCollection.GetEnumerator();

                    while (e.MoveNext())
                    {
                        IWidget widget = e.Current as IWidget;
                        if (widget != null)
                        {
                            widget.Dispose();
                            widget = null;
                        }
                    }

                    this.Items.Clear();
                }
            }
        }

        #endregion

    }
}
