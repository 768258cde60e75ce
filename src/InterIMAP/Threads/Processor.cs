using System;
using System.Collections.Generic;
using System.Threading;
using Higuchi.Net.Pop3;
using InterIMAP.Database;
using InterIMAP.Synchronous;
using MediaPortal.GUI.Library;

namespace InterIMAP.Threads
{
    /// <summary>
    /// The background mail check. Each round downloads the messages of every POP3 account into
    /// the database and counts the unseen messages in every IMAP account's INBOX, then waits the
    /// interval when AutoCheck is on, else until it is interrupted.
    /// </summary>
    public class Processor
    {
        #region Variables
        public Thread msgThread = null;
        public volatile bool shouldStop = false;
        // Unread mail of all accounts: the new POP3 messages and the unseen IMAP ones
        public int iMailCount = 0;
        // Parallel lists: an IMAP account id and the unseen messages in its INBOX
        public List<int> iIMAPMailbox = new List<int>();
        public List<int> iIMAPMailCount = new List<int>();
        public IMAPMailDatabase data = new IMAPMailDatabase();
        #endregion

        #region Methods
        public void GetNewMessages()
        {
            msgThread = new Thread(CheckMail);
            msgThread.IsBackground = true;
            msgThread.Start();
        }

        private void CheckMail()
        {
            while (!shouldStop)
            {
                CheckAccounts();
                try
                {
                    // Interrupt wakes the thread at once: for a new round, or to end it.
                    if (data.AutoCheck == "True")
                    {
                        Thread.Sleep(data.Interval * 60000);
                    }
                    else
                    {
                        Thread.Sleep(Timeout.Infinite);
                    }
                }
                catch (ThreadInterruptedException)
                {
                }
            }
        }

        /// <summary>
        /// One round. A server that fails is logged and the round goes on with the next account.
        /// </summary>
        public void CheckAccounts()
        {
            foreach (int iAccount in data.GetPopAccounts())
            {
                data.GetAccount(iAccount);
                try
                {
                    using (Pop3Client client = new Pop3Client(data.ServerName, data.UserName, data.Password, bool.Parse(data.SSL)))
                    {
                        client.Authenticate();
                        for (int i = 1; i <= client.GetTotalMessageCount(); i++)
                        {
                            // AddPopMsg skips a message that an earlier round stored.
                            Pop3Message msg = client.GetMessage(i);
                            data.AddPopMsg(iAccount, msg.Index, msg.MessageID, true, msg.To, msg.From, msg.ToDisplay, msg.FromDisplay, msg.Subject, msg.Date, msg.BodyText);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("eMail:Processor: POP3 account {0}: {1}", data.FriendlyName, ex.Message);
                }
            }

            List<int> mailboxes = new List<int>();
            List<int> counts = new List<int>();
            foreach (int iAccount in data.GetIMAPAccounts())
            {
                data.GetAccount(iAccount);
                try
                {
                    IMAPClient client = new IMAPClient(new IMAPConfig(data.ServerName, data.UserName, data.Password, bool.Parse(data.SSL), true, null), null, 5);
                    try
                    {
                        counts.Add(client.GetSingleFolder("INBOX").GetNewMessageIDs(false).Length);
                        mailboxes.Add(iAccount);
                    }
                    finally
                    {
                        client.Logoff();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("eMail:Processor: IMAP account {0}: {1}", data.FriendlyName, ex.Message);
                }
            }
            iIMAPMailbox = mailboxes;
            iIMAPMailCount = counts;

            int iNew = data.GetPopNewMailCount();
            foreach (int iCount in counts)
            {
                iNew += iCount;
            }
            iMailCount = iNew;

            GUIPropertyManager.SetProperty("#new_mail", iMailCount == 0 ? "" : "NewMail.png");
            GUIPropertyManager.SetProperty("#newEmail", data.ShowAlert == "True" ? iMailCount + " " + data.AlertMessage : " ");
        }
        #endregion
    }
}
