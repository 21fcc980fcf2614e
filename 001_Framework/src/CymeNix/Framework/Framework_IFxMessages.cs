/*
 * Internal contract for showing a message box with title, icon, buttons and timeout, with or
 * without an exception attached, returning a DialogResult.
 */
using System;
using System.Windows.Forms;

namespace CymeNix.Framework
{
    internal interface IFxMessages
    {
        DialogResult ShowMessageBox(string label, Exception additionalInfo, string title, MessageBoxIcon icon, MessageBoxButtons buttons, int timeout);
        DialogResult ShowMessageBox(string label, string title, MessageBoxIcon icon, MessageBoxButtons buttons, int timeout);
    }
}
