/*
 * Stores a global presentation as a database object in the GlobalPresentations table and links it
 * to monitors through SpvGlobalPresentationMonitor rows. Property access by name goes through
 * switches on the property name, and any name not handled here is passed to the base class.
 * GetSelectedMonitors and GetPresentationMonitor both query the link rows whose GlobalPresentation
 * is this object.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using CymeNix.Framework;

namespace CymeNix.Supervisor.Monitors
{	
	#region SpvGlobalPresentation

	[FxClass(TableName = "GlobalPresentations")]
	[Serializable]
	public class SpvGlobalPresentation : FxDBObject
	{
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
						
		}

		#region Component Designer generated code
		public SpvGlobalPresentation(SerializationInfo info, StreamingContext context) : base(info, context) 
		{
			if(info != null)
			{
				// A deserialized instance is marked not loaded, and its Monitors collection is set
				// up by name before AfterSerializeConstructor runs.
				this.State = FxObjectState.NotLoaded;
				InitCollectionFromObject(
					typeof(SpvGlobalPresentation),
					"Monitors"
					);
			}
			AfterSerializeConstructor(info, typeof(SpvGlobalPresentation));
		}
		public SpvGlobalPresentation() 
		{
			
			this.State = FxObjectState.NotLoaded;
		}
		#endregion
		
		private FxCollection monitors;

		/// <summary>
		/// The links are rows whose GlobalPresentation property points back to this object, and
		/// selection is shown on their Monitor property.
		/// </summary>
		[FxProperty(AutoSelect = false, 
			 	   ReferencedClass = typeof(SpvGlobalPresentationMonitor),
				   ShowSelection = true, ReferencedProperty = "GlobalPresentation" , SelectionProperty = "Monitor",
				   Height = 340,
				   Width = 200
				  )]
		public FxCollection Monitors
		{
			get
			{
				return monitors;
			}
			set
			{
				monitors = value;
			}
		}


		

		
	
		#region Methods
		public IList GetSelectedMonitors()
		{
			// The inner filter takes the Monitor value of each link of this presentation, and the
			// outer collection keeps the SpvMonitor rows whose Id matches one of those values.
			FxValueFilter valueFilter = new FxValueFilter(typeof(SpvGlobalPresentationMonitor),"Monitor");
			valueFilter.AddCondition("GlobalPresentation", FxOperator.Equals, this);

			FxCollection monitors = new FxCollection(typeof(SpvMonitor));
			monitors.AddCondition("Id", FxOperator.Equals, valueFilter);
						
			return monitors.GetExcerpts(typeof(SpvMonitor));
		}

		public SpvGlobalPresentationMonitor GetPresentationMonitor(SpvMonitor monitor)
		{
			// Stays null when monitor is null or when no link matches.
			SpvGlobalPresentationMonitor pMonitor = null;
			
			if(monitor != null)
			{
			
				FxCollection monitors = new FxCollection(typeof(SpvGlobalPresentationMonitor));
				monitors.AddCondition("GlobalPresentation", FxOperator.Equals, this);
				monitors.GetObjects();
				
				if(monitors.Objects != null)
				{
					foreach(SpvGlobalPresentationMonitor m in monitors.Objects)
					{
						// Loads each link's monitor in turn, and the first one that equals the
						// argument is returned.
						SpvMonitor mm = (SpvMonitor)m.Monitor.GetObject();
						if(mm.Equals(monitor))
						{
							pMonitor = m;
							break;
						}
					}
				}
			}
			return pMonitor;

		}
		#endregion

		#region Override methods

		public override object GetPropertyValue(string property, ref bool find)
		{
			// Only the default branch clears find, so an unhandled name is passed to the base
			// class, which sets find itself.
			find = true;
			object value = null;
			switch(property)
			{
				
				case "Monitors":
				{
					value = this.Monitors;
					break;
				}
				default:
				{
					find = false;
					break;
				}
			}

			// not found
			if(!find)
			{
				value = base.GetPropertyValue(property, ref find);
			}

			return value;
		}

		public override bool  SetPropertyValue(string property, object value)
		{
			bool find = true;
			switch(property)
			{
				case "Monitors":
				{
					// A non-null value that is not an FxCollection makes this cast throw.
					this.Monitors = (FxCollection)value;
					break;
				}
				default:
				{
					find = false;
					break;
				}
			}

			// not found
			if(!find)
			{
				find = base.SetPropertyValue(property, value);
			}

			return find;
		}

		#endregion
	}
	#endregion
}
