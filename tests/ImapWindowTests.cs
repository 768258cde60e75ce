/*
 * Tests that open the IMAP plug-in window against the local mail server and check its lists, its
 * GUI properties and what changed on the server. Each test fills a mailbox through Mailbox and
 * disposes it, then writes a fresh database with one account row (type, name, user, SSL, optional
 * password) before opening the window. Keys are sent with PluginWindow.Key, and its extra strings
 * become the lines a dialog reads.
 */
using System;
using System.IO;
using System.Linq;
using MailKit;
using MailKit.Search;
using MediaPortal.GUI.Library;
using Xunit;

namespace Tests
{
    public class ImapWindowTests
    {
        [Fact]
        public void OpeningListsInboxNewestFirstWithPagingOverSsl()
        {
            using (var mailbox = new Mailbox("dave"))
            {
                // The subfolder is created under Work and must be listed indented by two spaces.
                mailbox.Create("Work").Create("Sub", true);
                // Deliver dates each message relative to its number, so a higher number is newer.
                // With 30 messages, the first page of 25 shows 30 down to 6.
                for (int i = 1; i <= 30; i++)
                    mailbox.Deliver(i, "Message " + i);
            }
            PluginWindow.NewDatabase(new[] { "IMAP", "Dave", "dave", "True" });

            using (var window = new PluginWindow())
            {
                Assert.Equal("INBOX", window.Labels(window.Folders)[0]);
                Assert.Equal(new[] { "Work", "  Sub" }, window.Labels(window.Folders).Skip(1));
                Assert.Equal(25, window.Messages.ListItems.Count);
                Assert.Equal("Sender 30 - Message 30", window.Labels(window.Messages)[0]);
                Assert.Equal("Sender 6 - Message 6", window.Labels(window.Messages)[24]);
                // #emailSubject holds the subject of the first, newest message.
                Assert.Equal("Message 30", GUIPropertyManager.GetProperty("#emailSubject"));

                // Menu option 10 moves to the next page, which holds the remaining five messages.
                // Choosing it again returns to the first page.
                window.Key("CONTEXT_MENU", "10");
                Assert.Equal(new[] { "Sender 5 - Message 5", "Sender 4 - Message 4", "Sender 3 - Message 3", "Sender 2 - Message 2", "Sender 1 - Message 1" }, window.Labels(window.Messages));

                window.Key("CONTEXT_MENU", "10");
                Assert.Equal("Sender 30 - Message 30", window.Labels(window.Messages)[0]);
            }
        }

        [Fact]
        public void ReadingDeletingMovingAndSearchingChangeTheServer()
        {
            using (var mailbox = new Mailbox("alice"))
            {
                mailbox.Create("Archive");
                mailbox.Deliver(1, "One", "first body");
                mailbox.Deliver(2, "Two");
                mailbox.Deliver(3, "Three");
            }
            PluginWindow.NewDatabase(new[] { "IMAP", "Alice", "alice", "False" });

            using (var window = new PluginWindow())
            using (var mailbox = new Mailbox("alice", false))
            {
                window.Key("MOVE_DOWN");
                window.Key("MOVE_DOWN");
                window.Key("SELECT_ITEM");
                // Opening "One" shows its details and must mark it Seen on the server. Two of the
                // three messages then remain unseen.
                Assert.Equal("One", GUIPropertyManager.GetProperty("#subject"));
                Assert.Equal("Sender 1", GUIPropertyManager.GetProperty("#detailfrom"));
                Assert.Equal("first body", GUIPropertyManager.GetProperty("#detailsummary").Trim());
                Assert.Equal(new[] { "One" }, mailbox.Subjects(mailbox.Client.Inbox, SearchQuery.Seen));
                Assert.Equal("2 new messages", GUIPropertyManager.GetProperty("#newEmail"));

                window.Key("MOVE_UP");
                // Option 6 marks "Two" as read. KEY_PRESSED sends the 'd' key, which deletes "Two"
                // from the inbox.
                window.Key("CONTEXT_MENU", "6");
                Assert.Equal(new[] { "One", "Two" }, mailbox.Subjects(mailbox.Client.Inbox, SearchQuery.Seen));
                Assert.Equal("1 new messages", GUIPropertyManager.GetProperty("#newEmail"));
                window.Key("KEY_PRESSED");
                Assert.Equal(new[] { "One", "Three" }, mailbox.Subjects(mailbox.Client.Inbox));

                // Option 2 searches; the answers "3" and "Three" narrow the list to the single
                // matching message.
                window.Key("CONTEXT_MENU", "2", "3", "Three");
                Assert.Equal(new[] { "Sender 3 - Three" }, window.Labels(window.Messages));

                var topFolders = mailbox.Client.GetFolder(mailbox.Client.PersonalNamespaces[0]).GetSubfolders().Select(f => f.Name).ToList();
                // The move dialog takes a 1-based position among the top-level folders, computed
                // here from the server's own order; "y" confirms. The only listed message,
                // "Three", ends up in Archive.
                window.Key("CONTEXT_MENU", "3", (topFolders.IndexOf("Archive") + 1).ToString(), "y");
                Assert.Equal(new[] { "One" }, mailbox.Subjects(mailbox.Client.Inbox));
                Assert.Equal(new[] { "Three" }, mailbox.Subjects(mailbox.Client.GetFolder("Archive")));
            }
        }

        [Fact]
        public void EncodedSubjectsComeOutAsWritten()
        {
            using (var mailbox = new Mailbox("carol"))
            {
                mailbox.Deliver(1, "Re: =?UTF-8?B?w7xiZXIgQ2Fmw6k=?=");
                mailbox.Deliver(2, "Fwd: =?UTF-8?Q?Gr=C3=BC=C3=9Fe_aus_K=C3=B6ln?= (2)");
                mailbox.Deliver(3, "=?UTF-8?Q?snake=5Fcase?= =?UTF-8?B?IMOc?=");
            }
            PluginWindow.NewDatabase(new[] { "IMAP", "Carol", "carol", "False" });

            using (var window = new PluginWindow())
            {
                // Subjects made of RFC 2047 encoded words, in both B and Q form, mixed with plain
                // text and placed next to each other, must show exactly as expected.
                Assert.Equal(new[] { "Sender 3 - snake_case Ü", "Sender 2 - Fwd: Grüße aus Köln (2)", "Sender 1 - Re: über Café" }, window.Labels(window.Messages));
            }
        }

        [Fact]
        public void AWrongPasswordLogsTheErrorAndLeavesTheListsEmpty()
        {
            // The fifth element replaces the password "secret" that NewDatabase uses otherwise.
            PluginWindow.NewDatabase(new[] { "IMAP", "Alice", "alice", "False", "wrong" });
            TextWriter error = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);
            try
            {
                using (var window = new PluginWindow())
                {
                    Assert.Empty(window.Folders.ListItems);
                    Assert.Empty(window.Messages.ListItems);
                }
            }
            finally
            {
                // Standard error is restored even if an assertion fails, so later tests write to
                // the real console.
                Console.SetError(error);
            }
            Assert.Contains("PageLoad Error: IMAP logon failed", log.ToString());
        }
    }
}
