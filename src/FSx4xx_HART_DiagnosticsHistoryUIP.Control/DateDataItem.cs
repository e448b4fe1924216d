using System;
using System.Globalization;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Localization;
using uFdiUIP.Core.Log;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Data item of a date variable, as the Date control edits it: its value as a date.
    /// </summary>
    public class DateDataItem : DataItem
    {
        public DateDataItem(VariableDefinition dataItemDefinition, IDeviceModel device, IResourceProvider stringProvider, ILogger logger, OperationMode mode)
            : base(dataItemDefinition, device, stringProvider, logger, mode)
        {
        }

        /// <summary>
        /// The date of the value, or DateTime.MinValue when the value is no date.
        /// </summary>
        public DateTime GetCurrentDataItem()
        {
            DateTime date;
            if (Value is DateTime)
            {
                return (DateTime)Value;
            }
            return Value != null && DateTime.TryParse(Value.ToString(), CultureInfo.CurrentCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
        }

        public void SetCurrentDataItem(DateTime date)
        {
            SetValue(date);
        }
    }
}
