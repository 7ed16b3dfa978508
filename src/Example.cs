/*
 * Turns effect requests arriving through a SimpleTCPClient into changes to Sonic Heroes game
 * state, and answers each request with Success, Retry or Unavailable. The constructor subscribes
 * RequestReceived to the client. That handler dispatches on the request code, checks
 * IsInHeroesGame and, for movement effects, IsBusyAction, and then either writes player and team
 * structures through ref locals, writes fixed memory addresses through the Reloaded memory
 * helpers, or sets static flags, timers and values on Program for effects that last. Every branch
 * ends with a call to Respond, whose task is passed to Forget rather than awaited. Dispose
 * releases the client.
 */
using Heroes.SDK.API;
using Heroes.SDK.Definitions.Structures.Player;
using System;
using System.Collections.Concurrent;
using System.Numerics;
using Reloaded.Memory.Pointers;
using System.Threading.Tasks;
using SonicHeroesMod;

namespace CrowdControl
{
    /// <summary>
    /// Owns one TCP client for its whole lifetime and handles every request that client raises;
    /// FastSpeed and GravMod are static, so they are shared by all instances.
    /// </summary>
    public class Example : IDisposable
    {
        /// <summary>
        /// Horizontal speed written into Velocity.X by Shove as +15 and by Reverse as -15 with the
        /// default value; it is public and mutable, so changing it changes both effects.
        /// </summary>
        public static float FastSpeed = 15F;
        /// <summary>
        /// Factor for the gravity effects: LowGrav divides the current pull by it and HighGrav
        /// multiplies by it, so with 1.5 a pull of 0.3 becomes 0.45 under HighGrav; a value of 1
        /// leaves both unchanged, and 0 would make LowGrav store float infinity, because float
        /// division by zero does not throw.
        /// </summary>
        public static float GravMod = 1.5F;
        #region Globals


        public static ConcurrentQueue<Action> Commands { get; } = new ConcurrentQueue<Action>();

        #endregion

        /// <summary>
        /// Created with the instance and released only through Dispose(true); all replies go out
        /// through it in Respond.
        /// </summary>
        private readonly SimpleTCPClient _client = new SimpleTCPClient();

        /// <summary>
        /// Requests only reach this class through this subscription, so an instance that is never
        /// constructed never handles any effect.
        /// </summary>
        public Example()
        {
            _client.OnRequestReceived += RequestReceived;
        }
        
        /// <summary>
        /// The finalizer passes false, so the client is never disposed from the finalizer path;
        /// only an explicit Dispose call releases it.
        /// </summary>
        ~Example()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already released the client, so the finalizer is suppressed and no
            // second cleanup pass runs.
            GC.SuppressFinalize(this);
        }

        #region Request Handling Stuff

        /// <summary>
        /// Handles one request. Each case checks its own preconditions and then applies the effect
        /// and answers Success, or leaves the game untouched and answers Retry. Unknown codes get
        /// Unavailable, and any exception thrown inside the switch is turned into Retry by the
        /// catch below. No case awaits its response.
        /// </summary>
        private void RequestReceived(SimpleTCPClient.Request request)
        {

            Console.WriteLine($"Got an effect request [{request.id}:{request.code}].");
            Log.Message($"Got an effect request [{request.id}:{request.code}].");
            // Reads and writes of game memory can throw, for example through TeamTop or PlayerTop
            // access outside a level; the catch makes such a failure a Retry and keeps it from
            // escaping into the client's event invocation.
            try
            {
                switch (request.code)
                {

                    // Refused when the gauge already holds 100 or more, so the request is retried
                    // rather than counted. Example: a gauge at 40 is set to 100 with Success, and
                    // a gauge at 100 gives Retry.
                    case "FullTeamBlast":
                        if (IsInHeroesGame() && CurrentTeamBlast() < 100F)
                        {
                            CurrentTeamBlastWrite(100F);
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else {
                            Console.WriteLine("Effect: TeamBlastFull - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;
                    // Read-modify-write with no upper bound. Example: 25 rings become 35. Outside
                    // a level the request gives Retry and nothing is read.
                    case "Add10Rings":
                        if (IsInHeroesGame())
                        {
                            CurrentRingsWrite(CurrentRings() + 10);
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else {
                            Console.WriteLine("Effect: AddRings10 - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;

                    // Refused when the count is already 0, so clearing an empty counter is
                    // answered with Retry instead of a Success that would have no effect.
                    case "RemoveRings":
                        if (IsInHeroesGame() && CurrentRings() > 0)
                        {
                            CurrentRingsWrite(0);
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: RemoveRings - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;

                    // Refused while Program.FlyWasBanished is set, so the team cannot be switched
                    // into the formation whose character is banished; the same rule applies to
                    // Speed and Power below with their own flags.
                    case "ChangeToFly":
                        if (IsInHeroesGame() && Program.FlyWasBanished == false)
                        {
                            // A ref local, so the assignment below goes straight into the
                            // referenced team structure rather than into a copy.
                            ref var team = ref Heroes.SDK.API.Player.TeamTop[0].AsReference();
                            team.Formation = Heroes.SDK.Definitions.Structures.Player.TeamTopComponents.Formation.Flight;
                            Console.WriteLine("Switched Formation to Fly");
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: Switched Formation to Fly - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;

                    case "ChangeToSpeed":
                        if (IsInHeroesGame() && Program.SpeedWasBanished == false)
                        {
                            ref var team = ref Heroes.SDK.API.Player.TeamTop[0].AsReference();
                            team.Formation = Heroes.SDK.Definitions.Structures.Player.TeamTopComponents.Formation.Speed;
                            Console.WriteLine("Switched Formation to Speed");
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: Switched Formation to Speed - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;

                    case "ChangeToPower":
                        if (IsInHeroesGame() && Program.PowerWasBanished == false)
                        {
                            ref var team = ref Heroes.SDK.API.Player.TeamTop[0].AsReference();
                            team.Formation = Heroes.SDK.Definitions.Structures.Player.TeamTopComponents.Formation.Power;
                            Console.WriteLine("Switched Formation to Power");
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: Switched Formation to Power - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;
                    // All three characters must be alive before any is killed. If PlayerTop[1] is
                    // already Dead, for example, the nested checks fail, control falls through to
                    // the Retry lines, and nothing is written.
                    case "KillPlayer":
                              if (IsInHeroesGame())
                            {
                                if (Heroes.SDK.API.Player.PlayerTop[0].AsReference().Action != Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Dead)
                                {
                                    if (Heroes.SDK.API.Player.PlayerTop[1].AsReference().Action != Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Dead)
                                    {
                                        if (Heroes.SDK.API.Player.PlayerTop[2].AsReference().Action != Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Dead)
                                        {
                                            // The three Action fields are set to Dead one after
                                            // another, all inside the innermost check.
                                            ref var bbb = ref Heroes.SDK.API.Player.PlayerTop[0].AsReference();
                                            bbb.Action = Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Dead;
                                            ref var bbb3 = ref Heroes.SDK.API.Player.PlayerTop[1].AsReference();
                                            bbb3.Action = Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Dead;
                                            ref var bbb4 = ref Heroes.SDK.API.Player.PlayerTop[2].AsReference();
                                            bbb4.Action = Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Dead;
                                            Console.WriteLine("Kill Player Proc");
                                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                                            // This break leaves the whole switch, so the Retry
                                            // lines after the nested blocks run only when some
                                            // check failed.
                                            break;
                                        }
                                    }
                                }
                            }

                        Console.WriteLine("Effect: Kill Player- RETRY");
                        Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        break;


                    // Starts only when no character of any formation is banished, so at most one
                    // banish is active at a time. The effect marks PlayerTop[0] as Dead and hands
                    // the rest to Program through the flag and a timer reset to 0.
                    case "BanishSpeed":
                        if (IsInHeroesGame() && Program.SpeedWasBanished == false && Program.FlyWasBanished == false && Program.PowerWasBanished == false)
                        {
                            ref var bbb = ref Heroes.SDK.API.Player.PlayerTop[0].AsReference();
                            bbb.Action = Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Dead;
                            Console.WriteLine("Speed character has been Banished");
                            // The flag also blocks ChangeToSpeed and every other Banish request
                            // until something outside this handler clears it.
                            Program.SpeedWasBanished = true;
                            Program.SpeedWasBanishedTimer = 0;
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: Speed character has been Banished - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }

                        break;
                    // Same rule as BanishSpeed, but it kills PlayerTop[1] and sets the Fly flag
                    // and timer.
                    case "BanishFly":
                        if (IsInHeroesGame() && Program.SpeedWasBanished == false && Program.FlyWasBanished == false && Program.PowerWasBanished == false)
                        {
                            ref var bbb = ref Heroes.SDK.API.Player.PlayerTop[1].AsReference();
                            bbb.Action = Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Dead;
                            Console.WriteLine("Fly character has been Banished");
                            Program.FlyWasBanished = true;
                            Program.FlyWasBanishedTimer = 0;
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: Fly character has been Banished - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }

                        break;
                    // Same rule as BanishSpeed, but it kills PlayerTop[2] and sets the Power flag
                    // and timer.
                    case "BanishPower":
                        if (IsInHeroesGame() && Program.SpeedWasBanished == false && Program.FlyWasBanished == false && Program.PowerWasBanished == false)
                        {

                            ref var bbb = ref Heroes.SDK.API.Player.PlayerTop[2].AsReference();
                            bbb.Action = Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Dead;
                            Console.WriteLine("Power character has been Banished");
                            Program.PowerWasBanished = true;
                            Program.PowerWasBanishedTimer = 0;
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: Power character has been Banished - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }

                        break;

                    // The team reference is taken before IsInHeroesGame is checked, so TeamTop is
                    // touched even outside a level; if that access throws, the catch answers
                    // Retry.
                    case "TakeSpeed":
                        ref var takeSpeedTeam = ref Heroes.SDK.API.Player.TeamTop[0].AsReference();
                        // The level is lowered only while it is above 0, so it never goes
                        // negative. Example: 1 becomes 0 with Success, and a further request at 0
                        // gives Retry.
                        if (IsInHeroesGame() && takeSpeedTeam.SpeedLevel > 0)
                        {
                            takeSpeedTeam.SpeedLevel--;
                            Console.WriteLine("Removed a Speed Level!");
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: TakeSpeed - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;

                    // Same floor-at-zero rule as TakeSpeed, applied to PowerLevel.
                    case "TakePower":
                        ref var takePowerTeam = ref Heroes.SDK.API.Player.TeamTop[0].AsReference();
                        if (IsInHeroesGame() && takePowerTeam.PowerLevel > 0)
                        {
                            takePowerTeam.PowerLevel--;
                            Console.WriteLine("Remvoed a Power Level!");
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: TakePower - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;
                    // Same floor-at-zero rule as TakeSpeed, applied to FlyLevel.
                    case "TakeFly":
                        ref var takeFlyTeam = ref Heroes.SDK.API.Player.TeamTop[0].AsReference();
                        if (IsInHeroesGame() && takeFlyTeam.FlyLevel > 0)
                        {
                            takeFlyTeam.FlyLevel--;
                            Console.WriteLine("Removed a FlyLevel Level!");
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: TakeFly - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;


                    // Only SpeedLevel is checked, but all three levels are set to 3. Example:
                    // Speed 3 with Fly 1 gives Retry and leaves Fly at 1, while Speed 2 with Fly 3
                    // sets all three to 3 with Success.
                    case "GrantMAX":
                        ref var grantMaxTeam = ref Heroes.SDK.API.Player.TeamTop[0].AsReference();
                        if (IsInHeroesGame() && grantMaxTeam.SpeedLevel < 3)
                        {
                            grantMaxTeam.SpeedLevel = 3;
                            grantMaxTeam.FlyLevel = 3;
                            grantMaxTeam.PowerLevel = 3;
                            Console.WriteLine("Granted ALL Max Levels!");
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: GrantSpeed - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;
                    // Levels are raised only below 3, so 3 is the highest value this handler
                    // writes. Example: 2 becomes 3 with Success, and a request at 3 gives Retry.
                    case "GrantSpeed":
                        ref var grantSpeedTeam = ref Heroes.SDK.API.Player.TeamTop[0].AsReference();
                        if (IsInHeroesGame() && grantSpeedTeam.SpeedLevel < 3)
                        {
                            grantSpeedTeam.SpeedLevel++;
                            Console.WriteLine("Granted a Speed Level!");
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: GrantSpeed - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;

                    // Same cap of 3 as GrantSpeed, applied to PowerLevel.
                    case "GrantPower":
                        ref var grantPowerTeam = ref Heroes.SDK.API.Player.TeamTop[0].AsReference();
                        if (IsInHeroesGame() && grantPowerTeam.PowerLevel < 3)
                        {
                            grantPowerTeam.PowerLevel++;
                            Console.WriteLine("Granted a GrantPower Level!");
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: GrantPower! - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;
                    // Same cap of 3 as GrantSpeed, applied to FlyLevel.
                    case "GrantFly":
                        ref var grantFlyTeam = ref Heroes.SDK.API.Player.TeamTop[0].AsReference();
                        if (IsInHeroesGame()  && grantFlyTeam.FlyLevel < 3)
                        {
                            grantFlyTeam.FlyLevel++;
                            Console.WriteLine("Granted a FlyLevel Level!");
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: GrantFly! - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;
                    // Program.IsDoingSize blocks a second size effect, big or small, while one is
                    // active; the handler only stores the target scale and resets the timer.
                    case "SizeBig":
                        if (IsInHeroesGame() && Program.IsDoingSize == false)
                        {
                            // Uniform scale of 3.5 on every axis; SizeSmall stores 0.3 instead.
                            Program.ThisSize = new System.Numerics.Vector3(3.5f, 3.5f, 3.5f);
                            Console.WriteLine("Set Player Size Big");
                            Program.IsDoingSize = true;
                            Program.IsDoingSizeTimer = 0;
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: SizeBig! - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;
                    case "SizeSmall":
                        if (IsInHeroesGame() && Program.IsDoingSize == false)
                        {
                            Program.ThisSize = new System.Numerics.Vector3(.3f, .3f, .3f);
                            Console.WriteLine("Set Player Size Small");
                            Program.IsDoingSize = true;
                            Program.IsDoingSizeTimer = 0;
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: SizeSmall! - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;

                    // Refused while the current formation's leader is in one of the busy actions.
                    // The effect sets an upward velocity of 8 on all three characters.
                    case "Slap":
                        if (IsInHeroesGame() && IsBusyAction() == false)
                        {

                            ref var bini1 = ref Heroes.SDK.API.Player.PlayerTop[0].AsReference();
                            bini1.Velocity.Y = 8F;
                            // Only PlayerTop[0] has its gravitational pull changed here: it is
                            // halved, so 0.3 becomes 0.15. The other two characters keep their
                            // pull.
                            bini1.Physics.GravitationalPull = bini1.Physics.GravitationalPull / 2;
                            ref var bini2 = ref Heroes.SDK.API.Player.PlayerTop[1].AsReference();
                            bini2.Velocity.Y = 8F;
                            ref var bini3 = ref Heroes.SDK.API.Player.PlayerTop[2].AsReference();
                            bini3.Velocity.Y = 8F;
                            Console.WriteLine("Slapped The Player");
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: Slapped! - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;
                    // Overwrites Velocity.X of all three characters with FastSpeed, 15 by default.
                    // Any earlier X velocity is replaced, not added to.
                    case "Shove":
                        if (IsInHeroesGame() && IsBusyAction() == false)

                        {

                            ref var bini = ref Heroes.SDK.API.Player.PlayerTop[0].AsReference();
                            bini.Velocity.X = FastSpeed;
                            ref var bini2 = ref Heroes.SDK.API.Player.PlayerTop[1].AsReference();
                            bini2.Velocity.X = FastSpeed;
                            ref var bini3 = ref Heroes.SDK.API.Player.PlayerTop[2].AsReference();
                            bini3.Velocity.X = FastSpeed;
                            Console.WriteLine("Shoved the Player!");
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: SHOVE! - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;

                    // Mirror of Shove: all three characters get Velocity.X of -FastSpeed, -15 by
                    // default.
                    case "Reverse":
                        if (IsInHeroesGame() && IsBusyAction() == false)
                        {

                            ref var bini = ref Heroes.SDK.API.Player.PlayerTop[0].AsReference();
                            bini.Velocity.X = FastSpeed * -1F;
                            ref var bini2 = ref Heroes.SDK.API.Player.PlayerTop[1].AsReference();
                            bini2.Velocity.X = FastSpeed * -1F;
                            ref var bini3 = ref Heroes.SDK.API.Player.PlayerTop[2].AsReference();
                            bini3.Velocity.X = FastSpeed * -1F;
                            Console.WriteLine("Reversed the Player!");
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: Reverse! - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;
                    // Accepted only when Program.StopTimer is 0, so a running stop cannot be
                    // restarted. The handler records the three current positions and starts the
                    // timer at 60; the rest is left to Program.
                    case "Stop":
                        if (IsInHeroesGame() && Program.StopTimer == 0 && IsBusyAction() == false)
                        {
                            ref var bini1 = ref Heroes.SDK.API.Player.PlayerTop[0].AsReference();
                            ref var bini2 = ref Heroes.SDK.API.Player.PlayerTop[1].AsReference();
                            ref var bini3 = ref Heroes.SDK.API.Player.PlayerTop[2].AsReference();

                            // The positions are copied before the timer is set, so
                            // Program.StopTimer never becomes nonzero while the stored positions
                            // are out of date.
                            Program.StopPositionSpeed = bini1.Position;
                            Program.StopPositionFly = bini3.Position;
                            Program.StopPositionPower = bini2.Position;

                            Program.StopTimer = 60;

                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: Stop! - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;
                    // LowGrav and HighGrav share Program.GravTimer, so neither can start while
                    // either one is running, and the values stored by one effect cannot be
                    // overwritten by the other before the timer ends.
                    case "LowGrav":
                        if (IsInHeroesGame() && Program.GravTimer == 0)
                        {
                            ref var bini1 = ref Heroes.SDK.API.Player.PlayerTop[0].AsReference();
                            ref var bini2 = ref Heroes.SDK.API.Player.PlayerTop[1].AsReference();
                            ref var bini3 = ref Heroes.SDK.API.Player.PlayerTop[2].AsReference();
                            // Diagnostic output of the three pulls as read before anything is
                            // stored.
                            Console.WriteLine("Gravity Speed =  {0}", bini1.Physics.GravitationalPull);
                            Console.WriteLine("Gravity Power =  {0}", bini2.Physics.GravitationalPull);
                            Console.WriteLine("Gravity Fly =  {0}", bini3.Physics.GravitationalPull);
                            // The current pulls are stored for Program to restore. With the
                            // default GravMod, a pull of 0.3 becomes 0.2. Both go into Program
                            // here; the players' own pull is written by Program each frame.
                            Program.CurGravitySpeed = bini1.Physics.GravitationalPull;
                            Program.CurGravityFly = bini3.Physics.GravitationalPull;
                            Program.CurGravityPower = bini2.Physics.GravitationalPull;
                            // With GravMod set to 1 the modified values equal the stored ones, so
                            // the effect still runs and still starts the timer but leaves the pull
                            // unchanged.
                            Program.ModGravitySpeed = bini1.Physics.GravitationalPull / GravMod;
                            Program.ModGravityFly = bini3.Physics.GravitationalPull / GravMod;
                            Program.ModGravityPower = bini2.Physics.GravitationalPull / GravMod;
                            // The request is answered only after all six values and the timer have
                            // been set.
                            Program.GravTimer = 900;
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: Gravity Low! - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;
                    // Same shape as LowGrav but multiplies by GravMod. Example: a pull of 0.3
                    // becomes 0.45 with the default 1.5.
                    case "HighGrav":
                        if (IsInHeroesGame() && Program.GravTimer == 0)
                        {
                            ref var bini1 = ref Heroes.SDK.API.Player.PlayerTop[0].AsReference();
                            ref var bini2 = ref Heroes.SDK.API.Player.PlayerTop[1].AsReference();
                            ref var bini3 = ref Heroes.SDK.API.Player.PlayerTop[2].AsReference();
                            // The unmodified pulls are stored next to the modified ones, as
                            // LowGrav does.
                            Program.CurGravitySpeed = bini1.Physics.GravitationalPull;
                            Program.CurGravityFly = bini3.Physics.GravitationalPull;
                            Program.CurGravityPower = bini2.Physics.GravitationalPull;
                            Program.ModGravitySpeed = bini1.Physics.GravitationalPull * GravMod;
                            Program.ModGravityFly = bini3.Physics.GravitationalPull  * GravMod;
                            Program.ModGravityPower = bini2.Physics.GravitationalPull* GravMod;
                            // Sharing GravTimer with LowGrav, so a HighGrav request made while
                            // LowGrav is running gives Retry.
                            Program.GravTimer = 900;
                            Respond(request, SimpleTCPClient.EffectResult.Success).Forget();
                        }
                        else
                        {
                            Console.WriteLine("Effect: Gravity High! - RETRY");
                            Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
                        }
                        break;
                    



                    // An unknown code gets Unavailable rather than Retry, so it is not reported as
                    // a state that might pass later.
                    default:
                        Log.Message("Effect " + request.code + " not found.");
                        Respond(request, SimpleTCPClient.EffectResult.Unavailable).Forget();
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception from the cases above is logged and answered with Retry; effects
                // that were partly applied before the throw are not undone.
                Log.Error(e);
                Respond(request, SimpleTCPClient.EffectResult.Retry).Forget();
            }
        }

        /// <summary>
        /// Check if we are in the game, not paused, and in the level for Heroes
        /// </summary>
        /// <returns></returns>
        /// 
        public static bool IsInHeroesGame()
        {
            // All three conditions must hold: the game state must be Level, the game must not be
            // paused, and IsInLevel must report true. The && operators stop at the first condition
            // that fails.
            if (Heroes.SDK.API.State.GameState == Heroes.SDK.Definitions.Enums.GameState.Level && !Heroes.SDK.API.State.IsPaused() && Heroes.SDK.API.State.IsInLevel())
            {
                return true;
            }

            return false;
            
        }

        /// <summary>
        /// Looks only at the character that matches the team's current formation: Speed uses
        /// PlayerTop[0], Flight uses PlayerTop[1] and Power uses PlayerTop[2]. It returns true when
        /// that character's action is one of the eight listed; the other two characters are never
        /// checked.
        /// </summary>
        public static bool IsBusyAction()
        {
            // A formation value with no matching case skips the switch and ends in the false at
            // the bottom.
            switch (Heroes.SDK.API.Player.TeamTop[0].AsReference().Formation)
            {
                case Heroes.SDK.Definitions.Structures.Player.TeamTopComponents.Formation.Speed:
                    ref var isBusyTK1a = ref Heroes.SDK.API.Player.PlayerTop[0].AsReference();
                    if (isBusyTK1a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.SpinJumpSplash)
                    {
                        return true;

                    }
                    else if (isBusyTK1a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.BallGrinding)
                    {
                        return true;

                    }
                    else if (isBusyTK1a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.GlidingGrind)
                    {
                        return true;

                    }
                    else if (isBusyTK1a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.HurtbackIvanJump)
                    {
                        return true;

                    }
                    else if (isBusyTK1a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Hurtback)
                    {
                        return true;

                    }
                    else if (isBusyTK1a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.TragetJump)
                    {
                        return true;

                    }
                    else if (isBusyTK1a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Hurt)
                    {
                        return true;
                    }
                    else if (isBusyTK1a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Dead)
                    {
                        return true;
                    }
                    // Reached when the Speed character's action is none of the eight listed, so
                    // the method returns false.
                    break;
                case Heroes.SDK.Definitions.Structures.Player.TeamTopComponents.Formation.Flight:
                    ref var isBusyTK2a = ref Heroes.SDK.API.Player.PlayerTop[1].AsReference();
                    if (isBusyTK2a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.SpinJumpSplash)
                    {
                        return true;

                    }
                    else if (isBusyTK2a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.BallGrinding)
                    {
                        return true;

                    }
                    else if (isBusyTK2a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.GlidingGrind)
                    {
                        return true;

                    }
                    else if (isBusyTK2a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.HurtbackIvanJump)
                    {
                        return true;

                    }
                    else if (isBusyTK2a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Hurtback)
                    {
                        return true;

                    }
                    else if (isBusyTK2a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.TragetJump)
                    {
                        return true;

                    }
                    else if (isBusyTK2a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Hurt)
                    {
                        return true;
                    }
                    else if (isBusyTK2a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Dead)
                    {
                        return true;
                    }
                    break;
                case Heroes.SDK.Definitions.Structures.Player.TeamTopComponents.Formation.Power:
                    ref var isBusyTK3a = ref Heroes.SDK.API.Player.PlayerTop[2].AsReference();
                    if (isBusyTK3a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.SpinJumpSplash)
                    {
                        return true;

                    } else if (isBusyTK3a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.BallGrinding)
                    {
                        return true;

                    } else if (isBusyTK3a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.GlidingGrind)
                    {
                        return true;

                    } else if (isBusyTK3a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.HurtbackIvanJump)
                    {
                        return true;

                    } else if (isBusyTK3a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Hurtback)
                    {
                        return true;

                    }else if (isBusyTK3a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.TragetJump)
                    {
                        return true;

                    }
                    else if (isBusyTK3a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Hurt)
                    {
                        return true;
                    }
                    else if (isBusyTK3a.Action == Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents.Action.Dead)
                    {
                        return true;
                    }
                    break;
            }

            // Reached when no listed action matched or the formation had no case.
            return false;
        }

        /// <summary>
        /// Responds to a request
        /// </summary>
        /// <param name="request">The request</param>
        /// <param name="result">The result</param>
        /// <param name="message">The message</param>
        /// <returns>If the was successfully sent</returns>
        private async Task<bool> Respond(SimpleTCPClient.Request request, SimpleTCPClient.EffectResult result, string message = "")
        {
            try
            {
                // The response reuses the request's id, so the client can match the reply to the
                // request; message is sent as an empty string unless a caller passes one.
                return await _client.Respond(new SimpleTCPClient.Response { id = request.id, status = result, message = message });
            }
            catch (Exception e)
            {
                // A failed send is logged and reported as false instead of throwing. The callers
                // do not await the task, so they never see that value.
                Log.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Disposes of items.
        /// </summary>
        /// <param name="disposing"></param>
        #endregion

        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit Dispose path releases the client; the finalizer path does nothing
            // here.
            if (disposing)
            {
                _client.Dispose();
            }
        }
        #region Memory Functions
        // To read the current ring count, uses the Memory library so can be replaced with you own call if wanted
        public static int CurrentRings()
        {
            // Reads an int from a fixed address in the current process. No level check is made
            // here, so callers check IsInHeroesGame first; CurrentRingsWrite writes the same
            // address.
            Reloaded.Memory.Memory.Instance.Read(0x9DD70C, out int rings);
            return rings;
        }

        // To set the ring count, uses the Memory library so can be replaced with you own call if wanted
        public static void CurrentRingsWrite(int rings)
        {
            // Writes the whole int as given, with no clamping; a negative value would be stored as
            // it is.
            Reloaded.Memory.Memory.Instance.Write(0x9DD70C, rings);
        }

        /// <summary>
        /// Reads a float from its own fixed address; FullTeamBlast compares the result against 100.
        /// </summary>
        public static float CurrentTeamBlast()
        {
            Reloaded.Memory.Memory.Instance.Read(0x9DD72C, out float teamBlast);
            return teamBlast;
        }

        public static void CurrentTeamBlastWrite(float teamBlast)
        {
            // Writes the float directly, with no range check, to the same address CurrentTeamBlast
            // reads.
            Reloaded.Memory.Memory.Instance.Write(0x9DD72C, teamBlast);
        }
        #endregion
    }
}
