using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace CrowdControl
{
    /// <summary>
    /// Connects to the effect app on this machine and keeps connecting while it is not there.
    /// Messages both ways are UTF-8 JSON, each ended by one NUL byte.
    /// </summary>
    public class SimpleTCPClient : IDisposable
    {
        /// <summary>
        /// Read on every connection attempt, so a change takes effect at the next attempt.
        /// </summary>
        public static string Host = "127.0.0.1";
        public static int Port = 58430;

        /// <summary>
        /// Request and Response use public fields, which System.Text.Json skips unless
        /// IncludeFields is set.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true };

        private readonly CancellationTokenSource _quit = new CancellationTokenSource();
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private volatile TcpClient _connection;

        public event Action<Request> OnRequestReceived;

        public SimpleTCPClient()
        {
            // Not awaited: the constructor returns at once and connecting goes on in the
            // background.
            Task.Run(ConnectLoop);
        }

        private async Task ConnectLoop()
        {
            while (!_quit.IsCancellationRequested)
            {
                try
                {
                    using (var connection = new TcpClient())
                    {
                        await connection.ConnectAsync(Host, Port, _quit.Token);
                        _connection = connection;
                        Log.Message($"Connected to the effect app at {Host}:{Port}.");
                        await ReadLoop(connection.GetStream());
                        Log.Message("The effect app closed the connection.");
                    }
                }
                catch (Exception e)
                {
                    // Refused connections while the app is absent, and cancellation after Dispose,
                    // are not logged, so the once-a-second retry stays quiet.
                    if (!(e is SocketException) && !_quit.IsCancellationRequested)
                    {
                        Log.Error(e);
                    }
                }
                finally
                {
                    // From here until the next connection, Respond returns false.
                    _connection = null;
                }

                try
                {
                    await Task.Delay(1000, _quit.Token);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private async Task ReadLoop(NetworkStream stream)
        {
            // Bytes gather across reads because one read can end mid-message or hold several
            // messages. Bytes with no closing NUL are dropped when the stream closes.
            var buffer = new byte[4096];
            var message = new List<byte>();
            while (true)
            {
                int count = await stream.ReadAsync(buffer, _quit.Token);
                if (count == 0)
                {
                    return;
                }
                for (int i = 0; i < count; i++)
                {
                    if (buffer[i] != 0)
                    {
                        message.Add(buffer[i]);
                        continue;
                    }
                    // Two NULs in a row hand over an empty array, which the deserializer rejects
                    // and Receive logs.
                    Receive(message.ToArray());
                    message.Clear();
                }
            }
        }

        private void Receive(byte[] json)
        {
            Request request;
            try
            {
                request = JsonSerializer.Deserialize<Request>(json, JsonOptions);
            }
            catch (JsonException e)
            {
                Log.Error(e);
                return;
            }
            // Runs on the read loop, so no further message is read until the handlers return.
            OnRequestReceived?.Invoke(request);
        }

        public async Task<bool> Respond(Response response)
        {
            // Copied once so that a disconnect between the check and the write cannot null it
            // mid-call.
            var connection = _connection;
            if (connection == null)
            {
                return false;
            }
            // Serialized outside the lock; the lock only keeps whole messages from interleaving on
            // the stream.
            byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(response, JsonOptions) + "\0");
            await _sendLock.WaitAsync();
            try
            {
                await connection.GetStream().WriteAsync(bytes);
                return true;
            }
            finally
            {
                _sendLock.Release();
            }
        }

        public void Dispose()
        {
            _quit.Cancel();
            _connection?.Dispose();
        }

        public class Request
        {
            public uint id;
            public string code;
        }

        public class Response
        {
            public uint id;
            public EffectResult status;
            public string message;
        }

        /// <summary>
        /// Sent as numbers, and the tests read status with GetInt32, so these values must not
        /// change.
        /// </summary>
        public enum EffectResult
        {
            Success = 0,
            Unavailable = 2,
            Retry = 3
        }
    }
}
