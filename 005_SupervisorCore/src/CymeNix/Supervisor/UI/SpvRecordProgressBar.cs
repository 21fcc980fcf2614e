using System;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Internal class.
	/// This class serves as an interface to modify the record progress bar.
	/// </summary>
	[FxClass(Viewers=FxClassViewers.Form|FxClassViewers.Window|FxClassViewers.List)]
	public class SpvRecordProgressBar
	{
		#region Variables

		/// <summary>
		/// InitialTime, EndTime, AlarmTime and ImagesFrecuency all raise CommonDataChanged, so
		/// handlers cannot tell which one changed and must reread all four. EventType and Value
		/// have their own events.
		/// </summary>
		DateTime initialTime;
		DateTime endTime;
		DateTime alarmTime;
		SpvRecordedVideoType eventType;
		string imagesFrecuency;
		DateTime _value;

		#endregion


		#region Properties

		/// <summary>
		/// Gets or sets the initial sample time of this event
		/// </summary>
		public DateTime InitialTime
		{
			get
			{
				return initialTime;
			}
			set
			{
				// DateTime equality compares ticks only and ignores Kind, so assigning the same
				// instant with another Kind is dropped and the stored Kind stays. The same holds
				// for EndTime, AlarmTime and Value.
				if(initialTime != value)
				{
					initialTime = value;
                    if (CommonDataChanged != null)
                    {
                        CommonDataChanged(this, EventArgs.Empty);
                    }
				}
			}
		}



        /// <summary>
		/// Gets or sets the ending sample time of this event.
		/// </summary>
		public DateTime EndTime
		{
			get
			{
				return endTime;
			}
			set
			{
				if (endTime != value)
				{
					endTime = value;
                    if (CommonDataChanged != null)
                    {
                        CommonDataChanged(this, EventArgs.Empty);
                    }
				}
			}
		}



        /// <summary>
		/// Gets or sets the alarm time. If this field has a valid value, it means that this event had an alarm.
		/// Otherwise it will be empty.
		/// </summary>
		public DateTime AlarmTime
		{
			get
			{
				return alarmTime;
			}
			set
			{
				// A DateTime cannot be null, so an event without an alarm keeps whatever value it
				// was given; until set, that is default(DateTime).
				if (alarmTime != value)
				{
					alarmTime = value;
                    if (CommonDataChanged != null)
                    {
                        CommonDataChanged(this, EventArgs.Empty);
                    }
				}
			}
		}



        /// <summary>
		/// Gets or sets the type of this event.
		/// </summary>
		public SpvRecordedVideoType EventType
		{
			get
			{
				return eventType;
			}
			set
			{
				if (eventType != value)
				{
					eventType = value;
                    if (EventTypeChanged != null)
                    {
                        EventTypeChanged(this, EventArgs.Empty);
                    }
				}
			}
		}



        /// <summary>
        /// Raised after the EventType has changed.
        /// </summary>
        public event EventHandler EventTypeChanged;



        /// <summary>
		/// Gets or sets the amount of images per second obtained in this event.
		/// </summary>
		public string ImagesFrecuency
		{
			get
			{
				return imagesFrecuency;
			}
			set
			{
				// Strings compare by content, so reassigning equal text raises nothing.
				if (imagesFrecuency != value)
				{
					imagesFrecuency = value;
                    if (CommonDataChanged != null)
                    {
                        CommonDataChanged(this, EventArgs.Empty);
                    }
				}
			}
		}



        /// <summary>
		/// Gets or sets the current position. This property is an instance
		/// of the DateTime structure.
		/// </summary>
		public DateTime Value
		{
			get
			{
				return _value;
			}
			set
			{
				// Only a real change raises ValueChanged, so setting the same position repeatedly
				// costs no handler calls.
				if (this._value != value)
				{
					this._value = value;
                    if (ValueChanged != null)
                    {
                        ValueChanged(this, EventArgs.Empty);
                    }
				}
			}
		}



        /// <summary>
        ///  Raised after the Value has changed.
        /// </summary>
        public event EventHandler ValueChanged;
        /// <summary>
        /// Raised after the CommonData has changed.
        /// </summary>
        public event EventHandler CommonDataChanged;

        #endregion
    }
}
