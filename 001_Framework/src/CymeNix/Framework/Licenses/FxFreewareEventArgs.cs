/*
 * Event arguments carrying one flag, MustRemoveUnits, which is fixed in the constructor and can
 * only be read afterwards.
 */
using System;

namespace CymeNix.Framework.Licenses {
    public partial class FxFreewareEventArgs : EventArgs {
        private bool mustRemoveUnits;

        public FxFreewareEventArgs(bool mustRemoveUnits) {
            this.mustRemoveUnits = mustRemoveUnits;
        }

        public bool MustRemoveUnits {
            get {
                return mustRemoveUnits;
            }
        }
    }
}
