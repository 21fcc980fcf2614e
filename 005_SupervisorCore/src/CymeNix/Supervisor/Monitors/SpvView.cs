/*
 * Keeps a stored view record made of a layout reference, a collection of panels and an optional
 * tour monitor, plus a wrapper class that holds one screen's current view, panel and camera
 * selection. The view exposes its three properties directly and also through string-keyed
 * GetPropertyValue/SetPropertyValue, which pass unknown names on to the base class. The wrapper
 * turns each change or request into an event, so consumers subscribe to it rather than poll it.
 * ViewPanelCameraChangedEventArgs carries a panel and two camera references, and a handler may
 * swap the panel that ChangeViewPanelCamera returns.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.Monitors
{
	#region SpvView
		
	[Serializable]
	[FxClass (TableName = "Views")]
	public class SpvView : FxDBObject
	{
		/// <summary>
		/// Only ViewType and MonitorTour are written after the base data. Panels is not written
		/// here; the deserializing constructor rebuilds it from class metadata instead.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ViewType", this.ViewType, typeof (FxReference ));
			info.AddValue("MonitorTour", this.MonitorTour, typeof (FxReference ));
		}

		/// <summary>
		/// When info is null, only the base constructor and AfterSerializeConstructor run, and the
		/// object keeps its default state.
		/// </summary>
		public SpvView(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			if (info != null)
			{
				base.State = FxObjectState.Editing;
				ViewType = info.GetValue("ViewType", typeof (FxReference )) as FxReference ;
				// The Panels collection is set up from class metadata between the two reference
				// reads, not taken from info.
				base.InitCollectionFromObject(typeof (SpvView), "Panels");
				MonitorTour = info.GetValue("MonitorTour", typeof (FxReference )) as FxReference ;
			}
			base.AfterSerializeConstructor(info, typeof (SpvView));
		}

		public SpvView()
		{
			base.State = FxObjectState.Editing;
		}

		[FxProperty(ReferencedClass = typeof (SpvQuadsLayout), NoUI = true)]
		public FxReference ViewType
		{
			get { return viewType; }
			set
			{
				// Only a real change marks the object dirty, so assigning the same reference again
				// leaves the dirty state as it was.
				if (viewType != value)
				{
					viewType = value;
					SetDirty();
				}
			}
		}

		[FxProperty(Section="", ReferencedClass=typeof (SpvViewPanel), ReferencedProperty="View", SelectionProperty="Panel")]
		public FxCollection Panels
		{
			get { return panels; }
			set { panels = value; }
		}

		[FxProperty(ReferencedClass=typeof(SpvTourMonitor), Cascade=FxReferenceCascadeType.None, NoUI=true)]
		public FxReference MonitorTour
		{
			get { return monitorTour; }
			set
			{
				// The static Equals handles a null on either side. MonitorTourChanged fires after
				// SetDirty, and only when the value actually changed.
				if (!Equals(monitorTour, value))
				{
					monitorTour = value;
					SetDirty();
					if (MonitorTourChanged != null) { MonitorTourChanged(this, EventArgs.Empty); }
				}
			}
		}
		public event EventHandler MonitorTourChanged;

		public override object GetPropertyValue(string property, ref bool find)
		{
			// find starts true and only the default case clears it. Any other name, for example
			// "Name", is passed to the base class, which sets find itself.
			find = true;
			object result = null;
			switch (property)
			{
				case "Panels":
					result = Panels;
					break;
				case "ViewType":
					result = ViewType;
					break;
				case "MonitorTour":
					result = MonitorTour;
					break;
				default:
					find = false;
					break;
			}
			if (!find) { result = base.GetPropertyValue(property, ref find); }
			return result;
		}

		/// <summary>
		/// The casts throw if a value of the wrong type is passed, while a null passes through. The
		/// method returns true when this class or the base class handled the name.
		/// </summary>
		public override bool SetPropertyValue(string property, object value)
		{
			bool find = true;
			switch (property)
			{
				case "Panels":
					Panels = (FxCollection) value;
					break;
				case "ViewType":
					ViewType = (FxReference) value;
					break;
				case "MonitorTour":
					MonitorTour = (FxReference) value;
					break;
				default:
					find = false;
					break;
			}
			if (!find) { find = base.SetPropertyValue(property, value); }
			return find;
		}

		FxReference viewType;
		FxCollection panels;
		FxReference monitorTour;
	}
	#endregion

	#region SpvViewWrapper
	/// <summary>
	/// Relays view, panel and camera changes for one screen as events, and only TextOnTop and
	/// SelectedPanel skip the database.
	/// </summary>
	public class SpvViewWrapper
	{
		[FxProperty(NoUI = true, Wrapper = FxPropertyWrapperStyle.List)]
		public SpvView View
		{
			get { return view; }
			set
			{
				// The selection is cleared first. If a panel was selected, SelectedPanelChanged
				// therefore fires before ViewChanged, while the old view is still set.
				SelectedPanel = null;
				view = value;
				if (ViewChanged != null) { ViewChanged(this, EventArgs.Empty); }
			}
		}
		public event EventHandler ViewChanged;

		[FxProperty(NoDB = true, NoUI = true)]
		public bool TextOnTop
		{
			get { return textOnTop; }
			set
			{
				if (textOnTop != value)
				{
					textOnTop = value;
					if (TextOnTopChanged != null) { TextOnTopChanged(this, EventArgs.Empty); }
				}
			}
		}
		public event EventHandler TextOnTopChanged;

		[FxProperty(NoDB = true, NoUI = true)]
		public SpvViewPanel SelectedPanel
		{
			get { return selectedPanel; }
			set
			{
				// Fires only on a real change: null to a panel, a panel to null, or one panel to
				// another that is not Equals to it.
				if ((selectedPanel == null && value != null) || (selectedPanel != null && value == null) ||
					(selectedPanel != null && !selectedPanel.Equals (value)))
				{	
					selectedPanel = value;
					if (SelectedPanelChanged != null) { SelectedPanelChanged(this, EventArgs.Empty); }
				}
			}
		}
		public event EventHandler SelectedPanelChanged;

		/// <summary>
		/// Raises the event with both camera references null, then writes the field directly, so
		/// SelectedPanelChanged is not raised for this change.
		/// </summary>
		public void ChangeViewPanelInSelectedWrapper(SpvViewPanel newPanel)
		{
			if (ViewPanelWrapperChanged != null) { ViewPanelWrapperChanged(this, new ViewPanelCameraChangedEventArgs (newPanel, null, null)); }
			selectedPanel = newPanel;
		}
		public event ViewPanelCameraChangedEventHandler ViewPanelWrapperChanged;

		public ArrayList SelectedCameras
		{
			get
			{
				// Created on first access, so callers never receive null.
				if (selectedCameras == null) { selectedCameras = new ArrayList(); }
				return selectedCameras;
			}
		}

		/// <summary>
		/// Returns null when there are no subscribers. Otherwise it returns args.ViewPanel after
		/// every handler has run, which is the original panel unless a handler set a different one.
		/// </summary>
		public SpvViewPanel ChangeViewPanelCamera(SpvViewPanel viewPanel, FxReference oldCamera, FxReference newCamera)
		{
			ViewPanelCameraChangedEventArgs args = null;
			if (ViewPanelCameraChanged != null)
			{
				args = new ViewPanelCameraChangedEventArgs (viewPanel, oldCamera, newCamera);
				ViewPanelCameraChanged(this, args);
			}
			if (args == null) { return null; }
			return args.ViewPanel;
		}
		public event ViewPanelCameraChangedEventHandler ViewPanelCameraChanged;

		/// <summary>
		/// The configuration monitor itself is passed as the sender, not this wrapper.
		/// </summary>
		public void AddConfigurationMonitor(SpvConfigurationMonitor confMon)
		{
			if (ConfigurationMonitorAdded != null)
			{
				ConfigurationMonitorAdded(confMon, EventArgs.Empty);
			}
		}
		public event EventHandler ConfigurationMonitorAdded;

		SpvView view;
		bool textOnTop = false;
		SpvViewPanel selectedPanel = null;
		ArrayList selectedCameras = null;
	}

	/// <summary>
	/// ViewPanel is settable so that handlers can hand back a replacement panel. The camera
	/// references are read-only.
	/// </summary>
	public class ViewPanelCameraChangedEventArgs : EventArgs
	{
		public SpvViewPanel ViewPanel
		{
			get { return viewPanel; }
			set { viewPanel = value; }
		}

		public FxReference  OldCamera
		{
			get { return oldCamera; }
		}

		public FxReference  NewCamera
		{
			get { return newCamera; }
		}

		public ViewPanelCameraChangedEventArgs (SpvViewPanel viewPanel ,FxReference  oldCamera, FxReference  newCamera)
		{
			this.viewPanel = viewPanel;
			this.oldCamera = oldCamera;
			this.newCamera = newCamera;
		}

		SpvViewPanel viewPanel;
		FxReference  oldCamera;
		FxReference  newCamera;
	}
	#endregion
}
