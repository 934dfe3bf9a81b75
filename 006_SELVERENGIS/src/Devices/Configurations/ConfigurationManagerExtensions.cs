/*
 * Registration shortcuts on a configuration manager, handing on to its ConfigurationContainer:
 * groups go under the root in the order they are registered.
 */
namespace SELVEREN.GIS.Devices.Configurations
{
    public static class ConfigurationManagerExtensions
    {
        public static void RegisterGroup(this IConfigurationManager manager, int groupKey, string displayName)
        {
            var container = manager.Container;
            container.RegisterConfigurationGroup(groupKey, displayName, ConfigurationContainer.RootGroup, container.Configurations.Children.Count);
        }

        public static void Register(this IConfigurationManager manager, ReceiverConfiguration configuration, int groupKey)
        {
            manager.Container.Register(configuration, groupKey);
        }
    }
}
