/*
 * Exception that carries a caption and a list of actions, each paired with a label, so a
 * configuration warning can be shown with choices. If either constructor gets no actions, it adds
 * one do-nothing action labelled "Ok", so Actions is never empty after construction.
 */
using System;
using System.Collections.Generic;

namespace SELVEREN.GIS.Devices.Configurations
{
    public class ConfigurationWarningException : Exception
    {
        private readonly List<Tuple<Action, string>> _actions;

        public ConfigurationWarningException(string message, string caption, params Tuple<Action, string>[] actions)
            : base(message)
        {
            Caption = caption;
            // The list constructor copies the params array, so later changes through Actions do
            // not touch the caller's array.
            _actions = new List<Tuple<Action, string>>(actions);
            if (_actions.Count == 0)
            {
                AddDefaultAction();
            }
        }

        public ConfigurationWarningException(string message, Exception innerException, params Tuple<Action, string>[] actions)
            : base(message, innerException)
        {
            // The caption is the inner exception's type name; for example, an inner
            // TimeoutException gives the caption "TimeoutException".
            Caption = innerException.GetType().Name;
            _actions = new List<Tuple<Action, string>>(actions);
            if (_actions.Count == 0)
            {
                AddDefaultAction();
            }
        }

        public string Caption { get; set; }
        /// <summary>
        /// Returns the live list rather than a copy, so callers see and make changes in place.
        /// </summary>
        public IList<Tuple<Action, string>> Actions
        {
            get
            {
                return _actions;
            }
        }

        private void AddDefaultAction()
        {
            _actions.Add(new Tuple<Action, string>(() =>
            {
                //Do nothing, needs to be Action for binding
            }, "Ok"));
        }
    }
}
