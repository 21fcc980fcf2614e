using System;
using System.Runtime.Serialization;
using CymeNix.Framework;
using CymeNix.Supervisor.Monitors;

namespace CymeNix.Supervisor.Events
{
    [Serializable]
    [FxClass(TableName="MonitorEvents")]
    public class SpvMonitorEvent : SpvUnitEvent
    {
        private FxReference monitor;

        public SpvMonitorEvent() { }

        #region Serialization / Deserialización

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The key "Monitor" must match the one read in the deserializing constructor, or the
            // reference is lost on a round trip.
            info.AddValue("Monitor", this.Monitor, typeof(FxReference));
        }

        public SpvMonitorEvent(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // With no info, Monitor stays null.
            if (info != null)
            {
                this.Monitor = info.GetValue("Monitor", typeof(FxReference)) as FxReference;
            }

            // Called last, after Monitor has been restored from info.
            this.AfterSerializeConstructor(info, typeof(SpvMonitorEvent));
        }

        #endregion

        [FxProperty(ReferencedClass = typeof(SpvMonitor))]
        public FxReference Monitor
        {
            get
            {
                return monitor;
            }
            set
            {
                monitor = value;
            }
        }

        /// <summary> 
        /// Devuelve el valor de una propiedad. Si no existe buscará en el objeto padre. 
        /// </summary> 
        /// <param name="property">Nombre de la propiedad</param> 
        /// <param name="find">Devuelve verdadero si ha encontrado el valor o falso si no lo ha encontrado
        /// y devolverá nulo</param> 
        /// <returns>El valor de la propiedad buscada</returns> 
        public override object GetPropertyValue(string property, ref bool find)
        {
            find = true;

            object o = null;

            // Only "Monitor" is handled here; any other name is delegated to the base class, which
            // then sets find.
            switch (property)
            {
                case "Monitor":
                    o = this.Monitor;
                    break;

                default:
                    find = false;
                    break;
            }

            if (!find)
                o = base.GetPropertyValue(property, ref find);
            return o;
        }

        /// <summary> 
        /// Establece el valor de una propiedad. Si no existe lo buscará en el objeto padre. 
        /// </summary> 
        /// <param name="property">Nombre de la propiedad</param> 
        /// <param name="value">Valor</param> 
        public override bool SetPropertyValue(string property, object value)
        {
            bool find = true;

            switch (property)
            {
                case "Monitor":
                    // A null value is accepted; a value of any other type throws
                    // InvalidCastException.
                    this.Monitor = (FxReference)value;
                    break;

                default:
                    find = false;
                    break;
            }

            // Returns false only when neither this class nor the base recognises the name.
            if (!find)
                find = base.SetPropertyValue(property, value);

            return find;
        }
    }
}
