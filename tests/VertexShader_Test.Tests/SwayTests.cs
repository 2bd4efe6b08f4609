using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace VertexShader_Test.Tests
{
    public class SwayTests
    {
        static int RightEnd(Color[] screen, int y)
        {
            int x = TestGame.Width - 1;
            while (x > 0 && screen[y * TestGame.Width + x] == Color.Black)
                x--;
            return x;
        }

        [Fact]
        public void TheTopsSwayWhileTheBasesStay()
        {
            Color[] early = null, late = null;
            var game = new TestGame();
            game.beforeUpdate = g => Mouse.SetPosition(0, 0);
            game.afterDraw = g =>
            {
                // fTimer is near 0 at first and near pi / 2, the sway's peak, 40 updates on.
                if (early == null)
                    early = g.Screen();
                else if (g.updates >= 40)
                {
                    late = g.Screen();
                    g.Stop();
                }
            };
            game.Run();

            // The backdrop's right end stands clear of the blades, along its top and bottom rows.
            Assert.InRange(RightEnd(late, 241) - RightEnd(early, 241), 4, 9);
            Assert.InRange(RightEnd(late, 366) - RightEnd(early, 366), -1, 1);
        }
    }
}
