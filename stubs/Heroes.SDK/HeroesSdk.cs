// Stand-in for the game and its SDK (Heroes.SDK), which no registry serves and which these
// machines lack. It holds only the members that the mod and its tests call: the live player and
// team state in plain memory, the game state, and one page mapped at the game's address for the
// values that the mod reads and writes there directly.
using System.Numerics;

namespace Heroes.SDK.Definitions.Enums
{
    public enum GameState
    {
        Menu,
        Level,
        Paused
    }
}

namespace Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents
{
    public enum Action
    {
        Idle = 0,
        SpinJumpSplash,
        BallGrinding,
        GlidingGrind,
        HurtbackIvanJump,
        Hurtback,
        TragetJump,
        Hurt,
        Dead
    }

    public struct Physics
    {
        public float GravitationalPull;
    }
}

namespace Heroes.SDK.Definitions.Structures.Player.TeamTopComponents
{
    public enum Formation
    {
        Speed,
        Power,
        Flight
    }
}

namespace Heroes.SDK.Definitions.Structures.Player
{
    public struct PlayerTop
    {
        public PlayerTopComponents.Action Action;
        public Vector3 Velocity;
        public Vector3 Position;
        public Vector3 Size;
        public PlayerTopComponents.Physics Physics;
    }

    public struct TeamTop
    {
        public TeamTopComponents.Formation Formation;
        public byte SpeedLevel;
        public byte FlyLevel;
        public byte PowerLevel;
    }
}

namespace Heroes.SDK.API
{
    public class GameStruct<T> where T : struct
    {
        private T _value;

        public ref T AsReference()
        {
            return ref _value;
        }
    }

    public static class Player
    {
        public static GameStruct<Heroes.SDK.Definitions.Structures.Player.PlayerTop>[] PlayerTop { get; } =
        {
            new GameStruct<Heroes.SDK.Definitions.Structures.Player.PlayerTop>(),
            new GameStruct<Heroes.SDK.Definitions.Structures.Player.PlayerTop>(),
            new GameStruct<Heroes.SDK.Definitions.Structures.Player.PlayerTop>()
        };

        public static GameStruct<Heroes.SDK.Definitions.Structures.Player.TeamTop>[] TeamTop { get; } =
        {
            new GameStruct<Heroes.SDK.Definitions.Structures.Player.TeamTop>()
        };
    }

    public static class State
    {
        private const nuint GamePage = 0x9DD000;
        private const nuint RingsAddress = 0x9DD70C;
        private const nuint TeamBlastAddress = 0x9DD72C;

        public static Heroes.SDK.Definitions.Enums.GameState GameState { get; set; } = Heroes.SDK.Definitions.Enums.GameState.Menu;

        public static bool InLevel { get; set; }

        public static bool IsPaused()
        {
            return GameState == Heroes.SDK.Definitions.Enums.GameState.Paused;
        }

        public static bool IsInLevel()
        {
            return InLevel;
        }

        /// <summary>
        /// Puts the game in a fresh playable level and maps the game's page at 0x9DD000, where the
        /// rings and the team blast meter live; a page mapped before only has those reset to 0.
        /// </summary>
        public static void Boot()
        {
            const int protReadWrite = 0x1 | 0x2;
            const int mapPrivateAnonymousFixedNoReplace = 0x02 | 0x20 | 0x100000;
            Reloaded.Memory.Native.Unix.Posix.mmap(GamePage, 0x1000, protReadWrite, mapPrivateAnonymousFixedNoReplace, -1, 0);
            Reloaded.Memory.Memory.Instance.Write(RingsAddress, 0);
            Reloaded.Memory.Memory.Instance.Write(TeamBlastAddress, 0F);

            GameState = Heroes.SDK.Definitions.Enums.GameState.Level;
            InLevel = true;
            ref var team = ref Player.TeamTop[0].AsReference();
            team = new Heroes.SDK.Definitions.Structures.Player.TeamTop { Formation = Heroes.SDK.Definitions.Structures.Player.TeamTopComponents.Formation.Speed };
            for (int slot = 0; slot < Player.PlayerTop.Length; slot++)
            {
                ref var player = ref Player.PlayerTop[slot].AsReference();
                player = new Heroes.SDK.Definitions.Structures.Player.PlayerTop
                {
                    Action = Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Idle,
                    Position = new Vector3(slot * 10F, 0F, 0F),
                    Size = Vector3.One
                };
                player.Physics.GravitationalPull = 0.3F;
            }
        }
    }
}
