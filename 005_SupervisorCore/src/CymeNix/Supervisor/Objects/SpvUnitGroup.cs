/*
 * Models a unit group stored in the UnitGroups table, linked to member units, cameras, binary
 * inputs and binary outputs through four join collections. The Selected* properties narrow those
 * collections to selected entries, and the group's connection level, operator check, state and
 * tour steps are derived from its member units. Validate requires at least one selected unit, each
 * with a group camera; Save recomputes the state from members and logs a creation event for new
 * groups, while Delete and ModifyObjectByUser log their own events. GetPropertyValue and
 * SetPropertyValue map the group's own property names and pass others to the base class.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Events;
using System.ComponentModel;
using System.Windows.Forms;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.Tour;

namespace CymeNix.Supervisor.Objects
{
    [Serializable] [FxClass(TableName = "UnitGroups", CanFilter = true, FormWidth =1000, FormHeight=660, ConfirmDeletion = true, EscToCancel = true)]
    public class SpvUnitGroup : SpvVirtualUnit
    {
        #region Serialization / Deserialization
        /// <summary>
        /// Adds nothing of its own; the link collections are re-created in the deserialization
        /// constructor below.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Deserialization constructor: when info is present it re-creates the four link
        /// collections by name for this type, and AfterSerializeConstructor runs in every case,
        /// including a null info.
        /// </summary>
        public SpvUnitGroup(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info != null)
            {
                InitCollectionFromObject(typeof(SpvUnitGroup), "Units");
                InitCollectionFromObject(typeof(SpvUnitGroup), "Cameras");
                InitCollectionFromObject(typeof(SpvUnitGroup), "BinaryInputs");
                InitCollectionFromObject(typeof(SpvUnitGroup), "BinaryOutputs");
            }
            AfterSerializeConstructor(info, typeof(SpvUnitGroup));
        }
        #endregion

        #region Constructors

        public SpvUnitGroup()
        {
        }
        #endregion

        #region CanCollapse
        /// <summary>
        /// Always false, so a group is never reported as collapsible; the value is neither stored
        /// nor shown in the UI.
        /// </summary>
        [FxProperty(NoDB=true, NoUI=true)]
        public override bool CanCollapse
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Units
        /// <summary>
        /// Join rows linking this group to its member units; it may be null, and SelectedUnits,
        /// GetChildren and Save test for that before querying it.
        /// </summary>
        private FxCollection units;

        [FxProperty(Section = "", ReferencedClass = typeof(SpvUnitGroupSingleUnit), ReferencedProperty = "UnitGroup", SelectionProperty = "Unit", Mesh = true, MatrixCommands = FxMatrixCommands.Remove | FxMatrixCommands.Modify,
        Sites = FxPropertySites.View | FxPropertySites.Search)]
        public FxCollection Units
        {
            get
            {
                return units;
            }
            set
            {
                units = value;
            }
        }
        #endregion

        #region UnitsSelection
        /// <summary>
        /// Filter-and-selection object for choosing member units, created on first read so the
        /// getter never returns null; the setter raises UnitsSelectionChanged only when a different
        /// instance is assigned.
        /// </summary>
        private SpvFilterAndSelection unitsSelection;
        public event EventHandler UnitsSelectionChanged;
        [FxProperty(NoDB = true, Label = "!strPropertySpvUnitGroupSelectedUnitsLabel",
              Wrapper = FxPropertyWrapperStyle.AbsorbablePanel,
              Sites = FxPropertySites.Edit | FxPropertySites.Search)]
        public SpvFilterAndSelection UnitsSelection
        {
            get
            {
                if (unitsSelection == null)
                    unitsSelection = new SpvFilterAndSelection();
                return unitsSelection;
            }
            set
            {
                if (unitsSelection != value)
                {
                    unitsSelection = value;
                    if (UnitsSelectionChanged != null)
                        UnitsSelectionChanged(this, EventArgs.Empty);
                }
            }
        }
       
        /// <summary>
        /// Points the selection back at this group before the base view preparation runs, so the
        /// selection is bound to its owner by the time the view is built.
        /// </summary>
        protected override void PrepareForView()
        {
            UnitsSelection.Group = this;
            base.PrepareForView();
        }
        #endregion

        #region SelectedUnits
        /// <summary>
        /// Returns the selected entries of Units, or null when Units is null. On an edit clone
        /// GetSelectedObjects receives false and nothing is loaded; otherwise true is passed and,
        /// only in a client process, GetObjects loads the entries.
        /// </summary>
        [FxProperty( Sites = FxPropertySites.None)]
        public FxCollection SelectedUnits
        {
            get
            {
                FxCollection selUnits = null;
                if (units != null)
                {
                    selUnits = units.GetSelectedObjects(!IsEditClone);
                    if (!IsEditClone && FxFramework.IsClient)
                        selUnits.GetObjects();
                }
                return selUnits;
            }
        }


        /// <summary>
        /// Builds the list used to filter unit choices from the root's current unit selection. Only
        /// when the root selector holds objects and its filter has at least one condition does it
        /// start from the full unit object of each passed entry, then append every selector object
        /// that is not a group and not already present. It returns null unless at least one
        /// non-group selector object was seen, so a selector holding only groups yields null even
        /// when entries were passed.
        /// </summary>
        public IList UnitsFilter(IList selectedObjects)
        {
            IList realSelectedObjects = new ArrayList();
            bool hasChanged = false;
     
            // Casts the client framework's root object to SpvRoot; all selector checks below run
            // only when it is non-null.
            SpvRoot root = (SpvRoot)((FxFramework)FxFramework.Client).RootObject;
            if (root != null && root.UnitSelection.Selector.Collection.HaveObjects())
            {
                FxFilter filter = root.UnitSelection.Selector.FilterEditorAndNodeSelector.Filter;
                if (filter != null && filter.Conditions != null && filter.Conditions.Count > 0)
                {
                    if (selectedObjects != null && selectedObjects.Count > 0)
                    {
                        // Each passed entry is cast to SpvUnitGroupSingleUnit and replaced by its
                        // unit's full object, so the list holds units, the same kind as the
                        // selector entries tested with Contains below.
                        foreach (SpvUnitGroupSingleUnit obj in selectedObjects)
                            realSelectedObjects.Add(obj.Unit.GetFullObject() as SpvSingleUnit);
                    }
                    foreach (SpvVirtualUnit unit in root.UnitSelection.Selector.Collection.Objects)
                    {
                        if (unit.RealObjectType != typeof(SpvUnitGroup))
                        {
                            hasChanged = true;
                        }
                        if (unit.RealObjectType != typeof(SpvUnitGroup) && !realSelectedObjects.Contains(unit))
                            realSelectedObjects.Add(unit);
                    }
                }
            }
            if (!hasChanged)
                realSelectedObjects = null;
            return realSelectedObjects;
        }
        #endregion

        #region Cameras
        private FxCollection cameras;

        [FxProperty(Section = "!strSectionSpvUnitGroupDevices", ReferencedClass = typeof(SpvUnitGroupCamera), ReferencedProperty = "UnitGroup", SelectionProperty = "Camera",
       SelectionGroupProperty = "Unit", SelectionGroupSelection = "Units", Mesh = true, MaxPerRow = 3, MatrixCommands = FxMatrixCommands.None,
        Sites = FxPropertySites.EditOrView | FxPropertySites.Search)]
        public FxCollection Cameras
        {
            get
            {
                return cameras;
            }
            set
            {
                cameras = value;
            }
        }
        #endregion

        #region SelectedCameras

        /// <summary>
        /// Same pattern as SelectedUnits, except GetObjects runs on any instance that is not an
        /// edit clone, with no client check.
        /// </summary>
        [FxProperty( Sites = FxPropertySites.Search, Label = "")]
        public FxCollection SelectedCameras
        {
            get
            {
                FxCollection selCameras = null;
                if (cameras != null)
                {
                    selCameras = cameras.GetSelectedObjects(!IsEditClone);
                    if (!IsEditClone)
                        selCameras.GetObjects();
                }
                return selCameras;
            }
        }
        /// <summary>
        /// Overrides the base device lookup so a group reports only its selected cameras; the
        /// result is null when Cameras is null.
        /// </summary>
        public override FxCollection GetCameras()
        {
            return SelectedCameras;
        }
        #endregion

        #region BinaryInputs
        private FxCollection binaryInputs;

        [FxProperty(Section = "!strSectionSpvUnitGroupDevices", ReferencedClass = typeof(SpvUnitGroupBinaryInput), ReferencedProperty = "UnitGroup", SelectionProperty = "BinaryInput",
        SelectionGroupProperty = "Unit", SelectionGroupSelection = "Units", Mesh = true, MatrixCommands = FxMatrixCommands.None, MaxPerRow = 3,
        Sites = FxPropertySites.EditOrView | FxPropertySites.Search)]
        public FxCollection BinaryInputs
        {
            get
            {
                return binaryInputs;
            }
            set
            {
                binaryInputs = value;
            }
        }
        #endregion

        #region SelectedBinaryInputs
        /// <summary>
        /// Same pattern as SelectedCameras, applied to the binary input join rows.
        /// </summary>
        [FxProperty( Sites = FxPropertySites.Search, Label = "")]
        public FxCollection SelectedBinaryInputs
        {
            get
            {
                FxCollection selBinaryInputs = null;
                if(binaryInputs!=null)
                {
                    selBinaryInputs = binaryInputs.GetSelectedObjects(!IsEditClone);
                    if (!IsEditClone)
                       selBinaryInputs.GetObjects();
                }
                return selBinaryInputs;
            }
        }
        /// <summary>
        /// Reports only the selected binary inputs, or null when BinaryInputs is null.
        /// </summary>
        public override FxCollection GetBinaryInputs()
        {
            return SelectedBinaryInputs;
        }
        #endregion

        #region BinaryOutputs
        private FxCollection binaryOutputs;

        [FxProperty(Section = "!strSectionSpvUnitGroupDevices", ReferencedClass = typeof(SpvUnitGroupBinaryOutput), ReferencedProperty = "UnitGroup", SelectionProperty = "BinaryOutput",
        SelectionGroupProperty = "Unit", SelectionGroupSelection = "Units", Mesh = true, MatrixCommands = FxMatrixCommands.None, MaxPerRow = 3,
        Sites = FxPropertySites.EditOrView | FxPropertySites.Search)]
        public FxCollection BinaryOutputs
        {
            get
            {
                return binaryOutputs;
            }
            set
            {
                binaryOutputs = value;
            }
        }
        #endregion

        #region SelectedBinaryOutputs

        /// <summary>
        /// Same pattern as SelectedCameras, applied to the binary output join rows.
        /// </summary>
        [FxProperty( Sites = FxPropertySites.Search, Label = "")]
        public FxCollection SelectedBinaryOutputs
        {
            get
            {
                FxCollection selBinaryOutputs = null;
                if (binaryOutputs != null)
                {
                    selBinaryOutputs = binaryOutputs.GetSelectedObjects(!IsEditClone);
                    if(!IsEditClone)
                        selBinaryOutputs.GetObjects();
                }
                return selBinaryOutputs;
            }
        }
        /// <summary>
        /// Reports only the selected binary outputs, or null when BinaryOutputs is null.
        /// </summary>
        public override FxCollection GetBinaryOutputs()
        {
            return SelectedBinaryOutputs;
        }
        #endregion

        #region Children
        /// <summary>
        /// Rebuilds the tree children from the database: one SpvUnitTree per join row whose
        /// UnitGroup is this group, followed by one shared tour. The query runs only when the units
        /// field is non-null, and the result is cached in children for the Children property. With
        /// no join rows the list is empty and no tour is added.
        /// </summary>
        public override ICollection GetChildren()
        {
            ArrayList childColl = new ArrayList();

            if (units != null)
            {
                FxCollection unitCollection = new FxCollection(typeof(SpvUnitGroupSingleUnit));
                unitCollection.AddCondition("UnitGroup", FxOperator.Equal, this);
                unitCollection.GetObjects();
                if (unitCollection.HaveObjects())
                {
                    SpvUnitTree unitTree = null;
                    foreach (SpvUnitGroupSingleUnit obj in unitCollection.Objects)
                    {
                        unitTree = new SpvUnitTree(obj);
                        childColl.Add(unitTree);
                    }
                    //Add tours
                    {
                        SpvTour tour = null;
                        {
                            FxCollection tours = new FxCollection(typeof (SpvTour));
                            // A single tour named GroupTour is looked up; if none exists one is
                            // created and saved, otherwise the first match is taken as an edit
                            // clone.
                            tours.AddCondition("Name", FxOperator.Equal, "GroupTour");
                            tours.GetObjects();
                            if (!tours.HaveObjects())
                            {
                                tour = new SpvTour();
                                tour.Name = "GroupTour";
                                tour.Save();
                            }
                            else
                                tour = (SpvTour)((SpvTour) tours.Objects[0]).GetEditClone();
                            if (tour != null)
                            {
                                // The tour gets this group's steps and is added to the children,
                                // after which DiscardChanges is called on it; no Save follows the
                                // TourSteps assignment.
                                tour.TourSteps = GetTourSteps();
                                childColl.Add(tour);
                                tour.DiscardChanges();
                            }
                        }
                    }
                }
            }
            children = childColl;
            return childColl;
        }

        /// <summary>
        /// Collects the VideoTour of each selected unit after loading full unit objects, then
        /// queries SpvTourStep rows with a single Equal condition on Tour given that whole list.
        /// The local units holds SelectedUnits, not the field; the method returns null when there
        /// are no selected units.
        /// </summary>
        public FxCollection GetTourSteps()
        {
            FxCollection tourSteps = null;
            FxCollection units = SelectedUnits;
            if(units!=null)
            {
                units.GetFullObjects();
                tourSteps = new FxCollection(typeof(SpvTourStep));
                ArrayList tours = new ArrayList();
                foreach (SpvSingleUnit unit in units.Objects)
                    tours.Add(unit.VideoTour);
                tourSteps.AddCondition("Tour", FxOperator.Equal, tours);
                tourSteps.GetObjects();
            }
            return tourSteps;
        }

        /// <summary>
        /// Cache filled only by GetChildren; null until that method has run.
        /// </summary>
        private ICollection children;

        [FxProperty(NoDB = true, NoUI = true)]
        public override ICollection Children
        {
            get
            {   return children;            }
        }
        #endregion

        #region ConnectionPanel
        /// <summary>
        /// Hides the base property with a typed view; the cast succeeds when the base panel was
        /// created by CreateConnectionPanel below.
        /// </summary>
        internal new SpvUnitGroupConnectionPanel ConnectionPanel
        {
            get
            {
                return (SpvUnitGroupConnectionPanel)base.ConnectionPanel;
            }
        }

        protected override void CreateConnectionPanel()
        {
            base.ConnectionPanel = new SpvUnitGroupConnectionPanel(this);
        }

        /// <summary>
        /// Constant -1 that is neither stored nor shown; GetPropertyValue returns the same value
        /// and SetPropertyValue ignores writes to it.
        /// </summary>
        [FxProperty(NoDB = true, NoUI = true)]
        public int Patrol
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// Connection panel for a group: its properties read and write the parent's UnitsSelection
        /// and Units directly, so edits made through the panel change the group itself.
        /// </summary>
        [FxClass(UIClass = true)]
        public class SpvUnitGroupConnectionPanel : SpvVirtualUnitConnectionPanel
        {
            internal SpvUnitGroupConnectionPanel(SpvUnitGroup parent)
                : base(parent)
            {
            }

            private SpvUnitGroup Parent
            {
                get
                {
                    return (SpvUnitGroup)base.Parent;
                }
            }

            [FxProperty(MaxPerRow = 2, Wrapper = FxPropertyWrapperStyle.AbsorbablePanel)]
            public SpvFilterAndSelection Units
            {
                get
                {
                    return Parent.UnitsSelection;
                }
                set
                {
                    Parent.UnitsSelection = value;
                }
            }

            [FxProperty(MatrixCommands = FxMatrixCommands.None, Label="!strPropertySpvUnitGroupConnectionPanelUnitsLabel")]
            public new FxCollection Units2
            {
                get
                {
                    return Parent.Units;
                }
                set
                {
                    Parent.Units = value;
                }
            }

            /// <summary>
            /// Constant false.
            /// </summary>
            public bool Units2Visible
            {
                get
                {
                    return false;
                }
            }
        }
        #endregion

        #region Validate
        /// <summary>
        /// Runs base validation without throwing, then requires at least one entry in
        /// UnitsSelection.SelectedUnits and at least one group camera for every selected unit. On
        /// any failure with throwException set, pending changes are discarded before the throw;
        /// otherwise the exception is returned, or null when the group is valid.
        /// </summary>
        public override FxException Validate(bool throwException)
        {
              
            FxException ex = base.Validate(false);
            if (ex == null)
            {
                // cameraCount holds the number of selected units; a null list counts as zero.
                int cameraCount = UnitsSelection.SelectedUnits != null ? UnitsSelection.SelectedUnits.Count : 0;
                if (cameraCount  < 1)
                {
                    ex =  new FxException("!strExceptionEmptyGroup");
                }
                if (throwException && ex != null)
                {
                    DiscardChanges();
                    throw ex;
                }
                if (ex == null)
                {
                    ArrayList units = new ArrayList();
                    foreach (SpvSingleUnit unit in UnitsSelection.SelectedUnits)
                    {
                        units.Add(unit);
                    }
                    // Cameras checked are the newly inserted join rows plus current rows not
                    // marked deleted, and each one's unit is struck from the list of selected
                    // units. Example: units A and B selected, cameras only on A, so B remains and
                    // the NoCameraInUnitGroup error follows.
                    IList insertedCameras = GetInsertedObjectsOfType(typeof(SpvUnitGroupCamera));
                    IList deletedCameras = GetDeletedObjectsOfType(typeof(SpvUnitGroupCamera));
                    if (insertedCameras == null)
                        insertedCameras = new ArrayList();
                    if (cameras != null && cameras.HaveObjects())
                    {
                        foreach (SpvUnitGroupCamera cam in cameras.Objects)
                        {
                            if (deletedCameras == null || !deletedCameras.Contains(cam))
                                insertedCameras.Add(cam);
                        }
                    }
                    if (insertedCameras != null)
                    {
                        foreach (SpvUnitGroupCamera unitCam in insertedCameras)
                        {
                            SpvCamera cam = (SpvCamera)unitCam.Camera.GetFullObject();
                            if (units.Contains(cam.Unit))
                                units.Remove(cam.Unit);
                            // Stops early once every selected unit has been matched by a camera.
                            if (units.Count == 0)
                                break;
                        }
                    }
                    if (units.Count > 0)
                    {
                        ex = new FxException("!strExceptionNoCameraInUnitGroup");
                        if (throwException)
                        {
                            DiscardChanges();
                            throw ex;
                        }
                    }
                }
            }
            else
            {
                if (throwException)
                {
                    DiscardChanges();
                    throw ex;
                }
            }
            return ex;
        }
        #endregion

        #region QueryBeforeClose
        /// <summary>
        /// When the close did not come from the user and there are unsaved changes, asks whether to
        /// save; Yes with an accept button on the first viewer clicks it, and any other outcome
        /// clicks that viewer's cancel button if it has one.
        /// </summary>
        public override void QueryBeforeClose(DialogResult dialogResult, CancelEventArgs e, bool closeByUser)
        {
            if (!closeByUser && Dirty)
            {
                DialogResult result = ((FxFramework)FxFramework.Client).ApplicationMessages.ShowMessageBox("!strMessageBoxTextSpvSaveChanges", "!strMessageBoxTitleSpvSaveChanges", MessageBoxIcon.Question, MessageBoxButtons.YesNo, 5);

                if (result == DialogResult.Yes && Viewers.Count > 0 && Viewers[0] != null && ((FxObjectViewer)Viewers[0]).AcceptButton != null)
                {
                    ((FxObjectViewer)Viewers[0]).AcceptButton.PerformClick();
                }
                else
                {

                    if (((FxObjectViewer) Viewers[0]).CancelButton != null)
                        ((FxObjectViewer)Viewers[0]).CancelButton.PerformClick();
                }
            }
        }
        #endregion

        #region GetConnectionLevel
        /// <summary>
        /// Starts at administrator level and lowers it to supervisor or operator as member units
        /// report those levels; other levels leave it unchanged, and the loop stops at the first
        /// operator. Example: members reporting administrator, supervisor, administrator give
        /// supervisor.
        /// </summary>
        public override SpvUserLevel GetConnectionLevel()
        {
            SpvUserLevel level = SpvUserLevel.tadministratorlevel;
            FxCollection units = SelectedUnits;
            if (units != null)
            {
                units.GetFullObjects();
                foreach (SpvSingleUnit unit in units.Objects)
                {
                    SpvUserLevel unitLevel = unit.GetConnectionLevel();
                    switch (unitLevel)
                    {
                        case SpvUserLevel.tsupervisorlevel:
                            level = SpvUserLevel.tsupervisorlevel;
                            break;
                        case SpvUserLevel.toperatorLevel:
                            level = SpvUserLevel.toperatorLevel;
                            break;
                    }
                    if(level == SpvUserLevel.toperatorLevel)
                        break;
                }
            }
            return level;
        }
        #endregion

        #region IsOperatorConnection
        /// <summary>
        /// True as soon as one selected unit reports an operator connection; false when none does
        /// or SelectedUnits is null.
        /// </summary>
        public override bool  IsOperatorConnection()
        {
            bool levelOpCon = false;
            FxCollection units = SelectedUnits;
            if (units != null)
            {
                units.GetFullObjects();
                foreach (SpvSingleUnit unit in units.Objects)
                {
                    if (unit.IsOperatorConnection())
                    {
                        levelOpCon = true;
                        break;
                    }
                }
            }
            return levelOpCon;
        }
        #endregion

        #region SetState
        /// <summary>
        /// Unless forced, the requested state is merged with the current State through
        /// GetPriorityState; State is written only when forced or when the value differs.
        /// </summary>
        public override void SetState(SpvUnitStates newState, bool forceSet)
        {
            if(!forceSet)
                newState = GetPriorityState(newState, State);
            if(forceSet || State != (int)newState)
               State = (int) newState;
        }
        #endregion

        #region Save
        /// <summary>
        /// Derives the group state before saving: first from the in-memory Units rows not marked
        /// deleted or, when Units is null or empty, from join rows read from the database, then
        /// from inserted rows. Each member's stored State is folded in through GetPriorityState
        /// starting from Unknown, and a result that differs from State is forced through SetState.
        /// </summary>
        public override void Save(bool checkVersion)
        {
            IList insertedUnits = GetInsertedObjectsOfType(typeof(SpvUnitGroupSingleUnit));
            IList deletedUnits = GetDeletedObjectsOfType(typeof(SpvUnitGroupSingleUnit));
            SpvUnitStates state = SpvUnitStates.Unknown;

            if (Units != null && Units.HaveObjects())
            {
                foreach (SpvUnitGroupSingleUnit unitGrSingleUnit in Units.Objects)
                {
                    if ((deletedUnits == null || !deletedUnits.Contains(unitGrSingleUnit)))
                    {
                        FxDBObject unit = unitGrSingleUnit.Unit.GetDBObject();
                        state = GetPriorityState(unit.State, state);
                    }
                }
            }
            else
            {
                FxCollection unitGrSingleUnits = new FxCollection(typeof(SpvUnitGroupSingleUnit));
                unitGrSingleUnits.AddCondition("UnitGroup", FxOperator.Equal, this);
                unitGrSingleUnits.GetObjects();
                if (unitGrSingleUnits.HaveObjects())
                {
                    foreach (SpvUnitGroupSingleUnit unitGrSingleUnit in unitGrSingleUnits.Objects)
                    {
                        FxDBObject unit = unitGrSingleUnit.Unit.GetDBObject();
                        state = GetPriorityState(unit.State, state);
                    }
                }
            }

            if (insertedUnits != null)
            {
                foreach (SpvUnitGroupSingleUnit unitGrSingleUnit in insertedUnits)
                {
                    FxDBObject unit = unitGrSingleUnit.Unit.GetDBObject();
                    state = GetPriorityState(unit.State, state);
                }
            }
            if ((int)state != State)
                SetState(state, true);
            // A negative Id marks an unsaved group; it is read before base.Save so the creation
            // event below is written only for a group that was new on entry.
            bool isNew = false; 
            if (Id < 0)
                isNew = true;

            base.Save(checkVersion);
            if (isNew)
            {
                SpvUnitManagementEvent mEvent = new SpvUnitManagementEvent();
                mEvent.UnitName = Name;
                mEvent.Unit = this;
                mEvent.Name = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralCreateGroupEventName");
                mEvent.Description = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralCreateGroupEventDescription", Name, DateTime.Now);
                mEvent.State = (int)SpvUnitManagementState.Create;
                mEvent.Save();
            }
        }
        #endregion

        #region Delete
        /// <summary>
        /// Writes the deletion event before deleting, with Unit left null and the group name kept
        /// in UnitName and in the localized description.
        /// </summary>
        public override void Delete()
        {
            SpvUnitManagementEvent mEvent = new SpvUnitManagementEvent();
            mEvent.UnitName = Name;
            mEvent.Unit = null;
            mEvent.Name = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralDeleteGroupEventName");
            mEvent.Description = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralDeleteGroupEventDescription", Name, DateTime.Now);
            mEvent.State = (int)SpvUnitManagementState.Delete;
            mEvent.Save();
            base.Delete();
        }
        #endregion
        
        #region ModifyObjectByUser
        /// <summary>
        /// Only logs a modification event for this group; it saves nothing else.
        /// </summary>
        public override void ModifyObjectByUser()
        {
            SpvUnitManagementEvent mEvent = new SpvUnitManagementEvent();
            mEvent.UnitName = Name;
            mEvent.Unit = this;
            mEvent.Name = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralModifyGroupEventName");
            mEvent.Description = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralModifyGroupEventDescription", Name, DateTime.Now);
            mEvent.State = (int)SpvUnitManagementState.Modify;
            mEvent.Save();
        }
        #endregion
        
        #region GetPropertyValue

        /// <summary>
        /// Serves this class's property names directly with find set to true; Patrol yields -1, and
        /// any other name goes to the base implementation, which sets find itself.
        /// </summary>
        public override object GetPropertyValue(string property, ref bool find)
        {
            find = true;
            object ret = null;
            switch(property)
            {
                case "Units":
                    ret = Units;
                    break;
                case "Cameras":
                    ret = Cameras;
                    break;
                case "BinaryInputs":
                    ret = BinaryInputs;
                    break;
                case "BinaryOutputs":
                    ret = BinaryOutputs;
                    break;
                case "Patrol":
                    ret = -1;
                    break;
                case "UnitsSelection":
                    ret = UnitsSelection;
                    break;
                default:
                    find = false;
                    break;
            }
            if (!find)
                ret = base.GetPropertyValue(property, ref find);

            return ret;
        }
        #endregion
        
        #region SetPropertyValue
        /// <summary>
        /// Assigns this class's property names with casts to their types, so a value of another
        /// type throws InvalidCastException; Patrol is accepted but ignored, and any other name
        /// goes to the base, whose result is returned.
        /// </summary>
        public override bool SetPropertyValue(string property, object value)
        {
            bool find = true;
            switch (property)
            {
                case "Units":
                    Units = (FxCollection)value;
                    break;
                case "Cameras":
                    Cameras = (FxCollection)value;
                    break;
                case "BinaryInputs":
                    BinaryInputs = (FxCollection)value;
                    break;
                case "BinaryOutputs":
                    BinaryOutputs = (FxCollection)value;
                    break;
                case "UnitsSelection":
                    UnitsSelection = (SpvFilterAndSelection)value;
                    break;
                case "Patrol":
                    break;
                default:
                    find = false;
                    break;
            }
            if (!find)
                find = base.SetPropertyValue(property, value);
            return find;
        }
        #endregion
    }
}
