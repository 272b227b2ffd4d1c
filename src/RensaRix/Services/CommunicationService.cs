/*
 * Sends commands to the background service over a local named pipe, through one lazily created
 * instance. Each public Send method first makes sure the service is running. It then passes a
 * command and its payload to one of two private senders, one async and one blocking, which wrap
 * the payload in a VpnCommand and write it as JSON. Both senders share one AutoResetEvent, so
 * within this instance only one connect-and-write runs at a time across both paths. Any failure is
 * caught in the public method, which restarts the service and logs the exception instead of
 * rethrowing.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RensaRix.Shared;
using static RensaRix.Shared.Utilities;
using static RensaRix.Shared.VpnCommand;
using static RensaRix.Shared.VpnCommunication;

namespace RensaRix.Services
{
    internal class CommunicationService
    {
        /// <summary>
        /// Starts signaled, and each attempt takes it with WaitOne. The retry path, the give-up
        /// path and the write path each call Set, so a new exit path that skipped Set would block
        /// every later send.
        /// </summary>
        private AutoResetEvent PipeComBlocker;

        public static CommunicationService Instance => Lazy.Value;
        private readonly int ConnectTimeoutPeriod = 500; // milliseconds
        /// <summary>
        /// With 500 ms per attempt and 10 retries, a send makes up to 11 connect attempts, roughly
        /// 5.5 seconds of timeouts, before giving up.
        /// </summary>
        private readonly int ConnectRetryAttempts = 10;  // times

        private CommunicationService()
        {
            PipeComBlocker = new AutoResetEvent(initialState: true);
        }

        /// <summary>
        /// Connects for writing only and retries on any connect exception. Failures 1 through 10
        /// loop again; on the eleventh, retries becomes 11, so the error is logged and rethrown to
        /// the public caller.
        /// </summary>
        async private Task SendCommandAndDataAsync<T>(Command command, T data)
        {
            var pipeConnected = false;
            var retries = 0;

            // Wait for other requests to unblock in case we have a conflict
            while (!pipeConnected)
            {
                // Blocks the calling thread, not just the task, until no other send holds the
                // event.
                PipeComBlocker.WaitOne();

                using var pipe = new NamedPipeClientStream(".", RensaRixServicePipeName, PipeDirection.Out);
                try { await pipe.ConnectAsync(ConnectTimeoutPeriod); }
                catch (Exception ex)
                {
                    retries++;
                    if (retries <= ConnectRetryAttempts)
                    {
                        // Releases the event before the next attempt, so a different waiting send
                        // can get in between retries.
                        PipeComBlocker.Set();
                        continue;
                    }

                    Logger.Log(GetType(), $"[Async] Connect pipe failed several times on command \"{command}\": {ex.Message}", false, Utilities.Debug, null, "SendCommandAndDataAsync", !Utilities.Debug);
                    PipeComBlocker.Set();
                    throw;
                }

                // Once connected, the loop ends after this iteration. Write failures are not
                // retried; they propagate after the finally releases the event.
                pipeConnected = true;

                // Created only after a successful connect. The writer and the pipe are both
                // disposed when this iteration's scope ends.
                using var stream = new StreamWriter(pipe);
                try
                {
                    // The payload is serialized to JSON first, and that string is placed inside a
                    // VpnCommand that is serialized again, so the receiver has to decode twice.
                    await stream.WriteAsync(JsonConvert.SerializeObject(new VpnCommand(command, JsonConvert.SerializeObject(data))));
                    await stream.FlushAsync();
                }
                finally
                {
                    PipeComBlocker.Set();
                }
            }
        }

        /// <summary>
        /// The payload is a tuple of config file path and wait flag. On any failure the service is
        /// restarted and the error logged, so the caller never sees an exception and the command is
        /// not resent.
        /// </summary>
        public async Task SendConnectCommandAsync(string configFile, bool waitForStop)
        {
            try
            {
                ServiceControl.EnsureServiceIsRunning(RensaRixServiceName);
                var data = new Tuple<string, bool>(configFile, waitForStop);
                await SendCommandAndDataAsync(Command.Connect, data);
            }
            catch (Exception ex)
            {
                ServiceControl.RestartService(RensaRixServiceName);
                Logger.Log(GetType(), ex);
            }
        }

        public async Task SendDisconnectCommandAsync(string configFile, bool waitForStop)
        {
            try
            {
                ServiceControl.EnsureServiceIsRunning(RensaRixServiceName);
                var data = new Tuple<string, bool>(configFile, waitForStop);
                await SendCommandAndDataAsync(Command.Disconnect, data);
            }
            catch (Exception ex)
            {
                ServiceControl.RestartService(RensaRixServiceName);
                Logger.Log(GetType(), ex);
            }
        }

        async public Task SendConnectAutomaticallySettingCommandAsync(ConnectAutomatically connectAutomaticallySetting)
        {
            try
            {
                ServiceControl.EnsureServiceIsRunning(RensaRixServiceName);
                // The setting becomes a JSON string here and is serialized once more inside the
                // sender, unlike the tuple payloads.
                var data = JsonConvert.SerializeObject(connectAutomaticallySetting);
                await SendCommandAndDataAsync(Command.SetConnectAutomatically, data);
            }
            catch (Exception ex)
            {
                ServiceControl.RestartService(RensaRixServiceName);
                Logger.Log(GetType(), ex);
            }
        }

        /// <summary>
        /// Blocking counterpart of SendCommandAndDataAsync, with the same retry count, locking and
        /// payload format. Keep the two in step when changing either.
        /// </summary>
        private void SendCommandAndData<T>(Command command, T data)
        {
            var pipeConnected = false;
            var retries = 0;

            // Wait for other requests to unblock in case we have a conflict
            while (!pipeConnected)
            {
                PipeComBlocker.WaitOne();

                using var pipe = new NamedPipeClientStream(".", RensaRixServicePipeName, PipeDirection.Out);
                try { pipe.Connect(ConnectTimeoutPeriod); }
                catch (Exception ex)
                {
                    retries++;
                    if (retries <= ConnectRetryAttempts)
                    {
                        PipeComBlocker.Set();
                        continue;
                    }

                    Logger.Log(GetType(), $"[Synchronous] Connect pipe failed several times on command \"{command}\": {ex.Message}", false, Utilities.Debug, null, "SendCommandAndData", !Utilities.Debug);
                    PipeComBlocker.Set();
                    throw;
                }

                pipeConnected = true;

                using var stream = new StreamWriter(pipe);
                try
                {
                    stream.Write(JsonConvert.SerializeObject(new VpnCommand(command, JsonConvert.SerializeObject(data))));
                    stream.Flush();
                }
                finally
                {
                    PipeComBlocker.Set();
                }
            }
        }

        /// <summary>
        /// Same flow as SendConnectCommandAsync, but the caller is blocked until the write
        /// completes or the failure is handled.
        /// </summary>
        public void SendConnectCommand(string configFile, bool waitForStop)
        {
            try
            {
                ServiceControl.EnsureServiceIsRunning(RensaRixServiceName);
                var data = new Tuple<string, bool>(configFile, waitForStop);
                SendCommandAndData(Command.Connect, data);
            }
            catch (Exception ex)
            {
                ServiceControl.RestartService(RensaRixServiceName);
                Logger.Log(GetType(), ex);
            }
        }

        public void SendDisconnectCommand(string configFile, bool waitForStop)
        {
            try
            {
                ServiceControl.EnsureServiceIsRunning(RensaRixServiceName);
                var data = new Tuple<string, bool>(configFile, waitForStop);
                SendCommandAndData(Command.Disconnect, data);
            }
            catch (Exception ex)
            {
                ServiceControl.RestartService(RensaRixServiceName);
                Logger.Log(GetType(), ex);
            }
        }

        public void SendConnectAutomaticallySettingCommand(ConnectAutomatically connectAutomaticallySetting)
        {
            try
            {
                ServiceControl.EnsureServiceIsRunning(RensaRixServiceName);
                var data = JsonConvert.SerializeObject(connectAutomaticallySetting);
                SendCommandAndData(Command.SetConnectAutomatically, data);
            }
            catch (Exception ex)
            {
                ServiceControl.RestartService(RensaRixServiceName);
                Logger.Log(GetType(), ex);
            }
        }

        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe initialization, so concurrent first reads of
        /// Instance all get the same object.
        /// </summary>
        private static readonly Lazy<CommunicationService> Lazy = new(() => new CommunicationService());
    }
}
