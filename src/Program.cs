using System;
using System.Numerics;

namespace SonicHeroesMod
{
    /// <summary>
    /// The mod's start, created by the mod loader. It holds the state of the timed effects that
    /// Example starts, and the game calls OnFrame once a frame to run and end them.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Each flag clears once CountBanish has advanced its timer to 900.
        /// </summary>
        public static bool SpeedWasBanished;
        public static bool FlyWasBanished;
        public static bool PowerWasBanished;
        public static int SpeedWasBanishedTimer;
        public static int FlyWasBanishedTimer;
        public static int PowerWasBanishedTimer;

        public static int StopTimer;
        /// <summary>
        /// Slot 0 goes to Speed, slot 1 to Power and slot 2 to Fly.
        /// </summary>
        public static Vector3 StopPositionSpeed;
        public static Vector3 StopPositionFly;
        public static Vector3 StopPositionPower;

        public static int GravTimer;
        public static float ModGravitySpeed;
        public static float ModGravityFly;
        public static float ModGravityPower;
        public static float CurGravitySpeed;
        public static float CurGravityFly;
        public static float CurGravityPower;

        public static bool IsDoingSize;
        public static int IsDoingSizeTimer;
        public static Vector3 ThisSize;

        private CrowdControl.Example _example;

        public void Start()
        {
            _example = new CrowdControl.Example();
        }

        /// <summary>
        /// Runs once a game frame, 60 a second: banishes, size changes and gravity changes last
        /// 900 frames and a stop 60, then the actions queued in Example.Commands run.
        /// </summary>
        public void OnFrame()
        {
            SpeedWasBanished = CountBanish(SpeedWasBanished, ref SpeedWasBanishedTimer);
            FlyWasBanished = CountBanish(FlyWasBanished, ref FlyWasBanishedTimer);
            PowerWasBanished = CountBanish(PowerWasBanished, ref PowerWasBanishedTimer);

            // Rewritten every frame for 60 frames, which undoes any movement made before OnFrame.
            if (StopTimer > 0)
            {
                Player(0).Position = StopPositionSpeed;
                Player(1).Position = StopPositionPower;
                Player(2).Position = StopPositionFly;
                StopTimer--;
            }

            if (GravTimer > 0)
            {
                SetPulls(ModGravitySpeed, ModGravityPower, ModGravityFly);
                GravTimer--;
                // Decremented first, so on the 900th frame the saved pulls overwrite the modified
                // ones.
                if (GravTimer == 0)
                {
                    SetPulls(CurGravitySpeed, CurGravityPower, CurGravityFly);
                }
            }

            if (IsDoingSize)
            {
                // Counting first means the 900th frame writes Vector3.One and clears the flag.
                IsDoingSizeTimer++;
                IsDoingSize = IsDoingSizeTimer < 900;
                for (int slot = 0; slot < 3; slot++)
                {
                    Player(slot).Size = IsDoingSize ? ThisSize : Vector3.One;
                }
            }

            // Runs after the timed effects, so an effect that a command starts is first applied on
            // the next frame.
            while (CrowdControl.Example.Commands.TryDequeue(out Action command))
            {
                command();
            }
        }

        /// <summary>
        /// Short-circuit: the timer advances only while the flag is set.
        /// </summary>
        private static bool CountBanish(bool wasBanished, ref int timer)
        {
            return wasBanished && ++timer < 900;
        }

        private static void SetPulls(float speed, float power, float fly)
        {
            Player(0).Physics.GravitationalPull = speed;
            Player(1).Physics.GravitationalPull = power;
            Player(2).Physics.GravitationalPull = fly;
        }

        /// <summary>
        /// Returned by ref so that member assignments write into the PlayerTop entry, not into a
        /// copy.
        /// </summary>
        private static ref Heroes.SDK.Definitions.Structures.Player.PlayerTop Player(int slot)
        {
            return ref Heroes.SDK.API.Player.PlayerTop[slot].AsReference();
        }
    }
}
