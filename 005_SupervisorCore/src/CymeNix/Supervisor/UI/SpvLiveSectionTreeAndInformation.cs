using System;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Web;
using System.ServiceProcess;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters;
using CymeNix.Framework;
using CymeNix.Framework.Security;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Security;
using CymeNix.Supervisor.Video;
using CymeNix.Supervisor.Monitors;


namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Summary description for SpvLiveSectionTreeAndInformation.
	/// </summary>
	[FxClass(
		// Set the viewers as FxDetail
		Viewers					=	FxClassViewers.FxDetail,
		LeftBorder				=	10,
		RightBorder				=   10,
		TopBorder				=   10,
		BottomBorder			=	10,
		Translate				=	false)]
	public class SpvLiveSectionTreeAndInformation : FxObject, IDisposable
	{
		#region Dispose Pattern
		/// <summary>
		/// Runs the disposing path, which disposes the sound control and every disposable child of
		/// the info detail.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Dispose of this instance.
		/// </summary>
		/// <param name="disposing"></param>
		protected void Dispose(bool disposing)
		{
			// Take yourself off the Finalization queue
			if (disposing)  
			{
				if (soundControl != null)
					soundControl.Dispose();
				// Only the children of the info detail are disposed; the detail itself stays
				// referenced.
				if (infoObject != null)
				{
					foreach (FxObject child in infoObject)
						if (child as IDisposable != null)
							((IDisposable)child).Dispose();
				}
				// Suppressed only on explicit disposal, so the finalizer does not run afterwards.
				GC.SuppressFinalize(this);  
			}
		}
		/// <summary>
		/// The finalizer passes false, and the false path releases nothing.
		/// </summary>
		~SpvLiveSectionTreeAndInformation()
		{
			Dispose(false);
		}
		#endregion

		FxDetail infoObject;
		/// <summary>
		/// Gets or sets the info object.
		/// </summary>
		/// <value>The info object.</value>
		[FxProperty(
			 Wrapper		=	FxPropertyWrapperStyle.Vertical)]
		public FxDetail InfoObject
		{
			get
			{
				return infoObject;
			}
			set
			{
				// Assigning the same instance does nothing, so its children are not disposed and
				// no event is raised. On a real change, the old detail's disposable children are
				// disposed before the swap.
				if (infoObject != value)
				{
					if (infoObject != null)
					{
						foreach (FxObject child in infoObject)
							if (child as IDisposable != null)
								((IDisposable)child).Dispose();
					}
					infoObject = value;
					if (infoObjectChanged != null)
						infoObjectChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Kept out of serialization so that subscribers are not serialized with the object.
		/// </summary>
		[NonSerialized]
		EventHandler infoObjectChanged;
		/// <summary>
		/// Occurs when [info object changed].
		/// </summary>
		public event EventHandler InfoObjectChanged
		{
			// Synchronized locks on the instance, so concurrent add and remove calls run one at a
			// time.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{
				infoObjectChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{
				infoObjectChanged -= value;
			}
		}

		FxTree tree;
		/// <summary>
		/// Gets or sets the tree.
		/// </summary>
		/// <value>The tree.</value>
		[FxProperty(Wrapper		=	FxPropertyWrapperStyle.Horizontal,
			EditInViewers		=	true,
			Width				=   222,
			Height				=   489,
			ShowLines			=   true,
			ShowSelection		=   true,
			IgnoreFocus			=	true,
			Expanded			=   true)]
		public FxTree Tree
		{
			get
			{
				return tree;
			}
			set
			{
				if (tree != value)
				{
					tree = value;
					if (treeChanged != null)
						treeChanged(this, new EventArgs());
				}
			}
		}
		
		[NonSerialized]
		EventHandler treeChanged;
		/// <summary>
		/// Occurs when [tree changed].
		/// </summary>
		public event EventHandler TreeChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{
				treeChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{
				treeChanged -= value;
			}
		}

		FxToolBar soundToolBar;
		/// <summary>
		/// Gets or sets the sound tool bar.
		/// </summary>
		/// <value>The sound tool bar.</value>
		[FxProperty(
			NoDB				=	true,
			Vertical			=	false,
			Wrapper				=	FxPropertyWrapperStyle.Horizontal)]
		[FxAccessPermissions(FxAccessLevel.Execute, new Type[]{typeof(SpvRemoteAudioPermission)})]
		public FxToolBar SoundToolBar
		{
			get
			{
				return soundToolBar;
			}
			set
			{
				if(soundToolBar != value)
					soundToolBar = value;
			}
		}

		SpvSoundControls soundControl;
		/// <summary>
		/// Gets or sets the sound control.
		/// </summary>
		/// <value>The sound control.</value>
		[FxProperty(
			 NoDB				=	true,
			NoUI				=	true)]
		public SpvSoundControls SoundControl
		{
			get
			{
				return soundControl;
			}
			set
			{
				if(soundControl != value)
					soundControl = value;
			}
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="SpvLiveSectionTreeAndInformation"/> class.
		/// </summary>
		public SpvLiveSectionTreeAndInformation()
		{
			// The sound control is created first because the toolbar is built over it.
			soundControl							= new SpvSoundControls();
			soundToolBar							= new FxToolBar(soundControl);
		}
	}
}
