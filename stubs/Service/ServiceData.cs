// Stand-in for the app's web service (the real one can't be had).
// The service state: one human-editable JSON file, loaded once at start and written back whole
// after every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GaltaRo.Service
{
    public class ServiceData
    {
        [JsonPropertyName("_comment")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Comment { get; set; }
        public List<SupervisorRow> Supervisors { get; set; } = new List<SupervisorRow>();
        public List<ActivityRow> Activities { get; set; } = new List<ActivityRow>();
        public List<TeamRow> Teams { get; set; } = new List<TeamRow>();
        public List<PhotoRow> Photos { get; set; } = new List<PhotoRow>();
        public List<LocationRow> Locations { get; set; } = new List<LocationRow>();
        public List<ReportRow> Reports { get; set; } = new List<ReportRow>();
    }

    public class SupervisorRow
    {
        public string Code { get; set; }
        public string RelatieId { get; set; }
        public string Naam { get; set; }
        public string Mobiel { get; set; }
    }

    public class ActivityRow
    {
        public int Id { get; set; }
        /// <summary>The code of the supervisor this activity belongs to.</summary>
        public string Supervisor { get; set; }
        public string RelatieId { get; set; }
        public string RelatieNaam { get; set; }
        /// <summary>yyyy-MM-dd.</summary>
        public string Datum { get; set; }
        public bool Expired { get; set; }
        /// <summary>The client photo; 0 when none.</summary>
        public int FotoId { get; set; }
        public string ShareUrl { get; set; }
    }

    public class TeamRow
    {
        public int Id { get; set; }
        public int ActiviteitId { get; set; }
        public string Naam { get; set; }
        public int FotoId { get; set; }
    }

    public class PhotoRow
    {
        public int Id { get; set; }
        public int ActiviteitId { get; set; }
        public int TeamId { get; set; }
        public double Lat { get; set; }
        public double Long { get; set; }
        /// <summary>Resolution ("1" low, "2" high) to a path relative to the data file's folder.</summary>
        public Dictionary<string, string> Files { get; set; } = new Dictionary<string, string>();
    }

    public class LocationRow
    {
        public int TeamId { get; set; }
        public double Lat { get; set; }
        public double Long { get; set; }
        public string Tijd { get; set; }
    }

    public class ReportRow
    {
        public int FotoId { get; set; }
        public string Melder { get; set; }
        public string Tijd { get; set; }
    }

    /// <summary>
    /// Holds the state of one running service. Callers take Lock around every read and change,
    /// and call Save after a change.
    /// </summary>
    public class ServiceStore
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            PropertyNameCaseInsensitive = true,
            WriteIndented = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        public object Lock { get; } = new object();
        public string DataFile { get; }
        public string BaseDir { get; }
        public ServiceData Data { get; private set; }

        public ServiceStore(string dataFile)
        {
            DataFile = Path.GetFullPath(dataFile);
            BaseDir = Path.GetDirectoryName(DataFile);
        }

        /// <summary>
        /// Loads the data file, first copying the shipped seed.json (found next to the built
        /// assembly) to it when it does not exist. An activity whose datum is null gets today's
        /// date (yyyy-MM-dd), and the file is then saved with that date, so a seeded outing is
        /// "today" on the day the service first loads it and stays on that date afterwards.
        /// </summary>
        public void Load()
        {
            lock (Lock)
            {
                Directory.CreateDirectory(BaseDir);
                if (!File.Exists(DataFile))
                {
                    var seed = Path.Combine(AppContext.BaseDirectory, "seed.json");
                    if (!File.Exists(seed))
                        seed = Path.Combine(Path.GetDirectoryName(typeof(ServiceStore).Assembly.Location), "seed.json");
                    File.Copy(seed, DataFile);
                }

                Data = JsonSerializer.Deserialize<ServiceData>(File.ReadAllText(DataFile), Options) ?? new ServiceData();
                Data.Supervisors ??= new List<SupervisorRow>();
                Data.Activities ??= new List<ActivityRow>();
                Data.Teams ??= new List<TeamRow>();
                Data.Photos ??= new List<PhotoRow>();
                Data.Locations ??= new List<LocationRow>();
                Data.Reports ??= new List<ReportRow>();
                foreach (var p in Data.Photos)
                    p.Files ??= new Dictionary<string, string>();

                bool changed = false;
                var today = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                foreach (var a in Data.Activities)
                {
                    if (a.Datum == null)
                    {
                        a.Datum = today;
                        changed = true;
                    }
                }
                if (changed)
                    Save();
            }
        }

        /// <summary>Writes the whole state back, indented. Call with Lock held.</summary>
        public void Save()
        {
            var tmp = DataFile + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(Data, Options));
            File.Move(tmp, DataFile, true);
        }
    }
}
