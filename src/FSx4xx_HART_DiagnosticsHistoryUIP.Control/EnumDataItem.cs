using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Configuration;
using uFdiUIP.Core.Data;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Localization;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.Util;
using uFdiUIP.DataTypes;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Object that holds values for Enuemration Data Type
    /// </summary>
    public class EnumDataItem : DataItem
    {
        /// <summary>
        /// Public field that RemoveAllEnumItems clears directly, bypassing the property.
        /// </summary>
        public EnumItem _CurrentEnumDataValue;
        /// <summary>
        /// Gets the current EnumItem of the Enumeration Data Item as selected by user
        /// </summary>
        public EnumItem CurrentEnumDataValue
        {
            get
            {
                return _CurrentEnumDataValue;
            }
            set
            {
                _CurrentEnumDataValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the enumeration list.
        /// </summary>
        public Enumeration Enumeration { get; set; }

        protected EnumerationDefinition _EnumerationDefinition = null;

        #region Constructor

        /// <summary>
        /// Constructor to Initialize DataItem on object creation
        /// </summary>
        /// <param name="dataItemDefinition">VariableDefinition</param>
        /// <param name="device">DeviceModel</param>
        /// <param name="stringProvider">ResourceProvider</param>
        /// <param name="logger">Logger</param>
        /// <param name="mode">OperationMode</param>
        public EnumDataItem(VariableDefinition dataItemDefinition, IDeviceModel device, IResourceProvider stringProvider, ILogger logger, OperationMode mode)
            : base(dataItemDefinition, device, stringProvider, logger, mode)
        {
            _Log = logger;
            // Created before AttachEnumeration so that RefreshEnumItems always has a list to fill.
            Enumeration = new Enumeration();
            if (_Definition == null || _Device == null || _Device.FDADeviceConfiguration == null)
            {
                _Log.Debug("EnumDataItem :: Device Definition is Null", LogType.FILE);
            }
            else if (!string.IsNullOrEmpty(_Definition.Enum))
            {
                AttachEnumeration(_Device.FDADeviceConfiguration.GetEnumeration(_Definition.Enum));
            }
        }

        #endregion Constructor

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Enumeration != null)
                {                 
                    foreach (EnumItem item in Enumeration)
                    {
                        if (item == null)
                        {
                            continue;
                        }
                        // Unsubscribes before disposing so a disposed item cannot raise change
                        // events into this object.
                        item.PropertyChanged -= dataValue_PropertyChanged;
                        item.Dispose();
                    }
                    Enumeration.Dispose();
                    Enumeration = null;
                }

                if (CurrentEnumDataValue != null)
                {
                    CurrentEnumDataValue.Dispose();
                    CurrentEnumDataValue = null;
                }

                _EnumerationDefinition = null;
            }
            base.Dispose(disposing);
        }

        #region Public Methods

        /// <summary>
        /// Method that is called on attatching Enumeration definition
        /// </summary>
        /// <param name="enumerationDefinition">EnumerationDefinition</param>
        public virtual void AttachEnumeration(EnumerationDefinition enumerationDefinition)
        {
            // Clears the old items and selection first so a re-attach, for example on a culture
            // change, does not duplicate entries.
            RemoveAllEnumItems();
            _EnumerationDefinition = enumerationDefinition;
            RefreshEnumItems();
            OnPropertyChanged("Enumeration");
        }

        /// <summary>
        /// Method that is called on culture change
        /// </summary>
        /// <param name="culture">Current Culture</param>
        public override void OnCultureChanged(string culture)
        {
            // Rebuilds every label in the new culture. The current selection is lost because
            // RemoveAllEnumItems clears it.
            AttachEnumeration(_EnumerationDefinition);
        }

        /// <summary>
        /// Method to get the formatted text
        /// </summary>
        public override void GetFormatedText()
        {
            if (Enumeration == null || Value == null)
            {
                return;
            }

            // Matches by string form, like SetValue, so a separately boxed 3 finds the item whose
            // value is 3; without a match the raw value is shown instead.
            EnumItem enumitem = Enumeration.Where(E => E.Value.ToString().Equals(Value.ToString())).FirstOrDefault();
            _Text = enumitem == null ? Value.ToString() : enumitem.Text;
        }

        /// <summary>
        /// Method that sets the data value compare it and raises event accordingly
        /// </summary>
        /// <param name="value">Value to set</param>
        public override void SetValue(object value)
        {
            if (value == null || _Definition == null)
            {
                return;
            }
            else if (!(value is EnumItem))
            {
                // Devices report booleans as "1"/"0" as well as "True"/"False". Unparseable text
                // becomes false and is logged.
                if (_Definition.DataType == "Bool")
                {
                    if (value.ToString() == "1" || value.ToString() == "0")
                    {
                        value = value.ToString() == "1" ? true : false;
                    }
                    else
                    {
                        bool parseBool = false;
                        if (!Boolean.TryParse(value.ToString(), out parseBool))
                        {
                            _Log.Error(string.Format("BindableEnumDataItem:: SetValue :Failed to get converted value. Value {0} is not able to convert to bool type", value), LogType.FILE);
                        }
                        value = parseBool;
                    }
                }
                // Matches by string form, so int 3 matches an item whose value is uint 3 or "3".
                // Where there is no match, the selection becomes null and the value is ignored.
                CurrentEnumDataValue = Enumeration.Where(E => E.Value.ToString().Equals(value.ToString())).FirstOrDefault();
            }
            else
            {
                CurrentEnumDataValue = (EnumItem)value;
            }

            if (CurrentEnumDataValue == null)
                return;

            // Sets the backing field directly, so base change tracking is skipped and only the
            // notifications below are raised.
            _UserValue = CurrentEnumDataValue.Value;
            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
        }

        /// <summary>
        /// Method that sets the data value compare it and raises event accordingly
        /// </summary>
        /// <param name="value">Value to set</param>
        public void SetManualValue(object value, bool setHot)
        {
            if (value == null)
            {
                _Log.Info("EnumDataItem :: SetManualValue : value is Null.",LogType.FILE);
                return;
            }
            else if (!(value is EnumItem))
            {
                CurrentEnumDataValue = Enumeration.Where(E => E.Value.ToString().Equals(value.ToString())).FirstOrDefault();
            }
            else
            {
                CurrentEnumDataValue = (EnumItem)value;
            }

            if (CurrentEnumDataValue == null)
            {
                _Log.Error("EnumDataItem :: SetManualValue : CurrentEnumDataValue is NUll.", LogType.FILE);
                return;
            }
            // Keeps the previous user value so the change can be compared or reverted. setHot
            // marks it as a pending user edit.
            OldValue = _UserValue;
            Value = CurrentEnumDataValue.Value;
            IsHot = setHot;
        }

        /// <summary>
        /// Sets the data value and notifies the changes
        /// </summary>
        /// <param name="value">Value to set</param>
        public override void SetUserValue(object value)
        {
            if (value == null || Enumeration == null)
            {
                return;
            }
            CurrentEnumDataValue = value as EnumItem;
            if (!(value is EnumItem))
            {
                // User input may be the shown text or the item name, not the raw value.
                CurrentEnumDataValue = Enumeration.Where(E => E.Text.Equals(value.ToString()) || E.Name.Equals(value.ToString())).FirstOrDefault();
            }

            if (CurrentEnumDataValue == null)
            {
                _Log.Error("EnumDataItem :: SetUserValue : CurrentEnumDataValue is Null.", LogType.FILE);
                return;
            }

            OldValue = _UserValue;
            base.SetUserValue(CurrentEnumDataValue.Value);
            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
        }

        /// <summary>
        /// Sets the data item value
        /// </summary>
        /// <param name="value">Value to set</param>
        public void SetDataItemValue(object value)
        {
            if (value == null)
            {
                return;
            }

            _UserValue = value;
            // Creates a standalone item that is not added to the enumeration, so values outside
            // the list can still be shown.
            CurrentEnumDataValue = new EnumItem(value.ToString(), value, _Log);
            OnPropertyChanged("Value");
        }

        /// <summary>
        /// Sets the value that's read from the device
        /// </summary>
        /// <param name="readResult">ReadResult</param>
        public override void SetDeviceValue(ReadResult readResult)
        {
            // While the item is hot, device reads are ignored so that unsaved user edits are not
            // overwritten.
            if (readResult == null || IsHot)
            {
                return;
            }
            ForceSetDeviceValue(readResult);
        }

        /// <summary>
        /// Selects the EnumItem matching the current Value
        /// </summary>
        public void SetCurrentEnumItem()
        {
            if (Value == null || Enumeration == null)
            {
                return;
            }

            EnumItem enumItem = Enumeration.Where(E => E.Value.ToString().Equals(Value.ToString())).FirstOrDefault();
            if (enumItem != null)
            {
                SetCurrentDataItem(enumItem);
            }
        }

        /// <summary>
        /// Sets the value that's read from the device regardless of the hot state
        /// </summary>
        /// <param name="readResult">ReadResult</param>
        public override void ForceSetDeviceValue(ReadResult readResult)
        {
            if (readResult == null || readResult.GetValue() == null)
            {
                return;
            }

            // SetValue picks the matching item, the base stores the device value, and
            // SetCurrentEnumItem syncs Value to that item. Reordering can leave Value and the
            // selection out of step.
            SetValue(readResult.GetValue());
            SetDeviceValue(readResult.GetValue());
            SetCurrentEnumItem();
            OnPropertyChanged("Value");
        }

        /// <summary>
        /// Get the Value of the unit value
        /// </summary>
        /// <param name="dataType">DataType</param>
        /// <param name="elementValue">elementvalue to convert</param>
        /// <param name="unitValue">converted output Value</param>
        protected  void SetUnitValue(string dataType, string elementValue, out object unitValue)
        {
            // Empty input returns the original string unchanged. A parse failure yields the type's
            // default, for example "abc" gives 0 for Int32.
            unitValue = elementValue;
            switch (dataType)
            {
                case "Bool":
                    {
                        if (!string.IsNullOrEmpty(elementValue))
                        {
                            bool parsedValue = false;
                            
                                Boolean.TryParse(elementValue, out parsedValue);
                            
                            unitValue = parsedValue;
                        }
                        break;
                    }

                case "Int8":
                case "Int16":
                case "Int24":
                case "Int32":
                    {
                        if (!string.IsNullOrEmpty(elementValue))
                        {
                            int parsedValue = 0;

                                int.TryParse(elementValue, out parsedValue);

                            unitValue = parsedValue;
                        }
                        break;
                    }

                case "Byte":
                case "UInt16":
                case "UInt24":
                case "UInt32":
                    {
                        if (!string.IsNullOrEmpty(elementValue))
                        {
                            uint parsedValue = 0;

                                uint.TryParse(elementValue, out parsedValue);

                            unitValue = parsedValue;
                        }
                        break;
                    }

                case "String":
                    unitValue = elementValue;
                    break;

                case "Float":
                    {
                        if (!string.IsNullOrEmpty(elementValue))
                        {
                            float parsedValue = 0;

                                float.TryParse(elementValue, out parsedValue);
                            unitValue = parsedValue;
                        }
                        break;
                    }
                // Unknown data types are treated as int.
                default:
                    {
                        if (!string.IsNullOrEmpty(elementValue))
                        {
                            int parsedValue = 0;
                            int.TryParse(elementValue, out parsedValue);
                            unitValue = parsedValue;
                        }
                        break;
                    }
            }
        }
        /// <summary>
        /// Refresh the EnumItems
        /// </summary>
        public virtual void RefreshEnumItems()
        {
            if (_EnumerationDefinition == null)
            {
                _Log.Debug("EnumDataItem :: RefreshEnumItems : EnumerationDefination is Null.", LogType.FILE);
                return;
            }

            foreach (EnumItemDefinition item in _EnumerationDefinition.Children)
            {
                EnumItemDefinition itemDefinition = item as EnumItemDefinition;
                if (_Device == null)
                {
                    _Log.Debug("EnumDataItem :: RefreshEnumItems : Device is Null", LogType.FILE);
                    return;
                }

                if (itemDefinition == null)
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(itemDefinition.IncludeIf))
                {
                    if (!_Device.IsFeatureSetMatch(itemDefinition.IncludeIf))
                    {
                        continue;
                    }
                }


                object itemValue;
                if (_Definition == null)
                {
                    return;
                }

                itemValue = itemDefinition.Value;
                // The typed value lets SetValue and GetFormatedText compare item values with
                // device values.
                SetUnitValue(_Definition.DataType, itemDefinition.Value, out itemValue);

                string text = string.Empty;
                if (!string.IsNullOrEmpty(itemDefinition.PrefixLabel))
                {
                    // The localized prefix and the item's Delimiter come before the label, for
                    // example "Max" + ": " + "Flow".
                    text += _ResourceProvider.GetString(itemDefinition.PrefixLabel);
                    text += itemDefinition.Delimiter;
                }
                text += _ResourceProvider.GetString(itemDefinition.Label);
                EnumItem dataValue = new EnumItem(itemDefinition.Name, itemValue, text, _Log);
                dataValue.EnumItemDefinition = itemDefinition;
                AddEnumItem(dataValue);
            }

            if (Enumeration == null)
                return;

            // Drops a selection that no longer exists after a refresh.
            if(CurrentEnumDataValue != null)
            {
                if (!Enumeration.Contains(CurrentEnumDataValue))
                {
                    CurrentEnumDataValue = null;
                }
            }


            if (_Definition == null)
            {
                return;
            }


            if (_Definition.IsSort)
            {
                // Sorts by display text. Removing and re-adding each item in order keeps the same
                // collection instance, so bindings stay attached.
                IEnumerable<EnumItem> sortedEnumItems = Enumeration.OrderBy(variable => variable.Text);

                foreach (EnumItem item in sortedEnumItems)
                {
                    Enumeration.Remove(item);
                    Enumeration.Add(item);
                }
            }
        }


        /// <summary>
        /// Method to add EnumItem by giving its Name
        /// </summary>
        /// <param name="Item">Name of the item to add</param>
        public void AddEnumItem(string Item)
        {
            EnumItem enumItem = GetEnumItem(Item);
            if (enumItem == null)
            {
                return;
            }

            Enumeration.Add(enumItem);
            // Visibility changes on an item notify the whole Enumeration so filtered views update.
            enumItem.PropertyChanged += dataValue_PropertyChanged;
        }

        /// <summary>
        /// Method to add EnumItem 
        /// </summary>
        /// <param name="dataValue">enumitem to add</param>
        public void AddEnumItem(EnumItem dataValue)
        {
            if (dataValue == null || Enumeration == null)
            {
                return;
            }

            Enumeration.Add(dataValue);
            dataValue.PropertyChanged += dataValue_PropertyChanged;
        }

        /// <summary>
        /// Invokes when Enumitem is added and removed
        /// </summary>
        private void dataValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Visible")
            {
                OnPropertyChanged("Enumeration");
            }
        }

        /// <summary>
        /// Gets the current EnumItem
        /// </summary>
        public EnumItem GetCurrentDataItem()
        {
            return CurrentEnumDataValue;
        }

        /// <summary>
        /// Sets the current EnumItem and Updates Value
        /// </summary>
        /// <param name="selectedDataItem">EnumItem to set</param>
        public void SetCurrentDataItem(EnumItem selectedDataItem)
        {
            if (selectedDataItem == null)
            {
                return;
            }

            CurrentEnumDataValue = selectedDataItem;
            Value = selectedDataItem.Value;
            OnPropertyChanged("Value");
        }

        /// <summary>
        /// Sets the Current EnumItem based on its index number
        /// </summary>
        /// <param name="index">index of the EnumItem</param>
        public void SetCurrentDataItem(int index)
        {
            EnumItem currentEnumItem = GetEnumItem(index);
            SetCurrentDataItem(currentEnumItem);
        }

        /// <summary>
        /// Sets the Current EnumItem based on its Name
        /// </summary>
        /// <param name="name">Name of the EnumItem</param>
        public void SetCurrentDataItem(string name)
        {
            EnumItem selectedItem = GetEnumItem(name);
            SetCurrentDataItem(selectedItem);
        }

        /// <summary>
        /// Sets the EnumItem based on the passed value
        /// </summary>
        /// <param name="value">Value to get EnumItem</param>
        public void SetEnumCurrentDataItem(string value)
        {
            if (_EnumerationDefinition == null)
            {
                return;
            }

            EnumItemDefinition enumItemdefinition = _EnumerationDefinition.GetItemMatchingValue(value);
            if (enumItemdefinition == null)
            {
                return;
            }

            SetCurrentDataItem(enumItemdefinition.Name);
        }

        /// <summary>
        /// Gets the EnumItem based on its index number
        /// </summary>
        /// <returns>EnumItem</returns>
        public EnumItem GetEnumItem(int index)
        {
            if (Enumeration == null)
            {
                return null;
            }
            // No bounds check, so an out-of-range index throws.
            return Enumeration[index];
        }

        /// <summary>
        /// Method to Remove Enumitem based on its index number
        /// </summary>
        /// <param name="index">Index of the Enumitem to remove</param>
        public void RemoveEnumItem(int index)
        {
            if (Enumeration == null)
            {
                return;
            }

            EnumItem dataValue = Enumeration[index];
            RemoveEnumItem(dataValue);
        }

        /// <summary>
        /// Removes all Enum items
        /// </summary>
        public void RemoveAllEnumItems()
        {
            if (Enumeration != null)
            {
                Enumeration.Clear();
                // Leaves item event subscriptions in place, so cleared items keep a handler into
                // this object.
                _CurrentEnumDataValue = null;
            }
        }

        /// <summary>
        /// Remove Enum Item
        /// </summary>
        /// <param name="enumItem">Enumitem to remove</param>
        public void RemoveEnumItem(EnumItem enumItem)
        {
            if (enumItem == null || Enumeration == null)
            {
                return;
            }

            Enumeration.Remove(enumItem);
            OnPropertyChanged("Enumeration");
        }

        /// <summary>
        /// Method to Remove Enumitem based on its Name
        /// </summary>
        /// <param name="name">Name of the Enumitem to remove</param>
        public void RemoveEnumItem(string name)
        {
            EnumItem selectedItem = GetEnumItem(name);
            if (selectedItem != null)
            {
                RemoveEnumItem(selectedItem);
            }
        }

        /// <summary>
        /// Method to Show EnumItem based on its index number
        /// </summary>
        /// <param name="index">Index of the Enumitem to Show</param>
        public void ShowItem(int index)
        {
            EnumItem dataValue = GetEnumItem(index);
            ShowItem(dataValue);
        }

        /// <summary>
        /// Method to Show EnumItem based on its name
        /// </summary>
        /// <param name="name">Name of the Enumitem to show</param>
        public void ShowItem(string name)
        {
            EnumItem dataValue = GetEnumItem(name);
            ShowItem(dataValue);
        }

        /// <summary>
        /// Method to show Enumitem
        /// </summary>
        /// <param name="enumItem">Enumitem to show</param>
        public void ShowItem(EnumItem enumItem)
        {
            if (enumItem == null)
            {
                return;
            }

            enumItem.Visible = true;
        }

        /// <summary>
        /// Method to hide EnumItem based on its index number
        /// </summary>
        /// <param name="index">Index of the Enumitem to hide</param>
        public void HideItem(int index)
        {
            EnumItem dataValue = GetEnumItem(index);
            HideItem(dataValue);
        }

        /// <summary>
        /// Method to hide EnumItem based on its Name
        /// </summary>
        /// <param name="name">Name of the Enumitem to hide</param>
        public void HideItem(string name)
        {
            EnumItem dataValue = GetEnumItem(name);
            HideItem(dataValue);
        }

        /// <summary>
        /// Method to hide Enumitem
        /// </summary>
        /// <param name="enumItem">Enumitem to hide</param>
        public void HideItem(EnumItem enumItem)
        {
            if (enumItem == null)
            {
                return;
            }
            enumItem.Visible = false;
        }

        /// <summary>
        /// Gets EnumItem based on its name
        /// </summary>
        /// <param name="name">Name of the EnumItem to get</param>
        /// <returns>EnumItem object</returns>
        public EnumItem GetEnumItem(string name)
        {
            if (Enumeration == null)
            {
                return null;
            }
            return Enumeration.GetEnumItem(name);
        }

        /// <summary>
        /// Method for refreshing Enumeration list
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged("Enumeration");
        }
        #endregion Public Methods
    }
}
