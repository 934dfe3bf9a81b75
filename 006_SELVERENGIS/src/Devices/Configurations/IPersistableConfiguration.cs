/*
 * Contract for writing a configuration's data to a setting store and reloading it.
 */
namespace SELVEREN.GIS.Devices.Configurations
{
    public interface IPersistableConfiguration
    {
        void OnPersistData(ISettingStore settingStorage);
        void OnRefresh(ISettingStore settingStore);
    }
}
