/*
 * Raises UserInputReceived whenever a key-up, left or right mouse button release, system key-up or
 * IME key-up message passes through the message loop, and lets every message continue. Reacting to
 * releases rather than presses gives one event per keystroke or click. The event carries the
 * filter itself as sender.
 */
using System;

namespace SELVEREN.CFX
{
    using SELVEREN.CFX.System.Windows.Forms;
    using Microsoft.WindowsCE.Forms;

    /// <summary>
    /// This message filter listens for user input (including mouse ups and key presses)
    /// and raises the <see cref="UserInputReceived"/> event whenever such a message is
    /// received. This is so that the command manager can listen for user input and
    /// automatically requery commands that may be impacted by user input (for example,
    /// cut, copy and paste commands in a toolbar may be affected by mouse events in an
    /// editing control).
    /// </summary>
    public class CommandManagerFilter : IMessageFilter
    {
        private const int WM_KEYUP = 0x0101;
        private const int WM_LBUTTONUP = 0x0202;
        private const int WM_RBUTTONUP = 0x0205;
        private const int WM_SYSKEYUP = 0x0105;
        private const int WM_IME_KEYUP = 0x0291;

        private EventHandler _userInputReceived;

        /// <summary>
        /// This event is raised when user input is received by an application
        /// except if the application is a modal one (modal dialogs,
        /// for instance).
        /// </summary>
        /// <remarks>
        /// This event is not raised if the application is a modal one (modal dialogs,
        /// for instance).
        /// </remarks>
        public event EventHandler UserInputReceived
        {
            add { _userInputReceived += value; }
            remove { _userInputReceived -= value; }
        }

        #region IMessageFilter Members

        /// <summary>Filters out a message before it is dispatched.</summary>
        /// <param name="m">The message to be dispatched. You cannot modify this message.</param>
        /// <returns>true to filter the message and stop it from being dispatched; false to allow the message to continue to the next filter or control.</returns>
        public bool PreFilterMessage ( ref Message m )
        {
            // Only these five message codes count; mouse moves, button presses and key-downs are
            // ignored.
            if (m.Msg == WM_KEYUP
                || m.Msg == WM_LBUTTONUP
                || m.Msg == WM_RBUTTONUP
                || m.Msg == WM_SYSKEYUP
                || m.Msg == WM_IME_KEYUP)
            {
                RaiseUserInputReceived ();
            }
            // Always false, so the filter only observes and each message reaches its control
            // unchanged.
            return false;
        }

        #endregion

        private void RaiseUserInputReceived ()
        {
            if (_userInputReceived != null)
            {
                // Handlers run synchronously inside PreFilterMessage, before the message is
                // dispatched, so a slow handler delays the input itself.
                _userInputReceived ( this, EventArgs.Empty );
            }
        }
    }
}
