using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InterIMAP;
using InterIMAP.Database;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MediaPortal.GUI.Library;
using MimeKit;
using Action = MediaPortal.GUI.Library.Action;

namespace Tests
{
    /// <summary>The plug-in's window opened as the host opens it, over a database of its own.</summary>
    public sealed class PluginWindow : IDisposable
    {
        public readonly IMAPMail Window;

        public PluginWindow()
        {
            GUIGraphicsContext.Skin = Mail.Built("skin");
            GUIPropertyManager.SetProperty("#newEmail", "");
            Window = new IMAPMail();
            Xunit.Assert.True(Window.Init(), "the skin did not load");
            // The first round of the mail check ends by setting #newEmail.
            for (int i = 0; i < 300 && GUIPropertyManager.GetProperty("#newEmail") == ""; i++)
                System.Threading.Thread.Sleep(100);
            Window.PageLoad();
        }

        /// <summary>
        /// A new eMail.db3 that the plug-in's next databases open, with these accounts (type, name,
        /// user, ssl, password) and, when there are any, the settings; without, it is empty.
        /// </summary>
        public static IMAPMailDatabase NewDatabase(params string[][] accounts)
        {
            string folder = Path.Combine(Path.GetTempPath(), "mp" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MEDIAPORTAL_DATABASE", folder);
            var data = new IMAPMailDatabase();
            foreach (string[] a in accounts)
                data.AddAccountSettings(-1, a[0], a[1], "localhost", a[2], a.Length > 4 ? a[4] : "secret", a[3], "False");
            if (accounts.Length > 0)
                data.AddSettings("My Mail", "False", 5, "True", "new messages", "True", false);
            return data;
        }

        public GUIListControl Folders { get { return (GUIListControl)Window.GetControl(52); } }
        public GUIListControl Messages { get { return (GUIListControl)Window.GetControl(50); } }

        public string[] Labels(GUIListControl list)
        {
            return list.ListItems.Select(i => i.Label).ToArray();
        }

        /// <summary>Sends a key; what a dialog reads comes from the lines given.</summary>
        public void Key(string key, params string[] answers)
        {
            Console.SetIn(new StringReader(string.Join("\n", answers) + "\n"));
            Action.ActionType type = (Action.ActionType)Enum.Parse(typeof(Action.ActionType), "ACTION_" + key);
            Window.OnAction(key == "KEY_PRESSED" ? new Action(new Key('d'), type) : new Action(type));
        }

        public void Dispose()
        {
            // The mail check is ended before DeInit aborts its thread: Mono can crash when it
            // later finalizes a thread that was aborted while it woke up.
            Window.msgProcessor.shouldStop = true;
            Window.msgThread.Interrupt();
            Window.msgThread.Join(10000);
            Window.PageDestroy(0);
            Window.DeInit();
        }
    }

    /// <summary>A user's mailbox on the local Dovecot, through MailKit.</summary>
    public sealed class Mailbox : IDisposable
    {
        public readonly ImapClient Client = new ImapClient();

        /// <summary>Logs in and, when asked, empties the mailbox: INBOX is emptied and every other folder removed.</summary>
        public Mailbox(string user, bool empty = true)
        {
            Client.Connect("127.0.0.1", 143, SecureSocketOptions.None);
            Client.Authenticate(user, "secret");
            if (!empty)
                return;
            foreach (IMailFolder folder in Client.GetFolders(Client.PersonalNamespaces[0]).Where(f => f.Name != "INBOX").OrderByDescending(f => f.FullName.Length))
                folder.Delete();
            Client.Inbox.Open(FolderAccess.ReadWrite);
            if (Client.Inbox.Count > 0)
            {
                Client.Inbox.AddFlags(Client.Inbox.Search(MailKit.Search.SearchQuery.All), MessageFlags.Deleted, true);
                Client.Inbox.Expunge();
            }
        }

        public IMailFolder Create(string name)
        {
            return Client.GetFolder(Client.PersonalNamespaces[0]).Create(name, true);
        }

        /// <summary>Delivers a message written as the sender's program writes it.</summary>
        public void Deliver(int number, string subject, string body = "Body", IMailFolder folder = null)
        {
            string raw = "From: Sender " + number + " <s" + number + "@example.com>\r\nTo: Reader <reader@example.com>\r\nSubject: " + subject
                + "\r\nDate: " + MimeKit.Utils.DateUtils.FormatDate(DateTimeOffset.Now.AddHours(number - 100)) + "\r\nMessage-ID: <" + Guid.NewGuid() + "@example.com>\r\n\r\n" + body + "\r\n";
            (folder ?? Client.Inbox).Append(MimeMessage.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(raw))));
        }

        public List<string> Subjects(IMailFolder folder, MailKit.Search.SearchQuery query = null)
        {
            folder.Open(FolderAccess.ReadOnly);
            return folder.Search(query ?? MailKit.Search.SearchQuery.All).Select(u => folder.GetMessage(u).Subject).ToList();
        }

        public void Dispose()
        {
            Client.Disconnect(true);
        }
    }
}
