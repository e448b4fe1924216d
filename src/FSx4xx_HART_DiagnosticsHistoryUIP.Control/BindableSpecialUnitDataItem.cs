/*
 * Produces the display text for a unit enumeration, substituting a device-supplied special unit
 * string when the raw value is "253" or "255". The special unit variable's name comes from this
 * item's variable definition. Its value is used at once if already cached; otherwise it is read
 * from the device and the text is set when the response arrives. All other values are formatted by
 * the base class.
 */
using System;
using uFdiUIP.Core;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Data;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Localization;
using uFdiUIP.Core.Log;
using uFdiUIP.DataTypes;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    internal class BindableSpecialUnitDataItem : EnumDataItem
    {
        public BindableSpecialUnitDataItem(VariableDefinition dataItemDefinition, IDeviceModel device, IResourceProvider stringProvider, ILogger logger, OperationMode mode)
            : base(dataItemDefinition, device, stringProvider, logger, mode)
        {
            _Log = logger;
        }

        public override void GetFormatedText()
        {
            string specialUnitText = string.Empty;
            // Without a value or a device the method logs and returns, leaving _Text unchanged.
            if (Value == null || _Device == null)
            {
                _Log.Error("BindableSpecialUnitDataItem :: GetFormatedText : Value is Null. ", LogType.DEBUG);
                return;
            }
            if (Value.ToString() == "253" || Value.ToString() == "255")
            {
                var varDefinition = _Device.FDADeviceConfiguration.GetVariableDefinition(Name);
                if (varDefinition == null)
                {
                    return;
                }

                var specialUnitItem = _Device.GetOrCreateDataItem(varDefinition.SpecialUnit, _OperationMode);
                if (specialUnitItem == null)
                {
                    return;
                }

                // An already known special unit value is used synchronously.
                if (specialUnitItem.Value != null)
                {
                    _Text = specialUnitItem.Value.ToString();
                }
                else
                {
                    DpiList<ReadSpecifier> readSpecifiers = new DpiList<ReadSpecifier> { new ReadSpecifier(varDefinition.SpecialUnit) };
                    // Low-priority asynchronous read. _Text keeps its previous content until the
                    // callback finds a non-null result for the special unit name, and nothing here
                    // raises a change notification.
                    _Device.Read(new OperationContext { Priority = Priorities.Low, OperationMode = _OperationMode }, readSpecifiers, response =>
                    {
                        if (response != null)
                        {
                            ReadResult result = response.Find(R => R.Name.Equals(varDefinition.SpecialUnit));
                            if (result != null && result.GetValue() != null)
                            {
                                specialUnitText = result.GetValue().ToString();
                                _Text = specialUnitText;
                                _Log.Debug(string.Format("Read Special unit from device. Special Unit for {0} is : {1}", varDefinition.SpecialUnit, specialUnitText), LogType.DEBUG);
                            }
                        }
                    }, null, null);
                }
            }
            else
            {
                base.GetFormatedText();
            }
        }
    }
}
