using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;
using uFdiDtm.DeviceUI.Model;
using uFdiDtm.DeviceUI.ViewModel;
using uDTM.Common;

namespace DTMFSx400HART.Ui.ViewModel.Commands
{
    /// <summary>
    /// Writes the active edit context's pending changes to the device; can run only while that
    /// context reports changes.
    /// </summary>
    internal class ApplyCommand : ICommand, IDisposable
    {
        private EditContextManager editContextManager;
        private Dispatcher dispatcher;
        private EditContext _activeEditContext;
        private ILogger _Log;

        /// <summary>
        /// Defines whether this command can be executed or not
        /// </summary>
        public event System.EventHandler CanExecuteChanged;

        public ApplyCommand(Dispatcher dispatcher, EditContextManager editContextManager, ILogger log)
        {
            this.editContextManager = editContextManager;
            // The manager must be non-null; it is dereferenced here without a check.
            this.editContextManager.ActiveEditContextChanged += this.ActiveEditContextChanged;
            this.dispatcher = dispatcher;
            this._Log = log;
        }

        /// <summary>
        /// Moves the Changed subscription to the new context and re-queries CanExecute, since the
        /// command's enabled state depends on the active context.
        /// </summary>
        private void ActiveEditContextChanged(EditContext oldContext, EditContext newContext)
        {
            _Log.Info("ApplyCommand (+) ActiveEditContextChanged");
            if (oldContext != null)
            {
                oldContext.Changed -= this.EditContextChanged;
            }

            if (newContext != null)
            {
                newContext.Changed += this.EditContextChanged;
            }

            this._activeEditContext = newContext;
            this.RaiseCanExecuteChanged();
            _Log.Info("ApplyCommand (+) CanExecute");
        }

        /// <summary>
        /// Defines whether this command can be executed or not
        /// </summary>
        /// <param name="parameter">additional parameter for this overloaded method</param>
        /// <returns>whether this command can be executed or not</returns>
        public bool CanExecute(object parameter)
        {
            return this._activeEditContext != null && this._activeEditContext.HasChanges;
        }

        private void EditContextChanged()
        {
            this.RaiseCanExecuteChanged();
        }

        private void RaiseCanExecuteChanged()
        {
            if (this.CanExecuteChanged != null)
            {
                // Invoke blocks the calling thread until the UI thread has raised the event; the
                // second null check covers handlers removed before the queued call runs.
                this.dispatcher.Invoke(
                    new Action(() =>
                    {
                        if (this.CanExecuteChanged != null)
                        {
                            this.CanExecuteChanged.Invoke(this, new System.EventArgs());
                        }
                    }));
            }
        }

        //// Apply only related data to the device. The changes are sent via EditContext.BeginCommit()
        //// Unapplied changes in the user interface are neither transferred to the device nor to the localCache of the Edit context

        /// <summary>
        /// Defines the method to be called when this command is executed
        /// </summary>
        /// <param name="parameter">additional parameter for this overloaded method</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Accept general Exception for exception logging")]
        public void Execute(object parameter)
        {
            _Log.Info("ApplyCommand (+) Execute");

            if (this._activeEditContext == null)
            {
                this._Log.Error("ApplyCommand::Execute:not able to load editContext manager.EditContextManager is null");
                return;
            }

            // The progress view is shown before the commit starts and cleared in both the
            // callback's finally and the synchronous catch, so it is hidden whether the commit
            // fails early or late.
            // The context is kept for the callback, which may run after the active context has
            // changed or the command has been disposed.
            EditContext editContext = this._activeEditContext;
            this._activeEditContext.DeviceUiHostViewModel.IsShowProgressView = true;
            try
            {
                this._activeEditContext.BeginCommit(
                    asyncResult =>
                    {
                        try
                        {
                            // EndCommit rethrows any failure from the asynchronous commit; it is
                            // logged, and the progress view is still hidden.
                            editContext.EndCommit(asyncResult);
                        }
                        catch (System.Exception exception)
                        {
                            this._Log.Exception($"ApplyCommand::Execute:not able to load editContext manager.EditContextManager is null {exception.Message}", exception);
                        }
                        finally
                        {
                            // This is the context the commit was started on, even if the active
                            // context changed during the commit.
                            editContext.DeviceUiHostViewModel.IsShowProgressView = false;
                        }
                    },
                    null);
            }
            catch (System.Exception ex)
            {
                this._Log.Error(string.Format("ApplyCommand::Execute:EditContext's BeginCommit is failed \n {0}", ex.ToString()));
                this._activeEditContext.DeviceUiHostViewModel.IsShowProgressView = false;
            }

            this._Log.Info("ApplyCommand (-)  Execute");
        }

        /// <summary>
        /// Disposes the resources used.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Disposes the resources of members
        /// of <see cref="ApplyCommand" /> class.
        /// </summary>
        /// <param name="isDisposable">Controls whether managed resources are to be disposed.</param>
        private void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if(this.editContextManager != null)
                {
                    this.editContextManager.ActiveEditContextChanged -= this.ActiveEditContextChanged;
                    this.editContextManager = null;
                }

                if (this._activeEditContext != null)
                {
                    this._activeEditContext.Changed -= this.EditContextChanged;
                    this._activeEditContext = null;
                }
            }
        }
    }
}
