/*
 * Tests for the email NetLogic class, which mails a tank status report through the local SMTP
 * server. SendWithModel writes the Model variables of the current project and then calls
 * SendEmail. It captures the console output, which is where the class reports success or failure.
 * The delivered message is then checked against the model values.
 */
using System;
using System.IO;
using System.Linq;
using FTOptix.HMIProject;
using MimeKit;
using UAManagedCore;
using Xunit;

namespace Tests
{
    public class NetLogicTests
    {
        static string SendWithModel(object level, string replyTo, string subject, string body)
        {
            // The level is taken as an object so a test can store a non-string value.
            Project.Current.GetVariable("Model/Level").Value = new UAValue(level);
            Project.Current.GetVariable("Model/PumpOK").Value = new UAValue("OK");
            Project.Current.GetVariable("Model/ValveOK").Value = new UAValue("Closed");
            Project.Current.GetVariable("Model/Testing").Value = new UAValue("Yes");
            Project.Current.GetVariable("Model/EmailPassword").Value = new UAValue("secret");
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                new email().SendEmail(replyTo, subject, body);
            }
            finally
            {
                // The console is restored in finally, even when SendEmail throws.
                Console.SetOut(console);
            }
            return log.ToString();
        }

        [Fact]
        public void MailsTheTankStatus()
        {
            string subject = Mail.Unique("Tank");

            string log = SendWithModel("75%", "ops@example.com", subject, "Daily check");

            Assert.Contains("Message " + subject + " sent successfully.", log);
            MimeMessage message = Mail.Delivered(subject);
            Assert.Equal("toEmail@domain.com", message.To.Mailboxes.Single().Address);
            Assert.Equal("fromEmail@domail.com", message.From.Mailboxes.Single().Address);
            Assert.Equal("ops@example.com", message.ReplyTo.Mailboxes.Single().Address);
            // Line endings are normalized and trailing whitespace trimmed before the fixed report
            // text is compared.
            Assert.Equal("Rockwell Automation - FT Optix\n\nDaily check\n\n TANK STATUS:\n Level: 75%\n Status Pump: OK\n Status Valve: Closed\n Tested: Yes",
                message.TextBody.Replace("\r\n", "\n").TrimEnd());
        }

        [Fact]
        public void ErrorPaths()
        {
            string subject = Mail.Unique("Tank");
            // An empty reply-to address is rejected with a logged message, and the two-second wait
            // confirms nothing was sent.
            Assert.Contains("Invalid values for one or more parameters.", SendWithModel("75%", "", subject, "body"));
            Assert.Null(Mail.Delivered(subject, 2));

            // An integer level, rather than a string, makes SendEmail throw InvalidCastException
            // out to the caller.
            Assert.Throws<InvalidCastException>(() => SendWithModel(75, "ops@example.com", subject, "body"));

            // A body of 6 * 1024 * 1024 = 6,291,456 characters makes the send fail. The class
            // reports this in its log line rather than throwing.
            string refused = SendWithModel("75%", "ops@example.com", subject, new string('x', 6 * 1024 * 1024));
            Assert.Contains("Error while sending message " + subject + ", please try again.", refused);
        }
    }
}
