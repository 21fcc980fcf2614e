namespace CymeNix.Supervisor
{
    /// <summary>
    /// Delegado de los eventos de SpvVAVListener: alarma VAV recibida y error del listener
    /// </summary>
    public delegate void SpvVAVReceivedEventHandle(object sender, SpvVAVReceivedEventArgs args);
}
