namespace CymeNix.Supervisor.RecordedVideo
{
    using System;

    /// <summary>
    /// Dias de un mes que tienen video grabado
    /// </summary>
    [Serializable()]
    public class SpvRecordedVideoMonthData
    {
        /// <summary>
        /// This is null until assigned. Day d sits at index d - 1, so day 31 is index 30, and the
        /// length decides how many days can be queried.
        /// </summary>
        private bool[] dayMonthList = null;
        /// <summary>
        /// Un elemento por dia del mes (el 0 es el dia 1): true si hay video grabado ese dia
        /// </summary>
        public bool[] DayMonthList
        {
            get
            {
                return this.dayMonthList;
            }
            set
            {
                this.dayMonthList = value;
            }
        }
    }
}
