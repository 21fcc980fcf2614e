/*
 * Pairs a tree of cameras with a detail area (InfoObject). Whenever the detail is replaced or the
 * list is disposed, each disposable object inside the old detail is disposed. SpvEmptyObject is a
 * placeholder detail object that returns itself as its info object and owns a blank bitmap.
 */
using System;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.UI
{
	[FxClass(Viewers=FxClassViewers.Flash, RightBorder=10, LeftBorder=10, TopBorder=10, BottomBorder=10)]
	public class SpvCamerasList : FxObject, System.IDisposable
	{
		FxDetail infoObject = null;
		[FxProperty(Wrapper= FxPropertyWrapperStyle.Inherit, Height=100)]
		public FxDetail InfoObject
		{
			get
			{
				return this.infoObject;
			}
			set
			{
				// Assigning the same detail again skips everything. Otherwise the old detail's
				// disposable items are released before the new one is stored.
				if (this.infoObject != value)
				{
					if (this.infoObject != null)
					{
						foreach (FxObject obj in this.infoObject)
						{
							System.IDisposable disposable = obj as System.IDisposable;
							if (disposable != null)
							{
								disposable.Dispose();
							}
						}
					}
					this.infoObject = value;
					if (this.InfoObjectChanged != null)
					{
						this.InfoObjectChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler InfoObjectChanged;

		FxTree tree = null;
		[FxProperty(Wrapper = FxPropertyWrapperStyle.FxObject, EditInViewers = true, ShowLines = true, ShowSelection = true, Width = 220, Height = 540, HideRootNodes=true, IgnoreFocus = true)]
		public FxTree Tree
		{
			get
			{
				return this.tree;
			}
			set
			{
				if (this.tree != value)
				{
					this.tree = value;
					if (this.TreeChanged != null)
					{
						this.TreeChanged(this, new EventArgs());
					}
				}
			}
		}

		public event EventHandler TreeChanged;


		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// Disposes the items of the current detail the same way the setter does on replacement.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (disposing == true)
			{
				if (this.infoObject != null)
				{
					foreach (FxObject obj in this.infoObject)
					{
						System.IDisposable disposable = obj as System.IDisposable;
						if (disposable != null)
						{
							disposable.Dispose();
						}
					}
				}
				GC.SuppressFinalize(this);
			}
		}


		~SpvCamerasList()
		{
			this.Dispose(false);
		}
	}


	[FxClass(UIClass=true, Translate=false)]
	public class SpvEmptyObject : FxObject, IInfoProvider, System.IDisposable
	{
		/// <summary>
		/// Created on first read as a blank 80x60 bitmap, matching the property's display size, and
		/// owned by this object until disposed.
		/// </summary>
		System.Drawing.Bitmap image = null;
		[FxProperty(Wrapper= FxPropertyWrapperStyle.FxObject, Width=80, Height=60)]
		public System.Drawing.Bitmap Image
		{
			get
			{
				if (this.image == null)
				{
					image = new System.Drawing.Bitmap(80, 60);
				}
				return this.image;
			}
		}

		/// <summary>
		/// The placeholder describes itself, so it is its own info object.
		/// </summary>
		public FxObject GetInfoObject()
		{
			return this;
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		protected void Dispose(bool disposing)
		{
			if (disposing == true)
			{
				// The bitmap is released and the field cleared, so a later read of Image creates a
				// fresh one.
				if (this.image != null)
				{
					this.image.Dispose();
					this.image = null;
				}
				GC.SuppressFinalize(this);
			}
		}

		~SpvEmptyObject()
		{
			this.Dispose(false);
		}
	}
}
