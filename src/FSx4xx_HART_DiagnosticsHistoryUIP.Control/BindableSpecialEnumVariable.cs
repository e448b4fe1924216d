/*
 * Builds the choice list of an enumerated device variable whose entries can show text read from
 * other device variables. Everything happens inside the callback of a read of the enumeration's
 * rememberable item. That callback walks the item definitions, drops those outside the device
 * feature set, and converts each value by the variable's data type. Each item then either gets a
 * localized label at once or starts another read, whose callback captions it with a special
 * variable's value. After the walk, the remembered value is written back to the device. All items
 * land in the Enumeration inherited from EnumDataItem.
 */
using System;
using System.Linq;
using uFdiUIP.Core;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Data;
using uFdiUIP.Core.Delegates;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Localization;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.Util;
using uFdiUIP.DataTypes;
using uFdiUIP.DataTypes.DataValues;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Replaces the base RefreshEnumItems. Unlike the base, it does not apply IsSort ordering, does
    /// not set EnumItemDefinition on the items it creates, and uses PrefixLabel as literal text
    /// with a space instead of a localized prefix and Delimiter.
    /// </summary>
    public class BindableSpecialEnumVariable : EnumDataItem
    {
        #region Constructor

        /// <summary>
        /// Constructor to Initialize BindableSpecialEnumVariable
        /// </summary>
        /// <param name="dataItemDefinition">VariableDefinition</param>
        /// <param name="device">DeviceModel</param>
        /// <param name="stringProvider">ResourceProvider</param>
        /// <param name="logger">Logger</param>
        /// <param name="mode">OperationMode</param>
        public BindableSpecialEnumVariable(VariableDefinition dataItemDefinition, IDeviceModel device, IResourceProvider stringProvider, ILogger logger, OperationMode mode)
            : base(dataItemDefinition, device, stringProvider, logger, mode)
        {
            _Log = logger;
        }

        #endregion Constructor

        /// <summary>
        /// Refreshes the Enum Items based on its special Enumeration
        /// </summary>
        public override void RefreshEnumItems()
        {
           // Captured by the read callback, which writes it back once it has been read.
           object rememberableItemValue = null;
            if (_EnumerationDefinition == null || _Device == null)
            {
                return;
            }

            // Without a rememberable item, no read is issued and no item is added. When reached
            // through AttachEnumeration, which clears the items first, the enumeration stays
            // empty.
            if (!string.IsNullOrEmpty(_EnumerationDefinition.RememberableItem))
            {
                DpiList<ReadSpecifier> itemsToRead = new DpiList<ReadSpecifier>();
                itemsToRead.Add(new ReadSpecifier(_EnumerationDefinition.RememberableItem));
                // The outer read fetches the rememberable item first, so its value can be written
                // back once the special-name reads are started.
                _Device.Read(new OperationContext() { Priority = Priorities.ActiveObject, OperationMode = _OperationMode }, itemsToRead, delegate ( DpiList<ReadResult> readResponse )
                {
                    if (readResponse != null)
                    {
                        // Only the first result is used, because this read requested the
                        // rememberable item alone. If there is no result, rememberableItemValue
                        // stays null and is still used by the write-back below.
                        ReadResult readResult = readResponse.FirstOrDefault();
                        if (readResult != null)
                        {
                            rememberableItemValue = readResult.GetValue();
                        }
                    }
                    if (_EnumerationDefinition != null)
                    {
                        foreach (EnumItemDefinition itemDefinition in _EnumerationDefinition.Children)
                        {
                            if (itemDefinition == null)
                            {
                                continue;
                            }

                            if (!string.IsNullOrEmpty(itemDefinition.IncludeIf))
                            {
                                // An item whose IncludeIf condition does not match the device
                                // feature set is left out of the list entirely.
                                if (!_Device.IsFeatureSetMatch(itemDefinition.IncludeIf))
                                {
                                    continue;
                                }
                            }

                            object itemValue;
                            if (_Definition == null)
                            {
                                continue;
                            }

                            itemValue = itemDefinition.Value;
                            // Overwrites the raw string with a typed value. For example, with
                            // DataType "UInt16", "5" becomes uint 5. Text that cannot be parsed
                            // becomes 0 or false, and an unlisted type is parsed as int.
                            SetUnitValue(_Definition.DataType, itemDefinition.Value, out itemValue);
                            string text = string.Empty;
                            if (!string.IsNullOrEmpty(itemDefinition.SpecialEnumName))
                            {
                                // The same list that carried the rememberable item is extended, so
                                // each inner read also requests it and every earlier special name
                                // again; each read gets its own copy, as the list grows while
                                // earlier reads run. Its callback adds only this item's special name.
                                itemsToRead.Add(new ReadSpecifier(itemDefinition.SpecialEnumName));
                                // A one-element list holding only this item's special name, so the
                                // inner callback only considers this item. Example: items A
                                // (special SA), B (special SB) and C (none). A reads [R, SA], B
                                // reads [R, SA, SB], and C is added directly.
                                DpiList<ReadSpecifier> specialNames = new DpiList<ReadSpecifier>();
                                specialNames.Add(new ReadSpecifier(itemDefinition.SpecialEnumName));
                                // No Priority is set here, unlike the outer read, which uses
                                // ActiveObject.
                                _Device.Read(new OperationContext() { OperationMode = _OperationMode }, new DpiList<ReadSpecifier>(itemsToRead), delegate ( DpiList<ReadResult> readCompleted )
                                {
                                    if (_Device != null && readCompleted != null)
                                    {
                                        foreach (ReadSpecifier readSpecifier in specialNames)
                                        {
                                            if (_EnumerationDefinition == null)
                                            {
                                                _Log.Error("BindableSpecialEnumVariable :: ReadAsync : EnumerationDefinition is Null", LogType.FILE);
                                                // These returns leave only this inner callback.
                                                // Other reads and the outer loop are not affected.
                                                return;
                                            }

                                            // The lookup is keyed on the special name that was
                                            // requested. A null match ends the callback without
                                            // adding an item.
                                            EnumItemDefinition definition = _EnumerationDefinition.GetItemMatchingName(readSpecifier.Name);
                                            if (definition == null)
                                            {
                                                return;
                                            }

                                            // Results are matched by exact, case-sensitive name
                                            // equality.
                                            ReadResult readResult = readCompleted.Find(R => R.Name.Equals(definition.SpecialEnumName));
                                            if (readResult != null)
                                            { 
                                                object dataValue = readResult.GetValue();                                                
                                                ReadResult specialReadResult = readCompleted.Find(R => R.Name.Equals(definition.Name));
                                                // Any item whose own name has no value in this
                                                // response aborts the rest of this callback.
                                                if (specialReadResult == null || specialReadResult.GetValue() == null)
                                                {
                                                    _Log.Error("BindableSpecialEnumVariable::RefreshEnumItems:Read Response Resultcollection value is Null", LogType.FILE);
                                                    return;
                                                }
                                                // A null special value leaves the item out without
                                                // logging.
                                                if (dataValue != null)
                                                {
                                                    text = dataValue.ToString();
                                                    if (definition != null && !string.IsNullOrEmpty(definition.PrefixLabel))
                                                    {
                                                        // PrefixLabel is joined as literal text, not looked
                                                        // up through the resource provider. For example,
                                                        // "Sensor" and "12" give "Sensor 12".
                                                        text = string.Format("{0} {1}", definition.PrefixLabel, text);
                                                    }
                                                    // itemValue is captured from the enclosing iteration:
                                                    // the value of the item that issued this read.
                                                    EnumItem specialEnumItem = new EnumItem(definition.Name, itemValue, text, _Log);
                                                    // AddEnumItem also subscribes to the item's
                                                    // PropertyChanged, so later Visible changes raise
                                                    // "Enumeration".
                                                    AddEnumItem(specialEnumItem);
                                                }
                                            }
                                        }
                                    }
                                }, null, null);
                            }
                            else
                            {
                                if (_ResourceProvider == null)
                                {
                                    _Log.Error("BindableSpecialEnumVariable::RefreshEnumItems:Resource Provider is Null", LogType.FILE);
                                    // This return leaves the whole outer callback. Later items are
                                    // skipped and the remembered value is not written back.
                                    return;
                                }

                                // Items without a special name are captioned from their localized
                                // Label and added in walk order. They can therefore appear before
                                // special items whose reads complete later.
                                text = _ResourceProvider.GetString(itemDefinition.Label);
                                if (!string.IsNullOrEmpty(itemDefinition.PrefixLabel))
                                {
                                    text = string.Format("{0} {1}", itemDefinition.PrefixLabel, text);
                                }
                                EnumItem dataValue = new EnumItem(itemDefinition.Name, itemValue, text, _Log);
                                AddEnumItem(dataValue);
                            }
                        }

                        // Writes the remembered value back to the device, once this callback has read it.
                        if (!string.IsNullOrEmpty(_EnumerationDefinition.RememberableItem))
                        {
                            DpiList<WriteSpecifier> writeSpecifiers = new DpiList<WriteSpecifier>();                  
                            // The rememberable item's own definition supplies the data type used
                            // to wrap the value read at the start.
                            VariableDefinition variableDefinition = _Device.FDADeviceConfiguration.GetVariableDefinition(_EnumerationDefinition.RememberableItem);
                            // Returning here ends only the outer callback, after all items have
                            // been processed.
                            if (variableDefinition == null) return;
                            DataType datatype = DPIUtility.GetDataType(variableDefinition.DataType);                 
                            DataValue dataValue = DataValue.GetDataValue(datatype, rememberableItemValue);
                            writeSpecifiers.Add(new WriteSpecifier(_EnumerationDefinition.RememberableItem, dataValue));
                            // The write result is not inspected.
                            _Device.Write(new OperationContext() { OperationMode = _OperationMode }, writeSpecifiers, delegate ( DpiList<WriteResult> writeResponse )
                            {
                        
                            }, null, null);
                        }
                    }
                }, null, null);
            }            

            // This check runs when Read has returned, using the enumeration as it stands at that
            // moment. Items added later by callbacks are not compared against
            // CurrentEnumDataValue.
            if (CurrentEnumDataValue != null)
            {
                if (!Enumeration.Contains(CurrentEnumDataValue))
                {
                    // A selection that is no longer in the list is cleared, so it does not refer
                    // to an item that was removed.
                    CurrentEnumDataValue = null;
                }
            }

        }
    }
}
