using uFdiUIP.Core.Common;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Localization;
using uFdiUIP.Core.Log;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Object that holds values for bindable Unit Data Items.
    /// </summary>
    public class BindableUnitDataItem : DataItem
    {
        /// <summary>
        /// Constructor of BindableUnitDataItem
        /// </summary>
        /// <param name="dataItemDefinition">VariableDefinition</param>
        /// <param name="device">DeviceModel</param>
        /// <param name="stringProvider">String ResourceProvider</param>
        /// <param name="logger">Logger</param>
        /// <param name="mode">OperationMode</param>
        public BindableUnitDataItem(VariableDefinition dataItemDefinition, IDeviceModel device, IResourceProvider stringProvider, ILogger logger, OperationMode mode)
            : base(dataItemDefinition, device, stringProvider, logger, mode)
        {
            _Log = logger;
        }

        /// <summary>
        /// Gets the FormatedText of BindableUnitDataItem
        /// </summary>
        public override void GetFormatedText()
        {
            // A null value leaves the previous text unchanged rather than clearing it.
            if (Value == null)
            {           
            }
            else
            {
                base.GetFormatedText();
            }
        }
    }
}
