/*
 * Calls OutlookDetectionService.Detect in this process through Sandbox.Detect to check which
 * classic Outlook path wins: entries naming missing files are passed over, LocalMachine beats
 * CurrentUser, and Office16 folders are tried when no entry resolves. It also checks the bitness
 * and CliOptions.Parse.
 */
namespace BradeRio.Tests;

public sealed class RuleTests : IDisposable
{
    private readonly Sandbox sandbox = new();

    public void Dispose() => sandbox.Dispose();

    [Fact]
    public void AnEntryNamingADeletedFileIsSkippedForTheNextPlace()
    {
        // This target's folder is never created.
        sandbox.AddAppPath("LocalMachine", Sandbox.AppPaths, Path.Combine(sandbox.Root, "deleted", "OUTLOOK.EXE"));
        var outlook = sandbox.AddOutlook("Office16");
        sandbox.AddAppPath("LocalMachine", Sandbox.Wow6432AppPaths, outlook);

        Assert.Equal(outlook, sandbox.Detect().ClassicPath);
    }

    [Fact]
    public void LocalMachineIsReadBeforeCurrentUser()
    {
        // The user entry sits in the plain App Paths key and the machine entry in WOW6432Node, so
        // the hive, not the key, makes the machine entry win.
        sandbox.AddAppPath("CurrentUser", Sandbox.AppPaths, sandbox.AddOutlook("user"));
        var machineOutlook = sandbox.AddOutlook("machine");
        sandbox.AddAppPath("LocalMachine", Sandbox.Wow6432AppPaths, machineOutlook);

        Assert.Equal(machineOutlook, sandbox.Detect().ClassicPath);
    }

    [Fact]
    public void Office16FoldersAreTriedWhenNoEntryResolves()
    {
        // ProgramFiles is an empty string on Linux, so these places are relative to the working folder.
        sandbox.AddAppPath("CurrentUser", Sandbox.AppPaths, Path.Combine(sandbox.Root, "deleted", "OUTLOOK.EXE"));
        // Created under Work, so it matches the relative Microsoft Office/Office16 place.
        sandbox.AddOutlook(Path.Combine("work", "Microsoft Office", "Office16"));

        var report = sandbox.Detect();

        Assert.Equal(OutlookEdition.Classic, report.Edition);
        Assert.Equal(Path.Combine("Microsoft Office", "Office16", "OUTLOOK.EXE"), report.ClassicPath);
    }

    [Fact]
    public void OfficeBitnessIsX86UnderProgramFilesX86()
    {
        sandbox.AddAppPath("LocalMachine", Sandbox.AppPaths, sandbox.AddOutlook(Path.Combine("Program Files (x86)", "Microsoft Office")));

        Assert.Equal("x86", sandbox.Detect().OfficeBitness);
    }

    [Fact]
    public void ARepeatedFlagKeepsItsLastValueAndAValueIsNeverReadAsAFlag()
    {
        var options = CliOptions.Parse(["--email", "a@b.c", "--verbose", "--email", "d@e.f", "--name", "--report"]);

        Assert.Equal(new CliOptions("d@e.f", "--report", null), options);
    }
}
