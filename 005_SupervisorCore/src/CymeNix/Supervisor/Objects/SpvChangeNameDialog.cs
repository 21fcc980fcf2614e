using CymeNix.Framework;
using CymeNix.Framework.UI;
using System.Windows.Forms;

namespace CymeNix.Supervisor.Objects
{
	/// <summary>
	/// Summary description for ChangeNameDialog.
	/// </summary>
	[FxClass(UIClass=true, CommandDock=DockStyle.Bottom, Translate=false)]
	public class SpvChangeNameDialog: FxDialogBox
	{
		#region Inedited Members

		#endregion

		///<summary>
		/// Function available to the user.
		/// Implement the operation that can execute a user.
		/// This function can't be called directly from inside the application or from another objects.
		/// You must implement it only if you have declare it as an public method.
		/// The user only can call public functions from this class.
		/// Use this reference to call the funcion: $SpvChangeNameDialog.Continue
		///</summary>
		[FxCommand(LayoutAtEnd=true, Caption="!strSpvClientQuickConfigContinue")]
		public void Continue()
		{
			// The three commands differ only in their result: Continue gives Yes, Configure gives
			// No, and Cancel gives Cancel. Callers tell the choice apart by that value.
			CloseDialog(DialogResult.Yes);
		}

		///<summary>
		/// Function available to the user.
		/// Implement the operation that can execute a user.
		/// This function can't be called directly from inside the application or from another objects.
		/// You must implement it only if you have declare it as an public method.
		/// The user only can call public functions from this class.
		/// Use this reference to call the funcion: $SpvChangeNameDialog.Configure
		///</summary>
		[FxCommand(LayoutAtEnd=true, Caption="!strMethodSpvRootConfigureCaption")]
		public void Configure()
		{
			CloseDialog(DialogResult.No);
		}

		///<summary>
		/// Function available to the user.
		/// Implement the operation that can execute a user.
		/// This function can't be called directly from inside the application or from another objects.
		/// You must implement it only if you have declare it as an public method.
		/// The user only can call public functions from this class.
		/// Use this reference to call the funcion: $SpvChangeNameDialog.Cancel
		///</summary>
		[FxCommand(LayoutAtEnd=true, Caption="!strMethodCancelCaption")]
		public void Cancel()
		{
			CloseDialog(DialogResult.Cancel);
		}

		/// <summary>
		/// Closes the container form of every viewer with the same result. Viewers without a form
		/// are skipped, and with no viewers nothing happens.
		/// </summary>
		public void CloseDialog(DialogResult result)
		{
			if (this.Viewers != null)
			{
				foreach(IFxViewer viewer in this.Viewers)
				{
					IFxForm form = viewer.ContainerForm;
					if (form != null)
					{
						form.Close(result);
					}
				}
			}
		}
	}
}
