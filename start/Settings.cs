using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace Start
{
    /// <summary>
    /// The start's settings file (settings.json beside it): where the stand-in servers listen, the outside hosts
    /// that are pointed at them, and the values of the environment configurations. "{content}", "{backend}"...
    /// in a value stand for the address of that server.
    /// </summary>
    public class Settings
    {
        [JsonProperty("servers")] public Dictionary<string, string> Servers = new Dictionary<string, string>();
        [JsonProperty("hosts")] public Dictionary<string, string> Hosts = new Dictionary<string, string>();
        [JsonProperty("environments")] public Dictionary<string, Dictionary<string, string>> Environments = new Dictionary<string, Dictionary<string, string>>();
        [JsonProperty("values")] public Dictionary<string, string> Values = new Dictionary<string, string>();

        public static Settings Load(string path = null)
        {
            path ??= Path.Combine(System.AppContext.BaseDirectory, "settings.json");
            return JsonConvert.DeserializeObject<Settings>(File.ReadAllText(path));
        }

        /// <summary>The value with each "{server}" replaced by that server's address.</summary>
        public string Resolve(string value)
        {
            if (value == null) return null;
            foreach (var server in Servers) value = value.Replace("{" + server.Key + "}", server.Value);
            return value;
        }

        public string Value(string key) => Values.TryGetValue(key, out var v) ? Resolve(v) : null;

        public Dictionary<string, string> Environment(string name)
        {
            var result = new Dictionary<string, string>();
            if (Environments.TryGetValue(name, out var values))
                foreach (var kv in values) result[kv.Key] = Resolve(kv.Value);
            return result;
        }

        /// <summary>Points the outside hosts that the code names at the servers on this machine.</summary>
        public void MapHosts()
        {
            foreach (var host in Hosts) HostMap.Map(host.Key, Resolve(host.Value));
        }
    }
}
