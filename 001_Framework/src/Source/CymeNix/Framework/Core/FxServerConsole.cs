using System.Diagnostics;

namespace CymeNix.Framework {
    public class FxServerConsoleTraceListener : TraceListener {
        private FxServerConsole console;

        public FxServerConsoleTraceListener(FxServerConsole console) {
            this.console = console;
        }
        public override void Write(string message) {
            this.console.WriteToConsole(message);
        }

        public override void WriteLine(string message) {
            this.console.WriteToConsole(message);
        }
    }
}
