using System.Numerics;

namespace SonicHeroesMod
{
    /// <summary>
    /// The mod's start, created by the mod loader. It holds the state of the timed effects that
    /// Example starts.
    /// </summary>
    public class Program
    {
        public static bool SpeedWasBanished;
        public static bool FlyWasBanished;
        public static bool PowerWasBanished;
        public static int SpeedWasBanishedTimer;
        public static int FlyWasBanishedTimer;
        public static int PowerWasBanishedTimer;

        public static int StopTimer;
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
    }
}
