/*
 * A setting chosen from a list of items, holding the selected item and the items to choose from.
 */
namespace SELVEREN.GIS.Devices.Configurations
{
    using System;
    using System.Collections.Generic;

    public class PickListConfigurationParameter : ConfigurationParameter
    {
        private readonly IList<PickListItem> _availableItems;

        public PickListConfigurationParameter(ReceiverConfiguration parent, PickListItem selectedItem, IList<PickListItem> selectableItems)
            : base(parent, ConfigurationParameterType.PickList)
        {
            SelectedItem = selectedItem;
            // Null items become an empty list; the selected item is not checked against that list.
            _availableItems = selectableItems ?? new List<PickListItem>();
        }

        /// <summary>
        /// This constructor leaves the item list null, so AvailableItems returns null unless a
        /// derived class overrides it.
        /// </summary>
        protected PickListConfigurationParameter(ReceiverConfiguration parent)
            : base(parent, ConfigurationParameterType.PickList)
        {
        }

        public PickListItem SelectedItem { get; set; }

        public virtual IList<PickListItem> AvailableItems { get { return _availableItems; } }

        public event EventHandler AvailableItemsChanged;

        protected internal virtual void RaiseAvailableItemsChanged()
        {
            var handler = AvailableItemsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
