namespace FSx4xx_HART_DiagnosticsHistoryUIP.BL
{
    using System.Linq;
    using FSx4xx_HART_DiagnosticsHistoryUIP.Control;
    using uFdiUIP.Core.Common;
    using uFdiUIP.Core.Log;
    using uFdiUIP.Core.UI;
    using uFdiUIP.DataTypes;
    using uFdiUIP.DataTypes.DataValues;

    /// <summary>
    /// Page of the package's method ClearHistoryMethod that clears the device's diagnostics history: Next writes
    /// SlotValue 30, Back returns to the page before.
    /// </summary>
    public class ClearHistoryMethodPage : MethodPage
    {
        public ClearHistoryMethodPage(ILogger logger) : base(logger) { }

        public override void Enter()
        {
            base.Enter();
            Wizard.SetActionButtonState(MethodPageButtonState.EnableNext);
        }

        public override void ReEnter()
        {
            base.ReEnter();
            Wizard.SetActionButtonState(MethodPageButtonState.EnableNext);
        }

        /// <summary>
        /// Writes SlotValue 30; a refused write leads to the error page, a done one to the next page.
        /// </summary>
        public override void OnNext(LoadNextCallback callback)
        {
            DpiList<WriteSpecifier> items = new DpiList<WriteSpecifier> { new WriteSpecifier("SlotValue", new UIntValue(30)) };
            Controller.WriteAsync(new OperationContext() { OperationMode = OperationMode.Online }, items, (DpiList<WriteResult> writeResponse) =>
            {
                if (writeResponse == null || writeResponse.Any(result => result.IsStatusBad()))
                {
                    _Log.Error("ClearHistoryMethodPage::OnNext:The device did not clear the diagnostics history", LogType.FileOnly);
                    Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, null, "ClearHistoryCancelled", "ClearHistoryError", callback);
                    return;
                }
                callback();
            });
        }
    }
}
