using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GaltaRo.Shared
{
    public class UserModel
    {
        public string Id { get; set; }
        public string Code { get; set; }

        /// <summary>
        /// A team member signs in with the activity id and gets it back; a supervisor signs in
        /// with a personal code and gets a relation id.
        /// </summary>
        public bool IsSupervisor => Id != Code;
    }

    /// <summary>
    /// What the app keeps between starts, as JSON in Keys.BasePath. Clients are the active ones,
    /// whose photos are uploaded; PossibleClients the last fetched list.
    /// </summary>
    public class Settings
    {
        static readonly string FilePath = Path.Combine(Keys.BasePath, "settings.json");
        static readonly object _sync = new object();
        static Settings _instance;

        public static Settings Instance
        {
            get
            {
                lock (_sync)
                {
                    if (_instance == null)
                    {
                        _instance = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Settings>(File.ReadAllText(FilePath)) : null;
                        _instance = _instance ?? new Settings();
                    }
                    return _instance;
                }
            }
        }

        public UserModel User { get; set; }
        public Team Team { get; set; }
        public List<Client> Clients { get; set; } = new List<Client>();
        public List<Client> PossibleClients { get; set; }
        public bool Expired { get; set; }

        public void Save()
        {
            lock (_sync)
            {
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
        }

        public void SetTeam(Team team)
        {
            Team = team;
            Save();
        }

        public void AddClient(Client client)
        {
            if (!Clients.Contains(client))
            {
                Clients.Add(client);
                Save();
            }
        }
    }
}
