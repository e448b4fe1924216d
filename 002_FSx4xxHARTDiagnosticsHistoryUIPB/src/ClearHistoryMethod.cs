namespace FSx4xx_HART_DiagnosticsHistoryUIP.BL
{
    using System;
    using System.Linq;
    using FSx4xx_HART_DiagnosticsHistoryUIP.Control;
    using uFdiUIP.Core.Common;
    using uFdiUIP.Core.Log;
    using uFdiUIP.Core.UI;
    using uFdiUIP.DataTypes;
    using uFdiUIP.DataTypes.DataValues;

    /// <summary>
    /// Page of the package's method ClearHistoryMethod that clears the device's diagnostics history: Next writes
    /// SlotValue 30, Back returns to the page before. Until the device has cleared it, a Cancel runs the abort method
    /// ReadHistory.
    /// </summary>
    public class ClearHistoryMethodPage : MethodPage
    {
        public ClearHistoryMethodPage(ILogger logger) : base(logger) { }

        public override void Enter()
        {
            base.Enter();
            Wizard.SetActionButtonState(MethodPageButtonState.EnableNext);
            Wizard.AddAbortMethod("ReadHistory", false);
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
                if (writeResponse == null || writeResponse.Any(R => R.IsStatusBad()))
                {
                    _Log.Error("ClearHistoryMethodPage::OnNext:The device did not clear the diagnostics history", LogType.FileOnly);
                    Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, null, "ClearHistoryCancelled", "ClearHistoryError", callback);
                    return;
                }
                Wizard.RemoveAbortMethod("ReadHistory");
                callback();
            });
        }
    }

    /// <summary>
    /// The abort methods of the package's methods (the method widget's abortMethodType), run when a method is cancelled.
    /// </summary>
    public class DTMAbortMethods : AbortMethod
    {
        public DTMAbortMethods(IWidgetController controller, ILogger log) : base(controller, log) { }

        /// <summary>
        /// Reads the alarm history again, so the method's items hold what the device keeps after the cancel.
        /// </summary>
        public IAsyncResult ReadHistory()
        {
            DpiList<ReadSpecifier> items = new DpiList<ReadSpecifier>(Enumerable.Range(1, 6).Select(I => new ReadSpecifier("alarmHistory" + I)));
            return _Controller.ReadAsync(new OperationContext() { OperationMode = OperationMode.Online }, items, (DpiList<ReadResult> readResponse) => { });
        }
    }
}
