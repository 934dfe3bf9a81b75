/*
 * Base for one setting shown under a receiver configuration, holding its kind, display text and
 * editability, and raising an event when editability changes.
 */
namespace SELVEREN.GIS.Devices.Configurations
{
    using System;
    using System.Collections.Generic;

    public abstract class ConfigurationParameter
    {
        private readonly ReceiverConfiguration _parent;
        private string _description;
        private bool _isEditable = true;

        protected ConfigurationParameter(ReceiverConfiguration parent, ConfigurationParameterType type)
        {
            _parent = parent;
            Type = type;
        }

        protected ReceiverConfiguration Parent
        {
            get { return _parent; }
        }

        public ConfigurationParameterType Type
        {
            get; private set;
        }

        public string Description
        {
            // Computed by OnGetDescription on first read and cached; a null result is not cached,
            // so it is asked for again on every read, and an assigned value replaces it.
            get { return _description ?? (_description = OnGetDescription()); }
            set { _description = value; }
        }

        public virtual List<Tuple<string, string>> GetAdditionalDescriptions()
        {
            return null;
        }

        protected virtual string OnGetDescription()
        {
            return null;
        }

        public string DisplayName { get; set; }

        public event EventHandler IsEditableChanged;

        public bool IsEditable
        {
            get { return _isEditable; }
            // Only derived classes or this assembly may change editability, and assigning the
            // current value raises nothing.
            protected internal set
            {
                if (_isEditable != value)
                {
                    _isEditable = value;
                    RaiseIsEditableChanged();
                }
            }
        }

        protected virtual void RaiseIsEditableChanged()
        {
            var handler = IsEditableChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
