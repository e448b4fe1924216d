// Stand-in for the maker's callback and event delegates (namespaces uFdiUIP.Core.Delegates and uFdiUIP.Core.Widget).
namespace uFdiUIP.Core.Delegates
{
    using uFdiUIP.Core.Data;
    using uFdiUIP.DataTypes;

    /// <summary>Called when a device read completes.</summary>
    public delegate void DeviceReadCallback(DpiList<ReadResult> readResponse);

    /// <summary>Called when a device write completes.</summary>
    public delegate void DeviceWriteCallback(DpiList<WriteResult> writeResponse);

    public delegate void HelpTextChangedDelegate(string text);

    public delegate void HelpLabelChangedDelegate(string text);

    public delegate void DataItemValueChangedEventDelegate(object sender, DataItemEventArgs eventArgs);

    public delegate void OnlineStateChangeEventDelegate(bool state);

    public delegate void DeviceSubscriptionEventDelegate(object sender, ReadResultItemsEventArgs eventArgs);
}

namespace uFdiUIP.Core.Widget
{
    /// <summary>Raised when the language of the plug-in's strings changes.</summary>
    public delegate void LanguageChangedDelegate(string culture);
}
