// Stand-in for the FDI host's UI plug-in contract (namespace Fdi.Dtm.Ui): what the host calls on a UI plug-in.
namespace Fdi.Dtm.Ui
{
    using System;

    /// <summary>Marks the class the host creates to start a UI plug-in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class UIPActivationClassAttribute : Attribute
    {
    }

    /// <summary>Whether the UI works on the connected device or on its offline data (a reference type: a UI may hold none).</summary>
    public sealed class Context
    {
        public static readonly Context Online = new Context("Online");
        public static readonly Context Offline = new Context("Offline");

        private readonly string _Name;

        private Context(string name)
        {
            _Name = name;
        }

        public override string ToString()
        {
            return _Name;
        }
    }

    public delegate void CloseMeRequestHandler();

    public class ProgressInfo
    {
    }

    public delegate void ProgressCallback(ProgressInfo progressInfo);

    public enum StandardActionId
    {
        INITIALIZE,
        SAVEAS,
        ACQUIREFROMFILE
    }

    public interface IStandardActions
    {
    }

    public interface IApplicationSpecificActions
    {
    }

    /// <summary>What the host calls on a UI plug-in: Init, then BeginClose/EndClose.</summary>
    public interface IDtmUiFunction
    {
        IApplicationSpecificActions CustomActions { get; }
        IStandardActions StandardActions { get; }
        string SystemGuiLabel { get; set; }
        Fdi.Frame.TraceEventTypes TraceLevel { get; set; }
        void Init(Fdi.DeviceAccess.IDeviceAccess deviceAccess, Fdi.Frame.IFrame frame, CloseMeRequestHandler closeMeRequestCallback, Context context,
            System.Globalization.RegionInfo currentCountry, System.Globalization.CultureInfo currentCulture);
        IAsyncResult BeginClose(ProgressCallback progress, AsyncCallback callback, object asyncState);
        void EndClose(IAsyncResult asyncResult);
    }
}
