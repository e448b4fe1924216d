// Stand-in for the maker's bindable data item (namespace uFdiUIP.Core.Common): a device variable as a widget binds
// to it. It keeps the value shown (user value), the value last read from the device, the hot (edited, not yet
// written) state, and turns its value into text; EnumItem/Enumeration are the labelled values of an enumeration.
namespace uFdiUIP.Core.Common
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using uFdiUIP.Core.Configuration;
    using uFdiUIP.Core.Data;
    using uFdiUIP.Core.Delegates;
    using uFdiUIP.Core.Device;
    using uFdiUIP.Core.Localization;
    using uFdiUIP.Core.Log;
    using uFdiUIP.Core.Util;
    using uFdiUIP.DataTypes;
    using uFdiUIP.DataTypes.DataValues;

    /// <summary>State of a data item's value as a control shows it.</summary>
    public enum IOStatus
    {
        Init,
        Enable,
        IsDefault,
        NotInUse,
        UnWritten,
        Updating,
        Updated,
        InvalidOp
    }

    public class DataItem : IDataItem
    {
        protected VariableDefinition _Definition;
        protected IDeviceModel _Device;
        protected IResourceProvider _ResourceProvider;
        protected ILogger _Log;
        protected OperationMode _OperationMode;
        protected object _UserValue;
        protected object _DeviceValue;
        protected string _Text;
        private bool _IsHot;
        private bool _Enabled = true;
        private bool _Visible = true;

        public DataItem(VariableDefinition dataItemDefinition, IDeviceModel device, IResourceProvider stringProvider, ILogger logger, OperationMode mode)
        {
            _Definition = dataItemDefinition;
            _Device = device;
            _ResourceProvider = stringProvider;
            _Log = logger;
            _OperationMode = mode;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event DataItemValueChangedEventDelegate UserChangedDataItem;
        public event DataItemValueChangedEventDelegate DeviceValueChanged;

        public string Name { get { return _Definition == null ? null : _Definition.Name; } }

        public VariableDefinition Definition { get { return _Definition; } }

        /// <summary>The value shown: the device value, or the user's edit while the item is hot.</summary>
        public object Value
        {
            get { return _UserValue; }
            set
            {
                _UserValue = value;
                OnPropertyChanged("Value");
            }
        }

        public object UserValue { get { return _UserValue; } }

        public object DeviceValue
        {
            get { return _DeviceValue; }
            set { SetDeviceValue(value); }
        }

        public IOStatus Status { get; set; }

        public string StatusToolTip { get { return Status.ToString(); } }

        public bool Checked { get; set; }

        private object _Source;

        /// <summary>Image of the item's state, which a control may show.</summary>
        public System.Windows.Media.ImageSource Source
        {
            get { return _Source as System.Windows.Media.ImageSource; }
            set { _Source = value; }
        }

        public object OldValue { get; set; }

        public string Text
        {
            get
            {
                GetFormatedText();
                return _Text;
            }
        }

        public bool IsHot
        {
            get { return _IsHot; }
            set
            {
                _IsHot = value;
                OnPropertyChanged("IsHot");
            }
        }

        /// <summary>Values of a device variable are read from and written to the device; "Local" and "Application" ones are not.</summary>
        public bool IsDeviceItem
        {
            get { return _Definition != null && _Definition.Source != "Local" && _Definition.Source != "Application"; }
        }

        public bool IsInvalidData { get; set; }

        public string ValidationError { get; set; }

        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        public bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                OnPropertyChanged("Visible");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Sets the value without making the item hot.</summary>
        public virtual void SetValue(object value)
        {
            _UserValue = value is DataValue ? ((DataValue)value).Value : value;
            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
        }

        /// <summary>
        /// A user's edit: the item turns hot until it is written or the change is cancelled. A new value is validated
        /// anew, so it clears the mark a refused write left.
        /// </summary>
        public virtual void SetUserValue(object value)
        {
            OldValue = _UserValue;
            _UserValue = value;
            IsInvalidData = false;
            IsHot = true;
            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
            UserChangedDataItem?.Invoke(this, new DataItemEventArgs(this));
        }

        /// <summary>A user's edit in progress (e.g. text typed into a field).</summary>
        public void SetUserChangedValue(object value)
        {
            SetUserValue(value);
        }

        /// <summary>A value read from the device; a hot item keeps the user's edit.</summary>
        public virtual void SetDeviceValue(ReadResult readResult)
        {
            if (readResult == null || IsHot)
                return;
            ForceSetDeviceValue(readResult);
        }

        public virtual void ForceSetDeviceValue(ReadResult readResult)
        {
            if (readResult == null || readResult.GetValue() == null)
                return;
            SetValue(readResult.GetValue());
            SetDeviceValue(readResult.GetValue());
        }

        public void SetDeviceValue(object value)
        {
            _DeviceValue = value;
            DeviceValueChanged?.Invoke(this, new DataItemEventArgs(this));
        }

        /// <summary>Formats the value again and tells the bound controls.</summary>
        public void SetFormatedValue(object value)
        {
            GetFormatedText();
            OnPropertyChanged("Text");
        }

        public virtual void GetFormatedText()
        {
            _Text = _UserValue == null ? string.Empty : Convert.ToString(_UserValue, CultureInfo.CurrentCulture);
        }

        public virtual void OnCultureChanged(string culture)
        {
            OnPropertyChanged("Text");
        }

        /// <summary>Another item whose value this item depends on (e.g. its unit) has been read.</summary>
        public virtual void UpdateRelatedItem(ReadResult readResult)
        {
        }

        /// <summary>The items this item depends on: its unit variable.</summary>
        public virtual DpiList<ReadSpecifier> GetRelatedDataItems()
        {
            var items = new DpiList<ReadSpecifier>();
            if (_Definition != null && !string.IsNullOrEmpty(_Definition.Unit) && _Device != null && _Device.FDADeviceConfiguration.GetVariableDefinition(_Definition.Unit) != null)
                items.Add(new ReadSpecifier(_Definition.Unit));
            return items;
        }

        public ReadSpecifier GetItemToRead()
        {
            return IsDeviceItem ? new ReadSpecifier(Name) : null;
        }

        public WriteSpecifier GetWritableValue()
        {
            if (_Definition == null)
                return null;
            return new WriteSpecifier(Name, DataValue.GetDataValue(DPIUtility.GetDataType(_Definition.DataType), _UserValue));
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            PropertyChanged = null;
            UserChangedDataItem = null;
            DeviceValueChanged = null;
        }
    }

    /// <summary>One labelled value of an enumeration.</summary>
    public class EnumItem : INotifyPropertyChanged, IDisposable
    {
        private bool _Visible = true;

        public EnumItem(string name, object value, ILogger logger) : this(name, value, name, logger)
        {
        }

        public EnumItem(string name, object value, string text, ILogger logger)
        {
            Name = name;
            Value = value;
            Text = text;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        public object Value { get; set; }
        public string Text { get; set; }
        public EnumItemDefinition EnumItemDefinition { get; set; }

        public bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Visible"));
            }
        }

        public override string ToString()
        {
            return Text;
        }

        public void Dispose()
        {
            PropertyChanged = null;
        }
    }

    public class Enumeration : ObservableCollection<EnumItem>, IDisposable
    {
        public EnumItem GetEnumItem(string name)
        {
            foreach (EnumItem item in this)
                if (item.Name == name)
                    return item;
            return null;
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
