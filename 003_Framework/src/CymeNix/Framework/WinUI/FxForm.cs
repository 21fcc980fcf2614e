using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.CompilerServices;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using Microsoft.Win32;
using System.IO;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Clase base de todos los formularios del framework
	/// </summary>
	public class FxForm : System.Windows.Forms.Form, CymeNix.Framework.UI.IFxForm, CymeNix.Framework.UI.IFxViewer, IDisposable
	{
		//// Valor de los mensajes WM_ de Windows para detectar acciones en determinados
		//// componentes de los formularios, pero realmente escuchar esos eventos diréctamente no sirve de mucho 
		//// por que algunos se lanzan y otros no desde los controles que tienen hijos
		private const int WM_MOUSEMOVE = 0x200;
		private const int WM_LBUTTONDOWN = 0x201;
		private const int WM_LBUTTONUP = 0x202;
		private const int WM_PARENTNOTIFY = 0x210;

		Point origin = Point.Empty;

        private const string formLocationFileName = "location.inf";

        public const int WM_USER = 0x400;
        /// <summary>
        /// 0x464 is WM_USER (0x400) plus 0x64, which is inside the application-defined message
        /// range. WndProc hands it to ConnectUnitFired.
        /// </summary>
        public const int WM_SUS_CONNECTION = 0x464;

		private System.ComponentModel.Container components;
		private FxObjectViewer viewer;
		private FxFormToolBarControls fxFormToolBarControls;

		/// <summary>
		/// Get the low-order word from the specified value.
		/// </summary>
		/// <param name="param"></param>
		/// <returns></returns>
		internal static int LowOrder(int param)
		{
			// For example, 0x00C80064 splits into a low word of 100 and a high word of 200.
			return (param & 0xffff);
		}
		/// <summary>
		/// Get the high-order word from the specified value.
		/// </summary>
		/// <param name="param"></param>
		/// <returns></returns>
		internal static int HighOrder(int param)
		{
			return (param >> 16);
		}

		DateTime moveButtonClick = DateTime.MaxValue;

		bool moveWindow = false;

		/// <summary>
		/// Procesa los mensajes de cliente de windows para detectar desplazamientos
		/// </summary>
		/// <param name="m"></param>
		protected override void WndProc(ref Message m)
		{
			// && binds tighter than ||, so this matches a button-down reported by a child through
			// WM_PARENTNOTIFY or sent to the form itself. It runs even without the move button, so
			// origin is always refreshed.
			if(m.Msg == WM_PARENTNOTIFY && m.WParam.ToInt32() == WM_LBUTTONDOWN || m.Msg == WM_LBUTTONDOWN)
			{
				int xPos = LowOrder(m.LParam.ToInt32());
				int yPos = HighOrder(m.LParam.ToInt32());
				origin = PointToScreen(new Point(xPos, yPos));
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, xPos, yPos, 0));
			}
            else if (fxFormToolBarControls != null && fxFormToolBarControls.MoveWindowVisible &&        (m.Msg == WM_PARENTNOTIFY && m.WParam.ToInt32() == WM_LBUTTONUP || m.Msg == WM_LBUTTONUP))
			{	// Click 
				Capture = false;
				moveWindow = false;

				// Algún click con rapidéz....
				TimeSpan span = (DateTime.Now - moveButtonClick);
				// A release within 250 ms of pressing the move button counts as a double click and
				// centres the form on the primary screen. With a 1920 wide working area and an 800
				// wide form, x = 560.
				if (span.TotalMilliseconds < 250)
				{
					int x = Math.Max(0, (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2);
					int y = Math.Max(0, (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2);
					Location = new Point(x, y);
				}
			}
            else if (moveWindow && fxFormToolBarControls != null && fxFormToolBarControls.MoveWindowVisible && (
				 (m.Msg == WM_PARENTNOTIFY && m.WParam.ToInt32() == WM_MOUSEMOVE) ||
				 (m.Msg == WM_MOUSEMOVE)))
			{
				// Both branches reduce to adding the pointer delta. If the origin is x 500 and the
				// pointer is now at 530, the form moves 30 px right.
				Point currentMoveOrigin = PointToScreen(new Point(LowOrder(m.LParam.ToInt32()), HighOrder(m.LParam.ToInt32())));
				int x = Location.X;
				if (currentMoveOrigin.X > origin.X)
				{
					x += (currentMoveOrigin.X - origin.X);
				}
				else
				{
					x -= (origin.X - currentMoveOrigin.X);
				}
				int y = Location.Y;
				if (currentMoveOrigin.Y > origin.Y)
				{
					y += (currentMoveOrigin.Y - origin.Y);
				}
				else
				{
					y -= (origin.Y - currentMoveOrigin.Y);
				}
				Location = new Point(x, y);

				// Resetting the origin makes each message apply only the movement since the
				// previous one.
				origin = currentMoveOrigin;
			}
            else if (m.Msg == WM_SUS_CONNECTION)
            {
                ConnectUnitFired();
            }

			// Base processing always runs, so the messages handled above still get their default
			// behaviour.
			base.WndProc(ref m);
		}

        #region Propiedades privadas
		private string FileName
		{
			get
			{
				// The path is built once and shared by every FxForm of the application:
				// CommonApplicationData, then the application name, then location.inf.
				if (string.IsNullOrEmpty(fileName))
				{
					string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), FxFramework.Framework.ApplicationName);
					fileName = Path.Combine(path, formLocationFileName);
				}
				return fileName;
			}
		}
		string fileName = "";

		private bool manualClose = true;
        #endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public FxForm()
		{
			InitializeComponent();

			BackColor = FxViewer.Skin.GetBackColor(FxControlStyles.Form);
		}

		#region Implementación IDisposable

		/// <summary>
		/// Libera los recursos utilizados por este formulario.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if (fxFormToolBarControls != null && fxFormToolBarControls.MoveWindowVisible)
				{
					SaveLocation();
				}

                if (viewer != null)
                {
					viewer.Value = FxNothing.Nothing;
				}

				if (components != null)
				{
					components.Dispose();
				}

				if(viewer != null)
				{
					viewer.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void SaveLocation()
		{
			// A minimized window on Windows reports a position far off-screen (-32000), and this
			// check keeps that position from being stored.
			if(Location.X > -1000 && Location.Y > -1000)
			using (StreamWriter writer = new StreamWriter(FileName, false))
			{
				writer.WriteLine(Location.X + "," + Location.Y);
			}
		}
		private void LoadLocation()
		{
			try
			{
				if (File.Exists(FileName))
				{
					string txtLocation = "";
					using (StreamReader reader = new StreamReader(FileName))
					{
						txtLocation = reader.ReadLine();
					}

					string[] strLoc = txtLocation.Split(new char[]{','});

					// Comprueba que esa posición está dentro de alguna pantalla
					int x = Convert.ToInt32(strLoc[0]);
					int y = Convert.ToInt32(strLoc[1]);
					// The saved point passes if a reference point lies inside some screen's
					// working area. That point is Width - 250 to the right of it and 100 below it.
					// With an 800 wide form saved at (100,50), the point checked is (650,150).
					int xInt = Width - 250;
					int yInt = 100;
					bool ok = false;
					foreach (Screen scr in Screen.AllScreens)
					{
						Rectangle rect = scr.WorkingArea;
						if (x + xInt >= rect.X && x + xInt <= rect.Left + rect.Width
							&& y + yInt >= rect.Y && y + yInt <= rect.Top + rect.Height)
						{
							ok = true;
						}
					}
					// If no screen contains the point, the form is centred on the primary screen
					// instead.
					if (!ok)
					{
						x = Math.Max(0, (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2);
						y = Math.Max(0, (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2);
					}

					// Manual is required, otherwise the CenterScreen start position set in
					// InitializeComponent would override Location. A missing file, a missing comma
					// or non-numeric text reaches the empty catch and keeps the default position.
					StartPosition = FormStartPosition.Manual;
					Location = new Point(x, y);
				}
			}
			catch
			{
			}
		}
		#endregion

		#region Código generado por el Diseñador de FxForm
		/// <summary>
		/// Método necesario para admitirlo el Diseñador, no se puede modificar
		/// el contenido del método con el editor de código.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.ControlBox = false;
			this.DockPadding.All = 4;
			this.KeyPreview = true;
			this.Name = "FxForm";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FxForm_FormClosing);
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FxForm_KeyDown);

		}

		#endregion

		/// <summary>
		/// Comprueba que el formulario pueda cerrarse, si falta algo obligatorio o no se pueden aceptar los datos se cancela el evento de cerrado
		/// </summary>
		private void FxForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Once a close is caused by a Windows shutdown or the task manager, manualClose stays
			// false for the rest of the form's life.
			manualClose = manualClose && e.CloseReason != CloseReason.WindowsShutDown && e.CloseReason != CloseReason.TaskManagerClosing;

			bool popped = false;
			// The form leaves the window stack only when it is on top. It is pushed back below if
			// any content object cancels the close.
			if(FxFramework.Client.UiManager.WindowsList.Count > 0 && ReferenceEquals(FxFramework.Client.UiManager.WindowsList.Peek(), this))
			{
				FxFramework.Client.UiManager.WindowsList.Pop();
				popped = true;
			}

			// Debe comprobar que puede cerrar el contenido
			if (viewer != null)
			{
				IList viewers = viewer.Value as IList;
				if (viewers != null)
				{
					// Every item of a list value must be an FxObject or null, or the foreach cast
					// throws.
					foreach (FxObject obj in viewers)
					{
	                    if (obj != null)
	                    {
	                        obj.QueryBeforeClose(DialogResult, e, manualClose);
	                    }
					}
				}

				// Si lo ha cancelado
				if (e.Cancel && popped)
				{
					FxFramework.Client.UiManager.WindowsList.Push(this);
				}
			}
		}

		/// <summary>
		/// Estilo de formulario
		/// </summary>
		public new FormBorderStyle FormBorderStyle
		{
			get { return base.FormBorderStyle; }
			set
			{
				// Assigning only on a real change avoids a redundant style update. Callers that go
				// through a plain Form reference bypass this member.
				if(base.FormBorderStyle != value)
				{
					base.FormBorderStyle = value;
				}
			}
		}

		/// <summary>
		/// Ante cualquier tecla comprueba si es escape para "cancelar".
		/// </summary>
		private void FxForm_KeyDown(object sender, KeyEventArgs e)
		{
            // KeyPreview lets the form see Escape before its child controls do. Escape only
            // cancels when a CancelButton is assigned.
            if (e.KeyCode == Keys.Escape && CancelButton != null)
			{
				DialogResult = DialogResult.Cancel;
			}
		}

        /// <summary>
        /// Generates the Visible event.
        /// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (Visible)
			{
				Activate();
			}
		}

		/// <summary>
		/// Icono por defecto
		/// </summary>
        public static Icon DefaultIcon
		{
			get { return defaultIcon; }
			set { defaultIcon = value; }
		}
		static Icon defaultIcon;

        /// <summary>
        /// Generates the Shown event.
        /// </summary>
		protected override void OnShown(EventArgs e)
		{
			if (Visible)
			{
				Activate();
			}
			// ConnectUnitFired can leave the form top-most, and it is dropped here once the form
			// is shown.
			if (TopMost)
			{
				TopMost = false;
			}
			// Con las pestañas ya creadas se conoce su altura (Mono no la da antes): se agranda si no cabe
			if (viewer != null && MinHeight > Height)
			{
				// The tab height is only known once the tabs are created, because Mono does not
				// report it earlier.
				int height = MinHeight;
				// MaximumSize is raised before MinimumSize and Height, so the new height is not
				// clamped by the old maximum.
				MaximumSize = new Size(MaximumSize.Width, Math.Max(MaximumSize.Height, height));
				MinimumSize = new Size(MinimumSize.Width, height);
				Height = height;
			}
			base.OnShown(e);
		}

		/// <summary>
		/// Muestra el formulario no modal.
		/// </summary>
		public void Show(Control parent)
		{
			// The parent must be a Form, or the cast throws.
			Owner = (Form)parent;
			Show();
		}

		string CymeNix.Framework.UI.IFxForm.Text
		{
			get
			{
				// Internacionalizado
				if(Tag != null)
				{
					// Tag holds the untranslated key, so reading the text back returns the key
					// rather than the translated string. Translate resolves the key into Text.
					return (string)Tag;
				}
				return Text;
			}
			set
			{
				// Si es una cadena de la tabla de internacionalización
				if(FxTranslator.IsLocalizable(value))
				{
					Tag = value;
				}
				else
				{
					Tag = null;
					Text = value;
				}
			}
		}

		/// <summary>
		/// mainForm comes from ShowControlBox. A value of 0 means no header buttons, 1 means the
		/// main form and 2 means only the hide button. Only 1 restores the saved location and shows
		/// the form in the taskbar.
		/// </summary>
		private DialogResult ShowDialogCode(int mainForm, bool mustBeShowedInTaskBar)
		{
			// El formulario padre es el que tiene en lo alto de la pila de ventanas
			if (FxFramework.Client.UiManager.WindowsList.Count > 0)
			{
				// Se fuerza a que tenga como propietario el visible actualmente
                Owner = (Form)FxFramework.Client.UiManager.WindowsList.Peek();
			}
			// The push is undone by FxForm_FormClosing, which pops the form when it is on top.
			FxFramework.Client.UiManager.WindowsList.Push(this);

			DialogResult result = DialogResult.Abort;
			FxObjectViewer toolBarPanel = null;
			try
			{
				// Crea el panel de la cabecera
				if (mainForm != 0)
				{
					if(mainForm == 1)
					{
						LoadLocation();
					}
					fxFormToolBarControls = new FxFormToolBarControls();
					fxFormToolBarControls.CloseFired += new EventHandler(fxFormToolBarControls_CloseFired);
					fxFormToolBarControls.LogoutFired += new EventHandler(fxFormToolBarControls_LogoutFired);
					fxFormToolBarControls.MinimizeFired += new EventHandler(fxFormToolBarControls_MinimizeFired);
					// These three handlers are attached through the property, which returns the
					// same fxFormToolBarControls object.
					FxFormToolBarControls.HideFired += new EventHandler(FxFormToolBarControls_HideFired);
					FxFormToolBarControls.ConfigurationFired += new EventHandler(fxFormToolBarControls_ConfigurationFired);
					FxFormToolBarControls.MoveWindowFired += new EventHandler(FxFormToolBarControls_MoveWindowFired);

					fxFormToolBarControls.LogoutVisible = mainForm == 1;
					fxFormToolBarControls.CloseVisible = mainForm == 1;
					fxFormToolBarControls.MinimizeVisible = mainForm == 1;
					fxFormToolBarControls.HideVisible = mainForm == 2;
					fxFormToolBarControls.ConfigurationVisible = mainForm == 1;
					fxFormToolBarControls.MoveWindowVisible = mainForm == 1;

					toolBarPanel = (FxObjectViewer) FxFramework.Client.UiManager.GetNewObjectViewer(FxViewerStyle.None,
						fxFormToolBarControls.ClassInfo, false, null, false);
					toolBarPanel.Value = new FxObject[] { fxFormToolBarControls };
					toolBarPanel.Height = toolBarPanel.MinHeight;
					toolBarPanel.Width = toolBarPanel.MinWidth;
					// The panel is aligned to Controls[0], so at least one control, normally the
					// viewer, must already be present.
					toolBarPanel.Location = new Point(Controls[0].Right - toolBarPanel.Width, Controls[0].Top + 2);
					toolBarPanel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
					Controls.Add(toolBarPanel);
					toolBarPanel.BringToFront();
				}

				// Si no es el formulario principal debe poner los valores de ubicación
				if (mainForm != 1)
				{
					if (FxFramework.IsClient && ((FxFramework)FxFramework.Client).RootObject != null ||
						Parent != null || Owner != null)
					{
						StartPosition = FormStartPosition.CenterParent;
					}
				}

				// A value of 1 always shows the form in the taskbar, and any other value follows
				// the class attribute.
				ShowInTaskbar = mainForm == 1 ? true : mustBeShowedInTaskBar;

                // Muestra el formulario modal con el propietario actual o, si no lo hay, con el formulario activo
                result = ShowDialog(Owner != null ? Owner : System.Windows.Forms.Form.ActiveForm);

				// Libera el panel creado
				if (mainForm > 0 && toolBarPanel != null)
				{
					// Handlers are detached only after a normal return. The finally block still
					// disposes the panel if ShowDialog throws.
					fxFormToolBarControls.CloseFired -= new EventHandler(fxFormToolBarControls_CloseFired);
					fxFormToolBarControls.LogoutFired -= new EventHandler(fxFormToolBarControls_LogoutFired);
					fxFormToolBarControls.MinimizeFired -= new EventHandler(fxFormToolBarControls_MinimizeFired);
					fxFormToolBarControls.HideFired -= new EventHandler(FxFormToolBarControls_HideFired);
					fxFormToolBarControls.ConfigurationFired -= new EventHandler(fxFormToolBarControls_ConfigurationFired);
					FxFormToolBarControls.MoveWindowFired -= new EventHandler(FxFormToolBarControls_MoveWindowFired);
					toolBarPanel.Parent = null;
					toolBarPanel.Value = FxNothing.Nothing;
				}
			}
			finally
			{
				if (toolBarPanel != null)
				{
					toolBarPanel.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Muestra el formulario actual modalmente.
        /// En función de la configuración del objeto controla si debe incluir o no el control de barra de título para el cierre/minimizar/configurar
		/// </summary>
		/// <returns></returns>
		public new DialogResult ShowDialog()
		{
			FxObject fxObject = null;
			// A Viewer must be set. Its value must be an FxObject or a non-empty list whose first
			// item is an FxObject, otherwise this throws.
			object val = ((FxObjectViewer)Viewer).Value;
			if (!(val is IList))
			{
				fxObject = val as FxObject;
			}
			else
			{
				fxObject = (val as IList)[0] as FxObject;
			}
			int mainForm = fxObject.ClassInfo.FxClassAttribute.ShowControlBox;

			return ShowDialogCode(mainForm, fxObject.ClassInfo.FxClassAttribute.ShowInTaskBar);
		}

		void fxFormToolBarControls_MinimizeFired(object sender, EventArgs e)
		{
			WindowState = FormWindowState.Minimized;
		}

		void fxFormToolBarControls_LogoutFired(object sender, EventArgs e)
		{
			manualClose = true;
			DialogResult = DialogResult.OK;
		}

		void FxFormToolBarControls_MoveWindowFired(object captureMouse, EventArgs e)
		{
			try
			{
				// MoveWindow passes the capture flag as the sender, boxed as bool. A sender of any
				// other type is swallowed by the empty catch.
				bool capt = (bool)captureMouse;
				Capture = capt;

				moveWindow = capt;
				if (moveWindow)
				{
					moveButtonClick = DateTime.Now;
				}
			}
			catch
			{
			}
		}

        void fxFormToolBarControls_ConfigurationFired(object sender, EventArgs e)
        {
            if(((FxFramework)FxFramework.Client).RootObject != null)
            {
                ((IFormToolBarButton)((FxFramework)FxFramework.Client).RootObject).ShowConfiguration();
            }
        }

        // Cierra el formulario con resultado de cancelación
		private void fxFormToolBarControls_CloseFired(object sender, EventArgs e)
		{
			// ForceClose sends null arguments, which marks the close as not manual. The close
			// button sends EventArgs.Empty, which marks it as manual.
			manualClose = (e != null);

			DialogResult = DialogResult.Cancel;
		}

		// Oculta el formulario cerrándolo con resultado de cancelación
		private void FxFormToolBarControls_HideFired(object sender, EventArgs e)
		{
			manualClose = (e != null);

			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Cierra el formulario
		/// </summary>
		/// <param name="result"></param>
		public void Close(DialogResult result)
		{
			DialogResult = result;
		}

		/// <summary>
		/// Visualizador de objetos contenido
		/// </summary>
		public IFxObjectViewer Viewer
		{
			get { return viewer; }
			set
			{
                // The old viewer is cleared and unhooked first, and it is disposed only after the
                // new one is in place.
                FxObjectViewer objectViewer = viewer;
                if (viewer != null)
                {
					viewer.Value = UI.FxNothing.Nothing;
					viewer.LayoutRequired -= new EventHandler(viewer_LayoutRequired);
				}

                // The value must be an FxObjectViewer or null, or the cast throws.
                this.viewer = (FxObjectViewer)value;
				if (viewer != null)
				{
                    if (DefaultIcon != null)
                    {
                        Icon = DefaultIcon;
                    }
					viewer.Dock = DockStyle.Fill;

					viewer.LayoutRequired += new EventHandler(viewer_LayoutRequired);
					Controls.Add(viewer);

					if (viewer.ClassInfo.FxClassAttribute.EnterToAccept)
					{
						AcceptButton = viewer.AcceptButton;
					}
					if (viewer.ClassInfo.FxClassAttribute.EscToCancel)
					{
						CancelButton = viewer.CancelButton;
					}

					// carga el título
					Text = FxFramework.Framework.Translator.GetLocalizedString(viewer.ClassInfo.FxClassAttribute.ObjectName);

					// Ajusta el tamaño
					viewer_LayoutRequired(null, null);
				}
				if (objectViewer != null)
				{
					objectViewer.Dispose();
				}
			}
		}

		void viewer_LayoutRequired(object sender, EventArgs e)
		{
			// Gestión de la anchura
			Size min = new Size(MinWidth, MinHeight);
			// This handler dereferences the viewer, so it must only run while a viewer is set.
			Size max;

			// anchura total del control si es total
			int tmpWidth = (WidthStyle != FxWidthStyle.Normal) ? Screen.PrimaryScreen.WorkingArea.Width : min.Width;
			// A non-Normal style lets the size grow to the primary working area. A nonzero
			// FormWidth or FormHeight from the class fixes both minimum and maximum on that axis.
			max = new Size(tmpWidth, HeightStyle == FxHeightStyle.Normal ? min.Height :
                    Screen.PrimaryScreen.WorkingArea.Height);
			if (viewer.ClassInfo.FxClassAttribute.FormWidth != 0)
			{
				min.Width = max.Width = viewer.ClassInfo.FxClassAttribute.FormWidth;
			}
			if (viewer.ClassInfo.FxClassAttribute.FormHeight != 0)
			{
				min.Height = max.Height = viewer.ClassInfo.FxClassAttribute.FormHeight;
			}
			MinimumSize = min;
			MaximumSize = max;

			// Ajusta la posición, centrándolo respecto al contenedor
			Size result = min;
			Point p = new Point(-1, -1);
			if (Parent != null)
			{
				// Math.Abs keeps the offset positive when the form is larger than the parent. A
				// form 200 px wider than the parent gets x 100 instead of -100.
				p = new Point(Math.Max(0, Math.Abs((Parent.Width - result.Width)/2)),
				   Math.Max(0, Math.Abs((Parent.Height - result.Height)/2)));
				p = Parent.PointToScreen(p);
			}
			else if (Owner != null)
			{
				p = new Point(Math.Max(0, Math.Abs((Owner.Width - result.Width)/2)),
				   Math.Max(0, Math.Abs((Owner.Height - result.Height)/2)));
				p = Owner.PointToScreen(p);
			}
			else if (FxFramework.IsClient && ((FxFramework)FxFramework.Client).RootObject != null &&
				((FxFramework)FxFramework.Client).RootObject.Viewers != null &&
				((FxFramework)FxFramework.Client).RootObject.Viewers.Count > 0)
			{
				// Toma el control padre del root object
				Control topControl = ((Control)((FxFramework)FxFramework.Client).RootObject.Viewers[0]).TopLevelControl;
				if (topControl != null)
				{
					// When the form is itself the root's top-level window, it keeps its current
					// position, which LoadLocation may have set.
					if (Equals(topControl))
					{	// Si es el formulario respeta su "antigua posición", la anterior carga de los valores
						p = Location;

					}
					else
					{
						p = new Point(Math.Max(0, (topControl.Width - result.Width)/2) + topControl.Location.X,
						   Math.Max(0, (topControl.Height - result.Height)/2) + topControl.Location.Y);
						p = topControl.PointToScreen(p);
					}
				}
			}
			// Si no se ha podido calcular la posición, centra en la pantalla principal
			if (p.X < 0 || p.Y < 0)
			{
				// A (-1,-1) start value means no container was found, so the form is centred on
				// the primary screen.
				p = new Point(Math.Max(0, (Screen.PrimaryScreen.WorkingArea.Width - result.Width)/2), 
					Math.Max(0, (Screen.PrimaryScreen.WorkingArea.Height - result.Height)/2));
			}

			Bounds = new Rectangle(p, result);

			// El estilo de la ventana "debe" ajustarse al tamaño sino la ventana queda demasiado grande
			if (min == max)
			{
				// Equal minimum and maximum sizes mean the form cannot resize, so a fixed border
				// is used.
				FormBorderStyle = FormBorderStyle.FixedDialog;
			}
		}

		/// <summary>
		/// Panel de botones de cabecera
		/// </summary>
		public FxFormToolBarControls FxFormToolBarControls
		{
			get { return fxFormToolBarControls; }
		}

		/// <summary>
		/// Implementación IFxViewer
		/// </summary>
		IFxForm IFxViewer.ContainerForm
		{
			get { return this; }
		}

		/// <summary>
		/// Implementación IFxViewer
		/// </summary>
		public FxWidthStyle WidthStyle
		{
			get
			{
				if (viewer != null)
				{
					return viewer.WidthStyle;
				}
				return FxWidthStyle.Normal;
			}
		}

		/// <summary>
		/// Implementación IFxViewer
		/// </summary>
		public int MinWidth
		{
			get
			{
				// The frame width is Width minus DisplayRectangle.Width. For example, with Width
				// 300, DisplayRectangle 292, viewer MinWidth 400 and padding 4 + 4, the result is
				// 416.
				return Width - DisplayRectangle.Width + 
					(viewer == null ? 0 : viewer.MinWidth + viewer.DockPadding.Left + viewer.DockPadding.Right);
			}
		}

		/// <summary>
		/// Implementación IFxViewer
		/// </summary>
		public FxHeightStyle HeightStyle
		{
			get
			{
				if (viewer != null)
				{
					return viewer.HeightStyle;
				}
				return FxHeightStyle.Normal;
			}
		}

		/// <summary>
		/// Implementación IFxViewer
		/// </summary>
		public int MinHeight
		{
			get
			{
				return Height - DisplayRectangle.Height +
					(viewer == null ? 0 : viewer.MinHeight + viewer.DockPadding.Top + viewer.DockPadding.Bottom);
			}
		}

		/// <summary>
		/// Traduce el texto según el idioma
		/// </summary>
		public void Translate()
		{
			if(Tag != null)
			{
				Text = FxFramework.Framework.Translator.GetLocalizedString((string)Tag);
			}
			if (viewer != null)
			{
				viewer.Translate();
			}
		}

        EventHandler layoutRequiredHandler;

        // Publish LayoutRequired event
        public event EventHandler LayoutRequired
        {
            // Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls
            // are serialised.
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                layoutRequiredHandler += value;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove
            {
                layoutRequiredHandler -= value;
            }
        }

        // Invoke the LayoutRequired Event
		protected void FireLayoutRequired()
		{
			if (layoutRequiredHandler != null)
            {
                layoutRequiredHandler(this, EventArgs.Empty);
            }
        }

		/// <summary>
		/// Modifica el estilo de la ventana para quitar la barra de título
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				// Without a caption the system provides no drag bar, so moving the form relies on
				// the move-window handling in WndProc.
				CreateParams cp = base.CreateParams;
				// Anula el estilo de barra de título (borde y marco de diálogo)
				cp.Style &= ~0xC00000;

				return cp;
			}
		}


		/// <summary>
		/// Recupera el estado normal del formulario
		/// </summary>
		public void RecoverNormalState()
		{
			WindowState = FormWindowState.Normal;
			Activate();
		}

        #region Sistema Unificado de Seguimiento

            void ConnectUnitFired()
            {
                WindowState = FormWindowState.Normal;
            
                // Setting TopMost and clearing it again brings the form to the front without
                // leaving it top-most.
                TopMost = true;

                StartPosition = FormStartPosition.CenterScreen;
            
                WindowState = FormWindowState.Normal;
                Activate();
            
                if (((FxFramework)FxFramework.Client).RootObject != null)
                {
                    // A missing key or a non-numeric UnitName throws, and the empty catch skips
                    // the unit connection.
                    try
                    {
                        // Obtiene el valor de la unidad
                        int unit = Convert.ToInt32((string)Registry.CurrentUser.OpenSubKey("SOFTWARE\\SUS").GetValue("UnitName"));

                        ((IFormToolBarButton)((FxFramework)FxFramework.Client).RootObject).ConnectUnit(unit);
                    }
                    catch
                    {
                    }
                }
            
                TopMost = false;
            }
      #endregion

        void IFxForm.Hide()
        {
            Hide();
        }

        Size IFxForm.Size
        {
            get
            {
                return Size;
            }
            set
            {
                Size = value;
            }
        }

        int IFxViewer.Width
        {
            get
            {
                return Width;
            }
            set
            {
                Width = value;
            }
        }

        int IFxViewer.Height
        {
            get
            {
                return Height;
            }
            set
            {
                Height = value;
            }
        }
	}
}
