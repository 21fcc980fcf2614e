namespace CymeNix.Supervisor.RecordedVideo
{
    using System;
    using CymeNix.Framework;

    /// <summary>
    /// Video grabado de un dia: por cada camara (fila) el tipo de video de cada minuto del dia (columna, 24 * 60)
    /// </summary>
    [Serializable()]
    public class SpvRecordedVideoDayData
    {
        private SpvRecordedVideoType[,] dayVideoData = null;
        /// <summary>
        /// Tipo de video grabado [camara, minuto del dia]
        /// </summary>
        public SpvRecordedVideoType[,] DayVideoData
        {
            get
            {
                return this.dayVideoData;
            }
            set
            {
                this.dayVideoData = value;
            }
        }

        private FxReference[] cameraId = null;
        /// <summary>
        /// Camara de cada fila de DayVideoData
        /// </summary>
        public FxReference[] CameraId
        {
            get
            {
                return this.cameraId;
            }
            set
            {
                this.cameraId = value;
            }
        }

        private int[] haveVmdData = null;
        /// <summary>
        /// Indica por cada fila de DayVideoData si la camara tiene datos de VMD
        /// </summary>
        public int[] HaveVmdData
        {
            get
            {
                return this.haveVmdData;
            }
            set
            {
                this.haveVmdData = value;
            }
        }

        /// <summary>
        /// Devuelve el comienzo de la secuencia grabada de la camara que contiene la hora dada (el primer minuto de los
        /// minutos grabados seguidos); si a esa hora no hay video, el comienzo de la siguiente secuencia del dia. Si la
        /// camara no tiene video despues de esa hora, devuelve la hora dada.
        /// </summary>
        public DateTime GetFirstSequence(DateTime time, FxReference camera)
        {
            if (this.dayVideoData == null || this.cameraId == null || camera == null)
                return time;

            // The row found here must be the same row of DayVideoData, so CameraId and the first
            // dimension of DayVideoData have to stay aligned.
            int row = Array.IndexOf(this.cameraId, camera);
            if (row < 0 || row >= this.dayVideoData.GetLength(0))
                return time;

            int minutes = this.dayVideoData.GetLength(1);
            // For example, 23:59 gives 1439. If the array has fewer columns, the index is clamped
            // to the last one.
            int minute = Math.Min(time.Hour * 60 + time.Minute, minutes - 1);

            if (this.dayVideoData[row, minute] != SpvRecordedVideoType.None)
            {
                // Walks back to the first minute of the run. With video from 10:00 to 10:30 and
                // time 10:17, the result is 10:00.
                while (minute > 0 && this.dayVideoData[row, minute - 1] != SpvRecordedVideoType.None)
                    minute--;
            }
            else
            {
                while (minute < minutes && this.dayVideoData[row, minute] == SpvRecordedVideoType.None)
                    minute++;
                // There is no recorded minute at or after the given time, so the input comes back
                // unchanged, seconds included.
                if (minute == minutes)
                    return time;
            }
            // The result keeps the date of the input and drops its seconds.
            return time.Date.AddMinutes(minute);
        }
    }
}
