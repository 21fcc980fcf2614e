using System;
using System.Runtime.Serialization;
using CymeNix.Framework;
using System.Collections;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.Monitors
{
    /// <summary>
    /// Monitor de vídeo
    /// </summary>
    [Serializable]
    [FxClass(TableName = "Monitors", CanFilter = true, EscToCancel = true)]
    public class SpvMonitor : FxDBObject
    {
        // Dirección IP del monitor
        private string ipAddressString;

        // Número de orden del monitor
        private int orderNumber;

        private bool showAlarmVideo;
        /// <summary>
        /// Propiedad que dice si hay que mostrar en el monitor el video de la
        /// alarm o no
        /// </summary>
        public bool ShowAlarmVideo
        {
            get { return showAlarmVideo; }
            set
            {
                // Setting the same value does nothing and raises no event. On a real change the
                // object is marked dirty, State mirrors the flag as Alert (1) or Normal (0), and
                // then handlers run.
                if (showAlarmVideo != value)
                {
                    showAlarmVideo = value;
                    this.SetDirty();
                    this.State = showAlarmVideo ? SpvCameraInputState.Alert : SpvCameraInputState.Normal;
                    // Handlers run synchronously after State has been updated, so they see the new
                    // State.
                    if (vh != null)
                    {
                        vh(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Evento se lanza cuando la propiedad ShowAlarmVideo ha cambiado
        /// de valor
        /// </summary>
        public event EventHandler ShowAlarmVideoChanged
        {
            // Synchronized locks the instance during add and remove, so concurrent subscriptions
            // don't overwrite each other's handler list.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                vh += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                vh -= value;
            }
        }
        private EventHandler vh;

        /// <summary>
        /// Crea un monitor
        /// </summary>
        public SpvMonitor()
        { }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // These key names must match the ones read in the serialization constructor.
            info.AddValue("IPAddressString", this.IPAddressString, typeof(string));
            info.AddValue("OrderNumber", this.OrderNumber, typeof(int));
            info.AddValue("ShowAlarmVideo", this.ShowAlarmVideo, typeof(bool));
        }

        public SpvMonitor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info != null)
            {
                this.IPAddressString = info.GetValue("IPAddressString", typeof(string)) as string;
                // GetValue throws if a key is absent, and the unboxing casts throw if the stored
                // type differs.
                this.OrderNumber = (int)info.GetValue("OrderNumber", typeof(int));
                // Restoring a true value through the setter also sets State to Alert and marks the
                // object dirty. No handlers can be attached yet.
                this.ShowAlarmVideo = (bool)info.GetValue("ShowAlarmVideo", typeof(bool));

                // QuadsLayouts is not written by GetObjectData, so it is initialised here instead.
                this.InitCollectionFromObject(typeof(SpvMonitor), "QuadsLayouts");
            }

            // Runs whether or not info is null.
            this.AfterSerializeConstructor(info, typeof(SpvMonitor));
        }

        /// <summary>
        /// Propiedad de la lista de distribución de las cámaras en el monitor
        /// </summary>
        FxCollection quadsLayouts;
        [FxProperty(Section = "", NoUI = true, ReferencedClass = typeof(SpvMonitorQuadsLayout), ReferencedProperty = "Monitor")]
        public FxCollection QuadsLayouts
        {
            get
            {
                return quadsLayouts;
            }
            set
            {
                quadsLayouts = value;
            }
        }

        /// <summary>
        /// Dirección IP del monitor
        /// </summary>
        [FxProperty(EditInViewers = true)]
        public string IPAddressString
        {
            get
            {
                return ipAddressString;
            }
            set
            {
                if (ipAddressString != value)
                {
                    ipAddressString = value;
                    this.SetDirty();
                }
            }
        }

        /// <summary>
        /// Número de orden del monitor. Permite identificar distintos monitores cuando existe
        /// mas de uno apuntando a la misma IP con distintas resoluciones en cada uno.
        /// Por defecto valdrá cero.
        /// </summary>
        [FxProperty(Sort = true)]
        public int OrderNumber
        {
            get
            {
                return orderNumber;
            }
            set
            {
                if (orderNumber != value)
                {
                    orderNumber = value;
                    this.SetDirty();
                }
            }
        }

        /// <summary>
        /// Not stored and not shown. Monitors always report false.
        /// </summary>
        [FxProperty(NoDB = true, NoUI = true)]
        public override bool CanCollapse
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Valida se um objeto é válido para ser gravado, caso seja chama a base
        /// </summary>
        public override FxException Validate(bool throwException)
        {
            FxException exception = base.Validate(throwException);

            // The address check only runs when base validation found nothing, so at most one
            // exception is returned. A null or empty address fails.
            if (exception == null && string.IsNullOrEmpty(IPAddressString))
                exception = new FxException("!strExceptionNoAddresses");

            // With throwException set, the address error is thrown like a base error. Otherwise it
            // is returned.
            if (throwException && exception != null)
                throw exception;

            return exception;
        }

        public override void Delete()
        {
            // The views are gathered first, because they are found through layout rows that refer
            // to this monitor, and base.Delete removes the monitor.
            ArrayList views = new ArrayList();
            FxCollection cQuadsLayouts = new FxCollection(typeof(SpvMonitorQuadsLayout));
            cQuadsLayouts.AddCondition("Monitor", FxOperator.Equals, this);
            cQuadsLayouts.GetObjects();
            if (cQuadsLayouts.HaveObjects())
            {
                foreach (SpvMonitorQuadsLayout quadLayout in cQuadsLayouts.Objects)
                {
                    views.Add(quadLayout.View);
                }
            }

            base.Delete();

            if (views.Count > 0)
            {
                foreach (FxReference viewToDelete in views)
                {
                    // Views are deleted only after the monitor. A failure here leaves the monitor
                    // already deleted.
                    viewToDelete.Delete();
                }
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

            switch (property)
            {
                case "QuadsLayouts":
                    o = this.QuadsLayouts;
                    break;

                case "IPAddressString":
                    o = this.IPAddressString;
                    break;

                case "OrderNumber":
                    o = this.OrderNumber;
                    break;

                case "ShowAlarmVideo":
                    o = this.ShowAlarmVideo;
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
                case "QuadsLayouts":
                    this.QuadsLayouts = (FxCollection)value;
                    break;

                case "IPAddressString":
                    this.IPAddressString = (string)value;
                    break;

                case "OrderNumber":
                    // Requires a boxed int. A long or a short passed here throws
                    // InvalidCastException.
                    this.OrderNumber = (int)value;
                    break;

                case "ShowAlarmVideo":
                    this.ShowAlarmVideo = (bool)value;
                    break;

                default:
                    find = false;
                    break;
            }

            if (!find)
                find = base.SetPropertyValue(property, value);

            return find;
        }

    }
}
