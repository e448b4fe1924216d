// Stand-in for the maker's service contracts (namespace uFdiUIP.Core.Interfaces): the device model service that
// reads and writes nodes of the host's device information model.
namespace uFdiUIP.Core.Interfaces
{
    using System;
    using uFdiUIP.DataTypes;

    public interface IFdiDeviceModel
    {
        IAsyncResult BeginRead(OperationContext context, DpiList<ReadSpecifier> readSpecifiers, bool readFromDevice, int timeout, AsyncCallback callback, object asyncState);

        DpiList<ReadResult> EndRead(IAsyncResult asyncResult);

        IAsyncResult BeginWrite(OperationContext context, DpiList<WriteSpecifier> writeSpecifiers, AsyncCallback callback, object asyncState);

        DpiList<WriteResult> EndWrite(IAsyncResult asyncResult);
    }
}
