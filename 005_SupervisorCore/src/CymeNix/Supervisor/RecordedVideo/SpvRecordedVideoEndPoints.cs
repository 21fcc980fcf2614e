/*
 * Plain serializable holder for the first and last recorded video, each end kept as its own camera
 * reference, date and type string; the setters store values without checks, so the caller keeps
 * the two ends consistent.
 */
namespace CymeNix.Supervisor.RecordedVideo
{
    using System;
    using CymeNix.Framework;

    /// <summary>
    /// Primer y ultimo video grabado de una unidad: fecha, tipo y camara
    /// </summary>
    [Serializable()]
    public class SpvRecordedVideoEndPoints
    {
        private FxReference firstVideoCamera = null;
        public FxReference FirstVideoCamera
        {
            get
            {
                return this.firstVideoCamera;
            }
            set
            {
                this.firstVideoCamera = value;
            }
        }

        /// <summary>
        /// Starts at DateTime.MinValue and stays there until assigned, because a DateTime field
        /// cannot hold null.
        /// </summary>
        private DateTime firstVideoDate = DateTime.MinValue;
        public DateTime FirstVideoDate
        {
            get
            {
                return this.firstVideoDate;
            }
            set
            {
                this.firstVideoDate = value;
            }
        }

        /// <summary>
        /// Free text with no fixed set of values, left null until assigned.
        /// </summary>
        private string firstVideoType = null;
        public string FirstVideoType
        {
            get
            {
                return this.firstVideoType;
            }
            set
            {
                this.firstVideoType = value;
            }
        }

        /// <summary>
        /// Independent of FirstVideoCamera, so the two ends may name different cameras.
        /// </summary>
        private FxReference lastVideoCamera = null;
        public FxReference LastVideoCamera
        {
            get
            {
                return this.lastVideoCamera;
            }
            set
            {
                this.lastVideoCamera = value;
            }
        }

        /// <summary>
        /// Also starts at DateTime.MinValue; nothing here keeps it later than FirstVideoDate.
        /// </summary>
        private DateTime lastVideoDate = DateTime.MinValue;
        public DateTime LastVideoDate
        {
            get
            {
                return this.lastVideoDate;
            }
            set
            {
                this.lastVideoDate = value;
            }
        }

        private string lastVideoType = null;
        public string LastVideoType
        {
            get
            {
                return this.lastVideoType;
            }
            set
            {
                this.lastVideoType = value;
            }
        }
    }
}
