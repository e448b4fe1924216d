using uDTM.DataTypes;
using uFDI.Infrastructure.DeviceAccess;

namespace DTMFSx400HART.Ui.ViewModel
{
    /// <summary>
    /// UiDmsHandler's record of one subscription: the items asked for and the ids the host granted for them (kept at equal
    /// length and in the same order), the menu it was made under, and whether a plug-in screen has paused it.
    /// </summary>
    public class SubscriptionInfo
    {
        public SubscriptionId SubscriptionId { get; set; }

        public uDTMList<MonitoredItemSpecifier> MonitoredItemSpecifiers { get; set; }

        public uDTMList<MonitoredItemId> MonitoredItemIds { get; set; }

        public string Menu { get; set; }

        public bool IsUipRequested { get; set; }
    }
}
