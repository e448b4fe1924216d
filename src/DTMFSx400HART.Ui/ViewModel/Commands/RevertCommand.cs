using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;
using uDTM.Common;
using uFdiDtm.DeviceUI.Model;

namespace DTMFSx400HART.Ui.ViewModel.Commands
{
    /// <summary>
    /// Discards the active edit context's pending changes; can run only while that context reports
    /// changes.
    /// </summary>
    internal class RevertCommand : ICommand, IDisposable
    {
        private EditContextManager editContextManager;
        private Dispatcher dispatcher;
        private EditContext _activeEditContext;
        private ILogger _Log;

        /// <summary>
        /// Defines whether this command can be executed or not
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public RevertCommand(Dispatcher dispatcher, EditContextManager editContextManager, ILogger log)
        {
            this.editContextManager = editContextManager;
            // The manager must be non-null; it is dereferenced here without a check.
            this.editContextManager.ActiveEditContextChanged += this.ActiveEditContextChanged;
            this.dispatcher = dispatcher;
            this._Log = log;
        }

        private void ActiveEditContextChanged(EditContext oldContext, EditContext newContext)
        {
            _Log.Info("RevertCommand (+) ActiveEditContextChanged");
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
            _Log.Info("RevertCommand (-) ActiveEditContextChanged");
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
                // inner null check covers handlers removed before the queued call runs.
                this.dispatcher.Invoke(
                    new System.Action(() =>
                    {
                        if (this.CanExecuteChanged != null)
                        {
                            this.CanExecuteChanged.Invoke(this, new System.EventArgs());
                        }
                    }));
            }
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

        /// <summary>
        /// Defines the method to be called when this command is executed
        /// </summary>
        /// <param name="parameter">additional parameter for this overloaded method</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Accept general Exception for exception logging")]
        public void Execute(object parameter)
        {
            _Log.Info("RevertCommand (+) Execute");
            if (this._activeEditContext == null)
            {
                this._Log.Error("RevertCommand::Execute:not able to load editContext manager.EditContextManager is null");
                return;
            }

            // The progress view is hidden again in the callback's finally or, if BeginRevert
            // throws at once, in the catch below.
            // The context is kept for the callback, which may run after the active context has
            // changed or the command has been disposed.
            EditContext editContext = this._activeEditContext;
            this._activeEditContext.DeviceUiHostViewModel.IsShowProgressView = true;
            try
            {
                this._activeEditContext.BeginRevert(
                    asyncResult =>
                    {
                        try
                        {
                            // EndRevert surfaces any failure from the asynchronous revert; it is
                            // logged, and the progress view is still cleared.
                            editContext.EndRevert(asyncResult);
                        }
                        catch (System.Exception exception)
                        {
                            this._Log.Exception($"RevertCommand::Execute:not able to load editContext manager.EditContextManager is null {exception.Message}", exception);
                        }
                        finally
                        {
                            // This is the context the revert was started on, even if the active
                            // context changed during the revert.
                            editContext.DeviceUiHostViewModel.IsShowProgressView = false;
                        }
                    },
                    null);
            }
            catch (System.Exception ex)
            {
                this._Log.Error(string.Format("RevertCommand::Execute:EditContext's BeginRevert is failed \n {0}", ex.ToString()));
                this._activeEditContext.DeviceUiHostViewModel.IsShowProgressView = false;
            }

            this._Log.Info("RevertCommand (-) Execute");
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
        /// of <see cref="RevertCommand" /> class.
        /// </summary>
        /// <param name="isDisposable">Controls whether managed resources are to be disposed.</param>
        private void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (this.editContextManager != null)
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
