using System.Runtime.InteropServices;
using Xunit;

namespace VertexShader_Test.Tests
{
    public class EscapeTests
    {
        // SDL2's keyboard event, which MonoGame reads from SDL's queue.
        [StructLayout(LayoutKind.Explicit, Size = 56)]
        struct KeyboardEvent
        {
            [FieldOffset(0)] public uint type;
            [FieldOffset(12)] public byte state;
            [FieldOffset(16)] public int scancode;
            [FieldOffset(20)] public int sym;
        }

        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_PushEvent(ref KeyboardEvent e);

        static void Push(bool down, int scancode, int sym)
        {
            var e = new KeyboardEvent { type = down ? 0x300u : 0x301u, state = (byte)(down ? 1 : 0), scancode = scancode, sym = sym };
            Assert.Equal(1, SDL_PushEvent(ref e));
        }

        [Theory]
        // SDL's scancode and keycode of Escape, then of Space.
        [InlineData(41, 27, true)]
        [InlineData(44, 32, false)]
        public void OnlyEscapeEndsTheGame(int scancode, int sym, bool ends)
        {
            var game = new TestGame();
            game.beforeUpdate = g =>
            {
                // The key is held for 10 updates; the game is given 50 to end.
                if (g.updates == 5 || g.updates == 15)
                    Push(g.updates == 5, scancode, sym);
                if (g.updates == 55)
                    g.Stop();
            };
            game.Run();

            Assert.Equal(ends, !game.stoppedByTest);
        }
    }
}
