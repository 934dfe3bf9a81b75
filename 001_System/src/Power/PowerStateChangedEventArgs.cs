/*
 * Event data carrying the power state reported with a change, fixed at construction.
 */
namespace System.Power
{
    public class PowerStateChangedEventArgs : EventArgs
    {
        public PowerStateChangedEventArgs(PowerState powerState)
        {
            PowerState = powerState;
        }

        public PowerState PowerState { get; private set; }
    }
}
