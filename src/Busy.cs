/*
 * Marks a view model busy for the lifetime of a using block. The constructor posts IsBusy true and
 * a Busy message to the main thread, and Dispose posts IsBusy false.
 */
using System;
using Xamarin.Forms;
using System.Threading;

namespace GaltaRo.Shared
{
    public class Busy : IDisposable
    {
        readonly BaseViewModel _viewModel;
        readonly object _sync = new object();

        public Busy(BaseViewModel viewModel)
        {
            _viewModel = viewModel;
            Device.BeginInvokeOnMainThread(() =>
            {
                lock (_sync)
                {
                    _viewModel.IsBusy = true;
                    MessagingCenter.Send<Busy>(this, Messages.Busy);
                }
            });
        }

        /// <summary>
        /// The change runs later on the main thread, so IsBusy may not be false yet when Dispose
        /// returns.
        /// </summary>
        public void Dispose()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Monitor.Enter(_sync);
                try
                {
                    _viewModel.IsBusy = false;
                }
                finally
                {
                    Monitor.Exit(_sync);
                }

            });
        }
    }
}
