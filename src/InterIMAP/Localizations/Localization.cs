/*
 * Keeps the plug-in's texts in static string properties and hands them to the MediaPortal skin.
 * Init must run first, because each property is null until Init assigns it its fixed English
 * string. TranslateSkin then finds the public static properties by reflection and sets one GUI
 * property for each, named after the property. A new text therefore needs only a new property and
 * a line in Init.
 */
using System.Reflection;
using MediaPortal.GUI.Library;

namespace InterIMAP.Localizations
{
    /// <summary>
    /// The plug-in's texts. English is the only language; Init loads it and TranslateSkin hands
    /// each text to the skin as the property #eMail.Name.
    /// </summary>
    public static class Localization
    {
        #region Strings
        /// <summary>
        /// Only Init can assign these because the setters are private. A property's name is also
        /// its skin name, so Inbox reaches the skin as #eMail.Inbox, and renaming a property
        /// renames that skin property.
        /// </summary>
        public static string Inbox { get; private set; }
        public static string DeletedItems { get; private set; }
        public static string eMailOptions { get; private set; }
        public static string SwitchAccounts { get; private set; }
        public static string Search { get; private set; }
        public static string MoveToFolder { get; private set; }
        public static string CopyToFolder { get; private set; }
        public static string DeleteMessage { get; private set; }
        public static string Delete { get; private set; }
        public static string Undelete { get; private set; }
        public static string ClearDeletedItems { get; private set; }
        public static string MarkAsRead { get; private set; }
        public static string MarkAsUnread { get; private set; }
        public static string MarkAllRead { get; private set; }
        public static string DeleteAlleMails { get; private set; }
        public static string ForceNewMessageCheck { get; private set; }
        public static string GetNextXeMails { get; private set; }
        public static string GetPreviousXeMails { get; private set; }
        public static string DeleteAllMessages { get; private set; }
        public static string DeleteAllMessagesConfirm { get; private set; }
        public static string SearchOptions { get; private set; }
        public static string SearchOptionsFromAddress { get; private set; }
        public static string SearchOptionsToAddress { get; private set; }
        public static string SearchOptionsSubjectLine { get; private set; }
        public static string SearchOptionsMessageBody { get; private set; }
        public static string AccountOptions { get; private set; }
        public static string MoveCopy { get; private set; }
        public static string MoveMessage { get; private set; }
        public static string MoveMessageConfirm { get; private set; }
        public static string CopyMessage { get; private set; }
        public static string CopyMessageConfirm { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Assigns every text in one pass, so calling it again only reassigns the same strings.
        /// </summary>
        public static void Init()
        {
            Inbox = "Inbox";
            DeletedItems = "Deleted Items";
            eMailOptions = "eMail Options";
            SwitchAccounts = "Switch Accounts";
            Search = "Search";
            MoveToFolder = "Move to Folder";
            CopyToFolder = "Copy to Folder";
            DeleteMessage = "Delete this Message";
            Delete = "Delete";
            Undelete = "Undelete";
            ClearDeletedItems = "Clear Deleted Items";
            MarkAsRead = "Mark as Read";
            MarkAsUnread = "Mark as Unread";
            MarkAllRead = "Mark all as Read";
            DeleteAlleMails = "Delete all eMails";
            ForceNewMessageCheck = "Check for new Messages";
            // The {0} placeholder in this text and in the next one stays in place, because
            // TranslateSkin publishes both unformatted.
            GetNextXeMails = "Next {0} eMails";
            GetPreviousXeMails = "Previous {0} eMails";
            DeleteAllMessages = "Delete all Messages";
            DeleteAllMessagesConfirm = "Are you sure you want to delete all messages?";
            SearchOptions = "Search Options";
            SearchOptionsFromAddress = "From Address";
            SearchOptionsToAddress = "To Address";
            SearchOptionsSubjectLine = "Subject Line";
            SearchOptionsMessageBody = "Message Body";
            AccountOptions = "Accounts";
            MoveCopy = "Select a Folder";
            MoveMessage = "Move Message";
            MoveMessageConfirm = "Are you sure you want to move this message?";
            CopyMessage = "Copy Message";
            CopyMessageConfirm = "Are you sure you want to copy this message?";
        }

        /// <summary>
        /// Publishes every public static property rather than a fixed list, so any property added
        /// to the class also reaches the skin.
        /// </summary>
        public static void TranslateSkin()
        {
            // The Public and Static flags match these text properties, because their getters are
            // public even though their setters are private.
            foreach (PropertyInfo text in typeof(Localization).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                // Both GetValue arguments are null because the properties are static and take no
                // index. The cast to string would throw InvalidCastException for a property of any
                // other type.
                GUIPropertyManager.SetProperty("#eMail." + text.Name, (string)text.GetValue(null, null));
            }
        }
        #endregion
    }
}
