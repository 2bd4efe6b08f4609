using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using Xunit;

namespace VertexShader_Test.Tests
{
    public class MouseTests
    {
        // The blade tips stand about 35 px above their pivots, near y = 273; the patch's top is y = 240.
        const int TipY = 273;
        static readonly Color red = new Color(180, 0, 0);

        /// <summary>
        /// Sweeps the pointer along row y, 8 px an update from x = 232 to 536, checking each draw.
        /// </summary>
        static string Sweep(int y, Func<Color[], int, bool> check)
        {
            var game = new TestGame();
            game.beforeUpdate = g =>
            {
                if (232 + 8 * g.updates > 536)
                    g.Stop();
                Mouse.SetPosition(232 + 8 * g.updates, y);
            };
            game.afterDraw = g =>
            {
                // The first update tests the pointer against the patch's bounds before its first draw.
                if (g.updates > 2 && !check(g.Screen(), Mouse.GetState().X))
                    g.Fail("with the pointer at x = " + Mouse.GetState().X);
            };
            game.Run();
            return game.failure;
        }

        [Fact]
        public void BladesWithinReachOfThePointerTurnRed()
        {
            // A blade is red when its tip is within 40 px of the pointer; it reaches 24 px to each side
            // of its tip and leans, but stays within 100 px.
            Assert.Null(Sweep(TipY, (screen, px) =>
            {
                for (int i = 0; i < screen.Length; i++)
                    if (screen[i] == red && Math.Abs(i % TestGame.Width - px) > 100)
                        return false;
                return Array.FindIndex(screen, TipY * TestGame.Width + px - 8, 17, c => c == red) >= 0;
            }));
        }

        [Fact]
        public void APointerAboveThePatchTurnsNoneRed()
        {
            // At y = 238 the tips are within 40 px, but the pointer is outside the patch's bounds.
            Assert.Null(Sweep(238, (screen, px) => Array.IndexOf(screen, red) < 0));
        }

        /// <summary>
        /// How far the top edge of the blades about x0 lies below where it lay at first: the median over
        /// the columns x0 - 8 to x0 + 8.
        /// </summary>
        static int TopDrop(Color[] screen, Color[] first, int x0)
        {
            var drops = new int[17];
            for (int i = 0; i < drops.Length; i++)
            {
                int x = x0 - 8 + i;
                while (screen[drops[i] * TestGame.Width + x] == Color.Black)
                    drops[i]++;
                for (int y = 0; first[y * TestGame.Width + x] == Color.Black; y++)
                    drops[i]--;
            }
            Array.Sort(drops);
            return drops[8];
        }

        [Theory]
        // Down through the tips, then to and fro among them, 6 px an update.
        [InlineData(0, 6, 242, true)]
        [InlineData(6, 0, TipY, false)]
        public void OnlyADownwardSweepSquashesTheBlades(int dx, int dy, int fromY, bool drops)
        {
            const int x0 = 392;
            Color[] first = null;
            int maxDrop = int.MinValue;
            var game = new TestGame();
            game.beforeUpdate = g =>
            {
                // The pointer moves from update 30 on, while the sway is near its peak and hardly moves.
                int k = Math.Max(0, g.updates - 30);
                if (k > 20)
                    g.Stop();
                Mouse.SetPosition(x0 + dx * (k % 2), fromY + dy * Math.Min(k, 14));
            };
            game.afterDraw = g =>
            {
                if (g.updates >= 25 && g.updates <= 30)
                    first = g.Screen();
                else if (g.updates > 30 && first != null)
                    maxDrop = Math.Max(maxDrop, TopDrop(g.Screen(), first, x0));
            };
            game.Run();

            Assert.NotNull(first);
            Assert.True(drops ? maxDrop >= 6 : maxDrop <= 1, "the top edge dropped " + maxDrop + " px");
        }
    }
}
