/*
 * Holds a value that updates at once and raises PropertyChanged for "Value" on each new value
 * passed to SetValue. Each such call also restarts a dispatcher timer, whose tick stops it and
 * raises the event again only if the stored value differs from the last value set.
 */
namespace DMCStack.MediaRenderer
{
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Threading;

	public class ModeratedPropertySink<T> : INotifyPropertyChanged where T : IComparable
	{
		T _value;
		T _newValue;
		int _interval;
		DispatcherTimer _timer;

		public ModeratedPropertySink(int interval)
		{
			_interval = interval;
			// The timer is bound to the application dispatcher, so Tick runs on that thread and
			// Application.Current must exist when the sink is constructed.
			_timer=new DispatcherTimer(DispatcherPriority.Normal, Application.Current.Dispatcher);
			_timer.Interval=TimeSpan.FromMilliseconds(interval);
			_timer.Tick += new EventHandler(_timer_Tick); 
			// An empty handler lets the event be invoked without a null check.
			PropertyChanged = (s, e) => { };
		}
		public T Value
		{
			get { return _value; }
		}
		void _timer_Tick(object sender, EventArgs e)
		{
			_timer.Stop();
			if (!_value.Equals(_newValue))
			{
				_value = _newValue;
				PropertyChanged(this, new PropertyChangedEventArgs("Value"));
			}
		}

		bool fFirstValueChange = true;
		/// <summary>
		/// A value equal to the last one set is ignored, and so is a null val.
		/// </summary>
		public void SetValue(T val)
		{
			if (val == null)
				return;
			if (val.Equals(_newValue))
				return;

			fFirstValueChange = false;

			_value = val;
			PropertyChanged(this, new PropertyChangedEventArgs("Value"));

			_newValue = val;
			_timer.Stop();
			// Stopping before starting restarts the interval, so a run of rapid calls pushes the
			// tick back each time.
			_timer.Start();
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
