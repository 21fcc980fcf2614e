namespace CymeNix.Supervisor
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using CymeNix.Framework;

    /// <summary>
    /// Escucha en el puerto VAV (6968 por defecto) las alarmas VAV que envian las unidades y lanza VAVReceived
    /// con sus datos e imagenes. Un error de una conexion lanza VAVErrorHappened; si el propio listener deja de
    /// escuchar, lo lanza con DisposeMe = true.
    ///
    /// Formato en el cable (una alarma por conexion TCP; texto en UTF-8, lineas terminadas en "\n"):
    ///     VAV/1.0
    ///     SerialNumber: &lt;numero de serie de la unidad&gt;
    ///     CameraId: &lt;numero de la camara en la unidad (entero)&gt;
    ///     UnitName: &lt;nombre de la unidad&gt;
    ///     CameraName: &lt;nombre de la camara&gt;
    ///     LocalDate: &lt;fecha local de la alarma, yyyy-MM-ddTHH:mm:ss&gt;
    ///     EventType: &lt;entrada o tipo de evento&gt;
    ///     Images: &lt;numero de imagenes N&gt;
    ///     (linea vacia)
    /// y despues, N veces: una linea con la longitud L en bytes de la imagen y L bytes de la imagen (JPEG).
    /// Cabeceras desconocidas se ignoran; la primera imagen es la de la alarma, las siguientes las posteriores.
    /// El listener contesta "OK\n" si ha leido la alarma, o "ERROR &lt;mensaje&gt;\n"; una imagen que no se puede
    /// leer no descarta la alarma: su error queda en VAVData.Error.
    /// </summary>
    public class SpvVAVListener : IDisposable
    {
        public const string ProtocolHeader = "VAV/1.0";
        private const int ReadTimeout = 30000;
        private const int MaxLineLength = 4096;

        private TcpListener listener;
        private Thread listenThread;
        private int listenPort;
        private volatile bool disposed = false;

        public event SpvVAVReceivedEventHandle VAVReceived;
        public event SpvVAVReceivedEventHandle VAVErrorHappened;

        /// <summary>
        /// Puerto en el que escucha; cambiarlo con el listener arrancado lo vuelve a arrancar en el nuevo puerto
        /// </summary>
        public int ListenPort
        {
            get { return listenPort; }
            set
            {
                if (listenPort != value)
                {
                    if (listener != null)
                    {
                        Stop();
                        Start(value);
                    }
                    else
                        listenPort = value;
                }
            }
        }

        /// <summary>
        /// Empieza a escuchar en todas las interfaces en el puerto dado
        /// </summary>
        public void Start(int port)
        {
            if (disposed)
                throw new ObjectDisposedException("SpvVAVListener");
            TcpListener newListener = new TcpListener(IPAddress.Any, port);
            newListener.Start();
            listenPort = ((IPEndPoint)newListener.LocalEndpoint).Port;
            listener = newListener;
            listenThread = new Thread(new ThreadStart(Listen));
            listenThread.Name = "VAV Listener";
            listenThread.IsBackground = true;
            listenThread.Start();
            Trace.WriteLineIf(FxFramework.Traces.TraceVAVListenerInfo.TraceInfo, "VAVLISTENER: listening on port " + listenPort);
        }

        private void Stop()
        {
            TcpListener oldListener = listener;
            listener = null;
            if (oldListener != null)
                oldListener.Stop();
        }

        private void Listen()
        {
            TcpListener current = listener;
            while (current != null && current == listener)
            {
                TcpClient client;
                try
                {
                    client = current.AcceptTcpClient();
                }
                catch (Exception ex)
                {
                    // Stop() cierra el socket: no es un error
                    if (!disposed && current == listener)
                        FireVAVErrorHappened(new SpvVAVReceivedEventArgs(ex, true));
                    return;
                }
                ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessClient), client);
            }
        }

        private void ProcessClient(object state)
        {
            using (TcpClient client = (TcpClient)state)
            {
                SpvVAVData data = null;
                NetworkStream stream = null;
                try
                {
                    client.ReceiveTimeout = ReadTimeout;
                    stream = client.GetStream();
                    data = Read(stream);
                    WriteLine(stream, "OK");
                }
                catch (Exception ex)
                {
                    try
                    {
                        if (stream != null)
                            WriteLine(stream, "ERROR " + ex.Message);
                    }
                    catch (IOException) { }
                    FireVAVErrorHappened(new SpvVAVReceivedEventArgs(ex, false));
                    return;
                }
                if (VAVReceived != null && !disposed)
                    VAVReceived(this, new SpvVAVReceivedEventArgs(data));
            }
        }

        /// <summary>
        /// Lee una alarma con el formato descrito arriba
        /// </summary>
        internal static SpvVAVData Read(Stream stream)
        {
            string header = ReadLine(stream);
            if (header != ProtocolHeader)
                throw new FxException("!strExceptionErrorProcessingVAV", new object[] { header });

            SpvVAVData data = new SpvVAVData();
            int images = 0;
            string line;
            while ((line = ReadLine(stream)) != null && line.Length > 0)
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                    continue;
                string name = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                switch (name)
                {
                    case "SerialNumber": data.SerialNumber = value; break;
                    case "CameraId": data.CameraId = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "UnitName": data.UnitName = value; break;
                    case "CameraName": data.CameraName = value; break;
                    case "LocalDate": data.LocalDate = DateTime.ParseExact(value, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture); break;
                    case "EventType": data.EventType = value; break;
                    case "Images": images = int.Parse(value, CultureInfo.InvariantCulture); break;
                }
            }
            for (int i = 0; i < images; i++)
            {
                int length = int.Parse(ReadLine(stream), CultureInfo.InvariantCulture);
                byte[] buffer = new byte[Math.Min(length, 81920)];
                MemoryStream received = new MemoryStream();
                int read = 0;
                while (read < length)
                {
                    int n = stream.Read(buffer, 0, Math.Min(buffer.Length, length - read));
                    if (n <= 0)
                        throw new EndOfStreamException();
                    received.Write(buffer, 0, n);
                    read += n;
                }
                byte[] bytes = received.ToArray();
                try
                {
                    // Image.FromStream necesita el stream abierto mientras viva la imagen: se copia a un Bitmap
                    using (MemoryStream imageStream = new MemoryStream(bytes))
                    using (Image image = Image.FromStream(imageStream))
                    {
                        data.ImageList.Add(new Bitmap(image));
                    }
                }
                catch (Exception ex)
                {
                    // Se conserva el primer error; la alarma sigue con las imágenes que se pudieron leer
                    if (data.Error == null)
                        data.Error = ex;
                }
            }
            return data;
        }

        private static string ReadLine(Stream stream)
        {
            MemoryStream line = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) != -1 && b != '\n')
            {
                if (line.Length >= MaxLineLength)
                    throw new FxException("!strExceptionErrorProcessingVAV", new object[] { "line longer than " + MaxLineLength + " bytes" });
                line.WriteByte((byte)b);
            }
            if (b == -1 && line.Length == 0)
                return null;
            return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
        }

        private static void WriteLine(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text + "\n");
            stream.Write(bytes, 0, bytes.Length);
        }

        private void FireVAVErrorHappened(SpvVAVReceivedEventArgs args)
        {
            Trace.WriteLineIf(FxFramework.Traces.TraceVAVListenerInfo.TraceError, "VAVLISTENER: " + args.Exception.Message);
            if (VAVErrorHappened != null && !disposed)
                VAVErrorHappened(this, args);
        }

        public void Dispose()
        {
            disposed = true;
            Stop();
        }
    }
}
