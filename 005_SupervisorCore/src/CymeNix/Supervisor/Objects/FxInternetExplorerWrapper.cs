namespace CymeNix.Supervisor.Objects
{
	using System;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Runtime.InteropServices; // for DLLImport

	// Clase para abrir este explorer sin que no pueda acceder el usuario por ningun resquicio a
	// la interfaz por debajo de nuestras ventanas de la misma forma que una llamada a Internet Explorer
	// desde una aplicacion .NET cuando el control WebBrowser no nos vale.
	internal class FxInternetExplorerWrapper: IDisposable
	{
		#region Inedited Members

		private Timer timer;
		private Type internetExplorerType;
		private object internetExplorer;

		#endregion
		
		private EventHandler					fnOnQuit;
		private bool							isDisposed = false;

		// www.pinvoke.net
		[DllImport("User32.dll")]
		public static extern int SetForegroundWindow(int hWnd);

		public FxInternetExplorerWrapper(bool showMainToolbars)
		{
			Guid clsid = new Guid("0002DF01-0000-0000-C000-000000000046");
			// When the Mono runtime type is present, the stub class is created instead of the COM
			// class from the CLSID. All later access is late-bound through InvokeMember, so both
			// types must expose the same member names.
			this.internetExplorerType = Type.GetType("Mono.Runtime") == null ? Type.GetTypeFromCLSID(clsid) : typeof(CymeNix.Stubs.InternetExplorer);
			this.internetExplorer = Activator.CreateInstance(this.internetExplorerType);
			// ToolBar is passed as an int (1 or 0), while the other bars below take a bool.
			this.internetExplorerType.InvokeMember("ToolBar", BindingFlags.SetProperty, null, this.internetExplorer, new object[]{(showMainToolbars)?1:0});
			this.internetExplorerType.InvokeMember("FullScreen", BindingFlags.SetProperty, null, this.internetExplorer, new object[]{false});
			this.internetExplorerType.InvokeMember("StatusBar", BindingFlags.SetProperty, null, this.internetExplorer, new object[]{showMainToolbars});
			this.internetExplorerType.InvokeMember("MenuBar", BindingFlags.SetProperty, null, this.internetExplorer, new object[]{showMainToolbars});
			this.internetExplorerType.InvokeMember("AddressBar", BindingFlags.SetProperty, null, this.internetExplorer, new object[]{showMainToolbars});
			// The window fills the primary screen's working area, with FullScreen already off, so
			// the taskbar stays outside it.
			this.internetExplorerType.InvokeMember("Left", BindingFlags.SetProperty, null, this.internetExplorer, new object[]{Screen.PrimaryScreen.WorkingArea.Left});
			this.internetExplorerType.InvokeMember("Top", BindingFlags.SetProperty, null, this.internetExplorer, new object[]{Screen.PrimaryScreen.WorkingArea.Top});
			this.internetExplorerType.InvokeMember("Width", BindingFlags.SetProperty, null, this.internetExplorer, new object[]{Screen.PrimaryScreen.WorkingArea.Width});
			this.internetExplorerType.InvokeMember("Height", BindingFlags.SetProperty, null, this.internetExplorer, new object[]{Screen.PrimaryScreen.WorkingArea.Height});
			// Visible is set last, so the window appears only after size and bars are configured.
			this.internetExplorerType.InvokeMember("Visible", BindingFlags.SetProperty, null, this.internetExplorer, new object[]{true});

			// Create the timer and attach a delegate to check when IE is closed
			this.timer = new Timer();
			// This is a Windows Forms timer, so it ticks on the creating thread's message loop.
			// Quit is noticed up to one second late.
			this.timer.Interval = 1000;
			this.timer.Tick += new EventHandler(this.timer_Tick);
			this.timer.Enabled = true;
		}

		public void Navigate(string url)
		{
			this.internetExplorerType.InvokeMember("Navigate", BindingFlags.InvokeMethod, 
				null, this.internetExplorer, new object[]{url});
			try
			{
				// Navigation has already been issued here, so a failure to bring the window
				// forward is only traced.
				int hWnd = (int)this.internetExplorerType.InvokeMember("HWND", BindingFlags.GetProperty, 
					null, this.internetExplorer, null);
				int res = SetForegroundWindow(hWnd);
				if (res == 0)
				{
					System.Diagnostics.Trace.WriteLine("Fail while bring IE window to front");
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error while bring IE window to front: " + ex.Message);
			}
		}

		/// <summary>
		/// OnQuit is not raised here; it fires on the next timer tick that finds the instance gone.
		/// </summary>
		public void Quit()
		{
			this.internetExplorerType.InvokeMember("Quit", BindingFlags.InvokeMethod, 
				null, this.internetExplorer, null);
		}

		
		public event EventHandler OnQuit
		{
			add
			{
				fnOnQuit += value;
			}
			remove
			{
				fnOnQuit -= value;
			}
		}

		/// <summary>
		/// Any exception while reading Busy counts as the browser having quit. The timer is torn
		/// down before OnQuit is raised, so the event fires at most once.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			try
			{
				// If this does not cause an exception, then IE is either visible, or
				// busy doing something.
				this.internetExplorerType.InvokeMember("Busy", BindingFlags.GetProperty,
					null, this.internetExplorer, null);

			}
			catch
			{
				// If there was an exception, then IE has probably been quit, so just
				// stop the timer.
				this.timer.Enabled = false;
				this.timer.Tick -= new EventHandler(this.timer_Tick);
				this.timer.Dispose();
				// Nulling the field lets Dispose skip the timer once this has run.
				this.timer = null;

				if (fnOnQuit != null)
				{
					fnOnQuit(this, EventArgs.Empty);
				}
			}
		}

		#region IDisposable Members

		public bool IsDisposed
		{
			get{ return this.isDisposed; }
		}

		/// <summary>
		/// Safe to call more than once. This stops the timer only; it does not quit the browser
		/// window.
		/// </summary>
		public void Dispose()
		{
			if (!this.isDisposed)
			{
				this.Dispose(true);
				this.isDisposed = true;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.timer != null)
				{
					this.timer.Enabled = false;
					this.timer.Tick -= new EventHandler(this.timer_Tick);
					this.timer.Dispose();
					this.timer = null;
				}
			}
		}

		#endregion
	}
}
