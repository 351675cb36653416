// Stand-in for the app's web service (the real one can't be had).
// Speaks the app's /v1 protocol: form-encoded POSTs (and one binary PUT) signed with an
// HMAC-SHA256 of the body (or query) in X-Hash, answered as {"status": S, "data": D}.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace GaltaRo.Service
{
    public static class ServiceApp
    {
        /// <summary>The API key the signatures are keyed with (Keys.ApiKey in the app).</summary>
        public static string ApiKey =>
            Environment.GetEnvironmentVariable("GALTARO_API_KEY") is string k && k.Length > 0 ? k : "YOUR_API_KEY";

        /// <summary>
        /// Builds and starts the service on url (e.g. http://127.0.0.1:5080) with its state in
        /// dataFile, and returns the running app. Stop it with StopAsync/DisposeAsync.
        /// </summary>
        public static WebApplication Start(string url, string dataFile)
        {
            var store = new ServiceStore(dataFile);
            store.Load();

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = Array.Empty<string>(),
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Logging.AddFilter("Microsoft", LogLevel.Warning);

            var app = builder.Build();
            var handlers = new Handlers(store);
            app.MapMethods("/v1/{**rest}", new[] { "POST", "PUT" }, ctx => handlers.Handle(ctx));
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }
    }

    /// <summary>An error answer: {"status":"ERROR","data":{"errorcode":..,"errormessage":..}}.</summary>
    class ServiceError : Exception
    {
        public int Code { get; }
        public ServiceError(int code, string message) : base(message) { Code = code; }
    }

    /// <summary>Bytes to send back as image/jpeg instead of JSON.</summary>
    class JpegReply
    {
        public byte[] Bytes;
    }

    class Request
    {
        public string Code;
        public SupervisorRow Supervisor;   // set when the caller is a supervisor
        public ActivityRow Own;            // set when the caller is a team member
        public Dictionary<string, string> F;
        public byte[] Body;                // only for the binary PUT

        public bool Has(string name) => F.TryGetValue(name, out var v) && !string.IsNullOrEmpty(v);

        public string Str(string name)
        {
            if (!Has(name))
                throw new ServiceError(400, "Ontbrekend veld: " + name);
            return F[name];
        }

        public int Int(string name)
        {
            if (!int.TryParse(Str(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v))
                throw new ServiceError(400, "Ongeldige waarde: " + name);
            return v;
        }

        public double Num(string name)
        {
            if (!double.TryParse(Str(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                throw new ServiceError(400, "Ongeldige waarde: " + name);
            return v;
        }
    }

    class Handlers
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        readonly ServiceStore store;
        readonly Dictionary<string, (bool supervisorOnly, Func<Request, object> run)> routes;
        ServiceData D => store.Data;

        public Handlers(ServiceStore store)
        {
            this.store = store;
            routes = new Dictionary<string, (bool, Func<Request, object>)>(StringComparer.OrdinalIgnoreCase)
            {
                ["POST /v1/Autenticate"] = (false, Autenticate),
                ["POST /v1/Supervisor/GetRelaties"] = (true, GetRelaties),
                ["POST /v1/Supervisor/SetExpired"] = (true, r => SetExpired(r, true)),
                ["POST /v1/Supervisor/UnSetExpired"] = (true, r => SetExpired(r, false)),
                ["POST /v1/Supervisor/MarkKlantFoto"] = (true, MarkKlantFoto),
                ["POST /v1/Klanten/GetKlantData"] = (false, GetKlantData),
                ["POST /v1/Klanten/GetSVinfo"] = (false, GetSVinfo),
                ["POST /v1/Klanten/GetShareURL"] = (false, GetShareURL),
                ["POST /v1/Teams/SetTeam"] = (false, SetTeam),
                ["POST /v1/Teams/SetTeamNaam"] = (false, SetTeamNaam),
                ["POST /v1/Teams/GetTeams"] = (false, GetTeams),
                ["POST /v1/Teams/MarkTeamFoto"] = (false, MarkTeamFoto),
                ["POST /v1/Teams/SetLocation"] = (false, SetLocation),
                ["POST /v1/Teams/GetLocation"] = (false, GetLocation),
                ["POST /v1/Album/GetFotoList"] = (false, GetFotoList),
                ["POST /v1/Album/GetFoto"] = (false, GetFoto),
                ["PUT /v1/Album/SetFoto"] = (false, SetFoto),
                ["POST /v1/Album/MarkOngeschikt"] = (false, MarkOngeschikt),
            };
        }

        public async Task Handle(HttpContext ctx)
        {
            var http = ctx.Request;
            var key = http.Method + " " + http.Path.Value;
            bool binary = http.Method == "PUT";

            // The signed text is read raw, before anything parses it: the body for POST, the
            // query string without "?" for the binary PUT.
            string signed;
            byte[] body = null;
            if (binary)
            {
                using var ms = new MemoryStream();
                await http.Body.CopyToAsync(ms);
                body = ms.ToArray();
                var q = http.QueryString.Value ?? "";
                signed = q.StartsWith("?") ? q.Substring(1) : q;
            }
            else
            {
                using var reader = new StreamReader(http.Body, Encoding.UTF8);
                signed = await reader.ReadToEndAsync();
            }

            string status;
            object data;
            try
            {
                if (!routes.TryGetValue(key, out var route))
                    throw new ServiceError(404, "Onbekende opdracht");

                var r = new Request { F = ParseForm(signed), Body = body };
                r.Code = http.Headers["X-Public"].ToString();

                lock (store.Lock)
                {
                    r.Supervisor = D.Supervisors.FirstOrDefault(s => s.Code == r.Code);
                    if (r.Supervisor == null)
                        r.Own = D.Activities.FirstOrDefault(a => a.Id.ToString(CultureInfo.InvariantCulture) == r.Code);
                    if (string.IsNullOrEmpty(r.Code) || (r.Supervisor == null && r.Own == null))
                        throw new ServiceError(401, "Onbekende code");

                    var hash = Sign(ApiKey(), signed);
                    if (!string.Equals(http.Headers["X-Hash"].ToString(), hash, StringComparison.Ordinal))
                        throw new ServiceError(403, "Ongeldige handtekening");

                    if (route.supervisorOnly && r.Supervisor == null)
                        throw new ServiceError(401, "Alleen voor begeleiders");

                    data = route.run(r);
                    // The expiry check is made after the work, so SetExpired already answers
                    // EXPIRED and UnSetExpired answers OK.
                    status = ConcernedActivity(r)?.Expired == true ? "EXPIRED" : "OK";
                }
            }
            catch (ServiceError e)
            {
                status = "ERROR";
                data = new JsonObject { ["errorcode"] = e.Code, ["errormessage"] = e.Message };
            }

            ctx.Response.StatusCode = 200;
            if (data is JpegReply jpeg)
            {
                ctx.Response.ContentType = "image/jpeg";
                await ctx.Response.Body.WriteAsync(jpeg.Bytes);
                return;
            }
            var answer = new JsonObject { ["status"] = status, ["data"] = (JsonNode)data };
            ctx.Response.ContentType = "application/json; charset=utf-8";
            await ctx.Response.WriteAsync(answer.ToJsonString(Json));
        }

        static string ApiKey() => ServiceApp.ApiKey;

        /// <summary>Uppercase hex HMAC-SHA256 of message, keyed with the UTF-8 bytes of key.</summary>
        public static string Sign(string key, string message)
        {
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key));
            return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(message)));
        }

        static Dictionary<string, string> ParseForm(string text)
        {
            var f = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var part in (text ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                var name = WebUtility.UrlDecode(eq < 0 ? part : part.Substring(0, eq));
                var value = eq < 0 ? "" : WebUtility.UrlDecode(part.Substring(eq + 1));
                f[name] = value;
            }
            return f;
        }

        /// <summary>
        /// The activity a request concerns: its activiteit_id if given; else the activity of its
        /// team_id; else of its foto_id; else, for a team member, the caller's own activity. An id
        /// that does not lead to an activity counts as not given, so the next rule is tried.
        /// </summary>
        ActivityRow ConcernedActivity(Request r)
        {
            ActivityRow a = null;
            if (TryId(r, "activiteit_id", out var aid))
                a = D.Activities.FirstOrDefault(x => x.Id == aid);
            if (a == null && TryId(r, "team_id", out var tid))
            {
                var t = D.Teams.FirstOrDefault(x => x.Id == tid);
                a = t == null ? null : D.Activities.FirstOrDefault(x => x.Id == t.ActiviteitId);
            }
            if (a == null && TryId(r, "foto_id", out var fid))
            {
                var p = D.Photos.FirstOrDefault(x => x.Id == fid);
                a = p == null ? null : D.Activities.FirstOrDefault(x => x.Id == p.ActiviteitId);
            }
            return a ?? r.Own;
        }

        static bool TryId(Request r, string name, out int id)
        {
            id = 0;
            return r.Has(name) && int.TryParse(r.F[name], NumberStyles.Integer, CultureInfo.InvariantCulture, out id);
        }

        // ---- lookups ----

        ActivityRow Activity(Request r)
        {
            int id = r.Int("activiteit_id");
            return D.Activities.FirstOrDefault(a => a.Id == id) ?? throw new ServiceError(404, "Onbekende activiteit");
        }

        TeamRow Team(Request r)
        {
            int id = r.Int("team_id");
            return D.Teams.FirstOrDefault(t => t.Id == id) ?? throw new ServiceError(404, "Onbekend team");
        }

        PhotoRow Photo(Request r)
        {
            int id = r.Int("foto_id");
            return D.Photos.FirstOrDefault(p => p.Id == id) ?? throw new ServiceError(404, "Onbekende foto");
        }

        static JsonObject NoData(string text = "Geen gegevens") => new JsonObject { ["nodata"] = text };

        static JsonNode ArrayOrNoData(IEnumerable<JsonObject> rows)
        {
            var array = new JsonArray(rows.Cast<JsonNode>().ToArray());
            return array.Count == 0 ? NoData() : array;
        }

        static string Now() => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

        // ---- endpoints ----

        object Autenticate(Request r)
        {
            if (r.Supervisor != null)
                return new JsonObject { ["relatie_id"] = r.Supervisor.RelatieId };
            return new JsonObject { ["activiteit_id"] = r.Own.Id.ToString(CultureInfo.InvariantCulture) };
        }

        object GetRelaties(Request r)
        {
            var datum = r.Str("datum");
            return ArrayOrNoData(D.Activities
                .Where(a => a.Supervisor == r.Supervisor.Code && a.Datum == datum)
                .OrderBy(a => a.Id)
                .Select(a => new JsonObject
                {
                    ["activiteit_id"] = a.Id.ToString(CultureInfo.InvariantCulture),
                    ["relatie_id"] = a.RelatieId,
                    ["relatie_naam"] = a.RelatieNaam,
                    ["foto_id"] = a.FotoId,
                    ["expired"] = a.Expired ? 1 : 0,
                }));
        }

        object SetExpired(Request r, bool expired)
        {
            var a = Activity(r);
            a.Expired = expired;
            store.Save();
            return new JsonObject { ["activiteit_id"] = a.Id };
        }

        object MarkKlantFoto(Request r)
        {
            var p = Photo(r);
            var a = D.Activities.FirstOrDefault(x => x.Id == p.ActiviteitId) ?? throw new ServiceError(404, "Onbekende activiteit");
            a.FotoId = p.Id;
            store.Save();
            return new JsonObject { ["foto_id"] = p.Id };
        }

        object GetKlantData(Request r)
        {
            var a = Activity(r);
            return new JsonArray(new JsonObject { ["bedrijfsnaam"] = a.RelatieNaam });
        }

        object GetSVinfo(Request r)
        {
            var a = Activity(r);
            var s = D.Supervisors.FirstOrDefault(x => x.Code == a.Supervisor);
            if (s == null)
                return NoData();
            return new JsonArray(new JsonObject { ["mobiel"] = s.Mobiel });
        }

        object GetShareURL(Request r)
        {
            var a = Activity(r);
            if (string.IsNullOrEmpty(a.ShareUrl))
                return NoData();
            return new JsonObject { ["url"] = a.ShareUrl };
        }

        object SetTeam(Request r)
        {
            var a = Activity(r);
            var t = new TeamRow
            {
                Id = D.Teams.Count == 0 ? 1 : D.Teams.Max(x => x.Id) + 1,
                ActiviteitId = a.Id,
                Naam = "Team " + (D.Teams.Count(x => x.ActiviteitId == a.Id) + 1),
                FotoId = 0,
            };
            D.Teams.Add(t);
            store.Save();
            return new JsonObject { ["team_id"] = t.Id };
        }

        object SetTeamNaam(Request r)
        {
            var t = Team(r);
            t.Naam = r.Str("team_naam");
            store.Save();
            return new JsonObject { ["team_id"] = t.Id };
        }

        object GetTeams(Request r)
        {
            var a = Activity(r);
            return ArrayOrNoData(D.Teams
                .Where(t => t.ActiviteitId == a.Id)
                .OrderBy(t => t.Id)
                .Select(t => new JsonObject { ["team_id"] = t.Id, ["team_naam"] = t.Naam, ["foto_id"] = t.FotoId }));
        }

        object MarkTeamFoto(Request r)
        {
            var t = Team(r);
            int fotoId = r.Int("foto_id");
            if (fotoId != 0 && !D.Photos.Any(p => p.Id == fotoId))
                throw new ServiceError(404, "Onbekende foto");
            t.FotoId = fotoId;
            store.Save();
            return new JsonObject { ["team_id"] = t.Id };
        }

        object SetLocation(Request r)
        {
            var t = Team(r);
            D.Locations.Add(new LocationRow { TeamId = t.Id, Lat = r.Num("lat"), Long = r.Num("long"), Tijd = Now() });
            store.Save();
            return new JsonObject { ["team_id"] = t.Id };
        }

        object GetLocation(Request r)
        {
            var t = Team(r);
            var rows = D.Locations.Where(l => l.TeamId == t.Id).ToList();
            if (r.Has("last") && r.F["last"] == "1" && rows.Count > 0)
                rows = rows.Skip(rows.Count - 1).ToList();
            return ArrayOrNoData(rows.Select(l => new JsonObject { ["lat"] = l.Lat, ["long"] = l.Long }));
        }

        object GetFotoList(Request r)
        {
            var a = Activity(r);
            return ArrayOrNoData(D.Photos
                .Where(p => p.ActiviteitId == a.Id)
                .OrderBy(p => p.Id)
                .Select(p => new JsonObject { ["foto_id"] = p.Id, ["team_id"] = p.TeamId, ["lat"] = p.Lat, ["long"] = p.Long }));
        }

        object GetFoto(Request r)
        {
            int id = r.Int("foto_id");
            var res = r.Int("res").ToString(CultureInfo.InvariantCulture);
            var p = D.Photos.FirstOrDefault(x => x.Id == id);
            if (p != null)
            {
                // The asked resolution first, then the other one.
                var order = new[] { res }.Concat(p.Files.Keys.Where(k => k != res).OrderBy(k => k));
                foreach (var k in order)
                {
                    if (p.Files.TryGetValue(k, out var rel) && !string.IsNullOrEmpty(rel))
                    {
                        var path = Path.Combine(store.BaseDir, rel);
                        if (File.Exists(path))
                            return new JpegReply { Bytes = File.ReadAllBytes(path) };
                    }
                }
            }
            return NoData("Geen foto");
        }

        object SetFoto(Request r)
        {
            var a = Activity(r);
            int res = r.Int("res");
            if (res != 1 && res != 2)
                throw new ServiceError(400, "Ongeldige waarde: res");
            if (r.Body == null || r.Body.Length == 0)
                throw new ServiceError(400, "Geen fotogegevens");

            PhotoRow p = null;
            if (r.Has("foto_id"))
            {
                int fid = r.Int("foto_id");
                p = D.Photos.FirstOrDefault(x => x.Id == fid);
            }
            if (p == null)
            {
                p = new PhotoRow
                {
                    Id = D.Photos.Count == 0 ? 1 : D.Photos.Max(x => x.Id) + 1,
                    ActiviteitId = a.Id,
                    TeamId = r.Int("team_id"),
                    Lat = r.Num("lat"),
                    Long = r.Num("long"),
                };
                D.Photos.Add(p);
            }

            var rel = $"photos/{p.Id}_{res}.jpg";
            Directory.CreateDirectory(Path.Combine(store.BaseDir, "photos"));
            File.WriteAllBytes(Path.Combine(store.BaseDir, rel), r.Body);
            p.Files[res.ToString(CultureInfo.InvariantCulture)] = rel;
            store.Save();
            return new JsonObject { ["foto_id"] = p.Id };
        }

        object MarkOngeschikt(Request r)
        {
            var p = Photo(r);
            D.Reports.Add(new ReportRow { FotoId = p.Id, Melder = r.Str("melder"), Tijd = Now() });
            store.Save();
            return new JsonObject { ["foto_id"] = p.Id };
        }
    }
}
