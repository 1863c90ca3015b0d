/*
 * These tests drive SmudgeGame one frame at a time with RunOneFrame and read its private state by
 * reflection, such as gameSprites and each smudge's spritePosition, spriteScale and spriteTexture.
 * Touches go in through TouchPanel's non-public AddEvent and keys through Keyboard's non-public
 * SetKeys. Tilt goes in either as a line on standard input, which the accelerometer stub reads on
 * its own thread, or by setting Acceleration directly. Touch, keyboard and console input are
 * static and shared, so the assembly turns off parallel tests. Each test gets its own game, which
 * Dispose tears down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using MonoOno;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MonoOno.Tests
{
    public class SmudgeGameTests : IDisposable
    {
        /// <summary>
        /// These flags match private members, both instance and static, so one constant serves the
        /// static input hooks and the game's private fields.
        /// </summary>
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        readonly SmudgeGame game = new SmudgeGame();

        public void Dispose()
        {
            game.Dispose();
            // MonoGame shuts the sound down with a game but leaves it marked as started: let the next game start it again.
            FieldInfo soundState = typeof(SoundEffect).GetField("_systemState", Hidden);
            // Enum.ToObject builds the value 0 of the field's own enum type, because SetValue
            // needs that type and not an int.
            soundState.SetValue(null, Enum.ToObject(soundState.FieldType, 0));
        }

        /// <summary>
        /// Every event uses touch id 0, so a series of calls reads as one finger pressing, moving
        /// and lifting.
        /// </summary>
        static void Touch(TouchLocationState state, float x, float y)
        {
            typeof(TouchPanel).GetMethod("AddEvent", Hidden, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) })
                .Invoke(null, new object[] { 0, state, new Vector2(x, y) });
        }

        /// <summary>
        /// A frame runs after the press and again after the release, so the game handles each event
        /// in its own update.
        /// </summary>
        void Tap(float x, float y)
        {
            Touch(TouchLocationState.Pressed, x, y);
            game.RunOneFrame();
            Touch(TouchLocationState.Released, x, y);
            game.RunOneFrame();
        }

        IList Smudges()
        {
            return (IList)typeof(SmudgeGame).GetField("gameSprites", Hidden).GetValue(game);
        }

        /// <summary>
        /// The field is looked up on the smudge's runtime type, because the element type of the
        /// list is not public here.
        /// </summary>
        static T Get<T>(object smudge, string field)
        {
            return (T)smudge.GetType().GetField(field, Hidden).GetValue(smudge);
        }

        [Fact]
        public void StartLoadsContentAndDrawsNoSmudges()
        {
            game.RunOneFrame();

            Assert.Empty(Smudges());
        }

        [Fact]
        public void TapAddsGrowingAndFallingSmudgeAtTouchPoint()
        {
            game.RunOneFrame();
            Tap(200, 150);

            Assert.Equal(new Vector2(200, 150), game.TouchPosition);
            // One tap makes two smudges at the same point. Later tests treat index 0 as the
            // growing smudge and index 1 as the falling one.
            Assert.Equal(2, Smudges().Count);
            foreach (object smudge in Smudges())
                Assert.Equal(new Vector2(200, 150), Get<Vector2>(smudge, "spritePosition"));
        }

        [Fact]
        public void DragAddsSmudgesAlongThePath()
        {
            game.RunOneFrame();
            Touch(TouchLocationState.Pressed, 100, 100);
            game.RunOneFrame();
            Touch(TouchLocationState.Moved, 150, 100);
            game.RunOneFrame();
            Touch(TouchLocationState.Moved, 200, 120);
            game.RunOneFrame();

            // Two moves give four smudges. The pair from the move to 150,100 comes first, and the
            // pair from the move to 200,120 starts at index 2.
            Assert.Equal(4, Smudges().Count);
            Assert.Equal(new Vector2(150, 100), Get<Vector2>(Smudges()[0], "spritePosition"));
            Assert.Equal(new Vector2(200, 120), Get<Vector2>(Smudges()[2], "spritePosition"));
            Assert.Equal(new Vector2(200, 120), game.TouchPosition);
        }

        [Fact]
        public void DoubleTapWipesEverySmudge()
        {
            game.RunOneFrame();
            Tap(300, 200);
            Assert.Equal(2, Smudges().Count);

            // A second tap at the same point clears both earlier smudges and leaves none of its
            // own.
            Tap(300, 200);

            Assert.Empty(Smudges());
        }

        [Fact]
        public void EscapeAsksToExit()
        {
            bool exiting = false;
            game.Exiting += (sender, args) => exiting = true;
            game.RunOneFrame();
            Assert.False(exiting);

            // SetKeys sets the keys that the next keyboard read reports as down, so this frame
            // sees Escape pressed.
            typeof(Keyboard).GetMethod("SetKeys", Hidden).Invoke(null, new object[] { new List<Keys> { Keys.Escape } });
            game.RunOneFrame();

            Assert.True(exiting);
        }

        [Fact]
        public void TiltReadingPullsTheFallingSmudgeOnly()
        {
            // Standard input is set before the first frame, so the stub's reader thread finds this
            // single reading "0 -1 0" when it starts.
            Console.SetIn(new StringReader("0 -1 0\n"));
            game.RunOneFrame();
            // This waits up to 500 × 10 ms = 5 s for the background reading to arrive.
            for (int i = 0; i < 500 && game.Acceleration == Vector3.Zero; i++)
                Thread.Sleep(10);
            Assert.Equal(new Vector3(0, -1, 0), game.Acceleration);

            Tap(400, 100);
            for (int i = 0; i < 5; i++)
                game.RunOneFrame();

            Assert.Equal(new Vector2(400, 100), Get<Vector2>(Smudges()[0], "spritePosition"));
            Vector2 fallen = Get<Vector2>(Smudges()[1], "spritePosition");
            Assert.Equal(400, fallen.X);
            // A device Y of -1 moves the smudge down the screen, where Y grows, while X stays at
            // 400.
            Assert.True(fallen.Y > 100, "falling smudge at " + fallen);
        }

        [Fact]
        public void GrowingStopsAfterTenFrames()
        {
            game.RunOneFrame();
            Tap(400, 240);
            for (int i = 0; i < 15; i++)
                game.RunOneFrame();

            object growing = Smudges()[0];
            // The growing smudge starts at a twentieth of the viewport width, in texture widths.
            // For a width of 800 and a 40-pixel texture, that is 1.0, and after 15 frames the
            // scale should be 1.1, because growth stops after ten steps.
            float startScale = game.GraphicsDevice.Viewport.Width / 20f / Get<Texture2D>(growing, "spriteTexture").Width;
            Assert.Equal(startScale + 10 * 0.01f, Get<float>(growing, "spriteScale"), 4);
        }

        [Theory]
        [InlineData(1, 0)]
        [InlineData(-1, 0)]
        [InlineData(0, 1)]
        [InlineData(0, -1)]
        public void FallingSmudgeWrapsToTheOppositeEdge(int tiltX, int tiltY)
        {
            game.RunOneFrame();
            Tap(400, 240);
            game.Acceleration = new Vector3(tiltX, tiltY, 0);
            Vector2 screen = new Vector2(game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height);
            // Device Y points the other way from screen Y, so the expected screen motion flips its
            // sign.
            Vector2 direction = new Vector2(tiltX, -tiltY);

            Vector2 last = Get<Vector2>(Smudges()[1], "spritePosition");
            for (int i = 0; i < 300; i++)
            {
                game.RunOneFrame();
                Vector2 now = Get<Vector2>(Smudges()[1], "spritePosition");
                // A step against the tilt direction means the smudge jumped, so it must now lie
                // past the opposite edge. For tiltX 1 that means X < 0, and for tiltX -1 it means
                // X > width.
                if (Vector2.Dot(now - last, direction) < 0)
                {
                    Assert.True(Vector2.Dot(now, direction) < Math.Min(0, Vector2.Dot(screen, direction)), "came back at " + now);
                    return;
                }
                last = now;
            }
            Assert.Fail("falling smudge never wrapped, last at " + last);
        }

        [Fact]
        public void OldestSmudgesGoPastAThousand()
        {
            game.RunOneFrame();
            Tap(50, 50);
            object oldest = Smudges()[0];

            Touch(TouchLocationState.Pressed, 100, 100);
            game.RunOneFrame();
            // These moves alternate between x 200 and 210, so each one is a new position. All of
            // them are queued before a single frame: 2 + 520 × 2 = 1042 smudges would be made, but
            // the count must stay near a thousand and the tap's first smudge must be gone.
            for (int i = 0; i < 520; i++)
                Touch(TouchLocationState.Moved, 200 + i % 2 * 10, 200);
            game.RunOneFrame();

            Assert.InRange(Smudges().Count, 1000, 1002);
            Assert.False(Smudges().Contains(oldest));
        }
    }
}
