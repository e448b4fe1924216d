using DTMFSx400HART.Ui.ViewModel;
using Jigfdt.Fdt100;
using uDTM.Common;
using uDTM.Core2;
using uDTM.DataTypes;
using uDTMBase.Dtm;

namespace DTMFSx400HART.Ui.Tests
{
    /// <summary>The stand-in DTM joined to a UIDeviceModel as the ActiveX control joins them (Init, OnActiveXInit of both connectors).</summary>
    public abstract class ConnectedDtmTests
    {
        protected readonly DtmBusinessObject _Dtm = new DtmBusinessObject(new InMemoryDevice());
        protected readonly UIDeviceModel _Model;
        protected readonly UiDmsHandler _Handler;
        protected readonly ILogger _Log;
        protected readonly string _InstanceId;

        protected ConnectedDtmTests()
        {
            _Model = new UIDeviceModel(_Dtm);
            _Log = _Model.InitializeLogger();
            var boConnector = _Model.GetDtmBOConnector();
            IFdtContainer container = null;
            int mode = 0;
            // The same connector goes to both OnActiveXInit overloads, first with the FDT
            // container and mode arguments, then cast to IUDtmBOConnector2.
            _Dtm.OnActiveXInit("1", "Online Parameterize", boConnector, ref container, ref mode);
            _Dtm.OnActiveXInit("1", (IUDtmBOConnector2)boConnector);
            _Handler = _Model.UiDmsHandler;
            _InstanceId = _Dtm.PackageInfo.InstanceInfo.InstanceId;
        }

        /// <summary>
        /// Copies the items in the given order; with no arguments the list is empty.
        /// </summary>
        protected static uDTMList<T> List<T>(params T[] items)
        {
            var list = new uDTMList<T>();
            list.AddRange(items);
            return list;
        }
    }
}
