/*
 * Wraps a single SpvVideoFrameHolder in an FxObject so it can be shown as a collapsible,
 * variable-height property 600 wide, with an optional link back to an SpvTemplateEvents. Replacing
 * the holder raises VideoViewerChanged, and nothing here is written to the database.
 */
namespace CymeNix.Supervisor.Events
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;
	using CymeNix.Framework;
	using CymeNix.Supervisor.UI;
	using CymeNix.Supervisor.Events;
	using CymeNix.Supervisor.Patrol;
	using CymeNix.Supervisor.Video;

	#region VideoViewerArea
	[FxClass(Viewers=FxClassViewers.BuiltIn, Translate=false)]
	public class VideoViewerArea : FxObject
	{		
		/// <summary>
		/// This is set only by the second constructor, so it stays null when the parameterless one
		/// is used.
		/// </summary>
		public SpvTemplateEvents parentReference;

		public VideoViewerArea()
		{
		}
		public VideoViewerArea(SpvTemplateEvents parentReference)
		{
			this.parentReference = parentReference;
		}

		/// <summary>
		/// Each instance starts with its own holder, so VideoViewer is not null until something
		/// assigns null.
		/// </summary>
		private SpvVideoFrameHolder videoViewer = new SpvVideoFrameHolder();
		private event EventHandler videoViewerChangedEvent;
		
		[FxProperty(Wrapper=FxPropertyWrapperStyle.Collapsable,
            IsHeightVariable=true, Width=600, NoDB = true)]
		public SpvVideoFrameHolder VideoViewer
		{
			get { return this.videoViewer; }
			set 
			{ 
				// The holders are compared by reference, and no SetDirty is called here.
				if (this.videoViewer != value)
				{
					this.videoViewer = value;
					if (this.videoViewerChangedEvent != null)
					{
						this.videoViewerChangedEvent(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler VideoViewerChanged
		{
			// The accessors lock the instance, so handlers added from several threads are not
			// lost.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.videoViewerChangedEvent += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.videoViewerChangedEvent -= value;
			}
		}
	}
	#endregion
}
