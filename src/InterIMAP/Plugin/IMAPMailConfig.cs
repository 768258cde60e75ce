/*
 * Builds a fixed-size Windows Forms dialog in code that edits mail accounts and general settings
 * through one IMAPMailDatabase. Picking an account makes _data load it, and ShowAccount then
 * copies its fields into the controls and into _accountId. The save handlers write the controls
 * back, with booleans as the strings True and False. _data is state shared between these steps, so
 * each handler loads data into it before reading from it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using InterIMAP.Database;

namespace InterIMAP.Plugin
{
    /// <summary>
    /// The setup dialog: adds, edits and deletes the accounts and edits the general settings,
    /// all kept in eMail.db3.
    /// </summary>
    public class IMAPMailConfig : Form
    {
        #region Variables
        /// <summary>
        /// Besides the store, this object carries the current account's fields and the settings
        /// fields. GetAccount, Clear and GetSettings fill them, and ShowAccount and LoadSettings
        /// then read them.
        /// </summary>
        private IMAPMailDatabase _data = new IMAPMailDatabase();
        // The account being edited; -1 for a new one
        private int _accountId = -1;
        private ListBox lstAccounts = new ListBox();
        private ComboBox cboAccountType = new ComboBox();
        private TextBox txtFriendlyName = new TextBox();
        private TextBox txtServer = new TextBox();
        private TextBox txtUserName = new TextBox();
        private TextBox txtPassword = new TextBox();
        private CheckBox chkSSL = new CheckBox();
        private CheckBox chkDefault = new CheckBox();
        private TextBox txtShowName = new TextBox();
        private CheckBox chkAutoCheck = new CheckBox();
        private NumericUpDown numInterval = new NumericUpDown();
        private CheckBox chkAlert = new CheckBox();
        private TextBox txtAlertMessage = new TextBox();
        private CheckBox chkShowAlert = new CheckBox();
        private CheckBox chkPlaySound = new CheckBox();
        #endregion

        #region Constructor
        public IMAPMailConfig()
        {
            Text = "eMail Setup";
            ClientSize = new Size(600, 420);
            FormBorderStyle = FormBorderStyle.FixedDialog;

            lstAccounts.Name = "lstAccounts";
            lstAccounts.Bounds = new Rectangle(10, 10, 220, 250);
            lstAccounts.SelectedIndexChanged += lstAccounts_SelectedIndexChanged;
            Controls.Add(lstAccounts);

            cboAccountType.DropDownStyle = ComboBoxStyle.DropDownList;
            cboAccountType.Items.AddRange(new object[] { "IMAP", "POP3" });
            // A new dialog starts on IMAP. ShowAccount later selects an item by one of these exact
            // strings, so the drop-down always holds a selection when the save handler reads it.
            cboAccountType.SelectedIndex = 0;
            txtPassword.UseSystemPasswordChar = true;
            // Each AddField row moves y down 28 pixels, so the seven rows below start at 10 and
            // leave y at 206 for the button row.
            int y = 10;
            AddField("Account type", cboAccountType, "cboAccountType", 240, ref y);
            AddField("Friendly name", txtFriendlyName, "txtFriendlyName", 240, ref y);
            AddField("Server", txtServer, "txtServer", 240, ref y);
            AddField("User name", txtUserName, "txtUserName", 240, ref y);
            AddField("Password", txtPassword, "txtPassword", 240, ref y);
            AddField("SSL", chkSSL, "chkSSL", 240, ref y);
            AddField("Default account", chkDefault, "chkDefault", 240, ref y);
            AddButton("New", "btnNew", 240, y, btnNew_Click);
            AddButton("Save account", "btnSaveAccount", 350, y, btnSaveAccount_Click);
            AddButton("Delete account", "btnDeleteAccount", 460, y, btnDeleteAccount_Click);

            // The range, from 1 to 1440 minutes (one day), must be set before LoadSettings, which
            // clamps the stored interval into it.
            numInterval.Minimum = 1;
            numInterval.Maximum = 1440;
            // The settings section starts at 270, just below the account list, which ends at 260.
            // The right-hand column restarts at 270, and its three rows leave y at 354 for its
            // buttons.
            y = 270;
            AddField("Show name", txtShowName, "txtShowName", 10, ref y);
            AddField("Check automatically", chkAutoCheck, "chkAutoCheck", 10, ref y);
            AddField("Interval (minutes)", numInterval, "numInterval", 10, ref y);
            AddField("Alert", chkAlert, "chkAlert", 10, ref y);
            y = 270;
            AddField("Alert message", txtAlertMessage, "txtAlertMessage", 300, ref y);
            AddField("Show alert", chkShowAlert, "chkShowAlert", 300, ref y);
            AddField("Play sound", chkPlaySound, "chkPlaySound", 300, ref y);
            AddButton("Save settings", "btnSaveSettings", 300, y, btnSaveSettings_Click);
            AddButton("Close", "btnClose", 410, y, delegate { Close(); });

            LoadAccounts();
            LoadSettings();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Adds one row: the label goes at x, 3 pixels lower so its text lines up, and the control
        /// goes 125 pixels to the right. y then advances by 28 for the next row.
        /// </summary>
        private void AddField(string strLabel, Control control, string strName, int x, ref int y)
        {
            Controls.Add(new Label { Text = strLabel, Bounds = new Rectangle(x, y + 3, 120, 20) });
            control.Name = strName;
            control.Bounds = new Rectangle(x + 125, y, 160, 22);
            Controls.Add(control);
            y += 28;
        }

        /// <summary>
        /// Unlike AddField, this leaves y unchanged, so buttons on one row are spaced only by their
        /// x values: 110 pixels apart for 105-pixel-wide buttons.
        /// </summary>
        private void AddButton(string strText, string strName, int x, int y, EventHandler onClick)
        {
            Button button = new Button { Text = strText, Name = strName, Bounds = new Rectangle(x, y, 105, 26) };
            button.Click += onClick;
            Controls.Add(button);
        }

        private void LoadAccounts()
        {
            lstAccounts.Items.Clear();
            foreach (string strAccount in _data.GetAccounts())
            {
                lstAccounts.Items.Add(strAccount);
            }
        }

        private void LoadSettings()
        {
            _data.GetSettings();
            txtShowName.Text = _data.GetShowName();
            // Only the exact string True counts as checked, which matches the bool ToString that
            // the save handlers write. PlaySound is the only flag held as a real bool.
            chkAutoCheck.Checked = _data.AutoCheck == "True";
            // NumericUpDown throws when given a value outside its range, so the stored interval is
            // clamped first: 0 shows as 1, and 2000 shows as 1440.
            numInterval.Value = Math.Max(numInterval.Minimum, Math.Min(numInterval.Maximum, _data.Interval));
            chkAlert.Checked = _data.Alert == "True";
            txtAlertMessage.Text = _data.AlertMessage;
            chkShowAlert.Checked = _data.ShowAlert == "True";
            chkPlaySound.Checked = _data.PlaySound;
        }

        /// <summary>
        /// Mirrors the account currently loaded in _data, including its id. btnSaveAccount_Click
        /// treats an id of 0 or below as a new account.
        /// </summary>
        private void ShowAccount()
        {
            _accountId = _data.AccountId;
            cboAccountType.SelectedItem = _data.AccountType == "POP3" ? "POP3" : "IMAP";
            txtFriendlyName.Text = _data.FriendlyName;
            txtServer.Text = _data.ServerName;
            txtUserName.Text = _data.UserName;
            txtPassword.Text = _data.Password;
            chkSSL.Checked = _data.SSL == "True";
            chkDefault.Checked = _data.Default == "True";
        }
        #endregion

        #region Events
        private void lstAccounts_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstAccounts.SelectedItem == null)
            {
                return;
            }
            // Entries read "FriendlyName - UserName"
            string strAccount = lstAccounts.SelectedItem.ToString();
            // The account is looked up by the text before the first " - ", so the entry Work -
            // user1 loads the account named Work.
            _data.GetAccount(strAccount.Substring(0, strAccount.IndexOf(" - ")));
            ShowAccount();
        }

        /// <summary>
        /// Clears _data's current account and the list selection, then shows whatever _data now
        /// holds, which also sets _accountId from it.
        /// </summary>
        private void btnNew_Click(object sender, EventArgs e)
        {
            _data.Clear();
            lstAccounts.ClearSelected();
            ShowAccount();
        }

        private void btnSaveAccount_Click(object sender, EventArgs e)
        {
            // _accountId tells the store which account to update. Each check box is saved as True
            // or False, the form that LoadSettings and ShowAccount read back.
            int iId = _data.AddAccountSettings(_accountId, cboAccountType.SelectedItem.ToString(), txtFriendlyName.Text, txtServer.Text, txtUserName.Text, txtPassword.Text, chkSSL.Checked.ToString(), chkDefault.Checked.ToString());
            // A new account is edited on under the id it was given.
            if (_accountId <= 0)
            {
                _accountId = iId;
            }
            LoadAccounts();
        }

        /// <summary>
        /// DeleteAccount takes a friendly name, so the account is first reloaded by id to get that
        /// name. If no saved account is being edited, only the reset and the list reload below run.
        /// </summary>
        private void btnDeleteAccount_Click(object sender, EventArgs e)
        {
            if (_accountId > 0)
            {
                _data.GetAccount(_accountId);
                _data.DeleteAccount(_data.FriendlyName);
            }
            btnNew_Click(sender, e);
            LoadAccounts();
        }

        private void btnSaveSettings_Click(object sender, EventArgs e)
        {
            _data.AddSettings(txtShowName.Text, chkAutoCheck.Checked.ToString(), (int)numInterval.Value, chkAlert.Checked.ToString(), txtAlertMessage.Text, chkShowAlert.Checked.ToString(), chkPlaySound.Checked);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _data.Dispose();
            base.OnFormClosed(e);
        }
        #endregion
    }
}
