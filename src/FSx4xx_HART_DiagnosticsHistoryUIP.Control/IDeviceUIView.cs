using System;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Implements the view within the host container
    /// </summary>
    public interface IDeviceUIView:IDisposable
    {
        /// <summary>
        /// initialize the UI device view
        /// </summary>
        /// <param name="menuName">Name of the menu</param>
        /// <returns>Returns the status as Boolean</returns>
        Boolean Initialize(string menuName);
        /// <summary>
        /// On online state Changed
        /// Widgets need to be updated based on the state
        /// </summary>
        /// <param name="state">current state  of widget, if <paramref name="state"/> is true, the device is online
        /// else, the device is offline</param>
        void OnOnlineStateChanged(bool state);

        /// <summary>
        /// Refresh the view
        /// </summary>
        void Refresh();

        /// <summary>
        /// Prepare the ui to release
        /// </summary>
        /// <returns>True if success else false</returns>
        Boolean PrepareToRelease();

        /// <summary>
        /// For closing the dialog
        /// </summary>
        event CloseEventDelegate Close;


    }
}
