/*
 * Tests that start the built mail web service as a separate host process and call it over HTTP
 * with a WCF channel, then read what the local SMTP server delivered. EmailHostProcess copies the
 * host and its config into a fresh temporary folder, rewrites the ports, and waits for the first
 * line the host prints before any call is made. One host is shared by every test of the class.
 * Each test gives its message a unique subject so Mail.Delivered can pick it out of the shared
 * delivery folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Email;
using MimeKit;
using Xunit;

namespace Tests
{
    /// <summary>Runs the host program from a folder of its own, so its temporary files can be seen.</summary>
    public sealed class EmailHostProcess : IDisposable
    {
        /// <summary>
        /// A new folder per host, so two hosts never share files and the test can look inside it
        /// for the service's temporary folder.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "EmailHost" + Guid.NewGuid().ToString("N"));
        readonly Process _process;

        public EmailHostProcess() : this("587", "8733") { }

        internal EmailHostProcess(string smtpPort, string httpPort)
        {
            Directory.CreateDirectory(Folder);
            foreach (string file in new[] { "EmailHost.exe", "Email.dll" })
                File.Copy(Mail.Built(file), Path.Combine(Folder, file));
            string config = Path.Combine(Folder, "EmailHost.exe.config");
            File.Copy(Mail.Built("EmailHost.exe.config"), config);
            // Rewrites the SMTP port attribute and the HTTP base-address port in the copied
            // config. For example, ("2", "8734") points SMTP at port 2, where nothing listens, and
            // HTTP at 8734, which keeps clear of the shared host on 8733.
            File.WriteAllText(config, File.ReadAllText(config).Replace("\"587\"", "\"" + smtpPort + "\"").Replace(":8733/", ":" + httpPort + "/"));
            Address = "http://localhost:" + httpPort + "/Email/Message";
            _process = Process.Start(new ProcessStartInfo("mono", "EmailHost.exe")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Folder,
            });
            // Blocks on the host's first output line, so no call is made before the service is
            // listening at the expected address.
            Assert.StartsWith("Listening on " + Address, _process.StandardOutput.ReadLine());
        }

        public string Address { get; private set; }

        public IMessage Client()
        {
            // Each call builds a new channel factory with a basic HTTP binding, so every test
            // works on its own proxy.
            return new ChannelFactory<IMessage>(new BasicHttpBinding(), new EndpointAddress(Address)).CreateChannel();
        }

        public void Dispose()
        {
            // Standard input is closed first, then the host gets five seconds to exit before it is
            // killed. The folder is deleted only after that, once the process is no longer running
            // from it.
            _process.StandardInput.Close();
            if (!_process.WaitForExit(5000))
                _process.Kill();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// IClassFixture creates a single EmailHostProcess for the whole class and disposes it after
    /// the last test.
    /// </summary>
    public class EmailServiceTests : IClassFixture<EmailHostProcess>
    {
        readonly EmailHostProcess _host;

        public EmailServiceTests(EmailHostProcess host)
        {
            _host = host;
        }

        /// <summary>
        /// Joins the addresses with commas, the same form the service takes for its CC argument, so
        /// the strings compare directly.
        /// </summary>
        static string Addresses(InternetAddressList list)
        {
            return string.Join(",", list.Mailboxes.Select(m => m.Address));
        }

        [Fact]
        public void SendEmailSendsHtml()
        {
            string subject = Mail.Unique("service");

            // The service reports the outcome as a returned string rather than by throwing.
            Assert.Equal("Email sent successfully.", _host.Client().SendEmail("to@example.com", "cc1@example.com,cc2@example.com", subject, "<i>hi</i>", true));

            MimeMessage message = Mail.Delivered(subject);
            // The sender comes from the service side; no sender is passed in the arguments.
            Assert.Equal("service@example.com", Addresses(message.From));
            Assert.Equal("to@example.com", Addresses(message.To));
            Assert.Equal("cc1@example.com,cc2@example.com", Addresses(message.Cc));
            Assert.Equal("<i>hi</i>", message.HtmlBody.Trim());
        }

        [Fact]
        public void SendEmailWithMultipleCCSendsPlainText()
        {
            string subject = Mail.Unique("service");

            Assert.Equal("Email sent successfully.", _host.Client().SendEmailWithMultipleCC("to@example.com", "cc1@example.com,cc2@example.com", subject, "plain", false));

            MimeMessage message = Mail.Delivered(subject);
            Assert.Equal("cc1@example.com,cc2@example.com", Addresses(message.Cc));
            Assert.Null(message.HtmlBody);
            Assert.Equal("plain", message.TextBody.Trim());
        }

        [Fact]
        public void AttachedFilesArriveUnderTheirNames()
        {
            string subject = Mail.Unique("service");
            var files = new[]
            {
                new SerializableFileAttachment("report.csv", new byte[] { 1, 2, 3 }),
                new SerializableFileAttachment("notes.txt", System.Text.Encoding.ASCII.GetBytes("notes")),
            };

            Assert.Equal("Email sent successfully.", _host.Client().SendEmailWithMultipleCCWithAttachedFile("to@example.com", "cc1@example.com", subject, "body", false, files));

            MimePart[] parts = Mail.Delivered(subject).Attachments.OfType<MimePart>().ToArray();
            // Attachments must keep both their order and their file names. Their bytes are then
            // decoded from the transfer encoding and compared one by one.
            Assert.Equal(new[] { "report.csv", "notes.txt" }, parts.Select(p => p.FileName));
            for (int i = 0; i < files.Length; i++)
            {
                var content = new MemoryStream();
                parts[i].Content.DecodeTo(content);
                Assert.Equal(files[i].Content, content.ToArray());
            }
            // Single() requires exactly one folder whose name contains "temp". The check after it
            // requires that folder to be empty once the send is done.
            string temp = Directory.GetDirectories(_host.Folder, "*temp*").Single();
            Assert.Empty(Directory.GetFiles(temp));

            // A temporary folder where no file can be made, as on a full disk, fails the send.
            Directory.Delete(temp);
            // Replaces the folder with a symbolic link to a /proc directory. Because the link is a
            // file, the finally block removes it with File.Delete.
            Process.Start("ln", "-s /proc/self/fdinfo \"" + temp + "\\\"").WaitForExit();
            try
            {
                subject = Mail.Unique("service");
                Assert.StartsWith("Error: ", _host.Client().SendEmailWithMultipleCCWithAttachedFile("to@example.com", "", subject, "body", false, files));
                // Only a two-second wait, because no message is expected to arrive.
                Assert.Null(Mail.Delivered(subject, 2));
            }
            finally
            {
                File.Delete(temp);
            }
        }

        [Fact]
        public void ErrorAndEmptyBranches()
        {
            string subject = Mail.Unique("service");
            IMessage client = _host.Client();

            // An empty CC string and a null CC with null attachments must both still send.
            Assert.Equal("Email sent successfully.", client.SendEmail("to@example.com", "", subject, "no cc", false));
            Assert.Empty(Mail.Delivered(subject).Cc);
            subject = Mail.Unique("service");
            Assert.Equal("Email sent successfully.", client.SendEmailWithMultipleCCWithAttachedFile("to@example.com", null, subject, "none", false, null));
            Assert.Empty(Mail.Delivered(subject).Attachments);

            // A second host whose SMTP port has no listener. Both methods must return a string
            // starting with "Error: " instead of faulting the call.
            using (var unreachable = new EmailHostProcess("2", "8734"))
            {
                Assert.StartsWith("Error: ", unreachable.Client().SendEmail("to@example.com", "", subject, "body", false));
                Assert.StartsWith("Error: ", unreachable.Client().SendEmailWithMultipleCCWithAttachedFile("to@example.com", "", subject, "body", false, null));
            }
        }
    }
}
