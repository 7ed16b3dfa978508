// Stand-in for the game and the mod loader, which these machines lack. It boots a playable level,
// creates and starts the mod as the loader does, then runs 60 frames a second until Ctrl+C: each
// frame moves each player by its velocity and then runs the mod's frame, and once a second the game
// state is printed when it has changed.
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Game
{
    public static class GameStandIn
    {
        public static void Main()
        {
            bool running = true;
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                running = false;
            };

            Heroes.SDK.API.State.Boot();
            var mod = new SonicHeroesMod.Program();
            mod.Start();
            Console.WriteLine("Game stand-in running in a level; Ctrl+C ends it.");

            var clock = Stopwatch.StartNew();
            long frame = 0;
            string lastLine = null;
            while (running)
            {
                foreach (var entry in Heroes.SDK.API.Player.PlayerTop)
                {
                    ref var player = ref entry.AsReference();
                    player.Position += player.Velocity;
                }
                mod.OnFrame();
                frame++;
                if (frame % 60 == 0)
                {
                    string line = DescribeState();
                    if (line != lastLine)
                    {
                        Console.WriteLine(line);
                        lastLine = line;
                    }
                }
                var wait = TimeSpan.FromSeconds(frame / 60.0) - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }
            }
        }

        private static string DescribeState()
        {
            ref var team = ref Heroes.SDK.API.Player.TeamTop[0].AsReference();
            var line = new StringBuilder();
            line.Append($"rings {CrowdControl.Example.CurrentRings()}, team blast {CrowdControl.Example.CurrentTeamBlast()}, formation {team.Formation}, ");
            line.Append($"levels speed {team.SpeedLevel} fly {team.FlyLevel} power {team.PowerLevel}");
            for (int slot = 0; slot < Heroes.SDK.API.Player.PlayerTop.Length; slot++)
            {
                ref var player = ref Heroes.SDK.API.Player.PlayerTop[slot].AsReference();
                line.Append($" | slot {slot}: {player.Action}, position {player.Position}, velocity {player.Velocity}, pull {player.Physics.GravitationalPull}, size {player.Size}");
            }
            return line.ToString();
        }
    }
}
