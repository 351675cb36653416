// Start example: a stand-in for the phone's platform host doing the Android activity's part
// (no renderer runs). It starts the host, creates and starts the app and runs the main thread
// until the app is idle, printing each page shown and each alert.
using System;
using System.Linq;
using GaltaRo.Host;

namespace GaltaRo.Start
{
    static class Program
    {
        static int Main(string[] args)
        {
            var sleepResume = args.Contains("--sleep-resume");
            var folder = args.FirstOrDefault(a => !a.StartsWith("--"))
                ?? Environment.GetEnvironmentVariable("GALTARO_APP_FOLDER");
            if (string.IsNullOrWhiteSpace(folder))
            {
                Console.Error.WriteLine("usage: Start <app-folder> [--sleep-resume]");
                Console.Error.WriteLine("   or: GALTARO_APP_FOLDER=<app-folder> Start [--sleep-resume]");
                Console.Error.WriteLine("The app folder becomes the app's Personal folder (its stored data).");
                Console.Error.WriteLine("Env: GALTARO_IDLE_SECONDS (default 3), GALTARO_MAX_SECONDS (default 60).");
                return 2;
            }
            var idle = Seconds("GALTARO_IDLE_SECONDS", 3);
            var max = Seconds("GALTARO_MAX_SECONDS", 60);

            PhoneHost.Init(folder);
            PhoneHost.PageShown += page => Console.WriteLine($"page: {page.GetType().Name} \"{page.Title}\"");
            PhoneHost.AlertShown += (title, message) => Console.WriteLine($"alert: {title}: {message}");

            var app = new GaltaRo.Shared.App();
            app.SendStart();
            if (sleepResume)
            {
                app.SendSleep();
                app.SendResume();
            }

            PhoneHost.RunUntilIdle(idle, max);
            return 0;
        }

        static TimeSpan Seconds(string name, double fallback)
        {
            var text = Environment.GetEnvironmentVariable(name);
            return TimeSpan.FromSeconds(double.TryParse(text, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var s) ? s : fallback);
        }
    }
}
