using System.Collections.Generic;
using System.Numerics;
using CrowdControl;
using Xunit;
using EffectResult = CrowdControl.SimpleTCPClient.EffectResult;

namespace SonicHeroesMod.Tests
{
    public class FrameTests : ModSession
    {
        [Theory]
        [InlineData("BanishSpeed", "ChangeToSpeed")]
        [InlineData("BanishFly", "ChangeToFly")]
        [InlineData("BanishPower", "ChangeToPower")]
        public void BanishEndsAfter900Frames(string banish, string change)
        {
            Assert.Equal(EffectResult.Success, Send(banish));
            // 899 frames leave the banish in place. The 900th frame clears it, after which a new
            // banish is accepted.
            Frames(899);
            Assert.Equal(EffectResult.Retry, Send(change));
            Frames(1);
            Assert.Equal(EffectResult.Success, Send(change));
            Assert.Equal(EffectResult.Success, Send(banish));
        }

        [Fact]
        public void StopHoldsThePositionsFor60Frames()
        {
            // Shove gives every slot (15, 0, 0) per frame, and Stop captures the booted positions
            // first.
            Assert.Equal(EffectResult.Success, Send("Shove"));
            Assert.Equal(EffectResult.Success, Send("Stop"));
            Frames(60);
            for (int slot = 0; slot < 3; slot++)
            {
                // Each frame moves the slots and OnFrame puts them back, so after 60 frames every
                // slot is still where Boot placed it.
                Assert.Equal(new Vector3(slot * 10F, 0F, 0F), Player(slot).Position);
            }
            Frames(1);
            // On the 61st frame StopTimer is 0, so slot 0 moves from 0 to 15.
            Assert.Equal(new Vector3(15F, 0F, 0F), Player(0).Position);
        }

        [Theory]
        [InlineData("LowGrav", 1F / 1.5F)]
        [InlineData("HighGrav", 1.5F)]
        public void GravityChangesFor900FramesThenRestores(string code, float factor)
        {
            // Distinct pulls show that each slot keeps its own. The restored pulls must equal the
            // originals exactly, while the modified ones allow rounding.
            float[] pulls = { 0.3F, 0.6F, 0.9F };
            for (int slot = 0; slot < 3; slot++)
            {
                Player(slot).Physics.GravitationalPull = pulls[slot];
            }
            Assert.Equal(EffectResult.Success, Send(code));
            Frames(899);
            for (int slot = 0; slot < 3; slot++)
            {
                Assert.Equal(pulls[slot] * factor, Player(slot).Physics.GravitationalPull, 0.0001F);
            }
            Frames(1);
            for (int slot = 0; slot < 3; slot++)
            {
                Assert.Equal(pulls[slot], Player(slot).Physics.GravitationalPull);
            }
        }

        [Fact]
        public void SizeBigLastsFor900Frames()
        {
            Assert.Equal(EffectResult.Success, Send("SizeBig"));
            Frames(899);
            for (int slot = 0; slot < 3; slot++)
            {
                Assert.Equal(new Vector3(3.5F), Player(slot).Size);
            }
            Frames(1);
            for (int slot = 0; slot < 3; slot++)
            {
                Assert.Equal(Vector3.One, Player(slot).Size);
            }
            // Succeeds only because the 900th frame ended SizeBig.
            Assert.Equal(EffectResult.Success, Send("SizeSmall"));
        }

        [Fact]
        public void QueuedCommandsRunInOrderOnTheNextFrame()
        {
            var ran = new List<int>();
            Example.Commands.Enqueue(() => ran.Add(1));
            Example.Commands.Enqueue(() => ran.Add(2));
            // Enqueueing runs nothing; the next OnFrame runs both commands in order.
            Assert.Empty(ran);
            Frames(1);
            Assert.Equal(new[] { 1, 2 }, ran);
        }

        private static void Frames(int count)
        {
            for (int frame = 0; frame < count; frame++)
            {
                for (int slot = 0; slot < 3; slot++)
                {
                    // Movement comes before OnFrame, so within a frame Stop's reset follows it.
                    Player(slot).Position += Player(slot).Velocity;
                }
                Mod.OnFrame();
            }
        }
    }
}
