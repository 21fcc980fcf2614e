/*
 * Supplies shared startup helpers for client and server loaders: command-line parsing against
 * declared parameters, a usage message, and registration or removal of the Remoting channel.
 * ProcessArguments merges explicit arguments with startup-file settings and parameter defaults. On
 * any rule failure it throws an exception whose message is the usage text. RegisterChannel builds
 * a TCP or HTTP channel under the name SpvChannel with binary formatters and optional security
 * settings read from appSettings.
 */
namespace CymeNix.Framework
{
    using System;
    using System.Collections;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Http;
    using System.Runtime.Remoting.Channels.Tcp;
    using System.Runtime.Serialization.Formatters;
    using System.Security.Principal;
    using System.Web;

    public class FxLoader
    {
        // Fields
        public static string DefaultServerName = "localhost";
        public static string DefaultProtocol = FxProtocolTypes.tcp.ToString();
        /// <summary>
        /// 0x4d2 is 1234.
        /// </summary>
        public static int DefaultServerPort = 0x4d2;
        public static int DefaultClientPort = 0;
        /// <summary>
        /// The client appends this path to its URL, and the server registers under application name
        /// vsapp and URI Validator.
        /// </summary>
        public const string supervisorValidatorPath = "vsapp/Validator";
        public const string supervisorChannelName = "SpvChannel";

        // Methods
        public static Hashtable ProcessArguments(string[] arguments, FxParameter[] parameters, string startupFileName)
        {
            Hashtable hashtable = null;
            // Arguments must come in name/value pairs. An odd count leaves the table null, and
            // this ends in the usage exception.
            if ((arguments.Length % 2) == 0)
            {
                hashtable = new Hashtable();
                ArrayList list = new ArrayList();
                foreach (FxParameter parameter in parameters)
                {
                    // Names are compared in lower case, so -Port, /port and -PORT all match a
                    // parameter named Port.
                    list.Add(parameter.Name.ToLower());
                }
                for (int i = 0; i < arguments.Length; i += 2)
                {
                    // Each name must start with - or /. A repeated name, or one not declared, also
                    // fails the whole parse.
                    if (!arguments[i].StartsWith("-") && !arguments[i].StartsWith("/"))
                    {
                        hashtable = null;
                        break;
                    }
                    // For example, {"-Server", "host", "/port", "99"} gives server=host and
                    // port=99.
                    string str = arguments[i].Substring(1).ToLower();
                    if (!list.Contains(str))
                    {
                        hashtable = null;
                        break;
                    }
                    if (hashtable.ContainsKey(str))
                    {
                        hashtable = null;
                        break;
                    }
                    hashtable.Add(str, arguments[i + 1]);
                }
                if (hashtable != null)
                {
                    FxStartupManager manager;
                    if (startupFileName != null)
                    {
                        manager = new FxStartupManager(startupFileName);
                    }
                    else
                    {
                        manager = new FxStartupManager();
                    }
                    FxStartupSettings settings = manager.ReadFromStartupConfig();
                    foreach (FxParameter parameter2 in parameters)
                    {
                        // Only parameters missing from the command line are filled in, from the
                        // startup file first and then from the parameter's default.
                        if (!hashtable.ContainsKey(parameter2.Name.ToLower()))
                        {
                            bool flag = false;
                            if (settings != null)
                            {
                                foreach (PropertyInfo info in typeof(FxStartupSettings).GetProperties())
                                {
                                    // Looks for a FxStartupSettings property whose name matches
                                    // the parameter, ignoring case. A null value there counts as
                                    // not found, so the default still applies.
                                    if (parameter2.Name.ToLower().Equals(info.Name.ToLower()))
                                    {
                                        object obj2 = info.GetValue(settings, null);
                                        if (obj2 == null)
                                        {
                                            break;
                                        }
                                        hashtable.Add(parameter2.Name.ToLower(), obj2.ToString());
                                        flag = true;
                                        break;
                                    }
                                }
                            }
                            // A default wins before the mandatory check. So a mandatory parameter
                            // missing both from the command line and from the startup settings
                            // fails only when it also has no default.
                            if (!flag && (parameter2.Default != null))
                            {
                                hashtable.Add(parameter2.Name.ToLower(), parameter2.Default);
                            }
                            else if (!flag && parameter2.Mandatory)
                            {
                                hashtable = null;
                                break;
                            }
                        }
                    }
                }
            }
            if (hashtable == null)
            {
                throw new Exception(GetUsageString(parameters));
            }
            return hashtable;
        }

        protected static string GetUsageString(FxParameter[] parameters)
        {
            // The usage text is built from the running executable's name, without its extension.
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
            string str2 = "  Usage: " + fileNameWithoutExtension + " [parameters]";
            string str3 = null;
            int length = 0;
            foreach (FxParameter parameter in parameters)
            {
                // The longest parameter name sets the column width. With names "port" and "server"
                // the width is 6, so "port" gets 3 padding spaces and "server" gets 1, and the
                // usage texts line up.
                length = Math.Max(length, parameter.Name.Length);
            }
            foreach (FxParameter parameter2 in parameters)
            {
                str2 = str2 + "\n    -" + parameter2.Name + new string(' ', (length + 1) - parameter2.Name.Length) + parameter2.Usage;
                if (parameter2.Default != null)
                {
                    if (str3 != null)
                    {
                        str3 = str3 + " ";
                    }
                    str3 = str3 + "-" + parameter2.Name + " ";
                    // A default containing a space or tab after its first character is wrapped in
                    // double quotes in the sample command line.
                    bool flag = (parameter2.Default.IndexOf(' ') > 0) || (parameter2.Default.IndexOf('\t') > 0);
                    if (flag)
                    {
                        str3 = str3 + '"';
                    }
                    str3 = str3 + parameter2.Default;
                    if (flag)
                    {
                        str3 = str3 + '"';
                    }
                }
            }
            // The Default line appears only when at least one parameter has a default.
            if (str3 != null)
            {
                str2 = str2 + "\n\n    Default: " + fileNameWithoutExtension + " " + str3;
            }
            return str2;
        }

        public static void RegisterChannel(string protocol, int port, bool isServer)
        {
            Hashtable hashTable = new Hashtable();
            hashTable["port"] = port;
            hashTable["name"] = "SpvChannel";
            // Only the exact value "1" turns on the secure and impersonation settings. Any other
            // value, or none, leaves the channel with just its port and name.
            bool flag = ConfigurationManager.AppSettings["UseConnectionSettings"] == "1";
            if (flag)
            {
                Trace.WriteLine("Use custom settings in channel");
                hashTable["secure"] = true;
                // A server channel impersonates callers, while a client channel sets the
                // impersonation level it grants.
                if (isServer)
                {
                    hashTable["impersonate"] = true;
                }
                else
                {
                    string str = ConfigurationManager.AppSettings["ImpersonationLevel"];
                    if (str != null)
                    {
                        str = str.ToLower();
                    }
                    Trace.WriteLine("Use impersonationLevel in client: " + str);
                    // The level name is matched without regard to case. A missing or unrecognized
                    // value falls to Delegation.
                    switch (str)
                    {
                        case "anonymous":
                            hashTable["tokenImpersonationLevel"] = TokenImpersonationLevel.Anonymous;
                            break;
                        case "delegation":
                            hashTable["tokenImpersonationLevel"] = TokenImpersonationLevel.Delegation;
                            break;
                        case "identification":
                            hashTable["tokenImpersonationLevel"] = TokenImpersonationLevel.Identification;
                            break;
                        case "impersonation":
                            hashTable["tokenImpersonationLevel"] = TokenImpersonationLevel.Impersonation;
                            break;
                        case "none":
                            hashTable["tokenImpersonationLevel"] = TokenImpersonationLevel.None;
                            break;
                        default:
                            hashTable["tokenImpersonationLevel"] = TokenImpersonationLevel.Delegation;
                            break;
                    }
                }
            }
            Hashtable objStateDictionary = new Hashtable();
            BinaryClientFormatterSinkProvider provider = new BinaryClientFormatterSinkProvider();
            BinaryServerFormatterSinkProvider sinkProvider = new BinaryServerFormatterSinkProvider(objStateDictionary, null);
            // Full lets the server-side binary formatter deserialize the full range of types,
            // including object references sent back across the channel.
            sinkProvider.TypeFilterLevel = TypeFilterLevel.Full;
            IChannel channel = null;
            // Protocol matching ignores case. Only tcp and http are accepted, and any other name
            // throws with the protocol in the message arguments.
            switch (protocol.ToLower())
            {
                case "tcp":
                    try
                    {
                        channel = new TcpChannel(hashTable, provider, sinkProvider);
                    }
                    catch (Exception)
                    {
                        // A channel that fails to open, for example because the port is in use,
                        // becomes an FxException without the original exception attached.
                        throw new FxException("!strExceptionNoOpenChannel");
                    }
                    break;
                case "http":
                    try
                    {
                        channel = new HttpChannel(hashTable, provider, sinkProvider);
                    }
                    catch (Exception)
                    {
                        throw new FxException("!strExceptionNoOpenChannel");
                    }
                    break;
                default:
                    throw new FxException("!strExceptionWrongProtocol", new object[] { protocol });
            }
            Trace.WriteLine("--> Register " + protocol.ToLower() + " channel: " + channel);
            try
            {
                bool flag2 = false;
                // ensureSecurity is true when the setting is "1" or absent or empty, and false for
                // any other value.
                flag2 = (ConfigurationManager.AppSettings["DefaultRegisterChannelParam"] == "1") || string.IsNullOrEmpty(ConfigurationManager.AppSettings["DefaultRegisterChannelParam"]);
                Trace.WriteLine("Ensure security in channel: " + flag2);
                ChannelServices.RegisterChannel(channel, flag2);
            }
            catch (Exception innerException)
            {
                Trace.WriteLine("--> Error registering " + protocol.ToLower() + " channel: " + innerException.Message);
                throw innerException;
            }
        }

        public static void UnregisterChannel(string protocol, int port)
        {
            // Ignores the protocol and port arguments and removes the first channel in the
            // registered list, if any.
            if ((ChannelServices.RegisteredChannels != null) && (ChannelServices.RegisteredChannels.Length > 0))
            {
                Trace.WriteLine("--> Unregister TCP channel: " + ChannelServices.RegisteredChannels[0]);
                try
                {
                    ChannelServices.UnregisterChannel(ChannelServices.RegisteredChannels[0]);
                }
                catch (Exception exception)
                {
                    Trace.WriteLine("--> Error unregistering TCP channel: " + exception.Message);
                    throw exception;
                }
            }
        }
    }
}
