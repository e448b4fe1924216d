// Stand-in for the maker's data item contract (namespace uFdiUIP.Core.Data): a bindable device value as a widget
// sees it (user value, device value, hot state), and the collection a widget keeps its items in, by name.
namespace uFdiUIP.Core.Data
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using uFdiUIP.Core.Configuration;
    using uFdiUIP.Core.Delegates;
    using uFdiUIP.DataTypes;

    public interface IDataItem : INotifyPropertyChanged, IDisposable
    {
        string Name { get; }
        VariableDefinition Definition { get; }
        object Value { get; set; }
        object UserValue { get; }
        object DeviceValue { get; }
        object OldValue { get; set; }
        string Text { get; }
        bool IsHot { get; set; }
        bool IsDeviceItem { get; }
        bool IsInvalidData { get; set; }
        string ValidationError { get; set; }
        bool Enabled { get; set; }
        bool Visible { get; set; }

        event DataItemValueChangedEventDelegate UserChangedDataItem;
        event DataItemValueChangedEventDelegate DeviceValueChanged;

        void SetValue(object value);
        void SetUserValue(object value);
        void SetDeviceValue(ReadResult readResult);
        void SetFormatedValue(object value);
        void UpdateRelatedItem(ReadResult readResult);
        ReadSpecifier GetItemToRead();
        WriteSpecifier GetWritableValue();
        DpiList<ReadSpecifier> GetRelatedDataItems();
    }

    public class DataItemEventArgs : EventArgs
    {
        public DataItemEventArgs(IDataItem dataItem)
        {
            DataItem = dataItem;
        }

        public IDataItem DataItem { get; }
    }

    /// <summary>Data items by name.</summary>
    public class DataItemCollection : KeyedCollection<string, IDataItem>, IDisposable
    {
        protected override string GetKeyForItem(IDataItem item)
        {
            return item.Name;
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
