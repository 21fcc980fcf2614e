/*
 * Describes a download-camera record, an FxDBObject that pairs a unit reference with a camera
 * reference. Its FxClass attribute lists it in details view with filtering allowed, no matrix
 * commands and event logging off. Values travel through the typed properties, the serialization
 * constructor with GetObjectData, and the name-based get and set methods, which pass unknown names
 * to the base class.
 */
using System;
using System.Runtime.Serialization;
using CymeNix.Framework;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.Objects {
    [FxClass(TableName = "DownloadCameras", LogEvents = false, CanFilter = true, MatrixView = System.Windows.Forms.View.Details, MatrixCommands = FxMatrixCommands.None)]
    [Serializable]
    public class SpvDownloadCamera : CymeNix.Framework.FxDBObject {
        #region Properties
        private FxReference unit;
        [FxProperty(ReferencedClass = typeof(CymeNix.Supervisor.Objects.SpvSingleUnit))]
        public FxReference Unit {
            get {
                return unit;
            }
            // This is a plain assignment. Neither reference setter calls any dirty-tracking
            // method, and null is accepted.
            set {
                unit = value;
            }
        }
        private FxReference camera;
        [FxProperty(ReferencedClass = typeof(SpvCamera))]
        public FxReference Camera {
            get {
                return camera;
            }
            set {
                camera = value;
            }
        }
        #endregion
        #region ISerializable Members
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("Unit", Unit, typeof(FxReference));
            info.AddValue("Camera", Camera, typeof(FxReference));
        }
        public SpvDownloadCamera(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            if (info != null) {
                // The as casts turn a stored value of another type into null instead of throwing,
                // though GetValue still throws if the name is absent.
                this.Unit = info.GetValue("Unit", typeof(FxReference)) as FxReference;
                this.Camera = info.GetValue("Camera", typeof(FxReference)) as FxReference;
            }
            // Called after both references are restored, whether or not info was null.
            AfterSerializeConstructor(info, typeof(SpvDownloadCamera));
        }
        #endregion
        #region Contructor
        public SpvDownloadCamera() { }
        #endregion
        #region IFxObjectBase Members
        public override object GetPropertyValue(string property, ref bool find) {
            // Returns the reference for "Unit" or "Camera". Any other name clears find and is
            // resolved by the base, which sets find through the ref parameter.
            find = true;
            object result = null;
            switch (property) {
                case "Unit": 
                    result = Unit; 
                    break;
                case "Camera": 
                    result = Camera; 
                    break;
                default: 
                    find = false; 
                    break;
            }
            if(!find) result =  base.GetPropertyValue(property, ref find);
            return result;
        }
        public override bool SetPropertyValue(string property, object value) {
            // A value of the wrong type throws InvalidCastException from the cast, while null is
            // stored as is. Returns true for the two names here and otherwise returns the base
            // result.
            bool find = true;
            switch (property) {
                case "Unit":
                    Unit = (FxReference)value; 
                    break;
                case "Camera":
                    Camera = (FxReference)value; 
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
