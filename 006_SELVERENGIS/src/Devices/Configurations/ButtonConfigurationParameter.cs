/*
 * Describes a configuration button: a label, one or more actions to run on an IGnssReceiver,
 * optional confirmation text, and a checked state for toggles. Changing the label raises
 * LabelChanged.
 */
using System;
using System.Collections.Generic;

namespace SELVEREN.GIS.Devices.Configurations
{
    public class ButtonConfigurationParameter : ConfigurationParameter
    {
        private readonly List<ButtonAction> _actions = new List<ButtonAction>();

        /// <summary>
        /// The first action is required and the params array may add more; buttons built here are
        /// not toggles.
        /// </summary>
        public ButtonConfigurationParameter(ReceiverConfiguration parent, string label, ButtonAction action, params ButtonAction[] actions) :
            base(parent, ConfigurationParameterType.Button)
        {
            Label = label;
            _actions.Add(action);
            _actions.AddRange(actions);
        }

        /// <summary>
        /// Single-action button whose toggle flag is fixed for its lifetime.
        /// </summary>
        public ButtonConfigurationParameter(ReceiverConfiguration parent, string label, ButtonAction action, bool isToggle) :
            base(parent, ConfigurationParameterType.Button)
        {
            Label = label;
            _actions.Add(action);
            _isToggle = isToggle;
        }

        public static ButtonAction New(Action<IGnssReceiver> action, string label)
        {
            ButtonAction buttonAction = new ButtonAction { Action = action, Label = label };
            return buttonAction;
        }

        public IList<ButtonAction> Actions { get { return _actions; } }
        public string ConfirmMessageText { get; set; }
        public string ConfirmMessageCaption { get; set; }
        public bool IsChecked { get; set; }
        private string _label;

        public event EventHandler LabelChanged;

        public string Label
        {
            get { return _label; }
            set
            {
                // Setting the same text raises no event; the comparison is by string value.
                if (_label != value)
                {
                    _label = value;
                    RaiseLabelChanged();
                }
            }
        }

        private readonly bool _isToggle;

        public bool IsToggle { get { return _isToggle; } }

        protected virtual void RaiseLabelChanged()
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot make
            // the handler null.
            var handler = LabelChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// As a struct, an item read from Actions is a copy; setting its properties leaves the
        /// stored entry unchanged.
        /// </summary>
        public struct ButtonAction
        {
            public Action<IGnssReceiver> Action { get; set; }
            public string Label { get; set; }
        }
    }
}
