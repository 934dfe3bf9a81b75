namespace System.Threading
{
    //
    // Summary:
    //     Defines a method to be called when a message is to be dispatched to a synchronization
    //     context.
    //
    // Parameters:
    //   state:
    //     The object passed to the delegate.
    public delegate void SendOrPostCallback(object state);
}
