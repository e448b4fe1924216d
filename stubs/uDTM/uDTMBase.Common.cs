// Stand-in for the maker's DTM base types (uDTMBase.Common): the DTM information the UI shows and its states.
namespace uDTMBase.Common
{
    using System;

    public enum DTMState
    {
        Uninitialized,
        Idle,
        Connecting,
        Connected,
        Online,
        OperationalDiagnosis,
        CheckSaveState,
        SimulationActive,
        Disconnecting,
        DTMException
    }

    /// <summary>Dataset states of the DTM instance.</summary>
    public static class DtmDataState
    {
        public const string Default = "default";
        public const string ValidModified = "validModified";
        public const string InvalidModified = "invalidModified";
        public const string AllDataLoaded = "allDataLoaded";
        public const string Zombie = "zombie";
    }

    public enum UserLevel
    {
        observer,
        @operator,
        maintenance,
        planningEngineer,
        Administrator
    }

    public class FDTUserInformation
    {
        public UserLevel UserLevel { get; set; }
    }

    public class UserInfo
    {
        public FDTUserInformation FDTUserInformation { get; set; }
    }

    public class DtmInfo
    {
        public string Name { get; set; }

        public string Descriptor { get; set; }

        public string VendorName { get; set; }

        public DateTime Date { get; set; }

        /// <summary>Windows language id (LCID) of the frame, e.g. 1033 for en-US.</summary>
        public uint LanguageID { get; set; }

        /// <summary>Folder of the DTM's application data; packages lie under its Package folder.</summary>
        public string AppDataPath { get; set; }

        public DTMState StateMachine { get; set; }

        public string DtmDataState { get; set; }

        public UserInfo UserInfo { get; set; }
    }
}
