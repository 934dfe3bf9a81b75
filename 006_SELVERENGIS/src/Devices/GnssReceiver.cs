/*
 * Drives a satellite receiver over a data provider. Detect subscribes to the provider and lets a
 * derived class probe it. It then waits on a reset event that incoming data, too many errors or a
 * disabled provider can set, and passes the outcome to derived hooks. Commands are registered as
 * reply handlers in the shared CommandHandlers list, sent, and watched by a background timeout
 * task. Each incoming chunk goes first to the derived class, then to the handlers in list order,
 * and whatever none claims falls through to NMEA parsing. Handler removal is queued and applied
 * under the list lock, so handlers can remove themselves while the list is being walked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SELVEREN.Common.Logging;
using SELVEREN.GIS.Devices.Commands;
using SELVEREN.GIS.Devices.Configurations;
using SELVEREN.GIS.Nmea;

namespace SELVEREN.GIS.Devices
{
    public abstract class GnssReceiver : NmeaGnssDevice, IGnssReceiver
    {
        private readonly ConfigurationContainer _configurations;
        private readonly ILogger _logger;
        /// <summary>
        /// Exists only while Detect runs; it is set by received detection data, by too many errors
        /// or by the provider being disabled, and is closed and cleared when Detect finishes.
        /// </summary>
        private ManualResetEvent _detectDataEvent;
        /// <summary>
        /// True only after SetDataProvider; providers assigned by Detect leave it false, so
        /// InternalEnable and InternalDisable then leave the event subscriptions alone.
        /// </summary>
        private bool _dataProviderManuallySet;
        /// <summary>
        /// Counts ReceiverCommand sends that actually reached an enabled provider since the last
        /// OnPreviewSave.
        /// </summary>
        private int _saveCommandsSent;

        protected GnssReceiver(ILogger logger)
        {
            _logger = logger;
            // Defaults allow four errors during detection and a first detection wait of 1100 ms,
            // which is extended by 550 ms when some data has arrived.
            MaxDetectionErrorCount = 4;
            DetectionTimeout = 1100;
            _configurations = new ConfigurationContainer(logger);
        }

        public abstract string ReceiverName { get; }

        /// <summary>
        /// Reset to zero at the end of every Detect call.
        /// </summary>
        protected uint DetectionDataReceived { get; private set; }

        /// <summary>
        /// Unlike DetectionDataReceived, this is cleared only when the provider is unsubscribed or
        /// disabled, so it can build up across detections; once above one it lengthens the timeout
        /// offset.
        /// </summary>
        protected uint TotalDetectionDataReceived { get; private set; }

        protected int ErrorCount { get; private set; }

        protected int DetectionTimeout { get; set; }

        protected bool IsDetecting { get; private set; }

        protected int MaxDetectionErrorCount { get; set; }

        ConfigurationContainer IConfigurationManager.Container { get { return _configurations; } }

        public ConfigurationGroup Configurations { get { return _configurations.Configurations; } }
        public int TotalConfigurations { get { return _configurations.TotalConfigurations; } }

        public ILogger Logger { get { return _logger; } }

        public bool DetectionSuccessful { get; protected set; }

        protected bool DataProviderManuallySet { get { return _dataProviderManuallySet; } }

        public void SetDataProvider(IGnssDataProvider dataProvider)
        {
            DataProvider = dataProvider;
            _dataProviderManuallySet = true;
        }

        protected override void InternalEnable()
        {
            // Handlers are attached only for a provider set through SetDataProvider that is not
            // yet enabled; during Detect they are already attached by Detect itself.
            if (DataProvider != null && !DataProvider.IsEnabled && DataProviderManuallySet)
            {
                DataProvider.DataReceived += WhenDataReceived;
                DataProvider.Error += WhenErrorReceived;
                DataProvider.IsEnabledChanged += WhenDataProviderEnabledChanges;
            }
            base.InternalEnable();
        }

        public abstract void UpdateBaudRate(BaudRate newRate);

        protected override void InternalDisable()
        {
            if (DataProvider != null && DataProviderManuallySet)
            {
                DataProvider.DataReceived -= WhenDataReceived;
                DataProvider.Error -= WhenErrorReceived;
                DataProvider.IsEnabledChanged -= WhenDataProviderEnabledChanges;
            }
            base.InternalDisable();
        }

        public virtual DetectionResult Detect(IGnssDataProvider dataProvider)
        {
            // A provider still attached would keep feeding this receiver's handlers, so it is
            // detached before the new one is assigned.
            if (DataProvider != null)
            {
                Logger.Warn("Data provider was not previously unsubscribed before detection");
                UnsubscribeDataProvider(DataProvider);
            }

            DataProvider = dataProvider;
            DetectionSuccessful = false;
            Logger.DebugFormatted("Detecting {0} receiver data", ReceiverName);
            if (_detectDataEvent != null)
                _detectDataEvent.Close();
            _detectDataEvent = new ManualResetEvent(false);
            IsDetecting = true;
            ErrorCount = 0;
            DetectionResult? result = null;
            try
            {
                dataProvider.DataReceived += WhenDataReceived;
                dataProvider.Error += WhenErrorReceived;
                dataProvider.IsEnabledChanged += WhenDataProviderEnabledChanges;
                OnDetectionStart(dataProvider);
                // If the event is not set within DetectionTimeout and no data arrived, the result
                // is Timeout. With some data and fewer than MaxDetectionErrorCount errors, one
                // more wait of half the timeout follows, e.g. 1100 then 550 ms, and only its
                // failure gives Timeout. With data and errors at the limit, no result is set here
                // and the finally block picks one.
                if (!_detectDataEvent.WaitOne(DetectionTimeout))
                {
                    if (DetectionDataReceived == 0 || (DetectionDataReceived > 0 && ErrorCount < MaxDetectionErrorCount && !_detectDataEvent.WaitOne(DetectionTimeout / 2)))
                    {
                        Logger.DebugFormatted("No receiver data detected on {0}", ReceiverName);
                        UnsubscribeDataProvider(dataProvider);
                        OnDetectionTimeout();
                        result = DetectionResult.Timeout;
                    }
                }
            }
            finally
            {
                // The derived class judges success even after a timeout, so a Timeout can still
                // become Success here; DataProvider is reassigned because the timeout and error
                // paths clear it.
                if (OnDetectionCompleted())
                {
                    DetectionSuccessful = true;
                    if (DataProvider != dataProvider)
                    {
                        dataProvider.DataReceived += WhenDataReceived;
                        dataProvider.Error += WhenErrorReceived;
                        dataProvider.IsEnabledChanged += WhenDataProviderEnabledChanges;
                    }
                    DataProvider = dataProvider;
                    result = OnDetectionSuccessful();
                }
                else
                {
                    DetectionSuccessful = false;
                    UnsubscribeDataProvider(dataProvider);
                    OnDetectionFailed();
                    // A Timeout result is kept unless the error limit was reached. A null result
                    // (event set but judged unsuccessful) becomes ConnectionFail, and reaching
                    // MaxDetectionErrorCount always reports ErrorOut.
                    if (!result.HasValue || ErrorCount >= MaxDetectionErrorCount)
                        result = ErrorCount >= MaxDetectionErrorCount ? DetectionResult.ErrorOut : DetectionResult.ConnectionFail;

                    DataProvider = null;
                }
                // The per-detection counters are reset for the next call;
                // TotalDetectionDataReceived is left as is.
                IsDetecting = false;
                _detectDataEvent.Close();
                _detectDataEvent = null;
                ErrorCount = 0;
                DetectionDataReceived = 0;
            }
            return result.Value;
        }

        public DeviceCommandResult SendCommand(ReceiverCommand command, bool wait)
        {
            var result = SendCommand(command);
            if (wait)
            {
                // The wait covers the command timeout plus 1500 ms plus the link offset; e.g. a 2
                // s command on a 9600 baud serial link outside detection waits 2000 + 1500 + 10000
                // = 13500 ms.
                var timeoutMs = command.Timeout.TotalMilliseconds + 1500 + GetTimeoutOffset().TotalMilliseconds;
                if (!result.CommandWaitHandle.WaitOne((int)timeoutMs))
                {
                    Logger.ErrorFormatted("Timeout waiting for {0}", command);
                }
                if (!result.CompletedSuccessfully)
                {
                    Logger.WarnFormatted("Command {0} failed. '{1}'", command, result.Exception);
                }

                // The watchdog holds a lock on the same result while it waits, so disposal here
                // blocks until the watchdog finishes; a watchdog that finds the result already
                // disposed skips its wait.
                lock (result)
                {
                    result.Dispose();
                }
                // Commands without a reply get a 5 ms pause before control returns, spacing them
                // from the next send.
                if (!command.HasReply)
                    Task.Delay(5).Wait();
            }
            // When wait is true, the returned result is already disposed.
            return result;
        }

        /// <summary>
        /// Send command to GNSS device.
        /// </summary>
        public virtual DeviceCommandResult SendCommand(ReceiverCommand command)
        {
            DeviceCommandResult result;
            // When an undisposed result for an equal command already exists, that result is
            // returned and nothing is sent again; insert true puts a new handler ahead of all
            // others.
            if (!SetupCommandHandler(command, out result))
                return result;

            Logger.DebugFormatted("OUT: {0}", command);
            // A missing or disabled provider completes the result at once with an IOException
            // instead of sending.
            if (DataProvider == null || !DataProvider.IsEnabled)
            {
                result.Complete(new IOException(String.Format("Serial port was closed when attempting to send receiver command {0}", command)), true);
            }
            else
            {
                _saveCommandsSent++;
                command.Send(this);
            }

            // Commands without a reply complete as soon as they are sent, since no handler was
            // registered for them.
            if (!command.HasReply && !result.IsComplete)
            {
                result.Complete(true);
            }
            return result;
        }

        protected int SaveCommandsSent { get { return _saveCommandsSent; } }

        /// <summary>
        /// Register command timeout without sending it, or in cases where sending is an external call.
        /// </summary>
        public DeviceCommandResult SetupCommandHandler(ReceiverCommand command)
        {
            // Elapsed, logged when the reply completes, is measured from this call; insert false
            // appends the handler, so handlers already registered see incoming data first.
            command.StartTimer();
            DeviceCommandResult result;
            SetupCommandHandler(command, out result, false);
            return result;
        }

        internal protected bool SetupCommandHandler(ReceiverCommand command, out DeviceCommandResult result)
        {
            return SetupCommandHandler(command, out result, true);
        }

        internal protected bool SetupCommandHandler(ReceiverCommand command, out DeviceCommandResult result, bool insert)
        {
            Tuple<ReceiverCommand, EventHandler<ReceiverReplyArgs>, DeviceCommandResult> existingCommand;
            lock (CommandHandlers)
            {
                // Matching uses ReceiverCommand.Equals, so distinct instances that compare equal
                // share one entry.
                existingCommand = CommandHandlers.FirstOrDefault(h => h.Item1.Equals(command));
            }
            // An existing entry is reused as long as its result has not been disposed, even if it
            // has already completed.
            if (existingCommand != null && !existingCommand.Item3.Disposed)
            {
                Logger.WarnFormatted("Command handler for {0} already exists.  Using existing result", command.CommandId);
                result = existingCommand.Item3;
                return false;
            }

            result = new DeviceCommandResult(command.CommandId);

            // Commands without a reply get neither a handler nor a watchdog; the caller completes
            // their result.
            if (!command.HasReply)
            {
                return true;
            }

            var commandResult = result;
            // Runs under the CommandHandlers lock from HandleReplyData and maps the command's
            // parse verdict onto args.Handled, which decides whether later handlers and NMEA
            // parsing still see the data.
            EventHandler<ReceiverReplyArgs> handler = (sender, args) =>
            {
                if (args.Handled)
                {
                    Logger.Error("Command handler should not have been invoked, as it was handled previously.");
                    return;
                }

                var parseResult = command.TryParse(args);
                switch (parseResult)
                {
                    case ParseResult.PartiallyHandled:
                    case ParseResult.Unhandled:
                        args.Handled = false;
                        break;

                    case ParseResult.Handled:
                        args.Handled = true;
                        break;

                    // CompleteWithRemainder finishes the command but leaves Handled false, so the
                    // leftover data goes on to other handlers and to NMEA parsing.
                    case ParseResult.Complete:
                    case ParseResult.CompleteWithRemainder:
                        args.Handled = parseResult == ParseResult.Complete;
                        Logger.DebugFormatted("Completed {0} in {1} ms", command, command.Elapsed.TotalMilliseconds);
                        // Removal is only queued here, because the caller is enumerating the
                        // handler list.
                        RemoveHandler(command);
                        commandResult.Complete(false);

                        OnCommandCompleted(command, args, commandResult);
                        break;

                    case ParseResult.Failed:
                        args.Handled = false;
                        var exceptionMessage = String.Format("Command {0} failed parsing data [{1}]", command, args);
                        Logger.WarnFormatted(exceptionMessage);
                        RemoveHandler(command);
                        commandResult.Complete(new ReceiverCommandFailedException(exceptionMessage, command), false);

                        OnCommandCompleted(command, args, commandResult);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // When the parser left bytes unclaimed, args are switched to just those bytes for
                // the handlers and parsing that follow.
                if (args.UnhandledData.Count > 0)
                {
                    args.UpdateToUnhandledData();
                    Logger.WarnFormatted("'{0}' unhandled data after being parsed by {1}", args, command);
                }
            };
            AddHandler(command, handler, result, insert);

            // HasReply is always true here, because the no-reply case returned above; the watchdog
            // runs on a thread-pool task so that sending never blocks on it.
            if (command.HasReply && command.Timeout > TimeSpan.Zero)
            {
                Logger.DebugFormatted("Starting watchdog for {0}", command.CommandId);
                Action monitorTimeouts = () =>
                {
                    if (!commandResult.IsComplete)
                    {
                        var offset = GetTimeoutOffset();
                        Logger.DebugFormatted("Waiting on command {0} with timeout {1} + {2} ms", command.CommandId, command.Timeout, offset.TotalMilliseconds);
                        // The lock is held for the whole wait, so SendCommand with wait cannot
                        // dispose the result partway through.
                        lock (commandResult)
                        {
                            if (commandResult.Disposed)
                                return;

                            // The first wait is the command timeout plus the link offset; e.g. a 3
                            // s command at 4800 baud outside detection waits 3000 + 25000 = 28000
                            // ms.
                            if (!commandResult.CommandWaitHandle.WaitOne((int)(command.Timeout + offset).TotalMilliseconds))
                            {
                                var message = String.Format("Timeout after {0} ms on command key {1}", command.Timeout.TotalMilliseconds, command.CommandId);
                                Logger.Warn(message);
                                var onTimeoutArgs = new ReceiverReplyArgs(new byte[0], TimeSpan.Zero, _logger);
                                // OnTimeout fills the empty args and returns a grace period. If
                                // the result is still unsignalled after it, those args go through
                                // the handlers, the handler is queued for removal, and the result
                                // fails with a TimeoutException before CommandTimeout is raised.
                                var timeoutPeriod = (int)command.OnTimeout(onTimeoutArgs).TotalMilliseconds;
                                if (!commandResult.CommandWaitHandle.WaitOne(timeoutPeriod))
                                {
                                    HandleReplyData(onTimeoutArgs);
                                    RemoveHandler(command);
                                    commandResult.Complete(new TimeoutException(message), false);
                                    RaiseCommandTimeout(command);
                                }
                            }
                        }
                    }
                    else
                    {
                        Logger.InfoFormatted("Command '{0}' completed before watchdog could be created", command.CommandId);
                    }
                };
                Task.Run(monitorTimeouts);
            }
            return true;
        }

        protected virtual TimeSpan GetTimeoutOffset()
        {
            // Only serial links get an offset; other providers and serial rates above 9600 baud
            // return zero.
            var serialPortDataProvider = DataProvider as SerialPortGnssDataProvider;
            if (serialPortDataProvider != null)
            {
                if (serialPortDataProvider.BaudRate <= 4800)
                {
                    // During detection the offset grows once more than one packet has been
                    // counted; e.g. at 4800 baud it is 4 s before the second packet and 12 s after
                    // it.
                    if (IsDetecting)
                        return TotalDetectionDataReceived > 1 ? TimeSpan.FromSeconds(12) : TimeSpan.FromSeconds(4);
                    
                    return TimeSpan.FromSeconds(25);
                }
                if (serialPortDataProvider.BaudRate <= 9600)
                {
                    if (IsDetecting)
                        return TotalDetectionDataReceived > 1 ? TimeSpan.FromSeconds(6) : TimeSpan.FromSeconds(2.5);

                    return TimeSpan.FromSeconds(10);
                }
            }
            return TimeSpan.Zero;
        }


        public event EventHandler<ReceiverCommand> CommandTimeout;

        protected virtual void RaiseCommandTimeout(ReceiverCommand command)
        {
            var commandTimeout = CommandTimeout;
            if (commandTimeout != null)
                commandTimeout(this, command);
        }

        public virtual void SendCommand(string command)
        {
            // A raw string is dropped silently when there is no enabled provider, and nothing
            // reports this.
            if (DataProvider != null && DataProvider.IsEnabled)
                DataProvider.SendCommand(command);
        }

        public virtual void Save(ISettingStore storage)
        {
            _configurations.Save(storage);
        }

        public event EventHandler<BuadRateChangedEventArgs> BaudRateChanged;

        public virtual void OnPreviewSave()
        {
            // Starts a fresh count of sent commands, readable through SaveCommandsSent.
            _saveCommandsSent = 0;
        }

        public bool HasConfiguration(int key)
        {
            return _configurations.HasConfiguration(key);
        }

        public ReceiverConfiguration GetConfiguration(int key)
        {
            return _configurations.GetConfiguration(key);
        }

        protected void UnsubscribeDataProvider(IGnssDataProvider dataProvider)
        {
            dataProvider.DataReceived -= WhenDataReceived;
            dataProvider.Error -= WhenErrorReceived;
            dataProvider.IsEnabledChanged -= WhenDataProviderEnabledChanges;
            // DataProvider is cleared only if it is the provider being detached, so detaching an
            // old provider leaves a newer one in place.
            if (DataProvider == dataProvider)
            {
                DataProvider = null;
            }
            TotalDetectionDataReceived = 0;
        }

        protected void WhenDataProviderEnabledChanges(object sender, IsEnabledChangedEventArgs e)
        {
            // On disable, every pending command fails with an IOException and the list is emptied
            // directly; entries still queued for removal then only log a warning when purged.
            // Setting the detection event makes a running Detect return at once instead of waiting
            // out its timeout.
            if (!e.IsEnabled)
            {
                lock (CommandHandlers)
                {
                    Logger.InfoFormatted("GNSS receiver data provider disabled with {0} pending commands", CommandHandlers.Count);
                    foreach (var command in CommandHandlers)
                    {
                        if (!command.Item3.Disposed)
                            command.Item3.Complete(new IOException("Data provider disabled"), false);
                    }
                    CommandHandlers.Clear();
                }
                var resetEvent = _detectDataEvent;
                if (resetEvent != null)
                    resetEvent.Set();
                TotalDetectionDataReceived = 0;
            }
        }

        /// <summary>
        /// Finalization reaches only the part of Dispose that closes the detection event.
        /// </summary>
        ~GnssReceiver()
        {
            Dispose(false);
        }

        protected virtual void OnCommandCompleted(ReceiverCommand command, ReceiverReplyArgs args, DeviceCommandResult result)
        {
        }

        protected void AddHandler(ReceiverCommand command, EventHandler<ReceiverReplyArgs> handler, DeviceCommandResult result)
        {
            AddHandler(command, handler, result, true);
        }

        /// <summary>
        /// A new entry is added only when no equal command is pending or the earlier one is
        /// complete; a completed old entry stays until HandleReplyData drops it. Insert true puts
        /// the new entry first, so the newest command sees replies before older ones.
        /// </summary>
        protected void AddHandler(ReceiverCommand command, EventHandler<ReceiverReplyArgs> handler, DeviceCommandResult result, bool insert)
        {
            lock (CommandHandlers)
            {
                var existingCommand = CommandHandlers.FirstOrDefault(h => h.Item1.Equals(command));
                if (existingCommand == null || existingCommand.Item3.IsComplete)
                {
                    var newHandler = new Tuple<ReceiverCommand, EventHandler<ReceiverReplyArgs>, DeviceCommandResult>(command, handler, result);
                    if (insert)
                        CommandHandlers.Insert(0, newHandler);
                    else
                        CommandHandlers.Add(newHandler);
                }
                else
                {
                    Logger.WarnFormatted("The command {0} already has an oustanding handler", command);
                }
            }
        }

        /// <summary>
        /// Queues rather than removes, because handlers call this while HandleReplyData enumerates
        /// CommandHandlers, and removing during that walk would make List throw
        /// InvalidOperationException; the lock is re-entrant on the same thread.
        /// </summary>
        private void RemoveHandler(ReceiverCommand command)
        {
            lock (CommandHandlers)
            {
                var commandHandler = CommandHandlers.FirstOrDefault(h => h.Item1.Equals(command));
                if (commandHandler == null)
                {
                    Logger.WarnFormatted("Failed to remove command handler for {0} because it did not exist", command);
                }
                else
                {
                    _commandHandlersToRemove.Add(commandHandler);
                }
            }
        }

        protected void RemoveHandler(Tuple<ReceiverCommand, EventHandler<ReceiverReplyArgs>, DeviceCommandResult> handler)
        {
            // Queued without taking the CommandHandlers lock; the removal takes effect at the next
            // purge in HandleReplyData.
            _commandHandlersToRemove.Add(handler);
        }

        protected bool WaitDetectionResponse()
        {
            return WaitDetectionResponse(100);
        }

        /// <summary>
        /// Returns false when no detection is running; otherwise it waits up to timeout ms (100 by
        /// default) for the detection event.
        /// </summary>
        protected bool WaitDetectionResponse(int timeout)
        {
            if (IsDetecting)
            {
                var detectDataEvent = _detectDataEvent;
                if (detectDataEvent != null)
                    return detectDataEvent.WaitOne(timeout);
            }
            return false;
        }

        protected void SignalDetectionResponseReceived()
        {
            // The field is copied because Detect clears it when it finishes; Set can still hit an
            // event Detect has just closed, which is caught and logged.
            var detectDataEvent = _detectDataEvent;
            if (detectDataEvent != null)
            {
                try
                {
                    detectDataEvent.Set();
                }
                catch (ObjectDisposedException ex)
                {
                    _logger.Error(ex.Message, ex);
                }
            }
        }

        protected virtual void OnDetectionFailed()
        {
        }

        protected virtual DetectionResult OnDetectionSuccessful()
        {
            // Default success attaches handlers through InternalEnable, which acts only for a
            // provider set manually and not yet enabled.
            InternalEnable();
            return DetectionResult.Success;
        }

        protected virtual void OnDetectionTimeout()
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // On finalization only the event is closed; the provider is disabled and detached only
            // on explicit disposal.
            if (disposing && DataProvider != null)
            {
                if (DataProvider.IsEnabled)
                    DataProvider.Disable();

                DataProvider.DataReceived -= WhenDataReceived;
                DataProvider.Error -= WhenErrorReceived;
                DataProvider.IsEnabledChanged -= WhenDataProviderEnabledChanges;

                DataProvider = null;
            }

            if (_detectDataEvent != null)
            {
                _detectDataEvent.Close();
                _detectDataEvent = null;
            }
        }

        protected void WhenErrorReceived(object sender, GnssDeviceErrorEventArgs e)
        {
            // During detection, errors up to MaxDetectionErrorCount are reported normally. The
            // next one (the fifth with the default of 4) detaches the provider, marks detection
            // failed and wakes Detect, which then reports MaximumErrorsDetected unless the derived
            // class judges success.
            ErrorCount++;
            if (IsDetecting && ErrorCount > MaxDetectionErrorCount)
            {
                _logger.Warn("Exceeded maximum detection error count");
                UnsubscribeDataProvider(DataProvider);
                DetectionSuccessful = false;
                SignalDetectionResponseReceived();
            }
            else
            {
                RaiseError(e);
            }
        }

        internal void WhenDataReceived(object sender, GnssDataReceivedEventArgs e)
        {
            if (IsDetecting)
            {
                DetectionDataReceived++;
                TotalDetectionDataReceived++;

                var serialPortDataProvider = DataProvider as SerialPortGnssDataProvider;
                if (serialPortDataProvider != null)
                {
                    try
                    {
                        // A serial line in break state counts as a detection error, and so does
                        // any failure to read that state.
                        if (serialPortDataProvider.SerialPort.BreakState)
                        {
                            ErrorCount++;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(ex.Message, ex);
                        ErrorCount++;
                    }
                }
            }
            // The derived class sees each chunk first; returning true consumes it, which skips
            // command handlers and NMEA parsing.
            if (!OnPreviewDataReceived(e))
                HandleReplyData(e);
        }

        protected abstract bool OnPreviewDataReceived(GnssDataReceivedEventArgs e);

        protected override bool RaiseError(GnssDeviceErrorEventArgs args)
        {
            var result = base.RaiseError(args);
            if (args.Fatal)
                Logger.Error(args.Exception.Message, args.Exception);
            else
            {
                Logger.Warn(args.Exception.Message, args.Exception);
            }
            return result;
        }

        protected abstract bool OnDetectionCompleted();

        protected abstract void OnDetectionStart(IGnssDataProvider dataProvider);

        private readonly List<Tuple<ReceiverCommand, EventHandler<ReceiverReplyArgs>, DeviceCommandResult>> _commandHandlersToRemove = new List<Tuple<ReceiverCommand, EventHandler<ReceiverReplyArgs>, DeviceCommandResult>>();

        /// <summary>
        /// Ordered list of pending commands, each with its reply handler and result; the first
        /// entry is consulted first, and access is guarded by locking the list itself.
        /// </summary>
        protected readonly List<Tuple<ReceiverCommand, EventHandler<ReceiverReplyArgs>, DeviceCommandResult>> CommandHandlers = new List<Tuple<ReceiverCommand, EventHandler<ReceiverReplyArgs>, DeviceCommandResult>>();

        protected virtual void HandleReplyData(GnssDataReceivedEventArgs e)
        {
            // With no commands pending, the data skips reply matching and goes straight to NMEA
            // parsing.
            if (CommandHandlers.Count == 0)
            {
                ProcessRawNmeaData(e);
                return;
            }
            var args = new ReceiverReplyArgs(e.Data, e.ReceiveTimeElapsed, Logger);
            HandleReplyData(args);
        }

        private void HandleReplyData(ReceiverReplyArgs args)
        {
            lock (CommandHandlers)
            {
                // Queued removals are applied before the walk, so handlers already finished no
                // longer see data, and again after it for removals queued during the walk.
                RemoveExpiredCommandHandlers();
                foreach (var handler in CommandHandlers)
                {
                    if (handler.Item3.IsComplete)
                    {
                        Logger.WarnFormatted("{0} was completed and should have been removed previously", handler.Item1);
                        RemoveHandler(handler.Item1);
                    }
                    else
                    {
                        handler.Item2(this, args);
                        if (args.Handled)
                            break;
                    }
                }
                RemoveExpiredCommandHandlers();
            }
            // Data that no handler claimed, including remainders left by CompleteWithRemainder, is
            // parsed as NMEA.
            if (!args.Handled)
                ProcessRawNmeaData(new GnssDataReceivedEventArgs(args.BinaryData, args.Elapsed));
        }

        /// <summary>
        /// Must run with CommandHandlers locked; a queued entry already gone from the list, for
        /// example after the list was cleared on provider disable, is only logged.
        /// </summary>
        private void RemoveExpiredCommandHandlers()
        {
            foreach (var handler in _commandHandlersToRemove)
            {
                if (!CommandHandlers.Remove(handler))
                {
                    Logger.WarnFormatted("Command handler {0} was removed previously", handler.Item1);
                }
            }
            _commandHandlersToRemove.Clear();
        }

        protected override bool RaiseNmeaParseFailed(NmeaEventArgs args)
        {
            var raised = base.RaiseNmeaParseFailed(args);
            // Parse failures that nobody handled are logged at info level with the first NMEA
            // string.
            if (!raised)
            {
                Logger.InfoFormatted("Unhandled: {0}. {1}", args.Message, args.NmeaStrings.FirstOrDefault());
            }
            return raised;
        }

        protected virtual void RaiseBaudRateChanged(int rate)
        {
            // The delegate is copied so that an unsubscribe between the null check and the call
            // cannot cause a NullReferenceException.
            var rateChanged = BaudRateChanged;
            if (rateChanged != null)
                rateChanged(this, new BuadRateChangedEventArgs(rate));
        }
    }
}
