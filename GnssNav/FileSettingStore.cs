// The product's ISettingStore for receiver settings: named values kept in a JSON file.
extern alias lib;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using lib::SELVEREN.GIS.Devices.Configurations;

namespace SELVEREN.GnssNav
{
    public class FileSettingStore : ISettingStore
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _values;

        public FileSettingStore(string path)
        {
            _path = path;
            _values = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        public void Save(string setting, string value)
        {
            Save(setting, (object)value);
        }

        public void Save(string setting, object value)
        {
            _values[setting] = JsonConvert.SerializeObject(value);
            File.WriteAllText(_path, JsonConvert.SerializeObject(_values));
        }

        public string Get(string setting)
        {
            return Get<string>(setting);
        }

        public T Get<T>(string setting)
        {
            string value;
            return _values.TryGetValue(setting, out value) ? JsonConvert.DeserializeObject<T>(value) : default(T);
        }
    }
}
