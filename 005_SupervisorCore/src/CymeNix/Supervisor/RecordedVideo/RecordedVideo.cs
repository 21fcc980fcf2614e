/*
 * Models the recorded stretches of video tied to an event and finds the stretch whose start lies
 * closest to a given moment. SpvEventTimeStamp holds an array of SpvRecordedVideoTimes. Each of
 * those gives a begin and an end both as a DateTime and as a long timestamp, plus a begin and an
 * end offset. The two GetNearestTimeStampIndex overloads scan that array, one by BeginDateTime
 * ticks and one by BeginTimeStamp. They return the index of the closest start, or -1 when there is
 * nothing to scan.
 */
namespace CymeNix.Supervisor.RecordedVideo
{
    using System; 
    
    [Serializable()]
    public class SpvEventTimeStamp
    {
        private SpvRecordedVideoTimes[] recordedVideoTimes = null;
        public SpvRecordedVideoTimes[] RecordedVideoTimes {
            get 
            {
                return this.recordedVideoTimes;
            }
            set
            {
                this.recordedVideoTimes = value;
            }
        }

        public int GetNearestTimeStampIndex(DateTime date)
        {
            // -1 stands for both no match and no distance yet; this works because every distance
            // from Math.Abs is non-negative.
            int retIndex = -1;
            long nearToDate = -1;
            if (this.RecordedVideoTimes != null)
            {
                // Return the first nearest timeStamp because TimeStampOfRecordedVideo is an ordered array
                for (int index = 0; index < this.RecordedVideoTimes.Length; index++)
                {
                    long currentDiffDate = Math.Abs(this.RecordedVideoTimes[index].BeginDateTime.Ticks - date.Ticks);
                    // The index moves only on a strictly smaller distance, so on a tie the earlier
                    // index wins, and an equal distance neither moves nor stops the scan. Example:
                    // starts at 10, 20 and 30 ticks with date at 22 give distances 12, 2 and 8, so
                    // index 1 is taken and the loop breaks at index 2.
                    if ((nearToDate == -1) || (currentDiffDate < nearToDate))
                    {
                        nearToDate = currentDiffDate;
                        retIndex = index;
                    }
                    else if (currentDiffDate > nearToDate)
                    {
                        // The early exit assumes the starts are in ascending order; on an
                        // unordered array the scan can stop at an entry that is only locally
                        // closest.
                        break;
                    }
                }
            }

            return retIndex;
        }

        public int GetNearestTimeStampIndex(long timeStamp)
        {
            int retIndex = -1;
            long nearToDate = -1;
            if (this.RecordedVideoTimes != null)
            {
                // Return the first nearest timeStamp because TimeStampOfRecordedVideo is an ordered array
                for (int index = 0; index < this.RecordedVideoTimes.Length; index++)
                {
                    // Same search as the DateTime overload, but on raw timestamp values; a null
                    // array entry throws NullReferenceException here, as it does there.
                    long currentDiffDate = Math.Abs(this.RecordedVideoTimes[index].BeginTimeStamp - timeStamp);
                    if ((nearToDate == -1) || (currentDiffDate < nearToDate))
                    {
                        nearToDate = currentDiffDate;
                        retIndex = index;
                    }
                    else if (currentDiffDate > nearToDate)
                    {
                        break;
                    }
                }
            }

            return retIndex;
        }
    }

    [Serializable()]
    public class SpvRecordedVideoTimes
    {
        /// <summary>
        /// The search reads only BeginDateTime and BeginTimeStamp; the end values and offsets are
        /// kept for other callers.
        /// </summary>
        private DateTime beginDateTime;
        public DateTime BeginDateTime
        {
            get
            {
                return this.beginDateTime;
            }
            set
            {
                this.beginDateTime = value;
            }
        }

        private DateTime endDateTime;
        public DateTime EndDateTime
        {
            get
            {
                return this.endDateTime;
            }
            set
            {
                this.endDateTime = value;
            }
        }

        private long beginTimeStamp = 0;
        public long BeginTimeStamp
        {
            get 
            {
                return this.beginTimeStamp;
            }
            set
            {
                this.beginTimeStamp = value;
            }
        }

        private long endTimeStamp = 0;
        public long EndTimeStamp
        {
            get
            {
                return this.endTimeStamp;
            }
            set
            {
                this.endTimeStamp = value;
            }
        }

        private int beginOffset = 0;
        public int BeginOffset
        {
            get
            {
                return this.beginOffset;
            }
            set
            {
                this.beginOffset = value;
            }
        }

        private int endOffset = 0;
        public int EndOffset
        {
            get
            {
                return this.endOffset;
            }
            set
            {
                this.endOffset = value;
            }
        }
    }
}
