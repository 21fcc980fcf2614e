/*
 * Starts the supervisor server by filling in a default protocol and port when none are given and
 * passing the supervisor's own server, validator and splash window types to the framework loader.
 */
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;

using CymeNix.Framework;

using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor
{
	public class SpvServerLoader : FxServerLoader
	{
		private int serverPort;
		private string protocol;

		public void LoadServer(FxExecutionModes executionMode, bool installMode, string culture, string database, string protocol, string serverPort, 
                               string applicationName, string applicationDescription, string distributorName, string licenseOwner, string saveNotCorruptedData)
		{
			this.protocol = (protocol != null) ? protocol : FxLoader.DefaultProtocol;
            // The port text is parsed with int.Parse, so "8080" gives 8080 and non-numeric text
            // throws FormatException; null uses the default.
            this.serverPort = (serverPort != null) ? int.Parse(serverPort) : FxLoader.DefaultServerPort;
 			// Passes the stored fields rather than the raw arguments, so the defaults reach the
 			// base loader.
 			base.LoadServer(executionMode, installMode, culture, database, typeof(SpvServer), this.protocol, this.serverPort, typeof(FxValidator), typeof(SpvSplashWindow), applicationName, applicationDescription, distributorName, licenseOwner, saveNotCorruptedData);
		}
	}
}
