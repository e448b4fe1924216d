// Stand-in for the FDI host's frame services (namespace Fdi.Frame): message boxes shown by the host.
namespace Fdi.Frame
{
    using System;
    using System.Collections.Generic;

    [Flags]
    public enum TraceEventTypes
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Information = 4,
        Verbose = 8
    }

    public interface IFrameUi
    {
        void ShowMessageBox(string message);
    }

    public interface IFrame
    {
        IFrameUi FrameUi { get; }
    }

    /// <summary>A host frame that keeps the messages it was asked to show (a host shows them in a dialog).</summary>
    public class Frame : IFrame, IFrameUi
    {
        public List<string> Messages { get; } = new List<string>();

        public IFrameUi FrameUi => this;

        public void ShowMessageBox(string message)
        {
            Messages.Add(message);
        }
    }
}
