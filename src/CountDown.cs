/*
 * Keeps a shared stopwatch that reports elapsed milliseconds through PropertyChanged and the
 * Ticked event. StartUpdating records the start wall time, copies StartMilliseconds as an offset
 * and starts a System.Timers.Timer that calls Tick. Tick works from the wall clock, so the value
 * does not drift with the number of ticks. StopUpdating zeroes the value and drops the timer.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Timer = System.Timers.Timer;

namespace GaltaRo.Shared
{
  public class Countdown : INotifyPropertyChanged
  {
    private static Countdown _instance;

    public static Countdown Instance => _instance ?? (_instance = new Countdown());

    private Timer timer;
    public event Action Ticked;
    public DateTime StartDateTime { get; private set; }
    public ObservableCollection<double> Laps { get; set; } = new ObservableCollection<double>();
    public bool Started { get; set; }
    public double StartMilliseconds { get; set; }
    private double elapsedTime;
    private double startTime;

    public double ElapsedTime
    {
      get { return elapsedTime; }
      private set
      {
        elapsedTime = value;
        OnPropertyChanged();
      }
    }

    public void StartUpdating()
    {
      // Restarting stops the old timer first, so this instance holds one timer at a time.
      if (timer != null) StopUpdating();

      // StartMilliseconds is copied here, so later changes to it take effect only at the next
      // StartUpdating.
      startTime = StartMilliseconds;
      ElapsedTime = 0;
      StartDateTime = DateTime.Now;

      // The timer keeps its default 100 ms interval, and Tick runs on a thread-pool thread, not
      // the UI thread.
      timer = new Timer();
      timer.Elapsed += (sender, e) => Tick();
      timer.Enabled = true;
      Started = true;
    }

    public void StopUpdating()
    {
      // Resetting through the property raises PropertyChanged, so bound views show zero.
      ElapsedTime = 0;
      
      if (timer != null) { timer.Enabled = false; timer = null; }
      Started = false;
    }

    public void Tick()
    {
      var diff = (DateTime.Now - StartDateTime).TotalMilliseconds;
      // Example: StartMilliseconds 0 and 2.5 s after start gives ElapsedTime 2500.
      ElapsedTime = startTime + diff;
      // Ticked fires after ElapsedTime is updated, so handlers read the new value.
      Ticked?.Invoke();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName supplies the calling member's name, so the ElapsedTime setter raises the
    /// event for ElapsedTime.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
