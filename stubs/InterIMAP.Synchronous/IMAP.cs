// Stand-in for the IMAP library that the mail window plug-in uses (InterIMAP.Synchronous), which
// can't be had here: written from the plug-in's calls, with MailKit doing the protocol. SSL means
// IMAP over TLS on 993, else plain IMAP on 143.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;

namespace InterIMAP.Synchronous
{
    public class IMAPConfig
    {
        public IMAPConfig(string host, string userName, string password, bool useSSL, bool autoLogon, string configFile)
        {
            Host = host;
            UserName = userName;
            Password = password;
            UseSSL = useSSL;
            AutoLogon = autoLogon;
        }

        public string Host { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public bool UseSSL { get; private set; }
        public bool AutoLogon { get; private set; }
        public bool AutoGetMsgID { get; set; }
        public bool DebugMode { get; set; }
    }

    /// <summary>The connection to the server.</summary>
    public class IMAP
    {
        private readonly IMAPConfig _config;

        public IMAP(IMAPConfig config)
        {
            _config = config;
            Client = new ImapClient();
        }

        public ImapClient Client { get; private set; }

        public void Logon()
        {
            Client.Connect(_config.Host, _config.UseSSL ? 993 : 143, _config.UseSSL ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
            Client.Authenticate(_config.UserName, _config.Password);
        }

        /// <summary>Loads the header and flags of the message with that message's Uid into it.</summary>
        public void ProcessMessageHeader(IMAPMessage msg, int depth)
        {
            IMailFolder folder = msg.Folder.Open();
            var request = new FetchRequest(MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope | MessageSummaryItems.Flags | MessageSummaryItems.Headers);
            IMessageSummary summary = folder.Fetch(new[] { new UniqueId((uint)msg.Uid) }, request).Single();
            msg.Fill(summary.Envelope, summary.Flags ?? MessageFlags.None, summary.Headers);
        }
    }

    public class IMAPClient
    {
        public IMAP _imap;
        private readonly Exception _logonError;
        private IMAPFolderCollection _folders;

        /// <summary>Logs on when the config says so; a failed logon is thrown by the first use of the folders.</summary>
        public IMAPClient(IMAPConfig config, object logger, int workers)
        {
            _imap = new IMAP(config);
            if (config.AutoLogon)
            {
                try
                {
                    _imap.Logon();
                }
                catch (Exception ex)
                {
                    _logonError = ex;
                }
            }
        }

        /// <summary>The top-level folders, INBOX among them.</summary>
        public IMAPFolderCollection Folders
        {
            get
            {
                if (_logonError != null)
                    throw new IOException("IMAP logon failed: " + _logonError.Message, _logonError);
                if (_folders == null)
                {
                    ImapClient client = _imap.Client;
                    _folders = new IMAPFolderCollection(client.GetFolder(client.PersonalNamespaces[0]).GetSubfolders().Select(f => new IMAPFolder(this, f)));
                }
                return _folders;
            }
        }

        public IMAPFolder GetSingleFolder(string folderName)
        {
            return Folders[folderName];
        }

        public void Logoff()
        {
            if (_imap.Client.IsConnected)
                _imap.Client.Disconnect(true);
        }
    }

    public class IMAPFolderCollection : IEnumerable<IMAPFolder>
    {
        private readonly List<IMAPFolder> _folders;

        public IMAPFolderCollection(IEnumerable<IMAPFolder> folders)
        {
            _folders = folders.ToList();
        }

        public int Count { get { return _folders.Count; } }

        public IMAPFolder this[string name]
        {
            get
            {
                IMAPFolder folder = _folders.FirstOrDefault(f => f.FolderName == name);
                if (folder == null)
                    throw new ArgumentException("No folder " + name);
                return folder;
            }
        }

        public IEnumerator<IMAPFolder> GetEnumerator()
        {
            return _folders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class IMAPFolder
    {
        public IMAPClient _client;
        private readonly IMailFolder _folder;
        private IMAPFolderCollection _subFolders;

        public IMAPFolder(IMAPClient client, IMailFolder folder)
        {
            _client = client;
            _folder = folder;
        }

        public string FolderName { get { return _folder.Name; } }

        public IMAPFolderCollection SubFolders
        {
            get
            {
                if (_subFolders == null)
                    _subFolders = new IMAPFolderCollection(_folder.GetSubfolders().Select(f => new IMAPFolder(_client, f)));
                return _subFolders;
            }
        }

        /// <summary>Every message of the folder as it is now on the server, each with its Uid alone.</summary>
        public IMAPMessageCollection Messages
        {
            get { return Collect(Open().Search(SearchQuery.All)); }
        }

        /// <summary>Opens the folder for reading and writing, unless it is open.</summary>
        public IMailFolder Open()
        {
            if (!_folder.IsOpen)
                _folder.Open(FolderAccess.ReadWrite);
            return _folder;
        }

        public void Select()
        {
            Open();
        }

        public int[] GetMessageIDs(bool reloadHeaders)
        {
            return Open().Search(SearchQuery.All).Select(u => (int)u.Id).ToArray();
        }

        /// <summary>The Uids of the unseen messages.</summary>
        public int[] GetNewMessageIDs(bool reloadHeaders)
        {
            return Open().Search(SearchQuery.NotSeen).Select(u => (int)u.Id).ToArray();
        }

        /// <summary>The message with its header and its body parts.</summary>
        public IMAPMessage GetMessageByID(int uid)
        {
            var msg = new IMAPMessage(this) { Uid = uid };
            _client._imap.ProcessMessageHeader(msg, 0);
            MimeMessage message = Open().GetMessage(new UniqueId((uint)uid));
            foreach (TextPart part in message.BodyParts.OfType<TextPart>())
                msg.BodyParts.Add(new IMAPMessageContent(part));
            return msg;
        }

        public IMAPSearchResult Search(IMAPSearchQuery query)
        {
            return new IMAPSearchResult(Collect(Open().Search(query.Query)));
        }

        public void DeleteMessage(IMAPMessage msg)
        {
            IMailFolder folder = Open();
            folder.AddFlags(new UniqueId((uint)msg.Uid), MessageFlags.Deleted, true);
            folder.Expunge(new[] { new UniqueId((uint)msg.Uid) });
        }

        public void MoveMessageToFolder(IMAPMessage msg, IMAPFolder destination)
        {
            Open().MoveTo(new UniqueId((uint)msg.Uid), destination._folder);
        }

        public void CopyMessageToFolder(IMAPMessage msg, IMAPFolder destination)
        {
            Open().CopyTo(new UniqueId((uint)msg.Uid), destination._folder);
        }

        internal void SetSeen(int uid, bool seen)
        {
            if (seen)
                Open().AddFlags(new UniqueId((uint)uid), MessageFlags.Seen, true);
            else
                Open().RemoveFlags(new UniqueId((uint)uid), MessageFlags.Seen, true);
        }

        private IMAPMessageCollection Collect(IList<UniqueId> uids)
        {
            var messages = new IMAPMessageCollection();
            foreach (UniqueId uid in uids)
                messages.Add(new IMAPMessage(this) { Uid = (int)uid.Id });
            return messages;
        }
    }

    public class IMAPMessageCollection : List<IMAPMessage>
    {
    }

    public class IMAPMailAddress
    {
        public string DisplayName { get; set; }
        public string Address { get; set; }
    }

    public class IMAPMessageFlags
    {
        public bool Answered { get; set; }
        /// <summary>Not seen yet.</summary>
        public bool New { get; set; }
    }

    public class IMAPMessageContent
    {
        /// <summary>The part's text as it was sent (quoted-printable stays encoded); base64 is decoded.</summary>
        public IMAPMessageContent(TextPart part)
        {
            if (part.ContentTransferEncoding == ContentEncoding.Base64)
            {
                TextData = part.Text;
                return;
            }
            var raw = new MemoryStream();
            part.Content.Stream.Position = 0;
            part.Content.Stream.CopyTo(raw);
            TextData = (part.ContentType.CharsetEncoding ?? Encoding.UTF8).GetString(raw.ToArray());
        }

        public string TextData { get; private set; }
    }

    public class IMAPMessage
    {
        public IMAPMessage(IMAPFolder folder)
        {
            Folder = folder;
            From = new List<IMAPMailAddress>();
            BodyParts = new List<IMAPMessageContent>();
            Flags = new IMAPMessageFlags();
        }

        public IMAPFolder Folder { get; private set; }
        public int Uid { get; set; }
        /// <summary>The Subject header as it was sent, encoded words and all.</summary>
        public string Subject { get; set; }
        public List<IMAPMailAddress> From { get; private set; }
        public DateTime Date { get; set; }
        public IMAPMessageFlags Flags { get; private set; }
        public List<IMAPMessageContent> BodyParts { get; private set; }

        internal void Fill(Envelope envelope, MessageFlags flags, HeaderList headers)
        {
            Header subject = headers.FirstOrDefault(h => h.Id == HeaderId.Subject);
            Subject = subject == null ? null : Encoding.UTF8.GetString(subject.RawValue).Replace("\r", "").Replace("\n", "").Trim();
            From.Clear();
            foreach (MailboxAddress address in envelope.From.Mailboxes)
                From.Add(new IMAPMailAddress { DisplayName = address.Name ?? "", Address = address.Address });
            Date = envelope.Date.HasValue ? envelope.Date.Value.LocalDateTime : DateTime.MinValue;
            Flags.Answered = flags.HasFlag(MessageFlags.Answered);
            Flags.New = !flags.HasFlag(MessageFlags.Seen);
        }

        public void MarkAsRead()
        {
            Folder.SetSeen(Uid, true);
        }

        public void MarkAsUnRead()
        {
            Folder.SetSeen(Uid, false);
        }
    }

    public class IMAPSearchQuery
    {
        private IMAPSearchQuery(SearchQuery query)
        {
            Query = query;
        }

        public SearchQuery Query { get; private set; }

        public static IMAPSearchQuery QuickSearchFrom(string name, string address)
        {
            return new IMAPSearchQuery(SearchQuery.FromContains(name).Or(SearchQuery.FromContains(address)));
        }

        public static IMAPSearchQuery QuickSearchTo(string name, string address)
        {
            return new IMAPSearchQuery(SearchQuery.ToContains(name).Or(SearchQuery.ToContains(address)));
        }

        public static IMAPSearchQuery QuickSearchSubject(string subject)
        {
            return new IMAPSearchQuery(SearchQuery.SubjectContains(subject));
        }

        public static IMAPSearchQuery QuickSearchContent(string content)
        {
            return new IMAPSearchQuery(SearchQuery.BodyContains(content));
        }
    }

    public class IMAPSearchResult
    {
        public IMAPSearchResult(IMAPMessageCollection messages)
        {
            Messages = messages;
        }

        public IMAPMessageCollection Messages { get; private set; }
    }
}
