using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace GaltaRo.Shared
{
	internal class InfoMessage
	{
		public String Message
		{
			get;
			set;
		}

		public ToastNotificationType MessageType
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Viewmodel for the Stopwatch page.
	/// Controlling the Stopwatch of the model.
	/// </summary>
	public class StopwatchViewModel : BaseViewModel
	{
		private double elapsedTime;
		private bool started;
		private Countdown stopWatch;
		private Command toggleCommandLeft;
		private Command toggleCommandRight;

		/// <summary>
		/// Pass through elapsed time of the Stopwatch.
		/// Sets a PropertyChanged event.
		/// </summary>
		public double TimeElapsed
		{
			get
			{
				return elapsedTime;
			}
			private set
			{
				elapsedTime = value;
				SetPropertyChanged("TimeElapsed");
			}
		}

		/// <summary>
		/// Pass through Laps of the Stopwatch.
		/// </summary>
		public ObservableCollection<double> Laps
		{
			get
			{
				return stopWatch?.Laps;
			}
		}

		/// <summary>
		/// Label for the command of the left-side button based on the value of Started property.
		/// </summary>
		public string LeftCommandLabel
		{
			get
			{
				if (started)
					return "Lap";
				else
					return "Reset";
			}
		}

		/// <summary>
		/// Label for the command of the right-side button based on the value of Started property.
		/// </summary>
		public string RightCommandLabel
		{
			get
			{
				if (started)
					return "Stop";
				else
					return "Start";
			}
		}

		/// <summary>
		/// Color for the command of the right-side button based on the value of Started property.
		/// </summary>
		public Color RightCommandColor
		{
			get
			{
				if (started)
				{
					return Colors.RedBackgroundButton;
				}
				else
				{
					return Colors.GreenBackgroundButton;
				}
			}
		}

		public DateTime StartDateTime
		{
			get;
			private set;
		}

		/// <summary>
		/// Creates new instance and binds reference to model and its events.
		/// 
		/// </summary>
		public StopwatchViewModel()
		{
			// reference the model
			stopWatch = Countdown.Instance;

			// initialize
			started = stopWatch.Started;
			// Starts from the model's elapsed time so a page opened while the stopwatch runs shows
			// the current value at once.
			TimeElapsed = stopWatch.ElapsedTime;

			// When stopped, the shown time is the value stored at the last Stop or Reset, so
			// reopening the page resumes from it.
			if (!started)
			{
				TimeElapsed = stopWatch.StartMilliseconds;
			}
		}

		/// <summary>
		/// Event binding function.
		/// </summary>
		private void BindElasedTime()
		{
			TimeElapsed = stopWatch.ElapsedTime;
		}

		/// <summary>
		/// Called when related to page. Binds an event.
		/// </summary>
		public void OnActive()
		{
			// Subscribes to the shared Countdown instance; without the matching unsubscribe in
			// OnInactive the handler keeps this view model alive and updating after the page
			// closes.
			stopWatch.Ticked += BindElasedTime;
		}

		/// <summary>
		/// Called when related to page is closed. Removed the event.
		/// </summary>
		public void OnInactive()
		{
			stopWatch.Ticked -= BindElasedTime;
		}

		/// <summary>
		/// Singleton instance of left-side command.
		/// </summary>
		public Command ToggleCommandLeft
		{
			get
			{
				return toggleCommandLeft ?? (toggleCommandLeft = new Command(() => ExecuteLeftCommand()));
			}
		}

		/// <summary>
		/// Executed based on the Started value.
		/// Takes lap at the current time at Lap-making or resets the clock at Reset.
		/// </summary>
		public void ExecuteLeftCommand()
		{
			// if stopwatch is running, take lap
			if (started)
			{
				// take lap
				stopWatch.Laps.Add(elapsedTime);
				// Laps is passed through from the model, so the view model raises the change
				// itself for the binding to refresh.
				SetPropertyChanged("Laps");
			}
			else
			{
				// clear laps
				stopWatch.Laps.Clear();
				SetPropertyChanged("Laps");

				// reset temp elapsed time
				TimeElapsed = 0;
				// Reset also zeroes the model's StartMilliseconds, so the next Start counts from zero
				// rather than from the stopped time.
				stopWatch.StartMilliseconds = TimeElapsed;
			}
		}

		/// <summary>
		/// Singleton instance of right-side command.
		/// </summary>
		public Command ToggleCommandRight
		{
			get
			{
				return toggleCommandRight ?? (toggleCommandRight = new Command(() => ExecuteRightCommand()));
			}
		}

		/// <summary>
		/// Executed based on the Started value.
		/// Belongs to control on the right-side button. Stores elapsed time and stop at Stop. Runs the Timer and sets elapsed time at Start. 
		/// </summary>
		public void ExecuteRightCommand()
		{
			// if stop watch is running, stop it...
			if (started)
			{
				// Stop first, then store the shown time as StartMilliseconds; this stored value is what
				// the constructor shows after the page is reopened.
				stopWatch.StopUpdating();
				// ... and store elapsed time
				stopWatch.StartMilliseconds = TimeElapsed;
			}
			else
			{
				// or run it, if it is not running yet
				stopWatch.StartUpdating();
			}

			// inverse stopwatch is running
			started = !started;

			//// tell the binding we changed these
			SetPropertyChanged("LeftCommandLabel");
			// Labels and color are computed from started and have no setters, so every dependent
			// property must be raised after the flip.
			SetPropertyChanged("RightCommandLabel");
			SetPropertyChanged("RightCommandColor");
		}
	}
}
