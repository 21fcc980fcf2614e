/*
 * Persists a link row in the GlobalPresentationsMonitors table that ties a global presentation to
 * a monitor and records the view shown there. GlobalPresentation and Monitor are both marked Key,
 * so together they identify the row, and View is the one non-key field. The Monitor reference also
 * carries Cascade set to AllDependents. GetPropertyValue and SetPropertyValue give named access to
 * the three references and defer any other name to FxObject. Serialization writes the three
 * references after the base data under their property names, and the serialization constructor
 * reads them back under the same names.
 */
namespace CymeNix.Supervisor.Monitors
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using System.Windows.Forms;

    using CymeNix.Framework;
    using CymeNix.Supervisor;


    [FxClassAttribute(TableName="GlobalPresentationsMonitors", CanFilter=true, LogEvents=false, MatrixView=System.Windows.Forms.View.List)]
    [Serializable]
    public class SpvGlobalPresentationMonitor : CymeNix.Framework.FxObject
    {
        /// <summary>
        /// All three references start null, so a freshly built instance has no key until both key
        /// references are assigned.
        /// </summary>
        private CymeNix.Framework.FxReference globalPresentation = null;
        private CymeNix.Framework.FxReference monitor = null;
        private CymeNix.Framework.FxReference view = null;
        
        [FxPropertyAttribute(ReferencedClass=typeof(SpvGlobalPresentation), Key=true)]
        public CymeNix.Framework.FxReference GlobalPresentation
        {
            get
            {
                return globalPresentation;
            }
            // Stores the value as given, with no change test and no SetDirty call, unlike the View
            // setter.
            set
            {
                this.globalPresentation = value;
            }
        }


        [FxPropertyAttribute(ReferencedClass=typeof(SpvMonitor), Key=true, Cascade=FxReferenceCascadeType.AllDependents)]
        public CymeNix.Framework.FxReference Monitor
        {
            get
            {
                return monitor;
            }
            // Same plain store as GlobalPresentation: replacing a key reference does not call
            // SetDirty.
            set
            {
                this.monitor = value;
            }
        }


        [FxPropertyAttribute(ReferencedClass=typeof(SpvView))]
        public CymeNix.Framework.FxReference View
        {
            get
            {
                return view;
            }
            set
            {
                // Compares with != before storing, so reassigning the current reference leaves the
                // object unmarked; only a differing value reaches SetDirty.
                if (view != value)
                {
                    this.view = value;

                    SetDirty();
                }
            }
        }


        public override object GetPropertyValue(string property, ref bool find)
        {
            // find is cleared only in the default branch, so base.GetPropertyValue is consulted
            // only for names other than View, GlobalPresentation and Monitor.
            find = true;
            object retValue = null;
            switch (property)
            {
                case "View": retValue = this.View;
                    break;
                case "GlobalPresentation": retValue = this.GlobalPresentation;
                    break;
                case "Monitor": retValue = this.Monitor;
                    break;
                default: find = false;
                    break;
            }

            //This block code is for propagate the call to base class, because derived class doesn't resolve the current property.
            if (!find)
            {
                retValue = base.GetPropertyValue(property, ref find);
            }

            return retValue;
        }

        public override bool SetPropertyValue(string property, object value)
        {
            bool find = true;
            switch (property)
            {
                // These casts accept null, but a value of any other type throws
                // InvalidCastException before anything is stored.
                case "View": this.View = (FxReference)value;
                    break;
                case "GlobalPresentation": this.GlobalPresentation = (FxReference)value;
                    break;
                case "Monitor": this.Monitor = (FxReference)value;
                    break;
                    
                default: find = false;
                    break;
            }

            //This block code is for propagate the call to base class, because derived class doesn't resolve the current property.
            if (!find)
            {
                find = base.SetPropertyValue(property, value);
            }

            return find;
        }
        
        #region ISerializable Members
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            
            info.AddValue("GlobalPresentation", this.GlobalPresentation, typeof(FxReference));
            info.AddValue("Monitor", this.Monitor, typeof(FxReference));
            info.AddValue("View", this.View, typeof(FxReference));
        }

        public SpvGlobalPresentationMonitor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            if (info != null)
            {
                // Uses as, so an entry stored with another type becomes null instead of throwing.
                this.GlobalPresentation = info.GetValue("GlobalPresentation", typeof(FxReference)) as FxReference;
                this.Monitor = info.GetValue("Monitor", typeof(FxReference)) as FxReference;
                // Assigned through the View setter, which calls SetDirty when the read reference
                // differs from the null the field starts with; the two key references bypass that.
                this.View = info.GetValue("View", typeof(FxReference)) as FxReference;
            }

            AfterSerializeConstructor(info, typeof(SpvGlobalPresentationMonitor));
        }

        #endregion

        public SpvGlobalPresentationMonitor()
        {
        }
    }
}
