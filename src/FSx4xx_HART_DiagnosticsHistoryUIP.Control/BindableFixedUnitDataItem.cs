using uFdiUIP.Core.Common;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Localization;
using uFdiUIP.Core.Log;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Object that holds somewhere a value for fixed (not from device) Unit Data Items
    /// </summary>
    public class BindableFixedUnitDataItem : DataItem
    {
        #region Constructor

        /// <summary>
        ///  Initialize BindableFixedUnitDataItem
        /// </summary>
        /// <param name="dataItemDefinition">VariableDefinition</param>
        /// <param name="device">DeviceModel</param>
        /// <param name="stringProvider">String ResourceProvider</param>
        /// <param name="logger">Logger</param>
        /// <param name="mode">OperationMode</param>
        public BindableFixedUnitDataItem(VariableDefinition dataItemDefinition, IDeviceModel device, IResourceProvider stringProvider, ILogger logger, OperationMode mode)
            : base(dataItemDefinition, device, stringProvider, logger, mode)
        {
            // The base constructor is expected to set _Log, since the logger argument is not
            // assigned here.
            if ((stringProvider == null) || (dataItemDefinition == null))
            {
                _Log.Error("BindableFixedUnitDataItem :: ResourceProvider is Null.", LogType.FILE);
                return;
            }

            // The value is the localized label itself, never a device reading.
            Value = stringProvider.GetString(dataItemDefinition.Label);
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Invokes when Culture must change in server
        /// </summary>
        /// <param name="culture">Culture</param>
        public override void OnCultureChanged(string culture)
        {

            if (_Definition == null || _ResourceProvider == null)
            {
                return;
            }

            // Re-reads the label so the value follows the new culture.
            Value = _ResourceProvider.GetString(_Definition.Label);
        }

        /// <summary>
        /// Gets the formatted text of BindableFixedUnitDataItem
        /// </summary>
        public override void GetFormatedText()
        {
            if (_Definition == null || _ResourceProvider == null)
            {
                return;
            }

            // Text always equals the localized label, whatever Value currently holds.
            _Text = _ResourceProvider.GetString(_Definition.Label);
        }

        #endregion Public Methods
    }
}
