// Stand-in for the maker's common types (namespace uFdiUIP.Core.Common).
namespace uFdiUIP.Core.Common
{
    using System;

    /// <summary>Where a read or write goes. The spellings the plug-ins use are one value each.</summary>
    [Flags]
    public enum OperationMode
    {
        Offline = 1,
        OfflineMode = Offline,
        OFFLINE = Offline,
        Online = 2,
        OnlineMode = Online,
        ONLINE = Online
    }
}
