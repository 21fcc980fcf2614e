/*
 * Marks a unit event as a database deletion, stored in the DBDeletedEvents table. It adds no
 * fields, so both serialization paths only pass through to the base class and then run the
 * after-construction hook with this type.
 */
using System;
using System.Runtime.Serialization;

using CymeNix.Framework;
using CymeNix.Framework.Objects;
using CymeNix.Framework.Security;


namespace CymeNix.Supervisor.Events
{
	/// <summary>
	/// Database delete event
	/// </summary>
	[Serializable]
	[FxClass(TableName="DBDeletedEvents")]
	public class SpvDBDeletedEvent : SpvUnitEvent
	{
		public SpvDBDeletedEvent() : base()
		{}

		// GetObjectData method for serialization
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info,context);
		}

		// Serialization constructor
		public SpvDBDeletedEvent(SerializationInfo info,StreamingContext context) : base(info,context)
		{
			base.AfterSerializeConstructor(info,typeof(SpvDBDeletedEvent));
		}
	}
}
