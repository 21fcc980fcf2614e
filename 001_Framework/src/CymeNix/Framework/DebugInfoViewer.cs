using System.Windows.Forms;

namespace CymeNix.Framework
{
	/// <summary>
	/// Summary description for FxDebugInfoViewer.
	/// </summary>
	public class FxDebugInfoViewer : Form
	{
			/// <summary>
			/// The constructor does no setup, so the form opens with default settings.
			/// </summary>
			public FxDebugInfoViewer()
			{
			}

	}
}
