/*
 * Persists a session event that adds a logout time to the data SpvUnitEvent already carries, and
 * FxClassAttribute maps it to the SessionEvents table. The value can be read directly or by name
 * through GetPropertyValue and SetPropertyValue. Those two methods handle only LogoutDateTime and
 * pass every other name up to the base class. Binary serialization writes the base data first and
 * then the logout time, and the serialization constructor reads them back in that order.
 */
namespace CymeNix.Supervisor.Events
{
    using System;
    using System.Security.Permissions;
    using System.Runtime.Serialization;
    using CymeNix.Framework;

    [FxClassAttribute(TableName = "SessionEvents")]
    [Serializable]
    public class SpvLoginEvent : SpvUnitEvent
    {
        /// <summary>
        /// Starts at zero ticks, which is DateTime.MinValue, so an instance that was never given a
        /// logout time holds that value.
        /// </summary>
        private DateTime logoutDateTime = new DateTime(0);


        [FxPropertyAttribute(MaxPerRow = 3)]
        public DateTime LogoutDateTime
        {
            get
            {
                return this.logoutDateTime;
            }
            set
            {
                // Assigning the value already held does nothing; SetDirty is called and
                // LogoutDateTimeChanged is raised only on a real change.
                if (this.logoutDateTime != value)
                {
                    this.logoutDateTime = value;
                    SetDirty();
                    if (this.LogoutDateTimeChanged != null)
                    {
                        this.LogoutDateTimeChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public event EventHandler LogoutDateTimeChanged;

        public override object GetPropertyValue(string property, ref bool find)
        {
            // find is set to true up front and cleared only in the default branch, so a caller can
            // tell a handled property whose value is null from an unknown name.
            find = true;
            object retValue = null;
            switch (property)
            {
                case "LogoutDateTime": retValue = this.LogoutDateTime;
                    break;
                default: find = false;
                    break;
            }

            # region Important code
            //This block code is for propagate the call to base class, because derived class doesn't resolve the current property.
            if (!find)
            {
                retValue = base.GetPropertyValue(property, ref find);
            }
            # endregion

            return retValue;
        }

        public override bool SetPropertyValue(string property, object value)
        {
            bool find = true;
            switch (property)
            {
                // Unboxes without a check: a value that is not a DateTime throws
                // InvalidCastException, and null throws NullReferenceException.
                case "LogoutDateTime": this.LogoutDateTime = (DateTime) value;
                    break;

                default: find = false;
                    break;
            }

            //This block code is for propagate the call to base class, because derived class doesn't resolve the current property.
            if (!find)
            {
                find = base.SetPropertyValue(property, value);
            }

            return find;
        }

        #region ISerializable Members
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            
            info.AddValue("LogoutDateTime", this.LogoutDateTime, typeof(DateTime));
        }

        public SpvLoginEvent(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            if (info != null)
            {
                // Goes through the property setter, so SetDirty runs when the stored time differs
                // from zero ticks; no handler can be attached yet while the constructor runs.
                this.LogoutDateTime = (DateTime)info.GetValue("LogoutDateTime", typeof(DateTime));
            }

            // Runs last, after LogoutDateTime has been read back, and is passed this exact type.
            AfterSerializeConstructor(info, typeof(SpvLoginEvent));

        }


        #endregion

        public SpvLoginEvent()
        {
        }
    }
}
