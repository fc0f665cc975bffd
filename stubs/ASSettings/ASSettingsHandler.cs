// Plain stand-in for the host's steel-connections settings assembly (ASSettings): the settings
// handler that the add-in finds among the host's loaded assemblies and asks by reflection for a
// setting under a registry path (RevitLinkUtils.GetASSettingsValue). The one path asked for is the
// machine environment, whose variables every process inherits: they are read from this process's
// environment. No other path holds a value here.
using System;

namespace ASSettings
{
  public class ASSettingsHandler
  {
    private const string MachineEnvironment = @"HKEY_LOCAL_MACHINE\Environment";

    public static ASSettingsHandler Instance { get; } = new ASSettingsHandler();

    /// <summary>The value of the setting under the path; the default when it has none.</summary>
    public object GetValue(string path, string name, object defaultValue)
    {
      string value = string.Equals(path, MachineEnvironment, StringComparison.OrdinalIgnoreCase) ? Environment.GetEnvironmentVariable(name) : null;
      return value ?? defaultValue;
    }
  }
}
