/*
 * Holds the pair of recorded calibration images that SpvCamera links to through RecCameraImage,
 * stored in the RecRefImages table. Each image is an FxFile property flagged NoDB and Cloned with
 * a jpg extension, paired with a persisted DateTime recording time. The time setters call SetDirty
 * on a change, while the file setters only store their field. The serialization methods cover only
 * the two times, and GetPropertyValue and SetPropertyValue expose all four properties by name,
 * passing other names to the base class.
 */
using System;
using System.Data;

using CymeNix;
using CymeNix.Framework;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace CymeNix.Supervisor.Objects
{
    /// <summary>
    /// Represents the two images of the camera calibration. 
    /// </summary>
    [FxClass(TableName = "RecRefImages")]
    [Serializable()]
    [FxAccessPermissions(FxAccessLevel.User)]
    [FxAccessPermissions(FxAccessLevel.Administrator, new Type[] { typeof(FxApplicationConfigurationPermission) })]
    public class SpvRecCameraImage : FxDBObject
    {
        #region Declarations

        #region Recorded Image 1
        // First image file, held in memory only, as its property attribute carries NoDB.
        FxFile recordedImage1;
        // Recording time of the first image; it starts at DateTime.MinValue until assigned.
        DateTime recImage1Time;
        #endregion

        #region Recorded Image 2
        FxFile recordedImage2;
        DateTime recImage2Time;
        #endregion

        #endregion

        #region Constructor methods

        #region ISerializable Members

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <param name="info">The SerializationInfo.</param>
        /// <param name="context">The StreamingContext.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Only the two times are written here; the two FxFile properties are not part of this
            // stream data.
            info.AddValue("RecImage1Time", RecImage1Time, typeof(DateTime));
            info.AddValue("RecImage2Time", RecImage2Time, typeof(DateTime));
        }

        /// <summary>
        /// Initializes a new SpvRecCameraImage instance with a serializing info.
        /// </summary>
        /// <param name="info">Serializing info.</param>
        /// <param name="context">Serializing context.</param>
        public SpvRecCameraImage(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // GetValue throws a SerializationException if either time key is absent, and the
            // DateTime unboxing requires a stored DateTime.
            if (info != null)
            {
                // Assigned through the setter, so a stored time other than DateTime.MinValue marks
                // the object dirty; a stored DateTime.MinValue leaves the dirty state unchanged.
                RecImage1Time = (DateTime)info.GetValue("RecImage1Time", typeof(DateTime));
                RecImage2Time = (DateTime)info.GetValue("RecImage2Time", typeof(DateTime));
            }
            AfterSerializeConstructor(info, typeof(SpvRecCameraImage));
        }

        #endregion

        /// <summary>
        /// Initializes a new SpvRecCameraImage instance.
        /// </summary>
        public SpvRecCameraImage()
            : base()
        {
        }

        #endregion

        #region Access methods

        #region Recorded Image 1

        /// <summary>
        /// Gets/Sets the sefile containing the recorded image 1. 
        /// </summary>
        [FxPropertyAttribute(NoDB = true, NoUI = true, Cloned = true, FileType = FxFileType.RecRefImage, FileExtension = "jpg")]
        public FxFile RecordedImage1
        {
            get
            {
                return recordedImage1;
            }
            set
            {
                // The file is stored without SetDirty, so swapping files alone does not mark the
                // record dirty.
                if (recordedImage1 != value)
                {
                    recordedImage1 = value;
                }
            }
        }
        /// <summary>
        /// Gets/Sets the time when image is recorded.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public DateTime RecImage1Time
        {
            get
            {
                return recImage1Time;
            }
            set
            {
                // DateTime equality compares ticks only, so assigning the same instant with a
                // different Kind is not treated as a change and does not call SetDirty.
                if (recImage1Time != value)
                {
                    recImage1Time = value;
                    SetDirty();
                }
            }
        }
        #endregion

        #region Recorded Image 2

        /// <summary>
        /// Gets/Sets the sefile containing the recorded image 2. 
        /// </summary>
        [FxPropertyAttribute(NoDB = true, NoUI = true, Cloned = true, FileType = FxFileType.RecRefImage, FileExtension = "jpg")]
        public FxFile RecordedImage2
        {
            get
            {
                return recordedImage2;
            }
            set
            {
                if (recordedImage2 != value)
                {
                    // Like RecordedImage1, stores the file without marking the object dirty.
                    recordedImage2 = value;
                }
            }
        }
        /// <summary>
        /// Gets/Sets the time when image is recorded.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public DateTime RecImage2Time
        {
            get
            {
                return recImage2Time;
            }
            set
            {
                if (recImage2Time != value)
                {
                    recImage2Time = value;
                    // Only a different tick value reaches SetDirty, as with the first recording
                    // time.
                    SetDirty();
                }
            }
        }
        #endregion

        #endregion

        #region Methods

        #region FxObject Members
        // Resolves the two files and two times here, for example "RecImage1Time" returns a boxed
        // DateTime; any other name clears find and is passed to the base class.
        public override object GetPropertyValue(string property, ref bool find)
        {
            find = true;
            object objProperty = null;
            switch (property)
            {
                case "RecordedImage1":
                    objProperty = this.RecordedImage1;
                    break;
                case "RecordedImage2":
                    objProperty = this.RecordedImage2;
                    break;
                case "RecImage1Time":
                    objProperty = this.RecImage1Time;
                    break;
                case "RecImage2Time":
                    objProperty = this.RecImage2Time;
                    break;
                default:
                    find = false;
                    break;
            }
            if (!find)
            {
                objProperty = base.GetPropertyValue(property, ref find);
            }
            return objProperty;
        }

        // A null or non-DateTime value for either time throws on the unboxing cast, while null for
        // either file passes the cast and clears that file.
        public override bool SetPropertyValue(string property, object value)
        {
            bool ret = true;
            switch (property)
            {
                case "RecordedImage1":
                    this.RecordedImage1 = (FxFile)value;
                    break;
                case "RecordedImage2":
                    this.RecordedImage2 = (FxFile)value;
                    break;
                case "RecImage1Time":
                    this.RecImage1Time = (DateTime)value;
                    break;
                case "RecImage2Time":
                    this.RecImage2Time = (DateTime)value;
                    break;
                default:
                    ret = false;
                    break;
            }
            if (!ret)
            {
                ret = base.SetPropertyValue(property, value);
            }
            return ret;
        }
        #endregion

        #endregion
    }
}
