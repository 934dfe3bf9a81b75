/*
 * A command sent to a receiver and matched against its reply. CommandId is the reply key and the
 * handler key (two commands with the same type and id share one pending handler); the wire text
 * is sent by Send, and ToString gives it without the trailing line end. TryParse is fed every
 * chunk that arrives while the command is pending and reports how far the reply got.
 */
namespace SELVEREN.GIS.Devices.Commands
{
    using System;
    using System.Diagnostics;

    public abstract class ReceiverCommand
    {
        private readonly Stopwatch _timer = new Stopwatch();

        protected ReceiverCommand(string commandId, string commandText)
        {
            CommandId = commandId;
            CommandText = commandText;
            HasReply = true;
            Timeout = TimeSpan.FromSeconds(1);
        }

        public string CommandId { get; private set; }

        /// <summary>
        /// The full wire text, line end included.
        /// </summary>
        protected string CommandText { get; set; }

        public TimeSpan Timeout { get; set; }

        public bool HasReply { get; protected set; }

        public TimeSpan Elapsed { get { return _timer.Elapsed; } }

        public void StartTimer()
        {
            _timer.Reset();
            _timer.Start();
        }

        public virtual void Send(IGnssReceiver receiver)
        {
            StartTimer();
            receiver.DataProvider.SendCommand(CommandText);
        }

        public abstract ParseResult TryParse(ReceiverReplyArgs args);

        /// <summary>
        /// Called when the reply did not come in time; returns the grace period still granted.
        /// </summary>
        public virtual TimeSpan OnTimeout(ReceiverReplyArgs args)
        {
            return TimeSpan.Zero;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ReceiverCommand;
            return other != null && other.GetType() == GetType() && other.CommandId == CommandId;
        }

        public override int GetHashCode()
        {
            return CommandId == null ? 0 : CommandId.GetHashCode();
        }

        public override string ToString()
        {
            return CommandText == null ? CommandId : CommandText.TrimEnd('\r', '\n');
        }
    }
}
