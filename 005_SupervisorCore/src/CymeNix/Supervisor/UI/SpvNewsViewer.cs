/*
 * A wrapper object shows a news viewer as an expanded property in a configuration view or an 800
 * by 600 form; the viewer itself only holds the last error.
 */
using System.Net.Mail;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.Objects;
using CymeNix.Framework.UIRenderer;
using CymeNix.Framework.Security;


namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Defines wrapper object for SpvNewsViewer class.
	/// </summary>
	[FxClass(Viewers=FxClassViewers.Configuration|FxClassViewers.Form,FormWidth=800,FormHeight=600)]
	public class SpvNewsViewerWrapper : FxObject
	{
		SpvNewsViewer news;
		/// <summary>
		/// SpvNewsViewer reference
		/// </summary>
		[FxProperty(NoDB=true,Wrapper=FxPropertyWrapperStyle.ExpandObject)]
		public SpvNewsViewer News
		{
			get 
			{
				// Created on first read and recreated if it was set to null, so this getter never
				// returns null.
				if (news == null) news = new SpvNewsViewer(); 
				return news;
			}
			set { news = value; }
		}
	}

	/// <summary>
	/// Defines news viewer
	/// </summary>
	public class SpvNewsViewer
	{
		/// <summary>
		/// Null until an error is assigned through LastError.
		/// </summary>
		FxException lastError;

		public FxException LastError
		{
			get { return lastError; }
			set { lastError = value; }
		}
	}
}
