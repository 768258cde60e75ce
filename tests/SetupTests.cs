/*
 * Tests for the plug-in's setup dialog and the account rules of its database. They fill the
 * IMAPMailConfig form through its named controls and click its buttons. A new IMAPMailDatabase
 * then reads back what was stored, and IMAPMail.GetHome shows the display name the host would use.
 */
using System.Linq;
using System.Windows.Forms;
using InterIMAP;
using InterIMAP.Database;
using InterIMAP.Plugin;
using Xunit;

namespace Tests
{
    public class SetupTests
    {
        /// <summary>
        /// Searches nested controls too; Single() requires exactly one control with that name.
        /// </summary>
        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        static void SaveAccount(Form form, string type, string name, string user, bool ssl, bool isDefault)
        {
            // Each account starts with btnNew and is stored by btnSaveAccount after its fields are
            // filled.
            Find<Button>(form, "btnNew").PerformClick();
            Find<ComboBox>(form, "cboAccountType").SelectedItem = type;
            Find<TextBox>(form, "txtFriendlyName").Text = name;
            Find<TextBox>(form, "txtServer").Text = "localhost";
            Find<TextBox>(form, "txtUserName").Text = user;
            Find<TextBox>(form, "txtPassword").Text = "secret";
            Find<CheckBox>(form, "chkSSL").Checked = ssl;
            Find<CheckBox>(form, "chkDefault").Checked = isDefault;
            Find<Button>(form, "btnSaveAccount").PerformClick();
        }

        [Fact]
        public void TheDialogSavesAccountsAndSettings()
        {
            // Points the plug-in at a fresh, empty database. The returned object is disposed at
            // once, since the form opens its own.
            PluginWindow.NewDatabase().Dispose();
            using (var form = new IMAPMailConfig())
            {
                form.Show();
                SaveAccount(form, "IMAP", "Home", "alice", true, true);
                SaveAccount(form, "POP3", "Pop Box", "bob", false, false);
                Find<TextBox>(form, "txtShowName").Text = "Mail";
                Find<CheckBox>(form, "chkAutoCheck").Checked = true;
                Find<NumericUpDown>(form, "numInterval").Value = 10;
                Find<TextBox>(form, "txtAlertMessage").Text = "unread";
                Find<Button>(form, "btnSaveSettings").PerformClick();

                ListBox accounts = Find<ListBox>(form, "lstAccounts");
                Assert.Equal(new[] { "Home - alice", "Pop Box - bob" }, accounts.Items.Cast<string>());
                // Edits the second account, changing its server and making it the default, then
                // deletes the first. Only "Pop Box" is left, and it loads as the current account.
                accounts.SelectedIndex = 1;
                Find<TextBox>(form, "txtServer").Text = "127.0.0.1";
                Find<CheckBox>(form, "chkDefault").Checked = true;
                Find<Button>(form, "btnSaveAccount").PerformClick();
                accounts.SelectedIndex = 0;
                Find<Button>(form, "btnDeleteAccount").PerformClick();
                form.Close();
            }

            var data = new IMAPMailDatabase();
            Assert.Equal(new[] { "Pop Box - bob" }, data.GetAccounts().Cast<string>());
            Assert.Equal("POP3", data.AccountType);
            Assert.Equal("127.0.0.1", data.ServerName);
            Assert.Equal("False", data.SSL);
            Assert.Equal("True", data.Default);
            Assert.Equal("True", data.AutoCheck);
            Assert.Equal(10, data.Interval);
            Assert.Equal("unread", data.AlertMessage);
            string text, image, focus, picture;
            // GetHome's text comes from the show-name setting saved above.
            new IMAPMail().GetHome(out text, out image, out focus, out picture);
            Assert.Equal("Mail", text);
        }

        [Fact]
        public void DatabaseRules()
        {
            PluginWindow.NewDatabase().Dispose();
            IMAPMailDatabase data = new IMAPMailDatabase();
            data.AddAccountSettings(-1, "IMAP", "A", "localhost", "alice", "secret", "False", "False");
            int b = data.AddAccountSettings(-1, "POP3", "B", "localhost", "bob", "secret", "False", "False");
            // With no account marked default, a new database loads the first account, A.
            Assert.Equal("A", new IMAPMailDatabase().FriendlyName);

            // Passing an existing id updates that account in place. Marking B and then C as
            // default makes C the loaded account and clears B's default flag, so only one account
            // is default.
            data.AddAccountSettings(b, "POP3", "B", "localhost", "bob", "secret", "False", "True");
            Assert.Equal("B", new IMAPMailDatabase().FriendlyName);
            data.AddAccountSettings(-1, "IMAP", "C", "localhost", "carol", "secret", "False", "True");
            Assert.Equal("C", new IMAPMailDatabase().FriendlyName);
            data.GetAccount("B");
            Assert.Equal("False", data.Default);

            // An unknown name leaves AccountId at -1 and FriendlyName empty.
            data.GetAccount("nobody");
            Assert.Equal(-1, data.AccountId);
            Assert.Equal("", data.FriendlyName);

            string text, image, focus, picture;
            new IMAPMail().GetHome(out text, out image, out focus, out picture);
            // With no settings saved, GetHome falls back to "eMail".
            Assert.Equal("eMail", text);
        }
    }
}
