// Stand-in for the maker's device data subscriptions (namespace uFdiUIP.Core.Subscription): a set of items read
// through the device model while subscribed - once, or every publishing interval - with each result raised as
// DeviceSubscriptionEvent.
namespace uFdiUIP.Core.Subscription
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using uFdiUIP.Core.Common;
    using uFdiUIP.Core.Delegates;
    using uFdiUIP.Core.Device;
    using uFdiUIP.DataTypes;

    public interface IDeviceDataSubscription : IDisposable
    {
        string Name { get; }
        OperationMode OperationMode { get; set; }
        Priorities Priority { get; set; }
        bool IsSubscribed { get; }
        DpiList<ReadSpecifier> Items { get; }
        event DeviceSubscriptionEventDelegate DeviceSubscriptionEvent;
        bool ContainsItem(string name);
        void AddItem(ReadSpecifier item);
        void AddItems(DpiList<ReadSpecifier> items);
        void Subscribe();
        void Unsubscribe();
    }

    /// <summary>Reads its items once each time it is subscribed.</summary>
    public class DeviceDataSubscription : IDeviceDataSubscription
    {
        protected readonly IDeviceModel _Device;
        private readonly DpiList<ReadSpecifier> _Items = new DpiList<ReadSpecifier>();
        private int _Reading;

        public DeviceDataSubscription(string name, IDeviceModel device)
        {
            Name = name;
            _Device = device;
        }

        public event DeviceSubscriptionEventDelegate DeviceSubscriptionEvent;

        public string Name { get; }
        public OperationMode OperationMode { get; set; }
        public Priorities Priority { get; set; }
        public bool IsSubscribed { get; private set; }
        public DpiList<ReadSpecifier> Items { get { return _Items; } }

        public bool ContainsItem(string name)
        {
            lock (_Items)
                return _Items.Any(i => i.Name == name);
        }

        public void AddItem(ReadSpecifier item)
        {
            lock (_Items)
                if (item != null && !_Items.Any(i => i.Name == item.Name))
                    _Items.Add(item);
        }

        public void AddItems(DpiList<ReadSpecifier> items)
        {
            foreach (ReadSpecifier item in items ?? new DpiList<ReadSpecifier>())
                AddItem(item);
        }

        public virtual void Subscribe()
        {
            IsSubscribed = true;
            ReadItems();
        }

        public virtual void Unsubscribe()
        {
            IsSubscribed = false;
        }

        /// <summary>Reads the items unless a read is still running; the result is raised only while subscribed.</summary>
        protected void ReadItems()
        {
            DpiList<ReadSpecifier> items;
            lock (_Items)
                items = new DpiList<ReadSpecifier>(_Items);
            if (items.Count == 0 || _Device == null || Interlocked.CompareExchange(ref _Reading, 1, 0) != 0)
                return;
            _Device.Read(new OperationContext { OperationMode = OperationMode, Priority = Priority }, items, response =>
            {
                Interlocked.Exchange(ref _Reading, 0);
                if (IsSubscribed)
                    DeviceSubscriptionEvent?.Invoke(this, new ReadResultItemsEventArgs(response));
            });
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            IsSubscribed = false;
            DeviceSubscriptionEvent = null;
        }
    }

    /// <summary>Reads its items every publishing interval (milliseconds) while subscribed.</summary>
    public class DeviceDataIntervalSubscription : DeviceDataSubscription
    {
        private Timer _Timer;

        public DeviceDataIntervalSubscription(string name, IDeviceModel device, float publishingInterval) : base(name, device)
        {
            PublishingInterval = publishingInterval > 0 ? publishingInterval : 1000;
        }

        public float PublishingInterval { get; }

        public override void Subscribe()
        {
            base.Subscribe();
            if (_Timer == null)
                _Timer = new Timer(_ => ReadItems(), null, (int)PublishingInterval, (int)PublishingInterval);
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            _Timer?.Dispose();
            _Timer = null;
        }

        protected override void Dispose(bool disposing)
        {
            Unsubscribe();
            base.Dispose(disposing);
        }
    }

    /// <summary>A one-shot subscription of DD (device description) items.</summary>
    public class DDDataSubscription : DeviceDataSubscription
    {
        public DDDataSubscription(string name, IDeviceModel device) : base(name, device) { }
    }

    /// <summary>A subscription of DD (device description) items, read every second while subscribed.</summary>
    public class DDDataIntervalSubscription : DeviceDataIntervalSubscription
    {
        public DDDataIntervalSubscription(string name, IDeviceModel device) : base(name, device, 1000) { }
    }

    public class DeviceDataSubscriptionCollection : KeyedCollection<string, IDeviceDataSubscription>, IDisposable
    {
        protected override string GetKeyForItem(IDeviceDataSubscription item)
        {
            return item.Name;
        }

        public void Dispose()
        {
            foreach (IDeviceDataSubscription subscription in this.ToList())
                subscription?.Dispose();
            Clear();
        }
    }
}
