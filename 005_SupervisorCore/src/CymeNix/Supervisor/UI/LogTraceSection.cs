/*
 * Holds the unit filter of a log trace view and announces changes to it. The Unit setter ignores a
 * value equal under object.Equals; otherwise it raises BeforeUnitChanged while the old unit is
 * still stored, saves the new one and raises UnitChanged. Subscribers can therefore act on both
 * the old and the new filter.
 */
using System;
using System.Resources;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Monitors;

namespace CymeNix.Supervisor.UI
{
    public class SpvLogTraceSection
    {  
        #region Filter

        #region Units

        EventHandler beforeUnitChanged;
        EventHandler unitChanged;
        FxReference unit;

        /// <summary>
        /// Gets/Sets the unit filter. 
        /// </summary>
        public FxReference Unit
        {
            get
            {
                return unit;
            }
            set
            {
                // object.Equals treats two nulls as equal, so clearing an already empty filter
                // raises neither event.
                if (!object.Equals(unit, value))
                {
                    if (beforeUnitChanged != null)
                    {
                        // Handlers run before the assignment and can still read the previous unit
                        // through Unit.
                        beforeUnitChanged(this, EventArgs.Empty);
                    }
                    unit = value;
                    if (unitChanged != null)
                    {
                        unitChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public event EventHandler BeforeUnitChanged
        {
            add
            {
                beforeUnitChanged += value;
            }
            remove
            {
                beforeUnitChanged -= value;
            }
        }

        public event EventHandler UnitChanged
        {
            add
            {
                unitChanged += value;
            }
            remove
            {
                unitChanged -= value;
            }
        }
        #endregion

        #endregion
    }
}
