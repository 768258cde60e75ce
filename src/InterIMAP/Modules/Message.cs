namespace InterIMAP.Modules
{
    /// <summary>
    /// The summary of one listed message, kept in its list item's TVTag.
    /// </summary>
    public class Message
    {
        public string From { get; set; }
        public string FromAddress { get; set; }
        public string Subject { get; set; }
        public string Date { get; set; }
        public string Body { get; set; }
    }
}
