using System.Linq;

namespace SELVEREN.GIS.Devices.Commands
{
    public enum ParseResult
    {
        /// <summary>
        /// Data was not recognized by the command.
        /// </summary>
        Unhandled = 0,

        /// <summary>
        /// Data was not recognized by the command but remains the data remains after processing by the command. 
        /// </summary>
        UnhandledWithRemainder = 1,

        /// <summary>
        /// Data was recognized by the command and processed accordingly.
        /// </summary>
        Handled = 2,

        /// <summary>
        /// Data was recognized partially by the command and may require processing
        /// again with further data from the receiver. If further processing is required and the command
        /// is being executing synchronously the command will block until it receives further responses.
        /// </summary>
        PartiallyHandled = 3,

        /// <summary>
        /// The command is complete and will not require further processing or responses from the
        /// receiver.
        /// </summary>
        Complete = 4,

        /// <summary>
        /// The command is complete and data has been passed on to the rest of the handlers.
        /// </summary>
        CompleteWithRemainder = 5,

        /// <summary>
        /// The command has failed.
        /// </summary>
        Failed = 6,

        /// <summary>
        /// The data is invalid but is a valid response to another command.
        /// </summary>
        FailedCommandId = 7
    }
}
