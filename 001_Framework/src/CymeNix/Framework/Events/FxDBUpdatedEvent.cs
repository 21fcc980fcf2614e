/*
 * Records a change to a database record: the object type involved, the kind of operation, and a
 * string reference to the affected object. GetObjectData adds these three values to the
 * SerializationInfo after the base class has added its own, and the deserialization constructor
 * reads them back under the same keys. Setting Operation also sets the event's Name to a localized
 * text picked by the operation.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace CymeNix.Framework.Events
{
	/// <summary>
	/// Descrizione di riepilogo per FxDBUpdatedEvent.
	/// </summary>
	[Serializable()]
	[FxClass(TableName="DBUpdatedEvents", CanFilter=true, MatrixView=View.Details)]
	[FxAccessPermissions(FxAccessLevel.ReadAccess, new Type[]{typeof(FxProgrammerPermission)})]
	[FxAccessPermissions(FxAccessLevel.AddNewAccess, new Type[]{})]
	public class FxDBUpdatedEvent : FxEvent
	{
		public FxDBUpdatedEvent()
		{
		}
        		
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info,context);
			// The keys used here must match the ones read in the deserialization constructor, or
			// restoring the event will fail.
			info.AddValue("ObjectType", this.ObjectType, typeof(FxReference));
			info.AddValue("Operation", this.Operation, typeof(FxDBOperation));
			info.AddValue("ObjectReference", this.ObjectReference, typeof(string));
		}
		
		// Il costruttore speciale è necessario per la deserializzazione
		public FxDBUpdatedEvent(SerializationInfo info, StreamingContext context): base(info, context)
		{
			// A null info skips restoring the three fields, but AfterSerializeConstructor is still
			// called.
			if(info != null)
			{
				this.objectType = info.GetValue("ObjectType", typeof(FxReference)) as FxReference;
				// The stored value is unboxed to the enum. If the "Operation" key is absent,
				// GetValue throws a SerializationException.
				this.operation = (FxDBOperation) info.GetValue("Operation", typeof(FxDBOperation));
				// Restoring writes the fields directly, so the Operation setter does not run and
				// Name keeps whatever the base constructor restored.
				this.objectReference = info.GetValue("ObjectReference", typeof(string)) as string;
			}
			this.AfterSerializeConstructor(info, typeof(FxDBUpdatedEvent));
		}        
        
		/// <summary>
		/// ObjectType
		/// </summary>
		private FxReference	objectType;
		[FxProperty(MaxPerRow = 2, Length = 30, ReferencedClass = typeof(CymeNix.Framework.Security.FxSecurityObject))]
		public FxReference ObjectType
		{
			get
			{
				return this.objectType;
			}
			set
			{
				this.objectType =value;
			}
		}
        
		/// <summary>
		/// Operation
		/// </summary>
		private FxDBOperation operation;
		[FxProperty(MaxPerRow = 2, Length = 30, Reference=true)]
		public FxDBOperation Operation
		{
			get
			{
				return this.operation;
			}
			set
			{
				this.operation = value;
				// Only the three listed operations set Name. Any other enum value leaves the
				// previous Name in place.
				switch(this.operation)
				{
					case FxDBOperation.RecordDeleted:
						Name = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralDBUpdatedEventDeleted");
						break;
					case FxDBOperation.RecordInserted:
						Name = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralDBUpdatedEventAdded");
						break;
					case FxDBOperation.RecordUpdated:
						Name = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralDBUpdatedEventUpdated");
						break;
				}
			}
		}
        
        
		/// <summary>
		/// ObjectReference
		/// </summary>
		private string objectReference;
		[FxProperty(MaxPerRow = 2, Length = 30)]
		public string ObjectReference
		{
			get
			{
				return this.objectReference;
			}
			set
			{
				this.objectReference =value;
			}
		}
	}
}
