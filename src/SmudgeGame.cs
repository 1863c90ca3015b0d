/*
 * A touch-painting game. Each tap or drag adds two smudge sprites at the touch point, each with a
 * random colour, and a double tap clears them all and plays a ding. The accelerometer handler
 * keeps the latest reading in Acceleration, and the falling sprites read it on every update to
 * turn tilt into speed, which friction then damps. Update drains the gesture queue, trims the
 * oldest sprites, then updates every sprite. Draw paints the stretched artwork, the sprite count
 * and every sprite inside one SpriteBatch Begin/End pair. Sprites receive the game in Update and
 * Draw so they can reach its viewport, sprite batch and acceleration.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Windows.Devices.Sensors;
using Windows.Foundation;


namespace MonoOno
{
    public class SmudgeGame : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager _graphics;
        /// <summary>
        /// Nested sprites draw through game._spriteBatch, which exists only after LoadContent, so
        /// no sprite may be drawn before then.
        /// </summary>
        SpriteBatch _spriteBatch;

        /// <summary>
        /// Written by accel_ReadingChanged and scaled by each falling sprite's mass. It stays zero
        /// when the device has no accelerometer.
        /// </summary>
        public Vector3 Acceleration;
        Accelerometer accel;

        /// <summary>
        /// Holds the last tap or drag position and keeps it across frames that have no touch.
        /// </summary>
        public Vector2 TouchPosition;
        Random colorRand = new Random();
        List<ISprite> gameSprites = new List<ISprite>();
        /// <summary>
        /// The trim in Update runs before two sprites are added, so the list can reach 1002: at a
        /// count of 1000 nothing is removed and two are added, and the next gesture removes the two
        /// oldest before adding two more.
        /// </summary>
        int smudgeLength = 1000;

        /// <summary>
        /// Reset to false at the start of every Update and set true only when a tap or drag was
        /// read that frame.
        /// </summary>
        public bool GotTouch = false;

        Texture2D demoTexture;
        Rectangle demoRectangle;
        Texture2D smudgeTexture;
        SpriteFont font;
        SoundEffect dingSound;


        /// <summary>
        /// Next(256) yields 0 to 255 for each channel, and alpha is fixed at 255, so every smudge
        /// is opaque.
        /// </summary>
        Color randomColor()
        {
            int r = colorRand.Next(256);
            int g = colorRand.Next(256);
            int b = colorRand.Next(256);

            return Color.FromNonPremultiplied(r, g, b, 255);
        }

        public SmudgeGame()
        {
            _graphics = new GraphicsDeviceManager(this);
            // Makes the asset names passed to Content.Load in LoadContent resolve under the
            // Content folder.
            Content.RootDirectory = "Content";              
        }
        void startAccelerometer()
        {
            // GetDefault returns null when no accelerometer exists; the handler is then never
            // attached and Acceleration stays at zero.
            accel = Accelerometer.GetDefault();
            if (accel == null)
                return;
            accel.ReadingChanged += new TypedEventHandler<Accelerometer, AccelerometerReadingChangedEventArgs>(accel_ReadingChanged);
        }


        /// <summary>
        /// Copies the double-precision reading into the float vector that the sprites read on each
        /// update.
        /// </summary>
        void accel_ReadingChanged(Accelerometer sender, AccelerometerReadingChangedEventArgs args)
        {
            Acceleration.X = (float)args.Reading.AccelerationX;
            Acceleration.Y = (float)args.Reading.AccelerationY;
            Acceleration.Z = (float)args.Reading.AccelerationZ;
        }

        protected override void Initialize()
        {
            // Only gestures enabled here are reported by ReadGesture, and Update handles exactly
            // these three.
            TouchPanel.EnabledGestures = GestureType.Tap |
                                GestureType.FreeDrag |
                                GestureType.DoubleTap;
            // Runs before base.Initialize, which goes on to call LoadContent.
            startAccelerometer();
            base.Initialize();
        }

        protected override void LoadContent()
        {
            _spriteBatch = new SpriteBatch(GraphicsDevice);

            demoTexture = Content.Load<Texture2D>("DemoArtwork");
            // Computed once at load, so the artwork is stretched to the viewport size it had at
            // that moment.
            demoRectangle = new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
            smudgeTexture = Content.Load<Texture2D>("Smudge");
            font = Content.Load<SpriteFont>("MessageFont");
            dingSound = Content.Load<SoundEffect>("ding");          
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {

            KeyboardState keyboardState = Keyboard.GetState();

            if (keyboardState.IsKeyDown(Keys.Escape))
                Exit();

            GotTouch = false;
            // Drains the whole queue each frame, so several drag samples in one frame each add
            // their own pair of sprites.
            while (TouchPanel.IsGestureAvailable)
            {
                // Read the next gesture from the gesture queue...
                GestureSample gesture = TouchPanel.ReadGesture();
 
                // Get gesture type...
                switch (gesture.GestureType)
                {
                    case GestureType.DoubleTap:
                        gameSprites.Clear();
                        // A fresh instance is created for each double tap, so repeated dings can
                        // overlap.
                        dingSound.CreateInstance().Play();
                        break;

                    case GestureType.Tap:
                    case GestureType.FreeDrag:

                        // Index 0 holds the oldest sprite, so the oldest smudges disappear first.
                        while (gameSprites.Count > smudgeLength)
                            gameSprites.RemoveAt(0);

                        // Width factor 20 starts the smudge at one twentieth of the viewport
                        // width, after which it grows for ten updates.
                        gameSprites.Add(new GrowingSprite(this, smudgeTexture, gesture.Position, randomColor(), 20, 0));

                        // Starts with zero speed, so it moves only through acceleration. With
                        // Acceleration.X = 1, mass 0.5 and friction 0.9, the speed goes 0.45,
                        // 0.855 and so on toward 4.5 pixels per frame, where (s + 0.5) × 0.9 = s.
                        gameSprites.Add(new FallingDriftingSprite(this, smudgeTexture, gesture.Position, randomColor(), 20, 0, 
                            Vector2.Zero, 0, 0.5f, 0.9f));

                        GotTouch = true;
                        TouchPosition = gesture.Position;
                        break;
                }
            }
 
            // Sprites must not add to or remove from gameSprites during this loop, because the
            // enumeration would fail.
            foreach(ISprite sprite in gameSprites)
            {
                sprite.Update(this);
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {

            GraphicsDevice.Clear(Color.CornflowerBlue);

            // With the default deferred sorting, items are drawn in call order: artwork first,
            // then text, then sprites on top.
            _spriteBatch.Begin();
            _spriteBatch.Draw(demoTexture, demoRectangle, Color.White);

            // Each tap or drag adds two sprites, so this count rises by two per gesture.
            _spriteBatch.DrawString(font, "Smudges : " + gameSprites.Count, Vector2.Zero, Color.White);

            foreach(ISprite sprite in gameSprites)
            {
                sprite.Draw(this);
            }

            _spriteBatch.End();

            base.Draw(gameTime);
        }

        interface ISprite
        {
            void Reset(SmudgeGame game);
            void Draw(SmudgeGame game);
            void Update(SmudgeGame game);
        }

        /// <summary>
        /// Base sprite that draws a texture centred on spritePosition with the given colour,
        /// rotation and scale. Subclasses change position, speed or scale in Update.
        /// </summary>
        class Sprite : ISprite
        {
            protected Texture2D spriteTexture;
            protected Vector2 spritePosition;
            protected float spriteScale;
            protected float spriteRotation;
            protected Color spriteColor;
            protected Vector2 spriteOrigin;

            public void Reset(SmudgeGame game)
            {
            }

            public virtual void Draw(SmudgeGame game)
            {
                // Because the origin is the texture centre, spritePosition marks the middle of the
                // sprite, and rotation turns around that point.
                game._spriteBatch.Draw(spriteTexture, spritePosition, null, spriteColor,
                    spriteRotation, spriteOrigin, spriteScale, SpriteEffects.None, 1);
            }

            public Sprite(SmudgeGame game, Texture2D texture, Vector2 position, Color color, 
                float widthFactor, float rotation)
            {
                spriteTexture = texture;
                spritePosition = position;
                spriteColor = color;
                spriteRotation = rotation;

                // Establish the proper origin for the sprite texture
                spriteOrigin = new Vector2(texture.Width / 2, texture.Height / 2);

                // Compute a proper scale for the sprite
                float desiredWidth = game.GraphicsDevice.Viewport.Width / widthFactor;
                // For example, an 800-pixel-wide viewport with widthFactor 20 gives a desired
                // width of 40; a 64-pixel texture then gets a scale of 0.625.
                spriteScale = desiredWidth / texture.Width;
            }

            public virtual void Update(SmudgeGame game)
            {
            }

        }

        /// <summary>
        /// Moves by a fixed speed and rotation each update, and reappears on the opposite side once
        /// it has fully left the screen.
        /// </summary>
        class DriftingSprite : Sprite 
        {
            protected Vector2 spriteSpeed;
            protected float spriteRotationSpeed;

            public DriftingSprite(
                SmudgeGame game, Texture2D texture, Vector2 position, Color color, 
                float widthFactor, float rotation, Vector2 speed, float rotationSpeed) :
                base(game, texture, position, color, widthFactor, rotation)
            {
                spriteSpeed = speed;
                spriteRotationSpeed = rotationSpeed;
            }

            /// <summary>
            /// Move diagonal with some rotation, wrapping when wrap-around edge is reached
            /// </summary>
            public override void Update(SmudgeGame game)
            {
                base.Update(game);

                spritePosition += spriteSpeed;
                spriteRotation += spriteRotationSpeed;

                // Half the drawn width, because the position is the sprite's centre.
                float scaledWidth = spriteTexture.Width * spriteScale / 2;

                // Only the edge it is heading toward is checked; a zero speed takes the else
                // branch. For example, with a width of 800 and a half-width of 20, X = 821 gives a
                // left edge of 801, which is past 800, so X becomes −20 and the sprite sits just
                // off the left side.
                if (spriteSpeed.X > 0)
                {
                    float leftEdge = spritePosition.X - scaledWidth;
                    if (leftEdge > game.GraphicsDevice.Viewport.Width)
                        spritePosition.X = -scaledWidth;
                }
                else
                {
                    float rightEdge = spritePosition.X + scaledWidth;
                    if (rightEdge < 0)
                        spritePosition.X = game.GraphicsDevice.Viewport.Width + scaledWidth;
                }

                // The same wrap rule applies vertically, using half the drawn height.
                float scaledHeight = spriteTexture.Height * spriteScale / 2;
                if (spriteSpeed.Y > 0)
                {
                    float topEdge = spritePosition.Y - scaledHeight;
                    if (topEdge > game.GraphicsDevice.Viewport.Height)
                        spritePosition.Y = -scaledHeight;
                }
                else
                {
                    float bottomEdge = spritePosition.Y + scaledHeight;
                    if (bottomEdge < 0)
                        spritePosition.Y = game.GraphicsDevice.Viewport.Height + scaledHeight;
                }
            }
        }

        /// <summary>
        /// Moves by a fixed speed and rotation, turning back at the screen edges.
        /// </summary>
        class BouncingSprite : Sprite
        {
            protected Vector2 spriteSpeed;
            protected float spriteRotationSpeed;

            public BouncingSprite(
                SmudgeGame game, Texture2D texture, Vector2 position, Color color, 
                float widthFactor, float rotation, Vector2 speed, float rotationSpeed) :
                base(game, texture, position, color, widthFactor, rotation)
            {
                spriteSpeed = speed;
                spriteRotationSpeed = rotationSpeed;
            }

            public override void Update(SmudgeGame game)
            {
                base.Update(game);

                spritePosition += spriteSpeed;
                spriteRotation += spriteRotationSpeed;

                float scaledWidth = spriteTexture.Width * spriteScale / 2;

                float leftEdge = spritePosition.X - scaledWidth;
                // Forcing the sign with Math.Abs, rather than negating the speed, keeps a sprite
                // that still overlaps the edge on the next frame moving inward instead of flipping
                // back and forth.
                if (leftEdge < 0)
                    spriteSpeed.X = Math.Abs(spriteSpeed.X);

                float rightEdge = spritePosition.X + scaledWidth;
                if (rightEdge > game.GraphicsDevice.Viewport.Width)
                    spriteSpeed.X = -Math.Abs(spriteSpeed.X);

                float scaledHeight = spriteTexture.Height * spriteScale / 2;

                float topEdge = spritePosition.Y - scaledHeight;
                if (topEdge < 0)
                    spriteSpeed.Y = Math.Abs(spriteSpeed.Y);

                float bottomEdge = spritePosition.Y + scaledHeight;
                if (bottomEdge > game.GraphicsDevice.Viewport.Height + scaledHeight)
                    spriteSpeed.Y = -Math.Abs(spriteSpeed.Y);
            }
        }

        /// <summary>
        /// Adds tilt-driven acceleration to a bouncing sprite.
        /// </summary>
        class FallingBounceSprite : BouncingSprite
        {
            protected float spriteMass;
            protected float spriteFriction;

            public FallingBounceSprite(
                SmudgeGame game, Texture2D texture, Vector2 position, Color color, 
                float widthFactor, float rotation, Vector2 speed, float rotationSpeed, 
                float mass, float friction) : 
                base(game, texture, position, color, widthFactor, rotation, speed, rotationSpeed)
            {
                spriteMass = mass;
                spriteFriction = friction;
            }

            public override void Update(SmudgeGame game)
            {
                // The speed is changed before base.Update moves the sprite, so each reading takes
                // effect in the same frame. Y is subtracted while X is added.
                Vector3 acceleration = game.Acceleration * spriteMass;
                spriteSpeed.X += acceleration.X;
                spriteSpeed.Y -= acceleration.Y;
                // A friction below 1 damps the speed every frame, so the speed levels off instead
                // of growing without limit.
                spriteSpeed *= spriteFriction;
        

                base.Update(game);
            }
        }
        /// <summary>
        /// The same acceleration and friction steps as FallingBounceSprite, but the sprite wraps
        /// around the edges instead of bouncing; the game uses this kind for its moving smudges.
        /// </summary>
        class FallingDriftingSprite : DriftingSprite
        {
            protected float spriteMass;
            protected float spriteFriction;

            public FallingDriftingSprite(
                SmudgeGame game, Texture2D texture, Vector2 position, Color color,
                float widthFactor, float rotation, Vector2 speed, float rotationSpeed,
                float mass, float friction) :
                base(game, texture, position, color, widthFactor, rotation, speed, rotationSpeed)
            {
                spriteMass = mass;
                spriteFriction = friction;
            }

            public override void Update(SmudgeGame game)
            {
                Vector3 acceleration = game.Acceleration * spriteMass;
                spriteSpeed.X += acceleration.X;
                spriteSpeed.Y -= acceleration.Y;
                spriteSpeed *= spriteFriction;


                base.Update(game);
            }
        }

        class ChasingDriftingSprite : DriftingSprite
        {
            protected float spriteAttraction;
            protected float spriteFriction;

            /// <summary>
            /// Stores attraction and friction next to the drifting speed and rotation speed.
            /// </summary>
            public ChasingDriftingSprite(
                SmudgeGame game, Texture2D texture, Vector2 position, Color color,
                float widthFactor, float rotation, Vector2 speed, float rotationSpeed,
                float attraction, float friction) :
                base(game, texture, position, color, widthFactor, rotation, speed, rotationSpeed)
            {
                spriteAttraction = attraction;
                spriteFriction = friction;

            }

            public override void Update(SmudgeGame game)
            {
                base.Update(game);
            }
        }

        /// <summary>
        /// Enlarges its scale by 0.01 per update for ten updates and stays fixed after that; a
        /// starting scale of 0.625 ends at 0.725.
        /// </summary>
        class GrowingSprite : Sprite
        {
            float spriteGrowSpeed = 0.01f;
            int spriteGrowLimit = 10;
            int spriteGrowCount = 0;

            public GrowingSprite(
                SmudgeGame game, Texture2D texture, Vector2 position, Color color,
                float widthFactor, float rotation) :
                base(game, texture, position, color, widthFactor, rotation)
            {
            }

            public override void Update(SmudgeGame game)
            {
                // Maximum limit for the growth -- after which the sprite is static
                if (spriteGrowCount == spriteGrowLimit)
                    return;

                spriteGrowCount += 1;

                // Scale the sprite slightly
                spriteScale += spriteGrowSpeed;

                base.Update(game);
            }
        }

    }
}
