// Stand-in for the FDI host's exceptions (namespace Fdi).
namespace Fdi
{
    public class FdiException : System.Exception
    {
        public FdiException() { }
        public FdiException(string message) : base(message) { }
    }

    /// <summary>Thrown when the UI cannot be closed in its current state.</summary>
    public class FdiCannotCloseUiException : FdiException
    {
    }
}
