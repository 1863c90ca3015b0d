/*
 * Starts the app by giving CoreApplication.Run a MonoGame view source for SmudgeGame, which then
 * creates and runs the game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;
using Windows.ApplicationModel.Core;

namespace MonoOno
{
    public static class Program
    {
        // The following method displays your game
        static void Main()
        {
            var viewSource = new MonoGame.Framework.GameFrameworkViewSource<SmudgeGame>();
            CoreApplication.Run(viewSource);
        }
    }
}
