using System;

namespace CymeNix.Framework.Licenses {
    public class FxFreewareEventArgs : EventArgs {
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
