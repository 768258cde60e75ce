// Stand-in for the POP3 library that the mail window plug-in uses (Higuchi.Net.Pop3), which can't
// be had here: the message type and the client calls of the plug-in's mail check, with MailKit's
// Pop3Client doing the protocol. SSL means POP3 over TLS on 995, else plain POP3 on 110.
using System;
using System.Linq;
using MailKit.Security;
using MimeKit;
using MailKitPop3Client = MailKit.Net.Pop3.Pop3Client;

namespace Higuchi.Net.Pop3
{
    public class Pop3Message
    {
        public Pop3Message(int index, MimeMessage message)
        {
            MailboxAddress from = message.From.Mailboxes.FirstOrDefault();
            MailboxAddress to = message.To.Mailboxes.FirstOrDefault();
            Index = index;
            MessageID = message.MessageId ?? "";
            From = from == null ? "" : from.Address;
            FromDisplay = from == null ? "" : from.Name ?? "";
            To = to == null ? "" : to.Address;
            ToDisplay = to == null ? "" : to.Name ?? "";
            Subject = message.Subject ?? "";
            Date = message.Date.LocalDateTime;
            BodyText = message.TextBody ?? message.HtmlBody ?? "";
        }

        /// <summary>The message's number on the server, from 1.</summary>
        public int Index { get; private set; }
        public string MessageID { get; private set; }
        public string From { get; private set; }
        public string FromDisplay { get; private set; }
        public string To { get; private set; }
        public string ToDisplay { get; private set; }
        public string Subject { get; private set; }
        public DateTime Date { get; private set; }
        public string BodyText { get; private set; }
    }

    public class Pop3Client : IDisposable
    {
        private readonly MailKitPop3Client _client = new MailKitPop3Client();

        public Pop3Client(string serverName, string userName, string password, bool ssl)
        {
            ServerName = serverName;
            UserName = userName;
            Password = password;
            Ssl = ssl;
        }

        public string ServerName { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public bool Ssl { get; private set; }

        public void Authenticate()
        {
            _client.Connect(ServerName, Ssl ? 995 : 110, Ssl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
            _client.Authenticate(UserName, Password);
        }

        public int GetTotalMessageCount()
        {
            return _client.Count;
        }

        /// <summary>The message of this number, from 1.</summary>
        public Pop3Message GetMessage(int index)
        {
            return new Pop3Message(index, _client.GetMessage(index - 1));
        }

        public void Dispose()
        {
            if (_client.IsConnected)
                _client.Disconnect(true);
            _client.Dispose();
        }
    }
}
