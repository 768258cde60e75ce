/*
 * Helpers shared by the tests. Built finds programs beside the test assembly, Unique makes
 * subjects distinct, Delivered polls the SMTP server's delivery folder for a subject, and Run
 * starts a program under mono and returns everything it printed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MimeKit;

namespace Tests
{
    /// <summary>Runs the built programs as a user does and reads what the local SMTP server delivered.</summary>
    public static class Mail
    {
        /// <summary>
        /// The MAIL_DIR environment variable overrides the default delivery root; messages are read
        /// from its smtp/new subfolder.
        /// </summary>
        public static readonly string Dir = Environment.GetEnvironmentVariable("MAIL_DIR") ?? "/var/tmp/backend-mail";

        /// <summary>A built program or library beside the tests.</summary>
        public static string Built(string file)
        {
            return Path.Combine(Path.GetDirectoryName(new Uri(typeof(Mail).Assembly.CodeBase).LocalPath), file);
        }

        public static string Unique(string text)
        {
            // Appends the first eight hex characters of a new GUID, for example "report 1a2b3c4d".
            return text + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>The delivered message with this subject, waiting for it up to ten seconds; null when none came.</summary>
        public static MimeMessage Delivered(string subject, int seconds = 10)
        {
            // Polls every 100 ms, so seconds = 10 gives 100 rounds. Each round loads every file
            // again until a subject matches exactly.
            for (int i = 0; i < seconds * 10; i++)
            {
                foreach (string file in Directory.GetFiles(Path.Combine(Dir, "smtp", "new")))
                {
                    MimeMessage message = MimeMessage.Load(file);
                    if (message.Subject == subject)
                        return message;
                }
                Thread.Sleep(100);
            }
            return null;
        }

        public static string Run(string exe, string input, params string[] args)
        {
            // Each argument is wrapped in double quotes so that spaces in subjects survive; quotes
            // inside an argument are not escaped.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = Path.GetDirectoryName(exe),
            };
            using (Process process = Process.Start(info))
            {
                // Null input is written as nothing. Closing the stream gives the program end of
                // input instead of leaving it waiting.
                process.StandardInput.Write(input ?? "");
                process.StandardInput.Close();
                // Standard error is read in the background while standard output is read to the
                // end, so neither pipe can fill and stall the child. The output text comes first,
                // then the error text.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + error.Result;
            }
        }
    }
}
