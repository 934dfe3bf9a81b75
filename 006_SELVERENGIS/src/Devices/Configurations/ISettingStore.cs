/*
 * Settings keyed by string name, saved as strings or objects and read back raw or typed.
 */
namespace SELVEREN.GIS.Devices.Configurations
{
    public interface ISettingStore
    {
        void Save(string setting, string value);
        void Save(string setting, object value);
        string Get(string setting);
        T Get<T>(string setting);
    }
}
