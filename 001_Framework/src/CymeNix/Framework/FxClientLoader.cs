namespace CymeNix.Framework
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Runtime.Remoting;
    using System.Security.Principal;
    using System.Threading;
    using System.Web;
    
    public class FxClientLoader : FxLoader
    {
        // Methods
        public FxValidator LoadClient(FxExecutionModes executionMode, string culture, Type translatorType, FxValidator validator, string protocol, int clientPort, string server, int serverPort, string applicationName, Type validatorType)
        {
            // A null culture keeps the thread's current UI culture, which is still traced below.
            if (culture != null)
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            }
            Trace.WriteLine("Selecting client culture: " + Thread.CurrentThread.CurrentUICulture.NativeName);
            // A validator the caller passes in is returned as is, with no channel registered and
            // no connection made.
            if (validator == null)
            {
                if (executionMode != FxExecutionModes.LocalExecution)
                {
                    try
                    {
                        RegisterChannel(protocol, clientPort, false);
                    }
                    catch
                    {
                        // Unregisters the first registered channel before passing the original
                        // exception on.
                        UnregisterChannel(protocol, clientPort);
                        throw;
                    }
                    Trace.WriteLine("Channel registered. Protocol: " + protocol + ". Port: " + clientPort);
                }

                UriBuilder builder = new UriBuilder(protocol, server, serverPort, FxLoader.supervisorValidatorPath);
                // UrlDecode undoes any escaping UriBuilder applied, and Connect returns a proxy of
                // validatorType for that URL. In local execution this still runs without a client
                // channel being registered here.
                validator = (FxValidator)RemotingServices.Connect(validatorType, HttpUtility.UrlDecode(builder.Uri.AbsoluteUri));
                Trace.WriteLine("Remoting connection to validator: " + builder.Uri.AbsoluteUri);
            }
            return validator;
        }

        public virtual void UnloadClient(string protocol, int clientPort)
        {
            FxLoader.UnregisterChannel(protocol, clientPort);
        }
    }
}
