/*
 * Lists the kinds a configuration parameter can take, numbered consecutively from 0 to 5.
 */
namespace SELVEREN.GIS.Devices.Configurations
{
    public enum ConfigurationParameterType
    {
        StringEntry         = 0,
        PickList            = 1,
        CheckBox            = 2,
        NumericEntry        = 3,
        DecimalEntry        = 4,
        Button              = 5
    }
}
