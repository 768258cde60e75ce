/*
 * Stores mail account settings, general settings and POP3 message rows in one SQLite file, and
 * copies one account row plus the single settings row into the instance's own fields. The
 * constructor opens or creates the file and its tables, then loads the default account. Loader
 * methods such as GetDefaultSettings, GetSettings and GetAccount overwrite those shared fields,
 * and the properties only hand them back, so a caller must run a loader before reading them, and
 * each later loader replaces earlier values. Writes wrap their SQL in begin/commit on the one
 * connection, and every method that runs SQL is marked Synchronized so calls on the same instance
 * do not interleave.
 */
using System;
using System.IO;
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;
using SQLite.NET;
using MediaPortal.Database;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace InterIMAP.Database
{
	/// <summary>
	/// Summary description for IMAPMail.
	/// </summary>
	public class IMAPMailDatabase
	{
		#region Variables
        /// <summary>
        /// -1 means no account is loaded. Clear and a failed GetAccount put it back to -1, and
        /// AddAccountSettings treats an id of 0 or less as a new account.
        /// </summary>
        private int _accountId = -1;
        private string _accounttype = "";
        private string _friendlyName = "";
        private string _userName = "";
        private string _serverName = "";
        private string _password = "";
        private string _ssl = "";
        private string _autoCheck = "";
        private int _interval = 0;
        private string _alert = "";
        private string _showName = "";
        private string _default = "";
        private string _alertMessage = "";
        private string _showAlert = "";
        private string _messageID = "";
        /// <summary>
        /// Filled by bool.Parse of the settings column strPlaySound, which AddSettings writes as
        /// bPlaySound.ToString(), that is "True" or "False".
        /// </summary>
        private bool _playSound = false;
        /// <summary>
        /// Rebuilt by GetAccounts as one "friendly name - user name" string per account row.
        /// GetPopNewMailCount also swaps it for a new empty list, so its contents depend on which
        /// of the two ran last.
        /// </summary>
        public ArrayList Accounts;
		#endregion
		#region Definitions
        /// <summary>
        /// Holds the idMail of the last account row a loader read. GetPopAccounts and
        /// GetIMAPAccounts also overwrite it with the last id they list.
        /// </summary>
        public int AccountId
        {
            get { return _accountId; }
            set { _accountId = value; }
        }
        public string AccountType
        {
            get { return _accounttype; }
            set { _accounttype = value; }
        }
        public string FriendlyName
        {
            get { return _friendlyName; }
            set { _friendlyName = value; }
        }
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        public string ServerName
        {
            get { return _serverName; }
            set { _serverName = value; }
        }
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        /// <summary>
        /// Kept as the raw text of the strSSL column, with no conversion to bool.
        /// </summary>
        public string SSL
        {
            get { return _ssl; }
            set { _ssl = value; }
        }
        /// <summary>
        /// This and the alert and interval values below come from the settings table and are set
        /// only by GetDefaultSettings and GetSettings. Clear leaves them alone.
        /// </summary>
        public string AutoCheck
        {
            get { return _autoCheck; }
            set { _autoCheck = value; }
        }
        public int Interval
        {
            get { return _interval; }
            set { _interval = value; }
        }
        public string Alert
        {
            get { return _alert; }
            set { _alert = value; }
        }
        public string AlertMessage
        {
            get { return _alertMessage; }
            set { _alertMessage = value; }
        }

        /// <summary>
        /// Only GetShowName fills this. GetDefaultSettings and GetSettings read the same settings
        /// row but skip strShowName.
        /// </summary>
        public string ShowName
        {
            get { return _showName; }
            set { _showName = value; }
        }
        /// <summary>
        /// The raw text of strDefault. GetDefaultSettings looks for the exact text 'True' when it
        /// picks the default account.
        /// </summary>
        public string Default
        {
            get { return _default; }
            set { _default = value; }
        }

        public string ShowAlert
        {
            get { return _showAlert; }
            set { _showAlert = value; }
        }

        public string MessageId
        {
            get { return _messageID; }
            set { _messageID = value; }
        }

        public bool PlaySound
        {
            get { return _playSound; }
            set { _playSound = value; }
        }
		#endregion

		#region Base Functions
		/// <summary>
		/// Open must run first, because GetDefaultSettings queries tables that Open creates through
		/// CreateTables.
		/// </summary>
		public IMAPMailDatabase()
		{
			Open();
			GetDefaultSettings();
		}
        /// <summary>
        /// Lets Dispose close the connection only once, so a second call does nothing.
        /// </summary>
        private bool disposed = false;
        #endregion

		#region Base Tag Routines

        /// <summary>
        /// The single connection every query goes through. Open replaces it and Dispose sets it to
        /// null.
        /// </summary>
        private SQLiteClient m_db;

		// Open database
        [MethodImpl(MethodImplOptions.Synchronized)]
        void Open()
		{
			try
			{
				// Create/Open tag database
				if (m_db != null)
				{
					// Closes a connection already held before a new one is made, so calling Open
					// again does not leave two handles open on the file.
					try
					{
						m_db.Close();
						m_db.Dispose();
						Log.Warn("IMAPMail:Open: Disposing current instance.");
					}
					catch (Exception ex)
					{
						Log.Error("IMAPMail:Open: Error Disposing Database: " + ex.Message);
					}
				}
				try
				{
					// CreateDirectory does nothing when the folder already exists. If it fails,
					// the error is logged and the code still tries to open the file.
					Directory.CreateDirectory(Config.GetFolder(Config.Dir.Database));
				}
				catch (Exception ex)
				{

					Log.Error("IMAPMail:Open: Error Opening Database: " + ex.Message);
				}
				m_db = new SQLiteClient(Config.GetFile(Config.Dir.Database, @"eMail.db3"));
                // While another user holds the file locked, the client retries up to 10 times,
                // waiting 100 between tries, rather than failing on the first busy answer.
                m_db.BusyRetries = 10;
                m_db.BusyRetryDelay = 100;

				// Set some pragma
                DatabaseUtility.SetPragmas(m_db);

				// Check if tables exist
				CreateTables();
			}
			catch (Exception exm)
			{
				// Database corrupted?
				Log.Error("IMAPMail:Open: Database exception err:{0} stack:{1}", exm.Message, exm.StackTrace);
			}
		}
        /// <summary>
        /// Resets only the account fields. The settings fields, the show name and the message id
        /// keep their values.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Clear()
        {
            _accountId = -1;
            _accounttype = "";
            _friendlyName = "";
            _serverName = "";
            _userName = "";
            _password = "";
            _ssl = "";
            _default = "";
        }

        /// <summary>
        /// Reads the first row of settings. With no row it returns "" and leaves _showName as it
        /// was.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public string GetShowName()
        {
            string strSQL = "select * from settings";
            SQLiteResultSet results = m_db.Execute(strSQL);
            if (results != null && results.Rows.Count > 0)
                {
                _showName = DatabaseUtility.Get(results, 0, "strShowName").ToString();
                return _showName;
                }
            return "";
        }
     
        // Get account settings from database
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetDefaultSettings()
        {
            // The default flag is compared as the exact text 'True', which matches what
            // AddAccountSettings stores when it is passed "True". A row cleared by
            // AddAccountSettings holds 'False'.
            string strSQL = "select * from accountsettings where strDefault = 'True'";
            SQLiteResultSet results = m_db.Execute(strSQL);
            if (results != null && results.Rows.Count > 0)
            {
                    _accountId = Int32.Parse(DatabaseUtility.Get(results, 0, "idMail").ToString());
                    _accounttype = DatabaseUtility.Get(results, 0, "strAccountType").ToString();
                    _friendlyName = DatabaseUtility.Get(results, 0, "strFriendlyName").ToString();
                    _serverName = DatabaseUtility.Get(results, 0, "strIMAPServer").ToString();
                    _userName = DatabaseUtility.Get(results, 0, "strUsername").ToString();
                    _password = DatabaseUtility.Get(results, 0, "strPassword").ToString();
                    _ssl = DatabaseUtility.Get(results, 0, "strSSL").ToString();
                    _default = DatabaseUtility.Get(results, 0, "strDefault").ToString();
            }
            else
            {
             // With no row flagged default, it falls back to whatever row SQLite returns first. If
             // the table is empty, the account fields keep their earlier values.
             strSQL = "select * from accountsettings";
             results = m_db.Execute(strSQL);
             if (results != null && results.Rows.Count > 0)
             {
                 _accountId = Int32.Parse(DatabaseUtility.Get(results, 0, "idMail").ToString());
                 _accounttype = DatabaseUtility.Get(results, 0, "strAccountType").ToString();
                 _friendlyName = DatabaseUtility.Get(results, 0, "strFriendlyName").ToString();
                 _serverName = DatabaseUtility.Get(results, 0, "strIMAPServer").ToString();
                 _userName = DatabaseUtility.Get(results, 0, "strUsername").ToString();
                 _password = DatabaseUtility.Get(results, 0, "strPassword").ToString();
                 _ssl = DatabaseUtility.Get(results, 0, "strSSL").ToString();
                 _default = DatabaseUtility.Get(results, 0, "strDefault").ToString();
             }
            }
            // AddSettings deletes all rows before it inserts, so this table is expected to hold
            // one row, and only row 0 is read.
            strSQL = "select * from settings";
            results = m_db.Execute(strSQL);
            if (results != null && results.Rows.Count > 0)
            {
                _autoCheck = DatabaseUtility.Get(results, 0, "strAutoCheck").ToString();
                // iInterval is an integer column, so its text parses with Int32.Parse. A row with
                // an empty value would throw here.
                _interval = Int32.Parse(DatabaseUtility.Get(results, 0, "iInterval").ToString());
                _alert = DatabaseUtility.Get(results, 0, "strAlert").ToString();
                _alertMessage = DatabaseUtility.Get(results, 0, "strAlertMessage").ToString();
                _showAlert = DatabaseUtility.Get(results, 0, "strShowAlert").ToString();
                // bool.Parse accepts "True" or "False" in any case, as written by AddSettings. Any
                // other text throws FormatException.
                _playSound = bool.Parse(DatabaseUtility.Get(results, 0, "strPlaySound").ToString());
            }
        }

        // Get account settings from database
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetSettings()
        {
            // Same as GetDefaultSettings, but it always takes the first account row SQLite returns
            // and ignores the default flag.
            string strSQL = "select * from accountsettings";
            SQLiteResultSet results = m_db.Execute(strSQL);
            if (results != null && results.Rows.Count > 0)
            {
                _accountId = Int32.Parse(DatabaseUtility.Get(results, 0, "idMail").ToString());
                _accounttype = DatabaseUtility.Get(results, 0, "strAccountType").ToString();
                _friendlyName = DatabaseUtility.Get(results, 0, "strFriendlyName").ToString();
                _serverName = DatabaseUtility.Get(results, 0, "strIMAPServer").ToString();
                _userName = DatabaseUtility.Get(results, 0, "strUsername").ToString();
                _password = DatabaseUtility.Get(results, 0, "strPassword").ToString();
                _ssl = DatabaseUtility.Get(results, 0, "strSSL").ToString();
                _default = DatabaseUtility.Get(results, 0, "strDefault").ToString();
            }
            strSQL = "select * from settings";
            results = m_db.Execute(strSQL);
            if (results != null && results.Rows.Count > 0)
            {
                _autoCheck = DatabaseUtility.Get(results, 0, "strAutoCheck").ToString();
                _interval = Int32.Parse(DatabaseUtility.Get(results, 0, "iInterval").ToString());
                _alert = DatabaseUtility.Get(results, 0, "strAlert").ToString();
                _alertMessage = DatabaseUtility.Get(results, 0, "strAlertMessage").ToString();
                _showAlert = DatabaseUtility.Get(results, 0, "strShowAlert").ToString();
                _playSound = bool.Parse(DatabaseUtility.Get(results, 0, "strPlaySound").ToString());
            }
        }

        // Get all POP3 messages from database
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<PopMessage> GetPopMessages(int iAccount)
        {
            // Soft deletion moves strDeleted from 'false' at insert, to 'True' (PopDeleteMsg),
            // then to 'Deleted' (PopClearDeleteMsg). PopUnDeleteMsg sets it to 'False'. This query
            // drops both deleted states, so 'false' and 'False' rows are both listed.
            string strSQL = "select * from popmessages where strDeleted <> 'True' and  strDeleted <> 'Deleted' and iAccount = " + iAccount + " order by strDate asc";
            SQLiteResultSet results = m_db.Execute(strSQL);
            // With no matching rows the list comes back empty, never null.
            List<PopMessage> MyPopMsgs = new List<PopMessage>();
            if (results != null && results.Rows.Count > 0)
            {
                for (int i = 0; i < results.Rows.Count; i++)
                {
                    PopMessage mPopMessage = new PopMessage();
                    mPopMessage.ID = Int32.Parse(DatabaseUtility.Get(results, i, "idMail").ToString());
                    mPopMessage.MsgID = Int32.Parse(DatabaseUtility.Get(results, i, "msgId").ToString());
                    mPopMessage.MessageId = DatabaseUtility.Get(results, i, "messageID").ToString();
                    // strNew holds "True"/"False" from IsNew.ToString() at insert, or
                    // 'false'/'True' from the mark methods. bool.Parse ignores case, so all of
                    // these parse.
                    mPopMessage.IsNew = bool.Parse(DatabaseUtility.Get(results, i, "strNew").ToString());
                    mPopMessage.FromAddress = DatabaseUtility.Get(results, i, "strFromAddress").ToString();
                    mPopMessage.ToAddress = DatabaseUtility.Get(results, i, "strToAddress").ToString();
                    mPopMessage.FromDisplay = DatabaseUtility.Get(results, i, "strFromDisplay").ToString();
                    mPopMessage.ToDisplay = DatabaseUtility.Get(results, i, "strToDisplay").ToString();
                    mPopMessage.Subject = DatabaseUtility.Get(results, i, "strSubject").ToString();
                    // strDate holds the DateTime's default string form as written by AddPopMsg,
                    // and it is parsed back with DateTime.Parse under the current culture.
                    mPopMessage.Date = DateTime.Parse(DatabaseUtility.Get(results, i, "strDate").ToString());
                    mPopMessage.Body = DatabaseUtility.Get(results, i, "strBody").ToString();
                    MyPopMsgs.Add(mPopMessage);
                }
            }
            return MyPopMsgs;
        }

        // Get all POP3 messages from database that are marked as deleted
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<PopMessage> GetDeletedPopMessages(int iAccount)
        {
            // Lists only rows in the 'True' state, meaning deleted but not yet cleared. idMail is
            // an integer primary key assigned on insert, so descending order puts the latest
            // inserted first.
            string strSQL = "select * from popmessages where strDeleted = 'True' and iAccount = " + iAccount + " order by idMail desc";
            SQLiteResultSet results = m_db.Execute(strSQL);
            List<PopMessage> MyPopMsgs = new List<PopMessage>();
            if (results != null && results.Rows.Count > 0)
            {
                for (int i = 0; i < results.Rows.Count; i++)
                {
                    PopMessage mPopMessage = new PopMessage();
                    mPopMessage.ID = Int32.Parse(DatabaseUtility.Get(results, i, "idMail").ToString());
                    mPopMessage.MsgID = Int32.Parse(DatabaseUtility.Get(results, i, "msgId").ToString());
                    mPopMessage.MessageId = DatabaseUtility.Get(results, i, "messageID").ToString();
                    mPopMessage.IsNew = bool.Parse(DatabaseUtility.Get(results, i, "strNew").ToString());
                    mPopMessage.FromAddress = DatabaseUtility.Get(results, i, "strFromAddress").ToString();
                    mPopMessage.ToAddress = DatabaseUtility.Get(results, i, "strToAddress").ToString();
                    mPopMessage.FromDisplay = DatabaseUtility.Get(results, i, "strFromDisplay").ToString();
                    mPopMessage.ToDisplay = DatabaseUtility.Get(results, i, "strToDisplay").ToString();
                    mPopMessage.Subject = DatabaseUtility.Get(results, i, "strSubject").ToString();
                    mPopMessage.Date = DateTime.Parse(DatabaseUtility.Get(results, i, "strDate").ToString());
                    mPopMessage.Body = DatabaseUtility.Get(results, i, "strBody").ToString();
                    MyPopMsgs.Add(mPopMessage);
                }
            }
            return MyPopMsgs;
        }

        // Get one POP3 message using ID
        [MethodImpl(MethodImplOptions.Synchronized)]
        public PopMessage GetPopMessage(int id)
        {
            // When no row matches, a blank PopMessage comes back and nothing is marked read. ID is
            // not copied onto the result here.
            string strSQL = "select * from popmessages where idMail = " + id ;
            SQLiteResultSet results = m_db.Execute(strSQL);
            PopMessage mPopMessage = new PopMessage();
            if (results != null && results.Rows.Count > 0)
            {
                mPopMessage.MsgID = Int32.Parse(DatabaseUtility.Get(results, 0, "msgId").ToString());
                mPopMessage.MessageId = DatabaseUtility.Get(results, 0, "messageID").ToString();
                mPopMessage.IsNew = bool.Parse(DatabaseUtility.Get(results, 0, "strNew").ToString());
                mPopMessage.FromAddress = DatabaseUtility.Get(results, 0, "strFromAddress").ToString();
                mPopMessage.ToAddress = DatabaseUtility.Get(results, 0, "strToAddress").ToString();
                mPopMessage.FromDisplay = DatabaseUtility.Get(results, 0, "strFromDisplay").ToString();
                mPopMessage.ToDisplay = DatabaseUtility.Get(results, 0, "strToDisplay").ToString();
                mPopMessage.Subject = DatabaseUtility.Get(results, 0, "strSubject").ToString();
                mPopMessage.Date = DateTime.Parse(DatabaseUtility.Get(results, 0, "strDate").ToString());
                mPopMessage.Body = DatabaseUtility.Get(results, 0, "strBody").ToString();
                // Reading a message marks it read as a side effect. The nested call takes the same
                // instance lock again, which Monitor allows, so it does not block.
                PopMarkRead(id);
            }
            return mPopMessage;
        }

        // Mark a POP3 message as read using ID
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void PopMarkRead(int id)
        {
        string strSQL = "";
        // begin and commit wrap the single update in its own transaction.
        strSQL = "begin";
        SQLiteResultSet results = m_db.Execute(strSQL);
          // String.Format gets a string with no placeholders here, so it returns the concatenated
          // text as is.
          strSQL = String.Format("update popmessages set strNew = 'false' where idMail = " + id);
          results = m_db.Execute(strSQL);
          if (results.Rows.Count > 0)
          {
              Log.Info("IMAPMail:AddPopMsg; Settings for account {0} has been added to database");
          }
          strSQL = "commit";
          results = m_db.Execute(strSQL);
        }
        // Mark all POP3 messages read using iAccount
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void PopMarkAllRead(int AccountId)
        {
            string strSQL = "";
            strSQL = "begin";
            m_db.Execute(strSQL);
            // Marks every row of the account, including rows in either deleted state.
            strSQL = String.Format("update popmessages set strNew = 'false' where iAccount = " + AccountId);
            m_db.Execute(strSQL);
            strSQL = "commit";
            m_db.Execute(strSQL);
        }

        // Mark a POP3 message as unread using ID
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void PopMarkUnRead(int id)
        {
            string strSQL = "";
            strSQL = "begin";
            SQLiteResultSet results = m_db.Execute(strSQL);
            // 'True' is the exact value GetPopNewMailCount filters on, so the message counts as
            // new again.
            strSQL = String.Format("update popmessages set strNew = 'True' where idMail = " + id);
            results = m_db.Execute(strSQL);
            if (results.Rows.Count > 0)
            {
                Log.Info("IMAPMail:AddPopMsg; Settings for account {0} has been added to database");
            }
            strSQL = "commit";
            results = m_db.Execute(strSQL);
        }

        // Delete POP3 message (mark as deleted) using ID
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void PopDeleteMsg(int id)
        {
            string strSQL = "";
            strSQL = "begin";
            SQLiteResultSet results = m_db.Execute(strSQL);
            // Soft delete: the row stays and shows in GetDeletedPopMessages until
            // PopClearDeleteMsg runs.
            strSQL = String.Format("update popmessages set strDeleted = 'True' where idMail = " + id);
            results = m_db.Execute(strSQL);
            if (results.Rows.Count > 0)
            {
                Log.Info("IMAPMail:AddPopMsg; Settings for account {0} has been added to database");
            }
            strSQL = "commit";
            results = m_db.Execute(strSQL);
        }

        /// <summary>
        /// Soft-deletes every message of an account given as text. For example, "3" parses to 3 and
        /// marks all rows with iAccount = 3. Text that is not a number makes Int32.Parse throw
        /// FormatException.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void PopDeleteMsg(string sAccount)
        {
            string strSQL = "";
            strSQL = "begin";
            SQLiteResultSet results = m_db.Execute(strSQL);
            strSQL = String.Format("update popmessages set strDeleted = 'True' where iAccount = " + Int32.Parse(sAccount));
            results = m_db.Execute(strSQL);
            if (results.Rows.Count > 0)
            {
                Log.Info("IMAPMail:AddPopMsg; Settings for account {0} has been added to database");
            }
            strSQL = "commit";
            results = m_db.Execute(strSQL);
        }

        // Delete All POP3 messages using AccountID
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void PopDeleteAllMsgs(int id)
        {
            string strSQL = "";
            strSQL = "begin";
            SQLiteResultSet results = m_db.Execute(strSQL);
            // Unlike the Pop delete methods, this removes the rows outright, so they cannot be
            // undeleted and no longer block re-adding in AddPopMsg.
            strSQL = String.Format("delete from popmessages where iAccount = " + id);
            results = m_db.Execute(strSQL);
            if (results.Rows.Count > 0)
            {
                Log.Info("IMAPMail:PopDeleteAllMsgs; All POP3 Messages Deleted");
            }
            strSQL = "commit";
            results = m_db.Execute(strSQL);
        }

      
        // Clear out all POP3 messages marked as deleted (mark as 'Deleted')
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void PopClearDeleteMsg()
        {
            string strSQL = "";
            strSQL = "begin";
            SQLiteResultSet results = m_db.Execute(strSQL);
            // Runs across all accounts. Rows move from 'True' to 'Deleted', so they drop out of
            // both message lists but stay in the table. The duplicate check in AddPopMsg does not
            // look at strDeleted, so a cleared message is not added again.
            strSQL = String.Format("update popmessages set strDeleted = 'Deleted' where strDeleted = 'True'");
            results = m_db.Execute(strSQL);
            if (results.Rows.Count > 0)
            {
                Log.Info("IMAPMail:AddPopMsg; Settings for account {0} has been added to database");
            }
            strSQL = "commit";
            results = m_db.Execute(strSQL);
        }

        // Undelte POP3 message (mark as not deleted) using ID
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void PopUnDeleteMsg(int id)
        {
            string strSQL = "";
            strSQL = "begin";
            SQLiteResultSet results = m_db.Execute(strSQL);
            // Writes 'False' with a capital F, while AddPopMsg starts rows at 'false'. Both pass
            // the <> 'True' and <> 'Deleted' filters, so the message shows in GetPopMessages
            // again.
            strSQL = String.Format("update popmessages set strDeleted = 'False' where idMail = " + id);
            results = m_db.Execute(strSQL);
            if (results.Rows.Count > 0)
            {
                Log.Info("IMAPMail:AddPopMsg; Settings for account {0} has been added to database");
            }
            strSQL = "commit";
            results = m_db.Execute(strSQL);
        }

        // Get account settings from database
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetAccount(string strFriendlyName)
        {
            // EscapeSql doubles each single quote so the name stays inside the literal; for
            // example a'b becomes a''b. Only the first matching row is loaded.
            string strSQL = "select * from accountsettings where strFriendlyName = '" + EscapeSql(strFriendlyName) + "'" ;
            SQLiteResultSet results = m_db.Execute(strSQL);
            if (results != null && results.Rows.Count > 0)
            {
                _accountId = Int32.Parse(DatabaseUtility.Get(results, 0, "idMail").ToString());
                _accounttype = DatabaseUtility.Get(results, 0, "strAccountType").ToString();
                _friendlyName = DatabaseUtility.Get(results, 0, "strFriendlyName").ToString();
                _serverName = DatabaseUtility.Get(results, 0, "strIMAPServer").ToString();
                _userName = DatabaseUtility.Get(results, 0, "strUsername").ToString();
                _password = DatabaseUtility.Get(results, 0, "strPassword").ToString();
                _ssl = DatabaseUtility.Get(results, 0, "strSSL").ToString();
                _default = DatabaseUtility.Get(results, 0, "strDefault").ToString();
            }
            else
            {
                // When no account matches, the account fields are reset the same way Clear does
                // it, so AccountId reads -1.
                _accountId = -1;
                _accounttype = "";
                _friendlyName = "";
                _serverName = "";
                _userName = "";
                _password = "";
                _ssl = "";
                _default = "";
            }
        }

        // Get account settings from database
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetAccount(int iAccount)
        {
            // Looks the account up by its integer key, giving at most one row. A miss resets the
            // fields below.
            string strSQL = "select * from accountsettings where idMail = " + iAccount;
            SQLiteResultSet results = m_db.Execute(strSQL);
            if (results != null && results.Rows.Count > 0)
            {
                _accountId = Int32.Parse(DatabaseUtility.Get(results, 0, "idMail").ToString());
                _accounttype = DatabaseUtility.Get(results, 0, "strAccountType").ToString();
                _friendlyName = DatabaseUtility.Get(results, 0, "strFriendlyName").ToString();
                _serverName = DatabaseUtility.Get(results, 0, "strIMAPServer").ToString();
                _userName = DatabaseUtility.Get(results, 0, "strUsername").ToString();
                _password = DatabaseUtility.Get(results, 0, "strPassword").ToString();
                _ssl = DatabaseUtility.Get(results, 0, "strSSL").ToString();
                _default = DatabaseUtility.Get(results, 0, "strDefault").ToString();
            }
            else
            {
                _accountId = -1;
                _accounttype = "";
                _friendlyName = "";
                _serverName = "";
                _userName = "";
                _password = "";
                _ssl = "";
                _default = "";
            }
        }

        // Get all accounts from database
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList GetAccounts()
        {
            // A new list is built on each call. With no accounts it returns that empty list.
            Accounts = new ArrayList();
            string strSQL = "select * from accountsettings";
            SQLiteResultSet results = m_db.Execute(strSQL);
            if (results != null && results.Rows.Count > 0)
            {
                int i = 0;
                foreach (SQLiteResultSet.Row row in results.Rows)
                {
                    // As a side effect, _friendlyName and _userName end up holding the values of
                    // the last row listed.
                    _friendlyName = DatabaseUtility.Get(results, i, "strFriendlyName").ToString();
                    _userName = DatabaseUtility.Get(results, i, "strUsername").ToString();
                    // Each entry is friendly name, " - ", then user name; for example "Home" and
                    // "user1" give "Home - user1".
                    Accounts.Add(_friendlyName + " - " + _userName);
                    i++;
                }
                return Accounts;
            }
            return Accounts;
        }

        // Delete account by friendly name from database
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void DeleteAccount(string strFriendlyName)
        {
            string strSQL = "";
            strSQL = "begin";
            SQLiteResultSet results = m_db.Execute(strSQL);
            // Removes every account row with that exact name. popmessages rows that point at the
            // account's idMail are not touched.
            strSQL = "delete from accountsettings where strFriendlyName = '" + EscapeSql(strFriendlyName) + "'";
            results = m_db.Execute(strSQL);
            if (results.Rows.Count > 0)
            {
                Log.Info("IMAPMail:DeleteAccount; Account {0} has been deleted from the database", strFriendlyName);
            }
            strSQL = "commit";
            results = m_db.Execute(strSQL);
        }
  
        // Get list of POP3 accounts
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<int> GetPopAccounts()
        {
            List<int> MyAccounts = new List<int>();
            // Only rows whose type is exactly the text 'POP3' are returned. The list is empty, not
            // null, when none match.
            string strSQL = "select * from accountsettings where strAccountType = 'POP3'";
            SQLiteResultSet results = m_db.Execute(strSQL);
            if (results != null && results.Rows.Count > 0)
            {
                int i = 0;
                foreach (SQLiteResultSet.Row row in results.Rows)
                {
                    // Writes into the shared _accountId, so after the loop AccountId holds the
                    // last listed id.
                    _accountId = Int32.Parse(DatabaseUtility.Get(results, i, "idMail").ToString());
                    MyAccounts.Add(_accountId);
                    i++;
                }
                return MyAccounts;
            }
            return MyAccounts;
        }

        // Get list of IMAP accounts
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<int> GetIMAPAccounts()
        {
            List<int> MyAccounts = new List<int>();
            // Same as GetPopAccounts but for type text 'IMAP', and with the same side effect on
            // _accountId.
            string strSQL = "select * from accountsettings where strAccountType = 'IMAP'";
            SQLiteResultSet results = m_db.Execute(strSQL);
            if (results != null && results.Rows.Count > 0)
            {
                int i = 0;
                foreach (SQLiteResultSet.Row row in results.Rows)
                {
                    _accountId = Int32.Parse(DatabaseUtility.Get(results, i, "idMail").ToString());
                    MyAccounts.Add(_accountId);
                    i++;
                }
                return MyAccounts;
            }
            return MyAccounts;
        }

        // A routine to return the number of unread POP3 messages in the account
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int GetPopNewMailCount()
        {
            Accounts = new ArrayList();
            // Counts new messages over all accounts, leaving out both deleted states. The count is
            // the number of rows fetched, so every matching row is read to count it.
            string strSQL = "select * from popmessages where strNew = 'True' and strDeleted <> 'True' and strDeleted <> 'Deleted'";
            SQLiteResultSet results = m_db.Execute(strSQL);
            if (results != null && results.Rows.Count > 0)
            {
                return results.Rows.Count;
            }
            return 0;
        }

        // Add POP3 message to database
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int AddPopMsg(int iAccount, int msgID, string messageID, bool IsNew, string ToAddress, string FromAddress, string ToDisplay, string FromDisplay, string Subject, DateTime Date, string Body)
		{
            string strSQL;
            // A message counts as a duplicate when the sender address, the date text and the
            // account all match. The address is cleaned and the Date formatted the same way here
            // as in the insert below, so the strings agree.
            strSQL = "select msgId from popmessages where strFromAddress = '" + EscapeSql(CleanInput(FromAddress)) + "' and strDate = '" + Date +"' and iAccount = " + iAccount;
            SQLiteResultSet results = m_db.Execute(strSQL);
            // A duplicate returns -1, which is also the result on a failed insert. 1 means a row
            // was added.
            if (results.Rows.Count > 0)
            {
                //This POP message is already in the database for the selected account
                return -1;
            }
            // If the insert throws, the open transaction is rolled back and -1 is returned.
            try
            {
                strSQL = "begin";
                results = m_db.Execute(strSQL);
                // A null idMail lets SQLite assign the next key, and strDeleted starts as 'false'.
                // Subject and body go through CleanInput and then RemoveEmailSpecialCharacters.
                // For example, He said "hi" it's becomes He said  hi  its. messageID is escaped
                // instead, so its quotes are kept. Quoted numbers such as '5' are stored as
                // integers because of the column's integer affinity.
                strSQL = String.Format("insert into popmessages (idMail, iAccount, msgId, messageID, strNew, strToAddress, strFromAddress, strToDisplay, strFromDisplay, strSubject, strDate, strBody, strDeleted) values(null, {0}, '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}')", iAccount, msgID, EscapeSql(messageID), IsNew.ToString(), CleanInput(ToAddress), CleanInput(FromAddress), CleanInput(ToDisplay), CleanInput(FromDisplay), RemoveEmailSpecialCharacters(CleanInput(Subject)), Date, RemoveEmailSpecialCharacters(CleanInput(Body)), "false");
                results = m_db.Execute(strSQL);
                strSQL = "commit";
                results = m_db.Execute(strSQL);
                return 1;
            }
            catch (Exception ex)
            {
                Log.Error("IMAPMail:AddPopMsg; Error: " + ex.Message);
                strSQL = "rollback";
                results = m_db.Execute(strSQL); 
                return -1;
            }
		}
        /// <summary>
        /// Drops every apostrophe and turns each double quote into a space. For example, "Sales"
        /// &lt;x@y&gt; becomes  Sales  &lt;x@y&gt;. A null argument throws NullReferenceException
        /// from Replace.
        /// </summary>
        private string CleanInput(string strIn)
        {
            // Replace invalid characters with empty strings.
            strIn = strIn.Replace("'", "");
            // Replace the " sign with a empty char so existing message read do not report to strange.
            strIn = strIn.Replace('\"', ' ');
            return strIn;
        }

        // Double single quotes so a value can be used inside a quoted SQL literal
        private static string EscapeSql(string value)
        {
            // Null passes through unchanged. String concatenation and Format then turn it into
            // empty text inside the quotes. For example, it's becomes it''s.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Removes both quote kinds outright, while CleanInput turns double quotes into spaces.
        /// Applied after CleanInput, it has no quotes left to remove.
        /// </summary>
        public static string RemoveEmailSpecialCharacters(string str)
        {
            // Replace invalid characters with empty strings.
            str = str.Replace("'", "");
            return str.Replace("\"", "");
        }

        /// <summary>
        /// A whitelist filter. The output can never be longer than the input, so a buffer of the
        /// input's length is enough. It keeps CR, LF, ASCII letters and digits, and the characters
        /// . _ space &lt; &gt; , = only. For example, "Re: a@b!\r\n" becomes "Re ab\r\n".
        /// </summary>
        public static string RemoveSpecialCharacters(string str)
        {
            char[] buffer = new char[str.Length];
            int index = 0;
            int i = 0;
            foreach (char c in str)
            {
                // i moves in step with the foreach, so str[i] is always the same character as c.
                if (str[i].ToString() == "\r" || str[i].ToString()=="\n")
                {
                    buffer[index] = c;
                    index++;
                } 
                else if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') ||
                    (c >= 'a' && c <= 'z') || (c == '.' || c == '_') || (c == ' ') || (c == '.') ||
                    (c == '_') || (c == ' ') || (c == '<') || (c == '>') || (c == '_') ||
                    (c == ' ') || (c == ',') || (c == '=')) 
                {
                    buffer[index] = c;
                    index++;
                }
                i++;
            }
            // Only the first index characters of the buffer were filled, so only those go into the
            // result.
            return new string(buffer, 0, index);
        }

        // Save account settings to database
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int AddAccountSettings(int accountId, string strAccountType, string strFriendlyName, string strIMAPServer, string strUserName, string strPassword, string strSSL, string strDefault)
		{
            string strSQL;
            SQLiteResultSet results;
            // Boolean.Parse accepts "true"/"false" in any case and throws on other text. When the
            // new account is the default, the first row whose strDefault equals the given text is
            // set to 'False', so at most one row stays flagged.
            if (Boolean.Parse(strDefault))
            {
                strSQL = "select * from accountsettings where strDefault = '" + strDefault + "'";
                results = m_db.Execute(strSQL);
                if (results.Rows.Count > 0)
                {
                    int id = Int32.Parse(DatabaseUtility.Get(results, 0, "idMail").ToString());
                    strSQL = "begin";
                    results = m_db.Execute(strSQL);
                    strSQL = String.Format("update accountsettings set strDefault = 'False'  where idMail = " + id);
                    results = m_db.Execute(strSQL);
                    strSQL = "commit";
                    results = m_db.Execute(strSQL);
                }
            }

            // A positive id updates that row in place. 0 or -1 (the value AccountId holds with no
            // account loaded) inserts a new row instead.
            if (accountId > 0)
            {
                strSQL = "begin";
                results = m_db.Execute(strSQL);
                // The loaders read strUsername while this writes strUserName. SQLite column names
                // ignore case, so both refer to the same column.
                strSQL = "update accountsettings set strAccountType = '" + EscapeSql(strAccountType) + "', strFriendlyName = '" + EscapeSql(strFriendlyName) + "' , strIMAPServer = '" + EscapeSql(strIMAPServer) + "' , strUserName = '" + EscapeSql(strUserName) + "' , strPassword = '" + EscapeSql(strPassword) + "' , strSSL = '" + EscapeSql(strSSL) + "', strDefault = '" + EscapeSql(strDefault) + "'  where idMail = " + accountId;
                results = m_db.Execute(strSQL);
                strSQL = "commit";
                results = m_db.Execute(strSQL);
            }
            else
            {
                strSQL = "begin";
                results = m_db.Execute(strSQL);
                strSQL = String.Format("insert into accountsettings (idMail, strAccountType, strFriendlyName, strIMAPServer, strUserName, strPassword, strSSL, strDefault) values(null, '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}')", EscapeSql(strAccountType), EscapeSql(strFriendlyName), EscapeSql(strIMAPServer), EscapeSql(strUserName), EscapeSql(strPassword), EscapeSql(strSSL), EscapeSql(strDefault));
                results = m_db.Execute(strSQL);
                if (results.Rows.Count > 0)
                {
                    Log.Info("IMAPMail:AddSettings; Settings for account {0} has been added to database", strFriendlyName);
                }
                strSQL = "commit";
                results = m_db.Execute(strSQL);
            }
            // After the insert branch this is the idMail SQLite assigned to the new account row.
            return m_db.LastInsertID();
		}
        // Save general settings to database
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int AddSettings(string strShowName, string strAutoCheck, int iInterval, string strAlert, string strAlertMessage, string strShowAlert, bool bPlaySound)
        {
            string strSQL;
            SQLiteResultSet results;
            // Keeps one settings row. Old rows are deleted and committed first, then the new row
            // is inserted in a second transaction, so the table is empty for a moment between the
            // two.
            strSQL = "select * from settings";
            results = m_db.Execute(strSQL);
            if (results.Rows.Count > 0)
            {
                strSQL = "begin";
                results = m_db.Execute(strSQL);
                strSQL = "delete from settings";
                results = m_db.Execute(strSQL);
                strSQL = "commit";
                results = m_db.Execute(strSQL);
            }
            strSQL = "begin";
            results = m_db.Execute(strSQL);
            // iInterval is quoted, yet it is stored as an integer because of column affinity.
            // bPlaySound.ToString() gives "True" or "False", which GetDefaultSettings reads back
            // with bool.Parse.
            strSQL = String.Format("insert into settings (idMail, strShowName, strAutoCheck, iInterval, strAlert, strAlertMessage, strShowAlert, strPlaySound ) values(null, '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}')", EscapeSql(strShowName), EscapeSql(strAutoCheck), iInterval, EscapeSql(strAlert), EscapeSql(strAlertMessage), EscapeSql(strShowAlert), bPlaySound.ToString());
            results = m_db.Execute(strSQL);
            if (results.Rows.Count > 0)
            {
                Log.Info("IMAPMail:AddSettings; Settings for account {0} has been added to database", strShowName);
            }
            strSQL = "commit";
            results = m_db.Execute(strSQL);
            return m_db.LastInsertID();
        }
		// Create tables if not existing
        [MethodImpl(MethodImplOptions.Synchronized)]
        bool CreateTables()
		{
			// Without a connection no table can be made, so it returns false at once.
			if (m_db == null)
				return false;
            // Column names here must match the names the loader and writer methods use when they
            // read and write these tables.
            DatabaseUtility.AddTable(m_db, "accountsettings", "CREATE TABLE accountsettings ( idMail integer primary key, strAccountType text, strFriendlyName text, strIMAPServer text, strUsername text, strPassword text, strSSL text, strDefault text)");
            DatabaseUtility.AddTable(m_db, "settings", "CREATE TABLE settings ( idMail integer primary key, strShowName text, strAutoCheck text, iInterval integer, strAlert text, strAlertMessage text, strShowAlert text, strPlaySound text)");
            // A column declared DateTime gets NUMERIC affinity in SQLite. Date strings that do not
            // look like numbers are still stored as text, which is what DateTime.Parse reads back.
            DatabaseUtility.AddTable(m_db, "popmessages", "CREATE TABLE popmessages ( idMail integer primary key, iAccount integer,  msgId integer, messageID text, strNew text, strFromAddress text, strToAddress text, strFromDisplay text, strToDisplay text, strSubject text, strDate DateTime, strBody text, strDeleted text)");
            return true;
		}

        public void Dispose()
        {
            // Repeat calls are ignored. Errors from Close or Dispose are swallowed, and m_db is
            // cleared afterwards either way.
            if (!this.disposed)
            {
                this.disposed = true;
                if (m_db != null)
                {
                    try
                    {
                        m_db.Close();
                        m_db.Dispose();
                    }
                    catch (Exception) { }
                    m_db = null;
                }
            }
        }
		#endregion
	}
}
