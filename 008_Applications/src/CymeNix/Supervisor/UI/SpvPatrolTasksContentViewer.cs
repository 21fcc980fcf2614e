/*
 * Shows and edits which tasks belong to a patrol, as a property viewer over an SpvPatrolTasks
 * value whose Patrol is held in currentPatrol. In edit mode (edit clone or new patrol) it lists
 * every SpvTask with checkboxes; in view mode it lists only the tasks related to the patrol and
 * follows inserts and deletes of SpvPatrolTask relations and updates of the patrol. Checking an
 * item rebuilds selectedTasks, which decides whether the four Diagnostic text boxes and the
 * GetVideo button are shown. ApplyChanges compares selectedTasks with startTasks, the relations
 * found when the list was built, and inserts or deletes SpvPatrolTask child objects on the patrol.
 * The button swaps the task view for a list of units whose video download is requested.
 */
namespace CymeNix.Supervisor.UI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using CymeNix.Framework;
    using CymeNix.Framework.WinUI;
    using CymeNix.Supervisor.Patrol;

    #region SpvPatrolTasksContentViewer

    /// <summary>
    /// Content Viewer que permite seleccionar las tareas de ronda.
    /// </summary>
    public class SpvPatrolTasksContentViewer : FxContentViewer
    {
        #region Fields

        /// <summary>
        /// Container created in InitializeComponent and disposed in Dispose.
        /// </summary>
        private IContainer components = null;
        /// <summary>
        /// True while currentPatrol_ObjectUpdated is attached to currentPatrol; RemoveListeners
        /// clears it and control_ObjectChanged sets it again.
        /// </summary>
        private bool isListening;

        /// <summary>
        /// Patrol taken from the SpvPatrolTasks value; in view mode it can be replaced by its
        /// cached version when the patrol is updated.
        /// </summary>
        private SpvPatrol currentPatrol;
        /// <summary>
        /// True when currentPatrol is an edit clone or new. It decides whether all tasks are listed
        /// with checkboxes, whether text boxes are editable, and whether live relation updates are
        /// followed.
        /// </summary>
        private bool editMode;
        private FxListView lstTasks;
        private FxListView lstUnitsPending;
        private FxTextBox txtFirstSampleRecordedImageHour;
        private FxTextBox txtSecondSampleRecordedImageHour;
        private FxTextBox txtMinimumVideoDaysNumber;
        private FxTextBox txtMaximumNoVideoHoursNumber;
        private FxButton btnViewPendingUnits;
        /// <summary>
        /// Relation collection obtained lazily through the PatrolTasks property; its insert and
        /// delete events drive patrolTask_RecordUpdated.
        /// </summary>
        private FxCollection patrolTasks;
        /// <summary>
        /// True only when this viewer built the relation collection itself, so Dispose stops
        /// KeepUpToDate only on a collection it started.
        /// </summary>
        private bool createCollection;

        /// <summary>
        /// Tasks whose list item is checked or indeterminate, rebuilt by
        /// FireSelectedTasksListChanges and read by ContainsTask and ApplyChanges.
        /// </summary>
        private List<SpvTask> selectedTasks = new List<SpvTask>();
        /// <summary>
        /// Tasks related to the patrol when the list was last built; ApplyChanges uses them as the
        /// baseline for its insert and delete diff.
        /// </summary>
        private List<SpvTask> startTasks = new List<SpvTask>();

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public SpvPatrolTasksContentViewer()
        {
            // Builds only the empty container; the list, text boxes and button are created later,
            // once a value is assigned.
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Libera los recursos no administrados que usa Control y opcionalmente libera los recursos administrados.
        /// </summary>
        /// <param name="disposing">true para liberar los recursos administrados y no administrados; false para liberar sólo los recursos no administrados.</param>
        protected override void Dispose(bool disposing)
        {
            // Handlers are detached only on a managed dispose, before the base class releases the
            // control.
            if(disposing)
            {
                // Detaches currentPatrol_ObjectUpdated so the patrol keeps no reference to this
                // disposed viewer.
                if(this.isListening == true) this.RemoveListeners();

                if(this.patrolTasks != null)
                {
                    // A collection taken from the client cache is left as it is; only one created
                    // in PatrolTasks has its KeepUpToDate undone.
                    if(this.createCollection) this.patrolTasks.DontKeepUpToDate();
                    this.patrolTasks.RecordInserted -= new FxRecordUpdatedEventHandler(this.patrolTask_RecordUpdated);
                    this.patrolTasks.RecordDeleted -= new FxRecordUpdatedEventHandler(this.patrolTask_RecordUpdated);
                }
                if(this.components != null)
                {
                    this.components.Dispose();
                }
            }
            // The base dispose runs in both cases, after the handlers above are removed.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the starting size of 176 by 56; MinWidth and MinHeight give the sizes the layout
        /// actually asks for.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            this.Name = "SpvPatrolTasksContentViewer";
            this.Size = new System.Drawing.Size(176, 56);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Obtiene el ancho mínimo del Viewer.
        /// </summary>
        public override int MinWidth
        {
            get
            {
                // Starts from the measured text width; a width other than -1 in the property
                // attribute replaces it.
                int result = TextSize.Width;

                // Overrides width if manually specified
                if(this.PropertyViewer.Property.FxPropertyAttribute.Width != -1)
                    result = this.PropertyViewer.Property.FxPropertyAttribute.Width;

                return result;
            }
        }

        /// <summary>
        /// Obtiene el estilo de alto del Viewer.
        /// </summary>
        public override Framework.UI.FxHeightStyle HeightStyle
        {
            get
            {
                // A height set in the property attribute (anything but -1) fixes the height style;
                // otherwise the base style is kept.
                Framework.UI.FxHeightStyle heightStyle = base.HeightStyle;

                if(this.PropertyViewer.Property.FxPropertyAttribute.Height != -1)
                    heightStyle = Framework.UI.FxHeightStyle.Fixed;

                return heightStyle;
            }
        }

        /// <summary>
        /// Obtiene el estilo de ancho del Viewer.
        /// </summary>
        public override Framework.UI.FxWidthStyle WidthStyle
        {
            get
            {
                // Same rule as HeightStyle, driven by the attribute width.
                Framework.UI.FxWidthStyle widthStyle = base.WidthStyle;

                if(this.PropertyViewer.Property.FxPropertyAttribute.Width != -1)
                    widthStyle = Framework.UI.FxWidthStyle.Fixed;

                return widthStyle;
            }
        }

        /// <summary>
        /// Obtiene el alto mínimo del Viewer.
        /// </summary>
        public override int MinHeight
        {
            get
            {
                // Defaults to 150 pixels so the task list has room; an attribute height other than
                // -1 replaces it.
                int result = 150;

                // if the height is not default
                if(this.PropertyViewer.Property.FxPropertyAttribute.Height != -1)
                    result = this.PropertyViewer.Property.FxPropertyAttribute.Height;

                return result;
            }
        }

        /// <summary>
        /// Obtiene o establece el objeto al que está asociado el viewer.
        /// </summary>
        public override object Value
        {
            get
            {
                // The getter adds nothing; all the work is in the setter.
                return base.Value;
            }
            set
            {
                // Stops the listening
                if(base.Value != null)
                {
                    // Unsubscribes from the previous SpvPatrolTasks before base.Value changes, so
                    // events from the old object no longer reach this viewer.
                    SpvPatrolTasks patrolTasks = base.Value as SpvPatrolTasks;
                    if(patrolTasks != null)
                    {
                        patrolTasks.ObjectChanged -= new System.EventHandler(this.control_ObjectChanged);
                        patrolTasks.BeforeObjectChanged -= new System.EventHandler(this.control_BeforeObjectChanged);
                    }
                }

                // The new value is stored first, because control_ObjectChanged reads it back
                // through this.Value.
                base.Value = value;

                SpvPatrolTasks patrolTasksObj = value as SpvPatrolTasks;
                if(patrolTasksObj != null)
                {
                    // BeforeObjectChanged drops the patrol listener and ObjectChanged rebuilds the
                    // view whenever the value object changes its patrol.
                    patrolTasksObj.ObjectChanged += new System.EventHandler(this.control_ObjectChanged);
                    patrolTasksObj.BeforeObjectChanged += new System.EventHandler(this.control_BeforeObjectChanged);
                }

                // Builds the view at once for the new value; if the value is not an
                // SpvPatrolTasks, nothing is rebuilt.
                this.control_ObjectChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs before the value object changes, so the listener is removed from the patrol
        /// currentPatrol still refers to.
        /// </summary>
        private void control_BeforeObjectChanged(object sender, EventArgs e)
        {
            SpvPatrolTasks patrolTasks = this.Value as SpvPatrolTasks;
            if(patrolTasks != null)
            {
                this.RemoveListeners();
            }
        }

        /// <summary>
        /// Rebuilds the whole view for the current value: hides pending units, re-attaches the
        /// patrol listener, recomputes editMode and recreates and lays out the controls.
        /// </summary>
        private void control_ObjectChanged(object sender, EventArgs e)
        {
            // A new value must not stay hidden behind the pending units list of the previous one.
            if(this.lstUnitsPending != null && this.Controls.Contains(this.lstUnitsPending))
            {
                this.HidePendingUnits();
            }
                
            SpvPatrolTasks patrolTasks = this.Value as SpvPatrolTasks;
            if(patrolTasks != null)
            {
                // RemoveListeners must run while currentPatrol is still the old patrol, or the old
                // subscription could not be removed.
                if(this.isListening == true)
                {
                    this.RemoveListeners();
                }

                // If Patrol is null, AddListeners attaches nothing and editMode keeps its previous
                // value.
                this.currentPatrol = patrolTasks.Patrol;
                if(this.isListening == false)
                {
                    this.isListening = true;
                    this.AddListeners();
                }

                if(this.currentPatrol != null)
                {
                    this.editMode = (this.currentPatrol.IsEditClone || this.currentPatrol.IsNew);
                }

                // Creates or removes controls first, so ResizeControls can lay out whatever now
                // exists.
                this.CreateOrChangeControls();

                this.ResizeControls();
            }
        }

        /// <summary>
        /// Handles an update of the shown patrol; it acts only in view mode.
        /// </summary>
        private void currentPatrol_ObjectUpdated(object sender, FxRecordUpdatedEventArgs e)
        {
            SpvPatrolTasks patrolTasks = this.Value as SpvPatrolTasks;

            // If it's a non-edit clone
            if(patrolTasks != null && !this.editMode)
            {
                // Replaces currentPatrol with the instance returned by GetCachedVersion, which may
                // be null.
                this.currentPatrol = this.currentPatrol.GetCachedVersion() as SpvPatrol;

                // Extract from the cache the edit clone instance
                if(this.currentPatrol != null)
                    // Restore the edit mode
                    this.editMode = (this.currentPatrol.IsEditClone || this.currentPatrol.IsNew);
                
                // Rebuilds the list and the extra controls from the refreshed patrol.
                this.CreateOrChangeControls();

                // Because may be the controls were created
                this.ResizeControls();
            }
        }

        /// <summary>
        /// Handles a relation inserted into or deleted from the relation collection, keeping the
        /// view-mode list in step without a full rebuild.
        /// </summary>
        private void patrolTask_RecordUpdated(object sender, FxRecordUpdatedEventArgs e)
        {
            // In edit mode the list shows every task and the user's checks are pending, so outside
            // changes are ignored.
            if(!this.editMode && e.Record != null)
            {
                // Relations whose patrol is not the one shown are skipped by the Equals test
                // below.
                SpvPatrolTask patrolTask = e.Record.GetObject() as SpvPatrolTask;

                // Only the relations of the patrol shown
                if(patrolTask != null && patrolTask.Patrol != null && patrolTask.Patrol.Equals(this.currentPatrol))
                {
                    // Recherche la tarea en la lista
                    SpvTask task = patrolTask.Task.GetObject() as SpvTask;
                    if(task != null)
                    {
                        // Stays null when no list item has this task as its Tag.
                        FxListViewItem item = null;
                        // Searches in the control list if the task is present
                        foreach(FxListViewItem item2 in this.lstTasks.Items)
                        {
                            // Items are matched by their Tag, which holds the SpvTask added when
                            // the item was built.
                            if(item2.Tag.Equals(task))
                            {
                                item = item2;
                                break;
                            }
                        }
                        // If the relation was deleted and the task is present in the list
                        if(e.Operation == FxDBOperation.Delete && item != null)
                        {
                            // A deleted relation removes the task row only if it is present.
                            this.lstTasks.Items.Remove(item);
                        }
                        
                        // If the relation was inserted and the task was not present in the list
                        if(e.Operation == FxDBOperation.Insert && item == null)
                        {
                            // An inserted relation adds a checked row, matching the rows
                            // CreateOrChangeTasksList adds in view mode, unless the task is
                            // already listed.
                            FxListViewItem newItem = new FxListViewItem();
                            newItem.Text = task.Name;
                            newItem.SubItems.Add(task.Description);
                            newItem.ImageIndex = task.GetIconIndex();
                            newItem.Tag = task;
                            newItem.Checked = CheckState.Checked;
                            this.lstTasks.Items.Add(newItem);
                        }

                        // Resets each column width to -1, as done after building the list, since
                        // the new text may be wider.
                        foreach(FxColumnHeader col in this.lstTasks.Columns)
                            col.Width = -1;

                        // The selection changed, so it is rebuilt before the text boxes and button
                        // are shown or hidden from it.
                        this.FireSelectedTasksListChanges(null);
                        this.RecalculateTexBoxes();
                        this.RecalculateButton();
                        this.ResizeControls();   
                    }
                }
            }
        }

        /// <summary>
        /// Gives the SpvPatrolTask collection, fetched once and reused.
        /// </summary>
        private FxCollection PatrolTasks
        {
            get
            {
                if(patrolTasks == null)
                {
                    // The client's cached collection is preferred, so no second live copy is kept.
                    patrolTasks = FxFramework.Client.GetCachedCollection(typeof(SpvPatrolTask));

                    if(patrolTasks == null)
                    {
                        // With no cached collection, a new one is created and kept up to date, and
                        // createCollection records that Dispose must undo this.
                        patrolTasks = new FxCollection(typeof(SpvPatrolTask));
                        patrolTasks.KeepUpToDate();
                        createCollection = true;
                    }

                    // Handlers are attached once, on the first read, whichever source supplied the
                    // collection.
                    patrolTasks.RecordInserted += new FxRecordUpdatedEventHandler(this.patrolTask_RecordUpdated);
                    patrolTasks.RecordDeleted += new FxRecordUpdatedEventHandler(this.patrolTask_RecordUpdated);
                }

                return patrolTasks;
            }
        }

        #region Listener Methods

        /// <summary>
        /// Only the patrol's ObjectUpdated event is watched; relation changes come through the
        /// PatrolTasks collection instead.
        /// </summary>
        private void AddListeners()
        {
            if(this.currentPatrol != null)
            {
                this.currentPatrol.ObjectUpdated += new FxRecordUpdatedEventHandler(this.currentPatrol_ObjectUpdated);
            }
        }

        /// <summary>
        /// Unsubscribes from the patrol still held in currentPatrol, then marks the viewer as not
        /// listening.
        /// </summary>
        private void RemoveListeners()
        {
            if(this.currentPatrol != null)
            {
                this.currentPatrol.ObjectUpdated -= new FxRecordUpdatedEventHandler(this.currentPatrol_ObjectUpdated);
            }

            this.isListening = false;
        }

        #endregion

        /// <summary>
        /// Aplica los cambios realizados en el Viewer.
        /// </summary>
        public override void ApplyChanges()
        {
            // The base changes are applied first, then the patrol fields and the task relations.
            base.ApplyChanges();

            // Apply the diagnostic params
            if(this.ContainsTask(SpvTaskType.Diagnostic))
            {
                // The diagnostic fields are written only when a Diagnostic task is selected; each
                // text is converted with ConvertStringToInt, with a different second argument per
                // field (0, 12, 15 and 72).
                this.currentPatrol.FirstSampleRecordedImageHour = Framework.Objects.FxStringOperation.ConvertStringToInt(this.txtFirstSampleRecordedImageHour.Text, 0);
                this.currentPatrol.SecondSampleRecordedImageHour = Framework.Objects.FxStringOperation.ConvertStringToInt(this.txtSecondSampleRecordedImageHour.Text, 12);
                this.currentPatrol.MinimumVideoDaysNumber = Framework.Objects.FxStringOperation.ConvertStringToInt(this.txtMinimumVideoDaysNumber.Text, 15);
                this.currentPatrol.MaximumNoVideoHoursNumber = Framework.Objects.FxStringOperation.ConvertStringToInt(this.txtMaximumNoVideoHoursNumber.Text, 72);
            }

            // Tasks present at build time but no longer selected get their relation deleted; the
            // SpvPatrolTask passed names the task and the patrol.
            if(this.startTasks.Count > 0)
            {
                foreach(SpvTask task in this.startTasks)
                {
                    if(!this.selectedTasks.Contains(task))
                    {
                        SpvPatrolTask pTask = new SpvPatrolTask();
                        pTask.Task = task;
                        pTask.Patrol = this.currentPatrol;
                        this.currentPatrol.DeleteChildObject(pTask);
                    }
                }                
            }

            // Tasks selected now but absent at build time get a new relation inserted; tasks in
            // both lists are left alone, so re-checking an unchanged task does nothing.
            if(this.selectedTasks.Count > 0)
            {
                foreach(SpvTask task in this.selectedTasks)
                {
                    if(!this.startTasks.Contains(task))
                    {
                        SpvPatrolTask pTask = new SpvPatrolTask();
                        pTask.Task = task;
                        pTask.Patrol = this.currentPatrol;
                        this.currentPatrol.InsertChildObject(pTask);
                    }
                }                
            }
        }

        /// <summary>
        /// Rebuilds selectedTasks from the list and passes it to the value's SelectedTasks. With
        /// param set, it is called from ItemCheck before the item's state changes, so the pending
        /// NewValue stands in for that one item.
        /// </summary>
        private void FireSelectedTasksListChanges(ItemCheckEventArgs param)
        {
            SpvPatrolTasks tasks = this.Value as SpvPatrolTasks;
            if(tasks != null && this.lstTasks != null)
            {
                // The list is rebuilt in place, so anything holding selectedTasks sees the cleared
                // and refilled contents.
                this.selectedTasks.Clear();
                foreach(FxListViewItem item in this.lstTasks.Items)
                {
                    // Carga los elementos chequeados
                    if((param == null && item.Checked != CheckState.Unchecked) ||
                        (param != null && ((item.Index != param.Index && item.Checked != CheckState.Unchecked) ||
                        (item.Index == param.Index && param.NewValue != CheckState.Unchecked))))
                    {
                        // Indeterminate items count as selected. Example: items 0 and 1 checked,
                        // user unchecks 1 (param.Index 1, NewValue Unchecked): only item 0's task
                        // is added.
                        this.selectedTasks.Add(item.Tag as SpvTask);
                    }
                }

                // Hands the selection to the value object; ContainsTask reads the same list for
                // the Diagnostic and GetVideo checks.
                tasks.SelectedTasks = this.selectedTasks;
            }
        }

        #region FxListView Methods

        /// <summary>
        /// Builds the task list unless the patrol is permanent and being edited; in that case the
        /// list is removed and OnPaint draws the permanent-patrol message instead.
        /// </summary>
        private void CreateOrChangeControls()
        {
            if(!this.editMode || !this.currentPatrol.PatrolIsPermanent)
                this.CreateOrChangeTasksList();
            else
                if(this.Controls.Contains(this.lstTasks))
                    this.Controls.Remove(this.lstTasks);

            // Text boxes and button depend on selectedTasks, so they are recomputed after the list
            // has refreshed it.
            this.RecalculateTexBoxes();
            this.RecalculateButton();
      }

        /// <summary>
        /// Fills lstTasks for currentPatrol and records startTasks. In edit mode it lists all tasks
        /// and checks the related ones; in view mode it lists only related tasks, all checked.
        /// </summary>
        private void CreateOrChangeTasksList()
        {
            if(startTasks != null)
            {
                // startTasks is cleared on every rebuild so ApplyChanges compares against the
                // relations found now.
                startTasks.Clear();
            }

            // The list control is created once and later reused with its items cleared.
            if (this.lstTasks == null)
            {
                this.lstTasks = new FxListView();
                this.lstTasks.AllowColumnReorder = false;
                this.lstTasks.FullRowSelect = true;
                this.lstTasks.HideSelection = true;
                this.lstTasks.MultiSelect = false;
                this.lstTasks.Name = "SelectedTasks";
                this.lstTasks.SmallImageList = ((CymeNix.Framework.Reflection.FxClientReflector)FxFramework.Client.Reflector).SmallIcons;
                this.lstTasks.LargeImageList = ((CymeNix.Framework.Reflection.FxClientReflector)FxFramework.Client.Reflector).LargeIcons;
                this.lstTasks.View = System.Windows.Forms.View.Details;
                // CheckBoxes is set only here, from editMode as it is when the list is first
                // created.
                this.lstTasks.CheckBoxes = this.editMode;
                // ItemCheck keeps the selection current; CancelItemCheck blocks toggling of
                // ConfigTransitionsScript tasks.
                this.lstTasks.ItemCheck += new ItemCheckEventHandler(this.lstTasks_ItemCheck);
                this.lstTasks.CancelItemCheck += new CancelEventHandler(this.lstTasks_CancelItemCheck);

                FxColumnHeader col = new FxColumnHeader();
                col.Text = FxFramework.Framework.Translator.GetLocalizedString("!strSectionSpvPatrolTasks");
                this.lstTasks.Columns.Add(col);

                col = new FxColumnHeader();
                col.Text = FxFramework.Framework.Translator.GetLocalizedString("!strPropertyFxDBObjectDescriptionLabel");
                this.lstTasks.Columns.Add(col);
            }
            else
                this.lstTasks.Items.Clear();

            // With no patrol, the list stays empty apart from its columns.
            if(this.currentPatrol != null)
            {
                if(editMode)
                {
                    // Edit mode loads every SpvTask so the user can check any of them.
                    FxCollection tasks = new FxCollection(typeof(SpvTask));
                    tasks.GetObjects();
                    if(tasks.HaveObjects())
                    {
                        foreach(SpvTask task in tasks.Objects)
                        {
                            FxListViewItem item = new FxListViewItem();
                            item.Text = task.Name;
                            item.SubItems.Add(task.Description);
                            item.ImageIndex = task.GetIconIndex();
                            item.Tag = task;

                            // On a non-permanent patrol, ConfigTransitionsScript tasks start
                            // indeterminate, which FireSelectedTasksListChanges counts as
                            // selected.
                            if(!this.currentPatrol.PatrolIsPermanent && task.TaskType == SpvTaskType.ConfigTransitionsScript)
                                item.Checked = CheckState.Indeterminate;
                            else
                                item.Checked = CheckState.Unchecked;

                            this.lstTasks.Items.Add(item);
                        }
                    }
                }

                // Collects the patrol's SpvPatrolTask relations, searched in the PatrolTasks
                // collection.
                IList list = null;
                if(PatrolTasks == null)
                {
                    FxCollection cPatrolTasks = new FxCollection(typeof(SpvPatrolTask));
                    cPatrolTasks.AddCondition("Patrol", FxOperator.Equal, this.currentPatrol);
                    cPatrolTasks.GetObjects();
                    list = cPatrolTasks.Objects;
                }
                else
                    list = PatrolTasks.SearchObjects("Patrol", FxOperator.Equal, this.currentPatrol);

                // Each relation either checks its task row (edit mode) or adds a row (view mode),
                // and its task is added to startTasks.
                if(list != null && list.Count > 0)
                {
                    foreach(SpvPatrolTask task in list)
                    {
                        // Si estamos en el modo de edición, tenemos todos los items de los que coger sus valores de chequeo.
                        if(editMode)
                        {
                            // Finds the row whose Tag equals the related task; rows for unrelated
                            // tasks keep the Unchecked or Indeterminate state set above.
                            foreach(FxListViewItem item in this.lstTasks.Items)
                            {
                                SpvTask compTask = task.Task.GetObject() as SpvTask;
                                if(item.Tag.Equals(compTask))
                                {
                                    if(!this.currentPatrol.PatrolIsPermanent && compTask.TaskType == SpvTaskType.ConfigTransitionsScript)
                                        item.Checked = CheckState.Indeterminate;
                                    else
                                        if(item.Tag.Equals(compTask))
                                            item.Checked = CheckState.Checked;
                                        else
                                            item.Checked = CheckState.Unchecked;
                                }
                            }
                        }
                        else // Para el modo de vista, no se tienen todos los elementos
                        {
                            // In view mode the row is built from the relation's task, so only
                            // related tasks appear.
                            SpvTask taskObj = task.Task.GetObject() as SpvTask;
                            FxListViewItem item = new FxListViewItem();
                            item.Text = taskObj.Name;
                            item.SubItems.Add(taskObj.Description);
                            item.ImageIndex = taskObj.GetIconIndex();
                            item.Tag = taskObj;
                            item.Checked = CheckState.Checked;

                            this.lstTasks.Items.Add(item);
                        }

                        // En cualquier caso, guardamos el pre estado
                        this.startTasks.Add(task.Task.GetObject() as SpvTask);
                    }
                }
                else if(editMode)//Marca como indeterminadas las tareas de script de transiciones si no tiene datos
                {
                    // With no relations in edit mode, ConfigTransitionsScript rows on a
                    // non-permanent patrol are set to Indeterminate.
                    foreach(FxListViewItem item in this.lstTasks.Items)
                    {
                        SpvTask task = item.Tag as SpvTask;
                        if(!this.currentPatrol.PatrolIsPermanent && task.TaskType == SpvTaskType.ConfigTransitionsScript)
                            item.Checked = CheckState.Indeterminate;
                    }
                }
            }            
              
            // Column widths are reset to -1 after each fill, as in patrolTask_RecordUpdated.
            foreach(FxColumnHeader col in this.lstTasks.Columns)
                col.Width = -1;
           
            // Passing null takes every row's current state, which sets selectedTasks and the
            // value's SelectedTasks to match the fresh list.
            this.FireSelectedTasksListChanges(null);
            // The list is added only once, so rebuilds do not duplicate it.
            if(!this.Controls.Contains(lstTasks))
                this.Controls.Add(this.lstTasks);
        }

        /// <summary>
        /// The sender is the item being toggled, not the list.
        /// </summary>
        private void lstTasks_CancelItemCheck(object sender, CancelEventArgs e)
        {
            FxListViewItem item = sender as FxListViewItem;
            SpvTask task = item.Tag as SpvTask;
            // ConfigTransitionsScript tasks cannot be checked or unchecked by the user, so their
            // Indeterminate state stays as set.
            e.Cancel = (task.TaskType == SpvTaskType.ConfigTransitionsScript);
        }

        /// <summary>
        /// Runs before the item's state changes, hence the event args are passed on for the pending
        /// value.
        /// </summary>
        private void lstTasks_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            this.FireSelectedTasksListChanges(e);
            this.RecalculateTexBoxes();
            this.RecalculateButton();
        }

        /// <summary>
        /// Creates the four diagnostic text boxes once, then on each call reloads their text from
        /// currentPatrol, sets ReadOnly from editMode and re-adds any that were removed.
        /// </summary>
        private void CreateOrChangeTextboxes()
        {
            if (this.txtFirstSampleRecordedImageHour == null)
            {
                this.txtFirstSampleRecordedImageHour = new FxTextBox();
                this.txtFirstSampleRecordedImageHour.Name = "txtFirstSampleRecordedImageHour";
                this.txtFirstSampleRecordedImageHour.MouseLeave += new EventHandler(this.txtFirstSampleRecordedImageHour_MouseLeave);
            }
            // Needs currentPatrol to be set; the values shown come from the patrol, not from
            // earlier edits in the boxes.
            this.txtFirstSampleRecordedImageHour.Text = this.currentPatrol.FirstSampleRecordedImageHour.ToString();
            this.txtFirstSampleRecordedImageHour.ReadOnly = !(this.editMode);
            if(!this.Controls.Contains(this.txtFirstSampleRecordedImageHour))
                this.Controls.Add(this.txtFirstSampleRecordedImageHour);

            if (this.txtSecondSampleRecordedImageHour == null)
            {
                this.txtSecondSampleRecordedImageHour = new FxTextBox();
                this.txtSecondSampleRecordedImageHour.Name = "txtSecondSampleRecordedImageHour";
                this.txtSecondSampleRecordedImageHour.MouseLeave += new EventHandler(this.txtSecondSampleRecordedImageHour_MouseLeave);
            }
            this.txtSecondSampleRecordedImageHour.Text = this.currentPatrol.SecondSampleRecordedImageHour.ToString();
            this.txtSecondSampleRecordedImageHour.ReadOnly = !this.editMode;
            if(!this.Controls.Contains(this.txtSecondSampleRecordedImageHour))
                this.Controls.Add(this.txtSecondSampleRecordedImageHour);

            if (this.txtMaximumNoVideoHoursNumber == null)
            {
                this.txtMaximumNoVideoHoursNumber = new FxTextBox();
                this.txtMaximumNoVideoHoursNumber.Name = "txtMaximumNoVideoHoursNumber";
                this.txtMaximumNoVideoHoursNumber.MouseLeave += new EventHandler(this.txtMaximumNoVideoHoursNumber_MouseLeave);
            }
            // In view mode a value of zero or less is shown as the localized indefinite text
            // instead of a number; in edit mode the number itself is shown so it can be changed.
            if(this.currentPatrol.MaximumNoVideoHoursNumber <= 0 && !this.editMode)
                this.txtMaximumNoVideoHoursNumber.Text = FxFramework.Framework.Translator.GetLocalizedString("!strOptionIndefinite");
            else
                this.txtMaximumNoVideoHoursNumber.Text = this.currentPatrol.MaximumNoVideoHoursNumber.ToString();

            // Editable only in edit mode; in view mode the text can be the indefinite string,
            // which is not a number.
            this.txtMaximumNoVideoHoursNumber.ReadOnly = !this.editMode;
            if(!this.Controls.Contains(this.txtMaximumNoVideoHoursNumber))
                this.Controls.Add(this.txtMaximumNoVideoHoursNumber);

            if (this.txtMinimumVideoDaysNumber == null)
            {
                this.txtMinimumVideoDaysNumber = new FxTextBox();
                this.txtMinimumVideoDaysNumber.Name = "txtMinimumVideoDaysNumber";
                this.txtMinimumVideoDaysNumber.MouseLeave += new EventHandler(this.txtMinimumVideoDaysNumber_MouseLeave);
            }
            if(this.currentPatrol.MinimumVideoDaysNumber <= 0 && !this.editMode)
                this.txtMinimumVideoDaysNumber.Text = FxFramework.Framework.Translator.GetLocalizedString("!strOptionIndefinite");
            else
                this.txtMinimumVideoDaysNumber.Text = this.currentPatrol.MinimumVideoDaysNumber.ToString();

            this.txtMinimumVideoDaysNumber.ReadOnly = !this.editMode;
            if(!this.Controls.Contains(this.txtMinimumVideoDaysNumber))
                this.Controls.Add(this.txtMinimumVideoDaysNumber);
        }

        /// <summary>
        /// Checks the text when the mouse leaves the box. Convert.ToInt32 throws on text such as
        /// "12a" or on values outside Int32, and the catch then shows an error and restores the
        /// patrol's stored value.
        /// </summary>
        private void txtFirstSampleRecordedImageHour_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                // The result is discarded; the call only tests that the text parses.
                Convert.ToInt32(this.txtFirstSampleRecordedImageHour.Text);
            }
            catch
            {
                FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionInvalidNumberFormat", "!strMessageBoxTitleError",
                    MessageBoxIcon.Error, MessageBoxButtons.OK);

                // Restores the last value stored on the patrol, not the last valid text typed.
                this.txtFirstSampleRecordedImageHour.Text = this.currentPatrol.FirstSampleRecordedImageHour.ToString();
            }
        }

        private void txtSecondSampleRecordedImageHour_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                Convert.ToInt32(txtSecondSampleRecordedImageHour.Text);
            }
            catch
            {
                FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionInvalidNumberFormat", "!strMessageBoxTitleError",
                    MessageBoxIcon.Error, MessageBoxButtons.OK);

                txtSecondSampleRecordedImageHour.Text = this.currentPatrol.SecondSampleRecordedImageHour.ToString();
            }
        }

        /// <summary>
        /// Same check as for the first sample hour, but skipped in view mode where the box may hold
        /// the indefinite text.
        /// </summary>
        private void txtMaximumNoVideoHoursNumber_MouseLeave(object sender, EventArgs e)
        {
            // In view mode the text box may show the indefinite option
            if(!this.editMode)
                return;

            try
            {
                Convert.ToInt32(this.txtMaximumNoVideoHoursNumber.Text);
            }
            catch
            {
                FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionInvalidNumberFormat", "!strMessageBoxTitleError",
                    MessageBoxIcon.Error, MessageBoxButtons.OK);

                this.txtMaximumNoVideoHoursNumber.Text = this.currentPatrol.MaximumNoVideoHoursNumber.ToString();
            }
        }

        /// <summary>
        /// Same check again, skipped in view mode for the same reason.
        /// </summary>
        private void txtMinimumVideoDaysNumber_MouseLeave(object sender, EventArgs e)
        {
            // In view mode the text box may show the indefinite option
            if(!this.editMode)
                return;

            try
            {
                Convert.ToInt32(this.txtMinimumVideoDaysNumber.Text);
            }
            catch
            {
                FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionInvalidNumberFormat", "!strMessageBoxTitleError",
                    MessageBoxIcon.Error, MessageBoxButtons.OK);

                this.txtMinimumVideoDaysNumber.Text = this.currentPatrol.MinimumVideoDaysNumber.ToString();
            }
        }

        /// <summary>
        /// Shows the diagnostic text boxes while a Diagnostic task is selected and removes them
        /// otherwise; removed boxes are kept for reuse.
        /// </summary>
        private void RecalculateTexBoxes()
        {
            // Depends on selectedTasks, so FireSelectedTasksListChanges must run first.
            if(this.ContainsTask(SpvTaskType.Diagnostic))
            {
                this.CreateOrChangeTextboxes();
                this.ResizeControls();
            }
            else
            {
                // Removed boxes stay in their fields, so ResizeControls and OnPaint test
                // Controls.Contains, not null, to know whether they are shown.
                if(this.Controls.Contains(this.txtFirstSampleRecordedImageHour))
                    this.Controls.Remove(this.txtFirstSampleRecordedImageHour);
                
                if(this.Controls.Contains(this.txtSecondSampleRecordedImageHour))
                    this.Controls.Remove(this.txtSecondSampleRecordedImageHour);

                if(this.Controls.Contains(this.txtMaximumNoVideoHoursNumber))
                    this.Controls.Remove(this.txtMaximumNoVideoHoursNumber);

                if(this.Controls.Contains(this.txtMinimumVideoDaysNumber))
                    this.Controls.Remove(this.txtMinimumVideoDaysNumber);
            }

            // The labels beside the boxes are painted in OnPaint, so a repaint is needed after any
            // change.
            this.Invalidate();
        }

        /// <summary>
        /// Sets the button text and sizes the button to fit it: measured width plus 20, height 25.
        /// Example: text 80 pixels wide gives a 100 by 25 button.
        /// </summary>
        private void ChangeButtonText(string text)
        {
            if(this.btnViewPendingUnits.Text != text)
            {
                this.btnViewPendingUnits.Text = text;
                // Measured with this viewer's font, the one OnPaint uses for its labels.
                using(Graphics graph = FxViewer.GetGraphics(this))
                {
                    Size textSize = graph.MeasureString(this.btnViewPendingUnits.Text, this.Font).ToSize();
                    textSize.Width += 20;
                    textSize.Height = 25;

                    this.btnViewPendingUnits.Size = textSize;
                }

                // The button is placed by its width from the right edge, so a new width means a
                // new layout.
                this.ResizeControls();
                this.Invalidate();
            }
        }

        /// <summary>
        /// Creates the button once with the view-configuration text; later calls only re-add it if
        /// it was removed.
        /// </summary>
        private void CreateOrChangeButton()
        {
            if(this.btnViewPendingUnits == null)
            {
                this.btnViewPendingUnits = new FxButton();
                this.btnViewPendingUnits.Name = "btnViewPendingUnits";
                // Sized through ChangeButtonText so its size fits the localized text from the
                // start.
                this.ChangeButtonText(FxFramework.Framework.Translator.GetLocalizedString("!strMessageViewConfiguration"));
                this.btnViewPendingUnits.Click += new EventHandler(this.btnViewPendingUnits_Click);
            }

            if(!this.Controls.Contains(this.btnViewPendingUnits))
                this.Controls.Add(this.btnViewPendingUnits);
        }

        /// <summary>
        /// Toggles between the task view and the list of units with pending downloads.
        /// </summary>
        private void btnViewPendingUnits_Click(object sender, EventArgs e)
        {
            // If the Units pending is showed, show the viewer controls
            if(this.lstUnitsPending != null && this.Controls.Contains(this.lstUnitsPending))
            {
                this.HidePendingUnits();
            }
                // Else show the control with the pending units
            else
                this.ShowPendingUnits();
        }

        /// <summary>
        /// The button appears only in view mode while a GetVideo task is selected; otherwise it is
        /// removed but kept for reuse.
        /// </summary>
        private void RecalculateButton()
        {
            if(!this.editMode && this.ContainsTask(SpvTaskType.GetVideo))
            {
                this.CreateOrChangeButton();
                this.ResizeControls();
            }
            else
                if(this.Controls.Contains(this.btnViewPendingUnits))
                    this.Controls.Remove(this.btnViewPendingUnits);

            this.Invalidate();
        }

        /// <summary>
        /// Linear scan of selectedTasks for the first task of the given type; false when the list
        /// is empty.
        /// </summary>
        private bool ContainsTask(SpvTaskType taskToFind)
        {
            bool result = false;

            foreach(SpvTask task in selectedTasks)
            {
                if(task.TaskType == taskToFind)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }
        #endregion

        #region FxControl methods

        /// <summary>
        /// Controls are repositioned before the base handler runs, using the new Width and Height.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            this.ResizeControls();

            base.OnResize(e);
        }

        /// <summary>
        /// Places the task list on the left and stacks the text boxes and the button down the right
        /// edge; nothing is placed until lstTasks exists.
        /// </summary>
        private void ResizeControls()
        {
            if(this.lstTasks != null)
            {
                // Separation gives the margin around and between controls.
                this.lstTasks.Location = new Point(Separation.Width, Separation.Height);
                // The list is narrowed only when a text box or the button is actually shown, not
                // just created.
                bool controlOnRight = ((this.txtFirstSampleRecordedImageHour != null && this.Controls.Contains(this.txtFirstSampleRecordedImageHour)) || 
                    (this.btnViewPendingUnits != null && this.Controls.Contains(this.btnViewPendingUnits)));
                // With controls on the right the list is 400 pixels wide; otherwise it spans the
                // width minus both margins. Its height fills down to the bottom margin.
                this.lstTasks.Size = new Size(controlOnRight? 400 : this.Width - Separation.Width * 2,
                    this.Height - this.lstTasks.Top - Separation.Height);

                // All four boxes are created together, so testing the first is enough to size the
                // others.
                if(this.txtFirstSampleRecordedImageHour != null)
                {
                    this.txtFirstSampleRecordedImageHour.Size = new Size(50, 20);
                    // Each box is 50 by 20 at the right edge. Example: width 600 and margin 5 give
                    // X = 600 - 5 - 50 = 545.
                    this.txtFirstSampleRecordedImageHour.Location = new Point(Width - Separation.Width - txtFirstSampleRecordedImageHour.Width, Separation.Height);

                    this.txtSecondSampleRecordedImageHour.Size = new Size(50, 20);
                    this.txtSecondSampleRecordedImageHour.Location = new Point(this.txtFirstSampleRecordedImageHour.Left, 
                        txtFirstSampleRecordedImageHour.Bottom + Separation.Height);

                    this.txtMaximumNoVideoHoursNumber.Size = new Size(50, 20);
                    this.txtMaximumNoVideoHoursNumber.Location = new Point(txtFirstSampleRecordedImageHour.Left, 
                        txtSecondSampleRecordedImageHour.Bottom + Separation.Height);

                    this.txtMinimumVideoDaysNumber.Size = new Size(50, 20);
                    this.txtMinimumVideoDaysNumber.Location = new Point(txtFirstSampleRecordedImageHour.Left, 
                        txtMaximumNoVideoHoursNumber.Bottom + Separation.Height);
                }

                // The button goes below the fourth text box when the boxes are shown, otherwise at
                // the top margin.
                if(this.btnViewPendingUnits != null)
                {
                    this.btnViewPendingUnits.Location = new Point(this.Width - Separation.Width - btnViewPendingUnits.Width,
                        (this.txtFirstSampleRecordedImageHour != null && this.Controls.Contains(this.txtFirstSampleRecordedImageHour)? 
                        txtMinimumVideoDaysNumber.Bottom + Separation.Height : Separation.Height));

                    // The pending units list fills the space left of the button.
                    if(this.lstUnitsPending != null)
                        this.lstUnitsPending.Size = new Size(this.btnViewPendingUnits.Left - Separation.Width *2, this.Height - Separation.Height * 2);
                }
            }
        }

        /// <summary>
        /// Paints the labels that have no controls of their own, but only while the pending units
        /// list is not shown.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // If the pending units list is not created or not shown, show the text's of the 
            // controls
            if(this.lstUnitsPending == null || !this.Controls.Contains(this.lstUnitsPending))
            {
                // Drawn in the top-left corner, where the task list would be, since
                // CreateOrChangeControls removes the list for a permanent patrol in edit mode.
                if(editMode && this.currentPatrol != null && this.currentPatrol.PatrolIsPermanent)
                {
                    e.Graphics.DrawString(FxFramework.Framework.Translator.GetLocalizedString("!strMessagePatrolIsPermanent"),
                        this.Font, Brushes.White, Separation.Width, Separation.Height);
                }

                bool isSampleRecordedImageHour = false;

                // Right-aligned single-line format so each label ends just left of its text box.
                StringFormat strForm = new StringFormat(StringFormat.GenericTypographic);
                try
                {
                    // The label rectangles run from the list's right edge plus a margin to the
                    // text box's left edge minus a margin, 3 pixels lower than the box top.
                    strForm.Alignment = StringAlignment.Far;
                    strForm.FormatFlags |= StringFormatFlags.NoWrap;
                    strForm.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                    strForm.FormatFlags |= StringFormatFlags.LineLimit;

                    // Requires the text boxes to exist, which RecalculateTexBoxes ensures whenever
                    // a Diagnostic task is selected.
                    if(this.lstTasks != null && this.ContainsTask(SpvTaskType.Diagnostic))
                    {
                        e.Graphics.DrawString(FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvPatrolFirstSampleRecordedImageHourLabel"),
                            this.Font, Brushes.White, new Rectangle(lstTasks.Right + Separation.Width,
                            Separation.Height + 3, txtFirstSampleRecordedImageHour.Left - lstTasks.Right -
                            Separation.Width * 2, txtFirstSampleRecordedImageHour.Height), strForm);

                        e.Graphics.DrawString(FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvPatrolSecondSampleRecordedImageHourLabel"),
                            this.Font, Brushes.White, new Rectangle(lstTasks.Right + Separation.Width,
                            txtFirstSampleRecordedImageHour.Bottom + Separation.Height + 3, txtSecondSampleRecordedImageHour.Left - lstTasks.Right -
                            Separation.Width * 2, txtSecondSampleRecordedImageHour.Height), strForm);

                        e.Graphics.DrawString(FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvPatrolMaximumNoVideoHoursNumberLabel"),
                            this.Font, Brushes.White, new Rectangle(lstTasks.Right + Separation.Width,
                            txtSecondSampleRecordedImageHour.Bottom + Separation.Height + 3, txtMaximumNoVideoHoursNumber.Left - lstTasks.Right -
                            Separation.Width * 2, txtMaximumNoVideoHoursNumber.Height), strForm);

                        e.Graphics.DrawString(FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvPatrolMinimumVideoDaysNumberLabel"),
                            this.Font, Brushes.White, new Rectangle(lstTasks.Right + Separation.Width,
                            txtMaximumNoVideoHoursNumber.Bottom + Separation.Height + 3, txtMinimumVideoDaysNumber.Left - lstTasks.Right -
                            Separation.Width * 2, txtMaximumNoVideoHoursNumber.Height), strForm);

                        if(this.editMode)
                        {
                            strForm.Alignment = StringAlignment.Near;
                            // NoWrap was switched on above, so XOR switches it off and the longer
                            // comment can wrap below the boxes, left-aligned.
                            strForm.FormatFlags ^= StringFormatFlags.NoWrap;
                            e.Graphics.DrawString(FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvDiagnosticTaskComment"),
                                this.Font, Brushes.White, new Rectangle(lstTasks.Right + Separation.Width,
                                txtMinimumVideoDaysNumber.Bottom + Separation.Height + 3, txtMinimumVideoDaysNumber.Left - lstTasks.Right -
                                Separation.Width * 2, this.Height - txtMinimumVideoDaysNumber.Bottom - Separation.Height), strForm);
                        }

                        // Tells the GetVideo label below to sit beneath the text boxes instead of
                        // at the top.
                        isSampleRecordedImageHour = true;
                    }

                    // Matches RecalculateButton's condition, so the button this label is placed
                    // against exists.
                    if(!this.editMode && this.lstTasks != null && this.ContainsTask(SpvTaskType.GetVideo))
                    {
                        e.Graphics.DrawString(FxFramework.Framework.Translator.GetLocalizedString("!strMessageUnitsWithPendingVideoDownload"),
                            this.Font, Brushes.White, new Rectangle(lstTasks.Right + Separation.Width,
                            (isSampleRecordedImageHour ? txtMinimumVideoDaysNumber.Bottom + Separation.Height + 5 : Separation.Height + 5), 
                            btnViewPendingUnits.Left - lstTasks.Right - Separation.Width * 2, btnViewPendingUnits.Height), strForm);
                    }
                }
                finally
                {
                    // The StringFormat is disposed on every path, including when a draw call
                    // throws.
                    if(strForm != null) strForm.Dispose();
                }                
            }

            // The base paint runs whether or not labels were drawn.
            base.OnPaint(e);
        }

        /// <summary>
        /// Hides the task view and shows units with a requested video download, either all such
        /// units or only those of currentPatrol. Hidden controls stay in Controls so
        /// HidePendingUnits can make them visible again.
        /// </summary>
        private void ShowPendingUnits()
        {
            // Hides the viewer controls
            if(this.lstTasks != null && this.Controls.Contains(lstTasks))
                this.lstTasks.Visible = false;

            // The four boxes are shown or hidden together, so the first one stands for all.
            if(this.txtFirstSampleRecordedImageHour != null && this.Controls.Contains(this.txtFirstSampleRecordedImageHour))
            {
                this.txtFirstSampleRecordedImageHour.Visible = false;
                this.txtSecondSampleRecordedImageHour.Visible = false;
                this.txtMaximumNoVideoHoursNumber.Visible = false;
                this.txtMinimumVideoDaysNumber.Visible = false;
            }

            // The list is built once, sized from the button's left edge, then reused with its
            // items cleared.
            if(this.lstUnitsPending == null)
            {
                this.lstUnitsPending = new FxListView();
                this.lstUnitsPending.AllowColumnReorder = false;
                this.lstUnitsPending.FullRowSelect = true;
                this.lstUnitsPending.HideSelection = true;
                this.lstUnitsPending.MultiSelect = false;
                this.lstUnitsPending.Name = "UnitsPending";
                this.lstUnitsPending.SmallImageList = ((CymeNix.Framework.Reflection.FxClientReflector)FxFramework.Client.Reflector).SmallIcons;
                this.lstUnitsPending.LargeImageList = ((CymeNix.Framework.Reflection.FxClientReflector)FxFramework.Client.Reflector).LargeIcons;
                this.lstUnitsPending.View = System.Windows.Forms.View.Details;
                this.lstUnitsPending.Location = new Point(Separation.Width, Separation.Height);
                this.lstUnitsPending.Size = new Size(this.btnViewPendingUnits.Left - Separation.Width * 2, this.Height - Separation.Height * 2);

                FxColumnHeader col = new FxColumnHeader();
                col.Text = FxFramework.Framework.Translator.GetLocalizedString("!strClassSpvSingleUnitObjectName");
                this.lstUnitsPending.Columns.Add(col);

                col = new FxColumnHeader();
                col.Text = FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvDownloadTimeTableInitDateLabel");
                this.lstUnitsPending.Columns.Add(col);

                col = new FxColumnHeader();
                col.Text =  FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvDownloadTimeTableEndHourLabel");
                this.lstUnitsPending.Columns.Add(col);

                col = new FxColumnHeader();
                col.Text =  FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvSingleUnitCamerasLabel");
                this.lstUnitsPending.Columns.Add(col);
            }
            else
                this.lstUnitsPending.Items.Clear();
            
            // Loaded fresh on each show, so the list reflects the current state.
            FxCollection units = new FxCollection(typeof(Objects.SpvSingleUnit));
            units.AddCondition("DownloadVideo", FxOperator.Equal, Objects.SpvDownloadVideoState.Requested);
            // Without ApplyToAllUnits, only units assigned to this patrol are listed.
            if(!this.currentPatrol.ApplyToAllUnits)
                units.AddCondition("Patrol", FxOperator.Equal, this.currentPatrol);
            units.GetObjects();
            
            if(units.HaveObjects())
            {
                foreach(Objects.SpvSingleUnit unit in units.Objects)
                {
                    FxListViewItem item = new FxListViewItem();
                    item.Text = unit.Name;
                    item.ImageIndex = unit.GetIconIndex();
                    item.Tag = unit;
                    item.SubItems.Add(unit.InitDownload.ToString());
                    item.SubItems.Add(unit.EndDownload.ToString());

                    // Gets the cameras to download
                    FxCollection camerasToDownload = new FxCollection(typeof(Objects.SpvDownloadCamera));
                    camerasToDownload.AddCondition("Unit", FxOperator.Equal, unit);
                    camerasToDownload.GetObjects();

                    // Camera names are joined with ", ". Example: cameras A and B give "A, B"; a
                    // unit with none gets an empty cell.
                    string cameras = "";
                    if(camerasToDownload.HaveObjects())
                    {
                        foreach(Objects.SpvDownloadCamera downloadCamera in camerasToDownload.Objects)
                        {
                            // Each download camera's Camera is resolved to its object to read its
                            // name.
                            FxDBObject camera = downloadCamera.Camera.GetDBObject();
                            if(cameras == "")
                            {   cameras = camera.Name;}
                            else
                                cameras += ", " + camera.Name;
                        }
                    }

                    item.SubItems.Add(cameras);
                    this.lstUnitsPending.Items.Add(item);
                }
            }

            // Column widths are reset to -1 after filling, as for the task list.
            foreach(FxColumnHeader col in this.lstUnitsPending.Columns)
                col.Width = -1;

            // Added without a Contains check; the click handler calls this only when the list is
            // not shown.
            this.Controls.Add(this.lstUnitsPending);

            // The button now returns to the task view, and its new width moves it and the layout.
            this.ChangeButtonText(FxFramework.Framework.Translator.GetLocalizedString("!strMessageGoBack"));

            this.Invalidate();
        }

        /// <summary>
        /// Reverses ShowPendingUnits: removes the units list, restores the button text and shows
        /// again the controls still in Controls.
        /// </summary>
        private void HidePendingUnits()
        {
            // The units list is removed from Controls, not disposed, so the next show reuses it.
            this.Controls.Remove(this.lstUnitsPending);
            this.ChangeButtonText(FxFramework.Framework.Translator.GetLocalizedString("!strMessageViewConfiguration")); ;

            // Shows the viewer controls
            if(this.lstTasks != null && this.Controls.Contains(lstTasks))
                this.lstTasks.Visible = true;

            // Only boxes still in Controls are made visible again.
            if(this.txtFirstSampleRecordedImageHour != null && this.Controls.Contains(this.txtFirstSampleRecordedImageHour))
            {
                this.txtFirstSampleRecordedImageHour.Visible = true;
                this.txtSecondSampleRecordedImageHour.Visible = true;
                this.txtMaximumNoVideoHoursNumber.Visible = true;
                this.txtMinimumVideoDaysNumber.Visible = true;
            }
        }

        #endregion

        #endregion
    }

    #endregion
}
