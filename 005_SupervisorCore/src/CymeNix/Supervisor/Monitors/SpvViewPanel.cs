/*
 * Models the placement of a camera in one panel of a view, plus a UI-side wrapper that follows
 * whichever placement is current. SpvViewPanel keys its rows on the View and Panel references and
 * holds a Camera reference whose setter raises BeforeViewPanelCameraChanged, stores the value,
 * marks the object dirty and then raises ViewPanelCameraChanged. SpvViewPanelWrapper holds one
 * SpvViewPanel at a time, moves its subscriptions when that panel is replaced and re-raises the
 * camera events with itself as sender, so listeners on the wrapper keep working across panel
 * swaps. The wrapper also carries non-persisted display state with its own change events, and
 * relays configuration monitors passed to AddConfigurationMonitor.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Resources;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Security.Permissions;

using CymeNix.Framework;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.Monitors 
{		
	/// <summary>
	/// Class for representing a panel view.
	/// </summary>
	[FxClass(TableName="ViewsPanels"), Serializable()]
    public class SpvViewPanel : FxObject
	{
		#region Declarations

		#region Panel view information
		FxReference view;
		FxReference panel;
		FxReference camera;
        /// <summary>
        /// Backing delegates for the explicit events below; they stay null until someone
        /// subscribes, which is why every raise checks for null first.
        /// </summary>
        EventHandler viewPanelCameraChangedEvent;
        EventHandler beforeViewPanelCameraChangedEvent;
		#endregion

		#endregion

		#region Constructor methods

        #region ISerializable Members

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <param name="info">The SerializationInfo.</param>
        /// <param name="context">The StreamingContext.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Keys must match those read in the deserialization constructor; all three references
            // are written, including Camera, which the UI does not show.
            info.AddValue("View", this.View, typeof(FxReference));
            info.AddValue("Panel", this.Panel, typeof(FxReference));
            info.AddValue("Camera", this.Camera, typeof(FxReference));
        }

        /// <summary>
        /// Initializes a new SpvViewPanel instance with a serializing info.
        /// </summary>
        /// <param name="info">Serializing info.</param>
        /// <param name="context">Serializing context.</param>
        public SpvViewPanel(SerializationInfo info, StreamingContext context) : base (info, context)
        {
            // With a null info the three references stay null, but AfterSerializeConstructor is
            // still called.
            if (info != null)
            {
                this.View = info.GetValue("View", typeof(FxReference)) as FxReference;
                this.Panel = info.GetValue("Panel", typeof(FxReference)) as FxReference;
                // Assigning through the Camera setter here runs its change logic; during
                // construction no handler can be subscribed yet, so only the edit-clone check and
                // SetDirty have an effect.
                this.Camera = info.GetValue("Camera", typeof(FxReference)) as FxReference;
            }
            AfterSerializeConstructor(info, typeof(SpvViewPanel));
        }

        #endregion

		/// <summary>
		/// Initializes a new SpvViewPanel instance.
		/// </summary>
		public SpvViewPanel()
			: base()
		{
		}

		#endregion

		#region Access methods

		#region Panel view information
		/// <summary>
		/// Gets/Sets the view containing the panel.
		/// </summary>
		[FxPropertyAttribute(ReferencedClass = typeof(SpvView), Key=true)]
		public FxReference View 
		{			
			get
			{
				return this.view;
			}
			set
			{
				// View and Panel setters store the value directly with no dirty marking and no
				// events, so only Camera changes are observable.
				this.view = value;
			}
		}
		
		/// <summary>
		/// Gets/Sets the panel containing the camera.
		/// </summary>
		[FxPropertyAttribute(ReferencedClass = typeof(SpvPanel), Cascade=FxReferenceCascadeType.Children, Key=true, Sort=true)]
		public FxReference Panel 
		{			
			get
			{
				return this.panel;
			}
			set
			{
				this.panel = value;
			}
		}

		/// <summary>
		/// Gets/Sets the camera belongs to the panel.
		/// </summary>
		[FxPropertyAttribute(ReferencedClass = typeof(SpvCamera), NoUI=true)]
		public FxReference Camera
		{
			get
			{
				return this.camera;
			}
			set
			{
				// object.Equals treats two nulls as equal, so clearing an already empty camera
				// raises no events and does not mark the object dirty.
				if (!object.Equals(this.camera, value)) 
				{
                    // Raised before the field changes, so handlers still read the old Camera from
                    // this object.
                    if (beforeViewPanelCameraChangedEvent != null)
                    {
                        beforeViewPanelCameraChangedEvent(this, System.EventArgs.Empty);
                    }
					// On an edit clone a non-null value is replaced by the cached version of the
					// object it refers to; on other objects, or for null, the value is stored
					// exactly as given.
					if (value != null && this.IsEditClone == true)
					{
						this.camera = value.GetObject().GetCachedVersion() as SpvCamera;
					}
					else
					{
						this.camera = value;
					}
					// Marked dirty before the after-event, so handlers of ViewPanelCameraChanged
					// see both the new camera and the dirty state.
					SetDirty();
                    if (viewPanelCameraChangedEvent != null)
                    {
                        viewPanelCameraChangedEvent(this, System.EventArgs.Empty);
                    }
				}
			}
		}

        public event EventHandler ViewPanelCameraChanged        
        {
            add
            {
                viewPanelCameraChangedEvent += value;                
            }
            remove
            {
                viewPanelCameraChangedEvent -= value;
            }
        }

        public event EventHandler BeforeViewPanelCameraChanged
        {
            add
            {
                beforeViewPanelCameraChangedEvent += value;
            }
            remove
            {
                beforeViewPanelCameraChangedEvent -= value;
            }
        }

		#endregion

		#endregion

		#region Methods

        #region FxObject Members
        /// <summary>
        /// Resolves "Panel", "Camera" and "View" here and leaves every other name to FxObject,
        /// which sets find itself.
        /// </summary>
        public override object GetPropertyValue(string property, ref bool find)
        {
            find = true;
            object objProperty = null;
            switch (property)
            {
                case "Panel":
                    objProperty = this.Panel;
                    break;
                case "Camera":
                    objProperty = this.Camera;
                    break;
                case "View":
                    objProperty = this.View;
                    break;
                default:
                    find = false;
                    break;
            }
            if (!find)
            {
                objProperty = base.GetPropertyValue(property, ref find);
            }
            return objProperty;
        }

        /// <summary>
        /// Only "Camera" goes through a setter with events and SetDirty; "Panel" and "View" change
        /// silently. A non-FxReference value throws InvalidCastException on the cast.
        /// </summary>
        public override bool SetPropertyValue(string property, object value)
        {
            bool ret = true;
            switch (property)
            {
                case "Panel":
                    this.Panel = (FxReference)value;
                    break;
                case "Camera":
                    this.Camera = (FxReference)value;
                    break;
                case "View":
                    this.View = (FxReference)value;
                    break;
                default:
                    ret = false;
                    break;
            }
            if (!ret)
            {
                ret = base.SetPropertyValue(property, value);
            }
            return ret;
        }
        #endregion

		#endregion
    }

    /// <summary>
    /// Non-persisted companion for SpvViewPanel that lets UI code subscribe once and keep receiving
    /// camera-change notifications while the underlying panel object is replaced.
    /// </summary>
    public class SpvViewPanelWrapper
    {
        SpvViewPanel viewPanel;
        EventHandler beforeViewPanelCameraChangedEvent;
        EventHandler viewPanelCameraChangedEvent;
        EventHandler beforeViewPanelChangedEvent;
        EventHandler viewPanelChangedEvent;

        [FxPropertyAttribute(NoUI = true, Wrapper = FxPropertyWrapperStyle.Full)]
        public SpvViewPanel ViewPanel
        {
            get
            {
                return viewPanel;
            }
            set
            {
                // Assigning a value equal to the current panel does nothing, so no events fire and
                // subscriptions stay as they are.
                if (viewPanel != value)
                {
                    // Raised while the old panel is still in place, so handlers can read it
                    // through ViewPanel.
                    if (beforeViewPanelChangedEvent != null)
                    {
                        beforeViewPanelChangedEvent(this, System.EventArgs.Empty);
                    }
                    // Removing the handlers from the old panel stops it from re-raising its camera
                    // changes through this wrapper; a fresh delegate for the same method and
                    // target compares equal to the one subscribed, so the removal succeeds.
                    if (viewPanel != null)
                    {
                        viewPanel.BeforeViewPanelCameraChanged -= new EventHandler(viewPanel_BeforeViewPanelCameraChanged);
                        viewPanel.ViewPanelCameraChanged -= new EventHandler(viewPanel_ViewPanelCameraChanged);
                    }
                    viewPanel = value;
                    // A null panel is allowed; then no camera events are forwarded until a
                    // non-null panel is assigned.
                    if (viewPanel != null)
                    {
                        viewPanel.BeforeViewPanelCameraChanged += new EventHandler(viewPanel_BeforeViewPanelCameraChanged);
                        viewPanel.ViewPanelCameraChanged += new EventHandler(viewPanel_ViewPanelCameraChanged);
                    }
                    // Raised after the new panel is stored and subscribed, so handlers see the new
                    // value.
                    if (viewPanelChangedEvent != null)
                    {
                        viewPanelChangedEvent(this, System.EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards with this wrapper as sender and empty arguments, so handlers never see the
        /// SpvViewPanel that raised the original event.
        /// </summary>
        void viewPanel_BeforeViewPanelCameraChanged(object sender, EventArgs e)
        {
            if (beforeViewPanelCameraChangedEvent != null)
            {
                beforeViewPanelCameraChangedEvent(this, System.EventArgs.Empty);
            }
        }

        public event EventHandler BeforeViewPanelCameraChanged
        {
            add
            {
                beforeViewPanelCameraChangedEvent += value;
            }
            remove
            {
                beforeViewPanelCameraChangedEvent -= value;
            }
        }

        void viewPanel_ViewPanelCameraChanged(object sender, EventArgs e)
        {
            if (viewPanelCameraChangedEvent != null)
            {
                viewPanelCameraChangedEvent(this, System.EventArgs.Empty);
            }
        }

        public event EventHandler ViewPanelCameraChanged
        {
            add
            {
                viewPanelCameraChangedEvent += value;
            }
            remove
            {
                viewPanelCameraChangedEvent -= value;
            }
        }

        public event EventHandler BeforeViewPanelChanged
        {
            add
            {
                beforeViewPanelChangedEvent += value;
            }
            remove
            {
                beforeViewPanelChangedEvent -= value;
            }
        }

        public event EventHandler ViewPanelChanged
        {
            add
            {
                viewPanelChangedEvent += value;
            }
            remove
            {
                viewPanelChangedEvent -= value;
            }
        }
        /// <summary>
        /// Display flag kept only in memory; its event fires only when the value actually flips.
        /// </summary>
        bool textOnTop;
        [FxPropertyAttribute(NoDB=true, NoUI=true)]
        public bool TextOnTop
        {
            get
            {
                return textOnTop;
            }
            set
            {
                if (textOnTop != value)
                {
                    textOnTop = value;
                    if (textOnTopChangedEvent != null)
                    {
                        textOnTopChangedEvent(this, System.EventArgs.Empty);
                    }
                }
            }
        }

        EventHandler textOnTopChangedEvent;

        public event EventHandler TextOnTopChanged
        {
            add
            {
                textOnTopChangedEvent += value;
            }
            remove
            {
                textOnTopChangedEvent -= value;
            }
        }

        /// <summary>
        /// In-memory flag with the same change-only notification as TextOnTop.
        /// </summary>
        bool isMonitorTour;
        [FxPropertyAttribute(NoDB = true, NoUI = true)]
        public bool IsMonitorTour
        {
            get
            {
                return isMonitorTour;
            }
            set
            {
                if (isMonitorTour != value)
                {
                    isMonitorTour = value;
                    if (isMonitorTourChangedEvent != null)
                    {
                        isMonitorTourChangedEvent(this, System.EventArgs.Empty);
                    }
                }
            }
        }

        EventHandler isMonitorTourChangedEvent;

        public event EventHandler IsMonitorTourChanged
        {
            add
            {
                isMonitorTourChangedEvent += value;
            }
            remove
            {
                isMonitorTourChangedEvent -= value;
            }
        }

        FxReference monitorTour;
        public FxReference MonitorTour
        {
            get
            {
                return monitorTour;
            }
            set
            {
                // Unlike the other wrapper properties, there is no change check, so every
                // assignment, even of the same reference, raises MonitorTourChanged.
                monitorTour = value;
                if (monitorTourChangedEvent != null)
                {
                    monitorTourChangedEvent(this, System.EventArgs.Empty);
                }
            }
        }

        EventHandler monitorTourChangedEvent;

        public event EventHandler MonitorTourChanged
        {
            add
            {
                monitorTourChangedEvent += value;
            }
            remove
            {
                monitorTourChangedEvent -= value;
            }
        }

        EventHandler configurationMonitorAddedEvent;

        /// <summary>
        /// Stores nothing; it only raises ConfigurationMonitorAdded with confMon as the sender, so
        /// handlers must read the monitor from sender rather than from this wrapper.
        /// </summary>
        public void AddConfigurationMonitor(SpvConfigurationMonitor confMon)
        {
            if (configurationMonitorAddedEvent != null)
            {
                configurationMonitorAddedEvent(confMon, System.EventArgs.Empty);
            }
        }

        public event EventHandler ConfigurationMonitorAdded
        {
            add
            {
                configurationMonitorAddedEvent += value;
            }
            remove
            {
                configurationMonitorAddedEvent -= value;
            }
        }
    }
}
