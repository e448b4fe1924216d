// Stand-in for the maker's FDI infrastructure types (uFDI.Infrastructure.*): the device access data contracts the UI sends to the DTM as strings.
namespace uFDI.Infrastructure.Datatypes
{
    using System.Runtime.Serialization;

    [DataContract]
    public class DataValue
    {
        public DataValue()
        {
        }

        public DataValue(object value)
        {
            this.Value = value;
        }

        [DataMember]
        public object Value { get; set; }
    }
}

namespace uFDI.Infrastructure.DeviceAccess
{
    using System;
    using System.Runtime.Serialization;
    using uFDI.Infrastructure.Datatypes;

    /// <summary>Names the parameter set (online, offline) or an edit context opened on one of them.</summary>
    [DataContract]
    public class EditContextReference
    {
        public static readonly EditContextReference OnlineParameters = new EditContextReference { Id = "OnlineParameters", IsOnline = true };
        public static readonly EditContextReference OfflineParameters = new EditContextReference { Id = "OfflineParameters", IsOnline = false };

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public bool IsOnline { get; set; }
    }

    [DataContract]
    public class NodeSpecifier
    {
        public NodeSpecifier(string nodePath, bool useOnline)
        {
            this.NodePath = nodePath;
            this.UseOnline = useOnline;
        }

        [DataMember]
        public string NodePath { get; set; }

        [DataMember]
        public bool UseOnline { get; set; }
    }

    [DataContract]
    public class BrowseResult
    {
        [DataMember]
        public string NodePath { get; set; }

        [DataMember]
        public string Label { get; set; }

        /// <summary>The UIP the node opens; empty for a parameter.</summary>
        [DataMember]
        public Guid UipId { get; set; }
    }

    [DataContract]
    public class ReadSpecifier
    {
        [DataMember]
        public string NodePath { get; set; }
    }

    [DataContract]
    public class ReadResult
    {
        [DataMember]
        public string NodePath { get; set; }

        [DataMember]
        public DataValue Value { get; set; }

        [DataMember]
        public bool Succeeded { get; set; }
    }

    [DataContract]
    public class WriteSpecifier
    {
        [DataMember]
        public string NodePath { get; set; }

        [DataMember]
        public DataValue Value { get; set; }
    }

    [DataContract]
    public class WriteResult
    {
        [DataMember]
        public string NodePath { get; set; }

        [DataMember]
        public bool Succeeded { get; set; }
    }

    [DataContract]
    public class SubscriptionId
    {
        [DataMember]
        public Guid Id { get; set; }

        public override bool Equals(object obj)
        {
            return obj is SubscriptionId && ((SubscriptionId)obj).Id == this.Id;
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        public static bool operator ==(SubscriptionId a, SubscriptionId b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(SubscriptionId a, SubscriptionId b)
        {
            return !(a == b);
        }
    }

    [DataContract]
    public class SubscriptionData
    {
        [DataMember]
        public SubscriptionId SubscriptionId { get; set; }

        [DataMember]
        public uint RevisedUpdateRate { get; set; }
    }

    [DataContract]
    public class MonitoredItemSpecifier
    {
        [DataMember]
        public string NodePath { get; set; }
    }

    [DataContract]
    public class MonitoredItemId
    {
        [DataMember]
        public int Id { get; set; }

        public override bool Equals(object obj)
        {
            return obj is MonitoredItemId && ((MonitoredItemId)obj).Id == this.Id;
        }

        public override int GetHashCode()
        {
            return this.Id;
        }
    }

    [DataContract]
    public class SubscribeResult
    {
        [DataMember]
        public MonitoredItemId MonitoredItemId { get; set; }

        [DataMember]
        public bool Succeeded { get; set; }
    }

    [DataContract]
    public class UnsubscribeResult
    {
        [DataMember]
        public MonitoredItemId MonitoredItemId { get; set; }

        [DataMember]
        public bool Succeeded { get; set; }
    }

    [DataContract]
    public class ChangeNotificationData
    {
        [DataMember]
        public MonitoredItemId MonitoredItemId { get; set; }

        [DataMember]
        public DataValue Value { get; set; }
    }

    [DataContract]
    public class CommitResult
    {
        [DataMember]
        public bool Succeeded { get; set; }

        [DataMember]
        public int ChangedNodes { get; set; }
    }

    public class WarningMessageDialogData
    {
        public string Header { get; set; }

        public string Message { get; set; }
    }
}

namespace uFDI.Infrastructure.Dtm.Ui
{
    /// <summary>Whether a UI works on the device (online) or on the dataset (offline).</summary>
    public enum Context
    {
        Online,
        Offline
    }
}

namespace uFDI.Infrastructure.Frame
{
    public enum TraceEventTypes
    {
        Error,
        Warning,
        Information,
        Verbose
    }
}
