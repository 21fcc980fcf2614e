/*
 * Holds the message-box entry points for the application. Every convenience overload in FxMessages
 * forwards to one abstract method with a null exception, OK buttons or a timeout of 0, whichever
 * it does not receive. FxClientMessages implements that method by filling an FxDialogBox and
 * showing it modally in a deferred-editor viewer form. It then turns the viewer's OK/Cancel into
 * Yes/No when the caller asked for YesNo buttons.
 */
using System;
using System.Windows.Forms;
using CymeNix.Framework.UI;

namespace CymeNix.Framework
{

/// <summary>
/// Base de los mensajes de la aplicacion (servidor, cliente, stand-alone).
/// </summary>
public abstract class FxMessages : MarshalByRefObject, IFxMessages
{
    /// <summary>
    /// Single point every overload reaches, so a subclass only implements this one to support them
    /// all; the overloads without a timeout pass 0.
    /// </summary>
    public abstract DialogResult ShowMessageBox(String label, Exception additionalInfo,
        String title, MessageBoxIcon icon, MessageBoxButtons buttons, int timeout);

    public DialogResult ShowMessageBox(String label, String title, MessageBoxIcon icon, MessageBoxButtons buttons, int timeout)
    {
        return ShowMessageBox(label, null, title, icon, buttons, timeout);
    }

    public DialogResult ShowMessageBox(String label, String title, MessageBoxIcon icon)
    {
        return ShowMessageBox(label, null, title, icon, MessageBoxButtons.OK, 0);
    }

    public DialogResult ShowMessageBox(String label, String title, MessageBoxIcon icon, MessageBoxButtons buttons)
    {
        return ShowMessageBox(label, null, title, icon, buttons, 0);
    }

    public DialogResult ShowMessageBox(String label, Exception additionalInfo, String title, MessageBoxIcon icon)
    {
        return ShowMessageBox(label, additionalInfo, title, icon, MessageBoxButtons.OK, 0);
    }

    public DialogResult ShowMessageBox(String label, Exception additionalInfo, String title, MessageBoxIcon icon, MessageBoxButtons buttons)
    {
        return ShowMessageBox(label, additionalInfo, title, icon, buttons, 0);
    }

    // Con el resultado o el boton por defecto: el cuadro no tiene tiempo limite.
    public DialogResult ShowMessageBox(String label, String title, MessageBoxIcon icon, MessageBoxButtons buttons, DialogResult defaultResult)
    {
        // The default-result and default-button overloads forward without that argument, so the
        // call is the same as the plain label/title/icon/buttons overload.
        return ShowMessageBox(label, null, title, icon, buttons, 0);
    }

    public DialogResult ShowMessageBox(String label, String title, MessageBoxIcon icon, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
    {
        return ShowMessageBox(label, null, title, icon, buttons, 0);
    }

    public DialogResult ShowMessageBox(String label, Exception additionalInfo, String title, MessageBoxIcon icon, MessageBoxButtons buttons, DialogResult defaultResult)
    {
        return ShowMessageBox(label, additionalInfo, title, icon, buttons, 0);
    }

    public DialogResult ShowMessageBox(String label, Exception additionalInfo, String title, MessageBoxIcon icon, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
    {
        return ShowMessageBox(label, additionalInfo, title, icon, buttons, 0);
    }
}

/// <summary>
/// Mensajes del cliente: un FxDialogBox mostrado en su visor.
/// </summary>
public class FxClientMessages : FxMessages
{
    /// <summary>
    /// Fills a new FxDialogBox from the arguments, opens it in a modal viewer and returns the
    /// viewer's result.
    /// </summary>
    public override DialogResult ShowMessageBox(String label, Exception additionalInfo,
        String title, MessageBoxIcon icon, MessageBoxButtons buttons, int timeout)
    {
        FxDialogBox dialogBox = new FxDialogBox();
        dialogBox.Title = title;
        dialogBox.Label = label;
        dialogBox.Icon = icon;
        dialogBox.Buttons = buttons;
        // Only the exception's Message text reaches the dialog, so inner exceptions and stack
        // traces are not shown; a null exception leaves AdditionalInfo null.
        dialogBox.AdditionalInfo = additionalInfo == null ? null : additionalInfo.Message;
        dialogBox.TimeOut = timeout;
        // The using block disposes the viewer form as soon as ShowDialog returns and the result
        // has been mapped.
        using (IFxForm form = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.DeferredEditor, new object[] { dialogBox }, null, false))
        {
            // The viewer's accept and cancel buttons give OK and Cancel; captioned Yes and No, the callers ask for Yes and No
            DialogResult result = form.ShowDialog();
            // With YesNo, OK becomes Yes and Cancel becomes No; any other result, and every result
            // for OKCancel, YesNoCancel or other button sets, is returned as the viewer gave it.
            if (buttons == MessageBoxButtons.YesNo && (result == DialogResult.OK || result == DialogResult.Cancel))
                result = result == DialogResult.OK ? DialogResult.Yes : DialogResult.No;
            return result;
        }
    }
}

}
