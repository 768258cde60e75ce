/*
 * Tests that run SendEmail.exe as a command-line program and check its printed output and the
 * message the SMTP server received. The /s command takes the sender, password, recipient, subject,
 * HTML body and an attachment path in that order.
 */
using System.IO;
using System.Linq;
using MimeKit;
using Xunit;

namespace Tests
{
    public class SendEmailTests
    {
        /// <summary>
        /// Resolved once, from the folder of the test assembly.
        /// </summary>
        static readonly string Exe = Mail.Built("SendEmail.exe");

        [Fact]
        public void SendsAnHtmlMailWithItsAttachment()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "tank report");
            string subject = Mail.Unique("report");

            // Passing null input gives the program an empty, closed standard input.
            string output = Mail.Run(Exe, null, "/s", "me@example.com", "pw", "you@example.com", subject, "<b>body</b>", file);

            Assert.Contains("Email Successfully Sent From: me@example.com To you@example.com", output);
            MimeMessage message = Mail.Delivered(subject);
            Assert.Equal("me@example.com", message.From.Mailboxes.Single().Address);
            Assert.Equal("you@example.com", message.To.Mailboxes.Single().Address);
            Assert.Equal("<b>body</b>", message.HtmlBody.Trim());
            MimePart attachment = message.Attachments.OfType<MimePart>().Single();
            Assert.Equal(Path.GetFileName(file), attachment.FileName);
            var content = new MemoryStream();
            attachment.Content.DecodeTo(content);
            Assert.Equal("tank report", System.Text.Encoding.ASCII.GetString(content.ToArray()));
        }

        [Fact]
        public void APointSendsNoAttachment()
        {
            string subject = Mail.Unique("no file");

            // "." as the attachment path sends the message without any attachment.
            Mail.Run(Exe, null, "/s", "me@example.com", "pw", "you@example.com", subject, "text", ".");

            Assert.Empty(Mail.Delivered(subject).Attachments);
        }

        [Fact]
        public void ArgumentBranches()
        {
            // /h prints the usage line. Running without arguments, or with a command missing its
            // slash, prints a hint instead.
            Assert.Contains("/s [emailfrom] [password]", Mail.Run(Exe, null, "/h"));
            Assert.Contains("type /h to show all commands", Mail.Run(Exe, null));
            Assert.Contains("type with [/] to use the commands", Mail.Run(Exe, null, "s"));
            // /s with too few arguments reports the index exception in its output rather than
            // crashing silently.
            Assert.Contains("Error: System.IndexOutOfRangeException", Mail.Run(Exe, null, "/s", "a", "b"));
            // A sender that is not a valid address is reported through the exception message in
            // the output.
            Assert.Contains("The specified string is not in the form required for an e-mail address.",
                Mail.Run(Exe, null, "/s", "bad", "pw", "you@example.com", "s", "b", "."));
        }
    }
}
