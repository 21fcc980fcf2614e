/*
 * Holds selection state for the UI: one holder keeps a patrol, a unit group and the selected
 * units, the other a patrol and the selected tasks. The Patrol and Group setters raise
 * BeforeObjectChanged while the old value is still in place and ObjectChanged after assignment,
 * and only when object.Equals reports a difference.
 */
using System;
using System.Collections.Generic;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Patrol;

namespace CymeNix.Supervisor.UI
{
    public class SpvFilterAndSelection
    {
        SpvPatrol patrol = null;
        public SpvPatrol Patrol
        {
            get { return patrol; }
            set
            {
                // Patrol and Group raise the same two events with empty arguments, so a handler
                // can't tell which changed and has to read both properties.
                if (!object.Equals(patrol, value))
                {
                    if (BeforeObjectChanged != null)
                        BeforeObjectChanged(this, EventArgs.Empty);

                    patrol = value;

                    if (ObjectChanged != null)
                        ObjectChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler ObjectChanged;
        public event EventHandler BeforeObjectChanged;

        SpvUnitGroup group = null;
        public SpvUnitGroup Group
        {
            get { return group; }
            set
            {
                if (!object.Equals(group, value))
                {
                    if (BeforeObjectChanged != null)
                        BeforeObjectChanged(this, EventArgs.Empty);

                    group = value;

                    if (ObjectChanged != null)
                        ObjectChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Assigning or editing this list raises no event.
        /// </summary>
        private List<SpvSingleUnit> selectedUnits = null;

        public List<SpvSingleUnit> SelectedUnits
        {
            get { return selectedUnits; }
            set { selectedUnits = value; }
        }
    }

    public class SpvPatrolTasks
    {
        SpvPatrol patrol = null;
        public SpvPatrol Patrol
        {
            get { return patrol; }
            set
            {
                if (!object.Equals(patrol, value))
                {
                    if (BeforeObjectChanged != null)
                        BeforeObjectChanged(this, EventArgs.Empty);

                    patrol = value;

                    if (ObjectChanged != null)
                        ObjectChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler ObjectChanged;
        public event EventHandler BeforeObjectChanged;

        /// <summary>
        /// As with SelectedUnits, changes to this list raise no event.
        /// </summary>
        private List<SpvTask> selectedTasks = null;

        public List<SpvTask> SelectedTasks
        {
            get { return selectedTasks; }
            set { selectedTasks = value; }
        }
    }
}
