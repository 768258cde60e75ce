/*
 * Sends mail through an SMTP server whose host, port and sender credentials come from app settings
 * read once, when the class is first used. The two plain operations share one builder that sets
 * sender, subject, body, the To entry and comma-split CC addresses, then reports the send's
 * outcome as a string. The attachment operation repeats that setup, writes each attachment to its
 * own file in a fixed temp folder, attaches those files and deletes them once the send has
 * finished or failed.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Runtime.Serialization;

namespace Email
{
    [DataContract]
    public class Message : IMessage
    {
        // App settings
        private static readonly string SMTPSERVER = ConfigurationManager.AppSettings["SMTPServer"];
        /// <summary>
        /// SMTPPort must exist and parse as an integer, or the static initializer throws and every
        /// later use of Message fails with a type initialization error.
        /// </summary>
        private static readonly int Port = int.Parse(ConfigurationManager.AppSettings["SMTPPort"]);
        private static readonly string Email_ID = ConfigurationManager.AppSettings["EmailID"];
        private static readonly string Email_Password = ConfigurationManager.AppSettings["EmailPassword"];

        // Hard-coded temp folder
        private static readonly string TEMP_FOLDER = @"C:\temp\";

        public string SendEmail(string To, string ccc, string Subject, string MailBody, bool isBodyHtml)
        {
            return SendEmailInternal(To, ccc, Subject, MailBody, isBodyHtml);
        }

        public string SendEmailWithMultipleCC(string To, string ccc, string Subject, string MailBody, bool isBodyHtml)
        {
            // Takes the same path as SendEmail, so the CC string is split on commas in both cases.
            return SendEmailInternal(To, ccc, Subject, MailBody, isBodyHtml, multipleCC: false);
        }

        private string SendEmailInternal(string To, string ccc, string Subject, string MailBody, bool isBodyHtml, bool multipleCC = false)
        {
            using (SmtpClient smtpClient = new SmtpClient(SMTPSERVER, Port)
            {
                Credentials = new NetworkCredential(Email_ID, Email_Password),
                UseDefaultCredentials = false,
                DeliveryMethod = SmtpDeliveryMethod.Network,
                EnableSsl = true
            })
            using (var mailMessage = new MailMessage())
            {
                mailMessage.From = new MailAddress(Email_ID);
                mailMessage.Subject = Subject ?? string.Empty;
                mailMessage.Body = MailBody ?? string.Empty;
                mailMessage.IsBodyHtml = isBodyHtml;

                // To is added as one string, so it may hold several comma-separated addresses; a
                // null, empty or malformed To throws here, outside the try below, and reaches the
                // caller as an exception.
                mailMessage.To.Add(To);

                if (!string.IsNullOrEmpty(ccc))
                {
                    var ccParts = ccc.Split(',');
                    foreach (var part in ccParts)
                    {
                        if (!string.IsNullOrEmpty(part))
                        {
                            mailMessage.CC.Add(new MailAddress(part));
                        }
                    }
                }

                try
                {
                    smtpClient.Send(mailMessage);
                    return "Email sent successfully.";
                }
                catch (Exception ex)
                {
                    // Send failures come back as "Error: " followed by the full exception text,
                    // nested exceptions included, instead of being thrown.
                    return "Error: " + ex;
                }
            }
        }

        // Creates a temp copy from base64 string and returns its path
        private static string CreateTempFile(string destDir, string fileContentBase64)
        {
            // The file name is a fresh GUID with no extension, so concurrent calls writing into
            // the same folder do not collide.
            string output = Path.Combine(destDir, Guid.NewGuid().ToString());

            try
            {
                using (FileStream fs = new FileStream(output, FileMode.Create))
                {
                    byte[] bytes = Convert.FromBase64String(fileContentBase64);
                    fs.Write(bytes, 0, bytes.Length);
                }
            }
            catch
            {
                // Any failure, such as an unwritable folder or bad base64, is reported only as
                // null, which the caller treats as a write failure.
                return null;
            }

            return output;
        }

        private static void DeleteTempFiles(List<string> tempFiles)
        {
            // A null or empty list does nothing; files already gone are skipped and delete errors
            // are ignored, so cleanup does not throw.
            if (tempFiles != null && tempFiles.Count > 0)
            {
                foreach (var file in tempFiles)
                {
                    if (File.Exists(file))
                    {
                        try { File.Delete(file); } catch { /* best-effort cleanup */ }
                    }
                }
            }
        }

        public string SendEmailWithMultipleCCWithAttachedFile(string To, string ccc, string Subject, string MailBody, bool isBodyHtml, SerializableFileAttachment[] attachments)
        {
            // The folder is created on demand before any file is written, and CreateDirectory also
            // creates missing parent folders.
            if (!Directory.Exists(TEMP_FOLDER))
            {
                Directory.CreateDirectory(TEMP_FOLDER);
            }

            using (SmtpClient smtpClient = new SmtpClient(SMTPSERVER, Port)
            {
                Credentials = new NetworkCredential(Email_ID, Email_Password),
                UseDefaultCredentials = false,
                DeliveryMethod = SmtpDeliveryMethod.Network,
                EnableSsl = true
            })
            using (var mailMessage = new MailMessage())
            {
                mailMessage.From = new MailAddress(Email_ID);
                mailMessage.Subject = Subject ?? string.Empty;
                mailMessage.Body = MailBody ?? string.Empty;
                mailMessage.IsBodyHtml = isBodyHtml;

                mailMessage.To.Add(To);

                if (!string.IsNullOrEmpty(ccc))
                {
                    var ccParts = ccc.Split(',');
                    foreach (var part in ccParts)
                    {
                        if (!string.IsNullOrEmpty(part))
                        {
                            mailMessage.CC.Add(new MailAddress(part));
                        }
                    }
                }

                var tempFiles = new List<string>();

                if (attachments != null && attachments.Length > 0)
                {
                    foreach (var fa in attachments)
                    {
                        // Null entries and entries without content are left out silently rather
                        // than failing the send.
                        if (fa == null || fa.Content == null) continue;

                        // The bytes are encoded here and decoded again in CreateTempFile, so the
                        // file holds exactly the original content.
                        string fileContentBase64 = Convert.ToBase64String(fa.Content);
                        string tempFiledata = CreateTempFile(TEMP_FOLDER, fileContentBase64);

                        if (!string.IsNullOrEmpty(tempFiledata))
                        {
                            // The attachment keeps the temp file open until disposed; Name and
                            // FileName make recipients see fa.Name instead of the GUID file name.
                            Attachment atchmnt = new Attachment(tempFiledata, "application/octet-stream")
                            {
                                Name = fa.Name,
                                ContentDisposition =
                                {
                                    FileName = fa.Name,
                                    DispositionType = "attachment"
                                }
                            };
                            mailMessage.Attachments.Add(atchmnt);
                            // Only files that were written are tracked, so cleanup touches nothing
                            // this call did not create.
                            tempFiles.Add(tempFiledata);
                        }
                        else
                        {
                            // A file that could not be written fails the send instead of leaving
                            // the attachment out.
                            mailMessage.Attachments.Dispose();
                            // Attachments are disposed first so their open streams let go of the
                            // files; while a stream holds a file its delete fails and is
                            // swallowed, leaving the file behind.
                            DeleteTempFiles(tempFiles);
                            return "Error: the attachment " + fa.Name + " could not be written to " + TEMP_FOLDER;
                        }
                    }
                }

                // The finally block runs after the return value is chosen, so cleanup happens for
                // both the success and the error string.
                try
                {
                    smtpClient.Send(mailMessage);
                    return "Email sent successfully.";
                }
                catch (Exception ex)
                {
                    return "Error: " + ex;
                }
                finally
                {
                    // Release the attachment file handles so the temp files can be deleted
                    mailMessage.Attachments.Dispose();
                    DeleteTempFiles(tempFiles);
                }
            }
        }
    }
}
