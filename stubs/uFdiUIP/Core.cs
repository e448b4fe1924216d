// Stand-in for the maker's UI plug-in state (namespace uFdiUIP.Core).
namespace uFdiUIP.Core
{
    /// <summary>Life cycle of a UI plug-in: created, then Active after Init, DeActive after EndClose.</summary>
    public enum UipState
    {
        Created,
        Active,
        DeActive
    }
}
