namespace SELVEREN.CFX.System.Windows.Forms
{
    /// <summary>
    /// Sees each message of the MobileApplication message loop before it is dispatched.
    /// </summary>
    public interface IMessageFilter
    {
        /// <returns>true to stop the message from being dispatched.</returns>
        bool PreFilterMessage(ref Microsoft.WindowsCE.Forms.Message m);
    }
}
