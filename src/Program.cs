using System;

namespace VertexShader_Test
{
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Disposing the game after Run returns releases the graphics device and content it
            // holds.
            using (Game1 game = new Game1())
                game.Run();
        }
    }
}
