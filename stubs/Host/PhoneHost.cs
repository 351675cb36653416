// Stand-in for the phone's platform host (what the Android activity and Forms.Init give
// Xamarin.Forms). No renderer runs: this host keeps the main-thread queue, answers alerts and
// tells pages when they appear and disappear.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GaltaRo.Host
{
    public static class PhoneHost
    {
        static readonly object Gate = new object();
        static readonly Queue<Action> Queue = new Queue<Action>();
        static readonly object AlertSubscriber = new object();
        static bool _initialised;
        static Thread _mainThread;
        static DateTime _lastPost = DateTime.UtcNow;
        static volatile bool _quitRequested;
        static List<Page> _shownChain = new List<Page>();

        /// <summary>The app's Personal folder (HOME), as given to the first Init.</summary>
        public static string AppFolder { get; private set; }

        /// <summary>What the user answers to the next alerts: true taps the accept button.</summary>
        public static bool AlertAnswer { get; set; } = true;

        /// <summary>Every alert shown, as "Title: Message".</summary>
        public static List<string> Alerts { get; } = new List<string>();

        /// <summary>Every uri the app asked the phone to open.</summary>
        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        /// <summary>Exceptions thrown by queued actions (they are also printed to stderr).</summary>
        public static List<Exception> Errors { get; } = new List<Exception>();

        /// <summary>The page the user sees now (containers unwrapped).</summary>
        public static Page CurrentPage { get; private set; }

        public static bool QuitRequested => _quitRequested;

        public static event Action<string, string> AlertShown;
        public static event Action<Page> PageShown;

        /// <summary>
        /// Points the app's Personal folder (HOME and XDG_DOCUMENTS_DIR) at appFolder and installs the platform services.
        /// Call before the app is touched. Later calls change nothing but the main thread.
        /// </summary>
        public static void Init(string appFolder)
        {
            lock (Gate)
            {
                _mainThread = Thread.CurrentThread;
                if (_initialised)
                    return;
                if (string.IsNullOrEmpty(appFolder))
                    throw new ArgumentException("An app folder is required.", nameof(appFolder));
                AppFolder = Path.GetFullPath(appFolder);
                Directory.CreateDirectory(AppFolder);
                // Personal is $XDG_DOCUMENTS_DIR, else $HOME/Documents (.NET 8+ on Linux):
                // set both so that it is exactly the app folder.
                Environment.SetEnvironmentVariable("HOME", AppFolder);
                Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", AppFolder);

                Device.PlatformServices = new PlatformServices();
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                MessagingCenter.Subscribe<Page, AlertArguments>(AlertSubscriber, Page.AlertSignalName, OnAlert);
                _initialised = true;
            }
        }

        public static bool IsInvokeRequired => Thread.CurrentThread != _mainThread;

        /// <summary>Always queues the action, even when called on the main thread.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            lock (Gate)
            {
                Queue.Enqueue(action);
                _lastPost = DateTime.UtcNow;
                Monitor.PulseAll(Gate);
            }
        }

        /// <summary>
        /// Runs queued actions on this thread until until() is true or the timeout passes.
        /// Returns whether until() became true.
        /// </summary>
        public static bool Run(Func<bool> until, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            return RunLoop(() =>
            {
                if (until())
                    return true;
                return DateTime.UtcNow >= deadline ? false : (bool?)null;
            }, () => deadline) == true;
        }

        /// <summary>
        /// Runs queued actions until nothing has been queued for idle, max has passed or the app
        /// asked to quit.
        /// </summary>
        public static void RunUntilIdle(TimeSpan idle, TimeSpan max)
        {
            var deadline = DateTime.UtcNow + max;
            RunLoop(() =>
            {
                if (_quitRequested || DateTime.UtcNow >= deadline)
                    return true;
                lock (Gate)
                {
                    if (Queue.Count == 0 && DateTime.UtcNow - _lastPost >= idle)
                        return true;
                }
                return null;
            }, () =>
            {
                lock (Gate)
                {
                    var idleEnd = _lastPost + idle;
                    return idleEnd < deadline ? idleEnd : deadline;
                }
            });
        }

        /// <summary>Asks RunUntilIdle to stop (Application.Quit ends here).</summary>
        public static void RequestQuit() => _quitRequested = true;

        // done() returns true/false to stop with that result, null to go on; wakeAt() says when
        // to check again while the queue is empty.
        static bool? RunLoop(Func<bool?> done, Func<DateTime> wakeAt)
        {
            var previous = SynchronizationContext.Current;
            _mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            try
            {
                while (true)
                {
                    // Also while idle: a page may have been pushed outside a queued action.
                    RunAction(UpdateVisiblePage);
                    var result = done();
                    if (result.HasValue)
                        return result;

                    Action next = null;
                    lock (Gate)
                    {
                        if (Queue.Count > 0)
                            next = Queue.Dequeue();
                        else
                        {
                            // Wake at least every 20 ms so until() is checked while waiting.
                            var wait = wakeAt() - DateTime.UtcNow;
                            if (wait > TimeSpan.FromMilliseconds(20))
                                wait = TimeSpan.FromMilliseconds(20);
                            if (wait > TimeSpan.Zero)
                                Monitor.Wait(Gate, wait);
                        }
                    }
                    if (next == null)
                        continue;
                    RunAction(next);
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        static void RunAction(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // As an unhandled-exception log would: print and go on.
                lock (Errors)
                    Errors.Add(ex);
                Console.Error.WriteLine("Unhandled exception on the main thread: " + ex);
            }
        }

        static void OnAlert(Page sender, AlertArguments args)
        {
            var answer = args.Accept != null && AlertAnswer;
            Alerts.Add(args.Title + ": " + args.Message);
            AlertShown?.Invoke(args.Title, args.Message);
            BeginInvokeOnMainThread(() => args.SetResult(answer));
        }

        internal static void OpenUri(Uri uri)
        {
            lock (OpenedUris)
                OpenedUris.Add(uri);
        }

        /// <summary>
        /// Finds the page the user sees; when it changed, enables it and its containers, and
        /// sends Disappearing to the pages no longer shown and Appearing to the new ones.
        /// </summary>
        static void UpdateVisiblePage()
        {
            var app = Application.Current;
            Page root = null;
            if (app != null)
            {
                var modals = app.NavigationProxy.ModalStack;
                root = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            }
            var chain = Chain(root);
            if (chain.SequenceEqual(_shownChain))
                return;

            var old = _shownChain;
            _shownChain = chain;
            for (int i = old.Count - 1; i >= 0; i--)
                if (!chain.Contains(old[i]))
                    old[i].SendDisappearing();

            var shown = chain.Count > 0 ? chain[chain.Count - 1] : null;
            if (shown != CurrentPage)
            {
                CurrentPage = shown;
                if (shown != null)
                    PageShown?.Invoke(shown);
            }

            // Enabling a page sends the alerts it asked for before it was shown.
            foreach (var page in chain)
            {
                page.IsPlatformEnabled = true;
                if (page is FlyoutPage flyout && flyout.Flyout != null)
                    flyout.Flyout.IsPlatformEnabled = true;
            }
            foreach (var page in chain)
                if (!old.Contains(page))
                    page.SendAppearing();
        }

        // The page and the containers down to the page the user sees, outermost first.
        static List<Page> Chain(Page page)
        {
            var chain = new List<Page>();
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                if (page is FlyoutPage flyout)
                    page = flyout.Detail;
                else if (page is IPageContainer<Page> container)
                    page = container.CurrentPage;
                else
                    break;
            }
            return chain;
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) =>
                BeginInvokeOnMainThread(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (!IsInvokeRequired)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    BeginInvokeOnMainThread(() =>
                    {
                        try { d(state); }
                        finally { done.Set(); }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
