/*
 * Holds one link between a monitor and a quads layout as an FxObject, together with the view and
 * last-selected flag stored on that link. Its four values move through three paths: the typed
 * properties, the SerializationInfo constructor paired with GetObjectData, and the name-based
 * GetPropertyValue/SetPropertyValue, which pass any name they do not handle to the base class.
 * Only LastSelected and View call SetDirty when they change.
 */
using System;
using System.Runtime.Serialization;
using CymeNix.Framework;

namespace CymeNix.Supervisor.Monitors {
    [FxClass(TableName = "MonitorsQuadsLayouts")]
    [Serializable]
    public class SpvMonitorQuadsLayout : FxObject {
        #region Properties
        private FxReference monitor;
        /// <summary>
        /// Both Monitor and QuadsLayout carry Key = true in their FxProperty attribute, and this
        /// setter assigns without calling SetDirty.
        /// </summary>
        [FxProperty(Key = true, ReferencedClass = typeof(SpvMonitor))]
        public FxReference Monitor {
            get {
                return monitor;
            }
            set {
                monitor = value;
            }
        }
        private FxReference quadsLayout;
        /// <summary>
        /// Only this reference carries a Cascade setting, RemoveReference.
        /// </summary>
        [FxProperty(Key = true, ReferencedClass = typeof(SpvQuadsLayout), Cascade = FxReferenceCascadeType.RemoveReference)]
        public FxReference QuadsLayout {
            get {
                return quadsLayout;
            }
            set {
                quadsLayout = value;
            }
        }
        private bool lastSelected = false;
        [FxProperty(NoUI = true)]
        public bool LastSelected {
            get {
                return lastSelected;
            }
            set {
                // Compares first, so assigning the current value leaves the object not dirty.
                if (lastSelected != value) {
                    lastSelected = value;
                    SetDirty();
                }
            }
        }
        private FxReference view = null;
        [FxProperty(NoUI = true, ReferencedClass = typeof(SpvView))]
        public FxReference View {
            get {
                return view;
            }
            set {
                // The casts to object force a reference-identity comparison that bypasses any ==
                // overload on FxReference, so a different instance that refers to the same target
                // still calls SetDirty.
                if ((object)view != (object)value) {
                    view = value;
                    SetDirty();
                }
            }
        }
        #endregion
        #region ISerializable Members
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("LastSelected", LastSelected, typeof(bool));
            info.AddValue("Monitor", Monitor, typeof(FxReference));
            info.AddValue("QuadsLayout", QuadsLayout, typeof(FxReference));
            info.AddValue("View", View, typeof(FxReference));
        }
        public SpvMonitorQuadsLayout(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            if (info != null) {
                // The direct unboxing cast throws if the stored value is not a bool, and GetValue
                // throws if the name is missing. The values are set through the properties and the
                // fields start as false and null, so a restored true here or a non-null View below
                // calls SetDirty.
                this.LastSelected = (bool)info.GetValue("LastSelected", typeof(bool));
                this.Monitor = info.GetValue("Monitor", typeof(FxReference)) as FxReference;
                this.QuadsLayout = info.GetValue("QuadsLayout", typeof(FxReference)) as FxReference;
                this.View = info.GetValue("View", typeof(FxReference)) as FxReference;
            }
            // Runs after all four fields are restored, and also when info is null.
            AfterSerializeConstructor(info, typeof(SpvMonitorQuadsLayout));
        }
        #endregion
        #region Contructor
        public SpvMonitorQuadsLayout() { }
        #endregion
        #region IFxObject Members
        public override object GetPropertyValue(string property, ref bool find) {
            // find stays true unless the default branch clears it. In that case the base class
            // resolves the name and sets find through the ref parameter, and names are matched
            // case-sensitively.
            find = true;
            object result = null;
            switch (property) {
                case "QuadsLayout": 
                    result = QuadsLayout; 
                    break;
                case "Monitor": 
                    result = Monitor; 
                    break;
                case "View": 
                    result = View; 
                    break;
                case "LastSelected":
                    result = LastSelected; 
                    break;
                default: 
                    find = false; 
                    break;
            }
            if (!find) result = base.GetPropertyValue(property, ref find);
            return result;
        }
        public override bool SetPropertyValue(string property, object value) {
            // The casts do no type checking. A non-FxReference value throws InvalidCastException,
            // and a null LastSelected throws NullReferenceException on unboxing, while null is
            // accepted for the three references. Returns true for the four names handled here and
            // otherwise returns the base class's answer.
            bool find = true;
            switch (property) {
                case "QuadsLayout":
                    QuadsLayout = (FxReference)value; 
                    break;
                case "Monitor":
                    Monitor = (FxReference)value; 
                    break;
                case "View":
                    View = (FxReference)value; 
                    break;
                case "LastSelected":
                    LastSelected = (bool)value;
                    break;
                default: 
                    find = false;
                    break;
            }
            if (!find) find = base.SetPropertyValue(property, value);
            return find;
        }
        #endregion
    }
}
