/*
 * Turns command-line arguments into an options record holding an optional email address, display
 * name and report path, and declares an immutable record for Outlook edition, installation,
 * process and mail-server details.
 */
namespace BradeRio
{
    internal sealed record CliOptions(string? EmailAddress, string? DisplayName, string? ReportPath)
    {
        public static CliOptions Parse(string[] args)
        {
            string? email = null;
            string? displayName = null;
            string? report = null;

            // Unrecognised arguments are skipped, and a repeated flag keeps its last value.
            for (var index = 0; index < args.Length; index++)
            {
                switch (args[index])
                {
                    case "--email":
                        email = ReadValue(args, ref index);
                        break;
                    case "--name":
                        displayName = ReadValue(args, ref index);
                        break;
                    case "--report":
                        report = ReadValue(args, ref index);
                        break;
                }
            }

            return new CliOptions(email, displayName, report);
        }

        /// <summary>
        /// Moves the index onto the value so the loop skips it, and takes that value unchecked, so
        /// "--email --name" sets the email to "--name"; a flag in last position throws.
        /// </summary>
        private static string ReadValue(string[] args, ref int index)
        {
            if (index + 1 >= args.Length)
            {
                throw new InvalidOperationException("Eksik arguman degeri: " + args[index]);
            }

            index++;
            return args[index];
        }
    }

    /// <summary>
    /// Ports are plain ints, so an unset port is zero.
    /// </summary>
    internal sealed record OutlookEnvironmentReport(
        OutlookEdition Edition,
        bool ClassicInstalled,
        bool NewOutlookInstalled,
        string? ClassicPath,
        string? ClassicVersion,
        string? OfficeBitness,
        bool OutlookRunning,
        string? EmailAddress,
        string? DisplayName,
        string? ImapServer,
        int ImapPort,
        string? SmtpServer,
        int SmtpPort);
}
