// Stand-in for the maker's FDI DTM data contracts (uFdiDtm.DataContracts.*): the DTM's answers, actions, UIP downloads and entry points.
namespace uFdiDtm.DataContracts
{
    using System;

    public enum FdiResponseTypes
    {
        None,
        Browse,
        Read,
        Write,
        Subscription,
        Transfer,
        Lock,
        DirectAccess,
        EditContext,
        InvokeAction,
        ActionResponse,
        GetUipPackageStream
    }

    /// <summary>The DTM's answer to the request sent under InvokeId.</summary>
    public class FdiResponse
    {
        public string InvokeId { get; set; }

        public FdiResponseTypes ResponseType { get; set; }

        public object ResponseData { get; set; }

        public bool IsErrorResponse { get; set; }

        public bool IsCancelled { get; set; }

        public string ErrorMessage { get; set; }

        public Exception ToException()
        {
            string message = this.ErrorMessage ?? string.Format("The DTM answered request {0} with an error", this.InvokeId);
            return this.IsCancelled ? new OperationCanceledException(message) : new InvalidOperationException(message);
        }
    }
}

namespace uFdiDtm.DataContracts.ActionManagement
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>A built-in (e.g. a message to acknowledge) that a running action asks the UI to handle.</summary>
    public class BuiltinArgs
    {
        public Guid TransactionId { get; set; }

        public string InstanceId { get; set; }

        public string BuiltinName { get; set; }

        public string Message { get; set; }
    }

    [DataContract]
    public class ActionResponseInfo
    {
        [DataMember]
        public bool Accepted { get; set; }

        [DataMember]
        public object Value { get; set; }
    }
}

namespace uFdiDtm.DataContracts.Catalog
{
    using System.IO;
    using System.Runtime.Serialization;

    [DataContract]
    public class UipStyle
    {
        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>A UIP package downloaded from the DTM.</summary>
    [DataContract]
    public class UipDownloadResult
    {
        [DataMember]
        public string PackageId { get; set; }

        [DataMember]
        public Stream PackageStream { get; set; }

        [DataMember]
        public UipStyle Style { get; set; }
    }
}

namespace uFdiDtm.DataContracts.PackageInstanceManagement
{
    using System.Runtime.Serialization;

    /// <summary>An entry point (root menu) of the package's device UI.</summary>
    [DataContract]
    public class EntryPoint
    {
        [DataMember]
        public string NodePath { get; set; }

        [DataMember]
        public string Label { get; set; }
    }
}
