/*
 * Runs the built program in a child process through Sandbox.Run and checks its exit code, console
 * text and saved report. Each test gets a fresh Sandbox whose folders stand in for the registry,
 * LocalApplicationData and the working folder, and Dispose deletes it. The exit codes seen here
 * are 0 when classic Outlook is found, 1 when it is missing or running, and 2 when the address or
 * an argument value is missing.
 */
using System.Diagnostics;
using System.Text.Json;

namespace BradeRio.Tests;

public sealed class JobTests : IDisposable
{
    private readonly Sandbox sandbox = new();

    public void Dispose() => sandbox.Dispose();

    [Fact]
    public void ClassicOutlookIsFoundAndTheManualSettingsArePrinted()
    {
        var outlook = sandbox.AddOutlook("Office16");
        // The App Paths default value names the fake executable, which is how the child process
        // finds classic Outlook.
        sandbox.AddAppPath("LocalMachine", Sandbox.AppPaths, outlook);

        // The empty input closes standard input at once, and --email supplies the address, so no
        // prompt is answered.
        var (code, output) = sandbox.Run(string.Empty, "--email", "ali@example.com");

        Assert.Equal(0, code);
        Assert.Contains("Edition         : Classic", output);
        Assert.Contains($"ClassicPath     : {outlook}", output);
        Assert.Contains("OfficeBitness   : x64", output);
        Assert.Contains("Classic Outlook bulundu.", output);
        Assert.Contains("IMAP Server : mail.mailhost.example", output);
    }

    [Fact]
    public void WithoutClassicOutlookTheEditionIsNotFoundOrNewOnlyAndTheExitCodeIsOne()
    {
        // With no registry entry and an empty data folder, nothing is found.
        var (code, output) = sandbox.Run(string.Empty, "--email", "ali@example.com");

        Assert.Equal(1, code);
        Assert.Contains("Edition         : NotFound", output);

        // A package folder under WindowsApps in the data home, which the child receives as
        // XDG_DATA_HOME, turns NotFound into NewOnly.
        Directory.CreateDirectory(Path.Combine(sandbox.DataHome, "Microsoft", "WindowsApps", "Microsoft.OutlookForWindows_1.0.0.0_x64__8wekyb3d8bbwe"));
        (code, output) = sandbox.Run(string.Empty, "--email", "ali@example.com");

        Assert.Equal(1, code);
        Assert.Contains("Edition         : NewOnly", output);
        Assert.Contains("Classic Outlook bulunamadi.", output);
        // The manual IMAP and SMTP settings are printed even though the exit code is 1.
        Assert.Contains("IMAP Server : mail.mailhost.example", output);
        Assert.Contains("IMAP Port   : 993", output);
        Assert.Contains("SMTP Server : mail.mailhost.example", output);
        Assert.Contains("SMTP Port   : 465", output);
    }

    [Fact]
    public void RunningOutlookEndsWithExitCodeOne()
    {
        sandbox.AddAppPath("LocalMachine", Sandbox.AppPaths, sandbox.AddOutlook("Office16"));
        // A copy of /bin/sleep named OUTLOOK runs for 60 seconds, so the process list holds an
        // OUTLOOK process while the program checks it.
        var fakeOutlook = Path.Combine(sandbox.Root, "OUTLOOK");
        File.Copy("/bin/sleep", fakeOutlook);
        using var outlookProcess = Process.Start(fakeOutlook, "60");

        try
        {
            var (code, output) = sandbox.Run(string.Empty, "--email", "ali@example.com");

            Assert.Equal(1, code);
            Assert.Contains("OutlookRunning  : True", output);
            Assert.Contains("Classic Outlook acik. Lutfen Outlook'u kapatip uygulamayi tekrar calistirin.", output);
        }
        finally
        {
            // Killing in finally keeps the sleeper from outliving a failed assertion.
            outlookProcess.Kill();
            outlookProcess.WaitForExit();
        }
    }

    [Fact]
    public void ReportIsSavedAsJsonInANewFolderWithTheAddressAsDisplayName()
    {
        var outlook = sandbox.AddOutlook("Office16");
        sandbox.AddAppPath("LocalMachine", Sandbox.AppPaths, outlook);

        // The relative report path resolves against Work, and the out folder does not exist
        // beforehand.
        var (code, output) = sandbox.Run(string.Empty, "--email", "ali@example.com", "--report", "out/report.json");

        var reportPath = Path.Combine(sandbox.Work, "out", "report.json");
        Assert.Equal(0, code);
        Assert.Contains($"Rapor kaydedildi: {reportPath}", output);
        using var report = JsonDocument.Parse(File.ReadAllText(reportPath));
        var root = report.RootElement;
        // Edition is written as its number.
        Assert.Equal((int)OutlookEdition.Classic, root.GetProperty("Edition").GetInt32());
        Assert.Equal(outlook, root.GetProperty("ClassicPath").GetString());
        Assert.Equal("ali@example.com", root.GetProperty("EmailAddress").GetString());
        // No name is given, so the display name repeats the address.
        Assert.Equal("ali@example.com", root.GetProperty("DisplayName").GetString());
        Assert.Equal(993, root.GetProperty("ImapPort").GetInt32());
        Assert.Equal(465, root.GetProperty("SmtpPort").GetInt32());
    }

    [Fact]
    public void WithoutArgumentsTheAddressIsAskedForAndEnterIsAwaited()
    {
        // The first line answers the address prompt and the blank line answers the final Enter
        // wait; with no Outlook installed, the code is 1.
        var (code, output) = sandbox.Run("ali@example.com\n\n");

        Assert.Equal(1, code);
        Assert.StartsWith("Tam e-posta adresi: ", output);
        Assert.Contains("EmailAddress    : ali@example.com", output);
        Assert.EndsWith("Pencereyi kapatmak icin Enter tusuna basin...", output);

        (code, output) = sandbox.Run("\n\n");

        // An empty address ends with code 2, but the Enter wait still comes last.
        Assert.Equal(2, code);
        Assert.Contains("Tam e-posta adresi gerekli.", output);
        Assert.EndsWith("Pencereyi kapatmak icin Enter tusuna basin...", output);
    }

    [Fact]
    public void AFlagGivenLastWithoutValueEndsWithExitCodeTwo()
    {
        var (code, output) = sandbox.Run(string.Empty, "--email", "a@b.c", "--report");

        Assert.Equal(2, code);
        Assert.Contains("BradeRio hata ile sonlandi.", output);
        Assert.Contains("Eksik arguman degeri: --report", output);
    }
}
