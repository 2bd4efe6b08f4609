using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace VertexShader_Test.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheBackdropAndBladesAreDrawnOnBlack()
        {
            Color[] screen = null;
            var game = new TestGame();
            game.beforeUpdate = g => Mouse.SetPosition(0, 0);
            game.afterDraw = g =>
            {
                screen = g.Screen();
                g.Stop();
            };
            game.Run();

            // grass.png's backdrop shows at (200,240)-(584,368) below the blades, which end above y = 356.
            for (int y = 358; y < 366; y++)
                for (int x = 210; x < 575; x++)
                    Assert.Equal(new Color(60, 140, 40), screen[y * TestGame.Width + x]);
            // The 20 blades overlap into one row over it: green 240, a little less along their edges,
            // where the texture's sample takes in some of the transparency around them.
            for (int x = 230; x < 540; x++)
                Assert.InRange(screen[300 * TestGame.Width + x].G, 160, 240);
            for (int i = 0; i < screen.Length; i++)
                if (i % TestGame.Width < 185 || i % TestGame.Width > 600 || i / TestGame.Width < 205 || i / TestGame.Width > 375)
                    Assert.Equal(Color.Black, screen[i]);
        }
    }
}
