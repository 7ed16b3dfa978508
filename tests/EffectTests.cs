using System.Numerics;
using CrowdControl;
using Heroes.SDK.Definitions.Enums;
using Heroes.SDK.Definitions.Structures.Player.PlayerTopComponents;
using Heroes.SDK.Definitions.Structures.Player.TeamTopComponents;
using Xunit;
using EffectResult = CrowdControl.SimpleTCPClient.EffectResult;

namespace SonicHeroesMod.Tests
{
    public class EffectTests : ModSession
    {
        [Fact]
        public void RingsAreAddedAndRemovedUntilNoneAreLeft()
        {
            Assert.Equal(EffectResult.Success, Send("Add10Rings"));
            Assert.Equal(10, Example.CurrentRings());
            Assert.Equal(EffectResult.Success, Send("RemoveRings"));
            Assert.Equal(0, Example.CurrentRings());
            // With no rings left, RemoveRings retries instead of succeeding.
            Assert.Equal(EffectResult.Retry, Send("RemoveRings"));
        }

        [Fact]
        public void FullTeamBlastFillsTheMeterAndRetriesWhenFull()
        {
            Assert.Equal(EffectResult.Success, Send("FullTeamBlast"));
            // 100 is the full meter; a second fill retries.
            Assert.Equal(100F, Example.CurrentTeamBlast());
            Assert.Equal(EffectResult.Retry, Send("FullTeamBlast"));
        }

        [Theory]
        [InlineData("ChangeToSpeed", Formation.Speed, nameof(Program.SpeedWasBanished))]
        [InlineData("ChangeToFly", Formation.Flight, nameof(Program.FlyWasBanished))]
        [InlineData("ChangeToPower", Formation.Power, nameof(Program.PowerWasBanished))]
        public void ChangeFormationUnlessThatCharacterIsBanished(string code, Formation formation, string banishedFlag)
        {
            // Starts from another formation, so Success is seen to change it.
            Team().Formation = formation == Formation.Speed ? Formation.Power : Formation.Speed;
            Assert.Equal(EffectResult.Success, Send(code));
            Assert.Equal(formation, Team().Formation);

            Team().Formation = formation == Formation.Speed ? Formation.Power : Formation.Speed;
            // Sets the flag through reflection. nameof makes a renamed field fail to compile
            // instead of failing at run time.
            typeof(Program).GetField(banishedFlag).SetValue(null, true);
            Assert.Equal(EffectResult.Retry, Send(code));
            Assert.NotEqual(formation, Team().Formation);
        }

        [Fact]
        public void KillPlayerKillsAllThreeAndRetriesWhenOneIsDead()
        {
            Assert.Equal(EffectResult.Success, Send("KillPlayer"));
            for (int slot = 0; slot < 3; slot++)
            {
                Assert.Equal(Action.Dead, Player(slot).Action);
            }

            // Boot revives all three, so only slot 2 is dead, and the Retry must leave the other
            // slots untouched.
            Heroes.SDK.API.State.Boot();
            Player(2).Action = Action.Dead;
            Assert.Equal(EffectResult.Retry, Send("KillPlayer"));
            Assert.Equal(Action.Idle, Player(0).Action);
        }

        [Theory]
        [InlineData("BanishSpeed", 0, nameof(Program.SpeedWasBanished))]
        [InlineData("BanishFly", 1, nameof(Program.FlyWasBanished))]
        [InlineData("BanishPower", 2, nameof(Program.PowerWasBanished))]
        public void BanishKillsOneSlotAndBlocksEveryOtherBanish(string code, int slot, string banishedFlag)
        {
            Assert.Equal(EffectResult.Success, Send(code));
            Assert.Equal(Action.Dead, Player(slot).Action);
            // (slot + 1) % 3 checks a neighbouring slot, wrapping from 2 to 0.
            Assert.Equal(Action.Idle, Player((slot + 1) % 3).Action);
            Assert.True((bool)typeof(Program).GetField(banishedFlag).GetValue(null));

            // Any banish blocks every banish, including one of the same kind.
            Assert.Equal(EffectResult.Retry, Send("BanishSpeed"));
            Assert.Equal(EffectResult.Retry, Send("BanishPower"));
        }

        [Theory]
        [InlineData("Speed")]
        [InlineData("Fly")]
        [InlineData("Power")]
        public void LevelsAreTakenAndGrantedWithinZeroToThree(string kind)
        {
            // Levels start at 0 after Boot, so Take retries before any Grant.
            Assert.Equal(EffectResult.Retry, Send("Take" + kind));
            for (int level = 1; level <= 3; level++)
            {
                Assert.Equal(EffectResult.Success, Send("Grant" + kind));
                Assert.Equal(level, Level(kind));
            }
            Assert.Equal(EffectResult.Retry, Send("Grant" + kind));
            Assert.Equal(EffectResult.Success, Send("Take" + kind));
            Assert.Equal(2, Level(kind));
        }

        [Fact]
        public void GrantMaxSetsEveryLevelToThreeUntilSpeedIsMaxed()
        {
            // A level already at 3 does not stop GrantMAX. Once all three levels are 3, it
            // retries.
            Team().FlyLevel = 3;
            Assert.Equal(EffectResult.Success, Send("GrantMAX"));
            Assert.Equal(3, Team().SpeedLevel);
            Assert.Equal(3, Team().FlyLevel);
            Assert.Equal(3, Team().PowerLevel);
            Assert.Equal(EffectResult.Retry, Send("GrantMAX"));
        }

        [Theory]
        [InlineData("SizeBig", 3.5F)]
        [InlineData("SizeSmall", 0.3F)]
        public void SizeEffectsSetTheSizeOneAtATime(string code, float size)
        {
            Assert.Equal(EffectResult.Success, Send(code));
            // Both sizes are stored as uniform scales. While either one runs, both codes retry.
            Assert.Equal(new Vector3(size), Program.ThisSize);
            Assert.True(Program.IsDoingSize);
            Assert.Equal(EffectResult.Retry, Send("SizeBig"));
            Assert.Equal(EffectResult.Retry, Send("SizeSmall"));
        }

        [Theory]
        [InlineData("Slap", 0F, 8F)]
        [InlineData("Shove", 15F, 0F)]
        [InlineData("Reverse", -15F, 0F)]
        public void PushesSetEveryVelocityUnlessTheLeaderIsBusy(string code, float x, float y)
        {
            // A busy leader blocks the push before any velocity is written.
            Player(0).Action = Action.Hurt;
            Assert.Equal(EffectResult.Retry, Send(code));
            Assert.Equal(Vector3.Zero, Player(1).Velocity);

            Player(0).Action = Action.Idle;
            Assert.Equal(EffectResult.Success, Send(code));
            for (int slot = 0; slot < 3; slot++)
            {
                // Slap gives (0, 8, 0), Shove (15, 0, 0) and Reverse (-15, 0, 0), the same on all
                // three slots.
                Assert.Equal(new Vector3(x, y, 0F), Player(slot).Velocity);
            }
        }

        [Fact]
        public void SlapHalvesOnlyTheFirstSlotsPull()
        {
            Assert.Equal(EffectResult.Success, Send("Slap"));
            // Boot leaves every pull at 0.3. Slap halves slot 0 to 0.15 and leaves slot 1 alone.
            // Halving a float is exact, so no tolerance is needed.
            Assert.Equal(0.15F, Player(0).Physics.GravitationalPull);
            Assert.Equal(0.3F, Player(1).Physics.GravitationalPull);
        }

        [Theory]
        [InlineData(Formation.Flight, 1)]
        [InlineData(Formation.Power, 2)]
        public void OnlyTheFormationsLeaderCanBeBusy(Formation formation, int leader)
        {
            Team().Formation = formation;
            Player(0).Action = Action.BallGrinding;
            Assert.Equal(EffectResult.Success, Send("Shove"));
            Player(leader).Action = Action.BallGrinding;
            Assert.Equal(EffectResult.Retry, Send("Reverse"));
        }

        [Fact]
        public void StopCapturesThePositionsOnce()
        {
            // The positions are captured when the request arrives, before any frame runs.
            Assert.Equal(EffectResult.Success, Send("Stop"));
            Assert.Equal(60, Program.StopTimer);
            Assert.Equal(Player(0).Position, Program.StopPositionSpeed);
            Assert.Equal(Player(1).Position, Program.StopPositionPower);
            Assert.Equal(Player(2).Position, Program.StopPositionFly);
            Assert.Equal(EffectResult.Retry, Send("Stop"));
        }

        [Theory]
        [InlineData("LowGrav", 0.2F)]
        [InlineData("HighGrav", 0.45F)]
        public void GravityEffectsComputeTheModifiedPullsOneAtATime(string code, float pull)
        {
            // Slot 1 differs so the Power value is seen to come from it. LowGrav gives 0.3 / 1.5 =
            // 0.2 and 0.6 / 1.5 = 0.4; HighGrav gives 0.45 and 0.9. Dividing by 1.5 is inexact,
            // hence the tolerance.
            Player(1).Physics.GravitationalPull = 0.6F;
            Assert.Equal(EffectResult.Success, Send(code));
            Assert.Equal(900, Program.GravTimer);
            Assert.Equal(pull, Program.ModGravitySpeed, 0.0001F);
            Assert.Equal(pull * 2, Program.ModGravityPower, 0.0001F);
            Assert.Equal(pull, Program.ModGravityFly, 0.0001F);
            Assert.Equal(EffectResult.Retry, Send("LowGrav"));
            Assert.Equal(EffectResult.Retry, Send("HighGrav"));
        }

        [Theory]
        [InlineData(GameState.Paused, true, "Add10Rings")]
        [InlineData(GameState.Menu, true, "GrantSpeed")]
        [InlineData(GameState.Level, false, "KillPlayer")]
        public void EveryCodeRetriesOutsideAPlayableLevel(GameState state, bool inLevel, string code)
        {
            // A paused state, a menu state, or a level state outside a level all retry and change
            // nothing.
            Heroes.SDK.API.State.GameState = state;
            Heroes.SDK.API.State.InLevel = inLevel;
            Assert.Equal(EffectResult.Retry, Send(code));
            Assert.Equal(0, Example.CurrentRings());
            Assert.Equal(0, Team().SpeedLevel);
            Assert.Equal(Action.Idle, Player(0).Action);
        }

        [Fact]
        public void AnUnknownCodeIsUnavailable()
        {
            // An unknown code answers Unavailable, not Retry.
            Assert.Equal(EffectResult.Unavailable, Send("NoSuchEffect"));
        }

        private static int Level(string kind)
        {
            switch (kind)
            {
                case "Speed":
                    return Team().SpeedLevel;
                case "Fly":
                    return Team().FlyLevel;
                default:
                    return Team().PowerLevel;
            }
        }
    }
}
