using System;
using System.ComponentModel;
using System.Windows.Forms;

using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Content viewer for details
	/// </summary>
	public class FxDetailContentViewer : FxContentViewer
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Creates a new instance of the FxDetailContentViewer class
		/// </summary>
		public FxDetailContentViewer()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// FxDetailContentViewer
			// 
			this.Name = "FxDetailContentViewer";
		}
		#endregion

		#region Translation

		public override void Translate()
		{
			// Every child is cast to FxObjectViewer, so adding any other kind of control here
			// throws InvalidCastException.
			foreach (FxObjectViewer objectViewer in this.Controls)
			{
				objectViewer.Translate ();
			}
			base.Translate ();
		}

		#endregion
		#region Properties

		/// <summary>
		/// Minimal width required by the viewer
		/// </summary>
		public override int MinWidth
		{
			get
			{
				// Only the first child is measured, because the setter keeps at most one viewer
				// docked to fill. With no child, the default detail size applies.
				return (this.Controls.Count == 0) ?
					FxViewer.DetailSize.Width :
					((FxObjectViewer)this.Controls[0]).MinWidth;
			}
		}

		/// <summary>
		/// Minimal height required by the viewer
		/// </summary>
		public override int MinHeight
		{
			get
			{
				return (this.Controls.Count == 0) ?
					FxViewer.DetailSize.Height :
					((FxObjectViewer)this.Controls[0]).MinHeight;
			}
		}

		/// <summary>
		/// Property accessor
		/// </summary>
		public override object Value
		{
			get
			{
				return base.Value;
			}

			// The old child viewer is reused when its class type equals the exact runtime type of
			// the first detail item. Otherwise a new viewer is built and the old one is disposed
			// only after the layout request at the end. If the value is null, FxNothing, FxSeveral
			// or an empty detail, the old viewer is also disposed, TabStop ends false and no new
			// viewer is added.
			set
			{
				bool tabStop = false;
				FxObjectViewer currentObjectViewer = null;

				if (this.Controls.Count > 0)
				{
					currentObjectViewer = (FxObjectViewer)this.Controls[0];
				}

				base.Value = value;

				if (value == null || value is FxNothing || value is FxSeveral)
				{
					this.Enabled = false;
					currentObjectViewer = null;
				}
				else
				{
					FxDetail detail = (FxDetail)value;
					if (detail.Count > 0)
					{
						FxObjectViewer objectViewer = null;

						// This is an exact type match through Equals, so an item of a subclass
						// gets a fresh viewer.
						if (currentObjectViewer != null && currentObjectViewer.ClassInfo.ClassType.Equals(detail[0].GetType()))
						{
							objectViewer = currentObjectViewer;
							currentObjectViewer = null;
							objectViewer.Value = detail;
						}
						else
						{
							objectViewer = (FxObjectViewer)FxFramework.Client.GetObjectViewer((this.ReadOnly) ? FxViewerStyle.ReadOnly : FxViewerStyle.ReadWrite, detail, false, null);
							objectViewer.Translate();
							objectViewer.Dock = DockStyle.Fill;

							objectViewer.Value = detail;
							this.Controls.Add(objectViewer);
						}

						// The tabstop must be only true if one of the objects viewer in the list has the tabstop to true
						tabStop = objectViewer.TabStop;

					}
					this.Enabled = true;
				}
				this.TabStop = tabStop;
				this.FireLayoutRequired(this.PropertyViewer);
				// Disposal comes after FireLayoutRequired, so the layout pass still sees the old
				// viewer when no replacement was added.
				if(currentObjectViewer != null)
				{
					currentObjectViewer.Dispose();
				}
			}
		}

		#endregion
	}
}
