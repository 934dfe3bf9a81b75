/*
 * One choice of a pick-list setting: the value it stands for and the text shown for it.
 */
namespace SELVEREN.GIS.Devices.Configurations
{
    public class PickListItem
    {
        public PickListItem(object item, string displayName)
        {
            Item = item;
            DisplayName = displayName;
        }

        public object Item { get; private set; }

        public string DisplayName { get; private set; }

        public string Description { get; set; }
    }
}
