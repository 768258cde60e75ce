/*
 * Declares the WCF service contract with three mail operations, each taking a recipient, a CC
 * string, subject, body and HTML flag and returning a status string; the last also takes
 * attachments.
 */
using System.ServiceModel;

namespace Email
{
    [ServiceContract]
    public interface IMessage
    {
        [OperationContract]
        string SendEmail(string To, string ccc, string Subject, string MailBody, bool isBodyHtml);

        [OperationContract]
        string SendEmailWithMultipleCC(string To, string ccc, string Subject, string MailBody, bool isBodyHtml);

        [OperationContract]
        string SendEmailWithMultipleCCWithAttachedFile(string To, string ccc, string Subject, string MailBody, bool isBodyHtml, SerializableFileAttachment[] attachments);
    }
}
