/*
 * Stores a binary input's polarity and physical value as two integers on top of the inherited
 * binary-input state. It saves and restores them by name during runtime serialization. It also
 * exposes them through a string-keyed property lookup that hands unmatched names to the base
 * class. Both setters mark the object dirty only when the value actually changes.
 */
using System;

using System.Runtime.Serialization;
using CymeNix.Framework;

using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.VS {
    [Serializable()]
    [FxClassAttribute(TableName="VSInputs")]
    public class VSInput :SpvBinaryInput {

        #region Eventos publicos

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            // Guardar las propiedades propias del objeto    
            base.GetObjectData(info, context);
            // Both values are written under their property names as Int32; the deserializing
            // constructor reads them back with the same keys and type, so renaming a key on one
            // side breaks loading of saved objects.
            info.AddValue("Polarity", this.Polarity, typeof(System.Int32));
			info.AddValue("PhysicalValue", this.PhysicalValue, typeof(System.Int32));
        }
                
        public VSInput(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            // Cargar las propiedades serializables
            // El resto de propiedaes se inicializan a valores por defecto
            if (info != null) {
                // Reads only when info is non-null; otherwise the fields keep their default of 0.
                // AfterSerializeConstructor runs afterwards in both cases, so it sees the restored
                // values.
                this.Polarity = (System.Int32)info.GetValue("Polarity", typeof(System.Int32));
				this.PhysicalValue = (System.Int32)info.GetValue("PhysicalValue", typeof(System.Int32));
            }
            base.AfterSerializeConstructor(info, typeof(VSInput));
        }

        #endregion

        private System.Int32 polarity;
		private System.Int32 physicalValue;
       

        #region FxSerializable methods

        /// <summary>
        /// Constructor por defecto
        /// </summary>
        public VSInput() {
        }

        [FxProperty(NoUI=true)]
        public new int  Polarity {
            set {
                // The equality check means assigning the current value again leaves the dirty flag
                // untouched.
                if (this.polarity != value) {
                    this.polarity = value;
                    base.SetDirty();
                }
            }
            get{
                return this.polarity;
            }
        }

        [FxProperty(NoUI=true)]
        public new int  PhysicalValue {
            set {
                if (this.physicalValue != value) {
                    this.physicalValue = value;
                    base.SetDirty();
                }
            }
            get{
                return this.physicalValue;
            }
        }
        #endregion

        #region ISpvDynamicProperties
        /// <summary>
        /// Obtiene la propiedad a partir de su nombre
        /// </summary>
        /// <param name="property">Nombre de la propiedad</param>
        /// <param name="find">Asigna true si se ha encontrado la propiedad</param>
        public override object  GetPropertyValue(string property, ref bool find) {
            find = true;
            object v = null;
            // Matching is by exact, case-sensitive name: "Polarity" is handled here, but
            // "polarity" falls through to the base lookup.
            switch (property)
            {                                          
                case "PhysicalValue":
                    v = this.PhysicalValue;
                    break;
                case "Polarity":
                    v = this.Polarity;
                    break;
                default:
                    find = false;
                    break;
            }
            // find is false only for names this class does not handle, so the base class decides
            // both the value and the final find flag for every other property.
            if (!find)
            {
                v = base.GetPropertyValue(property, ref find);
            }
            return v;
        }

        /// <summary>
        /// Asigna una propiedad a partir de su nombre
        /// </summary>
        /// <param name="property">Nombre de la propiedad</param>
        /// <param name="value">Valor de la propiedad</param>
        public override bool  SetPropertyValue(string property, object value)
        {
            bool find =  true;
            switch (property)
            {  
                case "PhysicalValue":
                    // (int)value unboxes, so value must be a boxed int. A boxed long or a string
                    // throws InvalidCastException instead of being converted.
                    this.PhysicalValue = (int)value;
                    break;
                case "Polarity":
                    this.Polarity = (int)value;
                    break;
                default:
                    find = false;
                    break;
            }

            // Returns true for the two names handled here; for any other name it returns whatever
            // the base class reports.
            if (!find) {
                find = base.SetPropertyValue(property, value);
            }
            return find;
        }
        #endregion
    }
}
