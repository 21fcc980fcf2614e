/*
 * Persistent schedule for a patrol, stored in the Schedules table, holding a start hour, an end
 * hour and a repeat frequency. Name and Description are overridden only to hide them from the UI.
 * Validate checks the hour window after the base validation succeeds. The static AddFrequency
 * turns a frequency into the next due time from a given time. Setters mark the object dirty and
 * raise change events, and the same property names serve serialization and the by-name accessors.
 */
using System;
using System.Data;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.Patrol
{
	#region SpvSchedule

	[Serializable]
	[FxClass ( TableName="Schedules", CommandDock=DockStyle.Bottom)]
	public class SpvSchedule : FxDBObject
	{
		[FxEnum (Localized = true)]
		public enum SpvScheduleFrequency : int
		{
			never = 0,
			once,
			one_hour,
			two_hours,
			three_hours,
			four_hours,
			six_hours,
			eight_hours,
			twelve_hours,
			one_day,
			two_days,
			three_days,
			four_days,
			five_days,
			six_days,
			one_week,
			two_weeks,
			one_month,
			two_months,
			three_months
		};

		#region private variables

		FxReference		patrol;
		/// <summary>
		/// Both hours default to 0, and Validate accepts that window, since 0 is neither negative,
		/// above the limits nor reversed.
		/// </summary>
		int				beginingTimeInterval = 0;
		int				endingTimeInterval = 0;
		SpvScheduleFrequency		frequency = SpvScheduleFrequency.never;

		#endregion

		#region Serialization

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData (info, context);

			info.AddValue ("BeginingTimeInterval", BeginingTimeInterval, typeof (int));
			info.AddValue ("EndingTimeInterval", EndingTimeInterval, typeof (int));
			info.AddValue ("Frequency", Frequency, typeof (SpvScheduleFrequency));

			info.AddValue ("Patrol", Patrol, typeof (FxReference));
		}


		public SpvSchedule (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context)
		{
			// Serialization begin
			if (info != null)
			{
				// State is set to Saved before the setters below run, so their SetDirty calls act
				// on an object already in the Saved state.
				State = FxObjectState.Saved;

				BeginingTimeInterval = (int) info.GetValue ("BeginingTimeInterval", typeof (int));
				EndingTimeInterval = (int) info.GetValue ("EndingTimeInterval", typeof (int));
				Frequency = (SpvScheduleFrequency) info.GetValue ("Frequency", typeof (SpvScheduleFrequency));

				Patrol = info.GetValue ("Patrol", typeof (FxReference)) as FxReference;
			}
			// Serialization end

			AfterSerializeConstructor (info, typeof (SpvSchedule));
		}
		#endregion

		public SpvSchedule () : base(){}

		[FxProperty (NoUI = true)]
		public override string  Name
		{
			get{ return base.Name;}
			set {base.Name=value;}
		}

		[FxProperty (NoUI = true)]
		public override string  Description
		{
			get{ return base.Description;}
			set {base.Description=value;}
		}

		/// <summary>
		/// When throwException is set, a base error is thrown at once; otherwise it is returned
		/// without the hour check. The hours must satisfy 0 &lt;= begin &lt;= 23, 0 &lt;= end &lt;=
		/// 24 and begin &lt;= end. Begin 8 and end 18 pass. Begin 22 and end 6 fail, so a window
		/// cannot wrap past midnight. Begin 24 fails, while end 24 passes.
		/// </summary>
		public override FxException Validate(bool throwException)
		{
			FxException e = base.Validate (throwException);

			if (throwException && e != null)
				throw e;

			if (e == null)
			{
				if (beginingTimeInterval < 0 || beginingTimeInterval >= 24 || endingTimeInterval < 0 || endingTimeInterval > 24 || beginingTimeInterval > endingTimeInterval)
				{
					e = new FxException ("!strExceptionBadHour");
				}
			}

			if (throwException && e != null)
				throw e;

			return e;
		}

		#region Properties

		[FxProperty (ReferencedClass=typeof (SpvPatrol), Cascade=FxReferenceCascadeType.Remove, NoUI = true)]
		public FxReference Patrol
		{
			get { return patrol;}
			set
			{
				if (patrol != value)
				{
					patrol = value;
					SetDirty ();
				}
			}
		}

		public event EventHandler		BeginingTimeIntervalChanged;
		[FxProperty (MaxPerRow=1)]
		public int BeginingTimeInterval
		{
			get {return beginingTimeInterval;}
			set
			{
				if (beginingTimeInterval != value)
				{
					beginingTimeInterval = value;
					SetDirty ();

					if (BeginingTimeIntervalChanged != null)
						BeginingTimeIntervalChanged (this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler		EndingTimeIntervalChanged;
		[FxProperty (MaxPerRow=1)]
		public int EndingTimeInterval
		{
			get {return endingTimeInterval;}
			set
			{
				if (endingTimeInterval != value)
				{
					endingTimeInterval = value;
					SetDirty ();

					if (EndingTimeIntervalChanged != null)
						EndingTimeIntervalChanged (this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler		FrequencyChanged;
		[FxProperty (MaxPerRow=1, ComboMustBeSorted = false, Width = 130)]
		public SpvScheduleFrequency Frequency
		{
			get {return frequency;}
			set
			{
				if (frequency != value)
				{
					frequency = value;
					SetDirty ();

					if (FrequencyChanged != null)
						FrequencyChanged (this, EventArgs.Empty);
				}
			}
		}

		#endregion

		/// <summary>
		/// Returns time advanced by the frequency's step, or DateTime.MinValue for never, once and
		/// any unlisted value, so a MinValue result means there is no next time. Hour and day steps
		/// add fixed amounts. Month steps use AddMonths, which clamps the day to the target month's
		/// length, so day 31 plus one_month into a 30-day month gives day 30. A result past
		/// DateTime.MaxValue throws ArgumentOutOfRangeException.
		/// </summary>
		public static DateTime AddFrequency (SpvScheduleFrequency frequency, DateTime time)
		{
			DateTime nextTime = DateTime.MinValue;

			switch (frequency)
			{
				case SpvScheduleFrequency.one_hour:
					nextTime = time.AddHours (1);
				break;

				case SpvScheduleFrequency.two_hours:
					nextTime = time.AddHours (2);
				break;

				case SpvScheduleFrequency.three_hours:
					nextTime = time.AddHours (3);
				break;

				case SpvScheduleFrequency.four_hours:
					nextTime = time.AddHours (4);
				break;

				case SpvScheduleFrequency.six_hours:
					nextTime = time.AddHours (6);
				break;

				case SpvScheduleFrequency.eight_hours:
					nextTime = time.AddHours (8);
				break;

				case SpvScheduleFrequency.twelve_hours:
					nextTime = time.AddHours (12);
				break;

				case SpvScheduleFrequency.one_day:
					nextTime = time.AddDays (1);
				break;

				case SpvScheduleFrequency.two_days:
					nextTime = time.AddDays (2);
				break;

				case SpvScheduleFrequency.three_days:
					nextTime = time.AddDays (3);
				break;

				case SpvScheduleFrequency.four_days:
					nextTime = time.AddDays (4);
				break;

				case SpvScheduleFrequency.five_days:
					nextTime = time.AddDays (5);
				break;

				case SpvScheduleFrequency.six_days:
					nextTime = time.AddDays (6);
				break;

				case SpvScheduleFrequency.one_week:
					nextTime = time.AddDays (7);
				break;

				case SpvScheduleFrequency.two_weeks:
					nextTime = time.AddDays (14);
				break;

				case SpvScheduleFrequency.one_month:
					nextTime = time.AddMonths (1);
				break;

				case SpvScheduleFrequency.two_months:
					nextTime = time.AddMonths (2);
				break;

				case SpvScheduleFrequency.three_months:
					nextTime = time.AddMonths (3);
				break;

				default:
					nextTime = DateTime.MinValue;
				break;
			}

			return nextTime;
		}


		#region FxPropertySupport
		/// <summary>
		/// Name and Description are answered here through the overrides, which only forward to the
		/// base values.
		/// </summary>
		public override object GetPropertyValue (string property, ref bool find)
		{
			find = true;
			object	v = null;

			switch (property)
			{
				case "BeginingTimeInterval":
					v = BeginingTimeInterval;
				break;

				case "Description":
					v = Description;
				break;

				case "EndingTimeInterval":
					v = EndingTimeInterval;
				break;

				case "Frequency":
					v = Frequency;
				break;

				case "Name":
					v = Name;
				break;

				case "Patrol":
					v = (object) Patrol;
				break;


				default:
					find = false;
				break;
			}

			if (find == false)
				v = base.GetPropertyValue (property, ref find);

			return v;
		}

		/// <summary>
		/// The casts unbox directly, so null for BeginingTimeInterval, EndingTimeInterval or
		/// Frequency throws NullReferenceException. Hours are not range-checked here; only Validate
		/// checks them.
		/// </summary>
		public override bool SetPropertyValue (string property, object value)
		{
			bool	finded = true;


			switch (property)
			{
				case "BeginingTimeInterval":
					BeginingTimeInterval = (int) value;
				break;

				case "Description":
					Description = (string) value;
				break;

				case "EndingTimeInterval":
					EndingTimeInterval = (int) value;
				break;

				case "Frequency":
					Frequency = (SpvScheduleFrequency) value;
				break;

				case "Name":
					Name = (string) value;
				break;

				case "Patrol":
					Patrol =  (FxReference) value;
				break;

				default:
					finded = false;
				break;
			}

			if (finded == false)
				finded = base.SetPropertyValue (property, value);
	

			return finded;
		}
		#endregion


	}
	#endregion
}
