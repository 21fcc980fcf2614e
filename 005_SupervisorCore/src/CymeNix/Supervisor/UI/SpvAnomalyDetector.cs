using System;
using System.Collections.Generic;
using System.ServiceProcess;
using CymeNix.Framework;
using System.Windows.Forms;

namespace CymeNix.Supervisor.UI
{
    public class SpvAnomalyList
    {
        private FxReference unit;

        /// <summary>
        /// Unit associated to the anomalies
        /// </summary>
        public FxReference Unit
        {
            get
            {
                return unit;
            }

            set
            {
				// BeforeUnitChanged sees the old Unit and UnitChanged the new one. Equal values,
				// including null to null, fire neither event.
				if ( !object.Equals(unit,value) )
				{

                    // dispatch events
                    if (BeforeUnitChanged != null)
                        BeforeUnitChanged(this, EventArgs.Empty);

                    unit = value;

                    // dispatch events
                    if (UnitChanged != null)
                        UnitChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Event dispatched when "Unit" property is going to change
        /// </summary>
        public event EventHandler BeforeUnitChanged;
        /// <summary>
        /// Event dispatched when "Unit" property is changed
        /// </summary>
        public event EventHandler UnitChanged;

        private List<String> anomalies;

        #region FxObjectInterface
        /// <summary>
        /// List of names as a strings
        /// </summary>
        public List<String> Anomalies
        {
            get
            {
                // The list is created on first read, so the getter never returns null. Setting
                // null only discards the list until the next read creates a new empty one.
                if ( anomalies == null )
                {
                    anomalies = new List<string>();
                }

                return anomalies;
            }
            set
            {
                anomalies = value;
            }
        }
        #endregion
    }
}
