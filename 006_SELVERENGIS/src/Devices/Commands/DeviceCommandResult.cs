using System;
using System.Diagnostics;
using System.Threading;
using SELVEREN.Common.Logging;

namespace SELVEREN.GIS.Devices.Commands
{
    /// <summary>
    /// Represents a command that was sent to a device and allows
    /// waiting for the result or being notified via event of the result.
    /// </summary>
    public class DeviceCommandResult : IDeviceCommandResult, IDisposable
    {
        public bool Abort { get; private set; }

        private readonly object _locker = new object();
        private bool _disposed;
        private ManualResetEvent _errorDecisionWaitHandle;
        private bool _hasErrorDecision;
        private bool _isComplete;
        private readonly Stopwatch _stopWatch = new Stopwatch();

        private ManualResetEvent _waitHandle;
        private TimeSpan? _elapsed;

        protected internal DeviceCommandResult()
        {
            _stopWatch.Start();            
        }

        public DeviceCommandResult(string commandId)
            :this()
        {
            CommandId = commandId;
        }

        public string CommandId { get; set; }

        public WaitHandle CommandWaitHandle
        {
            get
            {
                WaitHandle handle;
                lock (_locker)
                {
                    if (_disposed)
                    {
                        throw new ObjectDisposedException("The device command result has been disposed.");
                    }

                    handle = (_waitHandle ?? (_waitHandle = new ManualResetEvent(IsComplete)));
                }
                return handle;
            }
        }

        public bool CompletedSuccessfully { get; private set; }
        public bool CompletedSynchronously { get; private set; }

        public bool Disposed
        {
            get { return _disposed; }
        }

        public WaitHandle ErrorDecisionWaitHandle
        {
            get
            {
                WaitHandle waitHandle;
                lock (Locker)
                {
                    if (Disposed)
                    {
                        throw new ObjectDisposedException("The device command result has been disposed.");
                    }

                    waitHandle = _errorDecisionWaitHandle ??
                                 (_errorDecisionWaitHandle = new ManualResetEvent(HasErrorDecision));
                }
                return waitHandle;
            }
        }

        public Exception Exception { get; private set; }

        public bool HasErrorDecision
        {
            get
            {
                bool has;
                lock(Locker)
                {
                    has = _hasErrorDecision;
                }
                return has;
            }
            private set
            {
                lock (Locker)
                {
                    _hasErrorDecision = value;
                }
            }
        }

        public bool IsComplete
        {
            get
            {
                bool isComplete;
                lock (_locker)
                {
                    isComplete = _isComplete;
                }
                return isComplete;
            }
            private set
            {
                lock (_locker)
                {
                    _isComplete = value;
                }
            }
        }

        public bool Retry { get; private set; }

        protected object Locker { get { return _locker; } }

        public bool IsPending { get; internal set; }

        /// <summary>
        /// Completes the command result as successful; sets the wait handle.
        /// If sending this result is responsible for creating another command
        /// when successful, this is where the command should be created.
        /// </summary>
        /// <param name="completedSynchronously">Whether the underlying device communications were
        /// able to complete synchronously, writing the request to the stream/link and then waiting
        /// for a reply synchronously without using threading or other async/await techniques.
        /// It is NOT advised to allow synchronous communications applications where there can be more than one
        /// command waiting to be completed.  The only acceptable scenario is when there can only be ONE
        /// user that sends commands AND that user can block while waiting for the results.  This is generally
        /// only going to be applicable to a desktop or server application due to the complications of creating
        /// a new thread on a mobile device.</param>
        public virtual void Complete(bool completedSynchronously)
        {
            if (!_elapsed.HasValue)
            {
                _elapsed = _stopWatch.Elapsed;
            }

            lock (_locker)
            {
                IsComplete = true;
                CompletedSuccessfully = true;
                CompletedSynchronously = completedSynchronously;
                HasErrorDecision = true;

                SignalWaitHandle();
                SignalDecisionWaitHandle();
            }
        }

        public void Complete(Exception exception, bool completedSynchronously)
        {
            if (!_elapsed.HasValue)
            {
                _elapsed = _stopWatch.Elapsed;
            }

            lock (_locker)
            {
                IsComplete = true;
                CompletedSuccessfully = false;
                CompletedSynchronously = completedSynchronously;
                Exception = exception;

                SignalWaitHandle();
            }
        }

        public TimeSpan? CompletionTime
        {
            get { return _elapsed; }
        }

        public void DecideToAbort()
        {
            lock (Locker)
            {
                HasErrorDecision = true;
                Retry = false;
                Abort = true;
                SignalDecisionWaitHandle();
            }
        }

        public void DecideToIgnore()
        {
            lock (Locker)
            {
                HasErrorDecision = true;
                Retry = false;
                Abort = false;
                SignalDecisionWaitHandle();
            }
        }

        public void DecideToRetry()
        {
            lock (Locker)
            {
                HasErrorDecision = true;
                Retry = true;
                Abort = false;
                SignalDecisionWaitHandle();
            }
        }

        public void Dispose()
        {
            lock (_locker)
            {
                Dispose(true);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (_locker)
            {
                if (disposing && !_disposed)
                {
                    _disposed = true;
                    if (_waitHandle != null)
                    {
                        _waitHandle.Close();
                    }
                    if (_errorDecisionWaitHandle != null)
                    {
                        _errorDecisionWaitHandle.Close();
                        _errorDecisionWaitHandle = null;
                    }

                    _stopWatch.Stop();
                }
            }
        }

        private void SignalDecisionWaitHandle()
        {
            lock (Locker)
            {
                if (!Disposed && _errorDecisionWaitHandle != null)
                {
                    _errorDecisionWaitHandle.Set();
                }
            }
        }

        private void SignalWaitHandle()
        {
            lock (_locker)
            {
                if (!_disposed && _waitHandle != null)
                {
                    _waitHandle.Set();
                }
            }
        }
    }   
}
