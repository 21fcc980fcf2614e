using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.UI
{
    /// <summary>
    /// Holds the settings for showing an array: which properties to list, the element type and an
    /// object to instance from. ClassType and ClassUsed announce changes by events; Properties does
    /// not.
    /// </summary>
    public class SpvViewArrays
    {
        #region Variables

        private List<PropertyInfo> properties;
        Type classType;

        #endregion

        /// <summary>
        /// Gets the list of properties that will be shown in the column.
        /// </summary>
        public List<PropertyInfo> Properties
        {
            get
            {
                // Created on first read so the getter never returns null; callers edit this same
                // list, and no event reports those edits.
                if (properties == null)
                {
                    properties = new List<PropertyInfo>();
                }
                return properties;
            }
        }

        /// <summary>
        /// Gets or sets the type of the class used for showing the properties
        /// </summary>
        public Type ClassType
        {
            get
            {
                return classType;
            }
            set
            {
                // Setting the same type again raises no event.
                if (classType != value)
                {
                    classType = value;
                    if (ClassTypeChanged != null)
                    {
                        ClassTypeChanged(this, EventArgs.Empty);
                    }
                }
            }
        }



        /// <summary>
        /// Raised after the ClassType has changed.
        /// </summary>
        public event EventHandler ClassTypeChanged;

        #region ClassUsed property

        private object classUsed;
        /// <summary>
        /// Gets or sets the class which could be used for instancing a new object if no one exists.
        /// </summary>
        public object ClassUsed
        {
            get
            {
                return classUsed;
            }
            set
            {
                // Object comparison is by reference, so assigning a different but equal instance,
                // or a freshly boxed value, still raises ClassUsedChanged.
                if (classUsed != value)
                {
                    classUsed = value;
                    if (ClassUsedChanged != null)
                    {
                        ClassUsedChanged(this, EventArgs.Empty);
                    }
                }
            }
        }


        /// <summary>
        /// Raised after the ClassUsed has changed.
        /// </summary>
        public event EventHandler ClassUsedChanged;
        #endregion
    }
}
