/*
 * Lets a user trim the event database by deleting unprotected events up to a date, deleting by a
 * filter chosen in the event view, or deleting all events, and lets them delete the database
 * backup file. The nested SpvRemoveByDate object raises DeleteEventlogFired from its own command,
 * and this class handles it with DeleteEventlog. The constructor makes that subscription and
 * Dispose removes it. Each delete path asks for Yes/No confirmation, deletes through
 * FxFramework.Client, compacts the database when more than 200 objects were removed, saves an
 * SpvDBDeletedEvent recording the deletion and refreshes the event view. UpdateSizeInformation
 * turns byte counts from FxDatabaseInformation into the megabyte figures shown by the read-only
 * size properties.
 */
using System;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.Database;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.Database
{
    [FxClass(
        Viewers = FxClassViewers.PropertyGrid | FxClassViewers.CommandControls,
        CommandDock = System.Windows.Forms.DockStyle.Bottom)]
    public class SpvCleanEventlog : FxObject, IDisposable
    {
        /// <summary>
        /// Date-range sub-object whose delete command reaches DeleteEventlog through the handler
        /// attached in the constructor.
        /// </summary>
        SpvRemoveByDate removeByDate;
        [FxProperty(Wrapper = FxPropertyWrapperStyle.Wrap, Height = 160)]
        public SpvRemoveByDate RemoveByDate
        {
            get { return removeByDate; }
            set { removeByDate = value; }
        }
        int currentEventsNumber;
        [FxProperty(
            NoDB = true,
            ReadOnly = true)]
        public int CurrentEventsNumber
        {
            get { return currentEventsNumber; }
            set
            {
                // The change event fires only on a real change, so setting the same count again
                // raises nothing.
                if (currentEventsNumber != value)
                {
                    currentEventsNumber = value;
                    if (CurrentEventsNumberChanged != null)
                        CurrentEventsNumberChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler CurrentEventsNumberChanged;

        string currentEventlogSize;
        [FxProperty(
            NoDB = true,
            ReadOnly = true)]
        public string CurrentEventlogSize
        {
            get { return currentEventlogSize; }
            set
            {
                // String inequality compares by value, so assigning equal text raises no event.
                if (currentEventlogSize != value)
                {
                    currentEventlogSize = value;
                    if (CurrentEventlogSizeChanged != null)
                        CurrentEventlogSizeChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler CurrentEventlogSizeChanged;

        string currentBackupSize;
        [FxProperty(
            NoDB = true,
            ReadOnly = true)]
        public string CurrentBackupSize
        {
            get { return currentBackupSize; }
            set
            {
                if (currentBackupSize != value)
                {
                    currentBackupSize = value;
                    if (CurrentBackupSizeChanged != null)
                        CurrentBackupSizeChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler CurrentBackupSizeChanged;

        /// <summary>
        /// Free disk space in whole megabytes, set by UpdateSizeInformation; unlike the other size
        /// properties it has no change event.
        /// </summary>
        ulong freeDiskSize;
        [FxProperty(
            NoDB = true,
            ReadOnly = true)]
        public ulong FreeDiskSize
        {
            get { return freeDiskSize; }
            set { freeDiskSize = value; }
        }

        /// <summary>
        /// Reads the current event count only when the root object is an SpvRoot. It then refreshes
        /// database information, through the framework session on a server and through the client
        /// elsewhere. The DeleteEventlogFired subscription made at the end lets the date
        /// sub-object's command run DeleteEventlog.
        /// </summary>
        public SpvCleanEventlog()
        {
            SpvRoot server = FxFramework.Framework.RootObject as SpvRoot;
            if (server != null)
                CurrentEventsNumber = server.GetEventsNumber();

            if (FxFramework.IsServer)
                FxFramework.Framework.FrameworkSession.RefreshDatabaseInformation(false);
            else
                FxFramework.Client.RefreshDatabaseInformation(false);
            
            removeByDate = new SpvRemoveByDate();
            removeByDate.DeleteEventlogFired += new EventHandler(removeByDate_DeleteEventlogFired);
        }

        void removeByDate_DeleteEventlogFired(object sender, EventArgs e)
        {
            DeleteEventlog();
        }

        /// <summary>
        /// Deletes every unprotected FxEvent dated on or before the chosen date, after
        /// confirmation; without a date sub-object the cutoff is the current time.
        /// </summary>
        public void DeleteEventlog()
        {
            DateTime fxDateToDelete = this.removeByDate != null ? this.removeByDate.MaxDateToDelete : DateTime.Now;
            // The size estimate only selects and fills the confirmation text, and zero picks the
            // message without a size. For example, 7,340,032 bytes divided by 1,048,576 gives 7,
            // shown as "7.00".
            long deletedSize = FxFramework.Client.GetDeletedObjectsFxFileSpace(fxDateToDelete);
            double deletedSizeMB = deletedSize / (1024d * 1024d);

            FxFilter filter = new FxFilter(typeof(FxEvent));
            filter.AddCondition("Date", FxOperator.LessEqual, fxDateToDelete);
            // Protected events never match this filter, so they are kept.
            filter.AddCondition("Protected", FxOperator.Equal, false);

            string message;
            if (deletedSizeMB == 0)
                message = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxTextToBeDeleted", fxDateToDelete.ToShortDateString());
            else
                message = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxTextSizeToBeDeleted", fxDateToDelete.ToShortDateString(), deletedSizeMB.ToString("F"));
            DialogResult dialog = FxFramework.Client.ApplicationMessages.ShowMessageBox(message, "!strMessageBoxTitleSizeToBeDeleted", MessageBoxIcon.Exclamation, MessageBoxButtons.YesNo, 0);

            if (dialog == DialogResult.Yes)
            {
                SpvRoot server = FxFramework.Framework.RootObject as SpvRoot;
                // More than 200 deleted objects triggers a compaction here and, further down, a
                // full reload of the event collection instead of a row selection.
                int result = FxFramework.Client.DeleteEventObjectsByFilter(filter, false);
                if (result > 200)
                    FxFramework.Client.CompactDatabase();

                FxDatabaseInformation info = FxFramework.Client.DatabaseInformation;
                // Passing -1 as the external size makes UpdateSizeInformation show a placeholder
                // text instead of a figure. The stored external size and the size-limit flag are
                // reset on the next two lines.
                UpdateSizeInformation(info.DataFileSize, info.BackupFileSize, -1, info.FreeDisk);
                FxFramework.Client.DatabaseInformation.ExternalFilesSize = -1;
                FxFramework.Client.DatabaseInformation.MaximumDatabaseSizeReached = false;
                
                CurrentEventsNumber = server.GetEventsNumber();

                // The deletion is itself recorded as a new event, which the small-deletion branch
                // below selects in the event page.
                SpvDBDeletedEvent evt = new SpvDBDeletedEvent();
                evt.Description = FxFramework.Framework.Translator.GetLocalizedString("!strClassSpvDBDeletedEventClassDescription", fxDateToDelete.ToShortDateString());
                evt.Save();
                ((SpvClient)FxFramework.Client).ForceToCheckPendingVAVs();
               
                // Force reload UI
                if (result > 200)
                    server.ReloadEventCollection();
                else if (server != null && server.EventSelection != null && server.EventSelection.Selector != null)
                {
                    // Instead of reloading, selects the first tree node and then the row of the
                    // event just saved.
                    server.EventSelection.Selector.FilterEditorAndNodeSelector.Tree.SelectedNode = (IFxNode)server.EventSelection.Selector.FilterEditorAndNodeSelector.Tree[0];
                    server.EventSelection.Selector.PageCollection.PageCollection.SelectedRow = evt;
                }
            }
        }

        /// <summary>
        /// Deletes the unprotected objects matching a filter chosen in the event view, after
        /// confirmation. A bulk delete is used when the filter can be rebuilt as an FxEvent filter.
        /// Otherwise the matching objects are fetched and deleted one at a time, and CancelDelete
        /// can interrupt that loop.
        /// </summary>
        public void DeleteEventlogByFilter(FxFilter selectedFilter)
        {
            DialogResult dialog = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strQuestionDeleteEventsByFilter", "!strMethodSpvCleanEventlogDeleteEventlogByFilterCaption", MessageBoxIcon.Exclamation, MessageBoxButtons.YesNo, 0); ;

            if (dialog == DialogResult.Yes)
            {
                // Reset so that a cancel from an earlier run does not stop this one.
                cancelDelete = false;
                FxFilter filter = null;
                try
                {
                    // A rebuild is tried only when the filter's type is SpvUnitEvent or one of its
                    // base types.
                    if (selectedFilter.Type.IsAssignableFrom(typeof(SpvUnitEvent)))
                    {
                        filter = new FxFilter(typeof(FxEvent));
                        foreach (FxCondition condition in selectedFilter.Conditions)
                        {
                            // Every condition must be declared on FxEvent or one of its base
                            // classes. A single condition that is not drops the rebuilt filter and
                            // sends the delete down the one-by-one path.
                            if (!condition.PropertyInfo.DeclaringClassInfo.ClassType.IsAssignableFrom(typeof(FxEvent)))
                            {
                                filter = null;
                                break;
                            }
                            filter.AddCondition(condition.Property, condition.Operator, condition.Value);
                        }
                        if (filter != null)
                            filter.AddCondition("Protected", FxOperator.Equal, false);
                    }
                }
                catch
                {
                    // Any exception while rebuilding also falls back to the one-by-one path
                    // instead of stopping the delete.
                    filter = null;
                }
                    
                SpvRoot server = FxFramework.Framework.RootObject as SpvRoot;
                
                int result = 0;
                if (filter != null)
                    result = FxFramework.Client.DeleteEventObjectsByFilter(filter, false);
                else
                {
                    // The Protected condition is added to a clone rather than to selectedFilter
                    // itself.
                    filter = selectedFilter.Clone() as FxFilter;
                    filter.AddCondition("Protected", FxOperator.Equal, false);
                    
                    FxObject[] objects = FxFramework.Client.SelectObjects(filter, filter.Type, false, 0, 0, false);
                    FxCollection c1 = new FxCollection(filter.Type);
                    if (filter.Conditions != null && filter.Conditions.Count > 0)
                    {
                        foreach (FxCondition condition in filter.Conditions)
                        {
                            c1.AddCondition(condition.Property, condition.Operator, condition.Value);
                        }
                    }
                    c1.GetObjects();
                    // Here result is the number of selected objects, not the number deleted before
                    // a cancel, and it drives the compaction threshold below.
                    result = objects == null ? 0 : objects.Length;
                    if (result > 0)
                    {
                        for (int i = 0; i < objects.Length; i++)
                        {
                            // Checked before each delete, so setting CancelDelete from elsewhere
                            // stops the loop before the next object.
                            if (cancelDelete)
                                break;
                            objects[i].Delete();
                        }
                    }
                }

                if (result > 200)
                    FxFramework.Client.CompactDatabase();

                SpvDBDeletedEvent evt = new SpvDBDeletedEvent();
                // The recorded event's description takes no date argument, unlike the date-based
                // path.
                evt.Description = FxFramework.Framework.Translator.GetLocalizedString("!strClassSpvDBDeletedEventClassDescription2");
                evt.Save();
                ((SpvClient)FxFramework.Client).ForceToCheckPendingVAVs();
                // Force reload UI
                if (filter != null && result > 200)
                    server.ReloadEventCollection();
                else if (server != null && server.EventSelection != null && server.EventSelection.Selector != null)
                {
                    server.EventSelection.Selector.FilterEditorAndNodeSelector.Tree.SelectedNode = (IFxNode)server.EventSelection.Selector.FilterEditorAndNodeSelector.Tree[0];
                    server.EventSelection.Selector.PageCollection.PageCollection.SelectedRow = evt;
                }
            }
        }

        /// <summary>
        /// Written only through the write-only CancelDelete property and read only by the
        /// one-by-one loop in DeleteEventlogByFilter.
        /// </summary>
        private bool cancelDelete = false;
        public bool CancelDelete
        {
            set { cancelDelete = value; }
        }

        /// <summary>
        /// Deletes the database backup file and then refreshes database information, sending both
        /// calls through the framework session on a server and through the client elsewhere. The
        /// backup size is then shown as 0. Any failure is reported in a message box together with
        /// its inner exception.
        /// </summary>
        [FxCommand(LayoutAtEnd = true)]
        public void DeleteBackupFile()
        {
            try
            {
                if (FxFramework.IsServer)
                    FxFramework.Framework.FrameworkSession.DeleteDatabaseBackupFile();
                else
                	FxFramework.Client.DeleteDatabaseBackupFile();

                if (FxFramework.IsServer)
                    FxFramework.Framework.FrameworkSession.RefreshDatabaseInformation(false);
                else
                    FxFramework.Client.RefreshDatabaseInformation(false);
                FxDatabaseInformation info = FxFramework.Client.DatabaseInformation;
                UpdateSizeInformation(info.DataFileSize, 0, info.ExternalFilesSize, info.FreeDisk);
            }
            catch (Exception Ex)
            {
                FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionErrorDeleteBackupFile", Ex.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
            }
        }

        /// <summary>
        /// Deletes every event through a filter with no conditions, after confirmation. It is the
        /// only call here that passes true as the second argument of DeleteEventObjectsByFilter. It
        /// always reloads the event collection and does not select the new record.
        /// </summary>
        [FxCommand(LayoutAtEnd = true)]
        public void DeleteAllEvents()
        {
            DialogResult dialog = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strQuestionDeleteAllEvents", "!strTitleDeleteAllEvents", MessageBoxIcon.Exclamation, MessageBoxButtons.YesNo, 0);

            if (dialog == DialogResult.Yes)
            {
                SpvRoot server = FxFramework.Framework.RootObject as SpvRoot;
                FxFilter filter = new FxFilter(typeof(FxEvent));
                int result = FxFramework.Client.DeleteEventObjectsByFilter(filter, true);
                if (result > 200) 
                    FxFramework.Client.CompactDatabase();

                SpvDBDeletedEvent evt = new SpvDBDeletedEvent();
                evt.Description = FxFramework.Framework.Translator.GetLocalizedString("!strAllEventsRemovedDescription");
                evt.Save();

                FxDatabaseInformation info = FxFramework.Client.DatabaseInformation;
                UpdateSizeInformation(info.DataFileSize, info.BackupFileSize, -1, info.FreeDisk);
                FxFramework.Client.DatabaseInformation.ExternalFilesSize = -1;
                FxFramework.Client.DatabaseInformation.MaximumDatabaseSizeReached = false;
                
                CurrentEventsNumber = server.GetEventsNumber();
                ((SpvClient)FxFramework.Client).ForceToCheckPendingVAVs();

                // Force reload UI
                server.ReloadEventCollection();
            }
        }

        [FxCommand(LayoutAtEnd = true, Caption = "!strMethodFxFormToolBarControlsCloseCaption")]
        public void CloseWindow()
        {
            CloseViewers();
        }

        /// <summary>
        /// Converts byte counts to megabytes for the read-only properties. The event-log size is
        /// the data file plus the external files, and it is shown only when extSize is positive;
        /// otherwise a localized placeholder text is shown. For example, dbSize 52,428,800 and
        /// extSize 10,485,760 give 62,914,560 / 1,048,576 = 60, shown as "60.00".
        /// </summary>
        public void UpdateSizeInformation(long dbSize, long bkpSize, long extSize, ulong freeSize)
        {
            double crntFileSize = (dbSize + (extSize > 0 ? extSize : 1)) / (1024d * 1024d);
            double bkpFileSize = bkpSize / (1024d * 1024d);
            CurrentEventlogSize = extSize > 0 ? crntFileSize.ToString("F") : FxFramework.Framework.Translator.GetLocalizedString("!strClassFxWaitServerQuestionObjectName");
            CurrentBackupSize = bkpFileSize.ToString("F");
            // Integer division truncates, so 3,221,225,472 free bytes give 3072.
            FreeDiskSize = freeSize / (1048576);
        }

        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Only the disposing path does any work, so the finalizer's call does nothing. The handler
        /// is removed with a new delegate instance, which works because delegate equality compares
        /// target and method.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (removeByDate != null)
                    removeByDate.DeleteEventlogFired -= new EventHandler(removeByDate_DeleteEventlogFired);
                GC.SuppressFinalize(this);
            }
        }
        ~SpvCleanEventlog()
        {
            Dispose(false);
        }
    }
}
