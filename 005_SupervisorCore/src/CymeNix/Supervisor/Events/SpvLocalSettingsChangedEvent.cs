/*
 * Represents a unit event for a change of local settings, stored in the LocalSettingsChangedEvents
 * table. Its description comes from the localized class description filled with the user name, and
 * it serializes only what its base event holds.
 */
using System;
using System.ComponentModel;
using CymeNix.Framework;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Objects;
using System.Runtime.Serialization;

namespace CymeNix.Supervisor.Events
{
    [FxClass(TableName = "LocalSettingsChangedEvents"), Serializable()]
    public class SpvLocalSettingsChangedEvent : SpvUnitEvent
    {
        public SpvLocalSettingsChangedEvent()
        {
            // UserName is read while this constructor runs, so the description uses whatever value
            // the base constructor left.
            this.Description = FxFramework.Framework.Translator.GetLocalizedString(this.ClassInfo.FxClassAttribute.ClassDescription, new object[] { this.UserName });
        }

        /// <summary>
        /// The class declares no fields of its own, so only the base data is written.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public SpvLocalSettingsChangedEvent(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This runs after the base constructor has read info, and passes this concrete type.
            base.AfterSerializeConstructor(info, typeof(SpvLocalSettingsChangedEvent));
        }

    }
}
