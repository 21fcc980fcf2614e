/*
 * Stores SMTP settings in the SMTPConfiguration table and lets the user send a test mail with
 * them. TestConfiguration shows a loading dialog, starts a 200 ms timer, copies the settings into
 * an FxMail and sends it asynchronously. The send completion, a 60 second timeout seen by the
 * timer, or a setup exception all end in mail_SendAsyncMailCompleted. That handler moves itself
 * onto the framework thread, closes the dialog, disposes the timer, shows a success or error
 * message and then disposes the dialog. The dialog and timer fields are therefore state shared
 * between TestConfiguration and both handlers. Close sets an OK dialog result on the forms that
 * host the object's viewers.
 */
using System;
using System.Runtime.Serialization;
using System.Timers;
using System.Windows.Forms;
using System.Net.Mail;
using CymeNix.Framework.UI;

using CymeNix.Framework;
using CymeNix.Framework.Database;
using CymeNix.Supervisor.Security;

namespace CymeNix.Supervisor.Objects
{
    [Serializable]
    [FxClass(TableName = "SMTPConfiguration", Viewers = FxClassViewers.TabletMode | FxClassViewers.TouchMode,
        CommandDock = DockStyle.Bottom, FormWidth = 400, FormHeight = 300,
        RightBorder = 10, LeftBorder = 10, TopBorder = 10, BottomBorder = 10)]
    public class SpvSMTPConfiguration : FxDBObject
    {
        #region Variables

        private String smtpServer;
        /// <summary>
        /// Default port, which TestConfiguration also uses in place of a negative port.
        /// </summary>
        private int smtpServerPort = 587;
        private String mailTo;
        private String mailFrom;
        private String user;
        private String password;
        private Boolean enableSSLEncrypt;
        /// <summary>
        /// Loading dialog shown while a test mail is sent; mail_SendAsyncMailCompleted closes it,
        /// disposes it and clears this field.
        /// </summary>
        private IFxForm dialog;

        /// <summary>
        /// Created per test send and cleared by the completion handler, so a later handler call
        /// skips its cleanup.
        /// </summary>
        private System.Timers.Timer timer = null;
        /// <summary>
        /// Stays at MaxValue until a send starts, so the elapsed time seen by timer_Elapsed is
        /// negative and the timeout cannot fire early.
        /// </summary>
        private DateTime startTime = DateTime.MaxValue;
        #endregion

        #region Serialization

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("SMTPServer", SMTPServer, typeof(String));
            info.AddValue("SMTPServerPort", SMTPServerPort, typeof(int));
            info.AddValue("MailTo", MailTo, typeof(String));
            info.AddValue("MailFrom", MailFrom, typeof(String));
            info.AddValue("EnableSSLEncrypt", EnableSSLEncrypt, typeof(Boolean));
            info.AddValue("User", User, typeof(String));
            info.AddValue("Password", Password, typeof(String));
        }

        public SpvSMTPConfiguration(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info != null)
            {
                SMTPServer = info.GetValue("SMTPServer", typeof(String)) as String;
                SMTPServerPort = (int)info.GetValue("SMTPServerPort", typeof(int));
                MailTo = info.GetValue("MailTo", typeof(String)) as String;
                MailFrom = info.GetValue("MailFrom", typeof(String)) as String;
                EnableSSLEncrypt = (Boolean)info.GetValue("EnableSSLEncrypt", typeof(Boolean));
                User = info.GetValue("User", typeof(String)) as String;
                Password = info.GetValue("Password", typeof(String)) as String;
            }

            AfterSerializeConstructor(info, typeof(SpvSMTPConfiguration));
        }

        #endregion

        #region Constructors

        public SpvSMTPConfiguration()
            :
            base()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Overridden only to add NoUI, which hides Name from the generated form; the base
        /// behaviour is kept.
        /// </summary>
        [FxProperty(NoUI = true)]
        public override String Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// Overridden only to add NoUI, which hides Description from the generated form.
        /// </summary>
        [FxProperty(NoUI = true)]
        public override String Description
        {
            get
            {
                return base.Description;
            }

            set
            {
                base.Description = value;
            }
        }

        public String SMTPServer
        {
            get { return smtpServer; }
            set 
            {
                // In every setter of this class, SetDirty runs before the field is updated, and a
                // value equal to the current one changes nothing.
                if (smtpServer != value)
                {
                    SetDirty();
                    smtpServer = value;
                }
            }
        }

        public int SMTPServerPort
        {
            get { return smtpServerPort; }
            set
            {
                if (smtpServerPort != value)
                {
                    SetDirty();
                    smtpServerPort = value;
                }
            }
        }

        public String MailTo
        {
            get { return mailTo; }
            set 
            {
                if (mailTo != value)
                {
                    SetDirty();
                    mailTo = value;
                }
            }
        }

        public String MailFrom
        {
            get { return mailFrom; }
            set 
            {
                if (mailFrom != value)
                {
                    SetDirty();
                    mailFrom = value;
                }
            }
        }

        public String User
        {
            get { return user; }
            set 
            {
                if (user != value)
                {
                    SetDirty();
                    user = value;
                }
            }
        }

        /// <summary>
        /// The attribute marks this property Encrypted with a length of 50; the getter and setter
        /// work on the field as given.
        /// </summary>
        [FxProperty(Encrypted = true, Length = 50)]
        public String Password
        {
            get { return password; }
            set 
            {
                if (password != value)
                {
                    SetDirty();
                    password = value;
                }
            }
        }

        public Boolean EnableSSLEncrypt
        {
            get { return enableSSLEncrypt; }
            set 
            {
                if (enableSSLEncrypt != value)
                {
                    SetDirty();
                    enableSSLEncrypt = value;
                }
            }
        }

        #endregion

        #region Public methods

        [FxCommand(Sites = FxCommandSites.ObjectButton)]
        public void TestConfiguration()
        {
            // The loading object supplies the wait dialog's title, text and icon, using string
            // keys.
            FxClient.FxLoadingObjects loading = new FxClient.FxLoadingObjects();
            loading.Title = "!strMessageBoxTitleSendingMail";
            loading.Label = "!strMessageBoxTextSendingMail";
            loading.Icon = MessageBoxIcon.None;

            dialog = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.ModalForm, new object[] { loading }, null, false);

            // The dialog is owned by the top-level control of the root object's first viewer when
            // there is one; otherwise it is shown with no owner.
            if ((FxFramework.Client.RootObject != null) && (FxFramework.Client.RootObject.Viewers.Count > 0))
            {
                dialog.Show(((Control)FxFramework.Client.RootObject.Viewers[0]).TopLevelControl);
            }
            else
            {
                dialog.Show(null);
            }
            
            try
            {
                // Lets pending window messages run so the dialog can appear before the send is set
                // up.
                Application.DoEvents();

                // Polls every 200 ms for the timeout. The Elapsed handler runs on a thread-pool
                // thread, not the UI thread.
                timer = new System.Timers.Timer();
                timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
                timer.Interval = 200;
                timer.Start();

                FxMail mail = new FxMail();
                mail.SMTPServer = SMTPServer;

                // A negative port falls back to 587, so -1 sends on 587; zero and positive values
                // pass through unchanged.
                if (SMTPServerPort < 0)
                {
                    mail.SMTPServerPort = 587;
                }
                else
                {
                    mail.SMTPServerPort = SMTPServerPort;
                }

                mail.MailFrom = MailFrom;
                mail.MailTo = MailTo;
                mail.Subject = "Supervisor TEST";
                mail.Body = "Supervisor TEST";
                mail.User = User;
                mail.Password = Password;
                mail.EnableSSLEncrypt = EnableSSLEncrypt;

                mail.SendAsyncMailCompleted += new System.Net.Mail.SendCompletedEventHandler(mail_SendAsyncMailCompleted);
                // Set just before the send, so the 60 second timeout counts from here. During the
                // short gap since the timer started, the elapsed time against MaxValue is
                // negative.
                startTime = DateTime.Now;
                mail.SendMailAsync();
            }
            catch (Exception ex)
            {
                // Setup failures go through the same completion handler, with the exception as the
                // error and Cancelled true. The dialog and timer are still cleaned up and the
                // error box appears.
                mail_SendAsyncMailCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(ex, true, null));
            }
        }

        void mail_SendAsyncMailCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // Both the mail completion and the timer can call this off the framework thread; in
            // that case it re-posts itself with the same arguments and returns.
            if (!FxFramework.Framework.IsFxThread)
            {
                FxFramework.Framework.BeginInvoke(new System.Net.Mail.SendCompletedEventHandler(mail_SendAsyncMailCompleted), 
                    new object[] { sender, e });
                return;
            }

            // Errors from closing the dialog are ignored, so the timer cleanup and the message
            // still happen.
            try
            {
                if (dialog != null)
                {
                    dialog.Close(DialogResult.OK);
                }
            }
            catch {}

            if (timer != null)
            {
                timer.Stop();
                timer.Elapsed -= new ElapsedEventHandler(timer_Elapsed);
                timer.Dispose();
                timer = null;
            }

            // Called between the cleanup and the result message.
            FxFramework.SleepCurrentThread();
            
            // There are three outcomes. No error and not cancelled means success. An error shows
            // its exception. Cancelled without an error, as sent by the timeout, shows the generic
            // sending error.
            if ((!e.Cancelled) && (e.Error == null))
            {
                FxFramework.Client.ApplicationMessages.ShowMessageBox("!strSendMailOkMessage", "!strSendMailOkTitle",
                    System.Windows.Forms.MessageBoxIcon.Information, MessageBoxButtons.OK);
            }
            else if(e.Error != null)
            {
                FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionSendingMail", e.Error,
                    "!strExceptionSendingMailTitle", System.Windows.Forms.MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
            else
            {
                FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionSendingMail",
                    "!strExceptionSendingMailTitle", System.Windows.Forms.MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
            
            // Disposed only after the message box returns, and cleared so that a later
            // TestConfiguration starts with a new dialog.
            if (dialog != null)
            {
                dialog.Dispose();
                dialog = null;
            }
        }
        
        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            FxFramework.SleepCurrentThread();

            // Times out once more than 60 seconds have passed since startTime. For example, at
            // 60.2 s the completion handler is called with Cancelled true and no error.
            if ((DateTime.Now - startTime).TotalSeconds > 60)
            {
                mail_SendAsyncMailCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(null, true, null));
            }
        }
        
        [FxCommand(LayoutAtEnd = true, Caption = "!strMethodSpvMonitorsManagementCloseCaption")]
        public void Close()
        {
            // Each viewer is cast to a Control. Setting DialogResult on its form closes that form
            // when it is shown modally.
            foreach (Control ctrl in Viewers)
            {
                ctrl.FindForm().DialogResult = DialogResult.OK;
            }
        }
        
        #endregion

        public override object GetPropertyValue(string property, ref bool find)
        {
            // Known names keep find true; unknown names reset it and are passed to the base class.
            find = true;
            object ret = null;

            switch (property)
            {
                case "SMTPServer":
                    ret = SMTPServer;
                    break;
                case "SMTPServerPort":
                    ret = SMTPServerPort;
                    break;
                case "MailTo":
                    ret = MailTo;
                    break;
                case "MailFrom":
                    ret = MailFrom;
                    break;
                case "EnableSSLEncrypt":
                    ret = EnableSSLEncrypt;
                    break;
                case "User":
                    ret = User;
                    break;
                case "Password":
                    ret = Password;
                    break;
                default:
                    find = false;
                    break;
            }

            if (!find)
            {
                ret = base.GetPropertyValue(property, ref find);
            }

            return ret;
        }

        public override bool SetPropertyValue(string property, object value)
        {
            // The casts throw on a value of another type. Null is accepted for the string
            // properties but not for the port or the SSL flag.
            bool ret = true;

            switch (property)
            {
                case "SMTPServer":
                    SMTPServer = (String)value;
                    break;
                case "SMTPServerPort":
                    SMTPServerPort = (int)value;
                    break;
                case "MailTo":
                    MailTo = (String)value;
                    break;
                case "MailFrom":
                    MailFrom = (String)value;
                    break;
                case "EnableSSLEncrypt":
                    EnableSSLEncrypt = (Boolean)value;
                    break;
                case "User":
                    User = (String)value;
                    break;
                case "Password":
                    Password = (String)value;
                    break;
                default:
                    ret = false;
                    break;
            }

            if (!ret)
            {
                ret = base.SetPropertyValue(property, value);
            }

            return ret;
        }
    }
}
