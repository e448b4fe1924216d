/*
 * Tests ApplyCommand and RevertCommand against the edit context of the root_menu page. The
 * constructor builds a host view model, an EditContextManager with online and offline
 * DeviceAccess, and that page's edit context. Each test selects the context, writes a change into
 * it, runs a command, then checks the in-memory device's values, HasChanges and CanExecute. Two of
 * the tests hold back the DTM's answers so that disposing the command, or selecting another page,
 * happens while the command is still running.
 */
using System.Threading;
using System.Windows.Threading;
using DTMFSx400HART.Ui.ViewModel.Commands;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFdiDtm.DeviceUI.DeviceAccessManagement;
using uFdiDtm.DeviceUI.Model;
using uFdiDtm.DeviceUI.ViewModel;
using Xunit;

namespace DTMFSx400HART.Ui.Tests
{
    /// <summary>
    /// Runs where WPF's WindowsBase is complete (.NET Framework). Skipped under Mono, whose Dispatcher has no Invoke(Action),
    /// which ApplyCommand and RevertCommand call whenever the active edit context changes.
    /// </summary>
    public sealed class NotOnMonoFactAttribute : FactAttribute
    {
        public NotOnMonoFactAttribute()
        {
            // Type.GetType("Mono.Runtime") finds a type only when running on Mono; setting Skip
            // makes xUnit report the test as skipped instead of running it.
            if (System.Type.GetType("Mono.Runtime") != null)
            {
                this.Skip = "Mono's WindowsBase lacks Dispatcher.Invoke(Action)";
            }
        }
    }

    /// <summary>Apply and Revert on the active edit context of a page, as DeviceUiHostViewModel sets them up.</summary>
    public class EditContextCommandTests : ConnectedDtmTests
    {
        private readonly EditContextManager _Manager;
        private readonly EditContext _EditContext;

        public EditContextCommandTests()
        {
            var viewModel = new DeviceUiHostViewModelBase(_Handler, _Dtm.PackageInfo, Dispatcher.CurrentDispatcher, _Dtm.RootMenu, _Log);
            _Manager = new EditContextManager(viewModel,
                new DeviceAccess(viewModel, _InstanceId, EditContextReference.OnlineParameters, _Log),
                new DeviceAccess(viewModel, _InstanceId, EditContextReference.OfflineParameters, _Log), _Log);
            _EditContext = _Manager.EndCreateEntryPointEditContext(_Manager.BeginCreateEntryPointEditContext(new NodeSpecifier("root_menu", true), null));
        }

        private void Edit(string nodePath, string value)
        {
            // The write goes into the edit context only, so the device keeps its old value until
            // Apply runs, as the first test checks.
            _EditContext.EndWrite(_EditContext.BeginWrite(List(new WriteSpecifier { NodePath = nodePath, Value = new DataValue(value) }), null, null));
        }

        private static void ExecuteAndWait(System.Windows.Input.ICommand command, EditContext editContext)
        {
            var done = new ManualResetEvent(false);
            // The handler is subscribed before Execute so that a Changed raised at once is not
            // missed; WaitOne returns false after 5000 ms, which fails the test.
            editContext.Changed += () => done.Set();
            command.Execute(null);
            Assert.True(done.WaitOne(5000));
        }

        /// <summary>Executes the command while the DTM holds its answers, runs meanwhile, then lets the answers go and waits until the progress view is hidden.</summary>
        private void ExecuteWhileTheDeviceIsSlow(System.Windows.Input.ICommand command, System.Action meanwhile)
        {
            var hidden = new ManualResetEvent(false);
            var viewModel = _EditContext.DeviceUiHostViewModel;
            // Any property change seen while IsShowProgressView is false signals hidden, so the
            // wait ends at the first change after the progress view is turned off.
            viewModel.PropertyChanged += (sender, e) => { if (!viewModel.IsShowProgressView) hidden.Set(); };
            // Resetting Answering holds back the DTM's answers, which keeps the command running
            // while meanwhile executes; Set lets the answers go.
            _Dtm.Answering.Reset();
            command.Execute(null);
            meanwhile();
            _Dtm.Answering.Set();
            Assert.True(hidden.WaitOne(5000));
        }

        [NotOnMonoFact]
        public void ApplyCommitsTheActiveEditContextsChangesToTheDevice()
        {
            var apply = new ApplyCommand(Dispatcher.CurrentDispatcher, _Manager, _Log);
            _Manager.SelectActiveEditContext(_EditContext);
            // With nothing edited yet, there is nothing to commit.
            Assert.False(apply.CanExecute(null));

            Edit("/ParameterSet/tag", "FT-404");
            Assert.True(apply.CanExecute(null));
            // The edit alone leaves the device at FT-101.
            Assert.Equal("FT-101", _Dtm.Device.DeviceValues["/ParameterSet/tag"]);

            ExecuteAndWait(apply, _EditContext);

            Assert.Equal("FT-404", _Dtm.Device.DeviceValues["/ParameterSet/tag"]);
            Assert.False(apply.CanExecute(null));
        }

        [NotOnMonoFact]
        public void RevertDropsTheActiveEditContextsChanges()
        {
            var revert = new RevertCommand(Dispatcher.CurrentDispatcher, _Manager, _Log);
            _Manager.SelectActiveEditContext(_EditContext);
            Edit("/ParameterSet/PV_unit", "l/s");
            Assert.True(revert.CanExecute(null));

            ExecuteAndWait(revert, _EditContext);

            var read = _EditContext.EndRead(_EditContext.BeginRead(List(new ReadSpecifier { NodePath = "/ParameterSet/PV_unit" }), null, null));
            // After the revert, a read through the edit context gives the device's value again.
            Assert.Equal("m3/h", read[0].Value.Value);
            Assert.Equal("m3/h", _Dtm.Device.DeviceValues["/ParameterSet/PV_unit"]);
            Assert.False(revert.CanExecute(null));
        }

        [NotOnMonoFact]
        public void ApplyEndsTheCommitOfItsContextWhenDisposedWhileTheCommitRuns()
        {
            var apply = new ApplyCommand(Dispatcher.CurrentDispatcher, _Manager, _Log);
            _Manager.SelectActiveEditContext(_EditContext);
            Edit("/ParameterSet/tag", "FT-404");

            // Dispose runs while the commit is held; the context must still end up without
            // changes.
            ExecuteWhileTheDeviceIsSlow(apply, apply.Dispose);

            Assert.False(_EditContext.HasChanges);
        }

        [NotOnMonoFact]
        public void RevertEndsTheRevertOfItsContextWhenAnotherPageIsSelectedWhileItRuns()
        {
            var revert = new RevertCommand(Dispatcher.CurrentDispatcher, _Manager, _Log);
            // The second page is created before _EditContext is selected, so selecting it during
            // the revert switches the active edit context away from the one being reverted.
            var otherPage = _Manager.EndCreateEntryPointEditContext(_Manager.BeginCreateEntryPointEditContext(new NodeSpecifier("offline_root_menu", false), null));
            _Manager.SelectActiveEditContext(_EditContext);
            Edit("/ParameterSet/PV_unit", "l/s");

            ExecuteWhileTheDeviceIsSlow(revert, () => _Manager.SelectActiveEditContext(otherPage));

            Assert.False(_EditContext.HasChanges);
        }
    }
}
