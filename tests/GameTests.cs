/*
 * xUnit tests that start a TestGame, advance it frame by frame with simulated key presses, and
 * read its private fields by name through Reflect to check content loading, shader timing,
 * animation, movement, speed limits and shutdown. Each test owns one game inside a using block, so
 * it is disposed even when an assertion fails.
 */
using System.Windows.Forms;
using SharpDX;
using Xunit;

namespace LanlaVan.Tests
{
    public class GameTests
    {
        [Fact]
        public void StartsOnTheShippedContentRunsFramesAndUnloads()
        {
            using (TestGame game = new TestGame())
            {
                Assert.Equal("FenteviaSharpDX", game.Form.Text);
                Assert.Equal(64, Reflect.Get<TextureM>(game, "background").width);
                FenteviaEffect water = Reflect.Get<FenteviaEffect>(game, "waterPS");
                Assert.NotNull(water.PS);

                game.Frames(3);

                // Three frames must advance the water timer by 0.45 in total, checked to four
                // decimals.
                Assert.Equal(0.45f, water.vars.timer, 4);
                game.Unload();
            }
        }

        [Fact]
        public void IdleAnimationMovesTheCharactersQuadsFromFrameToFrame()
        {
            using (TestGame game = new TestGame())
            {
                SpriteBatchDistort batch = Reflect.Get<SpriteBatchDistort>(game, "distortBatch");
                game.Frames(1);
                // The screen quad overwrites vertices 0 to 3; the head part follows at 4 to 7.
                Vector3 head = Reflect.Vertex(batch, 4);
                game.Frames(1);

                Assert.Equal(game.Player.GetIndex("idle"), game.Playing);
                Assert.NotEqual(head, Reflect.Vertex(batch, 4));
            }
        }

        [Fact]
        public void RightWalksAndFlipsAndReleaseGoesIdle()
        {
            using (TestGame game = new TestGame())
            {
                float x = game.Player.position.X;
                // One movement step is 3.3 * 0.86 = 2.838 units.
                float step = 3.3f * 0.86f;
                game.Key(Keys.Right, true);
                game.Frames(5);

                // Five frames yield only four steps, 4 * 2.838 = 11.352, so one of those frames
                // adds no movement.
                Assert.Equal(x + 4 * step, game.Player.position.X, 3);
                Assert.True(game.Player.flip);
                Assert.Equal(game.Player.GetIndex("walk"), game.Playing);

                game.Key(Keys.Right, false);
                game.Frames(2);
                Assert.Equal(game.Player.GetIndex("idle"), game.Playing);

                game.Hold(Keys.Left, 2);
                Assert.False(game.Player.flip);
                // Two frames holding Left undo just one step, leaving the player at x + 3 * 2.838
                // = x + 8.514.
                Assert.Equal(x + 3 * step, game.Player.position.X, 3);
            }
        }

        [Fact]
        public void WAndQChangeSpeedWithinTheBounds()
        {
            using (TestGame game = new TestGame())
            {
                game.Hold(Keys.W, 3);
                Assert.Equal(1.3f, game.Player.play_speed, 4);

                game.Hold(Keys.W, 30);
                // Thirty further frames of W must leave the speed capped between 2.0 and 2.11.
                Assert.InRange(game.Player.play_speed, 2.0f, 2.11f);

                game.Hold(Keys.Q, 30);
                Assert.InRange(game.Player.play_speed, 0.29f, 0.4f);
            }
        }

        [Fact]
        public void BBlinks()
        {
            using (TestGame game = new TestGame())
            {
                game.Hold(Keys.B, 1);
                Assert.Equal(game.Player.GetIndex("blink"), game.Playing);
            }
        }

        [Fact]
        public void EscapeEndsTheLoopAndUnloadRuns()
        {
            using (TestGame game = new TestGame())
            {
                game.Key(Keys.Escape, true);
                game.Run();

                // Run returns only after Escape closes the loop, and Unload must still succeed on
                // the disposed form.
                Assert.True(game.Form.IsDisposed);
                game.Unload();
            }
        }
    }
}
