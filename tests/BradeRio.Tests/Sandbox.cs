using System.Diagnostics;

// The tests share environment variables, the working folder and the machine's process list.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BradeRio.Tests;

/// <summary>
/// A temporary folder holding the registry stand-in's root, LocalApplicationData and the working
/// folder of one test.
/// </summary>
internal sealed class Sandbox : IDisposable
{
    public const string AppPaths = "SOFTWARE/Microsoft/Windows/CurrentVersion/App Paths/OUTLOOK.EXE";
    public const string Wow6432AppPaths = "SOFTWARE/WOW6432Node/Microsoft/Windows/CurrentVersion/App Paths/OUTLOOK.EXE";

    public Sandbox()
    {
        Root = Directory.CreateTempSubdirectory("braderio-").FullName;
        Work = Directory.CreateDirectory(Path.Combine(Root, "work")).FullName;
    }

    public string Root { get; }

    public string Registry => Path.Combine(Root, "registry");

    public string DataHome => Path.Combine(Root, "data");

    public string Work { get; }

    /// <summary>Creates an empty OUTLOOK.EXE in a folder below Root and returns its full path.</summary>
    public string AddOutlook(string folder)
    {
        var path = Path.Combine(Directory.CreateDirectory(Path.Combine(Root, folder)).FullName, "OUTLOOK.EXE");
        File.WriteAllText(path, string.Empty);
        return path;
    }

    /// <summary>Writes the default value of an App Paths key as the registry stand-in keeps it.</summary>
    public void AddAppPath(string hive, string key, string target)
    {
        var keyFolder = Directory.CreateDirectory(Path.Combine(Registry, hive, key)).FullName;
        File.WriteAllText(Path.Combine(keyFolder, "@"), target + "\n");
    }

    /// <summary>Starts the built program as users do and returns its exit code and output.</summary>
    public (int Code, string Output) Run(string input, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Work,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "BradeRio.dll"));
        foreach (var arg in args)
        {
            start.ArgumentList.Add(arg);
        }

        start.Environment["REGISTRY_ROOT"] = Registry;
        start.Environment["XDG_DATA_HOME"] = DataHome;

        using var process = Process.Start(start)!;
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    /// <summary>Calls OutlookDetectionService.Detect in this process with the sandbox's registry and working folder.</summary>
    public OutlookEnvironmentReport Detect()
    {
        var previousFolder = Environment.CurrentDirectory;
        Environment.SetEnvironmentVariable("REGISTRY_ROOT", Registry);
        Environment.CurrentDirectory = Work;
        try
        {
            return new OutlookDetectionService().Detect("ali@example.com", "Ali Veli");
        }
        finally
        {
            Environment.CurrentDirectory = previousFolder;
            Environment.SetEnvironmentVariable("REGISTRY_ROOT", null);
        }
    }

    public void Dispose() => Directory.Delete(Root, recursive: true);
}
