/*
 * Shows the mail of one account at a time in a GUI window: its folders in one list and a page of
 * messages in the other. Opening the window reads the current account from the database object and
 * either connects an IMAP client (INBOX first, subfolders indented by two spaces) or shows fixed
 * Inbox and Deleted Items folders for POP3 messages held in the database. Folder clicks, key
 * presses and the context menus route through GetMessages or PostPopMessages, GetMessage and the
 * option dialogs, which share the current folder label, the IMAP folder handle and the page
 * counter. The Processor started in Init keeps an overall unread total and per-IMAP-mailbox unread
 * counts; every read, unread, delete and move path here adjusts them by hand, and ShowAlert
 * publishes them as skin properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

using InterIMAP.Threads;
using InterIMAP.Localizations;
using InterIMAP.Database;
using InterIMAP.Synchronous;
using InterIMAP.Modules;
using Message = InterIMAP.Modules.Message;

using MediaPortal.Dialogs;
using MediaPortal.GUI.Library;
using MediaPortal.Configuration;

namespace InterIMAP
{
    /// <summary>
    /// Names the two embedded images shown for this plugin when it is enabled and disabled.
    /// </summary>
    [PluginIcons("InterIMAP.Plugin.emailImage.png", "InterIMAP.Plugin.emailImageDisabled.png")]
    public class IMAPMail : GUIWindow, ISetupForm
    {
        //Public Control Variables
        [SkinControlAttribute(52)]
        protected GUIListControl lstAccountFolders = null;
        /// <summary>
        /// Message list, bound to skin control 50. Each item's ItemId holds the IMAP UID or the
        /// POP3 message ID, and the lookups in GetMessage and the menus depend on that.
        /// </summary>
        [SkinControlAttribute(50)]
        protected GUIListControl lstMessages = null;
        /// <summary>
        /// Label bound to skin control 60; GetMessage shows it once a message is opened, and moving
        /// up or down in the message list hides it again.
        /// </summary>
        [SkinControlAttribute(60)]
        protected GUIFadeLabel lblSubject = null;

        //Public Variables
        public delegate void AddToListbox(Higuchi.Net.Pop3.Pop3Message inMessage);
        /// <summary>
        /// Scratch item reused by every method that builds list entries, so after a build it still
        /// refers to the last entry added.
        /// </summary>
        private GUIListItem lItem = null;
        /// <summary>
        /// Label of the folder on screen. IMAP subfolder labels keep their two-space prefix, which
        /// GetMessage relies on to find the parent; POP3 code compares it with the localized Inbox
        /// and Deleted Items strings.
        /// </summary>
        protected string _currentFolder;
        /// <summary>
        /// One-based IMAP page number. Page n covers sorted positions (n-1)*_imapCount up to
        /// n*_imapCount; it is reset to 1 on every folder or account change.
        /// </summary>
        protected int _emailCounter;
        /// <summary>
        /// Message count of the IMAP folder last loaded; the options menu compares it with the
        /// current page end to decide whether to offer a next page.
        /// </summary>
        protected int _iTotalMessages;
        /// <summary>
        /// Either "IMAP" or "POP3", as stored for the account; it stays empty until the page loads,
        /// and an empty value matches no case in the switches that use it.
        /// </summary>
        private string _accountType = "";
        private IMAPClient _iClient;
        /// <summary>
        /// Folder that GetMessages or GetMessage last resolved; delete, search, move and copy act
        /// on it.
        /// </summary>
        private IMAPFolder _iFolderSingle;
        private IMAPConfig _config;

        //Storage Variables
        private string _currentAccount = "";
        /// <summary>
        /// Besides queries, this object holds a current account: GetAccount loads it, and
        /// AccountType, ServerName, AccountId and the other properties then describe that account.
        /// Loading another account changes what every later read returns.
        /// </summary>
        protected IMAPMailDatabase _data = new IMAPMailDatabase();
        /// <summary>
        /// Account ID used by the POP3 queries; it is -1 until a POP3 account is shown or picked.
        /// </summary>
        private int _currentAccountId = -1;

        /// <summary>
        /// Thread of the background processor, copied in Init. The force-check menu entries
        /// interrupt it and DeInit stops it.
        /// </summary>
        public Thread msgThread = null;
        /// <summary>
        /// Holds the shared unread state: iMailCount is the overall total, iIMAPMailbox lists
        /// account IDs and iIMAPMailCount holds the count for the mailbox at the same index.
        /// </summary>
        public Processor msgProcessor = new Processor();
        /// <summary>
        /// Messages of the current IMAP folder; GetMessages sorts this collection in place, newest
        /// UID first.
        /// </summary>
        private IMAPMessageCollection _msgColl;

        /// <summary>
        /// Charset of the last encoded word DecodeMime met, read by HexDecoderEvaluator. It is not
        /// reset, so GetMessage's body decoding uses the charset of the last header it decoded, and
        /// ASCII only while the field is still empty.
        /// </summary>
        private string _charSet = "";

        /// <summary>
        /// Page size for IMAP message lists and the number shown in the next and previous menu
        /// entries.
        /// </summary>
        private int _imapCount = 25;

        #region Constructor/Destructor
        /// <summary>
        /// Empty; all setup happens in Init and OnPageLoad.
        /// </summary>
        public IMAPMail()
        {

        }

        ~IMAPMail()
        {
        }
        #endregion

        #region Inherited Methods
        /// <summary>
        /// Loads translations, starts the processor's background mail check and keeps its thread,
        /// then loads the window layout from the current skin folder. The result of Load is what
        /// this method reports.
        /// </summary>
        public override bool Init()
        {
            Log.Info("eMail:Init: IMAP eMail Loaded");
            //Initialize Localization
            InterIMAP.Localizations.Localization.Init();
            InterIMAP.Localizations.Localization.TranslateSkin();
            
            //Start processing messages
            msgProcessor.GetNewMessages();
            // Copies the processor's thread reference after the check has been started; DeInit and
            // the force-check menu entries act on this copy.
            msgThread = msgProcessor.msgThread;

            // The layout file is looked up inside the active skin's folder.
            return Load(GUIGraphicsContext.Skin + @"\IMAPeMail.xml");
        }

        /// <summary>
        /// Logs off an open IMAP session and stops the background check in three steps: the stop
        /// flag, an Interrupt to wake a waiting thread, then Abort.
        /// </summary>
        public override void DeInit()
        {
            // Only an IMAP account holds an open connection; POP3 messages come from the database.
            if (_accountType == "IMAP")
            {
                _iClient.Logoff();
            }
            msgProcessor.shouldStop = true;
            msgThread.Interrupt();
            msgThread.Abort(); 
            Log.Info("eMail:Init: IMAP eMail Exit");
            base.DeInit();
        }

        /// <summary>
        /// Builds the folder list for the account stored as current and shows its first folder. Any
        /// failure while connecting or listing is logged, and the window keeps whatever had been
        /// added by then.
        /// </summary>
        protected override void OnPageLoad()
        {
            // Hidden until a message is opened.
            lblSubject.Visible = false;
            _emailCounter = 1;
            // The type is read from the database object each time the page loads, so the window
            // follows whichever account is current there.
            _accountType = _data.AccountType;
            GUIPropertyManager.SetProperty("#header.label", "eMail");

            try
            {
                switch (_accountType)
                {
                    case "IMAP":
                        // The SSL setting is stored as a string; bool.Parse throws on anything but
                        // true or false, which lands in the catch below.
                        _config = new IMAPConfig(_data.ServerName, _data.UserName, _data.Password, bool.Parse(_data.SSL),
                        true, null);
                        _config.AutoGetMsgID = false;
                        _config.DebugMode = false;
                        _iClient = new IMAPClient(_config, null, 5);
                        // Folders are listed in the client's order, each followed directly by its
                        // subfolders.
                        foreach (IMAPFolder folder in _iClient.Folders)
                        {
                            lItem = new GUIListItem(folder.FolderName);
                            // INBOX goes to the top of the list and is loaded at once, so its
                            // messages are on screen when the page opens.
                            if (folder.FolderName == "INBOX")
                            {
                                lstAccountFolders.Insert(0, lItem);
                                GetMessages(folder.FolderName);
                            }
                            else
                            {
                                lstAccountFolders.Add(lItem);
                            }

                            // Subfolders go right after their parent, indented by ShowSubFolders.
                            if (folder.SubFolders.Count > 0)
                            {
                                ShowSubFolders(folder);
                            }
                        }
                        break;
                    // POP3 folders are two fixed entries whose localized labels PostPopMessages
                    // and the POP3 menu compare against.
                    case "POP3":
                        lItem = new GUIListItem(Localization.Inbox);
                        lstAccountFolders.Add(lItem);
                        lItem = new GUIListItem(Localization.DeletedItems);
                        lstAccountFolders.Add(lItem);
                        // Stores the account name and ID; PostPopMessages queries by this ID.
                        _currentAccount = _data.FriendlyName;
                        _currentAccountId = _data.AccountId;
                        PostPopMessages(Localization.Inbox);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Info("eMail:Init: IMAP eMail PageLoad Error: " + ex.Message);
            }

            // Set even when loading failed, from whichever account the database object holds.
            GUIPropertyManager.SetProperty("#account", _data.FriendlyName);
        }

        /// <summary>
        /// Logs off IMAP on leaving the window; OnPageLoad connects again when the window comes
        /// back.
        /// </summary>
        protected override void OnPageDestroy(int new_windowId)
        {
            if (_accountType == "IMAP")
            {
                _iClient.Logoff();
            }
            
            base.OnPageDestroy(new_windowId);
        }

        protected override void OnClicked(int controlId, GUIControl control, MediaPortal.GUI.Library.Action.ActionType actionType)
        {
            switch (controlId)
            {
                // 52 is the folder list's skin control ID, so this case handles a folder being
                // chosen.
                case 52:
                    // A new folder always starts on its first page.
                    _emailCounter = 1;
                    switch (_accountType)
                    {
                        case "IMAP":
                            // The label is passed as shown, including any two-space subfolder
                            // prefix that GetMessages uses to find the folder.
                            GetMessages(lstAccountFolders.SelectedListItem.Label);
                            break;
                        case "POP3":
                            PostPopMessages(lstAccountFolders.SelectedListItem.Label);
                            break;
                    }
                    break;
            }
            base.OnClicked(controlId, control, actionType);
        }
        #endregion

        #region Private Methods

        #region UI Methods
        /// <summary>
        /// Publishes the unread total: an image name while the count is non-zero, and a text of the
        /// count plus the configured alert message when the stored ShowAlert setting parses as
        /// true.
        /// </summary>
        private void ShowAlert()
        {
            if (msgProcessor.iMailCount == 0)
            { GUIPropertyManager.SetProperty("#new_mail", ""); }
            else
            { GUIPropertyManager.SetProperty("#new_mail", "NewMail.png"); }

            // The setting is stored as a string; bool.Parse throws on any other value.
            if (!bool.Parse(_data.ShowAlert))
            { GUIPropertyManager.SetProperty("#newEmail", " "); }
            else
            { GUIPropertyManager.SetProperty("#newEmail", msgProcessor.iMailCount + " " + msgProcessor.data.AlertMessage); }
        }

        /// <summary>
        /// Blanks the four headline properties after the selected message has been removed or
        /// moved.
        /// </summary>
        private void ClearMessage()
        {
            GUIPropertyManager.SetProperty("#emailSubject", "");
            GUIPropertyManager.SetProperty("#emailFrom", "");
            GUIPropertyManager.SetProperty("#emailAddress", "");
            GUIPropertyManager.SetProperty("#emailDate", "");
        }

        /// <summary>
        /// Opens the selected message: fills the subject, date, sender and body properties, updates
        /// the unread counters when the message was new, and shows the subject label. Errors are
        /// logged and the display keeps what had been set.
        /// </summary>
        private void GetMessage()
        {
            //Get the details of the selected message
            try
            {
                switch (_accountType)
                {
                    case "IMAP":
                        // A two-space prefix marks a subfolder, found through its parent's
                        // SubFolders by name; top-level folders are looked up by name alone.
                        if (_currentFolder.Substring(0, 2) == "  ")
                        {
                            _iFolderSingle = _iClient.Folders[GetParent(_currentFolder.Trim())].SubFolders[_currentFolder.Trim()];
                        }
                        else
                        {
                            _iFolderSingle = _iClient.GetSingleFolder(_currentFolder.Trim());
                        }
                        // Refreshes the folder's message IDs before the lookup by UID below.
                        _iFolderSingle.GetMessageIDs(false);

                        //Put the message summary in the attributes
                        IMAPMessage msg = _iFolderSingle.GetMessageByID(lstMessages.SelectedListItem.ItemId);

                        // The list icon is the only on-screen record of unread state. When it
                        // shows new mail, the total drops by one, and so does the count in every
                        // mailbox slot whose ID matches this account.
                        if (lstMessages.SelectedListItem.IconImage == "new_mail.png")
                        {
                            msgProcessor.iMailCount--;
                            for (int i = 0; i < msgProcessor.iIMAPMailbox.Count; i++)
                            {
                                if (msgProcessor.iIMAPMailbox[i] == _data.AccountId)
                                { msgProcessor.iIMAPMailCount[i]--; }
                            }
                            ShowAlert();
                        }

                        // The message is marked read on the server before its details are shown.
                        msg.MarkAsRead();
                        GUIPropertyManager.SetProperty("#subject", DecodeMime(msg.Subject));
                        GUIPropertyManager.SetProperty("#detaildate", msg.Date.ToShortDateString() + " " + msg.Date.ToShortTimeString());
                        // Each sender overwrites the same property, so the last one in the list is
                        // what shows; the display name is used when it decodes to non-empty text,
                        // otherwise the address.
                        foreach (IMAPMailAddress strAddress in msg.From)
                        { GUIPropertyManager.SetProperty("#detailfrom", (DecodeMime(strAddress.DisplayName) != "") ? DecodeMime(strAddress.DisplayName) : DecodeMime(strAddress.Address)); }

                        if (msg.BodyParts.Count > 0)
                        {
                            // Matches runs of "=XX" escapes; each run is decoded as a whole by
                            // HexDecoderEvaluator. Example: with a UTF-8 charset, "caf=C3=A9"
                            // becomes "café".
                            Regex reg = new Regex("(\\=([0-9A-F][0-9A-F]))+", RegexOptions.IgnoreCase);
                            string rep = reg.Replace(msg.BodyParts[0].TextData, new MatchEvaluator(HexDecoderEvaluator));
                            // Soft line breaks are removed after hex decoding; "=\r" is not a hex
                            // pair, so they survive the regex and go here.
                            string msgBody = rep.Replace("=\r\n", "");

                            // Only the first body part is shown, with HTML tags stripped.
                            GUIPropertyManager.SetProperty("#detailsummary", StripTags(msgBody));
                        }
                        else
                        {
                            GUIPropertyManager.SetProperty("#detailsummary", "");
                        }

                        lblSubject.Visible = true;
                        break;
                    case "POP3":
                        // The POP3 message comes from the database by the ID stored on the list
                        // item.
                        PopMessage pMsg = _data.GetPopMessage(lstMessages.SelectedListItem.ItemId);
                        GUIPropertyManager.SetProperty("#subject", pMsg.Subject);
                        GUIPropertyManager.SetProperty("#detaildate", pMsg.Date.ToString());
                        if (pMsg.Body.Length > 0)
                        {
                            // POP3 bodies only have soft line breaks removed before tags are
                            // stripped; no hex decoding is done here.
                            GUIPropertyManager.SetProperty("#detailsummary", StripTags(pMsg.Body.Replace("=\r\n", "")));
                        }
                        else
                        {
                            GUIPropertyManager.SetProperty("#detailsummary", "");
                        }

                        if (pMsg.FromDisplay != "")
                        {
                            GUIPropertyManager.SetProperty("#detailfrom", pMsg.FromDisplay);
                        }
                        else
                        {
                            GUIPropertyManager.SetProperty("#detailfrom", pMsg.FromAddress);
                        }

                        // For a new message the icon is cleared; the unread total drops only when
                        // the folder shown isn't Deleted Items.
                        if (pMsg.IsNew)
                        {
                            lstMessages.SelectedListItem.IconImage = "";
                            if (_currentFolder != Localization.DeletedItems)
                            {
                                msgProcessor.iMailCount--;
                                ShowAlert();
                            }
                        }

                        lblSubject.Visible = true;
                        break;
                }

                // Clears the new-mail icon for both account types once the message has been
                // opened.
                lstMessages.SelectedListItem.IconImage = "";
            }
            catch (Exception ex)
            {
                Log.Info("eMail:GetMessage: Error" + ex.Message);
            }

        }
        #endregion

        #region Get Mail Methods
        /// <summary>
        /// Loads one page of an IMAP folder: resolves the folder, reconciles the unread counters
        /// with the server, sorts the messages newest first, fetches headers for the page only and
        /// builds list items whose first entry fills the headline. Errors are logged and the list
        /// keeps what was added so far.
        /// </summary>
        private void GetMessages(string strFolder)
        {
            //Gets the full details of each message and displays it in the listbox. Also sets the first one up
            //in the attribute area
            GUIPropertyManager.SetProperty("#header.label", "eMail - " + strFolder);
            
            //Stuff for returning from a read email
            lstMessages.Clear();
            
            try
            {
                // Same folder resolution as in GetMessage: a two-space prefix means a subfolder
                // found through its parent.
                if (strFolder.Substring(0, 2) == "  ")
                {
                    _iFolderSingle = _iClient.Folders[GetParent(strFolder.Trim())].SubFolders[strFolder.Trim()];
                }
                else
                {
                    _iFolderSingle = _iClient.GetSingleFolder(strFolder.Trim());
                }
                _msgColl = _iFolderSingle.Messages;
                // UIDs of unread messages on the server; they are compared with each message's Uid
                // below.
                int[] iUnreadMessage = _iFolderSingle.GetNewMessageIDs(true);

                // Reconciles this account's unread count with the server. Only the first matching
                // slot is used. Example: total 7, slot 4, server reports 2 unread; the total
                // becomes 7 - 4 + 2 = 5 and the slot 2.
                for (int i = 0; i < msgProcessor.iIMAPMailbox.Count; i++)
                {
                    if (msgProcessor.iIMAPMailbox[i] == _data.AccountId)
                    {
                        if (iUnreadMessage.Length == msgProcessor.iIMAPMailCount[i])
                        { break; }
                        else
                        {
                            msgProcessor.iMailCount -= msgProcessor.iIMAPMailCount[i];
                            msgProcessor.iMailCount += iUnreadMessage.Length;
                            msgProcessor.iIMAPMailCount[i] = iUnreadMessage.Length;
                            break;
                        }

                    }
                }

                // Kept for the options menu, which offers a next page while this exceeds the
                // current page end.
                _iTotalMessages = _msgColl.Count;

                //re-do the sort
                for (int i = 1; i < _msgColl.Count; i++)
                {
                    // Bubble sort on UID, descending, so the newest messages come first; n
                    // messages take up to (n-1)² comparisons.
                    for (int j = 0; j < (_msgColl.Count - 1); j++)
                    {
                        if (_msgColl[j].Uid < _msgColl[j + 1].Uid)
                        {
                            IMAPMessage mTemp = _msgColl[j];
                            _msgColl[j] = _msgColl[j + 1];
                            _msgColl[j + 1] = mTemp;
                        }
                    }
                }

                // Page bounds. Example with 60 messages: page 2 gives 60 > 50, so start 25 and end
                // 50; page 3 gives 60 > 75 false, so start 50 and end 60. Both branches compute
                // the same start.
                int iStart;
                int iEnd;
                if (_msgColl.Count > (_imapCount * _emailCounter))
                {
                    iStart = (_imapCount * _emailCounter) - _imapCount;
                    iEnd = (_msgColl.Count > (_imapCount * _emailCounter)) ? (_imapCount * _emailCounter) : _msgColl.Count;
                }
                else
                {
                    iStart = (_imapCount * _emailCounter) - _imapCount;
                    iEnd = _msgColl.Count;
                }
                 
                // Only the messages of the current page are processed.
                for (int i = iStart; i < iEnd; i++)
                {
                    // Fetches the header through the folder's client for this message only, so
                    // subject, sender and date are available just for the page shown.
                    _iFolderSingle._client._imap.ProcessMessageHeader(_msgColl[i], 0);
                    string tmpSubj = _msgColl[i].Subject;
                    // A missing subject becomes an empty string before decoding.
                    if (tmpSubj != null)
                    {
                        tmpSubj = DecodeMime(tmpSubj);
                    }
                    else
                    {
                        tmpSubj = "";
                    }

                    // Only the first sender is shown: its decoded display name when that is
                    // non-empty, otherwise its decoded address.
                    string dispFrom = DecodeMime(_msgColl[i].From[0].DisplayName);
                    DateTime msgDate = _msgColl[i].Date;
                    lItem = new GUIListItem((dispFrom != "") ? dispFrom + " - " + tmpSubj : DecodeMime(_msgColl[i].From[0].Address) + " - " + tmpSubj);

                    // Compares the UID with every unread UID; a match gets the new-mail icon that
                    // the read, delete and move code later checks, and the message is set unread
                    // again.
                    foreach (int iUn in iUnreadMessage)
                    {
                        if (iUn == _msgColl[i].Uid)
                        {
                            lItem.IsPlayed = true;
                            lItem.IconImage = "new_mail.png";
                            _msgColl[i].MarkAsUnRead();
                        }
                    }

                    // The answered icon is set last, so it replaces the new-mail icon on a message
                    // that is both.
                    if (_msgColl[i].Flags.Answered)
                    {
                        lItem.IconImage = "AnsweredEmail.png";
                    }

                    lItem.Label2 = msgDate.ToShortDateString();
                    // The UID is stored as the item ID, which every later lookup with
                    // GetMessageByID uses.
                    lItem.ItemId = _msgColl[i].Uid;
                    // Summary kept in TVTag for the headline properties when the item is
                    // highlighted.
                    Message msg = new Message();
                    msg.From = dispFrom;
                    msg.FromAddress = _msgColl[i].From[0].Address;
                    msg.Subject = tmpSubj;
                    msg.Date = msgDate.ToShortDateString() + " " + msgDate.ToShortTimeString();
                    lItem.TVTag = msg;

                    // The first message of the page fills the headline before any selection event.
                    if ((i == iStart))
                    {
                        SetFirst(lItem);
                    }
                    lItem.OnItemSelected += new GUIListItem.ItemSelectedHandler(item_OnItemSelected);
                    lstMessages.Add(lItem);
                }
                // Published after the counter reconciliation above.
                ShowAlert();
            }
            catch (Exception ex)
            {
                Log.Error("eMail:GetMessages: Error " + ex.Message);
            }

            // Recorded even if loading failed; focus then moves from the folder list to the
            // message list.
            _currentFolder = strFolder;
            lstMessages.Focus = true;
            lstAccountFolders.Focus = false;
        }
        
        /// <summary>
        /// Copies the highlighted item's summary into the four headline properties. It expects
        /// TVTag to hold a Message, as GetMessages and PostPopMessages set it.
        /// </summary>
        public void item_OnItemSelected(GUIListItem item, GUIControl parent)
        {
            Message msg = (Message)item.TVTag;

            GUIPropertyManager.SetProperty("#emailSubject", msg.Subject);
            GUIPropertyManager.SetProperty("#emailFrom", msg.From);
            GUIPropertyManager.SetProperty("#emailAddress", msg.FromAddress);
            GUIPropertyManager.SetProperty("#emailDate", msg.Date);
        }

        /// <summary>
        /// Fills the same four properties as item_OnItemSelected from the given item's Message
        /// summary.
        /// </summary>
        private void SetFirst(GUIListItem lItem)
        {
            //Puts the headline details into the correct attributes for displaying on the skin
            Message msg = (Message)lItem.TVTag;

            GUIPropertyManager.SetProperty("#emailSubject", msg.Subject);
            GUIPropertyManager.SetProperty("#emailFrom", msg.From);
            GUIPropertyManager.SetProperty("#emailAddress", msg.FromAddress);
            GUIPropertyManager.SetProperty("#emailDate", msg.Date);
        }

        /// <summary>
        /// Searches every top-level folder's subfolders for the name and returns the parent's name.
        /// With duplicate names the first parent in folder order wins; when none match it returns
        /// an empty string.
        /// </summary>
        private string GetParent(string strFolder)
        {
            foreach (IMAPFolder f in _iClient.Folders)
            {
                foreach (IMAPFolder sf in f.SubFolders)
                {
                    if (sf.FolderName == strFolder)
                    {
                        return f.FolderName;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// POP3 counterpart of GetMessages: reads the messages for the Inbox or Deleted Items label
        /// from the database, sorts them newest first and lists them all, with no paging. Any other
        /// label leaves the list empty.
        /// </summary>
        private void PostPopMessages(string sFolder)
        {
            _currentFolder = sFolder;
            List<PopMessage> popMsg = new List<PopMessage>();
            bool bFirst = true;

            if (sFolder == Localization.Inbox)
            {
                // Both queries are filtered by the account ID stored when the account was shown or
                // picked.
                popMsg = _data.GetPopMessages(_currentAccountId);
            }
            else if (sFolder == Localization.DeletedItems)
            {
                popMsg = _data.GetDeletedPopMessages(_currentAccountId);
            }

            // Bubble sort on date, descending, so the newest messages come first.
            for (int i = 1; i < popMsg.Count; i++)
            {
                for (int j = 0; j < (popMsg.Count - 1); j++)
                {
                    if (popMsg[j].Date < popMsg[j + 1].Date)
                    {
                        PopMessage tmpMsg = popMsg[j];
                        popMsg[j] = popMsg[j + 1];
                        popMsg[j + 1] = tmpMsg;
                    }
                }
            }

            lstMessages.Clear();
            foreach (PopMessage p in popMsg)
            {
                // A failure while building one item skips that message and goes on with the next.
                try
                {
                    if (p.FromDisplay != "")
                    {
                        // Line breaks and underscores are removed from the sender and subject in
                        // the list label.
                        lItem = new GUIListItem(p.FromDisplay.Replace("\r\n", "").Replace("_", "") + " - " + p.Subject.Replace("\r\n", "").Replace("_", ""));
                    }
                    else
                    {
                        lItem = new GUIListItem(p.FromAddress + " - " + p.Subject.Replace("\r\n", "").Replace("_", ""));
                    }

                    DateTime pDate = p.Date;

                    lItem.Label2 = pDate.ToShortDateString();
                    lItem.ItemId = p.ID;
                    lItem.OnItemSelected += new GUIListItem.ItemSelectedHandler(item_OnItemSelected);
                    lstMessages.Add(lItem);

                    Message mPop = new Message();
                    mPop.From = p.FromDisplay.Replace("_", "").Replace("\r\n", "");
                    mPop.FromAddress = p.FromAddress;
                    mPop.Subject = p.Subject.Replace("_", "");
                    mPop.Date = pDate.ToShortDateString() + " " + pDate.ToShortTimeString();
                    // The body is stored already without soft line breaks and tags.
                    mPop.Body = StripTags(p.Body.Replace("=\r\n", ""));
                    lItem.TVTag = mPop;

                    // The headline is filled from the first message that gets this far; bFirst
                    // then stops it being overwritten.
                    if (bFirst)
                    {
                        SetFirst(lItem);
                        bFirst = false;
                    }

                    // New messages get the icon that the POP3 menu and the delete key check.
                    if (p.IsNew)
                    {
                        lItem.IconImage = "new_mail.png";
                    }
                }
                catch (Exception)
                {
                    //do nothing
                }
            }

            ShowAlert();
            lstMessages.Focus = true;
            lstAccountFolders.Focus = false;
        }

        /// <summary>
        /// Searches the IMAP folder last resolved and replaces the message list with the hits.
        /// Errors are logged and the list keeps what was added.
        /// </summary>
        private void SearchMessages(string strSearchString, bool bFrom, bool bTo, bool bSubject, bool bBody)
        {
            //Searches the selected IMAP Folder
            IMAPSearchResult searchRes = null;

            try
            {
                // Only the first true flag counts, checked in the order from, to, subject, body.
                if (bFrom)
                { searchRes = _iFolderSingle.Search(IMAPSearchQuery.QuickSearchFrom(strSearchString, strSearchString)); }
                else if (bTo)
                { searchRes = _iFolderSingle.Search(IMAPSearchQuery.QuickSearchTo(strSearchString, strSearchString)); }
                else if (bSubject)
                { searchRes = _iFolderSingle.Search(IMAPSearchQuery.QuickSearchSubject(strSearchString)); }
                else if (bBody)
                { searchRes = _iFolderSingle.Search(IMAPSearchQuery.QuickSearchContent(strSearchString)); }

                lstMessages.Clear();
                for (int i = 0; i < searchRes.Messages.Count; i++)
                {
                    // Each hit is fetched again from the folder by its UID.
                    IMAPMessage msg = _iFolderSingle.GetMessageByID(searchRes.Messages[i].Uid);
                    lItem = new GUIListItem((msg.From[0].DisplayName != "") ? msg.From[0].DisplayName + " - " + msg.Subject : msg.From[0].Address + " - " + msg.Subject);

                    // Here the server's New flag decides the icon, not the unread UID list.
                    if (msg.Flags.New)
                    {
                        lItem.IconImage = "new_mail.png";
                    }

                    // The second label shows date and time, where GetMessages shows only the date.
                    lItem.Label2 = msg.Date.ToShortDateString() + " " + msg.Date.ToShortTimeString();
                    lItem.ItemId = msg.Uid;
                    lstMessages.Add(lItem);

                }
            }
            catch (Exception ex)
            {
                Log.Info("eMail:SearchMessages: Error " + ex.Message);
            }
            lstMessages.Focus = true;
            lstAccountFolders.Focus = false;
        }
        #endregion

        #region Action Methods
        /// <summary>
        /// Handles remote and keyboard actions; any exception is logged and the action is dropped.
        /// </summary>
        public override void OnAction(MediaPortal.GUI.Library.Action action)
        {
            try
            {
                switch (action.wID)
                {
                    // Left or right while the message list has focus moves it back to the folder
                    // list; the base class still handles the move.
                    case MediaPortal.GUI.Library.Action.ActionType.ACTION_MOVE_LEFT:
                    case MediaPortal.GUI.Library.Action.ActionType.ACTION_MOVE_RIGHT:
                        if (lstMessages.Focus)
                        {
                            lstMessages.Focus = false;
                            lstAccountFolders.Focus = true;
                        }
                        base.OnAction(action);
                        break;
                    // Moving through messages hides the subject label that GetMessage showed,
                    // until another message is opened.
                    case MediaPortal.GUI.Library.Action.ActionType.ACTION_MOVE_UP:
                    case MediaPortal.GUI.Library.Action.ActionType.ACTION_MOVE_DOWN:
                        if (lstMessages.Focus)
                        {
                            lblSubject.Visible = false;
                        }
                        base.OnAction(action);
                        break;
                    // The context menu only opens from the message list, with the menu that suits
                    // the account type.
                    case MediaPortal.GUI.Library.Action.ActionType.ACTION_CONTEXT_MENU:
                        if (lstMessages.Focus)
                        {
                            switch (_accountType)
                            {
                                case "IMAP":
                                    ShoweMailMessageOptions();
                                    break;
                                case "POP3":
                                    ShowPopeMailMessageOptions();
                                    break;
                            }

                        }
                        base.OnAction(action);
                        break;
                    // Selecting a message opens it with GetMessage.
                    case MediaPortal.GUI.Library.Action.ActionType.ACTION_SELECT_ITEM:
                        if (lstMessages.Focus)
                        {
                            GetMessage();
                        }
                        base.OnAction(action);
                        break;
                    case MediaPortal.GUI.Library.Action.ActionType.ACTION_KEY_PRESSED:
                        // The 'd' key deletes the selected message, except in the Deleted Items
                        // folder.
                        if ((action.m_key.KeyChar == 'd') && (_currentFolder != Localization.DeletedItems))
                        {
                            // A new message first lowers the overall unread total.
                            if (lstMessages.SelectedListItem.IconImage == "new_mail.png")
                            {
                                msgProcessor.iMailCount--;
                                ShowAlert();
                            }
                            switch (_accountType)
                            {
                                case "POP3":
                                    try
                                    {
                                        // POP3 deletion happens in the database; the item is
                                        // removed from the list only after it succeeds.
                                        _data.PopDeleteMsg(lstMessages.SelectedListItem.ItemId);
                                        lstMessages.RemoveItem(lstMessages.SelectedListItemIndex);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Info("eMail:ShoweMailMessageOptions: Error " + ex.Message);
                                    }
                                    break;
                                case "IMAP":
                                    try
                                    {
                                        IMAPMessage msg = _iFolderSingle.GetMessageByID(lstMessages.SelectedListItem.ItemId);
                                        // Read before the item is removed, since afterwards the
                                        // selection points elsewhere.
                                        bool bWasNew = lstMessages.SelectedListItem.IconImage == "new_mail.png";

                                        _iFolderSingle.DeleteMessage(msg);
                                        lstMessages.RemoveItem(lstMessages.SelectedListItemIndex);
                                        for (int i = 0; i < msgProcessor.iIMAPMailbox.Count; i++)
                                        {
                                            // The per-mailbox count drops only when the deleted
                                            // message was new.
                                            if (bWasNew && msgProcessor.iIMAPMailbox[i] == _data.AccountId)
                                            { msgProcessor.iIMAPMailCount[i]--; }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Info("eMail:ShoweMailMessageOptions: Error " + ex.Message);
                                    }
                                    break;
                            }
                            // Clears the headline for both account types, after any error too.
                            ClearMessage();
                        }
                        break;
                    // Action 2001 copies the selected item's summary to the headline properties
                    // and opens the message.
                    case (MediaPortal.GUI.Library.Action.ActionType)2001:
                        Message mSel = (Message)lstMessages.SelectedListItem.TVTag;

                        GUIPropertyManager.SetProperty("#emailSubject", mSel.Subject);
                        GUIPropertyManager.SetProperty("#emailFrom", mSel.From);
                        GUIPropertyManager.SetProperty("#emailAddress", mSel.FromAddress);
                        GUIPropertyManager.SetProperty("#emailDate", mSel.Date);
                        GetMessage();
                        break;
                    default:
                        base.OnAction(action);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error("eMail:OnAction: Error " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the virtual keyboard as a modal dialog prefilled with strLine. The text is
        /// replaced only when the user confirms; without a keyboard window it stays unchanged.
        /// </summary>
        private void GetStringFromKeyboard(ref string strLine)
        {
            VirtualKeyboard keyboard = (VirtualKeyboard)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_VIRTUAL_KEYBOARD);

            if (keyboard == null) return;

            keyboard.Reset();
            keyboard.Text = strLine;
            keyboard.DoModal(GetID);
            if (keyboard.IsConfirmed)
            {
                strLine = keyboard.Text;
            }
        }
        #endregion

        #region Helper Methods
        // Remove HTML tags from string.
        private string StripTags(string HTML)
        {
            // Removes every "<...>" span, then turns each run of three CRLFs into one. A single
            // pass means four CRLFs become two: the first three collapse and the fourth stays.
            if (HTML != "")
            {
                //Remove all HTML Tags
                Regex regex = new Regex("<[^>]*>");

                //Remove extra space
                string tmpTag = regex.Replace(HTML, "");
                return tmpTag.Replace("\r\n\r\n\r\n", "\r\n");
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Keeps ASCII letters and digits, the characters . _ space &lt; &gt; , = and CR and LF,
        /// and drops everything else. Example: "a-b\r\n" becomes "ab\r\n".
        /// </summary>
        public static string RemoveSpecialCharacters(string str)
        {
            // The result is never longer than the input, so a buffer of the same length is enough.
            char[] buffer = new char[str.Length];
            int index = 0;
            int i = 0;
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') ||
                    (c >= 'a' && c <= 'z') || (c == '.') || (c == '_') ||
                    (c == ' ') || (c == '<') || (c == '>') || (c == ',') ||
                    (c == '='))
                {
                    buffer[index] = c;
                    index++;
                }
                else if ((str[i].ToString() == "\r") || (str[i].ToString() == "\n"))
                {
                    buffer[index] = c;
                    index++;
                }
                i++;
            }
            return new string(buffer, 0, index);
        }

        /// <summary>
        /// Decodes RFC 2047 encoded words one at a time. Text before, between and after them is
        /// kept, except the white space that only separates two encoded words; a string without
        /// any comes back as it is.
        /// </summary>
        private string DecodeMime(string mimeString)
        {
            // An empty input skips the loop and returns an empty string; a null input throws
            // inside the try and also returns an empty string.
            string s = mimeString;
            string buffer = "";

            try
            {
                while (s.Length != 0)
                {
                    // Lazy groups stop at the first "?" and "?="; only the single letters Q and B,
                    // in either case, count as an encoding.
                    Match m = Regex.Match(s, @"=\?(?<charset>.*?)\?(?<encoding>[qQbB])\?(?<value>.*?)\?=");
                    if (m.Success)
                    {
                        // Example: "=?UTF-8?Q?a?= =?UTF-8?Q?b?=" gives "ab", because the lone
                        // space between the words is dropped; "x =?UTF-8?Q?a?=" gives "x a".
                        if (buffer == "" || s.Substring(0, m.Index).Trim() != "")
                        {
                            buffer += s.Substring(0, m.Index);
                        }
                        // Stored in the field so HexDecoderEvaluator decodes with this charset.
                        _charSet = m.Groups["charset"].Value;
                        string enc = m.Groups["encoding"].Value.ToUpper();
                        string mime = m.Groups["value"].Value;

                        if (enc.ToLower().Equals("b"))
                        {
                            // Malformed Base64, like an unknown charset in the next line, throws
                            // into the catch.
                            Byte[] inBytes = Convert.FromBase64String(mime);

                            buffer += Encoding.GetEncoding(_charSet).GetString(inBytes);
                        }
                        else if (enc.ToLower().Equals("q"))
                        {
                            // Same "=XX" run pattern as in GetMessage, decoded with this word's
                            // charset.
                            Regex reg = new Regex("(\\=([0-9A-F][0-9A-F]))+", RegexOptions.IgnoreCase);
                            // In Q-encoding an underscore stands for a space; an encoded =5F stays
                            // an underscore.
                            string rep = reg.Replace(mime.Replace('_', ' '), new MatchEvaluator(HexDecoderEvaluator));

                            buffer += rep;
                        }
                        else
                        {
                            if (buffer != "")
                            {
                                return buffer;
                            }
                            else
                            {
                                return mimeString;
                            }
                        }
                        // Goes on after the encoded word.
                        s = s.Substring(m.Index + m.Length);
                    }
                    else
                    {
                        // No encoded word is left: the rest is appended. If nothing was decoded,
                        // the input comes back unchanged.
                        if (buffer != "")
                        {
                            return buffer + s;
                        }
                        else
                        {
                            return mimeString;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After a failure, the text decoded before it is returned and the rest of the
                // input is dropped.
                Log.Error("eMail:DecodeMime: Error " + ex.Message);
            }

            return buffer;
        }

        /// <summary>
        /// Turns a run of "=XX" escapes into its bytes and decodes them together, so characters of
        /// several bytes in charsets such as UTF-8 come out whole.
        /// </summary>
        private string HexDecoderEvaluator(Match m)
        {
            // Groups[2] repeats once per escape, so its captures hold each hex pair. Example:
            // "=C3=A9" gives the bytes C3 and A9, which UTF-8 decodes to "é".
            System.Byte[] ba = new Byte[m.Groups[2].Captures.Count];
            for (int i = 0; i < ba.Length; i++)
            { ba[i] = Convert.ToByte(m.Groups[2].Captures[i].Value, 16); }

            // With no charset recorded, the bytes are decoded as ASCII, where bytes above 0x7F do
            // not decode as themselves.
            if (_charSet == "")
            { return Encoding.ASCII.GetString(ba); }
            else
            { return Encoding.GetEncoding(_charSet).GetString(ba); }
        }

        /// <summary>
        /// Context menu for IMAP messages. SelectedId is the one-based position: the nine fixed
        /// entries map to cases 1-9, and the page entries after them are matched by label text in
        /// the default case.
        /// </summary>
        private void ShoweMailMessageOptions()
        {
            GUIDialogMenu dlg = (GUIDialogMenu)GUIWindowManager.GetWindow(
                   (int)GUIWindow.Window.WINDOW_DIALOG_MENU);

            if (dlg == null) return;
            dlg.Reset();
            dlg.SetHeading(Localization.eMailOptions);  //Options

            dlg.Add(Localization.SwitchAccounts);  //Switch Accounts
            dlg.Add(Localization.Search);  //Search
            dlg.Add(Localization.MoveToFolder);  //MoveToFolder
            dlg.Add(Localization.CopyToFolder);  //CopyToFolder
            dlg.Add(Localization.DeleteMessage);  //Delete this message
            dlg.Add(Localization.MarkAsRead);  //Mark as read
            dlg.Add(Localization.MarkAsUnread);  //Mark as unread
            dlg.Add(Localization.MarkAllRead);  //Mark all as read
            dlg.Add(Localization.ForceNewMessageCheck);
            // Example: 60 messages on page 1 gives 60 > 25, so Next is offered; on page 3, 60 > 75
            // is false, so it is not.
            if (_iTotalMessages > (_emailCounter * _imapCount))
            {
                dlg.Add(string.Format(Localization.GetNextXeMails, _imapCount)); //Next 25 Messages
            }

            if (_emailCounter > 1)
            {
                dlg.Add(string.Format(Localization.GetPreviousXeMails, _imapCount)); //Previous 25 Messages
            }
            
            dlg.DoModal(GetID);

            // -1 means the menu was cancelled.
            if (dlg.SelectedId == -1) return;

            switch (dlg.SelectedId)
            {
                case 1: //Switch Accounts
                    ShowAccountOptions();
                    break;
                case 2: //Search
                    ShowSearchOptions();
                    break;
                case 3: //Move to Folder
                    // The headline is cleared after a move but not after a copy.
                    ShowMoveCopyMessage(true);
                    ClearMessage();
                    break;
                case 4: //Copy to Folder
                    ShowMoveCopyMessage(false);
                    break;
                // Deletes on the server and removes the item; both unread counts drop only when
                // the item showed new mail.
                case 5: //Delete selected Message
                    try
                    {
                        IMAPMessage msg = _iFolderSingle.GetMessageByID(lstMessages.SelectedListItem.ItemId);
                        bool bWasNew = lstMessages.SelectedListItem.IconImage == "new_mail.png";

                        _iFolderSingle.DeleteMessage(msg);
                        lstMessages.RemoveItem(lstMessages.SelectedListItemIndex);
                        if (bWasNew)
                        {
                            msgProcessor.iMailCount--;
                            for (int i = 0; i < msgProcessor.iIMAPMailbox.Count; i++)
                            {
                                if (msgProcessor.iIMAPMailbox[i] == _data.AccountId)
                                { msgProcessor.iIMAPMailCount[i]--; }
                            }
                        }
                        ShowAlert();

                        ClearMessage();
                    }
                    catch (Exception ex)
                    {
                        Log.Info("eMail:ShoweMailMessageOptions: Error " + ex.Message);
                    }
                    break;
                case 6: //Mark Message as Read
                    try
                    {
                        // Acts only on an item showing new mail; the folder and its IDs are
                        // fetched again by the current folder name before the lookup.
                        if (lstMessages.SelectedListItem.IconImage == "new_mail.png")
                        {
                            _iFolderSingle = _iClient.GetSingleFolder(_currentFolder);
                            _iFolderSingle.GetMessageIDs(false);

                            IMAPMessage msg = _iFolderSingle.GetMessageByID(lstMessages.SelectedListItem.ItemId);

                            msg.MarkAsRead();
                            lstMessages.SelectedListItem.IconImage = "";

                            // Lowers the total and the matching mailbox slot, then clears the icon
                            // and republishes.
                            msgProcessor.iMailCount--;
                            for (int i = 0; i < msgProcessor.iIMAPMailbox.Count; i++)
                            {
                                if (msgProcessor.iIMAPMailbox[i] == _data.AccountId)
                                { msgProcessor.iIMAPMailCount[i]--; }
                            }
                            ShowAlert();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Info("eMail:ShoweMailMessageOptions: Error " + ex.Message);
                    }
                    break;
                case 7: //Mark Message as UnRead
                    try
                    {
                        // Acts only on an item that isn't showing new mail, and raises both counts
                        // by one.
                        if (lstMessages.SelectedListItem.IconImage != "new_mail.png")
                        {
                            _iFolderSingle = _iClient.GetSingleFolder(_currentFolder);
                            _iFolderSingle.GetMessageIDs(false);

                            IMAPMessage msg = _iFolderSingle.GetMessageByID(lstMessages.SelectedListItem.ItemId);

                            msg.MarkAsUnRead();

                            msgProcessor.iMailCount++;
                            for (int i = 0; i < msgProcessor.iIMAPMailbox.Count; i++)
                            {
                                if (msgProcessor.iIMAPMailbox[i] == _data.AccountId)
                                { msgProcessor.iIMAPMailCount[i]++; }
                            }
                            ShowAlert();

                            lstMessages.SelectedListItem.IconImage = "new_mail.png";
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Info("eMail:ShoweMailMessageOptions: Error " + ex.Message);
                    }
                    break;
                // Marks read every message of the folder whose UID is on the server's unread list,
                // then reloads the page, which reconciles the counters with the server.
                case 8: //Mark all Messages as Read
                    {
                        _msgColl = _iFolderSingle.Messages;
                        int[] iUnreadMessage = _iFolderSingle.GetNewMessageIDs(true);

                        for (int i = 0; i < _msgColl.Count; i++)
                        {
                            foreach (int iUn in iUnreadMessage)
                            {
                                if (iUn == _msgColl[i].Uid)
                                {
                                    lItem.IconImage = "new_mail.png";
                                    _msgColl[i].MarkAsRead();
                                }
                            }
                        }
                        GetMessages(_currentFolder);
                        break;
                    }
                // Interrupting the processor thread is the only signal used here to ask for an
                // immediate check.
                case 9: //Check for new messages
                        msgThread.Interrupt();
                        break;
                default:
                    // Page entries have no fixed position, so they are recognised by rebuilding
                    // the same formatted label and comparing text.
                    if (dlg.SelectedLabelText == string.Format(Localization.GetNextXeMails, _imapCount))
                    {
                        _emailCounter++;
                        GetMessages(_currentFolder);
                    }

                    if (dlg.SelectedLabelText == string.Format(Localization.GetPreviousXeMails, _imapCount))
                    {
                        _emailCounter--;
                        GetMessages(_currentFolder);
                    }
                    break;
            }
        }

        /// <summary>
        /// Context menu for POP3 messages. Its entries depend on the folder: Inbox gets eight,
        /// Deleted Items three (switch, undelete, clear). Since SelectedId is the position, cases
        /// 4-8 can only come from the Inbox menu.
        /// </summary>
        private void ShowPopeMailMessageOptions()
        {
            GUIDialogMenu dlg = (GUIDialogMenu)GUIWindowManager.GetWindow(
                (int)GUIWindow.Window.WINDOW_DIALOG_MENU);

            int iPOPNewMail = 0;

            if (dlg == null) return;
            dlg.Reset();
            dlg.SetHeading(Localization.eMailOptions);  //Options

            dlg.Add(Localization.SwitchAccounts);  //Switch Accounts
            if (_currentFolder == Localization.Inbox)
            {
                dlg.Add(Localization.Delete);  //Delete this message
            }
            else
            {
                dlg.Add(Localization.Undelete);  //Undelete message
            }
            dlg.Add(Localization.ClearDeletedItems);  //Clear deleted items
            if (_currentFolder == Localization.Inbox)
            {
                dlg.Add(Localization.MarkAsRead);  //Mark as read
                dlg.Add(Localization.MarkAsUnread);  //Mark as unread
                dlg.Add(Localization.MarkAllRead);  //Mark all as read.
                dlg.Add(Localization.DeleteAlleMails);  //Delete all messages in this account
                dlg.Add(Localization.ForceNewMessageCheck);
            }

            dlg.DoModal(GetID);

            if (dlg.SelectedId == -1) return;

            GUIDialogYesNo dlgYesNo;

            switch (dlg.SelectedId)
            {
                case 1: //Switch Accounts
                    ShowAccountOptions();
                    break;
                case 2: //Delete/Undelete this message
                    dlgYesNo = (GUIDialogYesNo)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_YES_NO);

                    // In Inbox the entry deletes the message; in Deleted Items it restores it.
                    // Either way the item leaves the current list.
                    if (_currentFolder == Localization.Inbox)
                    {
                        try
                        {
                            if (lstMessages.SelectedListItem.IconImage == "new_mail.png")
                            {
                                msgProcessor.iMailCount--;
                                ShowAlert();
                            }
                            _data.PopDeleteMsg(lstMessages.SelectedListItem.ItemId);
                            lstMessages.RemoveItem(lstMessages.SelectedListItemIndex);
                        }
                        catch (Exception ex)
                        {
                            Log.Info("eMail:ShoweMailMessageOptions: Error " + ex.Message);
                        }
                    }
                    else
                    {
                        try
                        {
                            // A restored message that shows new mail is counted in the unread
                            // total again.
                            if (lstMessages.SelectedListItem.IconImage == "new_mail.png")
                            {
                                msgProcessor.iMailCount++;
                                ShowAlert();
                            }
                            _data.PopUnDeleteMsg(lstMessages.SelectedListItem.ItemId);
                            lstMessages.RemoveItem(lstMessages.SelectedListItemIndex);
                        }
                        catch (Exception ex)
                        {
                            Log.Info("eMail:ShoweMailMessageOptions: Error " + ex.Message);
                        }
                    }
                    ClearMessage();
                    break;
                // Deleted messages are purged in the database; the list is emptied only while
                // Deleted Items is shown.
                case 3: //Clear all deleted messages
                    try
                    {
                        _data.PopClearDeleteMsg();
                        if (_currentFolder != Localization.Inbox)
                        {
                            lstMessages.Clear();
                            ClearMessage();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Info("eMail:ShoweMailMessageOptions: Error " + ex.Message);
                    }
                    break;
                // Runs only when the icon shows new mail, so a message already read is not
                // subtracted twice.
                case 4: //Mark Message as Read
                    if (lstMessages.SelectedListItem.IconImage == "new_mail.png")
                    {
                        _data.PopMarkRead(lstMessages.SelectedListItem.ItemId);
                        lstMessages.SelectedListItem.IconImage = "";

                        msgProcessor.iMailCount--;
                        ShowAlert();
                    }
                    break;
                case 5: //Mark Message as UnRead
                    if (lstMessages.SelectedListItem.IconImage != "new_mail.png")
                    {
                        _data.PopMarkUnRead(lstMessages.SelectedListItem.ItemId);
                        lstMessages.SelectedListItem.IconImage = "new_mail.png";

                        msgProcessor.iMailCount++;
                        ShowAlert();
                    }
                    break;
                case 6: //Mark all pop messages as Read
                    // The new-mail count is read before marking, so exactly that many are taken
                    // off the total; the list is then rebuilt from the database.
                    iPOPNewMail = _data.GetPopNewMailCount();
                    _data.PopMarkAllRead(_currentAccountId);
                    PostPopMessages(_currentFolder);

                    msgProcessor.iMailCount -= iPOPNewMail;
                    ShowAlert();
                    break;
                case 7: //Delete all messages in the selected account
                    // Asks for confirmation first; the unread total is lowered before the delete
                    // call, and the account ID goes to the same call used for single messages, as
                    // a string.
                    dlgYesNo = (GUIDialogYesNo)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_YES_NO);
                    dlgYesNo.SetHeading(Localization.DeleteAllMessages);
                    dlgYesNo.SetLine(2, Localization.DeleteAllMessagesConfirm);
                    dlgYesNo.DoModal(GetID);
                    if (dlgYesNo.IsConfirmed)
                    {
                        try
                        {
                            iPOPNewMail = _data.GetPopNewMailCount();
                            msgProcessor.iMailCount -= iPOPNewMail;
                            ShowAlert();

                            _data.PopDeleteMsg(_currentAccountId.ToString());
                            lstMessages.Clear();
                        }
                        catch (Exception ex)
                        {
                            Log.Info("eMail:ShoweMailMessageOptions: Error " + ex.Message);
                        }
                    }
                    break;
                case 8: //Check for new messages
                    msgThread.Interrupt();
                    break;
            }
        }

        /// <summary>
        /// Asks which field to search, then for the search text, and runs SearchMessages on the
        /// chosen field. A cancelled keyboard still searches, with an empty string.
        /// </summary>
        private void ShowSearchOptions()
        {
            GUIDialogMenu dlg = (GUIDialogMenu)GUIWindowManager.GetWindow(
                   (int)GUIWindow.Window.WINDOW_DIALOG_MENU);

            string strSearchString = "";

            if (dlg == null) return;
            dlg.Reset();
            dlg.SetHeading(Localization.SearchOptions);  //Search Options

            dlg.Add(Localization.SearchOptionsFromAddress);  //From Address
            dlg.Add(Localization.SearchOptionsToAddress);  //To Address
            dlg.Add(Localization.SearchOptionsSubjectLine);  //Subject Line
            dlg.Add(Localization.SearchOptionsMessageBody);  //Message Body
            dlg.DoModal(GetID);

            if (dlg.SelectedId == -1) return;

            GetStringFromKeyboard(ref strSearchString);

            switch (dlg.SelectedId)
            {
                case 1:
                    SearchMessages(strSearchString, true, false, false, false);
                    break;
                case 2:
                    SearchMessages(strSearchString, false, true, false, false);
                    break;
                case 3:
                    SearchMessages(strSearchString, false, false, true, false);
                    break;
                case 4:
                    SearchMessages(strSearchString, false, false, false, true);
                    break;
            }
        }

        /// <summary>
        /// Lists every account with its unread count and switches the window to the one picked.
        /// Building the list loads each account in turn into the database object, so the current
        /// account changes while this runs.
        /// </summary>
        private void ShowAccountOptions()
        {
            GUIDialogMenu dlg = (GUIDialogMenu)GUIWindowManager.GetWindow(
                   (int)GUIWindow.Window.WINDOW_DIALOG_MENU);

            System.Collections.ArrayList strAccounts;

            if (dlg == null) return;
            dlg.Reset();
            dlg.SetHeading(Localization.AccountOptions);  //Options

            strAccounts = _data.GetAccounts();
            int iNewMail = 0;
            int iCurrentAccount = _data.AccountId;

            for (int i = 0; i < strAccounts.Count; i++)
            {
                // An entry's name is the text before " -": the length is the dash's index minus
                // one, which drops the space. Example: "Home - x" has the dash at 5, giving
                // "Home".
                _data.GetAccount(strAccounts[i].ToString().Substring(0, strAccounts[i].ToString().IndexOf('-') - 1));
                switch (_data.AccountType)
                {
                    case "IMAP":
                        // The count comes from the last processor slot whose mailbox matches the
                        // loaded account.
                        for (int iz = 0; iz < msgProcessor.iIMAPMailbox.Count; iz++)
                        {
                            //It's too easy to get confused with the indexes here
                            if (msgProcessor.iIMAPMailbox[iz] == _data.AccountId)
                            {
                                iNewMail = msgProcessor.iIMAPMailCount[iz];
                            }
                        }
                        break;
                    case "POP3":
                        iNewMail = _data.GetPopNewMailCount();
                        break;
                }
                
                // An account with unread mail shows its count in parentheses after the name.
                if (iNewMail > 0) 
                { dlg.Add(strAccounts[i].ToString().Substring(0, strAccounts[i].ToString().IndexOf('-') - 1) + " (" + iNewMail + ")"); }
                else
                { dlg.Add(strAccounts[i].ToString().Substring(0, strAccounts[i].ToString().IndexOf('-') - 1)); }

                // Reset so an account with no match doesn't show the previous account's count.
                iNewMail = 0;
            }
            
            dlg.DoModal(GetID);

            // The loop above loaded each listed account in turn; a cancel goes back to the one
            // shown.
            if (dlg.SelectedId == -1) { _data.GetAccount(iCurrentAccount); return; }

            // The folder list is cleared before the switch, so a failure leaves it empty.
            lstAccountFolders.Clear();
            try
            {
                // SelectedId - 1 indexes the account list, because the menu added one entry per
                // account in list order.
                _data.GetAccount(strAccounts[(dlg.SelectedId - 1)].ToString().Substring(0, strAccounts[(dlg.SelectedId - 1)].ToString().IndexOf('-') - 1)); //Get the account information we need
                _currentAccount = _data.FriendlyName;
                _currentAccountId = _data.AccountId;

                // _accountType still holds the previous account's type, so an old IMAP session is
                // logged off before it is replaced.
                if (_accountType == "IMAP")
                {
                    _iClient.Logoff();
                }

                _accountType = _data.AccountType;
                _emailCounter = 1;

                // Same folder listing as OnPageLoad: INBOX on top and loaded, subfolders indented
                // after their parent.
                if (_data.AccountType == "IMAP")
                {
                    _config = new IMAPConfig(_data.ServerName, _data.UserName, _data.Password, bool.Parse(_data.SSL), true, null);
                    _config.AutoGetMsgID = false;
                    _config.DebugMode = false;
                    _iClient = new IMAPClient(_config, null, 5);
                    foreach (IMAPFolder folder in _iClient.Folders)
                    {
                        lItem = new GUIListItem(folder.FolderName);
                        if (folder.FolderName == "INBOX")
                        {
                            lstAccountFolders.Insert(0, lItem);
                            GetMessages(folder.FolderName);
                        }
                        else
                        {
                            lstAccountFolders.Add(lItem);
                        }

                        if (folder.SubFolders.Count > 0)
                        {
                            ShowSubFolders(folder);
                        }
                    }

                }
                else
                {
                    // POP3 accounts get the two fixed folders, and the Inbox is shown.
                    lstAccountFolders.Clear();
                    lItem = new GUIListItem(Localization.Inbox);
                    lstAccountFolders.Add(lItem);
                    lItem = new GUIListItem(Localization.DeletedItems);
                    lstAccountFolders.Add(lItem);
                    PostPopMessages(Localization.Inbox);
                }
            }
            catch (Exception ex)
            {
                Log.Info("eMail:ShowAccountOptions: Error " + ex.Message);
            }

            // Shown even when the switch failed, from whichever account the database object now
            // holds.
            GUIPropertyManager.SetProperty("#account", _data.FriendlyName);
        }

        /// <summary>
        /// Adds each direct subfolder with the two-space prefix that GetMessages and GetMessage
        /// treat as the subfolder marker; deeper levels are not listed.
        /// </summary>
        private void ShowSubFolders(IMAPFolder iFold)
        {
            //Display subfolders for the parent folder
            foreach (IMAPFolder f in iFold.SubFolders)
            {
                lItem = new GUIListItem("  " + f.FolderName);
                lstAccountFolders.Add(lItem);
            }
        }

        /// <summary>
        /// Moves or copies the selected IMAP message to a top-level folder picked by name, after a
        /// yes/no confirmation. Errors are logged.
        /// </summary>
        private void ShowMoveCopyMessage(bool bMove)
        {
            GUIDialogMenu dlgMoveCopy = (GUIDialogMenu)GUIWindowManager.GetWindow(
                   (int)GUIWindow.Window.WINDOW_DIALOG_MENU);

            if (dlgMoveCopy == null) return;
            dlgMoveCopy.Reset();
            dlgMoveCopy.SetHeading(Localization.MoveCopy);

            foreach (IMAPFolder fl in _iClient.Folders)
            {
                dlgMoveCopy.Add(fl.FolderName);
            }

            dlgMoveCopy.DoModal(GetID);

            if (dlgMoveCopy.SelectedId == -1) return;

            try
            {
                IMAPMessage msgMove = _iFolderSingle.GetMessageByID(lstMessages.SelectedListItem.ItemId);
                // The target is looked up among top-level folders by the label picked in the menu.
                IMAPFolder selFolder = _iClient.Folders[dlgMoveCopy.SelectedLabelText];

                if (bMove)
                {
                    GUIDialogYesNo dlgYesNoMove = (GUIDialogYesNo)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_YES_NO);
                    dlgYesNoMove.SetHeading(Localization.MoveMessage); //Move Message
                    dlgYesNoMove.SetLine(2, Localization.MoveMessageConfirm); //Are you sure you want to move this message?
                    dlgYesNoMove.DoModal(GetID);
                    if (dlgYesNoMove.IsConfirmed)
                    {
                        // A new message leaving the folder lowers the total and the account's
                        // mailbox slot before the move.
                        if (lstMessages.SelectedListItem.IconImage == "new_mail.png")
                        {
                            msgProcessor.iMailCount--;
                            for (int i = 0; i < msgProcessor.iIMAPMailbox.Count; i++)
                            {
                                if (msgProcessor.iIMAPMailbox[i] == _data.AccountId)
                                { msgProcessor.iIMAPMailCount[i]--; }
                            }
                        }
                        ShowAlert();

                        // The source folder is selected on the server before the move or copy.
                        _iFolderSingle.Select();
                        _iFolderSingle.MoveMessageToFolder(msgMove, selFolder);
                        // Only a move removes the item from the list; a copy leaves the list as it
                        // is.
                        lstMessages.RemoveItem(lstMessages.SelectedListItemIndex);
                    }
                }
                else
                {
                    GUIDialogYesNo dlgYesNoCopy = (GUIDialogYesNo)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_YES_NO);
                    dlgYesNoCopy.SetHeading(Localization.CopyMessage); //Copy Message
                    dlgYesNoCopy.SetLine(2, Localization.CopyMessageConfirm); //Are you sure you want to copy this message?
                    dlgYesNoCopy.DoModal(GetID);
                    if (dlgYesNoCopy.IsConfirmed)
                    {
                        _iFolderSingle.Select();
                        _iFolderSingle.CopyMessageToFolder(msgMove, selFolder);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Info("eMail:ShowMoveCopyMessage: Error " + ex.Message);
            }
        }

        #endregion

        #endregion

        #region ISetupForm Members

        public string PluginName()
        {
            return "eMail";
        }

        public string Description()
        {
            return "This Plugin allows you to view, delete and move email in your POP3 and IMAP email accounts.";
        }

        public string Author()
        {
            return "Example Author";
        }

        /// <summary>
        /// Opens the plugin's configuration form as a modal dialog.
        /// </summary>
        public void ShowPlugin()
        {
            Plugin.IMAPMailConfig config = new Plugin.IMAPMailConfig();
            config.ShowDialog();
        }

        public bool CanEnable()
        {
            return true;
        }

        /// <summary>
        /// Same value as GetID, the ID of the window this plugin opens.
        /// </summary>
        public int GetWindowId()
        {
            return 330099;
        }

        public bool DefaultEnabled()
        {
            return true;
        }

        public bool HasSetup()
        {
            return true;
        }


        /// <summary>
        /// The button text comes from the configured name; no images are given, and true means the
        /// plugin has a home button.
        /// </summary>
        public bool GetHome(out string strButtonText, out string strButtonImage, out string strButtonImageFocus, out string strPictureImage)
        {

            strButtonText = PluginConfiguredName();
            strButtonImage = string.Empty;
            strButtonImageFocus = string.Empty;
            strPictureImage = string.Empty;

            return true;
        }

        /// <summary>
        /// Fixed window ID; the setter ignores any value assigned.
        /// </summary>
        public override int GetID
        {
            get
            {
                return 330099;
            }

            set
            {
            }
        }

        /// <summary>
        /// Returns the show name stored in the database, or "eMail" when it is empty or reading it
        /// throws.
        /// </summary>
        private string PluginConfiguredName()
        {
            try
            {
                if (_data.GetShowName() != "")
                {
                    return _data.GetShowName();
                }
                else
                {
                    return "eMail";
                }
            }
            catch
            {
                return "eMail";
            }
        }

        #endregion
    }
}
