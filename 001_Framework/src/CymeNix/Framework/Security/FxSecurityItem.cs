/*
 * Abstract base for security objects stored in the SecurityItems table. It adds no state; its
 * serialization members forward to FxDBObject and finish through AfterSerializeConstructor for
 * this type.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;

namespace CymeNix.Framework.Security
{
	/// <summary>
	/// Fx security object Base.
	/// </summary>
	[Serializable]
	[FxClassAttribute(TableName = "SecurityItems",MatrixView=View.Details, Abstract = true)]
	public class FxSecurityItem : FxDBObject
	{

		// Constructor
		public FxSecurityItem()
		{}

		// Deserialize object code
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		public FxSecurityItem(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			AfterSerializeConstructor(info,typeof(FxSecurityItem));
		}
	}
}
