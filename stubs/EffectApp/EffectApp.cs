// Stand-in for the effect app that sends the mod its requests, which these machines lack. It
// listens on 127.0.0.1 (port 58430 or the one given as its argument), waits for the mod to
// connect, sends each effect code read from standard input as a request ended by a NUL byte, and
// prints each response as it arrives.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace EffectApp
{
    public static class EffectAppStandIn
    {
        private static int _answered;

        public static async Task Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 58430;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"Waiting for the mod on 127.0.0.1:{port}...");
            using var mod = await listener.AcceptTcpClientAsync();
            listener.Stop();
            Console.WriteLine("Mod connected; type one effect code a line.");
            var stream = mod.GetStream();
            _ = Task.Run(() => PrintResponses(stream));

            int sent = 0;
            string code;
            while ((code = Console.ReadLine()) != null)
            {
                code = code.Trim();
                if (code.Length == 0)
                {
                    continue;
                }
                sent++;
                await stream.WriteAsync(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { id = sent, code }) + "\0"));
            }

            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (Volatile.Read(ref _answered) < sent && DateTime.UtcNow < deadline)
            {
                await Task.Delay(50);
            }
        }

        private static async Task PrintResponses(NetworkStream stream)
        {
            var buffer = new byte[4096];
            var message = new List<byte>();
            int count;
            while ((count = await stream.ReadAsync(buffer)) > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    if (buffer[i] != 0)
                    {
                        message.Add(buffer[i]);
                        continue;
                    }
                    using var response = JsonDocument.Parse(message.ToArray());
                    message.Clear();
                    var root = response.RootElement;
                    string status = root.GetProperty("status").GetInt32() switch
                    {
                        0 => "Success",
                        2 => "Unavailable",
                        3 => "Retry",
                        var other => other.ToString()
                    };
                    Console.WriteLine($"Response {root.GetProperty("id")}: {status} {root.GetProperty("message")}");
                    Interlocked.Increment(ref _answered);
                }
            }
            Console.WriteLine("The mod closed the connection.");
        }
    }
}
