/*
 * Models a supervisor patrol as a database-backed framework object holding its schedule link,
 * execution times, task and unit links, and report flags. GetNextExecution turns the linked
 * schedule's frequency and hour window plus the last run time into the next due time. The
 * LastExecution setter and Save both store that result in NextExecution. Validate and Save handle
 * units shared between non-permanent patrols: Validate rejects an edit that would take every unit
 * from another patrol, and Save moves each newly added unit out of the other patrol that listed it
 * before storing this one. Afterwards Save links the schedule and the added units back to this
 * patrol. A nested SpvPatrolManage object supplies client-side start, stop and history commands,
 * which PrepareForView wraps in ManagePatrolDetail.
 */
using System;
using System.Web;
using System.Windows.Forms;
using System.Data;
using System.Collections;
using System.ServiceProcess;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Microsoft.Win32;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.Security;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.UI;
#region Documentation
/// <include file="Documentation/SpvPatrol.xml" path="Patrol/class[@name='SpvPatrol']/docs/*" />
#endregion
namespace CymeNix.Supervisor.Patrol
{
  [Serializable]
  [FxClass(
    TableName = "Patrols",
    CanFilter = true,
    FormWidth = 900,
    FormHeight = 600,
    EscToCancel = true,
    MatrixView = View.Details)]
  [FxAccessPermissions(FxAccessLevel.All, typeof(FxApplicationConfigurationPermission))]
  [FxAccessPermissions(FxAccessLevel.FullAccess, new Type[] {})]
  public class SpvPatrol : FxDBObject
  {

    #region Constructors

    #region GetObjectData
    /// <summary>
    /// Provides properties and values to serialize an object, if it is serializable.
    /// </summary>
    /// 
    /// <remarks>
    /// Override this method when inheriting from <seealso cref="FxDBObject">FxDBObject</seealso>
    /// or <seealso cref="FxObject">FxObject</seealso> to implement 
    /// <seealso cref="ISerializable">ISerializable</seealso> for an object, if it is 
    /// serializable.
    /// </remarks>
    /// 
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/method[@name='GetObjectData']/docs/*" />
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // The base class writes its own state first. The keys below must match the ones the
      // deserialization constructor reads, because GetValue looks each value up by name. Tasks and
      // Units are not written here; that constructor rebuilds them with InitCollectionFromObject
      // instead.
      base.GetObjectData(info, context);
      info.AddValue("PatrolType", this.PatrolType, typeof(SpvPatrolType));
      info.AddValue("PatrolIsPermanent", this.PatrolIsPermanent, typeof(bool));
      // Both execution times are stored. When the constructor restores LastExecution, its setter
      // recomputes the next time, and the stored value then replaces that result.
      info.AddValue("LastExecution", this.LastExecution, typeof(DateTime));
      info.AddValue("NextExecution", this.NextExecution, typeof(DateTime));
      // Only the reference is written. The cached Schedule object is not part of the serialized
      // state.
      info.AddValue("ScheduleReference", this.ScheduleReference, typeof(FxReference));
      info.AddValue("FirstSampleRecordedImageHour", this.FirstSampleRecordedImageHour, typeof(int));
      info.AddValue("SecondSampleRecordedImageHour", this.SecondSampleRecordedImageHour, typeof(int));
      info.AddValue("MinimumVideoDaysNumber", this.MinimumVideoDaysNumber, typeof(int));
      info.AddValue("MaximumNoVideoHoursNumber", this.MaximumNoVideoHoursNumber, typeof(int));
      info.AddValue("ApplyToAllUnits", this.ApplyToAllUnits, typeof(bool));
      info.AddValue("VerboseReport", this.VerboseReport, typeof(bool));
      info.AddValue("SendPatrolMail", this.SendPatrolMail, typeof(bool));
    }
    #endregion

    #region SpvPatrol constructor for deserialization
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/constructor[@name='SpvPatrol_deserialization']/docs/*" />
    public SpvPatrol(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // A null info skips all field restoration and leaves the field initializers' defaults.
      // AfterSerializeConstructor still runs in that case.
      if (info != null)
      {
        this.PatrolType = (SpvPatrolType)info.GetValue("PatrolType", typeof(SpvPatrolType));
        this.PatrolIsPermanent = (bool)info.GetValue("PatrolIsPermanent", typeof(bool));
        // This goes through the LastExecution setter, which recomputes NextExecution.
        // ScheduleReference is still null at this point, so GetNextExecution just returns the
        // restored LastExecution. The next line then overwrites that value with the stored next
        // time.
        this.LastExecution = (DateTime)info.GetValue("LastExecution", typeof(DateTime));
        this.NextExecution = (DateTime)info.GetValue("NextExecution", typeof(DateTime));
        // The 'as' cast gives null for a patrol with no schedule instead of throwing.
        this.ScheduleReference = info.GetValue("ScheduleReference", typeof(FxReference)) as FxReference;
        this.FirstSampleRecordedImageHour = (int)info.GetValue("FirstSampleRecordedImageHour", typeof(int));
        this.SecondSampleRecordedImageHour = (int)info.GetValue("SecondSampleRecordedImageHour", typeof(int));
        this.MinimumVideoDaysNumber = (int)info.GetValue("MinimumVideoDaysNumber", typeof(int));
        this.MaximumNoVideoHoursNumber = (int)info.GetValue("MaximumNoVideoHoursNumber", typeof(int));
        // The link collections come from the class metadata rather than from info, which matches
        // their absence from GetObjectData.
        this.InitCollectionFromObject(typeof(SpvPatrol), "Tasks");
        this.InitCollectionFromObject(typeof(SpvPatrol), "Units");
        this.ApplyToAllUnits = (bool)info.GetValue("ApplyToAllUnits", typeof(bool));
        this.VerboseReport = (bool)info.GetValue("VerboseReport", typeof(bool));
        this.SendPatrolMail = (bool)info.GetValue("SendPatrolMail", typeof(bool));
      }
      this.AfterSerializeConstructor(info, typeof(SpvPatrol));
    }
    #endregion

    #region SpvPatrol constructor
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/constructor[@name='SpvPatrol']/docs/*" />
    public SpvPatrol()
    { }
    #endregion

    #endregion

    #region Properties

    #region PatrolType
    SpvPatrolType patrolType = default(SpvPatrolType);
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='PatrolType']/docs/*" />
    [FxProperty(NoUI = true)]
    public SpvPatrolType PatrolType
    {
      get
      {
        return this.patrolType;
      }
      set
      {
        // Every setter in this class compares first, so assigning the current value neither marks
        // the object dirty nor raises a Changed event.
        if (this.patrolType != value)
        {
          this.patrolType = value;
          this.SetDirty();
        }
      }
    }
    #endregion

    #region PatrolIsPermanent
    // Delete, DeleteRows, DenyDeletionMessage and Validate use this flag to protect permanent
    // patrols. CanAddObject, GetChildObjectsFromCollection and the unit-moving logic in Validate
    // and Save only consider patrols where it is false.
    bool patrolIsPermanent = default(bool);
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='PatrolIsPermanent']/docs/*" />
    [FxProperty(NoUI = true)]
    public bool PatrolIsPermanent
    {
      get
      {
        return this.patrolIsPermanent;
      }
      set
      {
        if (this.patrolIsPermanent != value)
        {
          this.patrolIsPermanent = value;
          this.SetDirty();
        }
      }
    }
    #endregion

    #region LastExecution
    // Both execution times start at the same fixed timestamp. While no repeating schedule is
    // linked, GetNextExecution hands lastExecution back unchanged, so a new patrol reports equal
    // last and next times.
    DateTime lastExecution = new DateTime(1972, 8, 1, 7, 0, 0);
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='LastExecution']/docs/*" />
    [FxProperty(
      Sites = FxPropertySites.Properties | FxPropertySites.EditObject,
      Section = "",
      MaxPerRow = 2,
      Wrapper = FxPropertyWrapperStyle.Label)]
    public DateTime LastExecution
    {
      get
      {
        return this.lastExecution;
      }
      set
      {
        if (this.lastExecution != value)
        {
          this.lastExecution = value;
          this.SetDirty();
          // Listeners are notified before NextExecution is recomputed, so a LastExecutionChanged
          // handler still sees the previous next time.
          if (LastExecutionChanged != null)
          {
            LastExecutionChanged(this, new EventArgs());
          }
          // The due flag returned by reference is discarded and only the date is kept. Assigning
          // NextExecution raises NextExecutionChanged only if the date actually moves.
          bool devuelve1 = new bool();
          this.NextExecution = this.GetNextExecution(ref devuelve1);
        }
      }
    }

    // The event's delegate field is excluded from serialization, so subscribers are not carried
    // along with a serialized patrol.
    [field: NonSerialized()]
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/event[@name='LastExecutionChanged']/docs/*" />
    public event System.EventHandler LastExecutionChanged;
    #endregion

    #region NextExecution
    // Filled from GetNextExecution by the LastExecution setter and by Save. Its own setter does no
    // recomputation.
    DateTime nextExecution = new DateTime(1972, 8, 1, 7, 0, 0);
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='NextExecution']/docs/*" />
    [FxProperty(
      Sites = FxPropertySites.Properties | FxPropertySites.EditObject,
      Section = "",
      MaxPerRow = 2,
      Wrapper = FxPropertyWrapperStyle.Label)]
    public DateTime NextExecution
    {
      get
      {
        return this.nextExecution;
      }
      set
      {
        if (this.nextExecution != value)
        {
          this.nextExecution = value;
          this.SetDirty();
          if (NextExecutionChanged != null)
          {
            NextExecutionChanged(this, new EventArgs());
          }
        }
      }
    }

    [field: NonSerialized()]
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/event[@name='NextExecutionChanged']/docs/*" />
    public event System.EventHandler NextExecutionChanged;
    #endregion

    #region GetNextExecution()
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/method[@name='GetNextExecution()']/docs/*" />
    public DateTime GetNextExecution(ref bool needToBeExecuted)
    {
      // MaxValue means no schedule-based result. It survives when there is no schedule reference,
      // or when the frequency is once or never, and is replaced by lastExecution at the end.
      DateTime newNextExecution = DateTime.MaxValue;
      if (this.ScheduleReference != null)
      {
        // The referenced schedule is loaded and assigned through the Schedule setter, so that
        // setter's side effects also happen on every call here, including from
        // HaveToBeExecutedNow.
        this.Schedule = (SpvSchedule)this.ScheduleReference.GetObject();
        // Only repeating frequencies are computed. The candidate below is lastExecution advanced
        // by the frequency through SpvSchedule.AddFrequency, before the hour window is applied.
        if (this.Schedule.Frequency != SpvSchedule.SpvScheduleFrequency.once && this.Schedule.Frequency != SpvSchedule.SpvScheduleFrequency.never)
        {
          //Obtengo el dia y hora actual
          DateTime actualDateTime = DateTime.Now;

          //Obtengo la fecha en que deberia ejecutarse la proxima patrulla sin mirar las horas de inicio y fin
          DateTime nextExecutionWithoutTimeIntervalCheck = SpvSchedule.AddFrequency(this.Schedule.Frequency, this.lastExecution);

          //Si la fecha sin chequear las horas de inicio y fin es menor a la fecha y hora actuales realizo mas comprobaciones, sino comparo la fecha y hora con las de inicio y fin
          if (nextExecutionWithoutTimeIntervalCheck < actualDateTime)
          {
            //Si la hora actual es menor o igual a la de fin
            if ((actualDateTime.Hour >= this.Schedule.BeginingTimeInterval) &&
                (actualDateTime.Hour < this.Schedule.EndingTimeInterval ||
                this.Schedule.EndingTimeInterval == actualDateTime.Hour && actualDateTime.Minute == 0))
            {
              //La patrulla debe ser ejecutada ya mismo
              needToBeExecuted = true;
              // The window runs from BeginingTimeInterval up to, but not including,
              // EndingTimeInterval by hour, plus exactly End:00. With Begin 8 and End 18, 17:59
              // and 18:00 are inside and 18:01 is not. An overdue patrol whose current time is
              // inside the window is due now, so the result is the current time and the flag is
              // true.
              newNextExecution = actualDateTime;
            }
            else
            {
              //Si la hora actual es mayor a la de fin
              if (actualDateTime.Hour > this.Schedule.EndingTimeInterval ||
                  actualDateTime.Hour == this.Schedule.EndingTimeInterval && actualDateTime.Minute > 0)
              {
                // The patrol is overdue, but today's window has passed, so it runs tomorrow at
                // Begin:00. For example, 20:15 with a window of 8 to 18 gives tomorrow at 08:00.
                // The following else handles a current time before Begin and gives today at
                // Begin:00. Neither path touches needToBeExecuted, so the flag keeps the caller's
                // value.
                DateTime tempDateTime = actualDateTime.AddDays(1);
                newNextExecution = new DateTime(tempDateTime.Year, tempDateTime.Month,
                                                tempDateTime.Day, this.Schedule.BeginingTimeInterval, 0, 0);
              }
              else
              {
                //Si la hora actual es menor a la de inicio
                newNextExecution = new DateTime(actualDateTime.Year, actualDateTime.Month, actualDateTime.Day,
                                                this.Schedule.BeginingTimeInterval, 0, 0);
              }
            }
          }
          else
          {
            //Si la hora a la que deberia ejecutar la patrulla sin chequear el horario es mayor a la de comienzo
            if (nextExecutionWithoutTimeIntervalCheck.Hour >= this.Schedule.BeginingTimeInterval &&
                (nextExecutionWithoutTimeIntervalCheck.Hour < this.Schedule.EndingTimeInterval ||
                this.Schedule.EndingTimeInterval == nextExecutionWithoutTimeIntervalCheck.Hour && nextExecutionWithoutTimeIntervalCheck.Minute == 0))
            {
              // The candidate is not yet overdue and falls inside the window. When both the
              // candidate and the last run fall on today's date, the candidate is kept exactly.
              // For example, last run today at 09:00, candidate today at 11:30 and now 10:00 give
              // 11:30.
              if (nextExecutionWithoutTimeIntervalCheck.Year == actualDateTime.Year &&
                  nextExecutionWithoutTimeIntervalCheck.Month == actualDateTime.Month &&
                  nextExecutionWithoutTimeIntervalCheck.Day == actualDateTime.Day &&
                  this.lastExecution.Year == actualDateTime.Year && this.lastExecution.Month == actualDateTime.Month && this.lastExecution.Day == actualDateTime.Day)
              {
                newNextExecution = nextExecutionWithoutTimeIntervalCheck;
              }
              else if (nextExecutionWithoutTimeIntervalCheck.Year == actualDateTime.Year &&
                       nextExecutionWithoutTimeIntervalCheck.Month == actualDateTime.Month &&
                       nextExecutionWithoutTimeIntervalCheck.Day == actualDateTime.Day &&
                       this.lastExecution.Year == actualDateTime.Year && this.lastExecution.Month == actualDateTime.Month && this.lastExecution.Day != actualDateTime.Day &&
                       this.Schedule.BeginingTimeInterval == nextExecutionWithoutTimeIntervalCheck.Hour)
              {
                // The candidate is today and exactly in the Begin hour, and the last run was on
                // another day of the same month. Begin is kept, with the last run's minute. For
                // example, Begin 8, last run on the 3rd at 08:20 and candidate today at 08:45 give
                // today at 08:20.
                newNextExecution = new DateTime(nextExecutionWithoutTimeIntervalCheck.Year, nextExecutionWithoutTimeIntervalCheck.Month, nextExecutionWithoutTimeIntervalCheck.Day, this.Schedule.BeginingTimeInterval, this.lastExecution.Minute, 0);
              }
              else
              {
                // In any other in-window case, the candidate's day is kept but the time snaps to
                // Begin:00. For example, a candidate of tomorrow at 10:30 with Begin 8 gives
                // tomorrow at 08:00.
                newNextExecution = new DateTime(nextExecutionWithoutTimeIntervalCheck.Year, nextExecutionWithoutTimeIntervalCheck.Month, nextExecutionWithoutTimeIntervalCheck.Day, this.Schedule.BeginingTimeInterval, 0, 0);
              }
            }
            else
            {
              //Si la hora a la que deberia ejecutar la patrulla sin chequear el horario es mayor a la de fin o si la fecha y hora actuales son mayores a las de fin
              if (actualDateTime.Hour > this.Schedule.EndingTimeInterval ||
                 (actualDateTime.Hour == this.Schedule.EndingTimeInterval && actualDateTime.Minute > 0 ||
                  nextExecutionWithoutTimeIntervalCheck.Hour > this.Schedule.EndingTimeInterval ||
                  nextExecutionWithoutTimeIntervalCheck.Hour == this.Schedule.EndingTimeInterval && nextExecutionWithoutTimeIntervalCheck.Minute > 0))
              {
                // The candidate lies outside the window, and either it or the current time is past
                // End, so the run moves to the day after the candidate at Begin:00. For example, a
                // candidate of today at 19:00 with a window of 8 to 18 gives tomorrow at 08:00.
                // The else below covers a candidate before Begin and keeps the candidate's day at
                // Begin:00.
                DateTime tempDateTime = nextExecutionWithoutTimeIntervalCheck.AddDays(1);
                newNextExecution = new DateTime(tempDateTime.Year, tempDateTime.Month, tempDateTime.Day,
                                                this.Schedule.BeginingTimeInterval, 0, 0);
              }
              else
              {
                //Si la hora a la que deberia ejecutar la patrulla sin chequear el horario es menor a la de inicio
                newNextExecution = new DateTime(nextExecutionWithoutTimeIntervalCheck.Year, nextExecutionWithoutTimeIntervalCheck.Month, nextExecutionWithoutTimeIntervalCheck.Day,
                                                this.Schedule.BeginingTimeInterval, 0, 0);
              }
            }
            // Only the not-yet-overdue branch sets the flag this way. Snapping to Begin can land
            // in the past. For example, a candidate of today at 10:30, a last run yesterday, now
            // 09:00 and Begin 8 give today at 08:00, so the flag is true.
            needToBeExecuted = newNextExecution <= actualDateTime;
          }
        }
      }
      // With no repeating schedule, the result falls back to lastExecution, so callers that store
      // it leave NextExecution equal to the last run.
      if (newNextExecution == DateTime.MaxValue)
        newNextExecution = lastExecution;
      return newNextExecution;
    }
    #endregion

    #region HaveToBeExecutedNow()
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/method[@name='HaveToBeExecutedNow()']/docs/*" />
    public bool HaveToBeExecutedNow()
    {
      // The full computation runs only for its flag: the date is thrown away and NextExecution is
      // not updated. The flag starts false because several branches never assign it.
      bool b = false;
      this.GetNextExecution(ref b);
      return b;
    }
    #endregion

    #region VerboseReport
    bool verboseReport = default(bool);
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='VerboseReport']/docs/*" />
    [FxProperty(Sites = FxPropertySites.EditObject)]
    public bool VerboseReport
    {
      get
      {
        return this.verboseReport;
      }
      set
      {
        if (this.verboseReport != value)
        {
          this.verboseReport = value;
          this.SetDirty();
          if (VerboseReportChanged != null)
          {
            VerboseReportChanged(this, new EventArgs());
          }
        }
      }
    }

    [field: NonSerialized()]
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/event[@name='VerboseReportChanged']/docs/*" />
    public event System.EventHandler VerboseReportChanged;
    #endregion

    #region SendPatrolMail
    bool sendPatrolMail = default(bool);
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='SendPatrolMail']/docs/*" />
    [FxProperty(Sites = FxPropertySites.EditObject)]
    public bool SendPatrolMail
    {
      get
      {
        return this.sendPatrolMail;
      }
      set
      {
        if (this.sendPatrolMail != value)
        {
          this.sendPatrolMail = value;
          this.SetDirty();
          if (SendPatrolMailChanged != null)
          {
            SendPatrolMailChanged(this, new EventArgs());
          }
        }
      }
    }

    [field: NonSerialized()]
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/event[@name='SendPatrolMailChanged']/docs/*" />
    public event System.EventHandler SendPatrolMailChanged;
    #endregion

    #region ScheduleReference
    FxReference scheduleReference = null;
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='ScheduleReference']/docs/*" />
    [FxProperty(
      ReferencedClass = typeof(SpvSchedule),
      Cascade = FxReferenceCascadeType.DeleteOnParentDelete,
      NoUI = true)]
    public FxReference ScheduleReference
    {
      get
      {
        return this.scheduleReference;
      }
      set
      {
        // Static object.Equals copes with a null current or new reference without throwing.
        if (!Equals(this.scheduleReference, value))
        {
          scheduleReference = value;
          this.SetDirty();
          if (ScheduleReferenceChanged != null)
          {
            ScheduleReferenceChanged(this, new EventArgs());
          }
        }
      }
    }

    [field: NonSerialized()]
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/event[@name='ScheduleReferenceChanged']/docs/*" />
    public event System.EventHandler ScheduleReferenceChanged;
    #endregion

    #region Schedule
    // Cache for the schedule object. Save writes it back and points ScheduleReference at it.
    SpvSchedule schedule = null;
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='Schedule']/docs/*" />
    [FxProperty(
      NoDB = true,
      Section="!strSectionSpvPatrolSchedule",
      Sites = FxPropertySites.EditObject | FxPropertySites.NoxDefault |
              FxPropertySites.LayoutAtTop | FxPropertySites.LayoutAtEnd,
      HideAcceptCancelButtons = true,
      MatrixCommands = FxMatrixCommands.NoMatrix,
      Wrapper = FxPropertyWrapperStyle.Detail
      )]
    public SpvSchedule Schedule
    {
      get
      {
        // With no reference and no cache, a default schedule is built once and cached. Its hours 0
        // to 24 cover the whole day, because every hour from 0 to 23 is below 24. It is not saved
        // here; Save persists it and sets the reference.
        if (this.scheduleReference == null && schedule == null)
        {
          schedule = new SpvSchedule();
          schedule.Name = "PatrolSchedule";
          schedule.Description = "This is the only schedule for the current patrol.";
          schedule.BeginingTimeInterval = 0;
          schedule.EndingTimeInterval = 24;
        }
        else if (this.scheduleReference != null)
        {
          // When a reference exists, the schedule is fetched again on every read and replaces the
          // cache. An edit clone of the patrol gets an edit clone of the schedule, matching its
          // own edit mode.
          if (this.IsEditClone)
            schedule = (SpvSchedule)scheduleReference.GetFullObject().GetEditClone();
          else
            schedule = (SpvSchedule)scheduleReference.GetFullObject();
        }
        return schedule;
      }
      set
      {
        // The guard compares the new schedule with the stored reference, not with the cached
        // object. When it passes, both the cache and ScheduleReference are updated, and the latter
        // raises its own change event before ScheduleChanged.
        if (!Equals(scheduleReference, value))
        {
          schedule = value;
          ScheduleReference = value;
          if (ScheduleChanged != null)
          {
            ScheduleChanged(this, new EventArgs());
          }
        }
      }
    }

    [field: NonSerialized()]
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/event[@name='ScheduleChanged']/docs/*" />
    public event System.EventHandler ScheduleChanged;
    #endregion

    #region Tasks
    // Link rows of type SpvPatrolTask whose Patrol property points at this patrol. The setter
    // neither marks the object dirty nor raises an event.
    FxCollection tasks = null;
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='Tasks']/docs/*" />
    [FxProperty(
      NoUI = true,
      ReferencedClass = typeof(SpvPatrolTask),
      ReferencedProperty = "Patrol",
      SelectionProperty = "Task")]
    public FxCollection Tasks
    {
      get
      {
        return this.tasks;
      }
      set
      {
        this.tasks = value;
      }
    }
    #endregion

    #region SelectedTasks
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='SelectedTasks']/docs/*" />
    [FxProperty(Sites = FxPropertySites.None)]
    public FxCollection SelectedTasks
    {
      get
      {
        // The result stays null when no task collection was assigned. Edit clones pass false to
        // GetSelectedObjects and others pass true. On a client the non-clone result is loaded
        // before it is returned.
        FxCollection devuelve = null;
        if (this.tasks != null)
        {
          devuelve = this.tasks.GetSelectedObjects(!this.IsEditClone);
          if (!this.IsEditClone && FxFramework.IsClient)
          {
            devuelve.GetObjects();
          }
        }
        return devuelve;
      }
    }
    #endregion

    #region TasksSelection
    SpvPatrolTasks tasksSelection;
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='TasksSelection']/docs/*" />
    [FxProperty(
      Sites = FxPropertySites.EditObject | FxPropertySites.ViewObject,
      Section = "!strSectionSpvPatrolTasks",
      NoDB = true,
      Wrapper = FxPropertyWrapperStyle.Detail)]
    public SpvPatrolTasks TasksSelection
    {
      get
      {
        // Created on first read. PrepareForView then gives it its Patrol back-reference.
        if (tasksSelection == null)
        {
          tasksSelection = new SpvPatrolTasks();
        }
        return tasksSelection;
      }
      set
      {
        // The property is marked NoDB, and the setter raises its event without calling SetDirty.
        if (tasksSelection != value)
        {
          tasksSelection = value;
          if (TasksSelectionChanged != null)
          {
            TasksSelectionChanged(this, new EventArgs());
          }
        }
      }
    }

    [field: NonSerialized()]
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/event[@name='TasksSelectionChanged']/docs/*" />
    public event System.EventHandler TasksSelectionChanged;
    #endregion

    #region ApplyToAllUnits
    // New patrols apply to all units until told otherwise. CanAddObject and Validate use this flag
    // to limit non-permanent patrols that cover every unit.
    bool applyToAllUnits = true;
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='ApplyToAllUnits']/docs/*" />
    [FxProperty(NoUI = true)]
    public bool ApplyToAllUnits
    {
      get
      {
        return this.applyToAllUnits;
      }
      set
      {
        if (this.applyToAllUnits != value)
        {
          this.applyToAllUnits = value;
          this.SetDirty();
          if (ApplyToAllUnitsChanged != null)
          {
            ApplyToAllUnitsChanged(this, new EventArgs());
          }
        }
      }
    }

    [field: NonSerialized()]
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/event[@name='ApplyToAllUnitsChanged']/docs/*" />
    public event System.EventHandler ApplyToAllUnitsChanged;
    #endregion

    #region Units
    FxCollection units = null;
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='Units']/docs/*" />
    [FxProperty(
      NoUI = true,
      ReferencedClass = typeof(SpvPatrolUnit),
      ReferencedProperty = "Patrol",
      SelectionProperty = "Unit")]
    public FxCollection Units
    {
      get
      {
        return this.units;
      }
      set
      {
        this.units = value;
      }
    }
    #endregion

    #region SelectedUnits
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='SelectedUnits']/docs/*" />
    [FxProperty(Sites = FxPropertySites.None)]
    public FxCollection SelectedUnits
    {
      get
      {
        // A new query is built on each read: SpvPatrolUnit rows whose Patrol is this patrol,
        // loaded at once. The Units collection is not consulted.
        FxCollection devuelve = new FxCollection(typeof(SpvPatrolUnit));
        devuelve.AddCondition("Patrol", FxOperator.IsEqualTo, this);
        devuelve.GetObjects();
        return devuelve;
      }
    }
    #endregion

    #region UnitsSelection
    SpvFilterAndSelection unitsSelection;
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='UnitsSelection']/docs/*" />
    [FxProperty(
      Sites = FxPropertySites.EditObject | FxPropertySites.ViewObject,
      Section = "!strSectionSpvPatrolUnits",
      NoDB = true,
      Wrapper = FxPropertyWrapperStyle.Detail)]
    public SpvFilterAndSelection UnitsSelection
    {
      get
      {
        if (unitsSelection == null)
        {
          // Created on first read, like TasksSelection. Validate counts its SelectedUnits to
          // decide whether the patrol is empty.
          unitsSelection = new SpvFilterAndSelection();
        }
        return unitsSelection;
      }
      set
      {
        if (unitsSelection != value)
        {
          unitsSelection = value;
          if (UnitsSelectionChanged != null)
          {
            UnitsSelectionChanged(this, new EventArgs());
          }
        }
      }
    }

    [field: NonSerialized()]
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/event[@name='UnitsSelectionChanged']/docs/*" />
    public event System.EventHandler UnitsSelectionChanged;
    #endregion

    #region PrepareForView()
    protected override void PrepareForView()
    {
      // Both selection helpers receive this patrol as their Patrol before base.PrepareForView
      // runs.
      this.UnitsSelection.Patrol = this;
      this.TasksSelection.Patrol = this;
      // The manage detail is built once and then reused. PatrolManage returns null when not
      // running on a client, and that value is what gets wrapped.
      if (this.managePatrolDetail == null)
      {
        this.managePatrolDetail = new FxDetail(new FxObject[] { this.PatrolManage });
      }
      base.PrepareForView();
    }
    #endregion

    #region FirstSampleRecordedImageHour
    int firstSampleRecordedImageHour = default(int);
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='FirstSampleRecordedImageHour']/docs/*" />
    [FxProperty(NoUI = true)]
    public int FirstSampleRecordedImageHour
    {
      get
      {
        return this.firstSampleRecordedImageHour;
      }
      set
      {
        if (this.firstSampleRecordedImageHour != value)
        {
          this.firstSampleRecordedImageHour = value;
          this.SetDirty();
          if (FirstSampleRecordedImageHourChanged != null)
          {
            FirstSampleRecordedImageHourChanged(this, new EventArgs());
          }
        }
      }
    }

    [field: NonSerialized()]
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/event[@name='FirstSampleRecordedImageHourChanged']/docs/*" />
    public event System.EventHandler FirstSampleRecordedImageHourChanged;
    #endregion

    #region SecondSampleRecordedImageHour
    // These field defaults apply only to new objects. The deserialization constructor overwrites
    // all four sample and video settings.
    int secondSampleRecordedImageHour = 12;
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='SecondSampleRecordedImageHour']/docs/*" />
    [FxProperty(NoUI = true)]
    public int SecondSampleRecordedImageHour
    {
      get
      {
        return this.secondSampleRecordedImageHour;
      }
      set
      {
        if (this.secondSampleRecordedImageHour != value)
        {
          this.secondSampleRecordedImageHour = value;
          this.SetDirty();
          if (SecondSampleRecordedImageHourChanged != null)
          {
            SecondSampleRecordedImageHourChanged(this, new EventArgs());
          }
        }
      }
    }

    [field: NonSerialized()]
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/event[@name='SecondSampleRecordedImageHourChanged']/docs/*" />
    public event System.EventHandler SecondSampleRecordedImageHourChanged;
    #endregion

    #region MinimumVideoDaysNumber
    int minimumVideoDaysNumber = 15;
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='MinimumVideoDaysNumber']/docs/*" />
    [FxProperty(NoUI = true)]
    public int MinimumVideoDaysNumber
    {
      get
      {
        return this.minimumVideoDaysNumber;
      }
      set
      {
        if (this.minimumVideoDaysNumber != value)
        {
          this.minimumVideoDaysNumber = value;
          this.SetDirty();
          if (MinimumVideoDaysNumberChanged != null)
          {
            MinimumVideoDaysNumberChanged(this, new EventArgs());
          }
        }
      }
    }

    [field: NonSerialized()]
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/event[@name='MinimumVideoDaysNumberChanged']/docs/*" />
    public event System.EventHandler MinimumVideoDaysNumberChanged;
    #endregion

    #region MaximumNoVideoHoursNumber
    int maximumNoVideoHoursNumber = 72;
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='MaximumNoVideoHoursNumber']/docs/*" />
    [FxProperty(NoUI = true)]
    public int MaximumNoVideoHoursNumber
    {
      get
      {
        return this.maximumNoVideoHoursNumber;
      }
      set
      {
        if (this.maximumNoVideoHoursNumber != value)
        {
          this.maximumNoVideoHoursNumber = value;
          this.SetDirty();
          if (MaximumNoVideoHoursNumberChanged != null)
          {
            MaximumNoVideoHoursNumberChanged(this, new EventArgs());
          }
        }
      }
    }

    [field: NonSerialized()]
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/event[@name='MaximumNoVideoHoursNumberChanged']/docs/*" />
    public event System.EventHandler MaximumNoVideoHoursNumberChanged;
    #endregion

    #endregion

    #region Methods

    #region CanAddObject()
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/method[@name='CanAddObject()']/docs/*" />
    public static bool CanAddObject()
    {
      // Looks for a stored non-permanent patrol that applies to all units. On a client, finding
      // one blocks the add, and the warning names the first patrol found. Off the client the query
      // still runs, but the method returns true.
      bool addObjectCanContinue = true;
      FxCollection collection = new FxCollection(typeof(SpvPatrol));
      collection.AddCondition("PatrolIsPermanent", FxOperator.IsEqualTo, false);
      collection.AddCondition("ApplyToAllUnits", FxOperator.IsEqualTo, true);
      collection.GetObjects();
      if (collection.HaveObjects() && FxFramework.IsClient)
      {
        // The localized message key takes the blocking patrol's name as its argument.
        string eMessage = FxFramework.Framework.Translator.GetLocalizedString
          ("!strMessageBoxNoAddMorePatrols", ((SpvPatrol)collection.Objects[0]).Name);
        ((FxClient)FxFramework.Client).ApplicationMessages.ShowMessageBox(
          eMessage, "!strMessageBoxTitleError", MessageBoxIcon.Warning, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
        addObjectCanContinue = false;
      }
      return addObjectCanContinue;
    }
    #endregion

    #region GetChildObjectsFromCollection()
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/method[@name='GetChildObjectsFromCollection()']/docs/*" />
    public static ICollection GetChildObjectsFromCollection()
    {
      // Builds groupings of single units. With no non-permanent patrols the list is empty.
      // Otherwise it holds one group of units without a patrol, followed by one group per
      // non-permanent patrol.
      ArrayList devuelve = new ArrayList();
      FxCollection patrols = new FxCollection(typeof(SpvPatrol));
      patrols.AddCondition("PatrolIsPermanent", FxOperator.IsEqualTo, false);
      patrols.GetObjects();

      if (patrols.HaveObjects())
      {
        // Each caption starts with the localized class name and the localized "is equal to"
        // operator text, then adds either the localized word for nothing or a patrol name.
        string nPre = FxFramework.Framework.Translator.GetLocalizedString("!strClassSpvPatrolObjectName") + " " +
          FxFramework.Framework.Translator.GetLocalizedString("!strEnumFxOperatorIsEqualTo") + " ";
        string npst = nPre + FxFramework.Framework.Translator.GetLocalizedString("!strGeneralNothing");
        FxCollection nPreCollection = new FxCollection(typeof(SpvSingleUnit), npst, new string[0]);
        nPreCollection.AddCondition("Patrol", FxOperator.IsEqualTo, null);
        devuelve.Add(nPreCollection);
        FxCollection units;
        foreach (SpvPatrol patrol in patrols.Objects)
        {
          units = new FxCollection(typeof(SpvSingleUnit), nPre + patrol.Name, new string[0]);
          // A patrol that applies to all units gets no condition, so its group is an unfiltered
          // collection of every SpvSingleUnit.
          if (!patrol.ApplyToAllUnits)
            units.AddCondition("Patrol", FxOperator.IsEqualTo, patrol);
          devuelve.Add(units);
        }
      }
      return devuelve;
    }
    #endregion

    #region GetChildren()
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/method[@name='GetChildren()']/docs/*" />
    public override ICollection GetChildren()
    {
      // An empty list is returned when the Units collection was never assigned, even for a patrol
      // that applies to all units.
      ArrayList devuelve = new ArrayList();
      if (this.units != null)
      {
        if (applyToAllUnits)
        {
          // An all-units patrol lists every stored SpvSingleUnit rather than its own link rows.
          FxCollection collection = new FxCollection(typeof(SpvSingleUnit));
          collection.GetObjects();
          if (collection.HaveObjects())
          {
            foreach (SpvSingleUnit singleUnit in collection.Objects)
            {
              devuelve.Add(singleUnit);
            }
          }
        }
        else
        {
          // The link rows are loaded only when not yet loaded. Each linked unit is then converted
          // to its SpvSingleUnit excerpt.
          if (this.units.Objects == null)
          {
            units.GetObjects();
          }
          foreach (SpvPatrolUnit item in this.units.Objects)
          {
            devuelve.Add(item.Unit.GetExcerpt(typeof(SpvSingleUnit)));
          }
        }
      }
      return devuelve;
    }
    #endregion

    #region CanCollapse
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/property[@name='CanCollapse']/docs/*" />
    [FxProperty(NoDB = true, NoUI = true)]
    public override bool CanCollapse
    {
      get
      {
        return false;
      }
    }
    #endregion

    #region NameExists()
    bool NameExists(string newName)
    {
      // Loads all patrols and searches them for an equal Name, returning true on any match.
      // Validate calls it only for new patrols.
      FxCollection collection = new FxCollection(typeof(SpvPatrol));
      collection.GetObjects();
      SpvPatrol existingObject = null;
      if (collection != null)
      {
        existingObject = (SpvPatrol)collection.SearchObject("Name", FxOperator.IsEqualTo, newName);
      }
      if (existingObject != null)
        return true;
      else
        return false;
    }
    #endregion

    #region Validate()
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/method[@name='Validate()']/docs/*" />
    public override FxException Validate(bool throwException)
    {
      // Base validation runs without throwing so that this method decides. When throwing is
      // requested, a base failure discards pending changes and is thrown, and the patrol checks
      // are skipped.
      FxException exception = base.Validate(false);
      if (throwException && exception != null)
      {
        this.DiscardChanges();
        throw exception;
      }

      // Name uniqueness is checked only for new patrols. When it fails, every task and unit check
      // in the else branch is skipped.
      if (this.IsNew && NameExists(this.Name))
      {
        exception = new FxException("!strExceptionBadPatrolNameExists");
      }
      else
      {
        // Task rows added and removed in this edit. They feed both the permanence rule and the
        // rule against deleting every task.
        IList insertedTasks = this.GetInsertedObjectsOfType(typeof(SpvPatrolTask));
        IList deletedTasks = this.GetDeletedObjectsOfType(typeof(SpvPatrolTask));
        // No se puede modificar tareas ni unidades de este tipo de patrullas
        if (this.patrolIsPermanent &&
            ((insertedTasks != null && insertedTasks.Count > 0) ||
             (deletedTasks != null && deletedTasks.Count > 0) ||
             (!this.ApplyToAllUnits)))
        {
          // A permanent patrol may not gain or lose tasks and must keep applying to all units.
          exception = new FxException("!strExceptionPatrolIsPermanent");
        }
        else if (!this.IsNew && deletedTasks != null && deletedTasks.Count > 0) // Borrar todas las tareas es inválido
        {
          // For a stored patrol, removing as many tasks as the loaded collection holds counts as
          // deleting them all. That is rejected unless the same edit adds a task: 3 loaded, 3
          // deleted and 0 inserted fails, while 3 deleted with 1 inserted passes.
          if (this.tasks.Objects == null)
          {
            this.tasks.GetObjects();
          }
          if (deletedTasks.Count == this.tasks.Objects.Count)
          {
            if (insertedTasks == null || insertedTasks.Count == 0)
            {
              exception = new FxException("!strExceptionDeletingAllTasksForbidden");
            }
          }
        }

        // The unit checks assign the same variable as the task checks above, so when both fail the
        // unit error is returned. A null SelectedUnits counts as zero. A patrol with no selected
        // units must apply to all units.
        int selectedUnits = this.UnitsSelection.SelectedUnits == null ? 0 : this.UnitsSelection.SelectedUnits.Count;
        if (selectedUnits < 1 && !this.ApplyToAllUnits)
        {
          exception = new FxException("!strExceptionEmptyPatrol");
        }
        else
        {
          // A non-permanent all-units patrol must be the only non-permanent patrol. Another stored
          // one raises the error; it is detected when the first result is not this patrol or when
          // more than one comes back.
          if (this.applyToAllUnits && !this.patrolIsPermanent)
          {
            FxCollection patrols = new FxCollection(typeof(SpvPatrol));
            patrols.AddCondition("PatrolIsPermanent", FxOperator.IsEqualTo, false);
            patrols.GetObjects();
            if (patrols.HaveObjects() && (!patrols.Objects[0].Equals(this) || patrols.Objects.Count > 1))
            {
              string patrolsNames = "";
              foreach (SpvPatrol patrol in patrols.Objects)
              {
                if (!string.IsNullOrEmpty(patrolsNames))
                {
                  patrolsNames += ", ";
                }
                patrolsNames += patrol.Name;
              }
              exception = new FxException("!strExceptionUnitInMoreThanOnePatrol1");
            }
          }
          else if (!this.patrolIsPermanent)
          {
            // Otherwise, newly inserted unit links are compared with every other non-permanent
            // patrol's units.
            IList insertedUnits = this.GetInsertedObjectsOfType(typeof(SpvPatrolUnit));
            if (insertedUnits != null && insertedUnits.Count > 0)
            {
              FxCollection patrols = new FxCollection(typeof(SpvPatrol));
              patrols.AddCondition("PatrolIsPermanent", FxOperator.IsEqualTo, false);
              patrols.GetObjects();
              foreach (SpvPatrol patrol in patrols.Objects)
              {
                // Counts how many of the other patrol's units this edit takes over. It restarts
                // for each patrol and stays 0 for this patrol itself.
                int repeated = 0;
                if (!object.Equals(patrol, this))
                {
                  if (patrol.Units != null)
                  {
                    patrol.Units.GetObjects();
                    foreach (SpvPatrolUnit patrolUnit in patrol.Units.Objects)
                    {
                      foreach (SpvPatrolUnit unit in insertedUnits)
                      {
                        if (object.Equals(patrolUnit.Unit, unit.Unit))
                        {
                          repeated++;
                        }
                      }
                    }
                  }
                }
                // Only taking every unit of another patrol is rejected, because Save removes taken
                // units from their old patrol and would leave it empty. Another patrol with 2
                // units, both inserted here, fails, while taking 1 of its 2 passes. The first such
                // patrol ends the search and is named in the message.
                if (repeated > 0 && patrol.Units.HaveObjects() && repeated == patrol.Units.Objects.Count)
                {
                  exception = new FxException("!strExceptionUnitInMoreThanOnePatrol2", patrol.Name);
                  break;
                }
              }
            }
          }
        }
      }

      // This uses the same exit rule as the base check: throwing discards pending changes first.
      // Otherwise the exception is returned, or null when every check passed.
      if (throwException && exception != null)
      {
        this.DiscardChanges();
        throw exception;
      }
      return exception;
    }
    #endregion

    #region DenyDeletionMessage()
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/method[@name='DenyDeletionMessage()']/docs/*" />
    public override string DenyDeletionMessage()
    {
      // A base denial message takes precedence. Otherwise a permanent patrol gets its own warning
      // key, and null comes back when neither applies.
      string mensaje = base.DenyDeletionMessage();
      if (mensaje == null && this.patrolIsPermanent)
      {
        mensaje = "!strWarningPatrolIsPermanent";
      }
      return mensaje;
    }
    #endregion

    #region Delete()
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/method[@name='Delete()']/docs/*" />
    public override void Delete()
    {
      // Deleting a permanent patrol throws even when Delete is called directly, apart from any
      // DenyDeletionMessage check.
      if (this.PatrolIsPermanent)
      {
        throw new FxException("!strExceptionPatrolIsPermanent");
      }
      // Each single unit that still points at this patrol is detached through an edit clone and
      // saved. This happens before base.Delete removes the patrol.
      FxCollection patrolUnits = new FxCollection(typeof(SpvSingleUnit));
      patrolUnits.AddCondition("Patrol", FxOperator.IsEqualTo, this);
      patrolUnits.GetObjects();
      if (patrolUnits.HaveObjects())
      {
        SpvSingleUnit unit;
        foreach (SpvSingleUnit pUnit in patrolUnits.Objects)
        {
          unit = pUnit.GetEditClone() as SpvSingleUnit;
          unit.Patrol = null;
          unit.Save();
        }
      }
      base.Delete();
    }
    #endregion

    #region Save()
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/method[@name='Save()']/docs/*" />
    public override void Save(bool checkVersion)
    {
      // Valido y guardo los cambios de unidades
      IList insertedObjects = this.GetInsertedObjectsOfType(typeof(SpvPatrolUnit));
      // The inserted list is also used after base.Save, to point each added unit at this patrol.
      IList deletedObjects = this.GetDeletedObjectsOfType(typeof(SpvPatrolUnit));
      if (!this.patrolIsPermanent)
      {
        if (insertedObjects != null && insertedObjects.Count > 0)
        {
          // Controlo que la unidad esté en otra patrulla pues no se puede estar en mas de una.
          FxCollection collectionSPatrols = new FxCollection(typeof(SpvPatrol));
          // Permanent patrols are excluded as donors here, and a permanent patrol being saved
          // skips this step entirely.
          collectionSPatrols.AddCondition("PatrolIsPermanent", FxOperator.IsEqualTo, false);
          collectionSPatrols.GetObjects();
          foreach (SpvPatrolUnit newPatrolUnit in insertedObjects)
          {
            foreach (SpvPatrol singlePatrol in collectionSPatrols.Objects)
            {
              if (!object.Equals(singlePatrol, this))
              {
                if (singlePatrol.Units != null)
                {
                  bool found = false;
                  singlePatrol.Units.GetObjects();
                  foreach (SpvPatrolUnit existingPatrolUnit in singlePatrol.Units.Objects)
                  {
                    // When another patrol already lists the unit, that patrol's link row is
                    // deleted through its edit clone, and the clone is saved at once. The found
                    // flag breaks both loops, so only the first patrol listing the unit is
                    // changed.
                    if (object.Equals(existingPatrolUnit.Unit, newPatrolUnit.Unit))
                    {
                      // Patrulla contenedor
                      SpvPatrol patrolTmp = singlePatrol.GetEditClone() as SpvPatrol;

                      // Borro la unidad de la patrulla contenedora y guado los cambios
                      patrolTmp.DeleteChildObject(existingPatrolUnit);
                      patrolTmp.Save();

                      found = true;
                      break;
                    }
                  }
                  if (found)
                  {
                    break;
                  }
                }
              }
            }
          }
        }
      }
      // Each removed link row is read as an FxReference and turned into an SpvPatrolUnit excerpt,
      // and its single unit is saved with Patrol cleared. A null excerpt is skipped.
      if (deletedObjects != null && !this.patrolIsPermanent)
      {
        foreach (FxReference fReference in deletedObjects)
        {
          SpvPatrolUnit patrolUnit = (SpvPatrolUnit)fReference.GetExcerpt(typeof(SpvPatrolUnit));
          if (patrolUnit != null)
          {
            SpvSingleUnit unit = (SpvSingleUnit)patrolUnit.Unit.GetEditClone();
            unit.Patrol = null;
            unit.Save();
          }
        }
      }

      // Actualizo las referencias con los setters propios
      if (schedule != null)
      {
        // A cached schedule, including the default one built by the Schedule getter, is saved
        // first. ScheduleReference is then assigned from the saved schedule.
        schedule.Save();
        ScheduleReference = schedule;
      }
      // Actualizo el estado de la patrulla
      if (this.State != (int)SpvPatrolState.Executing && this.ScheduleReference != null)
      {
        // Reached only when the patrol is not executing and has a schedule. A once frequency
        // resets the state to Initialized; any other frequency gives Pending.
        SpvSchedule unSchedule = (SpvSchedule)ScheduleReference.GetObject();
        if (unSchedule.Frequency == SpvSchedule.SpvScheduleFrequency.once)
        {
          this.State = (int)SpvPatrolState.Initialized;
        }
        else
        {
          this.State = (int)SpvPatrolState.Pending;
        }
      }
      // A last run in the future is pulled back to now. The LastExecution setter recomputes
      // NextExecution, and the lines below compute it once more.
      if (this.LastExecution > DateTime.Now)
      {
        this.LastExecution = DateTime.Now;
      }
      bool devuelve = false;
      // NextExecution is refreshed just before the base save, so the stored row carries it. The
      // due flag is ignored.
      this.NextExecution = this.GetNextExecution(ref devuelve);
      base.Save(checkVersion);

      // Actualizo la patrulla del schedule asociado
      if (scheduleReference != null)
      {
        // After the patrol is stored, the schedule gets a back-reference to it, saved through an
        // edit clone.
        SpvSchedule tmpSchedule = (SpvSchedule)scheduleReference.GetEditClone();
        tmpSchedule.Patrol = this;
        tmpSchedule.Save();
      }

      // Actualizo las patrullas de las unidades
      if (!this.patrolIsPermanent && insertedObjects != null && !this.ApplyToAllUnits)
      {
        // Units added in this edit are pointed back at this patrol, but only when the patrol is
        // neither permanent nor applied to all units.
        foreach (SpvPatrolUnit patrolUnit in insertedObjects)
        {
          SpvSingleUnit tmpUnit = (SpvSingleUnit)patrolUnit.Unit.GetEditClone();
          tmpUnit.Patrol = this;
          tmpUnit.Save();
        }
      }
    }
    #endregion

    #region DeleteRows()
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/method[@name='DeleteRows()']/docs/*" />
    public bool DeleteRows(FxFilter selectedFilter)
    {
      // Deletion happens only on a client after a Yes answer. A permanent patrol throws after the
      // answer. The method returns false whenever it returns normally.
      if (FxFramework.IsClient)
      {
        DialogResult answer = ((FxClient)FxFramework.Client).ApplicationMessages.ShowMessageBox("!strMessageBoxTextDeletePatrolQuestion",
          "!strMessageBoxTitleDeleteObject", MessageBoxIcon.Question, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1);
        if (answer == DialogResult.Yes)
        {
          if (this.PatrolIsPermanent)
          {
            throw new FxException("!strExceptionPatrolIsPermanent");
          }
          this.Delete();
        }
      }
      return false;
    }
    #endregion

    #region GetPropertyValue
    public override object GetPropertyValue(string property, ref bool find)
    {
      // Maps property names to their getters for name-based access. find starts true and is
      // cleared only by the default case, which passes the name on to the base class.
      find = true;
      object devuelve = null;
      switch (property)
      {
        case("FirstSampleRecordedImageHour"):
          devuelve = this.FirstSampleRecordedImageHour;
          break;
        case("LastExecution"):
          devuelve = this.LastExecution;
          break;
        case("MaximumNoVideoHoursNumber"):
          devuelve = this.MaximumNoVideoHoursNumber;
          break;
        case("MinimumVideoDaysNumber"):
          devuelve = this.MinimumVideoDaysNumber;
          break;
        case("NextExecution"):
          devuelve = this.NextExecution;
          break;
        case("PatrolType"):
          devuelve = this.PatrolType;
          break;
        case("Schedule"):
          devuelve = this.Schedule;
          break;
        case("ScheduleReference"):
          devuelve = this.ScheduleReference;
          break;
        case("SecondSampleRecordedImageHour"):
          devuelve = this.SecondSampleRecordedImageHour;
          break;
        case("Tasks"):
          devuelve = this.Tasks;
          break;
        case("Units"):
          devuelve = this.Units;
          break;
        case("PatrolIsPermanent"):
          devuelve = this.PatrolIsPermanent;
          break;
        case("ApplyToAllUnits"):
          devuelve = this.ApplyToAllUnits;
          break;
        case("UnitsSelection"):
          devuelve = this.UnitsSelection;
          break;
        case("TasksSelection"):
          devuelve = this.TasksSelection;
          break;
        case("VerboseReport"):
          devuelve = this.VerboseReport;
          break;
        case("SendPatrolMail"):
          devuelve = this.SendPatrolMail;
          break;
        case("ManagePatrolDetail"):
          devuelve = this.ManagePatrolDetail;
          break;
        default:
          find = false;
          break;
      }
      if (!find)
      {
        devuelve = base.GetPropertyValue(property, ref find);
      }
      return devuelve;
    }
    #endregion

    #region SetPropertyValue
    public override bool SetPropertyValue(string property, object value)
    {
      // Mirrors GetPropertyValue. Values go through the public setters, so dirty marking, change
      // events and the LastExecution recomputation all apply. A value of the wrong type throws
      // InvalidCastException, and null fails when unboxed for an int, bool, DateTime or enum
      // property.
      bool find = true;
      switch (property)
      {
          case("FirstSampleRecordedImageHour"):
              this.FirstSampleRecordedImageHour = (int)value;
              break;
          case("LastExecution"):
              this.LastExecution = (DateTime)value;
              break;
          case("MaximumNoVideoHoursNumber"):
              this.MaximumNoVideoHoursNumber = (int)value;
              break;
          case("MinimumVideoDaysNumber"):
              this.MinimumVideoDaysNumber = (int)value;
              break;
          case("NextExecution"):
              this.NextExecution = (DateTime)value;
              break;
          case("PatrolType"):
              this.PatrolType = (SpvPatrolType)value;
              break;
          case("Schedule"):
              this.Schedule = (SpvSchedule)value;
              break;
          case("ScheduleReference"):
              this.ScheduleReference = (FxReference)value;
              break;
          case("SecondSampleRecordedImageHour"):
              this.SecondSampleRecordedImageHour = (int)value;
              break;
          case("Tasks"):
              this.Tasks = (FxCollection)value;
              break;
          case("Units"):
              this.Units = (FxCollection)value;
              break;
          case("PatrolIsPermanent"):
              this.PatrolIsPermanent = (bool)value;
              break;
          case("ApplyToAllUnits"):
              this.ApplyToAllUnits = (bool)value;
              break;
          case("UnitsSelection"):
              this.UnitsSelection = (SpvFilterAndSelection)value;
              break;
          case("TasksSelection"):
              this.TasksSelection = (SpvPatrolTasks)value;
              break;
          case("VerboseReport"):
              this.VerboseReport = (bool)value;
              break;
          case("SendPatrolMail"):
              this.SendPatrolMail = (bool)value;
              break;
          case("ManagePatrolDetail"):
              this.ManagePatrolDetail = (FxDetail)value;
              break;
        default:
          find = false;
          break;
      }
      if (!find)
      {
        // Names not handled here return whatever the base class reports.
        find = base.SetPropertyValue(property, value);
      }
      return find;
    }
    #endregion

    #region ManagePatrolDetail
    // Detail that wraps the management commands. PrepareForView fills it, and its setter raises
    // the change event on every assignment, even an identical one.
    FxDetail managePatrolDetail;
    /// <include file="Documentation/SpvNVIPatrol.xml" path="Patrol/property[@name='ManagePatrolDetail']/docs/*" />
    [FxProperty(
      NoDB = true,
      Wrapper = FxPropertyWrapperStyle.Detail,
      Section="!strSectionSpvPatrolSchedule",
      Sites = FxPropertySites.EditObject,
      MinHeight = true,
      Dock = DockStyle.Right)]
    public FxDetail ManagePatrolDetail
    {
      get
      {
        return this.managePatrolDetail;
      }
      set
      {
        this.managePatrolDetail = value;
        if (this.ManagePatrolDetailChanged != null)
        {
          this.ManagePatrolDetailChanged(this, new EventArgs());
        }
      }
    }

    [field: NonSerialized()]
    /// <include file="Documentation/SpvPatrol.xml" path="Patrol/event[@name='ManagePatrolDetailChanged']/docs/*" />
    public event System.EventHandler ManagePatrolDetailChanged;
    #endregion

    #region PatrolManage
    SpvPatrolManage patrolManage;
    [FxClass(UIClass = true)]
    public class SpvPatrolManage : FxObject
    {
      /// <summary>
      /// Lets EventsHistory queue a call to itself on the framework's UI thread.
      /// </summary>
      private delegate void EventsHistoryDelegate();
      /// <summary>
      /// The managed patrol. StartPatrolNow and CancelPatrolExecution replace it with its cached
      /// version before using it.
      /// </summary>
      SpvPatrol parent;

      /// <summary>
      /// Internal, so code outside this assembly cannot bind a manager to a patrol. Within this
      /// class only PatrolManage creates one.
      /// </summary>
      internal SpvPatrolManage(SpvPatrol parent)
      {
        this.parent = parent;
      }

      protected SpvPatrol Parent
      {
        get { return parent; }
      }

      [FxCommand(Sites=FxCommandSites.Properties)]
      [FxAccessPermissions(FxAccessLevel.All, typeof(SpvPatrolActionsPermission))]
      public void StartPatrolNow()
      {
        // The patrol is refreshed from the cache, so the Executing check sees the latest state
        // rather than the state when this object was built. A patrol that is already running is
        // not started again.
        parent = parent.GetCachedVersion() as SpvPatrol;
        if (parent.State != (int)SpvPatrolState.Executing)
        {
          FxFramework.Client.ExecuteOrStopPatrolNow(true, parent);
        }
      }

      [FxCommand(Sites = FxCommandSites.Properties)]
      [FxAccessPermissions(FxAccessLevel.All, typeof(SpvPatrolActionsPermission))]
      public void CancelPatrolExecution()
      {
        parent = parent.GetCachedVersion() as SpvPatrol;
        // Only a running patrol is stopped, and only after the user answers Yes.
        if (parent.State == (int)SpvPatrolState.Executing)
        {
          DialogResult answer = ((FxClient)FxFramework.Client).ApplicationMessages.ShowMessageBox(
            "!strMessageBoxTextStopPatrolQuestion", "!strMethodSpvPatrolManageCancelPatrolExecutionCaption",
            MessageBoxIcon.Question, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1);
          if (answer == DialogResult.Yes)
          {
            FxFramework.Client.ExecuteOrStopPatrolNow(false, parent);
          }
        }
      }

      [FxCommand(Sites = FxCommandSites.Properties, LayoutAtEnd = true)]
      [FxAccessPermissions(FxAccessLevel.All, typeof(SpvPatrolActionsPermission))]
      public void EventsHistory()
      {
        // Off the UI thread, the call queues itself through BeginInvoke and returns at once, so
        // the dialog is only built on the UI thread.
        if (!FxFramework.Client.IsFxThread)
        {
            FxFramework.Client.BeginInvoke(new EventsHistoryDelegate(EventsHistory), null);
            return;
        }
        // Uses the stored parent without refreshing it. The form is shown modally, and the using
        // block disposes it after it closes.
        SpvPatrolEventsHistory eventsHistory = new SpvPatrolEventsHistory(parent);
        using (FxForm form = (FxForm)FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Bounded, new object[] { eventsHistory }, null, false))
        {
          form.ShowDialog();
        }
      }
    }

    internal SpvPatrolManage PatrolManage
    {
      get
      {
        // Created lazily, and only on a client. Elsewhere this returns null.
        if (patrolManage == null && FxFramework.IsClient)
        {
          this.PatrolManage = new SpvPatrolManage(this);
        }
        return this.patrolManage;
      }
      set
      {
        this.patrolManage = value;
      }
    }
    #endregion

    #endregion
  }
}
