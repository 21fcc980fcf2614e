/*
 * Lets a property grid edit a Type value through a modal dialog: EditValue preloads the dialog
 * with the current Type and returns the dialog's choice only when the user confirms with OK,
 * otherwise the original value.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace CymeNix.Framework.UIRenderer
{
	public class FxTypeTypeEditor : System.Drawing.Design.UITypeEditor
	{
		/// <summary>
		///    Modal dialog for selecting Type from popup
		/// </summary>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			Type retval = (Type)value;
			// The using block disposes the form as soon as it ends, so the chosen Type is read
			// before leaving it.
			using(FxTypeTypeEditorForm typeDiag = new FxTypeTypeEditorForm())
			{
				IWindowsFormsEditorService editorService = 
					(IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				typeDiag.Type = retval;
				if (editorService.ShowDialog(typeDiag) == DialogResult.OK)
					retval = typeDiag.Type;
			}

			return retval;
		}
	}
}
