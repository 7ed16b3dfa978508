using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using CrowdControl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SonicHeroesMod.Tests
{
    /// <summary>
    /// Plays the effect app for the tests: it listens on a free loopback port, points the mod's
    /// client at it and starts the mod once, as the mod loader does. Each test class built on it
    /// starts from a freshly booted level with Program's fields cleared.
    /// </summary>
    public abstract class ModSession
    {
        /// <summary>
        /// The listener, the mod's Start and the accept happen once, on the first Send.
        /// </summary>
        private static readonly Lazy<NetworkStream> Connection = new Lazy<NetworkStream>(Connect);
        private static uint _lastId;

        protected static readonly Program Mod = new Program();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test reboots the level and resets
        /// each public static field of Program to its default.
        /// </summary>
        protected ModSession()
        {
            Heroes.SDK.API.State.Boot();
            foreach (var field in typeof(Program).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
        }

        private static NetworkStream Connect()
        {
            // Port 0 lets the system pick a free port, which must reach SimpleTCPClient.Port
            // before Mod.Start.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            SimpleTCPClient.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Mod.Start();
            var stream = listener.AcceptTcpClient().GetStream();
            // Only the first connection is accepted; a later reconnect finds nothing listening.
            listener.Stop();
            // A missing reply fails Send after five seconds instead of hanging the run.
            stream.ReadTimeout = 5000;
            return stream;
        }

        protected static SimpleTCPClient.EffectResult Send(string code)
        {
            var stream = Connection.Value;
            // The reply is matched by this id. The code goes into the JSON unescaped, so it must
            // contain no quote or backslash. Request has no type field, and the deserializer
            // ignores it.
            uint id = ++_lastId;
            stream.Write(Encoding.UTF8.GetBytes($"{{\"id\":{id},\"code\":\"{code}\",\"type\":1}}\0"));

            var message = new List<byte>();
            int next;
            // Stops at the NUL or at end of stream (-1); the assert tells a closed stream from a
            // complete reply.
            while ((next = stream.ReadByte()) > 0)
            {
                message.Add((byte)next);
            }
            Assert.Equal(0, next);
            using var response = JsonDocument.Parse(message.ToArray());
            Assert.Equal(id, response.RootElement.GetProperty("id").GetUInt32());
            Assert.Equal("", response.RootElement.GetProperty("message").GetString());
            return (SimpleTCPClient.EffectResult)response.RootElement.GetProperty("status").GetInt32();
        }

        protected static ref Heroes.SDK.Definitions.Structures.Player.PlayerTop Player(int slot)
        {
            return ref Heroes.SDK.API.Player.PlayerTop[slot].AsReference();
        }

        protected static ref Heroes.SDK.Definitions.Structures.Player.TeamTop Team()
        {
            return ref Heroes.SDK.API.Player.TeamTop[0].AsReference();
        }
    }
}
