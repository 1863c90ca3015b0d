// Stand-in for MonoGame's UWP GameFrameworkViewSource<T>: the view creates the game T and runs it
// in a DesktopGL window. As the UWP host hands its pointer to the touch panel, the view hands it
// the left mouse button as one touch each frame, so that the gesture recognizer sees it.
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Windows.ApplicationModel.Core;

namespace MonoGame.Framework
{
    public class GameFrameworkViewSource<T> : IFrameworkViewSource where T : Game, new()
    {
        public IFrameworkView CreateView()
        {
            return new GameView();
        }

        class GameView : IFrameworkView
        {
            public void Run()
            {
                using (T game = new T())
                {
                    game.IsMouseVisible = true;
                    game.Components.Add(new MouseTouch(game));
                    game.Run();
                }
            }
        }

        class MouseTouch : GameComponent
        {
            static readonly MethodInfo addEvent = typeof(TouchPanel).GetMethod("AddEvent",
                BindingFlags.Static | BindingFlags.NonPublic, null,
                new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null);

            MouseState last;

            public MouseTouch(Game game) : base(game)
            {
            }

            public override void Update(GameTime gameTime)
            {
                MouseState mouse = Mouse.GetState();
                bool down = mouse.LeftButton == ButtonState.Pressed;
                bool wasDown = last.LeftButton == ButtonState.Pressed;

                if (down != wasDown || (down && mouse.Position != last.Position))
                {
                    TouchLocationState state = !wasDown ? TouchLocationState.Pressed
                        : down ? TouchLocationState.Moved : TouchLocationState.Released;
                    addEvent.Invoke(null, new object[] { 0, state, mouse.Position.ToVector2() });
                }
                last = mouse;
            }
        }
    }
}
