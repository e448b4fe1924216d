// Stand-in for the FDT 1.2 frame interop interfaces (Jigfdt.Fdt100): the DTM, its ActiveX control and the frame container.
namespace Jigfdt.Fdt100
{
    /// <summary>A DTM as the frame holds it. The device UI only casts it to its own connector interfaces.</summary>
    public interface IDtm
    {
    }

    /// <summary>Method interface of a DTM ActiveX control, called by the frame.</summary>
    public interface IDtmActiveXControl
    {
        bool Init(string invokeId, string functionCall, IDtm dtm);

        bool PrepareToRelease();
    }

    /// <summary>The frame container handed to the DTM.</summary>
    public interface IFdtContainer
    {
    }

    /// <summary>The frame's ActiveX services.</summary>
    public interface IFdtActiveX
    {
        /// <summary>Asks the frame to close the ActiveX control opened under invokeId.</summary>
        bool CloseActiveXControlRequest(string invokeId);
    }
}
