/*
 * Stores an event tied to one unit, with a free-text comment, and a patrol subclass that adds a
 * start and end time, a patrol reference and a report file. Each class writes its own fields into
 * SerializationInfo after the base fields and reads them back in the matching constructor. Each
 * class also handles string-keyed property access in switch statements and passes unknown names to
 * its base class. Deleting starts at DeleteRows. On a client it either opens the nested
 * SpvDeleteEvents command dialog, when a filter with conditions is given, or goes straight to a
 * confirmed delete of this single event that refuses protected events.
 */
using System;
using System.Drawing.Design;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Database;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Patrol;

#pragma warning disable 1591
namespace CymeNix.Supervisor.Events
{
    #region SpvUnitEvent
    [Serializable]
    [FxClass(TableName = "UnitRelatedEvents", CanFilter = true, MatrixView = System.Windows.Forms.View.Details)]
    public class SpvUnitEvent : FxEvent
    {
        #region SpvUnitEvent(...)
        /// <summary>
        /// Reference to the unit; null means no unit and is written to the stream as -1.
        /// </summary>
        private FxReference unit;
        private string comment;
        public SpvUnitEvent() { }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            
            // A missing unit is stored as -1, and the deserializing constructor turns any negative
            // value back into null, so real unit keys must be zero or above.
            info.AddValue("UnitId", (this.unit != null ? this.unit.GetKey() : -1));
            info.AddValue("Comment", this.Comment);
        }
        public SpvUnitEvent(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            if (info != null)
            {
                // Fields are restored through the properties, so SetDirty runs for each value that
                // differs from the field's starting value.
                this.Comment = info.GetValue("Comment", typeof(string)) as string;

                int unitId = (int)info.GetValue("UnitId", typeof(int));
                if (unitId >= 0)
                {
                    // The reference is rebuilt from the key alone and typed as SpvVirtualUnit
                    // whatever class the saved reference pointed at; for example a stored UnitId
                    // of 12 becomes FxReference(SpvVirtualUnit, 12), while -1 leaves Unit null.
                    this.Unit = new FxReference(typeof(SpvVirtualUnit), unitId);
                }
            }
            AfterSerializeConstructor(info, typeof(SpvUnitEvent));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Overridden only to attach the key, id and sort attributes; both accessors forward to the
        /// base.
        /// </summary>
        [FxProperty(Key = true, Id=true, NoUI = true, Sort = true)]
        public override int Id
        {
            get { return base.Id; }
            set { base.Id = value; }
        }

        [FxProperty(ReferencedClass = typeof(SpvVirtualUnit), Nullable = true, MaxPerRow=2)]
        public virtual FxReference Unit
        {
            get { return unit; }
            set
            {
                // object.Equals treats two nulls as equal and otherwise uses the reference's own
                // Equals, so reassigning an equal reference neither marks the object dirty nor
                // raises UnitChanged.
                if (!object.Equals(unit, value))
                {
                    unit = value;
                    SetDirty();
                    if (UnitChanged != null)
                        UnitChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler UnitChanged;

        [FxProperty(NoUI = true, Multiline = true, MaxPerRow = 2, EditInViewers = true)]
        public string Comment
        {
            get { return comment; }
            set
            {
                // Strings compare by value, so setting the same text again leaves the dirty state
                // and CommentChanged untouched.
                if (comment != value)
                {
                    comment = value;
                    SetDirty();
                    if (CommentChanged != null)
                        CommentChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler CommentChanged;

        #endregion
        #region CleanEventlog
        /// <summary>
        /// UI-only command object shown in a property-grid viewer. It keeps the event it was opened
        /// for and the filter the caller passed, and offers three commands; each command ends by
        /// closing its viewers.
        /// </summary>
        [FxClass(UIClass = true, Translate = false)]
        internal class SpvDeleteEvents : FxObject
        {
            SpvUnitEvent _parent;
            FxFilter selectedFilter;

            public SpvDeleteEvents(SpvUnitEvent _parent, FxFilter selectedFilter)
            {
                // The filter delete is offered only for a filter with at least one condition; a
                // null filter, null Conditions or an empty list all give false, and since the
                // field starts as true a false result also passes through the setter's change
                // event.
                DeleteEventlogByFilterVisible = (selectedFilter != null && selectedFilter.Conditions != null && selectedFilter.Conditions.Count > 0);
                this.selectedFilter = selectedFilter;
                // Raised again here whether or not the value changed.
                if (DeleteEventlogByFilterVisibleChanged != null)
                    DeleteEventlogByFilterVisibleChanged(this, EventArgs.Empty);
                this._parent = _parent;
            }

            [FxCommand(Caption = "!strMessageBoxTitleDeleteObject")]
            public void DeleteThis()
            {
                // Confirmation comes first; the protection check happens only after a Yes.
                System.Windows.Forms.DialogResult result = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxTextDeleteEventQuestion", "!strMessageBoxTitleDeleteObject", System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxButtons.YesNo);
                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    // A protected event is not deleted here; the user gets an error box instead.
                    if (_parent.Protected)
                        FxFramework.Client.ApplicationMessages.ShowMessageBox("!strPropertyFxEventProtectedLabel", null, "!strMessageBoxTitleError", System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
                    else
                        _parent.Delete();
                }
                // Reached on every path, including No, so the dialog closes whatever the answer.
                CloseWindow();
            }

            [FxCommand(Caption = "!strMethodSpvCleanEventlogDeleteEventlogByFilterCaption")]
            public void DeleteEventlogByFilter()
            {
                // SpvCleanEventlog is disposed as soon as the filtered delete returns, before the
                // window closes.
                using (SpvCleanEventlog cleanEventlog = new SpvCleanEventlog())
                {
                    cleanEventlog.DeleteEventlogByFilter(selectedFilter);
                }
                CloseWindow();
            }

            bool deleteEventlogByFilterVisible = true;
            [FxProperty(NoUI = true, NoDB=true)]
            public bool DeleteEventlogByFilterVisible
            {
                get { return deleteEventlogByFilterVisible; }
                set
                {
                    if (deleteEventlogByFilterVisible != value)
                    {
                        deleteEventlogByFilterVisible = value;
                        if (DeleteEventlogByFilterVisibleChanged != null)
                            DeleteEventlogByFilterVisibleChanged(this, EventArgs.Empty);
                    }
                }
            }
            public event EventHandler DeleteEventlogByFilterVisibleChanged;

            [FxCommand(Caption = "!strMethodFxFormToolBarControlsCloseCaption")]
            public void CloseWindow()
            {
                this.CloseViewers();
            }
        }

        /// <summary>
        /// Deletion entry point; off the client nothing happens. With a non-empty filter it opens
        /// SpvDeleteEvents modally so the user can choose between deleting this event and deleting
        /// what the filter matches; otherwise it deletes only this event, after the protection
        /// check and DeleteThis's own confirmation. The result is false on every path.
        /// </summary>
        public bool DeleteRows(FxFilter selectedFilter)
        {
            if (FxFramework.IsClient)
            {
                SpvDeleteEvents dlg = new SpvDeleteEvents(this, selectedFilter);
                if (dlg.DeleteEventlogByFilterVisible)
                {
                    // ShowDialog blocks until the viewer closes, and the using block disposes the
                    // form afterwards.
                    using (IFxForm form = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.PropertyGrids, new object[] { dlg }, null, false))
                        form.ShowDialog();
                }
                else
                {
                    // Checked before DeleteThis, so a protected event shows the error without
                    // first asking for confirmation.
                    if (Protected)
                        FxFramework.Client.ApplicationMessages.ShowMessageBox("!strPropertyFxEventProtectedLabel", null, "!strMessageBoxTitleError", System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
                    else
                        dlg.DeleteThis();
                }
            }
            return false;
        }
        #endregion

        #region SpvUnitEvent - Required overrides
        /// <summary>
        /// Name-based getter: find stays true for names handled here, and for any other name it is
        /// cleared and the base class decides both the value and find.
        /// </summary>
        public override object GetPropertyValue(string property, ref bool find)
        {
            find = true;
            object result = null;
            switch (property)
            {
                case "Unit":
                    result = this.Unit;
                    break;
                case "Comment":
                    result = this.Comment;
                    break;
                default:
                    find = false;
                    break;
            }

            if (!find)
                result = base.GetPropertyValue(property, ref find);

            return result;
        }
        /// <summary>
        /// Values are cast directly, so a value of the wrong type throws InvalidCastException
        /// rather than returning false; unknown names go to the base class, whose result is
        /// returned.
        /// </summary>
        public override bool SetPropertyValue(string property, object value)
        {
            bool result = true;
            switch (property)
            {
                case "Unit":
                    this.Unit = (FxReference)value;
                    break;
                case "Comment":
                    this.Comment = (string)value;
                    break;
                default:
                    result = false;
                    break;
            }
            if (!result)
                result = base.SetPropertyValue(property, value);
            return result;
        }
        #endregion
    }
    #endregion
    #region SpvPatrolEvent

    /// <summary>
    /// Patrol event stored in its own table; it hides several inherited properties from the UI and
    /// adds the patrol's time span, the patrol reference and an HTML report file.
    /// </summary>
    [Serializable]
    [FxClass(TableName = "PatrolEvents")]
    public class SpvPatrolEvent : SpvUnitEvent
    {
        #region SpvPatrolEvent(...)
        private DateTime initDateTime;
        private DateTime endDateTime;
        private FxReference patrol;
        private FxFile reportFile;
        public SpvPatrolEvent()
            : base()
        {
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);

            // ReportFile is not written here, so it is not part of the serialized data.
            info.AddValue("InitDateTime", InitDateTime);
            info.AddValue("EndDateTime", EndDateTime);
            info.AddValue("Patrol", Patrol);
        }
        public SpvPatrolEvent(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            if (info != null)
            {
                // GetValue throws if a key is missing, and the cast requires a stored DateTime.
                InitDateTime = (DateTime)info.GetValue("InitDateTime", typeof(DateTime));
                EndDateTime = (DateTime)info.GetValue("EndDateTime", typeof(DateTime));

                // Patrol was stored as an object, so a null reference comes back as null through
                // the as cast.
                this.Patrol = info.GetValue("Patrol", typeof(FxReference)) as FxReference;
            }
            AfterSerializeConstructor(info, typeof(SpvPatrolEvent));
        }


        #endregion

        #region Properties
        [FxProperty(NoUI = true)]
        public DateTime InitDateTime
        {
            get
            {
                return initDateTime;
            }
            set
            {
                if (initDateTime != value)
                {
                    initDateTime = value;
                    SetDirty();
                    if (InitDateTimeChanged != null)
                        InitDateTimeChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler InitDateTimeChanged;

        [FxProperty(NoUI=true)]
        public DateTime EndDateTime
        {
            get
            {
                return endDateTime;
            }
            set
            {
                if (endDateTime != value)
                {
                    endDateTime = value;
                    SetDirty();
                    if (EndDateTimeChanged != null)
                        EndDateTimeChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler EndDateTimeChanged;

        [FxProperty(ReferencedClass = typeof(SpvPatrol), Nullable = true, NoUI = true)]
        public FxReference Patrol
        {
            get
            {
                return patrol;
            }
            set
            {
                if (patrol != value)
                {
                    patrol = value;
                    SetDirty();
                    if (PatrolChanged != null)
                        PatrolChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler PatrolChanged;

        /// <summary>
        /// Re-declared to hide the unit from the UI and restate its attributes without Nullable;
        /// both accessors forward to the base, so dirty tracking and UnitChanged still come from
        /// SpvUnitEvent.
        /// </summary>
        [FxProperty(ReferencedClass = typeof(SpvVirtualUnit), NoUI = true)]
        public override FxReference Unit
        {
            get
            {
                return base.Unit;
            }
            set
            {
                base.Unit = value;
            }
        }

        /// <summary>
        /// This override and the two after it exist only to mark inherited properties NoUI; the
        /// base class keeps the values.
        /// </summary>
        [FxProperty(NoUI = true)]
        public override bool Protected
        {
            get { return base.Protected; }
            set { base.Protected = value; }
        }

        [FxProperty(NoUI = true)]
        public override string UserName
        {
            get { return base.UserName; }
            set { base.UserName = value; }
        }

        [FxProperty(NoUI = true)]
        public override string MachineName
        {
            get { return base.MachineName; }
            set { base.MachineName = value; }
        }

        /// <summary>
        /// Not stored in the database and not serialized; assigning it neither calls SetDirty nor
        /// raises an event.
        /// </summary>
        [FxProperty(NoDB = true, NoUI = true, Cloned = true, FileType = FxFileType.ReportFile, FileExtension = "html")]
        public FxFile ReportFile
        {
            get { return reportFile; }
            set
            {
                if (reportFile != value)
                {
                    reportFile = value;
                }
            }
        }
        #endregion
        #region SpvPatrolEvent - Required overrides
        /// <summary>
        /// Adds the four patrol fields to the lookup and falls back to SpvUnitEvent, which handles
        /// Unit and Comment before passing on to its own base.
        /// </summary>
        public override object GetPropertyValue(string property, ref bool find)
        {
            find = true;
            object result = null;
            switch (property)
            {
                case "InitDateTime": result = InitDateTime; break;
                case "EndDateTime": result = EndDateTime; break;
                case "Patrol": result = Patrol; break;
                case "ReportFile": result = ReportFile; break;
                default: find = false; break;
            }
            if (!find)
                result = base.GetPropertyValue(property, ref find);

            return result;
        }
        public override bool SetPropertyValue(string property, object value)
        {
            bool result = true;
            switch (property)
            {
                // A null value for either date fails the unboxing cast with a
                // NullReferenceException.
                case "InitDateTime": InitDateTime = (DateTime)value; break;
                case "EndDateTime": EndDateTime = (DateTime)value; break;
                case "Patrol": Patrol = (FxReference)value; break;
                case "ReportFile": ReportFile = (FxFile)value; break;
                default: result = false; break;
            }
            if (!result)
                result = base.SetPropertyValue(property, value);
            return result;
        }
        #endregion
    }
    #endregion
}
#pragma warning restore 1591
