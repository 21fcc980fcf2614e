/*
 * Drives an external linphonec console process as a phone by writing text commands to its standard
 * input and following call progress through the lines it prints. RunAudioObject has to run first:
 * it starts the process, wires the output and exit handlers, sends the NAT and firewall settings
 * and moves to Initialize. InitCall, TerminateCall and the microphone methods only write commands
 * after that. Each output line is passed on to OutputDataReceived subscribers and matched against
 * fixed phrases to advance the AudioState, and every change raises StateChanged. StopAudioObject
 * sends quit and starts a timer that polls for the process by name, killing it after ten seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using CymeNix.Framework;

namespace Supervisor.Tools.Audio
{
    /// <summary>
    /// Stages of the audio object as set through ChangeState; CallEnded is set only by the output
    /// parser, and NoInitialize only by the exit handler and the check timer.
    /// </summary>
    public enum AudioState
    {
        NoInitialize = 0,
        Initialize = 1,
        Calling = 2,
        Connected = 3,
        TerminatingCall = 4,
        CallEnded = 5,
        Closing = 6
    }

    public class SpvAudio: IDisposable
    {
        private const string audiocProcessName = "linphonec";
        /// <summary>
        /// The quotes are part of the value, so the realm reaches the add_auth command as a quoted
        /// string.
        /// </summary>
        private const string realmKey = "\"vserealm\"";
        private const string connectedStr = "connected";
        private const string callEndStr = "call ended";
        private Process _process;
        private StreamWriter StdIn;
        private AudioState state;
        /// <summary>
        /// Set for the duration of StopAudioObject; a call that finds it set does nothing.
        /// </summary>
        private bool isStopingProcess = false;
        private DataReceivedEventHandler process_OutputDataReceived_delegate;
        private Timer checkTimer;
        /// <summary>
        /// Moment the check timer started, used by checkTimer_Tick for its ten second kill
        /// deadline.
        /// </summary>
        private DateTime timerTime;
        private EventHandler StateChanged_delegate;

        /// <summary>
        /// Lower-case phrases matched as substrings of a lowercased output line; any one of them,
        /// seen while Calling or Connected, ends the call.
        /// </summary>
        private List<string> disconnectedStr = new List<string>(new string[] {
                                                                            "call terminated",
                                                                            "could not reach destination",
                                                                            "bad request",
                                                                            "user cannot be found at given address",
                                                                            "remote user cannot support any of proposed codecs",
                                                                            "timeout",
                                                                            "remote host was found but refused connection",
                                                                            "request cancelled",
                                                                            "user is busy",
                                                                            "user is temporarily unavailable",
                                                                            "user does not want to be disturbed",
                                                                            "call declined",
                                                                            "no active call",
                                                                            "error from "
                                                                        });

        /// <summary>
        /// Reference time for the minimum spacing SendCommand keeps between commands; initialised
        /// when the object is built.
        /// </summary>
        private DateTime lastCommand = DateTime.Now;
        #region Public Methods and Properties

        /// <summary>
        /// With a null array it looks up every process named linphonec, including ones this object
        /// did not start. Each one is killed, its handle disposed and its slot cleared. An
        /// exception from Kill, for instance on a process that has already exited, leaves the
        /// remaining entries untouched and reaches the caller; checkTimer_Tick catches it.
        /// </summary>
        public static void KillProcess(Process[] processesRunning)
        {
            Trace.WriteLineIf(FxFramework.Traces.TraceAudio, "Try to kill linphonec process");
            if (processesRunning == null)
                processesRunning = Process.GetProcessesByName(audiocProcessName);

            if (processesRunning != null)
            {
                for (int i 
                    = 0; i < processesRunning.Length; i++)
                {
                    processesRunning[i].Kill();
                    processesRunning[i].Dispose();
                    processesRunning[i] = null;
                }
            }
        }

        public AudioState State
        {
            get { return state; }
        }

        /// <summary>
        /// The state is set before the command so that a "call ended" reply is matched against
        /// TerminatingCall.
        /// </summary>
        public void TerminateCall()
        {
            ChangeState(AudioState.TerminatingCall);
            SendCommand("terminate");
        }

        /// <summary>
        /// Credentials and contact are sent before the call, and the state becomes Calling first so
        /// that the "connected" reply is recognised.
        /// </summary>
        public void InitCall(string user, string pwd, string phone)
        {
            ConfigUserAndPassword(user, pwd);

            ChangeState(AudioState.Calling);
            SendCommand("call " + RemoveLineBreaks(phone));
        }

        /// <summary>
        /// A null or empty address turns the firewall mode off; otherwise the NAT address is set
        /// before nat mode is selected.
        /// </summary>
        private void ConfigNATAddress(string natAddr)
        {
            if (string.IsNullOrEmpty(natAddr))
            {
                SendCommand("firewall none");
                return;
            }

            SendCommand("nat " + RemoveLineBreaks(natAddr));
            SendCommand("firewall nat");
        }

        /// <summary>
        /// An existing Process object is reused with its handlers, so they are subscribed only
        /// once. The relative config path resolves against the working directory, which is the
        /// startup folder.
        /// </summary>
        public void RunAudioObject(string natAddr)
        {
            if (_process == null)
            {
                _process = new Process();
                _process.Exited += new EventHandler(_process_Exited);
                _process.OutputDataReceived += new DataReceivedEventHandler(_process_OutputDataReceived);

            }

            string arguments = "-c .\\linphonerc.txt";

            // Without this the Exited event is not raised.
            _process.EnableRaisingEvents = true;
            _process.StartInfo.FileName = Application.StartupPath + @"\linphonec.exe";
            _process.StartInfo.WorkingDirectory = Application.StartupPath;
            _process.StartInfo.Arguments = arguments;
            _process.StartInfo.CreateNoWindow = true;
            _process.StartInfo.RedirectStandardInput = true;
            _process.StartInfo.RedirectStandardOutput = true;
            _process.StartInfo.UseShellExecute = false;

            _process.Start();

            // AutoFlush pushes each command to the process as soon as it is written, instead of
            // leaving it in the writer's buffer.
            StdIn = _process.StandardInput;
            StdIn.AutoFlush = true;
            // Starts asynchronous line reads; each line raises OutputDataReceived on a background
            // thread.
            _process.BeginOutputReadLine();

            // Gives the new process a second before the first configuration command.
            System.Threading.Thread.Sleep(1000);
            ConfigNATAddress(natAddr);
            ChangeState(AudioState.Initialize);
        }

        /// <summary>
        /// Removing with new delegate instances works because delegates compare by target and
        /// method. Clearing the field makes later calls and the exit handler see no process.
        /// </summary>
        private void DisposeProcess()
        {
            _process.Exited -= new EventHandler(_process_Exited);
            _process.OutputDataReceived -= new DataReceivedEventHandler(_process_OutputDataReceived);
            _process.Dispose();
            _process = null;
        }

        /// <summary>
        /// The state moves to Closing before quit is sent. An IOException from writing to a closed
        /// input pipe is swallowed so that disposal still happens. The timer then watches for the
        /// process to go away.
        /// </summary>
        public void StopAudioObject()
        {
            if (_process != null && isStopingProcess == false)
            {
                isStopingProcess = true;
                ChangeState(AudioState.Closing);
                try { SendCommand("quit"); } catch (IOException) { }
                DisposeProcess();
                isStopingProcess = false;
                StartTimer();
            }
        }

        public void ActivateMicrophone()
        {
            SendCommand("micro on");
        }

        public void DisactivateMicrophone()
        {
            SendCommand("micro off");
        }

        public void SendCommand(string command)
        {
            SendCommand(command, command);
        }

        /// <summary>
        /// Paces commands against lastCommand, and traceCommand lets the trace show a masked text.
        /// Example: 100 ms after lastCommand, Math.Max(150, 250) gives a 250 ms wait.
        /// </summary>
        private void SendCommand(string command, string traceCommand)
        {
            TimeSpan t = DateTime.Now - lastCommand;
            if (t.TotalMilliseconds < 250)
            {
                int sleep = Math.Max(250 - (int)t.TotalMilliseconds,250);
                System.Threading.Thread.Sleep(sleep > 0 ? sleep : 250);
            }
            Trace.WriteLineIf(FxFramework.Traces.TraceAudio, "Send command to audio object: " + traceCommand);
            StdIn.WriteLine(command + '\n');
        }

        public event DataReceivedEventHandler OutputDataReceived
        {
            // Synchronized accessors lock on the instance while changing the delegate.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.process_OutputDataReceived_delegate += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.process_OutputDataReceived_delegate -= value;
            }
        }

        public event EventHandler StateChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.StateChanged_delegate += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.StateChanged_delegate -= value;
            }
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Subscribers get the raw line first, then the line is parsed for state changes; both run
        /// on the reading thread, so StateChanged handlers do too. A null Data marks the end of the
        /// output stream.
        /// </summary>
        private void _process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (process_OutputDataReceived_delegate != null)
                process_OutputDataReceived_delegate(this, e);

            if (e.Data != null)
            {
                // Example: while Calling, "Connected." lowercases to "connected." and moves the
                // state to Connected.
                if (state == AudioState.Calling && e.Data.ToLower().Contains(connectedStr))
                {
                    ChangeState(AudioState.Connected);
                }
                else if (state == AudioState.Calling || state == AudioState.Connected)
                {
                    // Example: "Call terminated by remote" contains "call terminated" and ends the
                    // call.
                    if (IsDisconnect(e.Data.ToLower()))
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TraceAudio, "Terminate call, data received from audio object: " + e.Data);
                        // TerminateCall sets TerminatingCall and sends terminate, then CallEnded
                        // overwrites it, so subscribers see both changes.
                        TerminateCall();
                        ChangeState(AudioState.CallEnded);
                    }
                }
                else if (state == AudioState.TerminatingCall && e.Data.ToLower().Contains(callEndStr))
                {
                    Trace.WriteLineIf(FxFramework.Traces.TraceAudio, "Call ended");
                    ChangeState(AudioState.CallEnded);
                }


            }

            Trace.WriteLineIf(FxFramework.Traces.TraceAudio, "Data received from audio object: " + e.Data);
        }

        /// <summary>
        /// Acts only while _process is still set, meaning the process exited before StopAudioObject
        /// disposed it. StopAudioObject then sets Closing, so normally the timer it just started is
        /// stopped again and the state drops to NoInitialize.
        /// </summary>
        void _process_Exited(object sender, EventArgs e)
        {
            if (_process != null)
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceAudio, "Process exit!!!");
                StopAudioObject();
                if (state == AudioState.Closing)
                {
                    StopTimer();
                    ChangeState(AudioState.NoInitialize);
                }
            }
        }

        /// <summary>
        /// This is a Windows Forms timer, so its Tick runs through the message loop every 250 ms.
        /// </summary>
        private void StartTimer()
        {
            timerTime = DateTime.Now;
            checkTimer = new Timer();
            checkTimer.Interval = 250;
            checkTimer.Tick += new EventHandler(checkTimer_Tick);
            checkTimer.Start();
        }

        private void StopTimer()
        {
            if (checkTimer != null)
            {
                checkTimer.Stop();
                checkTimer.Tick -= new EventHandler(checkTimer_Tick);
                checkTimer.Dispose();
                checkTimer = null;
            }
        }

        /// <summary>
        /// Each tick looks the process up by name. If none is left, the state drops to
        /// NoInitialize. After ten seconds any remaining instances are killed. Otherwise only the
        /// handles from the lookup are released.
        /// </summary>
        private void checkTimer_Tick(object sender, EventArgs e)
        {
            if (checkTimer != null)
            {
                Process[] processesRunning = Process.GetProcessesByName(audiocProcessName);
                if (processesRunning == null || processesRunning.Length <= 0)
                {
                    ChangeState(AudioState.NoInitialize);
                    StopTimer();
                }
                else if ((DateTime.Now - timerTime).TotalSeconds > 10)
                {
                    try
                    {
                        KillProcess(processesRunning);
                    }
                    catch (Exception exc)
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TraceAudio, "Error trying to kill process: " + exc.Message);
                    }
                    ChangeState(AudioState.NoInitialize);
                    StopTimer();
                }
                else
                {
                    for (int i = 0; i < processesRunning.Length; i++)
                    {
                        processesRunning[i].Dispose();
                        processesRunning[i] = null;
                    }
                }
            }
            else
            {
                // A tick that arrives after checkTimer was cleared stops and disposes the timer
                // that raised it.
                if (sender != null)
                {
                    Timer t = sender as Timer;
                    if (t != null)
                    {
                        t.Stop();
                        t.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// The password appears in the command but is masked in the trace text; the contact is
        /// built from the same user name.
        /// </summary>
        private void ConfigUserAndPassword(string user, string pwd)
        {
            user = RemoveLineBreaks(user);
            pwd = RemoveLineBreaks(pwd);
            SendCommand("add_auth -user " + user + " -pwd " + pwd + " -realm " + realmKey,
                        "add_auth -user " + user + " -pwd ***** -realm " + realmKey);
            SendCommand("contact sip:" + user + "@unknown-host");
        }

        /// <summary>
        /// Each line written to the process is read as a command, so stripping CR and LF keeps a
        /// value from adding extra commands.
        /// </summary>
        private static string RemoveLineBreaks(string value)
        {
            if (value == null)
                return null;
            return value.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        /// <summary>
        /// There is no comparison with the previous state, so setting the same state again still
        /// raises StateChanged, on whichever thread called.
        /// </summary>
        private void ChangeState(AudioState newState)
        {
            state = newState;
            Trace.WriteLineIf(FxFramework.Traces.TraceAudio, "New audio object state " + state);

            if (StateChanged_delegate != null)
                StateChanged_delegate(this, EventArgs.Empty);
        }
        #endregion
        #region IDisposable
        /// <summary>
        /// Exposed through Disposing so callers can tell that disposal has started.
        /// </summary>
        private bool disposing = false;
        public bool Disposing { get { return disposing; } }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The finalizer path passes false and does nothing. The explicit path unhooks and disposes
        /// the timer and releases the process handle; it sends no quit command.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.disposing = true;
                if (checkTimer != null)
                {
                    checkTimer.Tick -= new EventHandler(checkTimer_Tick);
                    checkTimer.Dispose();
                    checkTimer = null;
                }
                if (_process != null)
                {
                    DisposeProcess();
                }

                GC.SuppressFinalize(this);
            }
        }
        ~SpvAudio()
        {
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// Returns true on the first phrase contained in key, which callers pass already
        /// lowercased.
        /// </summary>
        private bool IsDisconnect(string key)
        {
            bool res = false;
            foreach (string s in disconnectedStr)
            {
                if (key.Contains(s))
                {
                    res = true;
                    break;
                }
            }
            return res;
        }
    }
}
