using System;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Runtime.Serialization.Formatters;
using CymeNix.Framework;
using CymeNix.Framework.Security;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Summary description for SpvDomeAndPhotoControls.
	/// </summary>
	[FxClass(UIClass			=	true,
		MaxPerRow				=	2,
		Translate				=	false)]
	public class SpvDomeAndPhotoControls : FxObject, IDisposable
	{
		#region Dispose Pattern
		/// <summary>
		/// Dispose of this instance.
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
				// Disposes the two children created in the constructor. domeCommandPalette is not
				// disposed here, and a photo control replaced through LocalPhotoControls is not
				// disposed either.
				if (domeControls != null)
					domeControls.Dispose();
				if (localPhotoControls != null)
					localPhotoControls.Dispose();
				GC.SuppressFinalize(this);  
			}
		}
		/// <summary>
		/// Dispose(false) releases nothing. The children are released only by an explicit Dispose.
		/// </summary>
		~SpvDomeAndPhotoControls()
		{
			Dispose(false);
		}
		#endregion

		SpvLocalPhotoControls localPhotoControls;
		/// <summary>
		/// Gets or sets the local photo controls.
		/// </summary>
		/// <value>The local photo controls.</value>
		[FxProperty(Wrapper = FxPropertyWrapperStyle.Horizontal,
			 NoDB				= true,
			MaxPerRow			=	2)]
		public SpvLocalPhotoControls LocalPhotoControls
		{
			get
			{
				return localPhotoControls;
			}
			set
			{
				if(localPhotoControls != value)
					localPhotoControls = value;
			}
		}

		FxCommandPalette domeCommandPalette;
		/// <summary>
		/// Gets or sets the dome tool bar.
		/// </summary>
		/// <value>The dome tool bar.</value>
		[FxProperty(
			NoDB				=	true,
			Wrapper				=	FxPropertyWrapperStyle.Horizontal,
			MaxPerRow			=	2)]
		public FxCommandPalette DomeToolBar
		{
			get
			{
				return domeCommandPalette;
			}
			set
			{
				domeCommandPalette = value;
			}
		}

		SpvDomeControls domeControls;
		/// <summary>
		/// Gets or sets the dome controls.
		/// </summary>
		/// <value>The dome controls.</value>
		[FxProperty(
			NoDB				=	true,
			NoUI				=	true)]
		public SpvDomeControls DomeControls
		{
			get
			{
				return domeControls;
			}
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="SpvDomeAndPhotoControls"/> class.
		/// </summary>
		public SpvDomeAndPhotoControls()
		{
			// Dome
			localPhotoControls						= new SpvLocalPhotoControls();
			domeControls							= new SpvDomeControls();
			// The palette is built over domeControls, so it must be created after it. DomeControls
			// has no setter, so the instance given to the palette stays the one exposed.
			domeCommandPalette						= new FxCommandPalette(domeControls);
		}
	}
}
