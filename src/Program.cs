/*
 * Console entry point that takes an email address and display name, runs environment detection,
 * prints the report and optionally saves it as JSON. It ends with an exit code chosen by what was
 * found. Code 1 means no classic edition was found or it is running, 0 means classic was found
 * closed, and 2 means any exception, including a blank prompted address. When started with no
 * arguments, it waits for Enter before each exit so a double-clicked console window stays open.
 */
using System.Text.Json;

namespace BradeRio;

internal static class Program
{
    private static int Main(string[] args)
    {
        // Decided by the raw argument count, not by what parsing yields. Any argument at all turns
        // off the closing pause, even one that leaves the address unset and so still triggers the
        // prompt.
        var interactiveMode = args.Length == 0;

        try
        {
            var options = CliOptions.Parse(args);

            var emailAddress = RequireValue(options.EmailAddress, "Tam e-posta adresi");
            var displayName = string.IsNullOrWhiteSpace(options.DisplayName)
                ? emailAddress
                : options.DisplayName.Trim();

            var service = new OutlookDetectionService();
            var report = service.Detect(emailAddress, displayName);

            PrintHeader();
            PrintReport(report);

            // The report file is written before the edition checks, so it is saved on every path
            // that reaches here, including the exits with code 1.
            if (!string.IsNullOrWhiteSpace(options.ReportPath))
            {
                WriteReport(report, options.ReportPath);
            }

            // Checked before the running test, so a non-classic machine gets the manual settings
            // and code 1 even if an OUTLOOK process is running.
            if (report.Edition != OutlookEdition.Classic)
            {
                PrintFallback(report, "Classic Outlook bulunamadi. Tam otomatik profil kurulumu bu cihazda devam ettirilemez.");
                return ExitWithPause(1, interactiveMode);
            }

            if (report.OutlookRunning)
            {
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine("Classic Outlook acik. Lutfen Outlook'u kapatip uygulamayi tekrar calistirin.");
                Console.ResetColor();
                return ExitWithPause(1, interactiveMode);
            }

            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("Classic Outlook bulundu.");
            Console.ResetColor();
            Console.WriteLine();
            Console.WriteLine("Bu ilk EXE surumu ortam tespiti ve bootstrap icindir.");
            Console.WriteLine("Henuz Outlook profiline otomatik yazma yapmaz.");
            Console.WriteLine("Sonraki Windows gelistirme fazinda Classic Outlook profil yazma katmani eklenecek.");

            PrintFallback(report, "Profil yazma katmani henuz entegre edilmedi.");
            return ExitWithPause(0, interactiveMode);
        }
        catch (Exception ex)
        {
            // Any failure from parsing, prompting, detection or writing the report ends here with
            // code 2, and only the exception message is shown.
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine("BradeRio hata ile sonlandi.");
            Console.WriteLine(ex.Message);
            Console.ResetColor();

            return ExitWithPause(2, interactiveMode);
        }
    }

    private static void PrintHeader()
    {
        // The encoding is switched only here, after any prompt from RequireValue has already been
        // written.
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        Console.WriteLine("BradeRio");
        Console.WriteLine("====================");
        Console.WriteLine();
    }

    private static void PrintReport(OutlookEnvironmentReport report)
    {
        Console.WriteLine($"Edition         : {report.Edition}");
        Console.WriteLine($"ClassicInstalled: {report.ClassicInstalled}");
        Console.WriteLine($"NewInstalled    : {report.NewOutlookInstalled}");
        Console.WriteLine($"ClassicPath     : {report.ClassicPath ?? "-"}");
        Console.WriteLine($"ClassicVersion  : {report.ClassicVersion ?? "-"}");
        Console.WriteLine($"OfficeBitness   : {report.OfficeBitness ?? "-"}");
        Console.WriteLine($"OutlookRunning  : {report.OutlookRunning}");
        Console.WriteLine($"EmailAddress    : {report.EmailAddress}");
        Console.WriteLine($"DisplayName     : {report.DisplayName}");
        Console.WriteLine();
    }

    /// <summary>
    /// The server names and ports come from the report, so they match the detection service's
    /// constants. The username and password lines are fixed guidance text, not values.
    /// </summary>
    private static void PrintFallback(OutlookEnvironmentReport report, string reason)
    {
        Console.ForegroundColor = ConsoleColor.Yellow;
        Console.WriteLine(reason);
        Console.ResetColor();
        Console.WriteLine();
        Console.WriteLine("Manuel mail ayarlari:");
        Console.WriteLine($"IMAP Server : {report.ImapServer}");
        Console.WriteLine($"IMAP Port   : {report.ImapPort}");
        Console.WriteLine("Security    : SSL/TLS");
        Console.WriteLine();
        Console.WriteLine($"SMTP Server : {report.SmtpServer}");
        Console.WriteLine($"SMTP Port   : {report.SmtpPort}");
        Console.WriteLine("Security    : SSL/TLS");
        Console.WriteLine();
        Console.WriteLine("Username    : Tam e-posta adresi");
        Console.WriteLine("Password    : Kullanicinin sifresi");
        Console.WriteLine();
        Console.WriteLine("Bu bilgilerle su an manuel kurulum yapabilirsiniz.");
    }

    private static void WriteReport(OutlookEnvironmentReport report, string reportPath)
    {
        // A relative path resolves against the current working directory. The parent folder is
        // created if missing, and an existing file is overwritten.
        var fullPath = Path.GetFullPath(reportPath);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);

        // Serializes every report property with indentation. Edition is written as its numeric
        // value because no enum converter is configured.
        var json = JsonSerializer.Serialize(report, new JsonSerializerOptions
        {
            WriteIndented = true,
        });

        File.WriteAllText(fullPath, json);
        Console.WriteLine($"Rapor kaydedildi: {fullPath}");
        Console.WriteLine();
    }

    /// <summary>
    /// Returns the trimmed argument when it is present; otherwise it prompts once. A blank line or
    /// end of input, where ReadLine gives null, throws, and Main turns that into exit code 2.
    /// </summary>
    private static string RequireValue(string currentValue, string prompt)
    {
        if (!string.IsNullOrWhiteSpace(currentValue))
        {
            return currentValue.Trim();
        }

        Console.Write($"{prompt}: ");
        var value = Console.ReadLine()?.Trim();

        if (string.IsNullOrWhiteSpace(value))
        {
            throw new InvalidOperationException($"{prompt} gerekli.");
        }

        return value;
    }

    /// <summary>
    /// Returns the code unchanged; in interactive mode it first blocks until a line is read from
    /// the console.
    /// </summary>
    private static int ExitWithPause(int code, bool interactiveMode)
    {
        if (interactiveMode)
        {
            Console.WriteLine();
            Console.Write("Pencereyi kapatmak icin Enter tusuna basin...");
            Console.ReadLine();
        }

        return code;
    }
}
