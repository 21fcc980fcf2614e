namespace CymeNix.Supervisor
{
    using System;
    using System.Collections;

    /// <summary>
    /// Datos de una alarma VAV recibida de una unidad por SpvVAVListener
    /// </summary>
    public class SpvVAVData
    {
        private string serialNumber;
        private int cameraId;
        private string unitName;
        private string cameraName;
        /// <summary>
        /// Stays DateTime.MinValue when the alarm carries no LocalDate header.
        /// </summary>
        private DateTime localDate = DateTime.MinValue;
        private string eventType;
        private Exception error;
        /// <summary>
        /// Created once and never replaced. Read adds only the images it could decode, so the count
        /// can be lower than the Images header.
        /// </summary>
        private ArrayList imageList = new ArrayList();

        /// <summary>Numero de serie de la unidad que envia la alarma</summary>
        public string SerialNumber { get { return serialNumber; } set { serialNumber = value; } }
        /// <summary>Camara de la alarma (IdInUnit)</summary>
        public int CameraId { get { return cameraId; } set { cameraId = value; } }
        /// <summary>
        /// UnitName and CameraName stay null when their headers are absent.
        /// </summary>
        public string UnitName { get { return unitName; } set { unitName = value; } }
        public string CameraName { get { return cameraName; } set { cameraName = value; } }
        /// <summary>Fecha y hora de la alarma en la unidad</summary>
        public DateTime LocalDate { get { return localDate; } set { localDate = value; } }
        /// <summary>Entrada o tipo de evento que ha disparado la alarma</summary>
        public string EventType { get { return eventType; } set { eventType = value; } }
        /// <summary>Error al leer los datos de la alarma (null si no lo hay)</summary>
        public Exception Error { get { return error; } set { error = value; } }
        /// <summary>Imagenes (System.Drawing.Image) de la alarma: la de la alarma y las posteriores</summary>
        public IList ImageList { get { return imageList; } }
    }
}
