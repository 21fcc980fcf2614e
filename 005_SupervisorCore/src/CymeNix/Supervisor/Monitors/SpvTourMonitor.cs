/*
 * Persists a monitor tour in the MonitorTour table: a set of monitor configurations that link back
 * to it through their Tour reference, a change interval, a select-all flag, a view reference and a
 * template flag. The scalar values travel through GetObjectData and the serialization constructor.
 * The configurations collection is not written to the stream; it is rebuilt from the class
 * metadata when deserializing. The scalar setters act only on a real change, calling SetDirty and,
 * for all but IsSavedAsTemplate, raising a matching change event. GetPropertyValue and
 * SetPropertyValue give name-based access to the same properties and pass unknown names to the
 * base class, and Validate rejects a tour that has no configurations.
 */
using System;
using CymeNix.Framework;
using CymeNix.Framework.Database;
using CymeNix.Framework.UI;
using System.Runtime.Serialization;

namespace CymeNix.Supervisor.Monitors
{
    [Serializable]
    [FxClass(TableName = "MonitorTour", FormHeight = 500,
        CanFilter = true, EscToCancel = true)]
    public class SpvTourMonitor : FxDBObject
    {
        #region Variables

        /// <summary>
        /// Collection of SpvMonitorConfigurationTour links. GetObjectData does not write it, and
        /// InitCollectionFromObject rebuilds it when deserializing.
        /// </summary>
        private FxCollection configurations;

        private bool isSavedAsTemplate;
        /// <summary>
        /// Default interval, kept until a stored or assigned value replaces it.
        /// </summary>
        private int timeToChange = 60;
        private bool selectAllConfigurations = true;
        private FxReference view;
        #endregion

        #region Events

        /// <summary>
        /// Each event is raised by its setter only when the value actually changes;
        /// IsSavedAsTemplate has no event.
        /// </summary>
        public event EventHandler TimeToChangeChanged;
        public event EventHandler SelectAllConfigurationsChanged;
        public event EventHandler ViewChanged;
        #endregion

        #region Serialization

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Configurations is not written here; the deserialization constructor rebuilds it
            // instead.
            info.AddValue("TimeToChange", TimeToChange, typeof(int));
            info.AddValue("IsSavedAsTemplate", IsSavedAsTemplate, typeof(bool));
            info.AddValue("SelectAllConfigurations", SelectAllConfigurations, typeof(bool));
            info.AddValue("View", View, typeof(FxReference));
        }

        public SpvTourMonitor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info != null)
            {
                // The collection is set up from the class metadata first, before the scalar values
                // are restored through their setters.
                InitCollectionFromObject(typeof(SpvTourMonitor), "Configurations");

                // Values are assigned through the setters, so one that differs from the field
                // default goes through SetDirty. For example, a stored TimeToChange of 30 differs
                // from the default 60.
                TimeToChange = (int)info.GetValue("TimeToChange", typeof(int));
                IsSavedAsTemplate = (bool)info.GetValue("IsSavedAsTemplate", typeof(bool));
                SelectAllConfigurations = (bool)info.GetValue("SelectAllConfigurations", typeof(bool));
                View = info.GetValue("View", typeof(FxReference)) as FxReference;
            }

            // Runs as the final step, whether or not info was null.
            AfterSerializeConstructor(info, typeof(SpvTourMonitor));
        }

        #endregion

        #region Constructors

        public SpvTourMonitor()
            : base()
        {
        }

        #endregion

        #region Properties

        [FxProperty(Section = "!strPropertySpvCamerasConfigurationPanelMonitorConfigurationLabel",
                                ReferencedClass = typeof(SpvMonitorConfigurationTour),
                                ReferencedProperty = "Tour", SelectionProperty = "ConfigurationMonitor",
                                Mesh = true, MatrixCommands = FxMatrixCommands.None,
                                Wrapper = FxPropertyWrapperStyle.GroupBox, Sites = FxPropertySites.All)]
        public FxCollection Configurations
        {
            get { return configurations; }
            // The setter only swaps the reference; it makes no SetDirty call and raises no event.
            set { configurations = value; }
        }

        [FxProperty(NoUI = true, NoDB = true)]
        public FxCollection SelectedConfigurations
        {
            get
            {
                // Returns null when there is no configurations collection. Otherwise every read
                // runs GetSelectedObjects and GetObjects again to load the selection.
                FxCollection col = null;

                if (configurations != null)
                {
                    col = configurations.GetSelectedObjects(true);
                    col.GetObjects();
                }

                return col;
            }
        }

        [FxProperty(NoUI = true, NoDB = true)]
        public FxCollection SelectedTourConfigurations
        {
            get
            {
                // Every read builds a fresh collection and queries each
                // SpvMonitorConfigurationTour whose Tour equals this object, without using the
                // configurations field.
                FxCollection col = new FxCollection(typeof(SpvMonitorConfigurationTour));
                col.AddCondition("Tour", FxOperator.Equal, this);
                col.GetObjects();
                return col;
            }
        }

        public int TimeToChange
        {
            get { return timeToChange; }
            set 
            {
                // Equal values are ignored, so setting the current value neither marks the object
                // dirty nor raises TimeToChangeChanged.
                if (timeToChange != value)
                {
                    timeToChange = value;
                    SetDirty();

                    if (TimeToChangeChanged != null)
                    {
                        TimeToChangeChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public bool SelectAllConfigurations
        {
            get { return selectAllConfigurations; }
            set 
            {
                if (selectAllConfigurations != value)
                {
                    selectAllConfigurations = value;
                    SetDirty();

                    if (SelectAllConfigurationsChanged != null)
                    {
                        SelectAllConfigurationsChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        [FxProperty(NoUI = true)]
        public bool IsSavedAsTemplate
        {
            get { return isSavedAsTemplate; }
            set
            {
                if (isSavedAsTemplate != value)
                {
                    isSavedAsTemplate = value;
                    SetDirty();
                }
            }
        }

        [FxProperty(ReferencedClass = typeof(SpvView), NoUI = true)]
        public FxReference View
        {
            get { return view; }
            set
            {
                // Object.Equals treats two nulls as equal and otherwise uses the reference's own
                // Equals, so an equal but distinct FxReference does not count as a change.
                if (!Object.Equals(view, value))
                {
                    view = value;
                    SetDirty();

                    if (ViewChanged != null)
                    {
                        ViewChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        #endregion

        #region Public methods

        public override FxException Validate(bool throwException)
        {
            // The base check runs with throwing disabled, so its error and this class's own check
            // are raised, if at all, in one place below.
            FxException ret = base.Validate(false);

            if (ret == null)
            {
                // Adds the loaded objects (zero when none are loaded) to the objects added but not
                // yet saved. For example, 0 loaded and 1 new gives 1 and passes, while 0 and 0
                // fails.
                int tempInt = (configurations.Objects == null)? 0 : configurations.Objects.Count;
                tempInt += configurations.NewObjectCount;

                if (tempInt < 1)
                {
                    ret = new FxException("!strExceptionEmptyMonitorTour");
                }
            }

            if (ret != null)
            {
                // Pending changes are discarded before the exception is thrown; with
                // throwException false, the error is only returned.
                if (throwException)
                {
                    DiscardChanges();
                    throw ret;
                }
            }

            return ret;
        }
        #endregion

        public override object GetPropertyValue(string property, ref bool find)
        {
            // Known names are answered here with find left true. Any other name resets find and
            // goes to the base class, which sets find itself.
            find = true;
            object ret = null;

            switch (property)
            {
                case "Configurations":
                    ret = Configurations;
                    break;
                case "TimeToChange":
                    ret = TimeToChange;
                    break;
                case "IsSavedAsTemplate":
                    ret = IsSavedAsTemplate;
                    break;
                case "SelectAllConfigurations":
                    ret = SelectAllConfigurations;
                    break;
                case "View":
                    ret = View;
                    break;
                default:
                    find = false;
                    break;
            }

            if (!find)
            {
                ret = base.GetPropertyValue(property, ref find);
            }

            return ret;
        }

        public override bool SetPropertyValue(string property, object value)
        {
            // Returns true when this class or the base handles the name. The casts throw when
            // value has another type, and casting null to int or bool throws as well.
            bool ret = true;

            switch (property)
            {
                case "Configurations":
                    Configurations = (FxCollection)value;
                    break;
                case "TimeToChange":
                    TimeToChange = (int)value;
                    break;
                case "IsSavedAsTemplate":
                    IsSavedAsTemplate = (bool)value;
                    break;
                case "SelectAllConfigurations":
                    SelectAllConfigurations = (bool)value;
                    break;
                case "View":
                    View = (FxReference)value;
                    break;
                default:
                    ret = false;
                    break;
            }

            if (!ret)
            {
                ret = base.SetPropertyValue(property, value);
            }

            return ret;
        }
    }
}
