// Stand-in for the host CAD application's API: the attributes an external command is marked with.
using System;

namespace Autodesk.Revit.Attributes
{
  public enum TransactionMode { Manual = 1 }

  public enum RegenerationOption { Manual = 1 }

  [AttributeUsage(AttributeTargets.Class)]
  public class TransactionAttribute : Attribute
  {
    public TransactionAttribute(TransactionMode mode) { }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class RegenerationAttribute : Attribute
  {
    public RegenerationAttribute(RegenerationOption option) { }
  }
}
