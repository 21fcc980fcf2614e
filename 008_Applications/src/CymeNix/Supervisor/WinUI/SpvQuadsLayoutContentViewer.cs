/*
 * Shows one small selectable viewer for each stored SpvQuadsLayout, stacked vertically, and keeps
 * their selection in step with the SpvQuadsLayoutPanel assigned as Value. The Value setter first
 * tears down the child viewers and event hooks of the previous panel, then builds new children and
 * subscribes to the new panel's SelectedQuadsLayoutChanged. A click on a child marks it as the
 * only selected one and writes its layout back to the panel. A selection change reported by the
 * panel enables the children and marks the matching one, or disables them all when there is no
 * selection.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.WinUI
{
	/// <summary>
	/// Descripción breve de SpvQuadsLayoutPanelContentViewer.
	/// </summary>
    public class SpvQuadsLayoutPanelContentViewer : FxContentViewer
	{
		/// <summary> 
		/// Variable del diseñador requerida.
		/// </summary>
		private System.ComponentModel.IContainer components;

        #region Constructor y Dispose
        /// <summary>
        /// The designer sets the control to 30 by 30; the child viewers are only created later,
        /// when Value is assigned.
        /// </summary>
        public SpvQuadsLayoutPanelContentViewer()
		{
			InitializeComponent();
		}
        /// <summary> 
        /// Limpiar los recursos que se estén utilizando.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			// The designer container is disposed only on an explicit Dispose call, while
			// base.Dispose runs in both cases.
			if( disposing )
			{
                if ( components != null )
			    {
				components.Dispose();
			}
		}
			base.Dispose( disposing );
        }
		#endregion

		#region Código generado por el Diseñador de componentes
		/// <summary> 
		/// Método necesario para admitir el Diseñador. No se puede modificar
		/// el contenido del método con el editor de código.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
            // 
            // SpvQuadsLayoutContentViewer
            // 
            this.Name = "SpvQuadsLayoutContentViewer";
            this.Size = new System.Drawing.Size(30, 30);
            this.ResumeLayout(false);
		}
		#endregion

        #region Atributos privados
        /// <summary>
        /// Size given to each child viewer; its 30 by 30 matches MinWidth, MinHeight and the
        /// designer size.
        /// </summary>
        private Size quadLayoutSize = new Size(30, 30);
        #endregion

        #region Propiedades de la clase
        public override Object Value
        {
            get { return base.Value; }
            set
            {
                // The previous value is read before base.Value is replaced, so its handlers can
                // still be detached from it.
                SpvQuadsLayoutPanel quadsLayoutPanel = base.Value as SpvQuadsLayoutPanel;
                if (quadsLayoutPanel != null)
                {
                    //remove all SpvQuadLayoutContentViewer
                    foreach (Control control in Controls)
                    {
                        SpvQuadLayoutContentViewer viewer = control as SpvQuadLayoutContentViewer;
                        if (viewer != null)
                        {
                            // The click handler is detached before the children are removed, so
                            // removed viewers no longer call back into this control.
                            viewer.Click -= new EventHandler(this.viewer_Click);
                        }
                    }
                    // Removes every child control, not only the layout viewers.
                    Controls.Clear();

                    // Unsubscribing keeps an earlier panel from updating children that now belong
                    // to a different panel.
                    quadsLayoutPanel.SelectedQuadsLayoutChanged -= new EventHandler(this.quadsLayoutPanel_SelectedQuadsLayoutChanged);
                }

                base.Value = value;

                quadsLayoutPanel = value as SpvQuadsLayoutPanel;
                if (quadsLayoutPanel != null)
                {
                    //add a SpvQuadLayoutContentViewer for each layout
                    FxCollection collection = new FxCollection(typeof(SpvQuadsLayout));
                    // Loads the stored SpvQuadsLayout objects into the collection; one child
                    // viewer is made per entry in collection.Objects, and none when it is empty.
                    collection.GetExcerpts(typeof(SpvQuadsLayout));
                    int top = 0;
                    foreach (SpvQuadsLayout layout in collection.Objects)
                    {
                        SpvQuadLayoutContentViewer viewer = new SpvQuadLayoutContentViewer();
                        // Children are stacked top to bottom at x 0: with three layouts and a
                        // height of 30 they sit at y 0, 30 and 60.
                        viewer.Bounds = new Rectangle(new Point(0, top), quadLayoutSize);
                        viewer.Value = layout;
                        
                        //if no selected layout disable viewer
                        if (quadsLayoutPanel.SelectedQuadsLayout == null)
                        {
                            // While the panel has no selection each viewer is disabled; the change
                            // handler enables them once a selection exists.
                            viewer.Enabled = false;
                        }
                        else
                        {
                            viewer.Enabled = true;
                        }

                        viewer.Click += new EventHandler(this.viewer_Click);
                        Controls.Add(viewer);
                       
                        top += viewer.Bounds.Height;
                    }
                    
                    // The handler is subscribed only after the children exist, so it always works
                    // on the full set.
                    quadsLayoutPanel.SelectedQuadsLayoutChanged += new EventHandler(this.quadsLayoutPanel_SelectedQuadsLayoutChanged);
                }
            }
        }
        public override int MinWidth
        {
            get { return 30; }
        }

        public override int MinHeight
        {
            get { return 30; }
        }

        public override FxWidthStyle WidthStyle
        {
            get { return FxWidthStyle.Variable; }
        }

        public override FxHeightStyle HeightStyle
        {
            get { return FxHeightStyle.Variable; }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Re-syncs the children with the panel's selection. With a selection, all are enabled and
        /// only the viewer whose layout equals the selected object is marked. Without one, all are
        /// disabled and their IsSelected values are left unchanged.
        /// </summary>
        private void quadsLayoutPanel_SelectedQuadsLayoutChanged(object sender, EventArgs e)
        {
            SpvQuadsLayoutPanel quadsLayoutPanel = base.Value as SpvQuadsLayoutPanel;
            if (quadsLayoutPanel != null)
            {
                SpvQuadsLayout selectedQuadsLayout = null;
                if (quadsLayoutPanel.SelectedQuadsLayout != null)
                {
                    // The selection is read through GetObject and cast, so the comparison below
                    // uses the SpvQuadsLayout instance it yields.
                    selectedQuadsLayout = quadsLayoutPanel.SelectedQuadsLayout.GetObject() as SpvQuadsLayout;
                }
                foreach (Control control in Controls)
                {
                    SpvQuadLayoutContentViewer viewer = control as SpvQuadLayoutContentViewer;
                    if (viewer != null)
                    {
                        if (quadsLayoutPanel.SelectedQuadsLayout != null)
                        {
                            viewer.Enabled = true;
                            if (selectedQuadsLayout.Equals((SpvQuadsLayout)viewer.Value))
                            {
                                viewer.IsSelected = true;
                            }
                            else
                            {
                                viewer.IsSelected = false;
                            }
                        }
                        else
                        {
                            viewer.Enabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks only the clicked viewer as selected and clears all others, then hands the clicked
        /// viewer's layout to the panel as the new selection.
        /// </summary>
        private void viewer_Click(object sender, EventArgs e)
        {
            SpvQuadsLayoutPanel quadsLayoutPanel = base.Value as SpvQuadsLayoutPanel;
            if (quadsLayoutPanel != null)
            {
                SpvQuadLayoutContentViewer clickedViewer = sender as SpvQuadLayoutContentViewer;
                foreach (Control control in Controls)
                {
                    SpvQuadLayoutContentViewer viewer = control as SpvQuadLayoutContentViewer;
                    if (viewer != null)
                    {
                        if (clickedViewer == viewer)
                        {
                            viewer.IsSelected = true;
                        }
                        else
                        {
                            viewer.IsSelected = false;
                        }
                    }
                }

                //set selected quads layout
                quadsLayoutPanel.SelectedQuadsLayout = (SpvQuadsLayout)clickedViewer.Value;
            }
        }
        #endregion
	}
}
