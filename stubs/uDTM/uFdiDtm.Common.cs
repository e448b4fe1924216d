// Stand-in for the maker's FDI DTM common part (uFdiDtm.Common, uFdiDtm.Common.Utility): package information, the data contract serializer
// of the UI's requests, the manually completed async operation and the message box conversions.
namespace uFdiDtm.Common
{
    using System.Runtime.Serialization;
    using DeviceTypeMgr.DataContracts;
    using FdiDataTypes;

    public enum LicenseType
    {
        None,
        Trail,
        Full
    }

    /// <summary>The FDI package of a DTM instance: its catalog entry and the instance's data.</summary>
    [DataContract]
    public class PackageInfo
    {
        [DataMember]
        public CatalogItem CatalogItem { get; set; }

        [DataMember]
        public PackageInstanceInfo InstanceInfo { get; set; }
    }
}

namespace uFdiDtm.Common.Utility
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Xml;
    using Jigfdt.fdt100;
    using uDTM.Common;

    /// <summary>XML form (DataContractSerializer) of the data contracts the UI and the DTM exchange as strings.</summary>
    public static class DataContractSerializer<T>
    {
        public static string Serialize(T value, IEnumerable<Type> knownTypes)
        {
            using (var writer = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    new System.Runtime.Serialization.DataContractSerializer(typeof(T), knownTypes).WriteObject(xmlWriter, value);
                }

                return writer.ToString();
            }
        }

        public static T Deserialize(string xml, IEnumerable<Type> knownTypes)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                return (T)new System.Runtime.Serialization.DataContractSerializer(typeof(T), knownTypes).ReadObject(reader);
            }
        }
    }

    /// <summary>
    /// An IAsyncResult completed by hand: Execute runs the action that sends the request, and the operation ends when
    /// SetComplete or SetException is called (then the wait handle is set and the callback runs).
    /// </summary>
    public class ManualAsyncOperation : IAsyncResult
    {
        private readonly Action<ManualAsyncOperation, CancellationToken> _Action;
        private readonly AsyncCallback _Callback;
        private readonly ManualResetEvent _WaitHandle = new ManualResetEvent(false);
        private readonly CancellationTokenSource _Cancellation = new CancellationTokenSource();
        private readonly object _Lock = new object();
        protected readonly ILogger _Log;

        public ManualAsyncOperation(Action<ManualAsyncOperation, CancellationToken> action, AsyncCallback callback, object asyncState, ILogger log)
        {
            this._Action = action;
            this._Callback = callback;
            this.AsyncState = asyncState;
            this._Log = log;
            this.Id = Guid.NewGuid();
        }

        public Guid Id { get; private set; }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get { return this._WaitHandle; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted { get; private set; }

        /// <summary>The failure the operation ended with, or null.</summary>
        public Exception Exception { get; private set; }

        public void Execute()
        {
            try
            {
                this._Action(this, this._Cancellation.Token);
            }
            catch (Exception ex)
            {
                this.SetException(ex);
            }
        }

        public void SetComplete()
        {
            this.Complete(null);
        }

        public void SetException(Exception exception)
        {
            this._Cancellation.Cancel();
            this.Complete(exception);
        }

        protected void Complete(Exception exception)
        {
            lock (this._Lock)
            {
                if (this.IsCompleted)
                {
                    return;
                }

                this.Exception = exception;
                this.IsCompleted = true;
            }

            this._WaitHandle.Set();
            if (this._Callback != null)
            {
                try
                {
                    this._Callback(this);
                }
                catch (Exception ex)
                {
                    if (this._Log != null) this._Log.Exception("ManualAsyncOperation: the completion callback failed", ex);
                }
            }
        }
    }

    /// <summary>A ManualAsyncOperation with a result; reading Result of a failed operation throws its failure.</summary>
    public class ManualAsyncOperation<T> : ManualAsyncOperation
    {
        private T _Result;

        public ManualAsyncOperation(Action<ManualAsyncOperation, CancellationToken> action, AsyncCallback callback, object asyncState, ILogger log)
            : base(action, callback, asyncState, log)
        {
        }

        public T Result
        {
            get
            {
                if (this.Exception != null)
                {
                    throw this.Exception;
                }

                return this._Result;
            }
        }

        public void SetComplete(T result)
        {
            this._Result = result;
            this.Complete(null);
        }
    }

    /// <summary>Conversions between the WPF message box values and the FDT user message.</summary>
    public static class Extensions
    {
        public static MessageButtons ConvertToFdtMessageButtons(MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.OKCancel: return MessageButtons.OK_CANCEL;
                case MessageBoxButton.YesNo: return MessageButtons.YES_NO;
                case MessageBoxButton.YesNoCancel: return MessageButtons.YES_NO_CANCEL;
                default: return MessageButtons.OK;
            }
        }

        public static MessageType ConvertToFdtMessageType(MessageBoxImage icon)
        {
            switch (icon)
            {
                case MessageBoxImage.Error: return MessageType.ERROR;
                case MessageBoxImage.Warning: return MessageType.WARNING;
                case MessageBoxImage.Question: return MessageType.QUESTION;
                default: return MessageType.INFORMATION;
            }
        }

        public static MessageBoxResult ConvertToWinMsgBoxResult(ResultMessage result)
        {
            switch (result)
            {
                case ResultMessage.OK_PRESSED: return MessageBoxResult.OK;
                case ResultMessage.YES_PRESSED: return MessageBoxResult.Yes;
                case ResultMessage.NO_PRESSED: return MessageBoxResult.No;
                default: return MessageBoxResult.Cancel;
            }
        }
    }
}
