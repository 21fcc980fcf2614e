/*
 * Tab control with one tab per section, each tab filled with an FxTiledViewer that
 * GetSectionViewer creates on the first request for that section. Sections can be hidden and shown
 * again: hidden pages wait in a table outside TabPages and are put back by the order in which
 * their sections were first requested. Size limits and width and height styles combine every
 * section viewer, hidden ones included, and add the tab strip, so a tiling parent can handle the
 * control as a single tile. Layout requests from section viewers, and hiding or showing a section,
 * are passed on through LayoutRequired.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using CymeNix.Framework.UI;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Control de pestañas de las secciones de un visor de objetos: cada pestaña (de nombre la seccion)
	/// contiene un FxTiledViewer con los visores de la seccion.
	/// </summary>
	public class FxTiledTabControl : FxTabControl, IFxTile, IFxViewer
	{
		/// <summary>
		/// Section name to viewer; entries are never removed, so hidden sections still count in the
		/// metrics and in Translate.
		/// </summary>
		private Hashtable sectionViewers = new Hashtable();
		/// <summary>
		/// Hidden pages by section name; while a page is here it is out of TabPages.
		/// </summary>
		private Hashtable invisiblePages = new Hashtable();
		/// <summary>
		/// Section names in creation order, used by VisibleSection to put a page back in its place.
		/// </summary>
		private ArrayList sectionOrder = new ArrayList();
		private bool alignment;
		private ScrollableControl.DockPaddingEdges dockPadding;
		private Panel paddingHolder = new Panel();

		public event EventHandler LayoutRequired;

		public FxTiledTabControl()
		{
			this.TabStop = false;
			// The padding reported by IFxTile.DockPadding comes from a Panel that is not added to
			// any control here, and that panel is disposed with this control.
			this.dockPadding = this.paddingHolder.DockPadding;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Las pestañas ocultas no estan entre los controles: se liberan aqui
				foreach (TabPage page in this.invisiblePages.Values)
				{
					page.Dispose();
				}
				this.invisiblePages.Clear();
				this.paddingHolder.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Properties
		/// <summary>
		/// Posicion de las pestañas
		/// </summary>
		public TabAlignment TabAlignment
		{
			get { return base.Alignment; }
			set { base.Alignment = value; }
		}

		/// <summary>
		/// Aspecto de las pestañas
		/// </summary>
		public TabAppearance TabAppearance
		{
			get { return this.Appearance; }
			set { this.Appearance = value; }
		}

		/// <summary>
		/// Indica si los visores de las secciones se alinean a la izquierda
		/// </summary>
		public new bool Alignment
		{
			// Only stored; IFxTile.Alignment reads it to choose TopLeft over TopCenter. The tab
			// position itself is TabAlignment, because this property hides the base Alignment.
			get { return this.alignment; }
			set { this.alignment = value; }
		}

		/// <summary>
		/// Nombre de la seccion seleccionada
		/// </summary>
		public string SelectedSection
		{
			get { return this.SelectedTab == null ? null : this.SelectedTab.Name; }
		}
		#endregion

		#region Sections
		/// <summary>
		/// Devuelve el visor de la seccion, creando su pestaña si no existe
		/// </summary>
		public FxTiledViewer GetSectionViewer(string sectionName)
		{
			// A missing key gives null, so the first call builds the page and viewer; later calls
			// return the same viewer. The tab text is localized only when a framework exists,
			// otherwise it is the raw name.
			FxTiledViewer viewer = (FxTiledViewer)this.sectionViewers[sectionName];
			if (viewer == null)
			{
				TabPage page = new TabPage();
				page.Name = sectionName;
				page.Text = FxFramework.Framework != null ? FxFramework.Framework.Translator.GetLocalizedString(sectionName) : sectionName;
				viewer = new FxTiledViewer();
				viewer.Dock = DockStyle.Fill;
				// Layout requests from the section viewer go out through this control's
				// LayoutRequired.
				viewer.LayoutRequired += new EventHandler(this.sectionViewer_LayoutRequired);
				page.Controls.Add(viewer);
				this.TabPages.Add(page);
				this.sectionViewers[sectionName] = viewer;
				// Recorded once per section, so its position stays the same across hiding and
				// showing.
				this.sectionOrder.Add(sectionName);
			}
			return viewer;
		}

		/// <summary>
		/// Selecciona la pestaña de la seccion
		/// </summary>
		public void SelectSectionViewer(string sectionName)
		{
			// Matches on the page Name; hidden or unknown sections are not in TabPages, so nothing
			// is selected for them.
			foreach (TabPage page in this.TabPages)
			{
				if (page.Name == sectionName)
				{
					if (this.SelectedTab != page)
					{
						this.SelectedTab = page;
					}
					break;
				}
			}
		}

		/// <summary>
		/// Vuelve a mostrar la pestaña de una seccion oculta, en su sitio
		/// </summary>
		public void VisibleSection(string sectionName)
		{
			TabPage page = (TabPage)this.invisiblePages[sectionName];
			// No effect when the section is not hidden.
			if (page != null)
			{
				this.invisiblePages.Remove(sectionName);
				// Example: sections a, b, c with b hidden and tabs a, c: b has order 1, the loop
				// counts a (order 0) and stops at c (order 2), so b is inserted at index 1.
				int order = this.sectionOrder.IndexOf(sectionName);
				int index = 0;
				foreach (TabPage current in this.TabPages)
				{
					if (this.sectionOrder.IndexOf(current.Name) > order)
					{
						break;
					}
					index++;
				}
				this.TabPages.Insert(index, page);
				this.FireLayoutRequired();
			}
		}

		/// <summary>
		/// Oculta la pestaña de una seccion
		/// </summary>
		public void InvisibleSection(string sectionName)
		{
			foreach (TabPage page in this.TabPages)
			{
				if (page.Name == sectionName)
				{
					// Kept here before removal so the page survives outside the tab control and is
					// disposed in Dispose if never shown again.
					this.invisiblePages[sectionName] = page;
					this.TabPages.Remove(page);
					this.FireLayoutRequired();
					break;
				}
			}
		}

		private void sectionViewer_LayoutRequired(object sender, EventArgs e)
		{
			this.FireLayoutRequired();
		}

		private void FireLayoutRequired()
		{
			if (this.LayoutRequired != null)
			{
				this.LayoutRequired(this, EventArgs.Empty);
			}
		}
		#endregion

		#region Metrics
		private Size TabsSize
		{
			get
			{
				// Tab strip thickness is TabSize plus 4, added to the width when tabs are on the
				// left or right and to the height otherwise; the other side gets 4. Example:
				// TabSize 20 on top gives 4 by 24.
				int size = this.TabSize + 4;
				if (base.Alignment == TabAlignment.Left || base.Alignment == TabAlignment.Right)
				{
					return new Size(size, 4);
				}
				return new Size(4, size);
			}
		}

		public int MinWidth
		{
			get
			{
				// Widest section minimum plus the strip; with no sections only the strip width is
				// returned.
				int width = 0;
				foreach (FxTiledViewer viewer in this.sectionViewers.Values)
				{
					width = Math.Max(width, viewer.MinWidth);
				}
				return width + this.TabsSize.Width;
			}
		}

		public int MinHeight
		{
			get
			{
				int height = 0;
				foreach (FxTiledViewer viewer in this.sectionViewers.Values)
				{
					height = Math.Max(height, viewer.MinHeight);
				}
				return height + this.TabsSize.Height;
			}
		}

		public FxWidthStyle WidthStyle
		{
			get
			{
				// Variable if any section viewer is variable; Fixed otherwise, including when
				// there are no sections.
				foreach (FxTiledViewer viewer in this.sectionViewers.Values)
				{
					if (viewer.WidthStyle == FxWidthStyle.Variable)
					{
						return FxWidthStyle.Variable;
					}
				}
				return FxWidthStyle.Fixed;
			}
		}

		public FxHeightStyle HeightStyle
		{
			get
			{
				foreach (FxTiledViewer viewer in this.sectionViewers.Values)
				{
					if (viewer.HeightStyle == FxHeightStyle.Variable)
					{
						return FxHeightStyle.Variable;
					}
				}
				return FxHeightStyle.Fixed;
			}
		}

		public void Translate()
		{
			foreach (TabPage page in this.TabPages)
			{
				// Visible tabs for which IsSpecialTab is true keep their text; hidden pages are
				// translated without that check.
				if (!IsSpecialTab(page) && FxTranslator.IsLocalizable(page.Name))
				{
					page.Text = FxFramework.Framework.Translator.GetLocalizedString(page.Name);
				}
			}
			foreach (TabPage page in this.invisiblePages.Values)
			{
				if (FxTranslator.IsLocalizable(page.Name))
				{
					page.Text = FxFramework.Framework.Translator.GetLocalizedString(page.Name);
				}
			}
			// Viewers of hidden sections are translated too.
			foreach (FxTiledViewer viewer in this.sectionViewers.Values)
			{
				viewer.Translate();
			}
		}

		public IFxForm ContainerForm
		{
			get { return this.FindForm() as IFxForm; }
		}
		#endregion

		#region IFxTile Members
		ScrollableControl.DockPaddingEdges IFxTile.DockPadding
		{
			get { return this.dockPadding; }
		}

		public int MaxPerRow
		{
			get { return 1; }
		}

		public bool TileVisible
		{
			// The tile counts as invisible when every section is hidden or none has been created.
			get { return this.TabPages.Count > 0; }
		}

		Rectangle IFxTile.Bounds
		{
			get { return this.Bounds; }
			set { this.Bounds = value; }
		}

		public Size TileSeparation
		{
			get { return FxViewer.Separation; }
		}

		ContentAlignment IFxTile.Alignment
		{
			get { return this.alignment ? ContentAlignment.TopLeft : ContentAlignment.TopCenter; }
		}

		int IFxViewer.Width
		{
			get { return this.Width; }
			set { this.Width = value; }
		}

		int IFxViewer.Height
		{
			get { return this.Height; }
			set { this.Height = value; }
		}
		#endregion
	}
}
