/*
 * Carries one enabled flag for an enabled-changed notification; the flag is fixed at construction
 * and can only be read afterwards.
 */
namespace SELVEREN.GIS.Devices
{
    using System;

    public class IsEnabledChangedEventArgs : EventArgs
    {
        private readonly bool _isEnabled;

        public IsEnabledChangedEventArgs(bool isEnabled)
        {
            _isEnabled = isEnabled;
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
        }
    }
}
