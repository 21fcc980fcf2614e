namespace CymeNix.Supervisor.Video
{
	using System;
	using System.Collections;
	using System.Configuration;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;
	using CymeNix.Framework;

	/// <summary>
	/// Visor de los ficheros .mpg de las grabaciones locales (el visor de SpvMpegVideoStream).
	/// Reproduce el fichero con mplayer en modo esclavo (-slave), dibujando en la ventana de este control (-wid),
	/// y le envía las órdenes por su entrada estándar: pause, frame_step, speed_set, seek, screenshot y quit.
	/// Las fotos (TakePhoto) las escribe mplayer (filtro screenshot) como shotNNNN.png en su directorio de trabajo,
	/// que es FxFramework.Framework.ApplicationDataPath; GetCurrentScreenShotFile da el nombre de la siguiente.
	/// El programa se toma de AppSettings["VideoPlayerPath"] (por defecto "mplayer", del PATH).
	/// KillVideoProcess termina los reproductores que haya dejado en marcha Supervisor (sus pid se guardan en un fichero).
	/// </summary>
	public class SpvVideoPlayer : Control
	{
		#region Constantes
		private const string defaultPlayerPath = "mplayer";
		/// <summary>
		/// Passed to mplayer's speed_set, so Fastplay runs at four times normal speed.
		/// </summary>
		private const string fastPlaySpeed = "4";
		/// <summary>
		/// Milliseconds between rewind ticks. Each tick seeks back 1 second, so rewinding covers
		/// about 4 seconds of video per real second.
		/// </summary>
		private const int rewindInterval = 250;
		/// <summary>
		/// Kept in the temp directory so that pids left by a run that never cleaned up can still be
		/// found by KillVideoProcess.
		/// </summary>
		private static readonly string pidFileName = Path.Combine(Path.GetTempPath(), "SpvVideoPlayer.pid");
		#endregion

		#region Variables
		/// <summary>
		/// Shared by all instances. It is guarded by lock(runningProcesses), and WritePidFile
		/// relies on its callers holding that lock.
		/// </summary>
		private static ArrayList runningProcesses = new ArrayList();

		private Process process = null;
		private string videoFileName = "";
		private SpvPlayerState playerState = SpvPlayerState.Empty;
		/// <summary>
		/// "pause" toggles mplayer, so this flag decides whether sending it pauses or resumes.
		/// </summary>
		private bool paused = false;
		/// <summary>
		/// Reset to 0 by StartProcess. GetCurrentScreenShotFile derives the next file name from it.
		/// </summary>
		private int screenShots = 0;
		private Timer rewindTimer = null;
		#endregion

		/// <summary>
		/// Se produce cuando cambia el estado del reproductor.
		/// </summary>
		public event EventHandler PlayerStateChanged;

		public SpvVideoPlayer()
		{
			this.BackColor = Color.Black;
		}

		#region Propiedades
		/// <summary>
		/// Fichero de vídeo. Al cambiarlo se reproduce el nuevo fichero desde el principio.
		/// </summary>
		public string VideoFileName
		{
			get { return this.videoFileName; }
			set
			{
				// Null is treated as empty, so the comparison and Length below never see null.
				if (value == null)
					value = "";
				if (this.videoFileName != value)
				{
					this.videoFileName = value;
					// The old player is stopped first, so the Play below always starts a new
					// process at the beginning of the new file.
					StopProcess();
					PlayerState = (this.videoFileName.Length > 0) ? SpvPlayerState.Play : SpvPlayerState.Empty;
				}
			}
		}

		/// <summary>
		/// Estado del reproductor: al cambiarlo se envía la orden correspondiente a mplayer.
		/// </summary>
		public SpvPlayerState PlayerState
		{
			get { return this.playerState; }
			set
			{
				// value may be turned into Stop when mplayer cannot be started, and ChangeState
				// then publishes the state actually reached.
				switch (value)
				{
					case SpvPlayerState.Play:
						StopRewind();
						if (IsProcessRunning)
						{
							if (this.paused)
								SendCommand("pause");
							this.paused = false;
							SendCommand("speed_set 1");
						}
						else if (!StartProcess())
						{
							value = SpvPlayerState.Stop;
						}
						break;
					case SpvPlayerState.Fastplay:
						StopRewind();
						if (!IsProcessRunning && !StartProcess())
						{
							value = SpvPlayerState.Stop;
							break;
						}
						if (this.paused)
							SendCommand("pause");
						this.paused = false;
						SendCommand("speed_set " + fastPlaySpeed);
						break;
					case SpvPlayerState.Pause:
						StopRewind();
						Pause();
						break;
					case SpvPlayerState.Rewind:
						// Rewind never starts a player, so from a stopped player it ends in Stop.
						if (!IsProcessRunning)
						{
							value = SpvPlayerState.Stop;
							break;
						}
						// Paused first, so each tick's pausing_keep_force seek shows a single
						// frame instead of playing forward.
						Pause();
						StartRewind();
						break;
					case SpvPlayerState.Stop:
					case SpvPlayerState.Empty:
						StopRewind();
						StopProcess();
						break;
				}

				ChangeState(value);
			}
		}

		private bool IsProcessRunning
		{
			get
			{
				// HasExited throws InvalidOperationException when no process is associated, and
				// that case counts as not running.
				try
				{
					return this.process != null && !this.process.HasExited;
				}
				catch (InvalidOperationException)
				{
					return false;
				}
			}
		}
		#endregion

		#region Órdenes
		/// <summary>
		/// Avanza un fotograma y deja el vídeo en pausa.
		/// </summary>
		public void NextFrame()
		{
			StopRewind();
			if (!IsProcessRunning && !StartProcess())
				return;
			SendCommand("frame_step");
			// The flag is set without sending "pause", since the summary's contract is that
			// frame_step leaves the video paused.
			this.paused = true;
			ChangeState(SpvPlayerState.Pause);
		}

		/// <summary>
		/// Guarda el fotograma actual en el fichero que indica GetCurrentScreenShotFile (en ApplicationDataPath).
		/// </summary>
		public void TakePhoto()
		{
			if (!IsProcessRunning)
				return;
			// Counted before sending, so the name of this shot must be read from
			// GetCurrentScreenShotFile before calling TakePhoto.
			this.screenShots++;
			if (this.paused)
			{
				// En pausa mplayer no dibuja: la foto se toma del siguiente fotograma
				SendCommand("pausing_keep screenshot 0");
				SendCommand("frame_step");
			}
			else
			{
				SendCommand("screenshot 0");
			}
		}

		/// <summary>
		/// Nombre (relativo a ApplicationDataPath) del fichero de la siguiente foto.
		/// </summary>
		public string GetCurrentScreenShotFile()
		{
			// {0:0000} pads to four digits. With 2 shots taken this gives shot0003.png.
			return string.Format("shot{0:0000}.png", this.screenShots + 1);
		}

		/// <summary>
		/// Termina los reproductores de vídeo que Supervisor haya dejado en marcha.
		/// </summary>
		public static void KillVideoProcess()
		{
			// Kills the players started in this run first, then any pids left in the file.
			lock (runningProcesses)
			{
				foreach (Process running in runningProcesses)
				{
					try
					{
						if (!running.HasExited)
							running.Kill();
					}
					catch (Exception exc)
					{
						Trace.WriteLine("Error trying to kill video player: " + exc.Message);
					}
				}
				runningProcesses.Clear();

				try
				{
					if (File.Exists(pidFileName))
					{
						foreach (string line in File.ReadAllLines(pidFileName))
						{
							int pid;
							if (int.TryParse(line.Trim(), out pid))
							{
								try
								{
									using (Process leftOver = Process.GetProcessById(pid))
									{
										// Pids get reused, so only a process whose name matches
										// the player executable is killed.
										if (leftOver.ProcessName == Path.GetFileNameWithoutExtension(PlayerPath))
											leftOver.Kill();
									}
								}
								catch (ArgumentException)
								{
									// Ya no existe
								}
							}
						}
						File.Delete(pidFileName);
					}
				}
				catch (Exception exc)
				{
					Trace.WriteLine("Error trying to kill video player: " + exc.Message);
				}
			}
		}
		#endregion

		#region Proceso
		private static string PlayerPath
		{
			get
			{
				string path = ConfigurationManager.AppSettings["VideoPlayerPath"];
				return string.IsNullOrEmpty(path) ? defaultPlayerPath : path;
			}
		}

		private bool StartProcess()
		{
			// Without a file there is nothing to play. Callers turn false into the Stop state.
			if (this.videoFileName.Length == 0)
				return false;

			// Any previous player is shut down so that one control never drives two mplayer
			// processes.
			StopProcess();
			try
			{
				Process newProcess = new Process();
				newProcess.StartInfo.FileName = PlayerPath;
				newProcess.StartInfo.WorkingDirectory = FxFramework.Framework.ApplicationDataPath;
				// -wid draws the video into this control, and reading Handle creates the handle if
				// needed. The file name is quoted so paths with spaces stay one argument.
				newProcess.StartInfo.Arguments = string.Format(
					"-slave -quiet -noconsolecontrols -nolirc -nomouseinput -input nodefault-bindings -wid {0} -zoom -vf screenshot -vo xv,x11, \"{1}\"",
					this.Handle.ToInt64(), this.videoFileName);
				newProcess.StartInfo.CreateNoWindow = true;
				newProcess.StartInfo.UseShellExecute = false;
				newProcess.StartInfo.RedirectStandardInput = true;
				// Output and error are read asynchronously so mplayer never blocks on a full pipe.
				// Only lines containing "rror" are traced.
				newProcess.StartInfo.RedirectStandardOutput = true;
				newProcess.StartInfo.RedirectStandardError = true;
				// Without this, Exited would not be raised when mplayer ends.
				newProcess.EnableRaisingEvents = true;
				newProcess.OutputDataReceived += new DataReceivedEventHandler(this.process_DataReceived);
				newProcess.ErrorDataReceived += new DataReceivedEventHandler(this.process_DataReceived);
				newProcess.Exited += new EventHandler(this.process_Exited);
				newProcess.Start();
				newProcess.BeginOutputReadLine();
				newProcess.BeginErrorReadLine();

				// Assigned only after Start succeeds, so a failed start leaves process null.
				this.process = newProcess;
				this.paused = false;
				this.screenShots = 0;
				AddRunningProcess(newProcess);
				return true;
			}
			catch (Exception exc)
			{
				Trace.WriteLine("Error starting video player " + PlayerPath + ": " + exc.Message);
				this.process = null;
				return false;
			}
		}

		private void StopProcess()
		{
			Process oldProcess = this.process;
			// Cleared and unsubscribed before quitting, so a late Exited from the old process is
			// ignored.
			this.process = null;
			this.paused = false;
			if (oldProcess != null)
			{
				oldProcess.Exited -= new EventHandler(this.process_Exited);
				try
				{
					if (!oldProcess.HasExited)
					{
						// Asks mplayer to quit and waits up to 2 seconds before killing it.
						oldProcess.StandardInput.WriteLine("quit");
						oldProcess.StandardInput.Flush();
						if (!oldProcess.WaitForExit(2000))
							oldProcess.Kill();
					}
				}
				catch (Exception exc)
				{
					Trace.WriteLine("Error stopping video player: " + exc.Message);
				}
				RemoveRunningProcess(oldProcess);
				oldProcess.Dispose();
			}
		}

		private void SendCommand(string command)
		{
			if (IsProcessRunning)
			{
				try
				{
					this.process.StandardInput.WriteLine(command);
					this.process.StandardInput.Flush();
				}
				catch (Exception exc)
				{
					Trace.WriteLine("Error sending '" + command + "' to video player: " + exc.Message);
				}
			}
		}

		private void Pause()
		{
			if (IsProcessRunning && !this.paused)
			{
				SendCommand("pause");
				this.paused = true;
			}
		}

		private void process_DataReceived(object sender, DataReceivedEventArgs e)
		{
			// Matches both "Error" and "error".
			if (e.Data != null && e.Data.IndexOf("rror") >= 0)
				Trace.WriteLine("Video player: " + e.Data);
		}

		private void process_Exited(object sender, EventArgs e)
		{
			// Exited arrives on a thread-pool thread. It is moved to the UI thread when a handle
			// exists, so the state change and its event run there.
			if (this.IsHandleCreated && this.InvokeRequired)
			{
				this.BeginInvoke(new EventHandler(this.process_Exited), new object[] { sender, e });
				return;
			}
			// Ignores exits of processes already replaced or stopped.
			if (sender == this.process)
			{
				// Fin del fichero
				StopRewind();
				RemoveRunningProcess(this.process);
				this.process.Dispose();
				this.process = null;
				this.paused = false;
				ChangeState(SpvPlayerState.Stop);
			}
		}

		private static void AddRunningProcess(Process running)
		{
			lock (runningProcesses)
			{
				runningProcesses.Add(running);
				WritePidFile();
			}
		}

		private static void RemoveRunningProcess(Process running)
		{
			lock (runningProcesses)
			{
				runningProcesses.Remove(running);
				WritePidFile();
			}
		}

		private static void WritePidFile()
		{
			try
			{
				ArrayList pids = new ArrayList();
				foreach (Process running in runningProcesses)
				{
					try
					{
						// Id throws InvalidOperationException for a process that is not running,
						// and such entries are left out of the file.
						pids.Add(running.Id.ToString());
					}
					catch (InvalidOperationException)
					{
					}
				}
				// With no players left the file is removed, so KillVideoProcess finds nothing
				// stale.
				if (pids.Count > 0)
					File.WriteAllLines(pidFileName, (string[])pids.ToArray(typeof(string)));
				else if (File.Exists(pidFileName))
					File.Delete(pidFileName);
			}
			catch (Exception exc)
			{
				Trace.WriteLine("Error writing " + pidFileName + ": " + exc.Message);
			}
		}
		#endregion

		#region Rebobinado
		private void StartRewind()
		{
			// Created once and reused. Dispose unsubscribes and frees it.
			if (this.rewindTimer == null)
			{
				this.rewindTimer = new Timer();
				this.rewindTimer.Interval = rewindInterval;
				this.rewindTimer.Tick += new EventHandler(this.rewindTimer_Tick);
			}
			this.rewindTimer.Start();
		}

		private void StopRewind()
		{
			if (this.rewindTimer != null)
				this.rewindTimer.Stop();
		}

		private void rewindTimer_Tick(object sender, EventArgs e)
		{
			// Retrocede un segundo y muestra el fotograma sin salir de la pausa
			SendCommand("pausing_keep_force seek -1 0");
		}
		#endregion

		private void ChangeState(SpvPlayerState newState)
		{
			// Raised only on a real change, so repeated requests for the same state notify once.
			if (this.playerState != newState)
			{
				this.playerState = newState;
				if (PlayerStateChanged != null)
					PlayerStateChanged(this, EventArgs.Empty);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				StopRewind();
				if (this.rewindTimer != null)
				{
					this.rewindTimer.Tick -= new EventHandler(this.rewindTimer_Tick);
					this.rewindTimer.Dispose();
					this.rewindTimer = null;
				}
				StopProcess();
			}
			base.Dispose(disposing);
		}
	}
}
