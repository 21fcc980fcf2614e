/*
 * Holds one Image so it can be released through IDisposable: Dispose() disposes the held image, if
 * any, and suppresses finalization, while the finalizer path leaves the image untouched.
 */
using System;
using System.Drawing;

namespace CymeNix.Framework.UI
{
	/// <summary>
	/// Summary description for FxImageHolder.
	/// </summary>
	public class FxImageHolder: IDisposable
	{
		private Image imageHolded;

		public Image ImageHolded
		{
			get{return imageHolded;}
			set{imageHolded = value;}
		}

		public void Dispose() 
		{
			Dispose(true);
		}

		protected void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(imageHolded != null)
					imageHolded.Dispose();
				GC.SuppressFinalize(this);
			}
		}

		~FxImageHolder()
		{
			Dispose(false);
		}
	}
}
