namespace CymeNix.Supervisor
{
    using System;

    /// <summary>
    /// Argumentos de los eventos de SpvVAVListener: los datos de la alarma recibida, o el error ocurrido
    /// (DisposeMe indica que el listener ya no escucha y debe crearse de nuevo)
    /// </summary>
    public class SpvVAVReceivedEventArgs : EventArgs
    {
        private SpvVAVData vavData;
        private Exception exception;
        private bool disposeMe;

        /// <summary>
        /// Alarm case: Exception stays null and DisposeMe false, so a handler can tell the two
        /// kinds of event apart by checking Exception.
        /// </summary>
        public SpvVAVReceivedEventArgs(SpvVAVData vavData)
        {
            this.vavData = vavData;
        }

        /// <summary>
        /// Error case: VAVData stays null.
        /// </summary>
        public SpvVAVReceivedEventArgs(Exception exception, bool disposeMe)
        {
            this.exception = exception;
            this.disposeMe = disposeMe;
        }

        public SpvVAVData VAVData { get { return vavData; } }
        public Exception Exception { get { return exception; } }
        public bool DisposeMe { get { return disposeMe; } }
    }
}
