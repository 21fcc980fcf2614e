/*
 * Edits an SpvVMDConfiguration as a grid of 10 columns by 8 rows drawn over its reference image;
 * clicking a cell toggles its flag in a bool array shared with the configuration. Setting Value
 * subscribes to the new configuration's image, points and enabled events, computes the cell size
 * from the current control size, and either adopts the configuration's Points array or gives it a
 * new all-false one. OnResize recomputes the cell size. OnPaint draws the image, the grid lines
 * and a filled circle for each selected cell. OnMouseDown toggles a cell, writes the array back
 * and raises FireSelectedPointsChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using CymeNix.Framework.WinUI;
using CymeNix.Framework;
using CymeNix.Framework.Reflection;
using CymeNix.Supervisor.RecordedVideo;

namespace CymeNix.Supervisor.WinUI
{
    /// <summary>
    /// Summary description for SpvVMDConfigurationContentViewer.
    /// </summary>
    public class SpvVMDConfigurationContentViewer : FxContentViewer
    {
        private IContainer components;
        /// <summary>
        /// Size of one grid cell from integer division of the control size; it stays Empty until
        /// Value or OnResize sets it, and clicks are ignored while either side is zero.
        /// </summary>
        private Size cellSize = Size.Empty;
        private const int widthPoints = 10;
        /// <summary>
        /// Grid rows; points is indexed [row, column], so its shape is [heightPoints, widthPoints].
        /// </summary>
        private const int heightPoints = 8;
        private Pen linePen = null;
        private int circleDiametro;
        /// <summary>
        /// After Value is set this is the same array object as the configuration's Points, so
        /// toggling an element here changes the configuration's data directly.
        /// </summary>
        private bool[,] points = null;
        private Brush circleBrush;

        public SpvVMDConfigurationContentViewer()
        {
            InitializeComponent();
            // With these styles and the empty OnPaintBackground, the background is never erased;
            // OnPaint covers the whole area with the image or with black instead.
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.circleBrush = FxViewer.Skin.GetStyleInformation(FxControlStyles.UIEnabledRuler).GetBackgroundBrush();        
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            //don't call base will be solve flickering adding and setting paint control
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.components = new Container();
            this.linePen = new Pen(FxViewer.Skin.GetStyleInformation(FxControlStyles.UIEnabledRuler).GetForegroundBrush(), 2.0f);
        }
        #endregion

        public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                // Reference comparison: assigning the same configuration again changes nothing, so
                // its handlers are not attached twice.
                if (this.Value != value)
                {
                    SpvVMDConfiguration configuration = this.Value as SpvVMDConfiguration;
                    if (configuration != null)
                    {
                        configuration.RefImageChanged -= new EventHandler(vmd_RefImageChanged);
                        configuration.SelectedPointsChanged -= new EventHandler(vmd_SelectedPointsChanged);
                        configuration.EnabledChanged -= new EventHandler(vmd_EnabledChanged);
                    }

                    base.Value = value;

                    configuration = this.Value as SpvVMDConfiguration;
                    if (configuration != null)
                    {
                        configuration.RefImageChanged += new EventHandler(vmd_RefImageChanged);
                        configuration.SelectedPointsChanged += new EventHandler(vmd_SelectedPointsChanged);
                        configuration.EnabledChanged += new EventHandler(vmd_EnabledChanged);

                        // Example: a 325 by 250 control gives 32 by 31 pixel cells and a circle
                        // diameter of 31 / 2.5 = 12.4, truncated to 12.
                        this.cellSize = new Size(this.Width / widthPoints, this.Height / heightPoints);
                        this.circleDiametro = (int)((Math.Min(this.cellSize.Width, this.cellSize.Height))/2.5f);
                        if (configuration.Points != null)
                            this.points = configuration.Points;
                        else
                        {
                            this.points = new bool[heightPoints, widthPoints];

                            for (int i = 0; i < heightPoints; i++)
                            {
                                for (int j = 0; j < widthPoints; j++)
                                    this.points[i, j] = false;
                            }
                        }
                        // Written back in both branches, so the configuration and the viewer hold
                        // one shared array.
                        configuration.Points = this.points;
                    }
                }


            }


        }

        protected override void OnResize(EventArgs e)
        {
            this.cellSize = new Size(this.Width / widthPoints, this.Height / heightPoints);
            this.circleDiametro = (int)((Math.Min(this.cellSize.Width, this.cellSize.Height))/2.5f);
            this.Invalidate();
            base.OnResize(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            SpvVMDConfiguration configuration = this.Value as SpvVMDConfiguration;
            if (configuration != null)       
            {
                     
                int appoLarghezzaCella = 0;
                int appoHeightCella = 0;
                
                if (configuration.RefImage != null)
                    e.Graphics.DrawImage(configuration.RefImage, 0, 0, this.Width, this.Height);
                else
                    e.Graphics.FillRectangle(Brushes.Black, 0, 0, this.Width, this.Height);

                // Draws heightPoints + 1 horizontal lines, the last one moved up a pixel. With
                // 31-pixel rows, lines fall at 0, 31 and so on to 217, and the ninth at 247
                // instead of 248. Lines span cellSize.Width * widthPoints, so pixels left over by
                // the integer division stay outside the grid.
                for (int i = 0; i < heightPoints + 1; i++)
                {
                    if (i == heightPoints)
                        appoHeightCella--;

                    e.Graphics.DrawLine(linePen, 0, appoHeightCella, this.cellSize.Width * widthPoints, appoHeightCella);
                    appoHeightCella += this.cellSize.Height;

                }//end for on row

                // Same scheme for the 11 vertical lines, the last moved left by one pixel.
                for (int j = 0; j < widthPoints + 1; j++)
                {
                    if (j == widthPoints)
                        appoLarghezzaCella--;

                    e.Graphics.DrawLine(linePen, appoLarghezzaCella, 0, appoLarghezzaCella, this.cellSize.Height * heightPoints);
                    appoLarghezzaCella += this.cellSize.Width;

                }//end for on col
                int circleDiametro = (int)((Math.Min(this.cellSize.Width, this.cellSize.Height)) / 2.5f);

                appoHeightCella = 0;
                // Each selected cell gets a circle centred in it: with 32 by 31 cells and diameter
                // 12, cell [2,3] is drawn at x = 96 + 16 - 6 = 106 and y = 62 + 15 - 6 = 71.
                for (int i = 0; i < heightPoints; i++)
                {
                    appoLarghezzaCella = 0;
                    for (int j = 0; j < widthPoints; j++)
                    {
                        if (points[i, j])
                        {
                            e.Graphics.FillEllipse(circleBrush, appoLarghezzaCella + cellSize.Width / 2 - circleDiametro / 2, appoHeightCella + cellSize.Height / 2 - circleDiametro / 2, circleDiametro, circleDiametro);
                        }
                        appoLarghezzaCella += this.cellSize.Width;
                    }//end fori on width points
                    appoHeightCella += this.cellSize.Height;

                }//end for on height points

            }//end if(configuration != null)

            base.OnPaint(e);
        }
        /// <summary>
        /// Set the control as enabled when the vmd configuration is enabled.
        /// </summary>
        private void vmd_EnabledChanged(object sender, EventArgs e)
        {
            SpvVMDConfiguration configuration = this.Value as SpvVMDConfiguration;
            if (configuration != null)
                this.Enabled = configuration.Enabled;

        }//end vmd_EnabledChanged
        protected override void OnMouseDown(MouseEventArgs e)
        {
            SpvVMDConfiguration configuration = this.Value as SpvVMDConfiguration;
            if (configuration != null && cellSize.Width > 0 && cellSize.Height > 0)
            {
                // Integer division maps a pixel to its cell: X 100 and Y 70 with 32 by 31 cells
                // give column 3 and row 2. Clicks in the leftover strip past the last full cell
                // give index 10 or 8, and the range check drops them.
                int wInd = e.X / cellSize.Width;
                int hInd = e.Y / cellSize.Height;

                if (wInd >= 0 && wInd < widthPoints && hInd >= 0 && hInd < heightPoints)
                {
                    points[hInd, wInd] = !points[hInd, wInd];
                    // The array is assigned and the event fired so the configuration's listeners
                    // see the change; only the clicked cell's rectangle is repainted.
                    configuration.Points = points;
                    configuration.FireSelectedPointsChanged();
                    Rectangle rectCell = new Rectangle(wInd * cellSize.Width, hInd * cellSize.Height, cellSize.Width, cellSize.Height);
                    this.Invalidate(rectCell);
                }

            }//end if

            base.OnMouseDown(e);

        }//end OnMouseDown
        private void vmd_RefImageChanged(object sender, EventArgs e)
        {
            this.Invalidate();

        }//end vmd_RefImageChanged
        private void vmd_SelectedPointsChanged(object sender, EventArgs e)
        {
            // Acts only when the configuration's Points is null: a new all-false grid is created,
            // handed back and painted. A non-null Points, as after a click here, leaves the local
            // array as it is.
            SpvVMDConfiguration configuration = this.Value as SpvVMDConfiguration;
            if (configuration != null)
                if (configuration.Points == null)
                {
                    points = new bool[heightPoints, widthPoints];

                    for (int i = 0; i < heightPoints; i++)
                    {
                        for (int j = 0; j < widthPoints; j++)
                            points[i, j] = false;
                    }
                    configuration.Points = points;
                    this.Invalidate();
                }

        }//end vmd_SelectedPointsChanged

      
    }//end class SpvVMDConfigurationContentViewer
}
