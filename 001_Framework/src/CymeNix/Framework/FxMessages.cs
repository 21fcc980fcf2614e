/*
 * Two FxMessages implementations of ShowMessageBox. The server one sends the message to the
 * session as a warning FxInformation and returns a fixed default answer. The stand-alone one shows
 * a real Windows message box and returns the user's choice.
 */
using System;
using System.Windows.Forms;

namespace CymeNix.Framework
{

public class FxServerMessages : FxMessages
{

    public override DialogResult ShowMessageBox(String label, Exception additionalInfo, 
        String title, MessageBoxIcon icon, MessageBoxButtons buttons, int timeout)
    {
        FxInformation information = new FxInformation();
        // When an exception is given, its text goes on a new line after the title and label.
        information.Text = title + ": " + label
            + (additionalInfo != null ? Environment.NewLine + additionalInfo.ToString() : String.Empty);
        information.Severity = FxSeverityLevel.warning;

        FxFramework.Server.SendInformationToSession(information, null);

        // The session is not asked, so the first button of each set is returned; Yes covers any
        // other value.
        DialogResult result = DialogResult.Yes;
        switch (buttons)
        {
            case MessageBoxButtons.AbortRetryIgnore:
                result = DialogResult.Abort;
            break;
            case MessageBoxButtons.OK:
            case MessageBoxButtons.OKCancel:
                result = DialogResult.OK;
            break;
            case MessageBoxButtons.RetryCancel:
                result = DialogResult.Retry;
            break;
            case MessageBoxButtons.YesNoCancel:
            case MessageBoxButtons.YesNo:
                result = DialogResult.Yes;
            break;
        }

        return result;
    }
}

public class FxStandAloneMessages : FxMessages
{
    
    public override DialogResult ShowMessageBox(String label, Exception additionalInfo, 
        String title, MessageBoxIcon icon, MessageBoxButtons buttons, int timeout)
    {
        // Only label, title, buttons and icon are used; additionalInfo and timeout are not passed
        // on.
        return MessageBox.Show(label, title, buttons, icon);
    }
}

}
