/*
 * Base for one group of receiver settings identified by an integer key, holding its display text,
 * its parameters and the commands that apply it. Save sends the held commands in list order;
 * Refresh is left to each derived class. Two instances are equal when they have the same key and
 * the same runtime type.
 */
namespace SELVEREN.GIS.Devices.Configurations
{
    using System;
    using System.Collections.Generic;

    using SELVEREN.GIS.Devices.Commands;

    public abstract class ReceiverConfiguration
    {
        private bool _isEnabled;

        protected ReceiverConfiguration(int key)
            : this(key, (IList<ConfigurationParameter>)null)
        {
        }

        protected ReceiverConfiguration(int key, params ReceiverCommand[] commands)
            : this(key, null, commands)
        {
        }

        /// <summary>
        /// Null parameters or commands become empty lists, so Parameters and Commands are never
        /// null after construction; the shorter constructors pass null for both.
        /// </summary>
        protected ReceiverConfiguration(int key, IList<ConfigurationParameter> parameters, params ReceiverCommand[] commands)
        {
            Key = key;
            Commands = new List<ReceiverCommand>(commands ?? new ReceiverCommand[0]);

            // Because the field starts false, this assignment raises IsEnabledChanged through the
            // virtual raiser, and a derived override runs before its own constructor body.
            IsEnabled = true;
            Parameters = parameters ?? new List<ConfigurationParameter>();
        }

        public int Key { get; private set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public IList<ConfigurationParameter> Parameters { get; private set; }

        public IList<ReceiverCommand> Commands { get; private set; }

        public event EventHandler IsEnabledChanged;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                var oldValue = _isEnabled;
                _isEnabled = value;
                // Only a real change raises the event, and handlers receive EventArgs.Empty rather
                // than the new value.
                if (oldValue != _isEnabled)
                {
                    RaiseIsEnabledChanged();
                }
            }
        }

        public virtual void Save(IGnssReceiver receiver)
        {
            if (Commands == null)
            {
                return;
            }

            foreach (var command in Commands)
            {
                receiver.SendCommand(command, true);
            }
        }

        public abstract void Refresh(IGnssReceiver receiver);

        /// <summary>
        /// Key alone decides equality here; the public Equals checks the exact type first, and
        /// GetHashCode returns the key to match.
        /// </summary>
        protected bool Equals(ReceiverConfiguration other)
        {
            return Key == other.Key;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((ReceiverConfiguration)obj);
        }

        public override int GetHashCode()
        {
            return Key;
        }

        public override string ToString()
        {
            return string.Format("Key: {0}, Type: {1}", Key, this.GetType().Name);
        }

        protected virtual void RaiseIsEnabledChanged()
        {
            var handler = IsEnabledChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
