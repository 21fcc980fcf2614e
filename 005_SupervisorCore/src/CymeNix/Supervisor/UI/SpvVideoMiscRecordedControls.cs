/*
 * Holds the state, caption, enabled and visible flags of the recorded-video commands, and raises a
 * change event for each property only when its value actually changes. Changes to SelectedPoints,
 * RecordedVMDState or LoadVMDState, calls to DisableAll or EnableAll, and the event search's
 * state-changed event all lead to RefreshEnabledAndVisibleValues. That method recomputes the flags
 * here and on the attached SpvRecordedVMDLevels and SpvRecordedEventSearch objects. Both objects
 * must be assigned before any of these triggers fires, because the refresh reads them without null
 * checks.
 */
namespace CymeNix.Supervisor.UI
{
	using System ;
	using CymeNix.Framework ;
	using CymeNix.Framework.Security ;
    using CymeNix.Framework.UI;

	[FxClass(Viewers = FxClassViewers.UI, CommandImageWidth = 32, CommandImageHeight = 34, CommandImageSpacingWidth  = 36, CommandImageSpacingHeight = 36)]
    public class SpvVideoMiscRecordedControls:FxObject
    {
        /// <summary>
        /// Count that gates the quality levels in the refresh: medium needs at least 3 points and
        /// low needs at least 8.
        /// </summary>
        private int                                                                             selectedPoints                              = 0;

        private int                                                                             videoResolutionState                        = 0;
		public event EventHandler																VideoResolutionStateChanged ;
		public event EventHandler																VideoResolutionCaptionChanged ;
		public event EventHandler																VideoResolutionEnabledChanged ;

		/// <summary>
		/// Starts equal to the caption the VideoResolutionState setter assigns for state 0, so
		/// caption and state agree before the setter ever runs.
		/// </summary>
		private string																			videoResolutionCaption                      = "!strMethodSpvVideoMiscLiveControlsChangeToLowResolutionCaption";
		private bool																			videoResolutionEnabled                      = true;

        private int                                                                             recordedVMDState                            = 0;
		public event EventHandler																RecordedVMDStateChanged ;
		public event EventHandler																RecordedVMDEnabledChanged ;

		private bool																			recordedVMDEnabled                          = true;

        private int                                                                             loadVMDState                                = 0;
		public event EventHandler																LoadVMDStateChanged ;
		public event EventHandler																LoadVMDEnabledChanged ;
		public event EventHandler																LoadVMDVisibleChanged ;
		public event EventHandler																LoadVMDCaptionChanged ;

		/// <summary>
		/// Stays false until the first refresh, which derives it from RecordedVMDState.
		/// </summary>
		private bool																			loadVMDVisible                              = false;
		private bool																			loadVMDEnabled                              = true;
		/// <summary>
		/// Matches the caption the LoadVMDState setter assigns for state 0, the initial state.
		/// </summary>
		private string																			loadVMDCaption                              = "!strMethodSpvVideoMiscRecordedControlsViewSquaresCaption";

		/// <summary>
		/// Set by DisableAll and cleared by EnableAll; while true, the refresh forces every enabled
		/// flag it computes to false, except VideoResolutionEnabled.
		/// </summary>
		private bool																			disableAll                                  = false;

		/// <summary>
		/// Assigned through RecordedVMDLevels with no event subscription, so changes made inside
		/// that object do not trigger a refresh here.
		/// </summary>
		private SpvRecordedVMDLevels															recordedVMDLevelsLocal                      = null;
		private SpvRecordedEventSearch															recordedEventSearchLocal                    = null;

		[FxProperty(NoUI = true, NoDB = true)]
		public int SelectedPoints
		{
			get
			{
				return selectedPoints;
			}

			set
			{
				// Refreshes only on a real change, so setting the same count again does no work.
				if(selectedPoints != value)
				{
					selectedPoints											= value;

					RefreshEnabledAndVisibleValues();
				}
			}
		}

		private void RefreshEnabledAndVisibleValues()
		{
			// Recorded VMD can be enabled only while the event search state is 0 or 2.
			RecordedVMDEnabled												= !disableAll && (RecordedEventSearch.EventSearchState == 0 || RecordedEventSearch.EventSearchState == 2);
			LoadVMDEnabled													= !disableAll;
			// Chained assignment: the load command and all three quality levels share one
			// visibility, true only while RecordedVMDState is 1.
			LoadVMDVisible													= RecordedVMDLevels.HighQualityVisible = RecordedVMDLevels.MediumQualityVisible = RecordedVMDLevels.LowQualityVisible = RecordedVMDState == 1;
			// Example: with RecordedVMDState 1, LoadVMDState 3 and 5 selected points, high and
			// medium are enabled and low is not (5 < 8).
			RecordedVMDLevels.HighQualityEnabled							= recordedVMDState == 1 && LoadVMDState == 3 && !disableAll;
			RecordedVMDLevels.MediumQualityEnabled							= recordedVMDState == 1 && LoadVMDState == 3 && selectedPoints >= 3 && !disableAll;
			RecordedVMDLevels.LowQualityEnabled								= recordedVMDState == 1 && LoadVMDState == 3 && selectedPoints >= 8 && !disableAll;

			// Demotes a quality selection that the current point count no longer allows.
			if(RecordedVMDLevels.LowQualityState == 1 && selectedPoints < 8)
			{
				RecordedVMDLevels.LowQualityState							= 0;
				RecordedVMDLevels.MediumQualityState						= 1;
			}
			
			// Runs after the low check and sees its result, so the demotion cascades. Example: low
			// selected with 2 points becomes medium, and then, since 2 < 3, becomes high.
			if(RecordedVMDLevels.MediumQualityState == 1 && selectedPoints < 3)
			{
				RecordedVMDLevels.MediumQualityState						= 0;
				RecordedVMDLevels.HighQualityState							= 1;
			}

			// This line can only clear EventSearchEnabled, never set it, because it ANDs with the
			// current value; EnableAll therefore leaves it as it was.
			RecordedEventSearch.EventSearchEnabled							= !disableAll && RecordedEventSearch.EventSearchEnabled;
			// Depends only on the event search state and ignores disableAll.
			VideoResolutionEnabled											= RecordedEventSearch.EventSearchState == 0;
		}

		/// <summary>
		/// Returns Size.Empty for every state except 1, which gives 256x192.
		/// </summary>
		public System.Drawing.Size GetResolution()
		{
			System.Drawing.Size												resolution									= System.Drawing.Size.Empty;

			if(VideoResolutionState == 1)
			{
				resolution													= new System.Drawing.Size(256, 192);
			}

			return resolution;
		}

		/// <summary>
		/// Same rule as GetResolution, with 192x144 for state 1.
		/// </summary>
		public System.Drawing.Size GetCompressionResolution()
		{
			System.Drawing.Size												resolution									= System.Drawing.Size.Empty;

			if(VideoResolutionState == 1)
			{
				resolution													= new System.Drawing.Size(192, 144);
			}

			return resolution;
		}

        [FxCommand(ImageRow = 6)]
		public void VideoResolution()
		{
			// Any nonzero state toggles back to 0.
			if(VideoResolutionState == 0)
			{
				VideoResolutionState										= 1;
			}
			else
			{
				VideoResolutionState										= 0;			
			}
		}

		public int VideoResolutionState
		{
			get
			{
				return videoResolutionState;
			}
			// Does not call the refresh. The caption is updated before VideoResolutionStateChanged
			// fires, so handlers already read the matching caption.
			set
			{
				if(videoResolutionState != value)
				{
					videoResolutionState									= value;

					if(videoResolutionState == 0)
					{
						VideoResolutionCaption								= "!strMethodSpvVideoMiscLiveControlsChangeToLowResolutionCaption";
					}
					else
					{
						VideoResolutionCaption								= "!strMethodSpvVideoMiscLiveControlsChangeToHighResolutionCaption";
					}

					if(VideoResolutionStateChanged != null)
						VideoResolutionStateChanged(this, EventArgs.Empty);
				}
			}
		}

		public string VideoResolutionCaption
		{
			get
			{
				return videoResolutionCaption;
			}
			set
			{
				if(videoResolutionCaption != value)
				{
					videoResolutionCaption									= value;

					if(VideoResolutionCaptionChanged != null)
						VideoResolutionCaptionChanged(this, EventArgs.Empty);
				}
			}
		}

		public bool VideoResolutionEnabled
		{
			get
			{
				return videoResolutionEnabled;
			}
			set
			{
				if(videoResolutionEnabled != value)
				{
					videoResolutionEnabled									= value;

					if(VideoResolutionEnabledChanged != null)
						VideoResolutionEnabledChanged(this, EventArgs.Empty);
				}
			}
		}

        [FxCommand(ImageRow = 0, Sites = FxCommandSites.GridView|FxCommandSites.HTML)]
		public void RecordedVMD()
		{
			// Both branches reset LoadVMDState to 0. RecordedVMDState is set first, so its refresh
			// still sees the old load state; the second assignment refreshes again only if the
			// load state was not already 0.
			if(RecordedVMDState == 0)
			{
				RecordedVMDState											= 1;
				LoadVMDState												= 0;
			}
			else
			{
				RecordedVMDState											= 0;
				LoadVMDState												= 0;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public int RecordedVMDState
		{
			get
			{
				return recordedVMDState;
			}
			set
			{
				if(recordedVMDState != value)
				{
					recordedVMDState										= value;

					RefreshEnabledAndVisibleValues();

					if(RecordedVMDStateChanged != null)
						RecordedVMDStateChanged(this, EventArgs.Empty);
				}
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool RecordedVMDEnabled
		{
			get
			{
				return recordedVMDEnabled;
			}
			set
			{
				if(recordedVMDEnabled != value)
				{
					recordedVMDEnabled										= value;

					if(RecordedVMDEnabledChanged != null)
						RecordedVMDEnabledChanged(this, EventArgs.Empty);
				}
			}
		}

        [FxCommand(ImageRow = 2, Sites = FxCommandSites.GridView|FxCommandSites.HTML)]
		public void LoadVMD()
		{
			// Toggles between 0 and 3. Leaving state 3 raises DataRequested first, so handlers
			// still see LoadVMDState as 3 and the current quality level states.
			if(LoadVMDState == 0)
			{
				LoadVMDState												= 3;
			}
			else
			{
				if(DataRequested != null)
				{
					DataRequested(this, EventArgs.Empty);
				}

				LoadVMDState												= 0;
			}
		}

		public event EventHandler												DataRequested ;

		[FxProperty(NoUI = true, NoDB = true)]
		public int LoadVMDState
		{
			get
			{
				return loadVMDState;
			}
			set
			{
				if(loadVMDState != value)
				{
					loadVMDState											= value;

					// The refresh runs before the caption changes and before LoadVMDStateChanged
					// fires.
					RefreshEnabledAndVisibleValues();

					if(loadVMDState == 0)
					{
						LoadVMDCaption										= "!strMethodSpvVideoMiscRecordedControlsViewSquaresCaption";
					}
					else
					{
						LoadVMDCaption										= "!strMethodSpvVideoMiscRecordedControlsLoadVMDCaption";
					}

					if(LoadVMDStateChanged != null)
						LoadVMDStateChanged(this, EventArgs.Empty);
				}
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool LoadVMDEnabled
		{
			get
			{
				return loadVMDEnabled;
			}
			set
			{
				if(loadVMDEnabled != value)
				{
					loadVMDEnabled											= value;

					if(LoadVMDEnabledChanged != null)
						LoadVMDEnabledChanged(this, EventArgs.Empty);
				}
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool LoadVMDVisible
		{
			get
			{
				return loadVMDVisible;
			}
			set
			{
				if(loadVMDVisible != value)
				{
					loadVMDVisible											= value;

					if(LoadVMDVisibleChanged != null)
						LoadVMDVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		public string LoadVMDCaption
		{
			get
			{
				return loadVMDCaption;
			}
			set
			{
				if(loadVMDCaption != value)
				{
					loadVMDCaption											= value;

					if(LoadVMDCaptionChanged != null)
						LoadVMDCaptionChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Refreshes even when the flag was already true, so it also reapplies the current state.
		/// </summary>
		public void DisableAll()
		{
			disableAll														= true;
			RefreshEnabledAndVisibleValues();
		}

		public void EnableAll()
		{
			disableAll														= false;
			RefreshEnabledAndVisibleValues();
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public SpvRecordedVMDLevels RecordedVMDLevels
		{
			get
			{
				return recordedVMDLevelsLocal;
			}
			set
			{
				recordedVMDLevelsLocal										= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public SpvRecordedEventSearch RecordedEventSearch
		{
			get
			{
				return recordedEventSearchLocal;
			}
			set
			{
				// Moves the subscription from the old search object to the new one, so only the
				// current object triggers refreshes. Removing with a new delegate works because
				// delegates compare by target and method.
				if(recordedEventSearchLocal != value)
				{
					if(recordedEventSearchLocal != null)
					{
						recordedEventSearchLocal.EventSearchStateChanged -= new EventHandler(recordedEventSearch_EventSearchStateChanged);
					}
					recordedEventSearchLocal = value;
					if(recordedEventSearchLocal != null)
					{
						recordedEventSearchLocal.EventSearchStateChanged += new EventHandler(recordedEventSearch_EventSearchStateChanged);
					}
				}
			}
		}

		private void recordedEventSearch_EventSearchStateChanged(object sender, EventArgs e)
		{
			RefreshEnabledAndVisibleValues();
		}
    }
}
