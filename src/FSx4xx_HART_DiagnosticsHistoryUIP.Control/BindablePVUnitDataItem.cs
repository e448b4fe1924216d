/*
 * Keeps an enumerated unit selection in sync with a readable unit text. SetValue maps an incoming
 * value onto one of the Enumeration entries, or stores it raw, and then raises Value and Text
 * change notifications. UpdateRelatedItem takes a read result and finds the matching entry. It
 * then follows that entry's variable definition to its unit variable and sets this item's Value
 * from the unit text, taken either from a fixed unit item or from an asynchronous device read.
 * Unit items are created once per name through the device and cached in a private collection that
 * Dispose releases.
 */
using System.Linq;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Data;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Localization;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.Util;
using uFdiUIP.DataTypes;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    public class BindablePVUnitDataItem : EnumDataItem
    {
        /// <summary>
        /// Cache of unit data items looked up by name, filled by GetOrCreateBindableDataItem and
        /// set to null by Dispose.
        /// </summary>
        private DataItemCollection _BindableItemCollection = null;
        public BindablePVUnitDataItem(VariableDefinition dataItemDefinition, IDeviceModel device, IResourceProvider stringProvider, ILogger logger, OperationMode mode)
            : base(dataItemDefinition, device, stringProvider, logger, mode)
        {
            _Log = logger;
            _BindableItemCollection = new DataItemCollection();
        }

        /// <summary>
        /// Returns the cached item for the name, or asks the device to create one and caches it.
        /// Without a device it returns null and caches nothing, so a later call can try again. The
        /// collection is recreated if Dispose has cleared it.
        /// </summary>
        private DataItem GetOrCreateBindableDataItem(string DataItemName)
        {
            DataItem item = null;
            if (_BindableItemCollection == null)
            {
                _BindableItemCollection = new DataItemCollection();
            }

            if (_BindableItemCollection.Contains(DataItemName))
            {
                item = _BindableItemCollection[DataItemName] as DataItem;
            }
            else
            {
                if (_Device == null)
                {
                    return item;
                }

                item = _Device.CreateBindableDataItem(DataItemName, _OperationMode) as DataItem;
                _BindableItemCollection.Add(item);
            }

            return item;
        }

        public override void SetValue(object value)
        {
            // The base class handles the value first; the code below then overwrites _UserValue
            // and CurrentEnumDataValue from the enumeration.
            base.SetValue(value);

            bool isConverted = false;

            try
            {
                // An EnumItem is taken as the selection directly, with no lookup.
                if ((value is EnumItem))
                {
                    CurrentEnumDataValue = (EnumItem)value;
                    _UserValue = CurrentEnumDataValue.Value;
                }
                else
                {
                    // Without an enumeration the method returns before raising any change
                    // notification.
                    if (Enumeration == null)
                    {
                        return;
                    }

                    // Matching is by string form, so the integer 3 and the string "3" both select
                    // an entry whose Value prints as "3".
                    foreach (EnumItem item in Enumeration)
                    {
                        if (item.Value.ToString() == value.ToString())
                        {
                            CurrentEnumDataValue = item;
                            _UserValue = CurrentEnumDataValue.Value;
                            isConverted = true;
                            break;
                        }
                    }

                    // Fallback for Bool variables whose entries hold True/False text: "1" maps to
                    // "True", and any other value, such as "0" or "2", maps to "False".
                    if (!isConverted && Definition != null && Definition.DataType == "Bool")
                    {
                        try
                        {
                            string convertedValue = "False";
                            if (value.ToString() == "1")
                            {
                                convertedValue = "True";
                            }
                            foreach (EnumItem item in Enumeration)
                            {
                                if (item == null || item.Value == null)
                                {
                                    continue;
                                }

                                if (item.Value.ToString() == convertedValue.ToString())
                                {
                                    CurrentEnumDataValue = item;
                                    _UserValue = CurrentEnumDataValue.Value;
                                    isConverted = true;
                                    break;
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            _Log.Exception("SetValue Exception occurred", ex, LogType.DEBUG);
                        }
                    }

                    // An unmatched value is kept as given and the enum selection is cleared, so
                    // the item can carry raw text such as a unit name.
                    if (!isConverted)
                    {
                        _UserValue = value;
                        CurrentEnumDataValue = null;
                    }
                }
            }
            catch (System.Exception ex) { _Log.Exception("Error in SetValue ", ex, LogType.DEBUG); }
            // Any exception above, including one from calling ToString on a null value, is only
            // logged at debug level, so these notifications still fire.
            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
        }

        /// <summary>
        /// Finds the enumeration entry whose Value matches the read value. It then looks up the
        /// variable definition named after that entry, and that definition's Unit definition, to
        /// produce the unit text for this item.
        /// </summary>
        public override void UpdateRelatedItem(ReadResult readResult)
        {
            Guard.ArgumentNotNull(readResult, "ReadResult");
            foreach (EnumItem item in Enumeration)
            {
                // This check runs on every entry before matching. A null read value, or a null
                // Value on any entry reached before the match, abandons the whole update.
                if (item.Value == null || readResult.GetValue() == null)
                {
                    _Log.Error("BindablePVUnitDataItem::UpdateRelatedItem:Failed to updated related items, enumeration item value missing", LogType.DEBUG);
                    return;
                }
                if (item.Value.ToString() == readResult.GetValue().ToString())
                {
                    VariableDefinition pvEnumVarDefinition = _Device.FDADeviceConfiguration.GetVariableDefinition(item.Name);
                    if (pvEnumVarDefinition == null)
                    {
                        _Log.Error("BindablePVUnitDataItem::UpdateRelatedItem:Failed to updated related items, Unable to find the unit tag", LogType.DEBUG);
                        return;
                    }

                    if (!string.IsNullOrEmpty(pvEnumVarDefinition.Unit))
                    {
                        VariableDefinition unitVarDefinition = _Device.FDADeviceConfiguration.GetVariableDefinition(pvEnumVarDefinition.Unit);
                        if (unitVarDefinition != null)
                        {
                            // A fixed unit needs no device read. The cached unit item's Text is
                            // localized through the resource provider, falling back to the unit
                            // definition's name when the item or its text is missing.
                            if (unitVarDefinition.TypeOf == "FixedUnitVariable")
                            {
                                DataItem unitBindableItem = GetOrCreateBindableDataItem(unitVarDefinition.Name);

                                if (unitBindableItem == null || string.IsNullOrEmpty(unitBindableItem.Text))
                                {
                                    Value = unitVarDefinition.Name;
                                }
                                else
                                {
                                    Value = _ResourceProvider.GetString(unitBindableItem.Text);
                                }

                                // Leaves the loop once the unit is set, so later entries are not
                                // examined.
                                break;
                            }
                            else //variable unit
                            {
                                // A variable unit is read from the device. The callback stores the
                                // result in the unit item and passes that item's Text to SetValue,
                                // where it is stored as raw text unless it equals an entry's
                                // Value.
                                DataItem unitBindableItem = GetOrCreateBindableDataItem(unitVarDefinition.Name);
                                if (unitBindableItem != null)
                                {
                                    DpiList<ReadSpecifier> readSpecifiers = new DpiList<ReadSpecifier> { new ReadSpecifier(unitBindableItem.Name) };
                                    _Device.Read(new OperationContext { OperationMode = _OperationMode }, readSpecifiers, readResponse =>
                                    {
                                        if (_Device != null && readResponse != null)
                                        {
                                            ReadResult unitReadResult = readResponse.Find(R => R.Name.Equals(unitBindableItem.Name));

                                            if (unitBindableItem != null && unitReadResult != null && unitReadResult.GetValue() != null)
                                            {
                                                unitBindableItem.Value = unitReadResult.GetValue();
                                                SetValue(unitBindableItem.Text);
                                            }
                                        }
                                    }, null, null);
                                    // The break happens as soon as the read is issued, so this
                                    // item keeps its current value until the callback runs.
                                    break;
                                }
                            }
                            // Reached only for a variable unit whose item could not be created;
                            // the value is then cleared to an empty string.
                            SetValue(string.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releases the cached unit items; a later UpdateRelatedItem call rebuilds the collection
        /// on demand.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
    }
}
