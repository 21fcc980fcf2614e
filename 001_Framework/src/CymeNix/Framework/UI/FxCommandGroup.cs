/*
 * Ties a list of FxObject instances to the commands of their common base class and keeps a
 * snapshot of each command's properties. Setting Objects detaches the shared handler from the old
 * objects, works out the class, and gets the command list from the subclass through
 * GetCommandGroup. It then attaches the handler to each object's change events and takes the first
 * snapshot. When any object raises one of those events, every command is re-evaluated, and
 * CommandPropertiesChanged fires once for each command that differs.
 */
using System;
using System.Collections;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.UI
{

public abstract class FxCommandGroup
{
    /// <summary>
    /// Common base class of the objects, taken from FxClassInfo.GetCommonBase.
    /// </summary>
    private FxClassInfo classInfo;
    private IList objects;        // of FxObject
    private EventHandler objectsChanged;

    private IList commands;       // of FxClassCommandInfo
    /// <summary>
    /// Runs parallel to commands: entry i is the last snapshot of commands[i] over all objects, and
    /// Invoke takes its caption from here.
    /// </summary>
    private FxCommandProperties[] commandProperties;
    private EventHandler objectCommandPropertiesChanged;
    private FxCommandPropertiesChangedEventHandler commandPropertiesChanged;

    /// <summary>
    /// The handler is kept in a field so that the same delegate is attached to and detached from
    /// every object.
    /// </summary>
    public FxCommandGroup()
    {
        objectCommandPropertiesChanged = new EventHandler(ObjectCommandPropertiesChanged);
    }

    /// <summary>
    /// Setting Objects here runs SetObjects, and with it the subclass's GetCommandGroup, from
    /// inside the base constructor.
    /// </summary>
    public FxCommandGroup(FxObject _object)
    {
        objectCommandPropertiesChanged = new EventHandler(ObjectCommandPropertiesChanged);
        ArrayList objects = new ArrayList();
        objects.Add(_object);
        Objects = objects;
    }

    public FxClassInfo ClassInfo
    {
        get { return classInfo; }
    }

    public IList Objects
    {
        get {return objects;}
        // Assigning the same list reference does nothing, so changes made inside that list are
        // picked up only through RefreshObjects.
        set
        {
            if (objects != value) 
                SetObjects(value);
        }
    }

    /// <summary>
    /// The order matters. Handlers are removed from the old objects using the old command list
    /// before that list is replaced. Then the new objects are wired up, and ObjectsChanged fires
    /// last, even when the new list is null or has no common class.
    /// </summary>
    private void SetObjects(IList value)
    {
        if (objects != null && classInfo != null)
        {
            for (int i = 0; i < commands.Count; i++)
            {
                FxClassCommandInfo clci = (FxClassCommandInfo) commands[i];
                foreach (FxObject instance in objects)
                {
                    // A command that has a combined CommandPropertiesChanged event is watched
                    // through that event alone; otherwise each individual change event it declares
                    // is used. The attach loop below makes the same choice, so removal matches
                    // attachment.
                    if (clci.CommandPropertiesChangedEvent != null)
                        clci.CommandPropertiesChangedEvent.RemoveEventHandler(instance, objectCommandPropertiesChanged);
                    else
                    {
                        if (clci.CommandVisibleChangedEvent != null)
                            clci.CommandVisibleChangedEvent.RemoveEventHandler(instance, objectCommandPropertiesChanged);
                        if (clci.CommandEnabledChangedEvent != null)
                            clci.CommandEnabledChangedEvent.RemoveEventHandler(instance, objectCommandPropertiesChanged);
                        if (clci.CommandStateChangedEvent != null)
                            clci.CommandStateChangedEvent.RemoveEventHandler(instance, objectCommandPropertiesChanged);
                        if (clci.CommandCaptionChangedEvent != null)
                            clci.CommandCaptionChangedEvent.RemoveEventHandler(instance, objectCommandPropertiesChanged);
                        if (clci.CommandForeColorChangedEvent != null)
                            clci.CommandForeColorChangedEvent.RemoveEventHandler(instance, objectCommandPropertiesChanged);
                    }
                }
            }

            // Cleared so that a null list, or a list with no common class, leaves no stale
            // commands behind.
            commands = null;
            commandProperties = null;
        }
        objects = value;

        if (objects != null)
        {
            classInfo = FxClassInfo.GetCommonBase(objects);
            if (classInfo != null)
            {
                // This is the only step that depends on the subclass: it picks which of the
                // class's commands the group shows.
                commands = GetCommandGroup(classInfo.ClientSessionInfo);
                commandProperties = new FxCommandProperties[commands.Count];
                for (int i = 0; i < commands.Count; i++)
                {
                    FxClassCommandInfo fcci = (FxClassCommandInfo) commands[i];
                    foreach (FxObject instance in objects)
                    {
                        if (fcci.CommandPropertiesChangedEvent != null)
                            fcci.CommandPropertiesChangedEvent.AddEventHandler(instance, objectCommandPropertiesChanged);
                        else
                        {
                            if (fcci.CommandVisibleChangedEvent != null)
                                fcci.CommandVisibleChangedEvent.AddEventHandler(instance, objectCommandPropertiesChanged);
                            if (fcci.CommandEnabledChangedEvent != null)
                                fcci.CommandEnabledChangedEvent.AddEventHandler(instance, objectCommandPropertiesChanged);
                            if (fcci.CommandStateChangedEvent != null)
                                fcci.CommandStateChangedEvent.AddEventHandler(instance, objectCommandPropertiesChanged);
                            if (fcci.CommandCaptionChangedEvent != null)
                                fcci.CommandCaptionChangedEvent.AddEventHandler(instance, objectCommandPropertiesChanged);
                            if (fcci.CommandForeColorChangedEvent != null)
                                fcci.CommandForeColorChangedEvent.AddEventHandler(instance, objectCommandPropertiesChanged);
                        }
                    }

                    // The first snapshot, taken across all objects together, which later changes
                    // are compared against.
                    commandProperties[i] = fcci.GetProperties(objects);
                }
            }
        }

        if (objectsChanged != null)
            objectsChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Rebuilds commands, subscriptions and snapshots for the current list, for subclass settings
    /// such as Editor and Section that change the command choice.
    /// </summary>
    protected void RefreshObjects()
    {
        SetObjects(objects);
    }

    public event EventHandler ObjectsChanged 
    { 
        add {objectsChanged += value;} 
        remove {objectsChanged -= value;} 
    }

    public IList Commands {get {return commands;}}
    public IList CommandProperties {get {return commandProperties;}}

    /// <summary>
    /// An event from any object re-reads every command, not only the one that changed. Properties
    /// are compared with Equals, and only entries that differ are stored and announced. Example: if
    /// only command 2 differs, one event goes out with CommandIndex 2 and its new properties.
    /// </summary>
    private void ObjectCommandPropertiesChanged(Object sender, EventArgs args)
    {
        for (int i = 0; i < commands.Count; i++)
        {
            FxClassCommandInfo clci = (FxClassCommandInfo) commands[i];
            FxCommandProperties commandProps = clci.GetProperties(objects);
            if (!commandProperties[i].Equals(commandProps))
            {
                commandProperties[i] = commandProps;

                FxFramework.Framework.FireEvent(commandPropertiesChanged,
                    this, new FxCommandPropertiesChangedEventArgs(i, commandProps));
            }
        }
    }

    public event FxCommandPropertiesChangedEventHandler CommandPropertiesChanged
    {
        add {commandPropertiesChanged += value;}
        remove {commandPropertiesChanged -= value;}
    }

    /// <summary>
    /// commandIndex must be a valid index into Commands. The stored snapshot's caption is passed
    /// along, and the Exception returned by the command info's Invoke is handed back to the caller.
    /// </summary>
    public Exception Invoke(int commandIndex, Object state)
    {
        return ((FxClassCommandInfo) commands[commandIndex]).Invoke(
            commandProperties[commandIndex].Caption, objects, state);
    }

    /// <summary>
    /// Must return a list of FxClassCommandInfo; its count sets the size of commandProperties.
    /// </summary>
    protected abstract IList GetCommandGroup(FxClientClassSessionInfo clientSessionInfo);
}

/// <summary>
/// Carries the index into Commands of the command that changed, together with its new properties.
/// </summary>
[Serializable]
public class FxCommandPropertiesChangedEventArgs : EventArgs
{
    private int commandIndex;
    private FxCommandProperties commandProperties;

    public FxCommandPropertiesChangedEventArgs(int commandIndex, FxCommandProperties commandProperties)
    {
        this.commandIndex = commandIndex;
        this.commandProperties = commandProperties;
    }

    public int CommandIndex
    {
        get {return commandIndex;}
        set {commandIndex = value;}
    }

    public FxCommandProperties CommandProperties
    {
        get {return commandProperties;}
        set {commandProperties = value;}
    }
}

public class FxToolBar : FxCommandGroup
{
    public FxToolBar()
        : base()
    {

    }

    public FxToolBar(FxObject _object) :
        base(_object)
    {

    }

    protected override IList GetCommandGroup(FxClientClassSessionInfo clientSessionInfo)
    {
        return clientSessionInfo.ToolBarCommands;
    }
}

public class FxCommandPalette : FxCommandGroup
{
    /// <summary>
    /// Only stored and announced through UseAlternateCommandPaletteChanged; it does not change the
    /// command list in this class.
    /// </summary>
    private bool useAlternateCommandPalette = false;
    private EventHandler useAlternateCommandPaletteChanged;

    public FxCommandPalette()
        : base()
    {

    }

    public FxCommandPalette(FxObject _object) :
        base(_object)
    {

    }

    public bool UseAlternateCommandPalette
    {
        get {return useAlternateCommandPalette;}
        set 
        {
            if (useAlternateCommandPalette != value)
            {
                useAlternateCommandPalette = value;
                if (useAlternateCommandPaletteChanged != null)
                    useAlternateCommandPaletteChanged(this, EventArgs.Empty);
            }
        }
    }

    public event EventHandler UseAlternateCommandPaletteChanged
    {
        add {useAlternateCommandPaletteChanged += value;}
        remove {useAlternateCommandPaletteChanged -= value;}
    }

    protected override IList GetCommandGroup(FxClientClassSessionInfo clientSessionInfo)
    {
        return clientSessionInfo.CommandPaletteCommands;
    }
}

public class FxCommandPanel : FxCommandGroup
{
    private bool editor;
    private String section;

    public FxCommandPanel()
    {

    }

    public FxCommandPanel(bool editor, String section)
    {
        this.editor = editor;
        this.section = section;
    }

    /// <summary>
    /// Keeps the section's commands whose Sites flags include the chosen site: EditSearchResults
    /// when editor is set, otherwise SearchResults. Example: a command marked SearchResults |
    /// EditSearchResults appears in both modes.
    /// </summary>
    protected override IList GetCommandGroup(FxClientClassSessionInfo clientSessionInfo)
    {
        IList commands = clientSessionInfo.GetSection(section).Commands;
        IList result = new ArrayList();
        FxCommandSites site = editor ? FxCommandSites.EditSearchResults : FxCommandSites.SearchResults;

        foreach (FxClassCommandInfo command in commands)
            if ((command.FxCommandAttribute.Sites & site) == site)
                result.Add(command);

        return result;
    }

    /// <summary>
    /// A new value rebuilds the command list and subscriptions through RefreshObjects; assigning
    /// the current value does nothing.
    /// </summary>
    public bool Editor
    {
        get {return editor;}
        set
        {
            if (editor != value)
            {
                editor = value;
                RefreshObjects();
            }
        }
    }

    /// <summary>
    /// Works the same way as Editor: a different section name triggers RefreshObjects, which picks
    /// commands from that section.
    /// </summary>
    public String Section
    {
        get {return section;}
        set
        {
            if (section != value)
            {
                section = value;
                RefreshObjects();
            }
        }
    }
}

}
