using System;
using CymeNix.Framework;

namespace CymeNix.Framework.WinUI {
	/// <summary>
	/// Represents a set of controls to be carried by a toolbar.
	/// </summary>
	[ FxClassAttribute ( UIClass=true, CommandImageSpacingWidth=32, CommandImageSpacingHeight=32, CommandImageWidth=30, CommandImageHeight=30, Translate=false ) ]
	public class FxFormToolBarControls : CymeNix.Framework.FxObject {
		/// <summary>
		/// Each Enabled and Visible setter raises its Changed event on every assignment, even when
		/// the value is the same. Every flag starts true, and FxForm sets the visibility flags per
		/// form kind.
		/// </summary>
		private CymeNix.Framework.UI.FxToolBar formToolBar;

		private bool configurationEnabled = true;
		private bool configurationVisible = true;
		private bool logoutEnabled = true;
		private bool logoutVisible = true;
		private bool moveWindowEnabled = true;
		private bool moveWindowVisible = true;
		private bool minimizeEnabled = true;
		private bool minimizeVisible = true;
		private bool closeEnabled = true;
		private bool closeVisible = true;
		private bool hideEnabled = true;
		private bool hideVisible = true;

		/// <summary>
		/// Instantiates a new standard toolbar.
		/// </summary>
		public FxFormToolBarControls ()
		{
			// The toolbar is built over this object, and FxForm exposes its commands through an
			// FxObjectViewer.
			this.formToolBar = new CymeNix.Framework.UI.FxToolBar ( this );
		}

		/// <summary>
		/// Invokes configuration
		/// </summary>
		[ FxAccessPermissions ( FxAccessLevel.All, typeof( CymeNix.Framework.FxApplicationConfigurationPermission ) ) ]
		[ FxCommand ( Sites=FxCommandSites.ControlBox, ImageRow=4 ) ]
		public void Configuration()
		{
			// A command with no subscribers does nothing.
			if ( this.ConfigurationFired != null )
				this.ConfigurationFired ( this, EventArgs.Empty );
		}

		public event EventHandler ConfigurationFired;

		/// <summary>
		/// Sets or gets if configuration is enabled
		/// </summary>
		public bool ConfigurationEnabled
		{
			get
			{
				return this.configurationEnabled;
			}
			set
			{
				this.configurationEnabled = value;
				if ( this.ConfigurationEnabledChanged != null )
					this.ConfigurationEnabledChanged ( this, EventArgs.Empty );
			}
		}

		public event EventHandler ConfigurationEnabledChanged;

		/// <summary>
		/// Sets or gets if configuration is visible
		/// </summary>
		public bool ConfigurationVisible
		{
			get
			{
				return this.configurationVisible;
			}
			set
			{
				this.configurationVisible = value;
				if ( this.ConfigurationVisibleChanged != null )
					this.ConfigurationVisibleChanged ( this, EventArgs.Empty );
			}
		}

		public event EventHandler ConfigurationVisibleChanged;

		/// <summary>
		/// Invokes logout
		/// </summary>
		[ FxCommand ( Sites=FxCommandSites.ControlBox, ImageRow=0 ) ]
		public void Logout()
		{
			if ( this.LogoutFired != null )
				this.LogoutFired ( this, EventArgs.Empty );
		}

		public event EventHandler LogoutFired;

		/// <summary>
		/// Sets or gets if logout is enabled
		/// </summary>
		public bool LogoutEnabled
		{
			get
			{
				return this.logoutEnabled;
			}
			set
			{
				this.logoutEnabled = value;
				if ( this.LogoutEnabledChanged != null )
					this.LogoutEnabledChanged ( this, EventArgs.Empty );
			}
		}

		public event EventHandler LogoutEnabledChanged;

		/// <summary>
		/// Sets or gets if logout is visible
		/// </summary>
		public bool LogoutVisible
		{
			get
			{
				return this.logoutVisible;
			}
			set
			{
				this.logoutVisible = value;
				if ( this.LogoutVisibleChanged != null )
					this.LogoutVisibleChanged ( this, EventArgs.Empty );
			}
		}

		public event EventHandler LogoutVisibleChanged;

		/// <summary>
		/// Move window
		/// </summary>
		[ FxCommand ( Sites=FxCommandSites.ControlBox, ImageRow=5 ) ]
		public void MoveWindow( bool captureMouse )
		{
			// The capture flag is sent as the sender, not this object, so a handler must cast its
			// sender to bool.
			if ( this.MoveWindowFired != null )
				this.MoveWindowFired ( captureMouse, EventArgs.Empty );
		}

		public event EventHandler MoveWindowFired;

		/// <summary>
		/// Sets or gets if move window is enabled
		/// </summary>
		public bool MoveWindowEnabled
		{
			get
			{
				return this.moveWindowEnabled;
			}
			set
			{
				this.moveWindowEnabled = value;
				if ( this.MoveWindowEnabledChanged != null )
					this.MoveWindowEnabledChanged ( this, EventArgs.Empty );
			}
		}

		public event EventHandler MoveWindowEnabledChanged;

		/// <summary>
		/// Sets or gets if move window is visible
		/// </summary>
		public bool MoveWindowVisible
		{
			get
			{
				return this.moveWindowVisible;
			}
			set
			{
				this.moveWindowVisible = value;
				if ( this.MoveWindowVisibleChanged != null )
					this.MoveWindowVisibleChanged ( this, EventArgs.Empty );
			}
		}

		public event EventHandler MoveWindowVisibleChanged;

		/// <summary>
		/// Minimize
		/// </summary>
		[ FxCommand ( Sites=FxCommandSites.ControlBox, ImageRow=2 ) ]
		public void Minimize()
		{
			if ( this.MinimizeFired != null )
				this.MinimizeFired ( this, EventArgs.Empty );
		}

		public event EventHandler MinimizeFired;

		/// <summary>
		/// Sets or gets if minimize is enabled
		/// </summary>
		public bool MinimizeEnabled
		{
			get
			{
				return this.minimizeEnabled;
			}
			set
			{
				this.minimizeEnabled = value;
				if ( this.MinimizeEnabledChanged != null )
					this.MinimizeEnabledChanged ( this, EventArgs.Empty );
			}
		}

		public event EventHandler MinimizeEnabledChanged;

		/// <summary>
		/// Sets or gets if minimize is visible
		/// </summary>
		public bool MinimizeVisible
		{
			get
			{
				return this.minimizeVisible;
			}
			set
			{
				this.minimizeVisible = value;
				if ( this.MinimizeVisibleChanged != null )
					this.MinimizeVisibleChanged ( this, EventArgs.Empty );
			}
		}

		public event EventHandler MinimizeVisibleChanged;

		/// <summary>
		/// Invokes close
		/// </summary>
		public void ForceClose()
		{
			// Null event arguments mark the close as forced rather than manual. FxForm reads this
			// from e.
			if ( this.CloseFired != null )
				this.CloseFired ( this, null );
		}

		/// <summary>
		/// Invokes close
		/// </summary>
		[ FxCommand ( Sites=FxCommandSites.ControlBox, ImageRow=1 ) ]
		public void Close()
		{
			// EventArgs.Empty marks this as a manual close, unlike ForceClose.
			if ( this.CloseFired != null )
				this.CloseFired ( this, EventArgs.Empty );
		}

		public event EventHandler CloseFired;

		/// <summary>
		/// Sets or gets close is enabled
		/// </summary>
		public bool CloseEnabled
		{
			get
			{
				return this.closeEnabled;
			}
			set
			{
				this.closeEnabled = value;
				if ( this.CloseEnabledChanged != null )
					this.CloseEnabledChanged ( this, EventArgs.Empty );
			}
		}

		public event EventHandler CloseEnabledChanged;

		/// <summary>
		/// Sets or gets close is visible
		/// </summary>
		public bool CloseVisible
		{
			get
			{
				return this.closeVisible;
			}
			set
			{
				this.closeVisible = value;
				if ( this.CloseVisibleChanged != null )
					this.CloseVisibleChanged ( this, EventArgs.Empty );
			}
		}

		public event EventHandler CloseVisibleChanged;

		/// <summary>
		/// Invokes hide
		/// </summary>
		public void ForceHide()
		{
			// Null event arguments mark the hide as forced, the same way ForceClose does for
			// close.
			if ( this.HideFired != null )
				this.HideFired ( this, null );
		}

		/// <summary>
		/// Invokes hide
		/// </summary>
		[ FxCommand ( Sites=FxCommandSites.ControlBox, ImageRow=3 ) ]
		public void Hide()
		{
			if ( this.HideFired != null )
				this.HideFired ( this, EventArgs.Empty );
		}

		public event EventHandler HideFired;

		/// <summary>
		/// Sets or gets if hide is enabled
		/// </summary>
		public bool HideEnabled
		{
			get
			{
				return this.hideEnabled;
			}
			set
			{
				this.hideEnabled = value;
				if ( this.HideEnabledChanged != null )
					this.HideEnabledChanged ( this, EventArgs.Empty );
			}
		}

		public event EventHandler HideEnabledChanged;

		/// <summary>
		/// Sets or gets if hide is visible
		/// </summary>
		public bool HideVisible
		{
			get
			{
				return this.hideVisible;
			}
			set
			{
				this.hideVisible = value;
				if ( this.HideVisibleChanged != null )
					this.HideVisibleChanged ( this, EventArgs.Empty );
			}
		}

		public event EventHandler HideVisibleChanged;

		/// <summary>
		/// The inner tool bar control.
		/// </summary>
		[ FxProperty ( NoDB=true, Vertical=false, Wrapper=FxPropertyWrapperStyle.MethodCall ) ]
		public CymeNix.Framework.UI.FxToolBar FormToolBar
		{
			get
			{
				return this.formToolBar;
			}
			set
			{
				this.formToolBar = value;
			}
		}
	}
}
