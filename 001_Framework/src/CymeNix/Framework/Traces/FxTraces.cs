using System;
using System.Diagnostics;
using System.Xml;
using System.Windows.Forms;
using System.Reflection;

namespace CymeNix.Framework.Traces
{

/// <summary>
/// Trace flags for the application, read once at construction. Boolean flags default to false and
/// level switches to "Off" unless configuration sets them.
/// </summary>
public class FxTraces
{
    #region traces properties

    /// <summary>
    /// Scans the executable's .config file. An attribute whose value exactly matches a public
    /// property name of this class selects that property, and the attribute right after it supplies
    /// the value. For example, an element with attributes key="TraceQueries" value="1" sets
    /// TraceQueries to true.
    /// </summary>
    public FxTraces()
    {
        try
        {
            string fileName = Application.ExecutablePath + ".config";
            using (XmlTextReader reader = new XmlTextReader(fileName))
            {
                // External resources referenced by the file are not resolved.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    XmlNodeType nodeType = reader.NodeType;
                    if (nodeType == XmlNodeType.Element && reader.HasAttributes)
                    {
                        for (int i = 0 ; i < reader.AttributeCount ; i++)
                        {
                            reader.MoveToAttribute(i);
                            PropertyInfo fxt = typeof(FxTraces).GetProperty(reader.Value);
                            if (fxt != null)
                            {
                                reader.MoveToAttribute(i + 1);
                                // "0" and "1" become booleans, and the four level names become a
                                // switch. Any other value leaves the property as it was. A value
                                // of the wrong kind for the property throws from SetValue and
                                // lands in the catch below.
                                switch (reader.Value.ToLower())
                                {
                                    case "0":
                                        fxt.SetValue(this, false, null);
                                        break;
                                    case "1":
                                        fxt.SetValue(this, true, null);
                                        break;
                                    case "warning":
                                    case "error":
                                    case "info":
                                    case "verbose":
                                        fxt.SetValue(this, new FxTraceSwitch(reader.Value.ToLower()), null);
                                        break;
                                }
                                // Only the first matching attribute of each element is used.
                                break;
                            }
                        }
                    }
                }
            }
        }
        catch
        {
            // If reading fails at any point, such as a missing file, bad XML or a type mismatch,
            // every flag is re-read from the System.Diagnostics switch of the same name. This
            // overwrites any value already taken from the file.
            traceSerialization = new BooleanSwitch("TraceSerialization", null).Enabled;
            saveUnhandledExceptionAsEvent = new BooleanSwitch("SaveUnhandledExceptionAsEvent", null).Enabled;
            traceTicks = new BooleanSwitch("TraceTicks", null).Enabled;
            traceEventInvocation = new BooleanSwitch("TraceEventInvocation", null).Enabled;
            saveProgrammerEvent = new BooleanSwitch("SaveProgrammerEvent", null).Enabled;
            traceThreads = new BooleanSwitch("TraceThreads", null).Enabled;
            traceToLogFile = new BooleanSwitch("TraceToLogFile", null).Enabled;
            traceToConsoleWindow = new BooleanSwitch("TraceToConsoleWindow", null).Enabled;
            traceSelects = new BooleanSwitch("TraceSelects", null).Enabled;
            traceAccessRights = new BooleanSwitch("TraceAccessRights", null).Enabled;
            traceQueries = new BooleanSwitch("TraceQueries", null).Enabled;
            traceReflection = new BooleanSwitch("TraceReflection", null).Enabled;
            traceConnections = new BooleanSwitch("TraceConnections", null).Enabled;
            traceConnectionTimes = new BooleanSwitch("TraceConnectionTimes", null).Enabled;
            // Level switches here receive TraceLevel names such as "Warning", capitalised, whereas
            // the file path passes lower-case names.
            traceQueryExecution = new FxTraceSwitch(new TraceSwitch("TraceQueryExecution", null).Level.ToString());
            traceHTTP = new FxTraceSwitch(new TraceSwitch("TraceHTTP", null).Level.ToString());
            traceRowSelectionSwitch = new BooleanSwitch("TraceRowSelection", null).Enabled;
            traceFocus = new BooleanSwitch("TraceFocus", null).Enabled;
            traceScript = new BooleanSwitch("TraceScript", null).Enabled;
            traceObjectCache = new FxTraceSwitch(new TraceSwitch("TraceObjectCache", null).Level.ToString());
            traceCameraInfo = new BooleanSwitch("TraceCameraInfo", null).Enabled;
            traceVAVListenerInfo = new FxTraceSwitch(new TraceSwitch("TraceVAVListenerInfo", null).Level.ToString());
            traceCollectionChanges = new FxTraceSwitch(new TraceSwitch("TraceCollectionChanges", null).Level.ToString());
            traceCollectionEditing = new FxTraceSwitch(new TraceSwitch("TraceCollectionEditing", null).Level.ToString());
            tracePatrols = new BooleanSwitch("TracePatrols", null).Enabled;
            traceMonitorTouring = new BooleanSwitch("TraceMonitorTouring", null).Enabled;
            traceUpgrades = new BooleanSwitch("TraceUpgrades", null).Enabled;
            traceVideoDownloads = new BooleanSwitch("TraceVideoDownloads", null).Enabled;
            traceCamerasInfoDownload = new BooleanSwitch("TraceCamerasInfoDownload", null).Enabled;
            traceConfigurationDownload = new BooleanSwitch("TraceConfigurationDownload", null).Enabled;
            traceDataFromServerToClient = new BooleanSwitch("TraceDataFromServerToClient", null).Enabled;
            traceMPlayer = new BooleanSwitch("TraceMPlayer", null).Enabled;
            traceAudio = new BooleanSwitch("TraceAudio", null).Enabled;
            traceUploadAnswer = new BooleanSwitch("TraceUploadAnswer", null).Enabled;
            traceMail = new BooleanSwitch("TraceMail", null).Enabled;
        }
    }

    private bool traceSerialization, saveUnhandledExceptionAsEvent, traceTicks, traceEventInvocation,
        saveProgrammerEvent, traceThreads, traceToLogFile, traceToConsoleWindow, traceSelects,
        traceAccessRights, traceQueries, traceReflection, traceConnections, traceConnectionTimes,
        traceRowSelectionSwitch, traceFocus, traceScript, traceCameraInfo, tracePatrols, traceMonitorTouring,
        traceUpgrades, traceVideoDownloads, traceCamerasInfoDownload, traceConfigurationDownload,
        traceDataFromServerToClient, traceMPlayer, traceAudio, traceMail, traceUploadAnswer;

    /// <summary>
    /// Level switches start as "Off", so they are not null when the file omits them.
    /// </summary>
    private FxTraceSwitch traceQueryExecution = new FxTraceSwitch("Off"), traceHTTP = new FxTraceSwitch("Off"), traceObjectCache = new FxTraceSwitch("Off"),
        traceVAVListenerInfo = new FxTraceSwitch("Off"), traceCollectionChanges = new FxTraceSwitch("Off"), traceCollectionEditing = new FxTraceSwitch("Off");

    public bool TraceSerialization
    {
        get { return traceSerialization; }
        set { traceSerialization = value; }
    }

    public bool SaveUnhandledExceptionAsEvent
    {
        get { return saveUnhandledExceptionAsEvent; }
        set { saveUnhandledExceptionAsEvent = value; }
    }

    public bool TraceTicks
    {
        get { return traceTicks; }
        set { traceTicks = value; }
    }

    public bool TraceEventInvocation
    {
        set { traceEventInvocation = value; }
        get { return traceEventInvocation; }
    }

    public bool SaveProgrammerEvent
    {
        get { return saveProgrammerEvent; }
        set { saveProgrammerEvent = value; }
    }

    public bool TraceThreads
    {
        get { return traceThreads; }
        set { traceThreads = value; }
    }

    public bool TraceToLogFile
    {
        get { return traceToLogFile; }
        set { traceToLogFile = value; }
    }

    public bool TraceToConsoleWindow
    {
        get { return traceToConsoleWindow; }
        set { traceToConsoleWindow = value; }
    }

    public bool TraceSelects
    {
        get { return traceSelects; }
        set { traceSelects = value; }
    }

    public bool TraceAccessRights
    {
        get { return traceAccessRights; }
        set { traceAccessRights = value; }
    }

    public bool TraceQueries
    {
        get { return traceQueries; }
        set { traceQueries = value; }
    }

    public bool TraceReflection
    {
        get { return traceReflection; }
        set { traceReflection = value; }
    }

    public bool TraceConnections
    {
        get { return traceConnections; }
        set { traceConnections = value; }
    }

    public bool TraceConnectionTimes
    {
        get { return traceConnectionTimes; }
        set { traceConnectionTimes = value; }
    }

    public FxTraceSwitch TraceQueryExecution
    {
        get { return traceQueryExecution; }
        set { traceQueryExecution = value; }
    }

    public FxTraceSwitch TraceHTTP
    {
        get { return traceHTTP; }
        set { traceHTTP = value; }
    }

    public bool TraceRowSelection
    {
        // The backing field's name differs, but both the file scan and the fallback use the name
        // TraceRowSelection.
        get { return traceRowSelectionSwitch; }
        set { traceRowSelectionSwitch = value; }
    }

    public bool TraceFocus
    {
        get { return traceFocus; }
        set { traceFocus = value; }
    }

    public bool TraceScript
    {
        get { return traceScript; }
        set { traceScript = value; }
    }

    public FxTraceSwitch TraceObjectCache
    {
        get { return traceObjectCache; }
        set { traceObjectCache = value; }
    }

    public bool TraceCameraInfo
    {
        get { return traceCameraInfo; }
        set { traceCameraInfo = value; }
    }

    public FxTraceSwitch TraceVAVListenerInfo
    {
        get { return traceVAVListenerInfo; }
        set { traceVAVListenerInfo = value; }
    }

    public FxTraceSwitch TraceCollectionChanges
    {
        get { return traceCollectionChanges; }
        set { traceCollectionChanges = value; }
    }

    public FxTraceSwitch TraceCollectionEditing
    {
        get { return traceCollectionEditing; }
        set { traceCollectionEditing = value; }
    }

    public bool TracePatrols
    {
        get { return tracePatrols; }
        set { tracePatrols = value; }
    }

    public bool TraceMonitorTouring
    {
        get { return traceMonitorTouring; }
        set { traceMonitorTouring = value; }
    }

    public bool TraceUpgrades
    {
        get { return traceUpgrades; }
        set { traceUpgrades = value; }
    }

    public bool TraceVideoDownloads
    {
        get { return traceVideoDownloads; }
        set { traceVideoDownloads = value; }
    }

    public bool TraceCamerasInfoDownload
    {
        get { return traceCamerasInfoDownload; }
        set { traceCamerasInfoDownload = value; }
    }

    public bool TraceConfigurationDownload
    {
        get { return traceConfigurationDownload; }
        set { traceConfigurationDownload = value; }
    }

    public bool TraceDataFromServerToClient
    {
        get { return traceDataFromServerToClient; }
        set { traceDataFromServerToClient = value; }
    }

    public bool TraceMPlayer
    {
        get { return traceMPlayer; }
        set { traceMPlayer = value; }
    }

    public bool TraceAudio
    {
        get { return traceAudio; }
        set { traceAudio = value; }
    }

    public bool TraceMail
    {
        get { return traceMail; }
        set { traceMail = value; }
    }

    public bool TraceUploadAnswer
    {
        get { return traceUploadAnswer; }
        set { traceUploadAnswer = value; }
    }

    #endregion
}

}
