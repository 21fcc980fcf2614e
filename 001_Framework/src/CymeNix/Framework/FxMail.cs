/*
 * FxMail keeps SMTP settings and message content in fields set through its properties, then builds
 * and sends one HTML MailMessage per call, either blocking or through SmtpClient.SendAsync. Both
 * public send methods go through the private SendMail(bool), which uses the sendingMail flag to
 * skip a call while an earlier send is still marked as running. In the asynchronous path the
 * message travels as the user state, and SendCompletedCallback traces the outcome, forwards it to
 * SendAsyncMailCompleted subscribers, clears the flag and disposes the message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.ServiceProcess;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CymeNix.Framework
{
    public class FxMail
    {
        #region Dados da classe

        private string smtpServer;
        /// <summary>
        /// A value of -1 means no port was chosen; SendMail only assigns client.Port when this is
        /// zero or more, so otherwise the SmtpClient default is kept.
        /// </summary>
        private int smtpServerPort = -1;
        private string mailTo;
        private string mailFrom;
        private bool enableSSLEncrypt;
        private bool popLogin;
        private string popServer;
        private string subject;
        private string body;
        /// <summary>
        /// Each entry is a file path given to the Attachment constructor at send time; the setter
        /// can replace the whole list, and a null list would throw at Count.
        /// </summary>
        private List<String> attachmentFiles = new List<string>();
        private string user;
        private string password;
        /// <summary>
        /// Set to true at the start of SendMail and cleared after a synchronous send, in the catch
        /// block, or in the asynchronous callback; the public setter lets callers clear it by hand.
        /// </summary>
        private bool sendingMail = false;
        /// <summary>
        /// Backing delegate for the event accessors below, invoked from SendCompletedCallback.
        /// </summary>
        private SendCompletedEventHandler sendAsyncMailCompleted;

        #endregion

        #region Propriedades

        public string SMTPServer
        {
            get { return smtpServer; }
            set { smtpServer = value; }
        }

        public int SMTPServerPort
        {
            get { return smtpServerPort; }
            set { smtpServerPort = value; }
        }

        public string MailTo
        {
            get { return mailTo; }
            set { mailTo = value; }
        }

        public string MailFrom
        {
            get { return mailFrom; }
            set { mailFrom = value; }
        }

        public bool EnableSSLEncrypt
        {
            get { return enableSSLEncrypt; }
            set { enableSSLEncrypt = value; }
        }

        public bool POPLogin
        {
            get { return popLogin; }
            set { popLogin = value; }
        }

        public string POPServer
        {
            get { return popServer; }
            set { popServer = value; }
        }

        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }

        public string Body
        {
            get { return body; }
            set { body = value; }
        }

        public string User
        {
            get { return user; }
            set { user = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public bool SendingMail
        {
            get { return sendingMail; }
            set { sendingMail = value; }
        }

        public List<string> AttachmentFiles
        {
            get { return attachmentFiles; }
            set { attachmentFiles = value; }
        }

        #endregion

        #region Métodos públicos

        // Follow the .NET Framework Standard pattern for naming asynchronous methods. 
        public void SendMailAsync()
        {
            // Passing false picks the asynchronous branch, so this returns before the mail is
            // delivered.
            SendMail(false);
        }

        public void SendMail()
        {
            SendMail(true);
        }

        /// <summary>
        /// SmtpClient calls this when a SendAsync operation ends, whether it succeeded, was
        /// cancelled or failed.
        /// </summary>
        private void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            Trace.WriteLineIf(FxFramework.Traces.TraceMail, "Mail send completed");

            if (e.Cancelled)
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceMail, "Message cancelled");
            }
            if (e.Error != null)
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceMail, "Message error: " + e.Error.ToString());
                if (e.Error.InnerException != null)
                {
                    Trace.WriteLineIf(FxFramework.Traces.TraceMail, "Message inner error: " + e.Error.InnerException.ToString());
                }
            }


            // Subscribers run before the flag is cleared, so a handler that calls SendMail again
            // from here finds sendingMail still true and that call does nothing.
            if (sendAsyncMailCompleted != null)
                sendAsyncMailCompleted(sender, e);

            sendingMail = false;

            // UserState is the message passed as the second argument to SendAsync.
            MailMessage message = e.UserState as MailMessage;
            if (message != null)
                message.Dispose();
        }

        public event SendCompletedEventHandler SendAsyncMailCompleted
        {
            // Synchronized locks on the instance, so concurrent add and remove calls do not lose
            // handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                sendAsyncMailCompleted += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                sendAsyncMailCompleted -= value;
            }
        }

        /// <summary>
        /// When sendingMail is already true the call returns silently, without sending or throwing.
        /// </summary>
        private void SendMail(bool synchronous)
        {
            if (!sendingMail)
            {
                if (synchronous)
                    Trace.WriteLineIf(FxFramework.Traces.TraceMail, "Begin to send a mail synchronously");
                else
                    Trace.WriteLineIf(FxFramework.Traces.TraceMail, "Begin to send a mail asynchronously");
                sendingMail = true;

                // Create the message. 
                MailMessage message =
                    new MailMessage();
                try
                {

                
                // Creating an Attachment opens the file; a missing path throws inside the try, so
                // the catch clears the flag, disposes the message and rethrows.
                if(attachmentFiles.Count > 0)
                {
                    foreach (String file in attachmentFiles)
                    {
                        message.Attachments.Add(new Attachment(file));
                        Trace.WriteLineIf(FxFramework.Traces.TraceMail, "Attach file to mail: " + file);
                    }
                }

                Trace.WriteLineIf(FxFramework.Traces.TraceMail, "SMTP server: " + smtpServer);
                Trace.WriteLineIf(FxFramework.Traces.TraceMail, "SMTP port: " + smtpServerPort);
                Trace.WriteLineIf(FxFramework.Traces.TraceMail, "Mail to: " + mailTo);
                Trace.WriteLineIf(FxFramework.Traces.TraceMail, "Subject: " + subject);
                Trace.WriteLineIf(FxFramework.Traces.TraceMail, "Mail from: " + mailFrom);
                Trace.WriteLineIf(FxFramework.Traces.TraceMail, "User: " + user);
                Trace.WriteLineIf(FxFramework.Traces.TraceMail, "SSL: " + enableSSLEncrypt);

                // Create the credentials. 
                NetworkCredential SMTPUserInfo =
                    new NetworkCredential(user, password);

                // mailTo is parsed as one address by MailAddress, which throws on null or
                // malformed input; that exception also goes through the catch.
                message.To.Add(new MailAddress(mailTo));
                message.Subject = subject;
                message.From = new MailAddress(mailFrom);

                message.IsBodyHtml = true;

                message.Body = body;

                // Create the SmtpClient object for the configured SMTP server. 
                SmtpClient client = new SmtpClient(smtpServer);
                // Default credentials are turned off so that the user and password set below are
                // the ones sent to the server.
                client.UseDefaultCredentials = false;
                client.EnableSsl = enableSSLEncrypt;

                client.Credentials = SMTPUserInfo;

                // For example, a port of 587 is assigned to the client, while -1 leaves the
                // client's default port.
                if(smtpServerPort >= 0)
                    client.Port = smtpServerPort;

                    // Exceptions thrown at once by Send or SendAsync reach the catch below; errors
                    // reported later by SendAsync arrive only in SendCompletedCallback.
                    if (synchronous)
                    {
                        // Send the message. 
                        client.Send(message);
                        // The flag is reset and the message disposed only after Send returns; if
                        // Send throws, the catch block does both.
                        sendingMail = false;
                        message.Dispose();


                    }
                    else
                    {
                        // Set the method that is called back when the send operation ends.
                        client.SendCompleted += new
                        SendCompletedEventHandler(SendCompletedCallback);
                        // The userState is the message itself, so the callback 
                        // can dispose it when the send operation ends.
                        client.SendAsync(message, message);
                    }
                }
                catch (Exception ex)
                {
                    // This trace is written regardless of the TraceMail switch, unlike the other
                    // traces here.
                    Trace.WriteLine("Error sending mail: " + ex.ToString());
                    if(ex.InnerException != null)
                        Trace.WriteLine("Inner error sending mail: " + ex.InnerException.ToString());
                    // Clearing the flag lets a later call retry, and throw; rethrows the original
                    // exception with its stack trace.
                    sendingMail = false;
                    message.Dispose();
                    throw;
                }
            }
        }

        #endregion
    }
}
