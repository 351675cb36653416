using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using GaltaRo.Host;
using GaltaRo.Service;
using GaltaRo.Shared;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GaltaRo.Tests
{
    /// <summary>
    /// What the tests run on: the host stand-in with the app's folder in a scratch folder, and the
    /// web-service stand-in on a free loopback port that Keys is pointed at (set before Keys loads).
    /// </summary>
    public static class TestHost
    {
        static readonly string Root = Path.Combine(Path.GetTempPath(), "galtaro-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string AppFolder = Path.Combine(Root, "app");
        public static readonly string DataFile = Path.Combine(Root, "service", "data.json");
        static WebApplication _service;
        static string _url;

        public static void Ensure()
        {
            if (_url != null)
            {
                return;
            }
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _url = $"http://127.0.0.1:{port}";
            Environment.SetEnvironmentVariable("GALTARO_SERVICE_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("GALTARO_SERVICE_PORT", port.ToString());
            Environment.SetEnvironmentVariable("GALTARO_SERVICE_SCHEME", "http");
            PhoneHost.Init(AppFolder);
        }

        /// <summary>
        /// A phone with nothing stored, on WiFi, and a service freshly loaded from the seed (edited
        /// first by edit, if given). The app's singletons start again as after a restart.
        /// </summary>
        public static void Reset(Action<JsonNode> edit = null)
        {
            Ensure();
            // What the test before left running ends first, against its own phone and service.
            PhoneHost.RunUntilIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(5));
            _service?.StopAsync().GetAwaiter().GetResult();
            _service = null;
            if (Directory.Exists(Path.GetDirectoryName(DataFile)))
            {
                Directory.Delete(Path.GetDirectoryName(DataFile), true);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(DataFile));
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            edit?.Invoke(data);
            File.WriteAllText(DataFile, data.ToJsonString());
            _service = ServiceApp.Start(_url, DataFile);

            foreach (var entry in Directory.EnumerateFileSystemEntries(AppFolder))
            {
                if (Directory.Exists(entry)) Directory.Delete(entry, true); else File.Delete(entry);
            }
            Restart();
            PhoneHost.Alerts.Clear();
            PhoneHost.OpenedUris.Clear();
            PhoneHost.AlertAnswer = true;
            CrossConnectivity.Current.Connection = ConnectionType.WiFi;
        }

        /// <summary>
        /// Stops the service and answers every request on its address with a page that is not the
        /// service's JSON, as a Wi-Fi portal does, until closed; the next Reset starts it again.
        /// </summary>
        public static HttpListener AnswerWithAPortalPage()
        {
            _service.StopAsync().GetAwaiter().GetResult();
            _service = null;
            var listener = new HttpListener();
            listener.Prefixes.Add(_url + "/");
            listener.Start();
            System.Threading.Tasks.Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    context.Response.ContentType = "text/html";
                    await context.Response.OutputStream.WriteAsync(System.Text.Encoding.UTF8.GetBytes("<html>Log in op het gastennetwerk</html>"));
                    context.Response.Close();
                }
            });
            return listener;
        }

        /// <summary>
        /// Forgets what the app holds in memory, so the next use reads Settings from disk again.
        /// </summary>
        public static void Restart()
        {
            foreach (var type in new[] { typeof(Settings), typeof(UsermodelServices), typeof(TeamsServices), typeof(PhotoAlbumServices), typeof(UploadServices) })
            {
                type.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            }
        }

        /// <summary>
        /// A service row of the data file, as the service holds it now.
        /// </summary>
        public static JsonArray Data(string table)
        {
            return JsonNode.Parse(File.ReadAllText(DataFile))[table].AsArray();
        }

        static App _app;

        /// <summary>
        /// Starts the app as the phone does. The one before is sent to sleep, which ends its
        /// sign-in subscriptions, as only one app runs on a phone.
        /// </summary>
        public static App StartApp()
        {
            _app?.SendSleep();
            _app = new App();
            _app.SendStart();
            return _app;
        }

        /// <summary>
        /// Runs steps on a phone set to Dutch, which writes 52,37 where English writes 52.37.
        /// </summary>
        public static void OnADutchPhone(Action steps)
        {
            var before = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("nl-NL");
            try
            {
                steps();
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = before;
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        public static bool Run(Func<bool> until, int seconds = 20)
        {
            return PhoneHost.Run(until, TimeSpan.FromSeconds(seconds));
        }

        public static T Shown<T>() where T : Page
        {
            Assert.True(Run(() => PhoneHost.CurrentPage is T), $"{typeof(T).Name} not shown; {PhoneHost.CurrentPage?.GetType().Name} is");
            return (T)PhoneHost.CurrentPage;
        }

        /// <summary>
        /// Signs in as the start does with a stored user: Settings holds the code, App logs in.
        /// </summary>
        public static App SignedIn(string code)
        {
            Settings.Instance.User = new UserModel { Code = code, Id = code == "7001" ? "900" : code };
            Settings.Instance.Save();
            Restart();
            return StartApp();
        }

        public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element
        {
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                if (child is T found && (match == null || match(found)))
                {
                    return found;
                }
                var deeper = Find(child, match);
                if (deeper != null)
                {
                    return deeper;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs what a user does on the main thread, as a tap would, on the next Run.
        /// </summary>
        public static void OnMain(Action action)
        {
            PhoneHost.BeginInvokeOnMainThread(action);
        }

        public static void Tap(Page page, string buttonText)
        {
            var button = Find<Button>(page, b => b.Text == buttonText);
            Assert.NotNull(button);
            OnMain(() => ((IButtonController)button).SendClicked());
        }

        public static void TapView(View view)
        {
            OnMain(() => ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view));
        }

        public static void Menu(Page page, string title)
        {
            var items = (System.Collections.Generic.IEnumerable<MenuListItem>)page.BindingContext.GetType().GetProperty("MenuItems").GetValue(page.BindingContext);
            OnMain(() => items.First(m => m.Title == title).Cmd.Execute(null));
        }
    }
}
