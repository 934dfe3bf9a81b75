using System;
using System.Threading;

namespace SELVEREN.GIS.Devices.Commands
{
    /// <summary>
    /// Provides information about commands that were sent to a device,
    /// information about successful or failed executions and the command's id.
    /// </summary>
    public interface IDeviceCommandResult : IDisposable
    {
        bool CompletedSynchronously { get; }
        bool CompletedSuccessfully { get; }
        Exception Exception { get; }
        bool IsComplete { get; }
        WaitHandle CommandWaitHandle { get; }
        bool Abort { get; }
        WaitHandle ErrorDecisionWaitHandle { get; }
        bool HasErrorDecision { get; }
        bool Retry { get; }
        bool IsPending { get; }
        TimeSpan? CompletionTime { get; }

        /// <summary>
        /// Gets the identifier of the command that the result represents.
        /// </summary>
        /// <value>The command id.</value>
        string CommandId { get; }
    }
}
