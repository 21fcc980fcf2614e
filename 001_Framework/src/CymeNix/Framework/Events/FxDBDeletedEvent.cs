/*
 * An event record with no fields of its own, stored in the DBDeletedEvents table. Serialization
 * writes and reads only what the FxEvent base handles, and the deserializing constructor ends by
 * calling AfterSerializeConstructor with this class's type.
 */
using System;
using CymeNix.Framework;
using CymeNix.Framework.Database;
using CymeNix.Framework.Events;
using System.Runtime.Serialization;

namespace CymeNix.Framework.Events
{
    [Serializable]
    [FxClass(TableName = "DBDeletedEvents")]
    public class FxDBDeletedEvent : FxEvent
    {
        #region Serialization

        public FxDBDeletedEvent()
        {
        }
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
        public FxDBDeletedEvent(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
            AfterSerializeConstructor(info, typeof(FxDBDeletedEvent));
        }
        #endregion Serialization
    }
}
