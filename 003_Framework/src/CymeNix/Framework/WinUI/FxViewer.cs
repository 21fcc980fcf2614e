/*
 * Forms the base UserControl for framework viewers. It provides shared static layout metrics and
 * virtual sizing and alignment hooks that default to 0 or Variable and that subclasses override.
 * It also carries a LayoutRequired event, parent-chain colour lookup with a skin fallback, and
 * focus tracing. The metrics are static fields, so they are shared by every viewer in the process.
 * Colour, graphics and skin lookups fall back to the global framework whenever a control cannot
 * answer for itself.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI.Skin;

namespace CymeNix.Framework.WinUI
{
	public class FxViewer : UserControl, IFxViewer
	{	
		/// <summary>
		/// These delimit the link target inside a displayed value; the text viewer splits values on
		/// them.
		/// </summary>
		public const string startLinkTag = "<link_key>";
		public const string endLinkTag = "</link_key>";

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Enabled or disabled through the application configuration under this switch name.
		/// </summary>
		private static BooleanSwitch debugUserInterface = new BooleanSwitch("DebugUserInterface", null);

		private static Size separation = new Size(8, 8);
		private static Size buttonSeparation = new Size(2, 2);
		private static int rowHeight = 20;
		/// <summary>
		/// Static initializers run in declaration order, so rowHeight is already 20 here; moving
		/// this line above rowHeight would make these heights 0.
		/// </summary>
		private static Size textSize = new Size(80, RowHeight);
		private static Size multiTextSize = new Size(80, 2 * RowHeight);
		private static Size buttonSize = new Size(80, 24);
		private static Size imageSize = new Size(80, 60);
		private static Size spinButtonSize = new Size(50, 20);
		private static Size matrixSize = new Size(180, 86);
		private static Size treeSize = new Size(215, 120);
		private static Size detailSize = new Size(40, 30);
		private static int tabStripDim = 18;
		private static int statusBarHeight = 22;
		private static Size splitterDim = new Size(8, 8);
		private static FxSkin skin = null;

        [DllImport("User32.dll", CharSet = CharSet.Auto, EntryPoint = "GetFocus")]
        private static extern IntPtr GetFocus();                                       

		public FxViewer()
		{
			InitializeComponent();
			// Gives each instance a unique label that the focus traces print.
			this.Text = this.GetHashCode().ToString() + ": " + this.GetType().Name;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			// 
			// FxViewer
			// 
			this.Name = "FxViewer";
		}

		/// <summary>
		/// Approximates text width as the width of "Q" times length, truncated before multiplying;
		/// with an 8.6-pixel "Q" and length 10 this gives 80.
		/// </summary>
		public int MaxMeasureString(int length)
		{
			int stringLength;

            using (Graphics g = GetGraphics(this))
            {
                stringLength = (int)g.MeasureString("Q", this.Font).Width;				
            }
			return stringLength * length;
		}
	
		protected override void OnHandleCreated (EventArgs e)
		{
			base.OnHandleCreated (e);			
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			// Each mouse press notifies the framework that an action is required.
			FxFramework.Framework.ActionIsRequired();
		}

		public bool DebugUserInterface
		{
			get
			{
				// True when no framework is running, when in the designer, or when the switch is
				// on.
				return FxFramework.Framework == null || this.DesignMode || debugUserInterface.Enabled;
			}
		}	

		public virtual void Translate()
		{
		}

		public virtual int MinWidth
		{
			get
			{
				return 0;
			}
		}

		public virtual FxWidthStyle WidthStyle
		{
			get
			{
				return FxWidthStyle.Variable;
			}
		}

		public virtual int MinHeight
		{
			get
			{
				return 0;
			}
		}

		public virtual FxHeightStyle HeightStyle
		{
			get
			{
				return FxHeightStyle.Variable;
			}
		}

		public virtual event EventHandler LayoutRequired;

		public virtual void FireLayoutRequired()
		{
			FireLayoutRequired(this);
		}

		/// <summary>
		/// Lets a nested viewer forward the event while keeping another object as the sender.
		/// </summary>
		public void FireLayoutRequired(object sender)
		{
			if (LayoutRequired != null)
			{
				LayoutRequired(sender, EventArgs.Empty);
			}
		}

		public virtual Size TileSeparation
		{
			get
			{
				return Separation;
			}
		}

		public virtual ContentAlignment Alignment
		{
			get
			{
				return ContentAlignment.BottomLeft;
			}
		}

		public static Graphics GetGraphics(Control control)
		{
			// Uses the control itself once its handle exists, or when there is no framework;
			// otherwise it borrows the framework's synchronization control.
			Control graphicsControl = control != null && (control.IsHandleCreated || FxFramework.Framework == null) ? control : FxFramework.Framework.SynchronizationControl;
			return graphicsControl.CreateGraphics();
		}

		IFxForm IFxViewer.ContainerForm
		{
			get
			{
				return this.TopLevelControl as IFxForm;
			}
		}

		public static Color GetForeColor(Control control)
		{
			// Walks up the parent chain, skipping TabControls and controls with no colour; if it
			// reaches the top without a match, the skin's default colour is returned.
			while (control != null && (control is TabControl || control.ForeColor.IsEmpty))
			{
				control = control.Parent;
			}
			if (control == null)
			{
				return Skin.GetForeColor(FxControlStyles.Default);
			}
			return control.ForeColor;
		}

		public static Color GetBackColor(Control control)
		{
			while (control != null && (control is TabControl || control.BackColor.IsEmpty))
			{
				control = control.Parent;
			}
			if (control == null)
			{
				return Skin.GetBackColor(FxControlStyles.Default);
			}
			return control.BackColor;
		}

		public static Control GetFocusedControl()
		{
			Control focusedControl = null;
			// Win32 GetFocus reports the focused window of the calling thread's message queue;
			// FromHandle returns null for windows that are not .NET controls.
			IntPtr handle = GetFocus();
			if (handle != IntPtr.Zero)
			{
				focusedControl = Control.FromHandle(handle);
			}
			return focusedControl;
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			TraceFocusEvent("GotFocus");
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			TraceFocusEvent("LostFocus");
		}

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);
			TraceFocusEvent("Enter");
		}

		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);
			TraceFocusEvent("Leave");
		}

		private void TraceFocusEvent(string eventName)
		{
			// Focus events are written to the trace only when focus tracing is enabled.
			if (FxFramework.Traces.TraceFocus)
			{
				Trace.WriteLine(eventName + ": " + this.GetType().Name + " " + this.GetHashCode().ToString() + " (" + this.Text + ") - TabStop: " + this.TabStop.ToString() + " - TabIndex: " + this.TabIndex.ToString());
				Control focusedControl = GetFocusedControl();
				if (focusedControl != null)
				{
					Trace.WriteLine("\tFocused Control: " + focusedControl.GetType().Name + " " + focusedControl.GetHashCode().ToString() + " (" + focusedControl.Text + ")");
				}
			}
		}

		int IFxViewer.Width
		{
			get
			{
				return this.Width;
			}
			set
			{
				this.Width = value;
			}
		}

		int IFxViewer.Height
		{
			get
			{
				return this.Height;
			}
			set
			{
				this.Height = value;
			}
		}

		public static System.Drawing.Size Separation
		{
			get
			{
				return separation;
			}
		}

		public static System.Drawing.Size ButtonSeparation
		{
			get
			{
				return buttonSeparation;
			}
		}

		public static int RowHeight
		{
			get
			{
				return rowHeight;
			}
		}

		public static System.Drawing.Size TextSize
		{
			get
			{
				return textSize;
			}
		}

		public static System.Drawing.Size MultiTextSize
		{
			get
			{
				return multiTextSize;
			}
		}

		public static System.Drawing.Size ButtonSize
		{
			get
			{
				return buttonSize;
			}
		}

		public static System.Drawing.Size ImageSize
		{
			get
			{
				return imageSize;
			}
		}

		public static System.Drawing.Size SpinButtonSize
		{
			get
			{
				return spinButtonSize;
			}
		}

		public static System.Drawing.Size MatrixSize
		{
			get
			{
				return matrixSize;
			}
		}

		public static System.Drawing.Size TreeSize
		{
			get
			{
				return treeSize;
			}
		}

		public static System.Drawing.Size DetailSize
		{
			get
			{
				return detailSize;
			}
		}

		public static int TabStripDim
		{
			get
			{
				return tabStripDim;
			}
		}

		public static int StatusBarHeight
		{
			get
			{
				return statusBarHeight;
			}
		}

		public static System.Drawing.Size SplitterDim
		{
			get
			{
				return splitterDim;
			}
		}

		/// <summary>
		/// An explicitly assigned skin wins; otherwise the skin is fetched from the client UI
		/// manager on every read and is never cached.
		/// </summary>
		public static FxSkin Skin
		{
			get 
			{ 
				if(skin==null) 
				{								
					return ((FxWinUIManager)FxFramework.Client.UiManager).Skin;
				}			
				else
				{
					return skin;				
				}
			}
			set
			{				
				skin=value;			
			}			
		}	
	}
}
