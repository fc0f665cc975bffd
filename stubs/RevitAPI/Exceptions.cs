// Stand-in for the host CAD application's API: the exceptions it throws.
namespace Autodesk.Revit.Exceptions
{
  public class ApplicationException : System.ApplicationException
  {
    public ApplicationException(string message) : base(message) { }
  }

  public class InvalidOperationException : ApplicationException
  {
    public InvalidOperationException(string message) : base(message) { }
  }

  public class ArgumentException : ApplicationException
  {
    public ArgumentException(string message) : base(message) { }
  }

  public class ArgumentsInconsistentException : ArgumentException
  {
    public ArgumentsInconsistentException(string message) : base(message) { }
  }
}
