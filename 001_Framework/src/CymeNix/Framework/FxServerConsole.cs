/*
 * Shows server trace output in a window: the listener passes each trace message to the form, which
 * appends it to a read-only, scrolling text box and moves calls from other threads onto its UI
 * thread.
 */
using System.Diagnostics;

namespace CymeNix.Framework {
    public class FxServerConsoleTraceListener : TraceListener {
        private FxServerConsole console;

        public FxServerConsoleTraceListener(FxServerConsole console) {
            this.console = console;
        }
        /// <summary>
        /// Write and WriteLine both go through WriteToConsole, which adds a line break, so even
        /// partial Write output ends its line.
        /// </summary>
        public override void Write(string message) {
            this.console.WriteToConsole(message);
        }

        public override void WriteLine(string message) {
            this.console.WriteToConsole(message);
        }
    }
}

namespace CymeNix.Framework {
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Ventana del servidor: muestra las trazas del servidor mientras escucha a los clientes.
    /// </summary>
    public class FxServerConsole : Form {
        private TextBox console = new TextBox();

        public FxServerConsole() {
            this.Text = "Server console";
            this.Size = new Size(640, 400);
            this.console.Multiline = true;
            this.console.ReadOnly = true;
            this.console.ScrollBars = ScrollBars.Vertical;
            this.console.Dock = DockStyle.Fill;
            this.Controls.Add(this.console);
        }

        public void WriteToConsole(string message) {
            if (this.IsDisposed)
                return;
            // Off the UI thread, BeginInvoke queues this same method and returns at once, so the
            // tracing thread is not blocked.
            if (this.InvokeRequired) {
                this.BeginInvoke(new Action<string>(this.WriteToConsole), message);
                return;
            }
            this.console.AppendText(message + Environment.NewLine);
        }
    }
}
