/*
 * Holds the unit selected in a download-video section and passes changes on to listeners through
 * events. Only the unit is stored; camera and time-range selections go straight through as event
 * arguments.
 */
using System;
using System.Collections.Generic;
using CymeNix.Framework;

namespace CymeNix.Supervisor.UI
{
    public class SpvDownloadVideoSection
    {
        FxReference unit;
        public FxReference Unit
        {
            get { return this.unit; }
            set
            {
                // Object.Equals means an equal unit, or null set over null, raises nothing.
                // BeforeUnitChanged fires while the old unit is still readable, and UnitChanged
                // fires after the new one is stored.
                if (!Object.Equals(this.unit, value))
                {
                    if (_BeforeUnitChanged != null)
                        _BeforeUnitChanged(this, EventArgs.Empty);
                    this.unit = value;
                    if (_UnitChanged != null)
                        _UnitChanged(this, EventArgs.Empty);
                }
            }
        }
        event EventHandler _UnitChanged;
        public event EventHandler UnitChanged
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { _UnitChanged += value; }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { _UnitChanged -= value; }
        }
        event EventHandler _BeforeUnitChanged;
        public event EventHandler BeforeUnitChanged
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { _BeforeUnitChanged += value; }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { _BeforeUnitChanged -= value; }
        }
        
        /// <summary>
        /// Packs the cameras and the start and end times into one SpvChangeDownloadDataEventArgs
        /// and raises ChangeSelectedDataFired; with no subscribers, no arguments object is created.
        /// The values are not checked, so a null list or an end time before the start reaches
        /// handlers as given.
        /// </summary>
        public void ChangeSelectedData(List<FxReference> cameras, DateTime initHour, DateTime endHour)
        {
            if (_ChangeSelectedData != null)
            {
                _ChangeSelectedData(this, new SpvChangeDownloadDataEventArgs(cameras, initHour, endHour));
            }
        }

        event SpvChangeDownloadDataEventHandler _ChangeSelectedData;
        public event SpvChangeDownloadDataEventHandler ChangeSelectedDataFired
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { _ChangeSelectedData += value; }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { _ChangeSelectedData -= value; }
        }
    }
    [Serializable]
    public class SpvChangeDownloadDataEventArgs : EventArgs
    {
        List<FxReference> cameras;
        DateTime initHour;
        DateTime endHour;
        /// <summary>
        /// Internal, so only this assembly builds these arguments. The cameras list reference is
        /// stored as given, so later changes to that list show through Cameras.
        /// </summary>
        internal SpvChangeDownloadDataEventArgs(List<FxReference> cameras, DateTime initHour, DateTime endHour)
        {
            this.cameras = cameras;
            this.initHour = initHour;
            this.endHour = endHour;
        }

        public List<FxReference> Cameras
        {
            get { return this.cameras; }
        }
        
        public DateTime InitHour
        {
            get { return this.initHour; }
        }
        public DateTime EndHour
        {
            get { return this.endHour; }
        }       
    }
}
