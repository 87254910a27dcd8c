/*
 * Checks how a motion read from text drives where a player draws its parts. xUnit builds a new
 * instance for every test, so each starts with its own batch, device and sheet, a motion read from
 * a temporary text file that holds one part and two one-second animations, and a player placed at
 * (100, 100). Changes a test makes to the motion's speeds or offsets therefore stay in that test.
 * DrawnX opens the batch on the sheet, has the player draw, and reads back the x of the first
 * queued corner. Each test picks an animation, steps Update, and compares that x with a position
 * worked out from the key times.
 */
using System.IO;
using System.Linq;
using SharpDX;
using SharpDX.Direct3D11;
using Xunit;

namespace LanlaVan.Tests
{
    public class AnimationTests
    {
        // One part that moves 60 pixels right over one second, looping and once.
        const string Data = @"
part a 0 0 10 10
anim S loop loop
key 0
a 0 0 0 0 0 0 0 0
key 1
a 60 0 60 0 60 0 60 0
anim S once once
key 0
a 0 0 0 0 0 0 0 0
key 1
a 60 0 60 0 60 0 60 0
";
        Device dev;
        SpriteBatchDistort batch;
        FenteviaMotion motion;
        FenteviaPlayer player;
        TextureM sheet;

        public AnimationTests()
        {
            batch = Reflect.NewBatch(out dev);
            motion = new FenteviaMotion(dev, batch);
            // The text is written under the bare name plus .txt, and Load_TXT is given the bare
            // name, just as the shipped motion below is named without an extension.
            string name = Path.Combine(Path.GetTempPath(), "FenteviaTestMotion");
            File.WriteAllText(name + ".txt", Data);
            motion.Load_TXT(name, Vector2.One, false, false);
            player = new FenteviaPlayer("S", new Vector2(100, 100), motion, batch);
            sheet = Reflect.Sheet(dev);
        }

        // The first corner's x as the player draws it.
        float DrawnX()
        {
            batch.Begin(sheet, null);
            player.Draw(Color.White);
            float x = Reflect.Vertex(batch, 0).X;
            batch.End();
            return x;
        }

        [Fact]
        public void LoadTxtReadsTheShippedPartsAndAnimationsScaled()
        {
            FenteviaMotion shipped = new FenteviaMotion(dev, batch);
            shipped.Load_TXT("FenteviaBreath1", new Vector2(0.5f, 2), true, false);
            // Loading the same file twice must still give 4 parts and three animations, so the
            // assertions also show that a reload replaces the earlier data rather than adding to
            // it.
            shipped.Load_TXT("FenteviaBreath1", new Vector2(0.5f, 2), true, false);

            Assert.Equal(128, shipped.tex.width);
            Assert.Equal(4, shipped.parts.Count);
            Assert.Equal(new Rectangle(64, 0, 64, 48), shipped.parts[1]);
            Assert.Equal(new[] { "idle", "walk", "blink" }, shipped.anim.Select(a => a.name));
            Assert.Equal(new[] { true, true, false }, shipped.anim.Select(a => a.loop));
            Assert.All(shipped.anim, a => Assert.Equal("CiderSheet", a.sheet));
            FenteviaAnimation idle = shipped.anim[0];
            Assert.Equal(new[] { 0f, 1.5f, 3f }, idle.keys.Select(k => k.time));
            // Each key line holds four x, y pairs for each part, so the 4 parts give 16 corners.
            Assert.Equal(16, idle.keys[1].corners.Length);
            Assert.Equal(new Vector2(-15, -86), idle.keys[1].corners[0]);
        }

        [Fact]
        public void GetIndexOfAMissingNameIsZero()
        {
            // Indices follow the order of the anim lines, so once is 1. An unknown name gives 0,
            // and so does any name for a player built with a set other than S.
            Assert.Equal(1, player.GetIndex("once"));
            Assert.Equal(0, player.GetIndex("run"));
            Assert.Equal(0, new FenteviaPlayer("other", Vector2.Zero, motion, batch).GetIndex("once"));
        }

        [Fact]
        public void EachUpdateAdvancesAFrameTimesPlaySpeedTimesDefaultSpeed()
        {
            player.SetAnimation("loop", false);
            player.play_speed = 2;
            motion.anim[0].default_speed = 1.5f;
            player.Update();

            // 1/60 s * 3 is 0.05 of the one-second key span: 3 of 60 pixels.
            Assert.Equal(103, DrawnX(), 3);
        }

        [Fact]
        public void LoopingWrapsAndOnceHoldsTheLastKey()
        {
            player.SetAnimation("loop", false);
            // Seventy steps of 1/60 s make about 1.167 s. The loop wraps to 0.167 s, a sixth of
            // the 60 pixels, which gives 110; once stops at its last key, 160.
            for (int i = 0; i < 70; i++)
                player.Update();
            Assert.Equal(110, DrawnX(), 3);

            player.SetAnimation("once", false);
            for (int i = 0; i < 70; i++)
                player.Update();
            Assert.Equal(160, DrawnX(), 3);
        }

        [Fact]
        public void FlipMirrorsCornersAndOffsetAboutThePosition()
        {
            motion.anim[1].default_offset = new Vector2(2, 3);
            player.SetAnimation("once", true);
            for (int i = 0; i < 60; i++)
                player.Update();

            // After 60 steps once sits at its last key: the 60 pixels plus the offset of 2 make
            // 62, mirrored to the left of x 100, while y takes the offset of 3 unmirrored.
            Assert.Equal(100 - 62, DrawnX(), 3);
            Assert.Equal(103, Reflect.Vertex(batch, 0).Y, 3);
        }
    }
}
