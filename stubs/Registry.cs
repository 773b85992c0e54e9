// Stand-in for the Windows registry, compiled only off Windows, with just what
// OutlookDetectionService calls. Keys are folders under the folder named by REGISTRY_ROOT, one
// folder per hive; a value is a file in its key's folder, the default value being the file "@".
// With REGISTRY_ROOT unset the registry holds no keys.
namespace Microsoft.Win32;

internal enum RegistryHive
{
    LocalMachine,
    CurrentUser,
}

internal enum RegistryView
{
    Default,
}

internal sealed class RegistryKey : IDisposable
{
    private readonly string? path;

    private RegistryKey(string? path)
    {
        this.path = path;
    }

    public static RegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view)
    {
        var root = Environment.GetEnvironmentVariable("REGISTRY_ROOT");
        return new RegistryKey(string.IsNullOrEmpty(root) ? null : Path.Combine(root, hKey.ToString()));
    }

    public RegistryKey? OpenSubKey(string name)
    {
        if (path is null)
        {
            return null;
        }

        var keyPath = Path.Combine(name.Split('\\', StringSplitOptions.RemoveEmptyEntries).Prepend(path).ToArray());
        return Directory.Exists(keyPath) ? new RegistryKey(keyPath) : null;
    }

    public object? GetValue(string? name)
    {
        if (path is null)
        {
            return null;
        }

        var valuePath = Path.Combine(path, string.IsNullOrEmpty(name) ? "@" : name);
        return File.Exists(valuePath) ? File.ReadAllText(valuePath).TrimEnd('\r', '\n') : null;
    }

    public void Dispose()
    {
    }
}
