/*
 * Probes the machine for installed editions of the mail client and packs the result into one
 * report, together with the caller's address, name and fixed IMAP/SMTP settings. Detect first
 * looks for a classic executable path in registry App Paths keys or in fixed Office16 folders. It
 * then checks the per-user WindowsApps folder for the new edition and ranks classic above new-only
 * above not found. Version and bitness are read only when the classic executable exists, and no
 * state is kept between calls.
 */
using System.Diagnostics;
using Microsoft.Win32;

namespace BradeRio;

internal sealed class OutlookDetectionService
{
    /// <summary>
    /// Fixed server settings copied into every report; they do not depend on anything detection
    /// finds.
    /// </summary>
    private const string DefaultImapServer = "mail.mailhost.example";
    private const int DefaultImapPort = 993;
    private const string DefaultSmtpServer = "mail.mailhost.example";
    private const int DefaultSmtpPort = 465;

    public OutlookEnvironmentReport Detect(string emailAddress, string displayName)
    {
        var classicPath = FindClassicOutlookPath();
        // A null or blank path from FindClassicOutlookPath makes this false without touching the
        // file system.
        var classicInstalled = !string.IsNullOrWhiteSpace(classicPath) && File.Exists(classicPath);
        var newInstalled = IsNewOutlookInstalled();

        // Classic takes precedence, so a machine with both editions installed reports Classic, and
        // the new edition only decides between NewOnly and NotFound.
        var edition = classicInstalled
            ? OutlookEdition.Classic
            : newInstalled
                ? OutlookEdition.NewOnly
                : OutlookEdition.NotFound;

        // Any process named OUTLOOK sets the flag, whichever install it was started from.
        var outlookRunning = Process.GetProcessesByName("OUTLOOK").Any();

        string? classicVersion = null;
        string? officeBitness = null;

        if (classicInstalled)
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(classicPath!);
            classicVersion = versionInfo.ProductVersion;
            // Bitness is inferred only from the folder name. A path under Program Files (x86)
            // gives x86, and any other path, including a registry path somewhere else, gives x64.
            officeBitness = classicPath!.Contains("Program Files (x86)", StringComparison.OrdinalIgnoreCase)
                ? "x86"
                : "x64";
        }

        return new OutlookEnvironmentReport(
            Edition: edition,
            ClassicInstalled: classicInstalled,
            NewOutlookInstalled: newInstalled,
            ClassicPath: classicPath,
            ClassicVersion: classicVersion,
            OfficeBitness: officeBitness,
            OutlookRunning: outlookRunning,
            EmailAddress: emailAddress,
            DisplayName: displayName,
            ImapServer: DefaultImapServer,
            ImapPort: DefaultImapPort,
            SmtpServer: DefaultSmtpServer,
            SmtpPort: DefaultSmtpPort);
    }

    /// <summary>
    /// Counts any subfolder of the user's WindowsApps folder whose name starts with the package
    /// prefix as an installation. Any exception while resolving or listing the folder, such as
    /// denied access, is reported as not installed.
    /// </summary>
    private static bool IsNewOutlookInstalled()
    {
        try
        {
            var windowsAppsPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Microsoft",
                "WindowsApps");

            if (!Directory.Exists(windowsAppsPath))
            {
                return false;
            }

            return Directory.EnumerateDirectories(windowsAppsPath, "Microsoft.OutlookForWindows*").Any();
        }
        catch
        {
            return false;
        }
    }

    private static string? FindClassicOutlookPath()
    {
        string[] registrySubKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE",
        };

        // The machine hive is searched before the user hive, and within each the native App Paths
        // key before the WOW6432Node one. The first default value that names an existing file
        // wins.
        foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
        {
            foreach (var subKey in registrySubKeys)
            {
                // The base key is reopened for each subkey and disposed at the end of that
                // iteration.
                using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
                using var appPathKey = baseKey.OpenSubKey(subKey);

                // The key's unnamed default value holds the executable path. A missing key or
                // value yields null, and the loop moves on.
                var raw = appPathKey?.GetValue(string.Empty)?.ToString();
                if (!string.IsNullOrWhiteSpace(raw) && File.Exists(raw))
                {
                    return raw;
                }
            }
        }

        // Fallback when no registry entry names an existing file: four fixed locations, with
        // 64-bit Program Files before x86 and the root layout before the plain one. Returns null
        // if none exists.
        return new[]
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Microsoft Office", "root", "Office16", "OUTLOOK.EXE"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Microsoft Office", "root", "Office16", "OUTLOOK.EXE"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Microsoft Office", "Office16", "OUTLOOK.EXE"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Microsoft Office", "Office16", "OUTLOOK.EXE"),
        }.FirstOrDefault(File.Exists);
    }
}

internal enum OutlookEdition
{
    NotFound,
    NewOnly,
    Classic,
}
