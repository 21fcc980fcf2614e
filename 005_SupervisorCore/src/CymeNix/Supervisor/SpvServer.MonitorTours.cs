/*
 * Handles four jobs for the supervisor server: touring monitors through screen configurations,
 * tracking each unit's firmware upgrade state, forwarding patrol tasks and video download
 * requests, and the periodic framework tick that drives them. StartListeningMonitorTours registers
 * handlers for new, updated and deleted tour records and monitor layout records. Those handlers
 * pass each change to ManageCollectionChanges, which adds, updates or removes entries in the
 * shared monitorToursDict. On every tick, FrameworkTick calls CheckMonitorTours, which reads that
 * dictionary, advances each tour's index once its interval has elapsed, and starts the next
 * configuration on the monitor. The version methods match a unit's model and version against
 * UpdateVersionList, save edit clones of the units, and keep HaveCriticalVersion in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Web;
using System.Threading;
using System.Xml.Schema;
using System.Security;
using CymeNix.Framework;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Patrol;

namespace CymeNix.Supervisor
{
   public partial class SpvServer : FxServer
   {
      /// <summary>
      /// Pairs an upgrade file name with its Uri and two mutable flags, Uploading and CancelUpload,
      /// which both start false.
      /// </summary>
      private class SpvUpgradeInfo
      {
         private string fileName;
         private Uri uri;
         private bool uploading;
         private bool cancelUpload;

         public SpvUpgradeInfo(string fileName, Uri uri)
         {
            this.fileName = fileName;
            this.uri = uri;
         }

         public string FileName { get { return fileName; } }
         public Uri Uri { get { return uri; } }
         public bool Uploading { get { return uploading; } set { uploading = value; } }
         public bool CancelUpload { get { return cancelUpload; } set { cancelUpload = value; } }
      }

      private partial class SpvMonitorTourInfo
      {
         /// <summary>
         /// Starting at DateTime.MinValue makes the first elapsed-time check in CheckMonitorTours
         /// huge, so a new tour switches on its first tick rather than waiting one full interval.
         /// </summary>
         private DateTime lastChange = DateTime.MinValue;
         /// <summary>
         /// -1 means "before the first entry": the next advance in CheckMonitorTours moves it to 0.
         /// </summary>
         private int currentIndex = -1;
         private bool selectAll;
         /// <summary>
         /// Interval in seconds; CheckMonitorTours compares it against TimeSpan.TotalSeconds.
         /// </summary>
         private int timeBetweenConfs;

         public SpvMonitorTourInfo(bool selectAll, int timeBetweenConfs, SpvMonitor monitor)
         {
            this.selectAll = selectAll;
            this.timeBetweenConfs = timeBetweenConfs;
            this.Monitor = monitor;
         }

         public DateTime LastChange { get { return lastChange; } set { lastChange = value; } }
         public int CurrentIndex { get { return currentIndex; } set { currentIndex = value; } }
         public bool SelectAll { get { return selectAll; } set { selectAll = value; } }
         public int TimeBetweenConfs { get { return timeBetweenConfs; } set { timeBetweenConfs = value; } }
      }

      #region Process Service Messages, Control Manager Messages And Session Connections Notification

      /// <summary>
      /// Loads every SpvQuadsLayout record on each call and returns the first one whose IsTour is
      /// true, or null if there is none; the result identifies the layout that tour-driven monitor
      /// layouts must point to.
      /// </summary>
      private SpvQuadsLayout GetTourQuad()
      {
         SpvQuadsLayout quadLayout = null;
         FxCollection quadsLayOut = new FxCollection(typeof(SpvQuadsLayout));
         quadsLayOut.GetObjects();
         if (quadsLayOut.HaveObjects())
         {
            foreach (SpvQuadsLayout qLat in quadsLayOut.Objects)
            {
               if (qLat.IsTour())
               {
                  quadLayout = qLat;
                  break;
               }
            }
         }
         return quadLayout;
      }

      /// <summary>
      /// Both record filters get the same handler for Update, Delete and New, so every kind of
      /// change goes through ManageCollectionChanges. confsMonitor is kept up to date because
      /// CheckMonitorTours indexes straight into it whenever a tour selects all configurations.
      /// </summary>
      private void StartListeningMonitorTours()
      {
         Trace.WriteLineIf(FxFramework.Traces.TraceMonitorTouring, "Start listening monitor tours");
         monitorQuadsLayoutFilter = new FxFilter(typeof(SpvMonitorQuadsLayout));
         FxFramework.Framework.AddEventListener(FxDBOperation.Update, monitorQuadsLayoutFilter,
            new FxRecordUpdatedEventHandler(MonitorQuadsLayOutChanged));
         FxFramework.Framework.AddEventListener(FxDBOperation.Delete, monitorQuadsLayoutFilter,
            new FxRecordUpdatedEventHandler(MonitorQuadsLayOutChanged));
         FxFramework.Framework.AddEventListener(FxDBOperation.New, monitorQuadsLayoutFilter,
            new FxRecordUpdatedEventHandler(MonitorQuadsLayOutChanged));

         confsMonitor = new FxCollection(typeof(SpvConfigurationMonitor));
         confsMonitor.KeepUpToDate();

         monitorTours = new FxFilter(typeof(SpvTourMonitor));
         FxFramework.Framework.AddEventListener(FxDBOperation.Update, monitorTours,
            new FxRecordUpdatedEventHandler(MonitorToursChanged));
         FxFramework.Framework.AddEventListener(FxDBOperation.Delete, monitorTours,
            new FxRecordUpdatedEventHandler(MonitorToursChanged));
         FxFramework.Framework.AddEventListener(FxDBOperation.New, monitorTours,
            new FxRecordUpdatedEventHandler(MonitorToursChanged));
      }

      /// <summary>
      /// Each block is guarded by a null check and nulls its field afterwards, so this can run
      /// before StartListeningMonitorTours or more than once without touching listeners that are
      /// not there.
      /// </summary>
      private void StopListeningMonitorTours()
      {
         Trace.WriteLineIf(FxFramework.Traces.TraceMonitorTouring, "Stop listening monitor tours");
         if (monitorTours != null)
         {
            FxFramework.Framework.RemoveEventListener(FxDBOperation.Update, monitorTours,
               new FxRecordUpdatedEventHandler(MonitorToursChanged));
            FxFramework.Framework.RemoveEventListener(FxDBOperation.Delete, monitorTours,
               new FxRecordUpdatedEventHandler(MonitorToursChanged));
            FxFramework.Framework.RemoveEventListener(FxDBOperation.New, monitorTours,
               new FxRecordUpdatedEventHandler(MonitorToursChanged));
            monitorTours = null;
         }

         if (monitorQuadsLayoutFilter != null)
         {
            FxFramework.Framework.RemoveEventListener(FxDBOperation.Update, monitorQuadsLayoutFilter,
               new FxRecordUpdatedEventHandler(MonitorQuadsLayOutChanged));
            FxFramework.Framework.RemoveEventListener(FxDBOperation.Delete, monitorQuadsLayoutFilter,
               new FxRecordUpdatedEventHandler(MonitorQuadsLayOutChanged));
            FxFramework.Framework.RemoveEventListener(FxDBOperation.New, monitorQuadsLayoutFilter,
               new FxRecordUpdatedEventHandler(MonitorQuadsLayOutChanged));
            monitorQuadsLayoutFilter = null;
         }

         if (confsMonitor != null)
         {
            confsMonitor.DontKeepUpToDate();
            confsMonitor = null;
         }
      }

      /// <summary>
      /// Finds the monitor layout that links the tour layout with the changed tour's view and takes
      /// the first match. If nothing matches, quadLayOut stays null and ManageCollectionChanges
      /// does nothing, so a tour edit only counts when such a layout exists.
      /// </summary>
      private void MonitorToursChanged(object sender, FxRecordUpdatedEventArgs e)
      {
         SpvTourMonitor monitorTour = e.Record.GetObject() as SpvTourMonitor;
         Trace.WriteLineIf(FxFramework.Traces.TraceMonitorTouring,
            "Monitor tour change, operation " + e.Operation + ". Monitor tour: " + monitorTour.Name);
         SpvMonitorQuadsLayout quadLayOut = null;
         FxCollection allQuadsLayOut = new FxCollection(typeof(SpvMonitorQuadsLayout));
         allQuadsLayOut.AddCondition("QuadsLayout", FxOperator.Equals, GetTourQuad());
         allQuadsLayOut.AddCondition("View", FxOperator.Equals, monitorTour.View);
         allQuadsLayOut.GetObjects();
         if (allQuadsLayOut.HaveObjects())
            quadLayOut = allQuadsLayOut.Objects[0] as SpvMonitorQuadsLayout;
         ManageCollectionChanges(quadLayOut, e.Operation, monitorTour, null);
      }

      /// <summary>
      /// The full object is tried first and the plain object is the fallback. Only layouts whose
      /// QuadsLayout equals the tour layout are handled, and the tour is reached through the
      /// layout's view rather than taken from the event.
      /// </summary>
      private void MonitorQuadsLayOutChanged(object sender, FxRecordUpdatedEventArgs e)
      {
         Trace.WriteLineIf(FxFramework.Traces.TraceMonitorTouring, "");
         SpvMonitorQuadsLayout quadLayOut = e.Record == null ? null :
            (e.Record.GetFullObject() as SpvMonitorQuadsLayout ?? e.Record.GetObject() as SpvMonitorQuadsLayout);
         Trace.WriteLineIf(FxFramework.Traces.TraceMonitorTouring,
            "Monitor quad layout change, operation " + e.Operation + ". Monitor quad layout: " + quadLayOut);
         if (quadLayOut != null && quadLayOut.QuadsLayout != null && quadLayOut.QuadsLayout.Equals(GetTourQuad()))
         {
            ManageCollectionChanges(quadLayOut, e.Operation, 
               ((SpvView)quadLayOut.View.GetObject()).MonitorTour.GetObject() as SpvTourMonitor, null);
         }
      }

      /// <summary>
      /// Without a layout and view, nothing changes. For a tour already tracked, a delete or a
      /// layout that is no longer LastSelected removes it; otherwise the interval and SelectAll
      /// flag are synced from the record. For an untracked tour, a non-delete change on a
      /// LastSelected layout starts tracking it on the layout's monitor.
      /// </summary>
      private void ManageCollectionChanges(SpvMonitorQuadsLayout quadLayOut, FxDBOperation operation, SpvTourMonitor monitorTour, SpvConfigurationMonitor confMon)
      {
         if (quadLayOut != null && quadLayOut.View != null)
         {
            if (monitorToursDict.ContainsKey(monitorTour))
            {
               SpvMonitorTourInfo monitorTourInfo = null;

               lock (monitorToursDict)
               {
                  monitorTourInfo = monitorToursDict[monitorTour];
               }

               if (operation == FxDBOperation.Delete || !quadLayOut.LastSelected)
               {
                  RemoveMonitorFromDictionary(monitorTour);
                  return;
               }

               // The new interval is measured against the unchanged LastChange, so it applies at
               // once: going from 30 to 10 seconds when 15 have already passed switches on the
               // next tick.
               if (monitorTourInfo.TimeBetweenConfs != monitorTour.TimeToChange)
               {
                  Trace.WriteLineIf(FxFramework.Traces.TraceMonitorTouring,
                     "Change time, new time = " + monitorTour.TimeToChange + " seconds");
                  monitorTourInfo.TimeBetweenConfs = monitorTour.TimeToChange;
               }

               if (monitorTourInfo.SelectAll != monitorTour.SelectAllConfigurations)
               {
                  Trace.WriteLineIf(FxFramework.Traces.TraceMonitorTouring,
                     "SelectAll change from " + monitorTourInfo.SelectAll + " to "
                     + monitorTour.SelectAllConfigurations);
                  monitorTourInfo.SelectAll = monitorTour.SelectAllConfigurations;
                  // A change of mode also changes which list the index points into, so it restarts
                  // at -1 and the next advance lands on entry 0 of the new list.
                  monitorTourInfo.CurrentIndex = -1;
                  return;
               }
            }
            else if (monitorTour != null && quadLayOut.LastSelected && operation != FxDBOperation.Delete)
            {
               AddMonitorToDictionary(monitorTour, quadLayOut.Monitor.GetObject() as SpvMonitor);
            }
         }
      }

      /// <summary>
      /// Runs on every framework tick. Tours whose monitor is null or deleted are collected and
      /// removed after the loop, so the key collection being enumerated is not modified during the
      /// loop. A monitor currently showing alarm video is skipped and keeps its index and timer.
      /// </summary>
      private void CheckMonitorTours()
      {
         if (monitorToursDict.Count > 0)
         {
            Trace.WriteLineIf(FxFramework.Traces.TraceMonitorTouring,
               "Check monitor tours: " + monitorToursDict.Count);
            ArrayList monitorToursToDelete = new ArrayList();
            foreach (SpvTourMonitor monitorTour in monitorToursDict.Keys)
            {
               SpvConfigurationMonitor confMon = null;

               SpvMonitorTourInfo monitorInfo = null;
            
               lock (monitorToursDict)
               {
                  monitorInfo = monitorToursDict[monitorTour];
               }

               if (monitorInfo.Monitor == null || monitorInfo.Monitor.Deleted)
               {
                  Trace.WriteLineIf(FxFramework.Traces.TraceMonitorTouring,
                     "Monitor is  " + (monitorInfo.Monitor == null ? "null" : "deleted"));
                  monitorToursToDelete.Add(monitorTour);
               }
               else
               {
                  if (monitorInfo.Monitor.ShowAlarmVideo)
                  {
                     if (MonitorVAVState == FxMonitorVAVState.Showing ||
                        MonitorVAVState == FxMonitorVAVState.HaveToShow)
                     {
                        Trace.WriteLineIf(FxFramework.Traces.TraceMonitorTouring,
                           "Vav is captured in monitor, ignore it: " + monitorInfo.Monitor);
                        continue;
                     }
                  }
                  if (monitorInfo.CurrentIndex < 0)
                  {
                     monitorInfo.CurrentIndex = -1;
                  }
                  // Example: with TimeBetweenConfs 20 and the last switch 25 seconds ago, 25 > 20,
                  // so the tour advances; at exactly 20 seconds it waits one more tick.
                  TimeSpan dif = DateTime.Now - monitorInfo.LastChange;
                  if (dif.TotalSeconds > monitorInfo.TimeBetweenConfs)
                  {
                     // With SelectAll set but confsMonitor empty, neither branch picks a
                     // configuration, LastChange is untouched, and the check repeats on every tick
                     // until configurations exist.
                     if (monitorInfo.SelectAll && confsMonitor.HaveObjects())
                     {
                        // The index wraps around the full configuration list: with 3
                        // configurations, index 2 becomes 3 and then resets to 0.
                        monitorInfo.CurrentIndex++;
                        if (monitorInfo.CurrentIndex >= confsMonitor.Objects.Count)
                        {
                           monitorInfo.CurrentIndex = 0;
                        }
                        Trace.WriteLineIf(FxFramework.Traces.TraceMonitorTouring,
                           "Number of selected monitor configurations: ALL");
                        confMon = confsMonitor.Objects[monitorInfo.CurrentIndex] as SpvConfigurationMonitor;
                     }
                     else if (!monitorInfo.SelectAll)
                     {
                        // The tour's configuration list is queried again on every switch, so edits
                        // to the tour take effect on the next rotation.
                        ArrayList confs = GetMonitorConfigurations(monitorTour);
                        Trace.WriteLineIf(FxFramework.Traces.TraceMonitorTouring,
                           "Number of selected monitor configurations: " + confs.Count);
                        if (confs.Count > 0)
                        {
                           // Example: from -1 the index becomes 0. If the list shrank from 5
                           // entries to 3 while the index was 4, it becomes 5, which is past the
                           // end and resets to 0.
                           monitorInfo.CurrentIndex = Math.Max(0, monitorInfo.CurrentIndex + 1);
                           if (monitorInfo.CurrentIndex >= confs.Count)
                           {
                              monitorInfo.CurrentIndex = 0;
                           }
                           confMon = confs[monitorInfo.CurrentIndex] as SpvConfigurationMonitor;
                        }
                     }
                  }
                  else
                  {
                     Trace.WriteLineIf(FxFramework.Traces.TraceMonitorTouring,
                        "No change quads in monitor " + monitorInfo.Monitor.Name +
                        ". CurrentIndex: " + monitorInfo.CurrentIndex + ". Wait: " + monitorInfo.TimeBetweenConfs + " seconds. Dif: " +
                        (DateTime.Now - monitorInfo.LastChange).TotalSeconds);
                  }

                  // confMon is null when the interval has not elapsed or there was nothing to
                  // pick. LastChange is only set on an actual switch, so the interval always
                  // counts from the last configuration shown.
                  if (confMon != null)
                  {
                     SpvSession session = (SpvSession)FxFramework.Framework.FrameworkSession;
                     Trace.WriteLineIf(FxFramework.Traces.TraceMonitorTouring, "Change quads in monitor " +
                        monitorInfo.Monitor.Name + ". Put " + confMon.Name);
                     // Asks the framework session to show the configuration's view on the monitor
                     // addressed by its IP address string.
                     session.StartQuads(confMon.View, monitorInfo.Monitor.IPAddressString);
                     monitorInfo.LastChange = DateTime.Now;
                  }
               }
            }
            if (monitorToursToDelete.Count > 0)
            {
               foreach (SpvTourMonitor tourMonitor in monitorToursToDelete)
               {
                  RemoveMonitorFromDictionary(tourMonitor);
               }
            }
         }
      }

      /// <summary>
      /// Returns the configurations linked to the tour, in the order the collection returns them. A
      /// link whose reference does not resolve as SpvConfigurationMonitor is added as null, and
      /// that turn of the rotation then shows nothing new.
      /// </summary>
      private ArrayList GetMonitorConfigurations(SpvTourMonitor tourMonitor)
      {
         ArrayList confs = new ArrayList();
         FxCollection configurationsTour =
            new FxCollection(typeof(SpvMonitorConfigurationTour));
         configurationsTour.AddCondition("Tour", FxOperator.Equals, tourMonitor);
         configurationsTour.GetObjects();
         if (configurationsTour.HaveObjects())
         {
            foreach (SpvMonitorConfigurationTour monitorConfigurationTour in configurationsTour.Objects)
            {
               confs.Add(monitorConfigurationTour.ConfigurationMonitor.GetObject() as SpvConfigurationMonitor);
            }
         }
         return confs;
      }

      #endregion

      #region Unit State For Version

      /// <summary>
      /// Returns the first update entry whose model matches the unit's model (compared in lower
      /// case) and whose VersionFrom equals the unit's version: MustActualize if the entry is
      /// critical, Actualizable if not, and NoActualizable when nothing matches.
      /// </summary>
      private SpvStateUnitVersion GetUnitVersionState(string unitModel, Version unitVersion)
      {
         SpvStateUnitVersion stateVersion = SpvStateUnitVersion.NoActualizable;
         foreach (SpvUpdateVersion updateVersion in UpdateVersionList.UpdateVersionList)
         {
            if (unitModel.ToLower() == updateVersion.Model.ToLower() &&
               FxObject.EqualsVersions(unitVersion, updateVersion.VersionFrom))
            {
               stateVersion = updateVersion.IsCritical ?
                  SpvStateUnitVersion.MustActualize : SpvStateUnitVersion.Actualizable;
               break;
            }
         }
         return stateVersion;
      }

      /// <summary>
      /// The stored upgrade state takes priority: Unknown gives NoActualizable, and Upgrading or
      /// Waiting give Actualizing. Only the three have-or-download states consult the update list
      /// the same way as the other overload; any state not listed keeps NoActualizable.
      /// </summary>
      private SpvStateUnitVersion GetUnitVersionState(string unitModel, Version unitVersion, SpvUpgradeState unitUpgradeState)
      {
         SpvStateUnitVersion stateVersion = SpvStateUnitVersion.NoActualizable;
         switch (unitUpgradeState)
         {
            case SpvUpgradeState.Unknown:
               stateVersion = SpvStateUnitVersion.NoActualizable;
               break;
            case SpvUpgradeState.Upgrading:
            case SpvUpgradeState.Waiting:
               stateVersion = SpvStateUnitVersion.Actualizing;
               break;
            case SpvUpgradeState.HaveUpgrade:
            case SpvUpgradeState.DownloadUpgrade:
            case SpvUpgradeState.DownloadingUpgrade:
               foreach (SpvUpdateVersion updateVersion in UpdateVersionList.UpdateVersionList)
               {
                  if (unitModel.ToLower() == updateVersion.Model.ToLower() &&
                     FxObject.EqualsVersions(unitVersion, updateVersion.VersionFrom))
                  {
                     stateVersion = updateVersion.IsCritical ?
                        SpvStateUnitVersion.MustActualize : SpvStateUnitVersion.Actualizable;
                     break;
                  }
               }
               break;
         }
         return stateVersion;
      }

      /// <summary>
      /// Called after a unit's version has changed. newState ignores the upgrade state. A unit that
      /// was waiting, upgrading, unknown or actualizing is settled: Unknown if no update applies to
      /// its new version, HaveUpgrade if one does. Example: a unit upgrading from a version with a
      /// critical entry to one with no entry becomes Unknown and NoActualizable, and because its
      /// old state was MustActualize the critical flag is recounted.
      /// </summary>
      public void VersionChanged(FxReference unitRef, Version oldVersion)
      {
         SpvSingleUnit unit = unitRef.GetFullObject() as SpvSingleUnit;
         if (unit != null && unit.Model != null && UpdateVersionList != null)
         {
            SpvStateUnitVersion newState = GetUnitVersionState(unit.Model, unit.UnitVersion);

            SpvSingleUnit cloneUnit = (SpvSingleUnit)unit.GetEditClone();
            if (cloneUnit.UpgradeState == SpvUpgradeState.Waiting ||
                cloneUnit.UpgradeState == SpvUpgradeState.Upgrading || 
                cloneUnit.UpgradeState == SpvUpgradeState.Unknown || 
                cloneUnit.StateUnitVersion == SpvStateUnitVersion.Actualizing)
            {
               switch (newState)
               {
                  case SpvStateUnitVersion.NoActualizable:
                     cloneUnit.UpgradeState = SpvUpgradeState.Unknown;
                     break;
                  case SpvStateUnitVersion.Actualizable:
                  case SpvStateUnitVersion.MustActualize:
                     cloneUnit.UpgradeState = SpvUpgradeState.HaveUpgrade;
                     break;
               }
            }
            cloneUnit.StateUnitVersion = GetUnitVersionState(unit.Model, unit.UnitVersion, cloneUnit.UpgradeState);
            cloneUnit.Save();

            // The comparison below uses the saved unit rather than the pre-save object.
            unit = cloneUnit.GetCachedVersion() as SpvSingleUnit;
            // The old state is recomputed from the update list for oldVersion, not read from the
            // stored field.
            SpvStateUnitVersion oldState = GetUnitVersionState(unit.Model, oldVersion);
            // HaveCriticalVersion is set directly when this unit becomes critical. It is recounted
            // across all cached units only when this unit stops being critical, because other
            // units may still need it.
            if (unit.StateUnitVersion != oldState)
            {
               if (unit.StateUnitVersion == SpvStateUnitVersion.MustActualize)
               {
                  HaveCriticalVersion = true;
               }
               else if (oldState == SpvStateUnitVersion.MustActualize)
               {
                  RecalculateHaveCriticalVersion();
               }
            }
         }
      }

      /// <summary>
      /// Saves only when the computed state differs from the stored one and the stored state is not
      /// Actualizing, so a unit mid-upgrade keeps Actualizing. The return value reflects the
      /// computed state even when nothing is saved; a unit with no model yields NoActualizable and
      /// false.
      /// </summary>
      private bool ActualizeUnitVersionStateAndSaveChanges(SpvSingleUnit unit)
      {
         SpvStateUnitVersion newState = SpvStateUnitVersion.NoActualizable;
         SpvStateUnitVersion oldState = unit.StateUnitVersion;
         if (unit.Model != null)
         {
            newState = GetUnitVersionState(unit.Model, unit.UnitVersion, unit.UpgradeState);
            if (oldState != newState && oldState != SpvStateUnitVersion.Actualizing)
            {
               SpvSingleUnit cloneUnit = (SpvSingleUnit)unit.GetEditClone();
               cloneUnit.StateUnitVersion = newState;
               cloneUnit.Save();
            }
         }
         return (newState == SpvStateUnitVersion.MustActualize);
      }

      /// <summary>
      /// Iterates a copied array rather than the live cached collection, so the loop covers a fixed
      /// set of units even if the collection changes while clones are saved. Any exception ends the
      /// pass silently.
      /// </summary>
      public void CheckUnitsVersionState()
      {
         try
         {
            bool mustActualize = false;
            if (UnitsCached.HaveObjects())
            {
               SpvSingleUnit[] myUnits = new SpvSingleUnit[UnitsCached.Objects.Count];
               UnitsCached.Objects.CopyTo(myUnits, 0);
               foreach (SpvSingleUnit myUnit in myUnits)
               {
                  // The method call comes first, so every unit is updated even after one has
                  // already set mustActualize; after that the flag only turns true, never back.
                  mustActualize = (ActualizeUnitVersionStateAndSaveChanges(myUnit) ? true : mustActualize);
               }
            }
            if (mustActualize)
            {
               HaveCriticalVersion = true;
            }
            else
            {
               RecalculateHaveCriticalVersion();
            }
         }
         catch { }
      }

      /// <summary>
      /// Reads the stored StateUnitVersion of the cached units, so it reflects what the version
      /// methods last saved.
      /// </summary>
      private void RecalculateHaveCriticalVersion()
      {
         IList toActualize = UnitsCached.SearchObjects("StateUnitVersion",
            FxOperator.Equals, SpvStateUnitVersion.MustActualize);
         HaveCriticalVersion = (toActualize != null && toActualize.Count > 0);
      }

      /// <summary>
      /// Rebuilds each cached unit's UpgradeState from the update list. On a matching entry, a
      /// downloaded file gives HaveUpgrade, a file still downloading gives DownloadingUpgrade, and
      /// otherwise it is DownloadUpgrade. Units that are Upgrading or Waiting keep their state when
      /// an entry matches. A unit with no matching entry, or an empty model, becomes Unknown, even
      /// if it was upgrading.
      /// </summary>
      private void ActualizeUpgradeUnitsState()
      {
         if (UnitsCached.HaveObjects())
         {
            SpvSingleUnit[] myUnits = new SpvSingleUnit[UnitsCached.Objects.Count];
            UnitsCached.Objects.CopyTo(myUnits, 0);
            foreach (SpvSingleUnit unit in myUnits)
            {
               SpvUpgradeState newUpgradeState = SpvUpgradeState.Unknown;
               if (UpdateVersionList.UpdateVersionList != null)
               {
                  foreach (SpvUpdateVersion updateVersion in UpdateVersionList.UpdateVersionList)
                  {
                     if (!string.IsNullOrEmpty(unit.Model) && unit.Model.ToLower() == updateVersion.Model.ToLower() &&
                        FxObject.EqualsVersions(unit.UnitVersion, updateVersion.VersionFrom))
                     {
                        if (unit.UpgradeState != SpvUpgradeState.Upgrading &&
                            unit.UpgradeState != SpvUpgradeState.Waiting)
                        {
                           if (updateVersion.IsFileDownload)
                           {
                              newUpgradeState = SpvUpgradeState.HaveUpgrade;
                              break;
                           }
                           else if (updateVersion.IsDownloadingFile)
                           {
                              newUpgradeState = SpvUpgradeState.DownloadingUpgrade;
                              break;
                           }
                           else
                           {
                              newUpgradeState = SpvUpgradeState.DownloadUpgrade;
                              break;
                           }
                        }
                        else
                        {
                           newUpgradeState = unit.UpgradeState;
                           break;
                        }
                     }
                  }
               }

               // Only changed units are saved, and StateUnitVersion is recomputed from the new
               // upgrade state in the same save, so the two fields stay consistent.
               if (unit.UpgradeState != newUpgradeState)
               {
                  SpvSingleUnit cloneUnit = unit.GetEditClone() as SpvSingleUnit;
                  cloneUnit.UpgradeState = newUpgradeState;
                  cloneUnit.StateUnitVersion = GetUnitVersionState(cloneUnit.Model, cloneUnit.UnitVersion, cloneUnit.UpgradeState);
                  cloneUnit.Save();
               }
            }
         }
      }

      #endregion

      #region Patrol Task

      /// <summary>
      /// Passes the request unchanged to the task manager; if there is no task manager, the call
      /// has no effect.
      /// </summary>
      public void GetTask(SpvTaskType taskType, FxReference unit, FxReference patrol, 
         DateTime firstSampleRecImage, DateTime secondSampleRecImage, string ipAddr, string userName)
      {
         if(taskManager != null)
         {
            taskManager.GetTask(taskType, unit, patrol, firstSampleRecImage, secondSampleRecImage, ipAddr, userName);
         }
      }

      #endregion

      /// <summary>
      /// On cancel, only the download state is reset and the stored start and end times stay as
      /// they were. Otherwise the integer is turned into its decimal string and parsed back as the
      /// enum, so 2 becomes "2" and then the member whose value is 2.
      /// </summary>
      public override void DownloadVideo(FxReference unit, int downloadVideoState, bool cancel, DateTime initDownload, DateTime endDownload)
      {
         if (cancel)
         {
            SpvSingleUnit unitObj = unit.GetEditClone() as SpvSingleUnit;
            unitObj.DownloadVideo = SpvDownloadVideoState.NoDownload;
            unitObj.Save();
         }
         else
         {
            SpvSingleUnit unitObj = unit.GetEditClone() as SpvSingleUnit;
            SpvDownloadVideoState downloadVideoStateEnum = (SpvDownloadVideoState)Enum.Parse(typeof(SpvDownloadVideoState), downloadVideoState.ToString(), true);
            unitObj.DownloadVideo = downloadVideoStateEnum;
            unitObj.InitDownload = initDownload;
            unitObj.EndDownload = endDownload;
            unitObj.Save();
         }
      }

      /// <summary>
      /// tasksDoAtMidnight is set only after every step has returned. If a step throws, the flag
      /// stays false and FrameworkTick retries the whole sequence on the next tick within hour 0.
      /// The database size check is skipped in install mode.
      /// </summary>
      private void DoTaskAtMidnight()
      {
         RemoveAllFilesFromTempFolder();

         CheckForLeftUnits();

         if (PatrolDaemon != null)
         {
            Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "Check for obsolete traces");
            PatrolDaemon.DeleteObsoletePatrolTraces();
         }
         else
         {
            Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "Do not check for obsolete traces, daemon does not exists");
         }

         if (!InstallMode)
         {
            BeginCheckDatabaseSize(true);
         }

         tasksDoAtMidnight = true;
      }
      #region Framework Tick

      /// <summary>
      /// All supervisor work is skipped in install mode or while SaveNotCorruptedData holds text,
      /// but the base tick always runs. Each later step has its own try block, so a failure in one
      /// does not stop the next.
      /// </summary>
      protected override void FrameworkTick()
      {
         if (!InstallMode && string.IsNullOrEmpty(SaveNotCorruptedData))
         {
            // The timestamp is updated before the downloads start, so a failed download is not
            // retried until another 24 hours have passed.
            if ((DateTime.Now - lastVersionListRequest).TotalHours >= 24)
            {
               lastVersionListRequest = DateTime.Now;
               DownloadListFile();
               DownloadNewsFile();
               if (supervisorInfo != null)
               {
                  supervisorInfo.RefreshSupervisorInfo();
                  supervisorInfo.UploadSupervisorInfo();
               }
            }
            // Once KeepVAVInMonitor seconds have passed since vsTvInitTime, the alarm video is
            // marked to be hidden, which lets CheckMonitorTours resume tours on monitors that show
            // alarm video.
            if (haveToRetrieveMonitorConf)
            {
               if ((DateTime.Now - vsTvInitTime).TotalSeconds >= KeepVAVInMonitor)
               {
                  MonitorVAVState = FxMonitorVAVState.HaveToHide;
               }
            }
            try
            {
               // Acts as a once-per-night latch: the tasks run on the first tick of hour 0 whose
               // flag is still false, and any tick in another hour clears the flag for the next
               // night.
               if (DateTime.Now.Hour == 0 && !tasksDoAtMidnight)
               {
                  DoTaskAtMidnight();
               }
               else if (DateTime.Now.Hour != 0)
               {
                  tasksDoAtMidnight = false;
               }
            }
            catch (Exception ex)
            {
               Trace.WriteLine("Error checking for left units: " + ex.Message);
            }
            try
            {
               CheckMonitorTours();
            }
            catch (Exception ex)
            {
               Trace.WriteLine("Error checking monitor tours: " + ex.Message);
            }
            if (remoteVideoDownload != null)
            {
               try
               {
                  remoteVideoDownload.ExecutePendingDownload();
                  // Pending downloads run on every tick, but listeners are notified only on every
                  // sixth tick, and then only if HaveToFireDownloadVideo finds the downloads
                  // dirty.
                  if (FrameworkTicks % 6 == 0)
                  {
                     HaveToFireDownloadVideo();
                  }
               }
               catch (Exception ex)
               {
                  Trace.WriteLine("Error executing pending downloads: " + ex.Message);
               }
            }
         }
         base.FrameworkTick();
      }

      /// <summary>
      /// The dirty flag is cleared before listeners are notified, so a change made during the
      /// notification marks the downloads dirty again and is reported on a later call.
      /// </summary>
      public void HaveToFireDownloadVideo()
      {
         if (remoteVideoDownload != null && remoteVideoDownload.DownloadsDirty)
         {
            remoteVideoDownload.DownloadsDirty = false;
            FireDownloadVideo(remoteVideoDownload.Downloads);
         }
      }

      #endregion
   }
}
