/*
 * Holds a stored trace entry, a timestamp and text, linked to a patrol and to an owning patrol
 * event and kept in the PatrolTraces table. Each setter compares the new value with the current
 * one and calls SetDirty only on a change, so assigning an unchanged value does not mark the
 * object modified. GetObjectData writes four values under fixed keys, and the serialization
 * constructor reads them back under the same keys before calling AfterSerializeConstructor.
 * GetPropertyValue and SetPropertyValue map property names to these accessors and hand any other
 * name to the base class.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.Security;
using CymeNix.Supervisor.Patrol;
using CymeNix.Supervisor.Events;

namespace CymeNix.Supervisor.UI
{
	[Serializable]
	[FxClass(TableName="PatrolTraces", MatrixCommands=FxMatrixCommands.None, MatrixView=View.Details, Viewers=FxClassViewers.Form|FxClassViewers.Panel|FxClassViewers.Matrix)]
	public class SpvPatrolTraceLog : FxDBObject
	{
		private FxReference patrol			= null;
		private FxReference ownerPatrolEvent		= null;
		private System.DateTime traceDate;
		private string traceString;

		#region Serializable Stuff
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Inherited state is written first; the four key names below must match those read
			// back in the serialization constructor.
			base.GetObjectData (info,context);
			
			info.AddValue("Patrol", this.Patrol ,typeof(FxReference));
			info.AddValue("OwnerPatrolEvent", OwnerPatrolEvent ,typeof(FxReference));

			info.AddValue("TraceDate", this.TraceDate, typeof(System.DateTime));
			info.AddValue("TraceString", this.TraceString, typeof(string));
		}

		public SpvPatrolTraceLog(SerializationInfo info,StreamingContext context):base(info,context)
		{
			// When info is null no fields are restored, but AfterSerializeConstructor still runs.
			if (info != null)
			{
				this.Patrol = info.GetValue("Patrol", typeof(FxReference)) as FxReference ;
				OwnerPatrolEvent = info.GetValue("OwnerPatrolEvent", typeof(FxReference)) as FxReference ;

				// The direct cast needs a stored DateTime; unlike the reference reads above there
				// is no as-cast that falls back to null.
				this.TraceDate		= (System.DateTime)info.GetValue("TraceDate", typeof(System.DateTime));
				this.TraceString	= info.GetValue("TraceString", typeof(string)) as string;
			}
			AfterSerializeConstructor(info,typeof(SpvPatrolTraceLog));
		}

		#endregion

		public SpvPatrolTraceLog()
		{
		}
	
		
		[FxProperty(ReferencedClass = typeof(SpvPatrol),
		 NoUI = true)]
		public FxReference Patrol
		{
			get
			{
				return patrol;
			}
			set
			{
				// Assigning the current value is a no-op, so SetDirty is skipped.
				if(patrol != value)
				{
					patrol = value;

					SetDirty();
				}
			}
		}

		
		[FxProperty(ReferencedClass = typeof(SpvPatrolEvent),
		 NoUI = true)]
		public FxReference OwnerPatrolEvent
		{
			get
			{
				return ownerPatrolEvent;
			}
			set
			{
				if(ownerPatrolEvent != value)
				{
					ownerPatrolEvent = value;

					SetDirty();
				}
			}
		}


		[FxProperty(Sort=true)]
		public System.DateTime TraceDate
		{
			get
			{
				return traceDate;
			}
			set
			{
				if(traceDate != value)
				{
					traceDate = value;
					SetDirty();
					// The event fires after the field and dirty flag are updated, so handlers read
					// the new date.
					if(TraceDateChanged != null)
						TraceDateChanged(this, EventArgs.Empty);

				}
			}
		}
		public event EventHandler	TraceDateChanged;

		public string TraceString
		{
			get
			{
				return traceString;
			}
			set
			{
				if (traceString != value)
				{
					// SetDirty runs here before the field is assigned, the reverse of TraceDate,
					// but TraceStringChanged still fires only after the assignment.
					SetDirty();
					traceString = value;
					if (TraceStringChanged != null)
						TraceStringChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler TraceStringChanged;


		#region UI-GRID-BEGIN-REGION
		/// <summary>
		/// Sites None keeps the inherited Description out of UI sites; the accessors only forward
		/// to base.
		/// </summary>
		[FxProperty(Sites = FxPropertySites.None)]
		public override string Description
		{
			get
			{
				return base.Description;
			}
			set
			{
				base.Description = value;
			}
		}


		[FxProperty(Sites = FxPropertySites.None)]
		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{

				base.Name = value;
			}
		}
		#endregion
		#region UI GET/SETPROPERTYVALUE-BEGIN-REGION

		public override object GetPropertyValue(string property, ref bool find)
		{
			// find is cleared only in the default branch, so a known name reports found even when
			// its value is null, for example a TraceString that was never set.
			find = true;
			object value = null;

			switch (property)
			{
				case "Description":
					value = Description;
					break;
				case "Name":
					value = Name;
					break;
					//SPVPATROLTRACELOG
				case "Patrol":
					value = this.Patrol;
					break;
				case "OwnerPatrolEvent":
					value = OwnerPatrolEvent;
					break;
				case "TraceDate":
					value = TraceDate;
					break;
				case "TraceString":
					value = TraceString;
					break;
				default:
					find = false;
					break;
			} // switch Property name
			if (!find)
			{
				// For names not handled above, the base class decides find and the returned value.
				value = base.GetPropertyValue(property, ref find);
			}
			return value;
		}

		public override bool SetPropertyValue(string property, object value)
		{
			bool find = true;

			switch (property)
			{
				case "Description":
					Description = (string)value;
					break;
				case "Name":
					Name = (string)value;
					break;
					//SPVPATROLTRACELOG
				case "Patrol":
					this.Patrol = (FxReference)value;
					break;
				case "OwnerPatrolEvent":
					OwnerPatrolEvent = (FxReference)value;
					break;
				case "TraceDate":
					// Unboxing throws if value is null or is not a DateTime; the other casts throw
					// on a wrong type.
					TraceDate = (DateTime)value;
					break;
				case "TraceString":
					TraceString = (string)value;
					break;
				default:
					find = false;
					break;
			} // switch Property name
			if (!find)
			{
				// The result tells the caller whether this class or any base class recognised the
				// name.
				find = base.SetPropertyValue(property, value);
			}
			return find;
		}
		#endregion

	}
}
