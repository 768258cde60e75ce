/*
 * Tests for the POP3 side of the plug-in. Processor rounds download messages into the database,
 * the window's menu moves messages between Inbox and Deleted Items, and the background check
 * thread can be stopped. Each test starts from a fresh database made with
 * PluginWindow.NewDatabase; the menu test fills it directly, without a server.
 */
using System;
using System.Linq;
using InterIMAP.Database;
using InterIMAP.Threads;
using MediaPortal.GUI.Library;
using Xunit;

namespace Tests
{
    public class PopWindowTests
    {
        [Fact]
        public void ARoundDownloadsTheMessagesOnceOverSsl()
        {
            // Messages are put in bob's mailbox through IMAP and then read back by the plug-in
            // over POP3.
            using (var mailbox = new Mailbox("bob"))
            {
                mailbox.Deliver(1, "Hello 1", "first");
                mailbox.Deliver(2, "Hello 2", "second");
            }
            IMAPMailDatabase data = PluginWindow.NewDatabase(new[] { "POP3", "Bob", "bob", "True" });
            var processor = new Processor();

            // Two rounds in a row still leave exactly two stored messages and a count of 2, so a
            // message already downloaded is not stored again.
            processor.CheckAccounts();
            processor.CheckAccounts();

            var messages = data.GetPopMessages(data.GetPopAccounts().Single());
            Assert.Equal(new[] { "Hello 1", "Hello 2" }, messages.Select(m => m.Subject));
            Assert.Equal("s1@example.com", messages[0].FromAddress);
            Assert.Equal("first", messages[0].Body.Trim());
            Assert.True(messages.All(m => m.IsNew));
            Assert.Equal(2, processor.iMailCount);
            Assert.Equal("2 new messages", GUIPropertyManager.GetProperty("#newEmail"));
        }

        [Fact]
        public void MessageStatesThroughTheMenu()
        {
            IMAPMailDatabase data = PluginWindow.NewDatabase(new[] { "POP3", "Erin", "erin", "False" });
            int account = data.GetPopAccounts().Single();
            for (int i = 1; i <= 3; i++)
                data.AddPopMsg(account, i, "<m" + i + ">", true, "erin@example.com", "s" + i + "@example.com", "Erin", "Sender " + i, "Subject " + i, new DateTime(2026, 1, i, 10, 0, 0), "Body " + i);

            using (var window = new PluginWindow())
            {
                Assert.Equal(new[] { "Inbox", "Deleted Items" }, window.Labels(window.Folders));
                Assert.Equal(new[] { "Sender 3 - Subject 3", "Sender 2 - Subject 2", "Sender 1 - Subject 1" }, window.Labels(window.Messages));
                Assert.All(window.Messages.ListItems, item => Assert.Equal("new_mail.png", item.IconImage));
                Assert.Equal("3 new messages", GUIPropertyManager.GetProperty("#newEmail"));

                // Option 4 clears the new-mail icon of the selected message and lowers the count
                // to 2; option 5 restores both.
                window.Key("CONTEXT_MENU", "4");
                Assert.Equal("", window.Messages.SelectedListItem.IconImage);
                Assert.Equal("2 new messages", GUIPropertyManager.GetProperty("#newEmail"));
                window.Key("CONTEXT_MENU", "5");
                Assert.Equal("new_mail.png", window.Messages.SelectedListItem.IconImage);
                Assert.Equal("3 new messages", GUIPropertyManager.GetProperty("#newEmail"));

                // Option 2 removes the selected message from the Inbox list, and the new count
                // drops to 2.
                window.Key("CONTEXT_MENU", "2");
                Assert.Equal(2, window.Messages.ListItems.Count);
                Assert.Equal("2 new messages", GUIPropertyManager.GetProperty("#newEmail"));

                // MOVE_LEFT moves focus to the folder list. Selecting Deleted Items shows the one
                // removed message, which the 'd' key leaves in place. Option 2 there takes it out
                // of the list and the count returns to 3.
                window.Key("MOVE_LEFT");
                window.Key("MOVE_DOWN");
                window.Key("SELECT_ITEM");
                Assert.Equal(new[] { "Sender 3 - Subject 3" }, window.Labels(window.Messages));
                window.Key("KEY_PRESSED");
                Assert.Single(window.Messages.ListItems);
                window.Key("CONTEXT_MENU", "2");
                Assert.Empty(window.Messages.ListItems);
                Assert.Equal("3 new messages", GUIPropertyManager.GetProperty("#newEmail"));

                window.Key("MOVE_LEFT");
                window.Key("MOVE_UP");
                window.Key("SELECT_ITEM");
                Assert.Equal(3, window.Messages.ListItems.Count);
                // After option 2 and then option 3, Deleted Items is empty, and the database
                // afterwards holds two messages with none deleted.
                window.Key("CONTEXT_MENU", "2");
                window.Key("CONTEXT_MENU", "3");
                window.Key("MOVE_LEFT");
                window.Key("MOVE_DOWN");
                window.Key("SELECT_ITEM");
                Assert.Empty(window.Messages.ListItems);
            }
            Assert.Equal(2, data.GetPopMessages(account).Count);
            Assert.Empty(data.GetDeletedPopMessages(account));
        }

        [Fact]
        public void TheCheckEndsWhenStoppedAndInterrupted()
        {
            // An empty database, so the check has no accounts to work on.
            PluginWindow.NewDatabase();
            var processor = new Processor();
            processor.GetNewMessages();
            // After 500 ms the thread must still be running. Once shouldStop is set and the thread
            // interrupted, it must end within five seconds.
            Assert.False(processor.msgThread.Join(500));

            processor.shouldStop = true;
            processor.msgThread.Interrupt();

            Assert.True(processor.msgThread.Join(5000));
        }
    }
}
