// Stand-in for the maker's communication contracts (namespace uFdiUIP.Core.Communication): a channel that
// carries transactions to the device.
namespace uFdiUIP.Core.Communication
{
    using System;
    using uFdiUIP.DataTypes.Communication;

    public interface ICommunicationChannel
    {
    }

    /// <summary>A channel to a connected device: one transaction at a time, asynchronously.</summary>
    public interface IOnlineCommunicationChannel : ICommunicationChannel
    {
        IAsyncResult BeginTransaction(TransactionRequest request, AsyncCallback callback, object asyncState);

        TransactionResponse EndTransaction(IAsyncResult asyncResult);
    }
}
