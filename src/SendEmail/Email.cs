/*
 * Sends one email over SMTP using command-line arguments, optionally with one file attached. Main
 * requires the first argument to begin with a slash. It prints help if that argument contains h,
 * and if it contains s it passes the next six arguments to emailsend, replacing a one-character
 * sixth value with an empty file path. emailsend builds an HTML message, logs in with the sender
 * address and password on port 587 with SSL enabled, and writes the result in color to the
 * console. Exceptions are caught and printed rather than rethrown.
 */
using System;
using System.Net;
using System.Net.Mail;

namespace SendEmail
{
    public class Email
    {
        public static void emailsend(string txtfrom, string txtpassword, string txtto, string txttitle, string txtmessage, string file)
        {
           // Both are declared before the try, so the finally block can dispose whichever objects
           // were created before a failure.
           MailMessage mail = null;
           SmtpClient SmtpServer = null;
           try
            {
                mail = new System.Net.Mail.MailMessage();
                SmtpServer = new SmtpClient("smtp.gmail.com");
                mail.From = new MailAddress(txtfrom);
                mail.To.Add(txtto);
                mail.Subject = txttitle;
                mail.Body = txtmessage;
                mail.IsBodyHtml = true;
                // file must not be null. An empty string means no attachment, which is what Main
                // passes when the sixth argument is a single character.
                if (file.Length > 0)
                {
                    System.Net.Mail.Attachment attachment;
                    attachment = new System.Net.Mail.Attachment(file);
                    mail.Attachments.Add(attachment);
                }
                SmtpServer.Port = 587;
                SmtpServer.DeliveryMethod = SmtpDeliveryMethod.Network;
                SmtpServer.UseDefaultCredentials = false;
                // The sender address also serves as the login name, so it must be an account the
                // SMTP host accepts.
                SmtpServer.Credentials = new NetworkCredential(txtfrom, txtpassword);
                SmtpServer.EnableSsl = true;
                // Any failure here, or earlier while building the message, goes to the catch
                // below. The caller gets no signal of failure, only console output.
                SmtpServer.Send(mail);

                // Reached only after Send returns, so this green and yellow line confirms delivery
                // to the server.
                Console.ForegroundColor = ConsoleColor.Green;
                Console.Write("\nEmail Successfully Sent From: ");
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.Write(txtfrom);
                Console.ResetColor();
                Console.ForegroundColor = ConsoleColor.Green;
                Console.Write(" To ");
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.Write(txtto);
                Console.ResetColor();
                Console.WriteLine(" ");
            }
            catch (Exception ex)
            {
                // Only the exception message is shown here, while Main's handlers print the whole
                // exception.
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine("\n" + ex.Message);
                Console.ResetColor();
            }
            finally
            {
                // Disposing the message closes the attachment's file; the client closes its
                // connection.
                if (mail != null) mail.Dispose();
                if (SmtpServer != null) SmtpServer.Dispose();
            }

            
        }



        //Entrada por consola
        static void Main(string[] args)
        {
           
                //Empieza a leer el primer argumento
                if (args.Length == 0) { Console.WriteLine("\ntype /h to show all commands"); return; 
            }
                // Later checks use Contains rather than equality, so "/hs" prints help and then
                // also tries to send.
                if (args[0].StartsWith("/"))
                {
                    try
                    {
                        //mostrar todos los comandos
                        if (args[0].Contains("h"))
                        {
                            Console.WriteLine("──────────────────────────────────────────────────────────────────");
                            Console.Write(" Creator: ");
                            Console.ForegroundColor = ConsoleColor.Red;
                            Console.WriteLine("Quanefen#3726");
                            Console.ResetColor();
                            Console.WriteLine("\n /s [emailfrom] [password] [emailto] [subject message] [body message] [filelocation]");
                            Console.WriteLine("\n if you want to send an email text with spaces 'Hello World' ");
                            Console.WriteLine(" to not sending files put this [.] final point");
                            Console.WriteLine("──────────────────────────────────────────────────────────────────");
                        }

                        //enviar email
                        if (args[0].Contains("s"))
                        {
                            try
                            {
                                // Indexing args[6] throws if fewer than seven arguments were
                                // given, which the catch below reports. For example, "." has
                                // length 1 and sends without an attachment, while "a.txt" has
                                // length 5 and is attached.
                                if (args[6].Length > 1)
                                {
                                    emailsend(args[1], args[2], args[3], args[4], args[5], args[6]);
                                }
                                else
                                {
                                    //send email (sendfrom, sendpassword, sendto, title, message, file)
                                    emailsend(args[1], args[2], args[3], args[4], args[5], "");
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Error: " + ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches anything thrown outside the send block, such as errors while
                        // printing help.
                        Console.WriteLine("Error: " + ex);
                    }
                }
                else
                {
                    // A first argument without the leading slash is rejected here, and nothing is
                    // sent.
                    Console.WriteLine("\ntype with [/] to use the commands");
                }



            
        }
    }
}
