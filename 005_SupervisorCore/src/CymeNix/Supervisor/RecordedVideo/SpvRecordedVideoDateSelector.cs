/*
 * Holds the shared state for navigating recorded video by date: the selected date, the selected
 * month data and an enabled flag. It also offers two events that broadcast requests to go to the
 * start or end point. Each setter raises its event only when the value changes. The date and
 * month-data setters also trace, under TraceConnectionTimes, how long their listeners took.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using CymeNix.Framework;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.RecordedVideo {
 public class SpvRecordedVideoDateSelector {
    DateTime selectedDate;
    EventHandler selectedDateChanged;
    SpvRecordedVideoMonthData selectedMonthData;
    EventHandler selectedMonthDataChanged;
    EventHandler gotoStartPointEvent;
    EventHandler gotoEndPointEvent;
    EventHandler enabledChanged;
    /// <summary>
    /// Because enabled starts as true, assigning true before any change raises no EnabledChanged.
    /// </summary>
    bool enabled = true;

    public DateTime SelectedDate {
      get {
        return selectedDate;
      }
      set {
        // Dates are compared as strings in the current culture's default format. Values that
        // differ only below what that format shows, such as milliseconds, count as equal and raise
        // nothing.
        if (this.selectedDate.ToString() != value.ToString()) {
          long timeStart = DateTime.Now.Ticks;

          selectedDate = value;

          if (selectedDateChanged != null)
            selectedDateChanged(this, EventArgs.Empty);

          // Elapsed ticks are divided by 10,000 ticks per millisecond with truncation, so 255,000
          // ticks is reported as 25.
          Trace.WriteLineIf(FxFramework.Traces.TraceConnectionTimes, ((DateTime.Now.Ticks - timeStart) / TimeSpan.TicksPerMillisecond).ToString() + " millisecs to change date in  date selector");
        }
      }
    }

    public event EventHandler SelectedDateChanged {
      add { selectedDateChanged += value; }
      remove { selectedDateChanged -= value; }
    }

    public SpvRecordedVideoMonthData SelectedMonthData {
      get {
        return selectedMonthData;
      }
      set {
        if (this.selectedMonthData != value) {
          long timeStart = DateTime.Now.Ticks;

          selectedMonthData = value;

          if (selectedMonthDataChanged != null)
            selectedMonthDataChanged(this, EventArgs.Empty);

          Trace.WriteLineIf(FxFramework.Traces.TraceConnectionTimes, ((DateTime.Now.Ticks - timeStart) / TimeSpan.TicksPerMillisecond).ToString() + " millisecs to update date selector");
        }
      }
    }

    public event EventHandler SelectedMonthDataChanged {
      add { selectedMonthDataChanged += value; }
      remove { selectedMonthDataChanged -= value; }
    }

    /// <summary>
    /// Nothing is stored here: each call simply raises the event to the current subscribers.
    /// </summary>
    public void FireGotoStartPointEvent() {
      if (gotoStartPointEvent != null)
        gotoStartPointEvent(this, EventArgs.Empty);
    }

    public event EventHandler GotoStartPointEvent {
      add { gotoStartPointEvent += value; }
      remove { gotoStartPointEvent -= value; }
    }

    public void FireGotoEndPointEvent() {
      if (gotoEndPointEvent != null)
        gotoEndPointEvent(this, EventArgs.Empty);
    }

    public event EventHandler GotoEndPointEvent {
      add { gotoEndPointEvent += value; }
      remove { gotoEndPointEvent -= value; }
    }

    public bool Enabled {
      get { return enabled; }
      set {
        if (enabled != value) {
          enabled = value;
          if (enabledChanged != null) {
            enabledChanged(this, EventArgs.Empty);
          }
        }
      }
    }

    public event EventHandler EnabledChanged {
      add { enabledChanged += value; }
      remove { enabledChanged -= value; }
    }
  }
}
