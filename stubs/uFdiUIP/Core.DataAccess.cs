// Stand-in for the maker's data access layer (namespace uFdiUIP.Core.DataAccess): DataSource, the base of a
// device data source. It dispatches read and write requests to the derived source on a worker thread and
// keeps a value cache with expiry.
namespace uFdiUIP.Core.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using uFdiUIP.Core.Configuration;
    using uFdiUIP.Core.Log;
    using uFdiUIP.DataTypes;
    using uFdiUIP.DataTypes.DataValues;

    public enum Operations
    {
        Read,
        Write
    }

    public interface IDataSource
    {
    }

    /// <summary>Variable settings of a data source (scaling of values).</summary>
    public interface IFDAConfiguration
    {
        VariableDefinition GetVariableDefinition(string name);

        uFdiUIP.Core.Common.EnumerationDefinition GetEnumeration(string name);
    }

    /// <summary>The variable definitions a data source scales its values by, by name.</summary>
    public class FDAConfiguration : IFDAConfiguration
    {
        public Dictionary<string, VariableDefinition> VariableDefinitions { get; } = new Dictionary<string, VariableDefinition>();

        public VariableDefinition GetVariableDefinition(string name)
        {
            VariableDefinition definition;
            return name != null && VariableDefinitions.TryGetValue(name, out definition) ? definition : null;
        }

        /// <summary>The enumerations of the variables, by name.</summary>
        public Dictionary<string, uFdiUIP.Core.Common.EnumerationDefinition> Enumerations { get; } = new Dictionary<string, uFdiUIP.Core.Common.EnumerationDefinition>();

        public uFdiUIP.Core.Common.EnumerationDefinition GetEnumeration(string name)
        {
            uFdiUIP.Core.Common.EnumerationDefinition enumeration;
            return name != null && Enumerations.TryGetValue(name, out enumeration) ? enumeration : null;
        }
    }

    public class DPIReadRequest
    {
        public DPIReadRequest(DpiList<ReadSpecifier> readSpecifiers, OperationContext operationContext, object userState, IAsyncResult asyncResult)
        {
            ReadSpecifiers = readSpecifiers;
            AsyncResult = asyncResult;
        }

        public DpiList<ReadSpecifier> ReadSpecifiers { get; }
        public IAsyncResult AsyncResult { get; }
    }

    public class DPIWriteRequest
    {
        public DPIWriteRequest(DpiList<WriteSpecifier> writeSpecifiers, OperationContext operationContext, object userState, IAsyncResult asyncResult)
        {
            WriteSpecifiers = writeSpecifiers;
            AsyncResult = asyncResult;
        }

        public DpiList<WriteSpecifier> WriteSpecifiers { get; }
        public IAsyncResult AsyncResult { get; }
    }

    public class CacheEntry
    {
        public CacheEntry(DataValue value, DateTime expiry)
        {
            Value = value;
            Expiry = expiry;
        }

        public DataValue Value { get; }
        public DateTime Expiry { get; }
        public bool IsExpired { get { return DateTime.Now >= Expiry; } }
    }

    public abstract class DataSource : IDataSource
    {
        [ThreadStatic]
        private static object _DispatchedRequest;
        private readonly Dictionary<string, CacheEntry> _Cache = new Dictionary<string, CacheEntry>();

        protected ILogger _Logger;
        protected IFDAConfiguration _FDAConfiguration;

        protected DataSource(IDPIContainer container, ILogger logger)
        {
            _Logger = logger;
            _FDAConfiguration = container?.FDADeviceConfiguration ?? new FDAConfiguration();
        }

        /// <summary>How long a cached value stays valid.</summary>
        private static readonly TimeSpan CacheLifetime = TimeSpan.FromSeconds(5);

        /// <summary>Runs the request on a worker thread through the derived source's override; completes it empty when there is none.</summary>
        protected virtual void Read(DPIReadRequest readRequest)
        {
            if (_DispatchedRequest == readRequest)
            {
                (readRequest.AsyncResult as DpiAsyncOperation<DpiList<ReadResult>>)?.Complete(new DpiList<ReadResult>());
                return;
            }
            ThreadPool.QueueUserWorkItem(_ => Dispatch(readRequest, () => Read(readRequest)));
        }

        /// <summary>Runs the request on a worker thread through the derived source's override; completes it empty when there is none.</summary>
        protected virtual void Write(DPIWriteRequest writeRequest)
        {
            if (_DispatchedRequest == writeRequest)
            {
                (writeRequest.AsyncResult as DpiAsyncOperation<DpiList<WriteResult>>)?.Complete(new DpiList<WriteResult>());
                return;
            }
            ThreadPool.QueueUserWorkItem(_ => Dispatch(writeRequest, () => Write(writeRequest)));
        }

        private static void Dispatch(object request, Action handler)
        {
            _DispatchedRequest = request;
            try
            {
                handler();
            }
            finally
            {
                _DispatchedRequest = null;
            }
        }

        protected CacheEntry GetCacheParameter(string name)
        {
            lock (_Cache)
            {
                CacheEntry entry;
                return name != null && _Cache.TryGetValue(name, out entry) ? entry : null;
            }
        }

        protected bool SetCacheParameter(string name, DataValue value)
        {
            if (name == null || value == null)
                return false;
            lock (_Cache)
                _Cache[name] = new CacheEntry(value, DateTime.Now + CacheLifetime);
            return true;
        }

        /// <summary>Caches the values of the good results.</summary>
        protected void UpdateCacheValues(DpiList<ReadResult> results)
        {
            foreach (var result in results ?? new DpiList<ReadResult>())
                if (result != null && !result.IsStatusBad() && result.Value != null)
                    SetCacheParameter(result.Name, result.Value);
        }

        /// <summary>Caches the values just written.</summary>
        protected void UpdateCacheValues(DpiList<WriteSpecifier> writeSpecifiers)
        {
            foreach (var item in writeSpecifiers ?? new DpiList<WriteSpecifier>())
                if (item != null)
                    SetCacheParameter(item.Name, item.Value);
        }

        /// <summary>
        /// Called periodically to ask the device for its configuration change counter. The stand-in
        /// device has no change counter, so this sends nothing.
        /// </summary>
        protected void SendChangeCounterRequest()
        {
        }
    }
}

namespace uFdiUIP.Core
{
    using uFdiUIP.Core.DataAccess;

    /// <summary>What a data source is created in: it hands the source its variable configuration.</summary>
    public interface IDPIContainer
    {
        IFDAConfiguration FDADeviceConfiguration { get; }
    }
}
