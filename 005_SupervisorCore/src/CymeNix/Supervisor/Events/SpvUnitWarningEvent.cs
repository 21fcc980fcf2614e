/*
 * Records a warning raised for a unit, holding which warning occurred and when it ended, with open
 * or closed read from the inherited State. The static helpers look for warnings of one unit that
 * are not closed. In a server process they search the server's WarningEvents list with an
 * FxFilter; otherwise they load an FxCollection with the same conditions. CloseWarningEvent edits
 * a clone of each match, marks it closed and saves it. Save first runs RefreshDescription, which
 * adds closing text with EndTime. GetPropertyValue and SetPropertyValue cover EndTime,
 * WarningEvent and WarningIsOpen and pass other names to the base class.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

using System.Runtime.Serialization;

using CymeNix.Framework;
using CymeNix.Framework.Reflection;
using CymeNix.Supervisor;

namespace CymeNix.Supervisor.Events
{
	[Serializable()]
	[CymeNix.Framework.FxClass(TableName="UnitWarningEvents")]
	public class SpvUnitWarningEvent : SpvUnitEvent
	{
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);

			// The warning kind is written under its enum type, and the keys must match the reads
			// in the deserialization constructor. moreDescription is not serialized.
			info.AddValue("WarningEvent", warningEvent, typeof(SpvWarningEvent));
			info.AddValue("EndTime", endTime, typeof(DateTime));
		}

		/// <summary>
		/// Extra text key, set only through the write-only MoreDescription property and used only
		/// when an open warning has no Description yet.
		/// </summary>
		private string moreDescription = "";

		public SpvUnitWarningEvent( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
			if ( info != null )
			{
				// Assigning through the setters marks the restored object dirty and raises the
				// change events.
				WarningEvent = (SpvWarningEvent) info.GetValue("WarningEvent", typeof(SpvWarningEvent));
				EndTime = (DateTime) info.GetValue("EndTime", typeof(DateTime));
			}
			base.AfterSerializeConstructor(info, typeof(SpvUnitWarningEvent));
		}

		public SpvUnitWarningEvent() : base()
		{
		}

		private SpvWarningEvent warningEvent;
		private EventHandler warningEventChanged;

		public SpvWarningEvent WarningEvent
		{
			get
			{
				return warningEvent;
			}
			set
			{
				if ( warningEvent != value )
				{
					warningEvent = value;
					SetDirty ();
					if (warningEventChanged != null)
					{
						warningEventChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler WarningEventChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add
			{
				warningEventChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)] remove
			{
				warningEventChanged -= value;
			}
		}

		private DateTime endTime;
		private EventHandler endTimeChanged;

		public DateTime EndTime
		{
			get
			{
				return endTime;
			}
			set
			{
				if ( endTime != value )
				{
					endTime = value;
					SetDirty ();
					if (endTimeChanged != null)
					{
						endTimeChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler EndTimeChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add
			{
				endTimeChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)] remove
			{
				endTimeChanged -= value;
			}
		}

		[FxProperty(NoDB=true)]
		public bool WarningIsOpen
		{
			get
			{
				// Any State other than Closed counts as open.
				return this.State != (int)SpvEventState.Closed;
			}
			set
			{
				// Setting true forces Open regardless of the former state. Setting false also
				// stamps EndTime with local time, which RefreshDescription later puts into the
				// closing text.
				this.State = value ? (int)SpvEventState.Open : (int)SpvEventState.Closed;
				if (!value) this.EndTime = DateTime.Now;
			}
		}

		[FxProperty(NoDB=true,NoUI=true)]
		public string MoreDescription
		{
			set
			{
				moreDescription = value;
			}
		}

		/// <summary>
		/// An open warning with an empty Description gets the localized label of warningEvent, plus
		/// a space and the localized moreDescription when that is set. An open warning with a
		/// Description keeps it. A closed warning gets a space and the localized close text,
		/// formatted with EndTime, appended to its current Description.
		/// </summary>
		private void RefreshDescription()
		{
			string newDescription = "";
			if(WarningIsOpen)
			{
				if(string.IsNullOrEmpty(this.Description))
				{
					newDescription = FxFramework.Framework.Translator.GetLocalizedString(FxEnumInfo._GetValueLabel(warningEvent));
					if(!string.IsNullOrEmpty(moreDescription))
						newDescription += " " + FxFramework.Framework.Translator.GetLocalizedString(moreDescription);
				}
				else
				{
					newDescription = this.Description;
				}
			}
			if(!WarningIsOpen)
			{
				newDescription = this.Description + " " + FxFramework.Framework.Translator.GetLocalizedString("!strDescriptionCloseWarningEvent", this.EndTime);
			}
			this.Description = newDescription;
		}

		public override void Save(bool checkVersion)
		{
			// RefreshDescription must run before the base save so that the stored Description
			// matches the open or closed state.
			RefreshDescription();
			base.Save (checkVersion);
		}

		public static void CloseWarningEvent(FxReference unit, SpvWarningEvent warning)
		{
			IList warnings = null;
			// A server process searches the server's WarningEvents list, while a client builds an
			// FxCollection and loads it with GetObjects.
			if(FxFramework.IsServer)
			{
				FxFilter filter = new FxFilter(typeof(SpvUnitWarningEvent));
				filter.AddCondition("WarningEvent", FxOperator.Equal, warning);
				filter.AddCondition("Unit", FxOperator.Equal, unit);
				// Only warnings not yet closed match, so a second call after they are closed finds
				// nothing and saves nothing.
				filter.AddCondition("State", FxOperator.NotEqual, (int)SpvEventState.Closed);
				warnings = ((SpvServer)FxFramework.Server).WarningEvents.SearchObjects(filter);
			}
			else
			{
				FxCollection warningEvents = new FxCollection(typeof(SpvUnitWarningEvent));
				warningEvents.AddCondition("WarningEvent", FxOperator.Equal, warning);
				warningEvents.AddCondition("Unit", FxOperator.Equal, unit);
				warningEvents.AddCondition("State", FxOperator.NotEqual, (int)SpvEventState.Closed);
				warningEvents.GetObjects();
				warnings = warningEvents.Objects;
			}
			if(warnings != null && warnings.Count > 0)
			{
				foreach(SpvUnitWarningEvent warningAlarm in warnings)
				{
					// Changes are made on an edit clone. Setting WarningIsOpen false sets State to
					// Closed and fills EndTime before Save rebuilds the description.
					SpvUnitWarningEvent newAlarm = (SpvUnitWarningEvent)warningAlarm.GetEditClone();
					newAlarm.WarningIsOpen = false;
					newAlarm.Name = FxFramework.Framework.Translator.GetLocalizedString("!strClassSpvUnitWarningEventEndObjectName");
					newAlarm.Save();
				}
			}
		}

        /// <summary>
        /// Returns true when at least one unclosed warning of this kind exists for the unit. The
        /// client path loads with GetDBObjects and then asks HaveObjects.
        /// </summary>
        public static bool ISWarningEventOpen(FxReference unit, SpvWarningEvent warning)
		{
			if(FxFramework.IsServer)
			{
				FxFilter filter = new FxFilter(typeof(SpvUnitWarningEvent));
				filter.AddCondition("WarningEvent", FxOperator.Equal, warning);
				filter.AddCondition("Unit", FxOperator.Equal, unit);
				filter.AddCondition("State", FxOperator.NotEqual, (int)SpvEventState.Closed);
				IList warnings = ((SpvServer)FxFramework.Server).WarningEvents.SearchObjects(filter);
				return warnings != null && warnings.Count > 0;
			}
			else
			{
				FxCollection warningEvents = new FxCollection(typeof(SpvUnitWarningEvent));
				warningEvents.AddCondition("WarningEvent", FxOperator.Equal, warning);
				warningEvents.AddCondition("Unit", FxOperator.Equal, unit);
				warningEvents.AddCondition("State", FxOperator.NotEqual, (int)SpvEventState.Closed);
				warningEvents.GetDBObjects();
				return warningEvents.HaveObjects ();
			}
		}

        /// <summary>
        /// Works like ISWarningEventOpen without the WarningEvent condition, so any unclosed
        /// warning of the unit counts.
        /// </summary>
        public static bool ISAnyWarningEventOpen(FxReference unit)
        {
            if (FxFramework.IsServer)
            {
                FxFilter filter = new FxFilter(typeof(SpvUnitWarningEvent));
                filter.AddCondition("Unit", FxOperator.Equal, unit);
                filter.AddCondition("State", FxOperator.NotEqual, (int)SpvEventState.Closed);
                IList warnings = ((SpvServer)FxFramework.Server).WarningEvents.SearchObjects(filter);
                return warnings != null && warnings.Count > 0;
            }
            else
            {
                FxCollection warningEvents = new FxCollection(typeof(SpvUnitWarningEvent));
                warningEvents.AddCondition("Unit", FxOperator.Equal, unit);
                warningEvents.AddCondition("State", FxOperator.NotEqual, (int)SpvEventState.Closed);
                warningEvents.GetDBObjects();
                return warningEvents.HaveObjects ();
            }
        }

		//***************************************
		//	Implementacion Propiedades y Métodos
		//***************************************
		public override object GetPropertyValue(string property, ref bool find)
		{
			// MoreDescription appears in neither switch, so its name falls through to the base
			// class.
			find = true;
			object retval = null;
		
			switch(property)
			{
				case "EndTime":
					retval = EndTime;
					break;
				case "WarningEvent":
					retval = WarningEvent;
					break;
				case "WarningIsOpen":
					retval = WarningIsOpen;
					break;
				default:
					find = false;
					break;
			};

			if(!find)
				retval = base.GetPropertyValue (property, ref find);

			return retval;
		}

		public override bool SetPropertyValue(string property, object value)
		{
			bool find = true;			

			switch(property)
			{
				case "EndTime":
					EndTime = (DateTime)value;
					break;
				case "WarningEvent":
					WarningEvent = (SpvWarningEvent)value;
					break;
				case "WarningIsOpen":
					// Setting WarningIsOpen here makes the same State and EndTime changes as the
					// property setter.
					WarningIsOpen = (bool)value;
					break;
				default:
					find = false;
					break;
			}

			if(!find)
				find = base.SetPropertyValue (property, value);

			return find;
		}
	}
}
