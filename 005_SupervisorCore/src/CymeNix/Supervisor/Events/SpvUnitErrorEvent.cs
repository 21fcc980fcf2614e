/*
 * Represents an error raised on a unit, stored in the UnitErrorEvents table with an error kind, an
 * end time and an open or closed state kept in the inherited State. Setting ErrorIsOpen to false
 * closes the event and stamps EndTime. Every Save rewrites Description through RefreshDescription
 * from the error label, optional extra text and the close time. The static helpers query stored
 * events for a unit and error kind whose State is not Close: one closes each match by saving an
 * edited clone, the other only reports whether any match exists.
 */
using System;
using CymeNix.Framework;
using CymeNix.Framework.Reflection;

namespace CymeNix.Supervisor.Events
{
	/// <summary>
	/// Unit error event
	/// </summary>
	[FxClass(TableName = "UnitErrorEvents")]
	[Serializable]
	public class SpvUnitErrorEvent : SpvUnitEvent
	{
		/// <summary>
		/// Serialize Object
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData (info, context);		

			// The enum and end time go under fixed keys that the serialization constructor reads
			// back; moreDescription is not serialized.
			info.AddValue("ErrorEvent", ErrorEvent, typeof(SpvErrorEvent));	   			
			info.AddValue("EndTime", EndTime, typeof(DateTime));	   			
		}

		/// <summary>
		/// Extra text set through the write-only MoreDescription; it is used only when building the
		/// description of an open event whose Description is still empty.
		/// </summary>
		private string moreDescription = "";

		#region Constructor
		/// <summary>
		/// Reconstructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public SpvUnitErrorEvent(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
			if ( info != null )
			{
				ErrorEvent =	(SpvErrorEvent)info.GetValue("ErrorEvent", typeof(SpvErrorEvent));
				EndTime =		(DateTime)info.GetValue("EndTime", typeof(DateTime));
			}
			
			base.AfterSerializeConstructor(info, typeof(SpvUnitErrorEvent));
		}
		
		/// <summary>
		/// Default Constructor
		/// </summary>
		public SpvUnitErrorEvent()
		{}
		#endregion

		#region Propterties
		private SpvErrorEvent errorEvent;

		public SpvErrorEvent ErrorEvent
		{
			get
			{
				return errorEvent;
			}

			set
			{
				if ( errorEvent != value )
				{
					errorEvent = value;

					SetDirty();

					if ( ErrorEventChanged != null )
						ErrorEventChanged ( this, EventArgs.Empty );
				}
			}
		}

		public event EventHandler ErrorEventChanged;

		private DateTime endTime;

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

					SetDirty();

					if ( EndTimeChanged != null )
						EndTimeChanged ( this, EventArgs.Empty );
				}
			}
		}

		public event EventHandler EndTimeChanged;

		/// <summary>
		/// Error Event is open
		/// </summary>
		[FxProperty ( NoDB=true )]
		public bool ErrorIsOpen
		{
			get
			{
				// Any State other than Close counts as open, including states other than Open.
				return State != (int)SpvEventState.Close;
			}

			set
			{
				// Reopening does not reset EndTime; only closing sets it, to the local current
				// time.
				this.State = value ? (int)SpvEventState.Open : (int)SpvEventState.Close;

				if ( !value )
				{
					// set time
					EndTime = DateTime.Now;
				}
			}
		}
		#endregion

		/// <summary>
		/// Description is refreshed before the base save so the saved text matches the current open
		/// or closed state.
		/// </summary>
		public override void Save(bool checkVersion)
		{
			// descripcion del close
			RefreshDescription();

			// regular save
			base.Save (checkVersion);
		}

		[FxProperty (
			 NoDB=true,
			 NoUI = true)]
		public string MoreDescription
		{
			set
			{
				moreDescription =	value;
			}
		}

		private void RefreshDescription()
		{
			string desc = "";

			// Open with an empty Description: the localized label of the error enum, plus a space
			// and the localized extra text when there is any. Open with an existing Description:
			// the text is kept as is.
			if ( ErrorIsOpen)
			{
				if ( String.IsNullOrEmpty ( Description ) )
				{
					// description va con translate
					desc = FxFramework.Framework.Translator.GetLocalizedString ( FxEnumInfo._GetValueLabel ( errorEvent) );
					
					if ( !String.IsNullOrEmpty ( moreDescription ) )
					{
						// descripcion extendida
						desc += " " + FxFramework.Framework.Translator.GetLocalizedString ( moreDescription );
					}
				}
				else
				{
					desc = Description;
				}
			}

			if ( ! ErrorIsOpen )
			{
				// Closed: a space and the localized close text, formatted with EndTime, are
				// appended to the current Description.
				desc = Description + " " + FxFramework.Framework.Translator.GetLocalizedString ( "!strDescriptionCloseErrorEvent", EndTime );
			}

			this.Description = desc;
		}

		/// <summary>
		/// Close an unit error event
		/// </summary>
		/// <param name="unit">affected unit</param>
		/// <param name="error">Error to close</param>
		public static void CloseErrorEvent ( FxReference unit, SpvErrorEvent error )
		{
			FxCollection col = new FxCollection ( typeof(SpvUnitErrorEvent ) );
			
			// filters
			col.AddCondition ( "ErrorEvent", FxOperator.Equal, error );
			col.AddCondition ( "Unit", FxOperator.Equal, unit );
			// Distinct matches every stored state except Close, the same rule as the ErrorIsOpen
			// getter.
			col.AddCondition ( "State", FxOperator.Distinct, (int)SpvEventState.Close);
			
			col.GetObjects();

			if ( col.HaveObjects() )
			{
				foreach ( SpvUnitErrorEvent item in col.Objects )
				{
					// Each match is changed through an edit clone; closing it sets EndTime to now,
					// and its Save appends the close text to the description.
					SpvUnitErrorEvent closeEvent = (SpvUnitErrorEvent)item.GetEditClone();
					closeEvent.ErrorIsOpen = false;
					closeEvent.Name = FxFramework.Framework.Translator.GetLocalizedString ( "!strClassSpvUnitErrorEventEndObjectName" );
					closeEvent.Save();
				}
			}
		}

		/// <summary>
		/// return true is the event is open
		/// </summary>
		/// <param name="unit"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		public static bool ISErrorEventOpen ( FxReference unit, SpvErrorEvent error )
		{
			FxCollection col = new FxCollection ( typeof(SpvUnitErrorEvent ) );
			
			// filters
			col.AddCondition ( "ErrorEvent", FxOperator.Equal, error );
			col.AddCondition ( "Unit", FxOperator.Equal, unit );
			col.AddCondition ( "State", FxOperator.Distinct, (int)SpvEventState.Close);
			
			col.GetDBObjects();

			// True when at least one stored event for this unit and error kind is not closed.
			return col.HaveObjects();
		}

		#region FxObject overrides
		public override object GetPropertyValue(string property, ref bool find)
		{
			find = true;
			object rv = null;

			switch ( property )
			{
				// ErrorIsOpen is reachable by name even though it is NoDB; setting it here has the
				// same close side effects as the property.
				case "EndTime":				rv = EndTime;		break;
				case "ErrorEvent":			rv = ErrorEvent;		break;
				case "ErrorIsOpen":			rv = ErrorIsOpen;		break;
				default:
					find = false;
					break;
			}

			if (! find )
			{
				rv = base.GetPropertyValue(property, ref find);
			}

			return rv;
		}

		public override bool SetPropertyValue(string property, object value)
		{
			bool find = true;
			
			switch ( property )
			{
				// Direct casts: a value of the wrong type throws InvalidCastException, and a null
				// throws NullReferenceException on unboxing.
				case "EndTime":			EndTime =			(DateTime)value; break;
				case "ErrorEvent":		ErrorEvent =		(SpvErrorEvent) value; break;
				case "ErrorIsOpen":		ErrorIsOpen =		(bool) value; break;
				default:	find = false; break;
			}
			
			if (! find )
			{
				find = base.SetPropertyValue (property, value);
			}

			return find;
		}

		#endregion
	}
}
