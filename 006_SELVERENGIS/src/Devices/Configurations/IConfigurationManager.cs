/*
 * Contract for reaching configurations: a container, a root group, lookup of one configuration by
 * integer key, and a total count.
 */
namespace SELVEREN.GIS.Devices.Configurations
{
    public interface IConfigurationManager
    {
        ConfigurationContainer Container { get; }
        ConfigurationGroup Configurations { get; }
        ReceiverConfiguration GetConfiguration(int key);
        int TotalConfigurations { get; }
    }
}
