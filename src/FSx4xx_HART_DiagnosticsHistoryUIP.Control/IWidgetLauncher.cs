using uFdiUIP.Core.Device;
namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Interface IWidgetLauncher defines methods for launching any widget.
    /// </summary>
    public interface IWidgetLauncher:System.IDisposable
    {
        /// <summary>
        /// This property gets or sets the Device instance(IDeviceModel). This instance is used to dynamically 
        /// create widgets from the device package.
        /// </summary>
        IDeviceModel Device { get; set; }

        /// <summary>
        /// Method implementation for Launch. It is used to launch the widget by specifying the widget name and the mode.
        /// </summary>
        /// <param name="widgetName">A string value (widget name) which is used for loading the widget in the view.</param>
        /// <param name="mode">A string value (Operating mode) which defines the mode for displaying the values. It can be “OffOnline”, “Online” and “ViewEdit”.</param>
        void Launch(string widgetName, string mode);
        /// <summary>
        /// Method implementation for Remove widget from Factory. It is used to remove the widget by specifying the widget name.
        /// </summary>
        /// <param name="widgetName">A string value (widget name) which is used for to remove the widget</param>
        void Remove(string widgetName);

        /// <summary>
        /// Method implementation for Removing all the widget from Factory.
        /// </summary>
        void RemoveAll();
    }
}
