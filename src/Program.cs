/*
 * Creates one Game1 and calls Init, Load, Run and Unload on it, in that order.
 */
using System;

namespace LanlaVan
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Game1 game = new Game1();
            game.Init();
            game.Load();
            game.Run();
            game.Unload();
        }
    }
}
