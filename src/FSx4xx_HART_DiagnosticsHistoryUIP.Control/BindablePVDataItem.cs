using System;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Data;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Localization;
using uFdiUIP.Core.Log;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Object that holds values for Primary Value Variables Home UIP Tile.
    /// </summary>
    public class BindablePVDataItem : EnumDataItem
    {
        /// <summary>
        /// Cache of bindable items keyed by name. This object owns them and disposes them with
        /// itself.
        /// </summary>
        private DataItemCollection _BindableItemCollection = null;
        #region Constructor

        /// <summary>
        /// Constructor to Initialize BindablePVDataItem
        /// </summary>
        /// <param name="dataItemDefinition">VariableDefinition</param>
        /// <param name="device">DeviceModel</param>
        /// <param name="stringProvider">ResourceProvider</param>
        /// <param name="logger">Logger</param>
        /// <param name="mode">OperationMode</param>
        public BindablePVDataItem(VariableDefinition dataItemDefinition, IDeviceModel device, IResourceProvider stringProvider, ILogger logger, OperationMode mode)
            : base(dataItemDefinition, device, stringProvider, logger, mode)
        {
             _BindableItemCollection = new DataItemCollection();
        }

        #endregion Constructor

        #region Private Methods
        
        /// <summary>
        /// Gets or creates a bindable dataitem based on its name
        /// </summary>
        /// <param name="dataItemName">Name of the dataitem to be created</param>
        /// <returns>bindable data item</returns>
        private DataItem GetOrCreateBindableDataItem(string dataItemName)
        {
            DataItem variable = null;
            if (_BindableItemCollection == null)
            {
                _BindableItemCollection = new DataItemCollection();
            }
            // Reuses the cached item so repeated requests share one instance and one device
            // binding.
            if (_BindableItemCollection.Contains(dataItemName))
            {
                variable = _BindableItemCollection[dataItemName] as DataItem;
            }
            else
            {
                if (_Device == null)
                {
                    _Log.Error("BindablePVDataItem :: GetOrCreateBindableDataItem : Device is Null.", LogType.FILE);
                    return variable;
                }

                // If the device returns a non-DataItem, null is cached and returned.
                variable = _Device.CreateBindableDataItem(dataItemName, _OperationMode) as DataItem;
                _BindableItemCollection.Add(variable);
            }

            return variable;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Sets the Value and performs value compare as per algorithm
        /// </summary>
        /// <param name="value">Value to set</param>
        public override void SetValue(object value)
        {
            base.SetValue(value);
        }

        protected override void Dispose(bool disposing)
        {
            
            // Items are disposed only on an explicit Dispose, not from a finalizer.
            if (disposing)
            {
                if (_BindableItemCollection != null)
                {
                    _BindableItemCollection.Dispose();
                    _BindableItemCollection = null;
                }
            }
            base.Dispose(disposing);
        }

        #endregion Public Methods
    }
}
