// Stand-in for the phone's platform host (the Android ticker). No renderer runs: while enabled,
// the ticker posts SendSignals to the main queue about every 16 ms, so animations run and end.
using System;
using System.Threading;
using Xamarin.Forms.Internals;

namespace GaltaRo.Host
{
    public sealed class HostTicker : Ticker
    {
        static readonly TimeSpan Frame = TimeSpan.FromMilliseconds(16);
        readonly object _gate = new object();
        Timer _timer;

        protected override void EnableTimer()
        {
            lock (_gate)
            {
                if (_timer != null)
                    return;
                Timer timer = null;
                timer = new Timer(_ => PhoneHost.BeginInvokeOnMainThread(() => Tick(timer)),
                    null, Frame, Timeout.InfiniteTimeSpan);
                _timer = timer;
            }
        }

        protected override void DisableTimer()
        {
            lock (_gate)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        void Tick(Timer timer)
        {
            lock (_gate)
            {
                if (_timer != timer)
                    return; // disabled (or replaced) since this frame was posted
            }
            SendSignals();
            lock (_gate)
            {
                if (_timer == timer)
                    timer.Change(Frame, Timeout.InfiniteTimeSpan);
            }
        }
    }
}
