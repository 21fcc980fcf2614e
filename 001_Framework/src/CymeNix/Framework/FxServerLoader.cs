/*
 * Prepares the server side in order: sets the UI culture, then, outside install mode and when a
 * protocol is given, registers the server channel and publishes validatorType as the singleton
 * vsapp/Validator that FxClientLoader connects to. It then builds the server object by reflection,
 * passing it the startup arguments, and copies culture, execution mode, protocol and port onto it.
 */
namespace CymeNix.Framework
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using System.Runtime.Remoting;
    using System.Threading;

    public class FxServerLoader : FxLoader
    {
        // Fields
        private FxServer server;

        // Methods
        public void LoadServer(FxExecutionModes executionMode, bool installMode, string culture, string database, Type serverType, string protocol, int serverPort, Type validatorType, Type splashWindowType, string applicationName, string applicationDescription, string distributorName, string licenseOwner, string saveNotCorruptedData)
        {
            if (culture != null)
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            }
            // In install mode, or with no protocol, no channel or validator is published, and only
            // the server object is created.
            if (!installMode && (protocol != null))
            {
                if (executionMode != FxExecutionModes.LocalExecution)
                {
                    RegisterChannel(protocol, serverPort, true);
                    Trace.WriteLine("Channel registered. Protocol: " + protocol + ". Port: " + serverPort);
                }
                // The application name plus the URI Validator form the path vsapp/Validator that
                // clients use.
                if (RemotingConfiguration.ApplicationName != "vsapp")
                {
                    RemotingConfiguration.ApplicationName = "vsapp";
                }
                // Mono no deja registrar otra vez la misma Uri: el servidor se vuelve a cargar al reiniciar el cliente
                if (Array.Find(RemotingConfiguration.GetRegisteredWellKnownServiceTypes(), entry => entry.ObjectUri == "Validator") == null)
                    RemotingConfiguration.RegisterWellKnownServiceType(validatorType, "Validator", WellKnownObjectMode.Singleton);
                try
                {
                    // A trace switch named CustomErrorsOff in configuration turns full remote
                    // error details on. Otherwise custom errors are set to On.
                    bool enabled = new BooleanSwitch("CustomErrorsOff", null).Enabled;
                    if (enabled)
                    {
                        if (RemotingConfiguration.CustomErrorsMode != CustomErrorsModes.Off)
                        {
                            RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.Off;
                        }
                    }
                    else if (RemotingConfiguration.CustomErrorsMode != CustomErrorsModes.On)
                    {
                        RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.On;
                    }
                }
                catch
                {
                }
                Trace.WriteLine("Remoting validator was registered (singleton)");
            }
            try
            {
                // The order of these nine values must match a constructor of serverType, or
                // CreateInstance fails.
                object[] args = new object[] { database, splashWindowType, applicationName, applicationDescription, distributorName, installMode, licenseOwner, executionMode, saveNotCorruptedData };
                this.server = (FxServer)Activator.CreateInstance(serverType, args);
                // The server's database culture follows the UI culture selected above, or the
                // thread's existing one when no culture was given.
                this.server.DBCulture = Thread.CurrentThread.CurrentUICulture;
                Trace.WriteLine("Selecting server culture: " + this.server.DBCulture.NativeName);
                this.server.ExecutionMode = executionMode;
                this.server.Protocol = protocol;
                this.server.ServerPort = serverPort;
            }
            catch (TargetInvocationException exception)
            {
                // Unwraps the reflection wrapper, so callers see the exception thrown inside the
                // server's constructor.
                throw exception.InnerException;
            }
        }
    }
}
