/*
 * Sends a notification email over an authenticated SMTP connection from a method the project can
 * call. The caller supplies the reply-to address, subject and body. The body gets a tank status
 * section read from four model variables, and the SMTP password comes from another model variable.
 * Send failures are logged rather than thrown, and the message and client are disposed afterwards.
 */
#region Using directives
using System;
using System.Net;
using System.Net.Mail;

using UAManagedCore;
using OpcUa = UAManagedCore.OpcUa;
using FTOptix.HMIProject;
using FTOptix.NativeUI;
using FTOptix.UI;
using FTOptix.OPCUAServer;
using FTOptix.RAEtherNetIP;
using FTOptix.CommunicationDriver;
using FTOptix.CoreBase;
using FTOptix.Core;
using FTOptix.NetLogic;
using FTOptix.Store;
using FTOptix.Alarm;
using FTOptix.SerialPort;
using FTOptix.Modbus;
using FTOptix.SQLiteStore;
using FTOptix.WebUI;
using FTOptix.EventLogger;
using FTOptix.MQTTClient;
using FTOptix.AuditSigning;
#endregion

public class email : BaseNetLogic
{
    [ExportMethod]
    public void SendEmail(string replyToAddress, string mailSubject, string mailBody)
    {
        // Subject and body may be empty but not null; an empty reply-to address is rejected and
        // logged, and nothing is sent.
        if (String.IsNullOrEmpty(replyToAddress) || mailSubject == null || mailBody == null)
        {
            Log.Error("EmailSender", "Invalid values for one or more parameters.");
            return;
        }

        var fromEmail = new MailAddress("fromEmail@domail.com", "Optix"); 
        var toEmail = new MailAddress("toEmail@domain.com", "User"); 
        // Port 587 with EnableSsl makes SmtpClient upgrade the plain connection via STARTTLS; the
        // sender address doubles as the login name.
        var smtp = new SmtpClient
        {
            Host = "smtp.domain.com",
            Port = 587,
            EnableSsl = true,
            DeliveryMethod = SmtpDeliveryMethod.Network,
            UseDefaultCredentials = false,
            // The account's password is a setting of the project, not part of the code.
            Credentials = new NetworkCredential(fromEmail.Address, (string)Project.Current.GetVariable("Model/EmailPassword").Value)
        };
        var bodyAtachmentDescription = "Rockwell Automation - FT Optix\n\n" + mailBody;
        string mailTank = "\n\n TANK STATUS:";
        // Each reading is cast to string and appended as its own line, so a Level of 50 adds the
        // line " Level: 50".
        string valueLevel = "\n Level: " + (string)Project.Current.GetVariable("Model/Level").Value;
        string valuePumpOk = "\n Status Pump: " + (string)Project.Current.GetVariable("Model/PumpOK").Value;
        string valueValveOk = "\n Status Valve: " + (string)Project.Current.GetVariable("Model/ValveOK").Value;
        string valueTesting = "\n Tested: " + (string)Project.Current.GetVariable("Model/Testing").Value;

        string attachmentDescription = bodyAtachmentDescription + mailTank + valueLevel + valuePumpOk + valueValveOk + valueTesting;

        var message = new MailMessage
        {
            Subject = mailSubject,
            Body = attachmentDescription,
        };
        
        message.From = fromEmail;
        message.To.Add(toEmail);
        // Replies go to the caller-supplied address, while the message itself always goes to the
        // fixed recipient.
        message.ReplyToList.Add(replyToAddress);

        try
        {
            smtp.Send(message);
            Log.Info("Message " + mailSubject + " sent successfully.");
        }
        catch (Exception ex)
        {
            Log.Error("Error while sending message " + mailSubject + ", please try again. " + ex.Message);
        }
        finally
        {
            // Disposal runs whether or not sending succeeded, releasing the message and the SMTP
            // client.
            message.Dispose();
            smtp.Dispose();
        }
    }
}
