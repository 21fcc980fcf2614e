/*
 * Holds the unit whose camera info is shown and notifies listeners around changes to it:
 * BeforeUnitChanged fires before and UnitChanged after a new, unequal reference is stored, and
 * GetNowFromScript raises GetNowRequested.
 */
using System;
using CymeNix.Framework;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Video;

namespace CymeNix.Supervisor.VS
{
	/// <summary>
	/// Summary description for VSUnitCamerasInfo.
	/// </summary>
	public class VSUnitCamerasInfo
	{
		public event EventHandler UnitChanged;

		public event EventHandler BeforeUnitChanged;

		public event EventHandler GetNowRequested;


		private FxReference unit;

		public FxReference Unit	
		{
			get {return unit;}
			set {
				// Object.Equals handles null on either side, so setting the same or an equal
				// reference raises no event.
				if(!Object.Equals(this.unit, value))
				{
					if(BeforeUnitChanged != null)
						BeforeUnitChanged(this, EventArgs.Empty);

					this.unit = value;

					if(UnitChanged != null)
						UnitChanged(this, EventArgs.Empty);

				}
			}
		}

        public void GetNowFromScript()
        {
            if( this.GetNowRequested != null )
                this.GetNowRequested(this, EventArgs.Empty);
        }
	}
}
