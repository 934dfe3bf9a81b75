/*
 * Exception for a receiver command that failed, optionally carrying the ReceiverCommand involved;
 * Command stays null when the message-only constructor is used.
 */
using System;

namespace SELVEREN.GIS.Devices.Commands
{
    public class ReceiverCommandFailedException : Exception
    {
        public ReceiverCommandFailedException(string message)
            : base(message)
        {
        }

        public ReceiverCommandFailedException(string message, ReceiverCommand command)
            : base(message)
        {
            Command = command;
        }

        public ReceiverCommand Command { get; private set; }
    }
}
