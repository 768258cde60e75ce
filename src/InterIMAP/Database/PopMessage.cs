/*
 * Holds one stored POP3 message and has no logic of its own: two numeric ids, a message-id string,
 * a new flag, the sender's and recipient's addresses and display names, the subject, the date and
 * the body.
 */
using System;

namespace InterIMAP.Database
{
    /// <summary>
    /// One downloaded POP3 message as the database keeps it.
    /// </summary>
    public class PopMessage
    {
        public int ID { get; set; }
        public int MsgID { get; set; }
        public string MessageId { get; set; }
        public bool IsNew { get; set; }
        public string FromAddress { get; set; }
        public string ToAddress { get; set; }
        public string FromDisplay { get; set; }
        public string ToDisplay { get; set; }
        public string Subject { get; set; }
        public DateTime Date { get; set; }
        public string Body { get; set; }
    }
}
