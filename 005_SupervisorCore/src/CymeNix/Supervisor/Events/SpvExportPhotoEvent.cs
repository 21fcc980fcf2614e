/*
 * Records a photo-export event for a unit, stored in the ExportPhotoEvents table through the
 * framework's attribute mapping. It keeps the exported file path and the id of the camera event it
 * came from; changing either marks the object dirty and raises a change event. On Save, the camera
 * event is loaded to get the unit and camera names. Those names, the user name and an optional
 * watermark marker fill the localized class description, which becomes Description before the base
 * save. The name-keyed GetPropertyValue and SetPropertyValue expose the three properties to the
 * framework and pass any other name to the base class.
 */
using System;
using CymeNix.Framework;
using CymeNix.Framework.Security;

namespace CymeNix.Supervisor.Events
{
    [FxClass(TableName = "ExportPhotoEvents")]
    [Serializable]
    internal class SpvExportPhotoEvent : SpvUnitEvent
    {
        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SpvExportPhotoEvent()
        {
        }

        /// <summary>
        /// Serialize Object
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Only CameraEvent and ExportedFile are added here; WithWatermarking is left out, so
            // after the serialization constructor runs it holds its default false.
            base.GetObjectData(info, context);

            info.AddValue("CameraEvent", CameraEvent, typeof(int));            
            info.AddValue("ExportedFile", ExportedFile, typeof(string));            
        }

        /// <summary>
        /// Reconstructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public SpvExportPhotoEvent(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // A null info skips the field reads, but AfterSerializeConstructor below still runs
            // with it.
            if (info != null)
            {
                CameraEvent = (int)info.GetValue("CameraEvent", typeof(int));
                ExportedFile = info.GetValue("ExportedFile", typeof(string)) as string;
            }

            base.AfterSerializeConstructor(info, typeof(SpvExportPhotoEvent));
        }

        #endregion

        #region Public Properties

        private string exportedFile = null;

        /// <summary>
        /// Absolute path to exported file
        /// </summary>
        [FxProperty(NoUI = true)]
        public string ExportedFile
        {
            get { return exportedFile; }
            set
            {
                // Assigning the same path does nothing: no dirty flag and no ExportedFileChanged,
                // so listeners only hear real changes.
                if (exportedFile != value)
                {
                    exportedFile = value;
                    SetDirty();
                    if (ExportedFileChanged != null)
                        ExportedFileChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Event raised when ExportedFile is changed
        /// </summary>
        public event EventHandler ExportedFileChanged;

        /// <summary>
        /// Id of an SpvCameraEvent; the attribute maps -1 to a database null, and Save treats any
        /// negative value as having no camera event.
        /// </summary>
        private int cameraEvent;
        /// <summary>
        /// SpvCameraEvent oid
        /// </summary>
        [FxProperty(NoUI = true, DBNullValue = -1)]
        public int CameraEvent
        {
            get { return cameraEvent; }
            set
            {
                if (cameraEvent != value)
                {
                    cameraEvent = value;
                    SetDirty();
                    if (CameraEventChanged != null)
                        CameraEventChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Event raised when CameraEvent is changed
        /// </summary>
        public event EventHandler CameraEventChanged;

        /// <summary>
        /// Marked NoDB, so it lives only in memory and its only effect here is on the description
        /// that Save builds.
        /// </summary>
        private bool withWatermarking = false;

        /// <summary>
        /// Export photo event with watermark
        /// </summary>
        [FxProperty(NoDB = true,NoUI=true)]
        public bool WithWatermarking
        {
            get { return withWatermarking ; }
            set { withWatermarking = value;  }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Save event
        /// </summary>
        /// <param name="checkVersion"></param>
        public override void Save(bool checkVersion)
        {
            // description...
            string eot = ClassInfo.FxClassAttribute.ClassDescription;
            // These defaults stay when the camera event id is negative, fails to load, or has no
            // unit or camera; for example CameraEvent = -1 leaves both as "unknown".
            string unitName = "unknown";
            string cameraName = "unknown";

            // camera event
            if (cameraEvent >= 0)
            {
                // Loads the full camera event by its id to reach its Unit and Camera references.
                FxReference cRef = new FxReference(typeof(SpvCameraEvent), cameraEvent);
                if (cRef != null)
                {
                    // load camera information
                    SpvCameraEvent camEvent = cRef.GetFullObject() as SpvCameraEvent;
                    if ((camEvent != null) && (camEvent.Unit != null) && (camEvent.Camera != null))
                    {
                        unitName = camEvent.Unit.GetDBObject().Name;
                        cameraName = camEvent.Camera.GetDBObject().Name;
                    }
                }
            }

            // watermarking ...
            string wm = "";
            // With watermarking on, wm becomes the localized watermark name in parentheses;
            // otherwise it stays empty and adds nothing to the description.
            if (withWatermarking)
            {
                wm = "(" + FxFramework.Framework.Translator.GetLocalizedString("!strClassSpvWaterMarkingDialogObjectName") + ")";
            }
            // The class description serves as a localized format whose arguments are, in order,
            // user name, watermark marker, unit name and camera name; it is assigned before
            // base.Save so the base save sees the new text.
            Description = FxFramework.Framework.Translator.GetLocalizedString(eot, UserName, wm, unitName, cameraName);
            base.Save(checkVersion);
        }
        #endregion

        #region FxObject overrides

        /// <summary>
        /// FxObject override
        /// </summary>
        /// <param name="property"></param>
        /// <param name="find"></param>
        /// <returns></returns>
        public override object GetPropertyValue(string property, ref bool find)
        {
            find = true;
            object ret = null;

            switch (property)
            {
                // Known names return their boxed value; only unknown names set find to false and
                // fall through to the base lookup.
                case "CameraEvent": ret = CameraEvent; break;
                case "ExportedFile": ret = ExportedFile; break;
                case "WithWatermarking": ret = WithWatermarking; break;
                default:
                    find = false;
                    break;
            }

            if (!find)
            {
                ret = base.GetPropertyValue(property, ref find);
            }

            return ret;
        }

        /// <summary>
        /// FxObject override
        /// </summary>
        /// <param name="property"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool SetPropertyValue(string property, object value)
        {
            bool find = true;

            switch (property)
            {
                // Direct casts: a value of another type throws InvalidCastException, and a null
                // for CameraEvent or WithWatermarking throws NullReferenceException on unboxing.
                case "CameraEvent": CameraEvent = (int)value; break;
                case "ExportedFile": ExportedFile = (string)value; break;
                case "WithWatermarking": WithWatermarking = (bool)value; break;
                default:
                    find = false;
                    break;
            }

            if (!find)
            {
                // For unknown names, the base result becomes this method's return value.
                find = base.SetPropertyValue(property, value);
            }

            return find;
        }

        #endregion
    }
}
