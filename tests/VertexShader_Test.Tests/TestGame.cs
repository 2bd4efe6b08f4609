using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using Xunit;

// Each test runs a real window, one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VertexShader_Test.Tests
{
    /// <summary>
    /// Game1 as Program.Main runs it, with a hook before each update and one after each draw but the
    /// first (whose back buffer Xvfb has not yet filled), where the screen can be read.
    /// </summary>
    class TestGame : Game1
    {
        public const int Width = 1024;

        // Games are left undisposed: MonoGame would delete a disposed game's GL context from the next
        // game's loop, which crashes Mesa.
        static readonly List<TestGame> games = new List<TestGame>();

        public int updates;
        int draws;
        public bool stoppedByTest;
        public string failure;
        public Action<TestGame> beforeUpdate = game => { };
        public Action<TestGame> afterDraw = game => { };

        public TestGame()
        {
            // One update a frame: with a fixed step, a slow first frame (a cold start) is made up by
            // several updates in one frame, with no draw or input event between them.
            IsFixedTimeStep = false;
            games.Add(this);
        }

        protected override void Update(GameTime gameTime)
        {
            if (updates >= 600)
                Fail("the test did not end");
            beforeUpdate(this);
            base.Update(gameTime);
            updates++;
        }

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            if (++draws > 1)
                afterDraw(this);
        }

        public Color[] Screen()
        {
            var screen = new Color[Width * 768];
            GraphicsDevice.GetBackBufferData(screen);
            return screen;
        }

        public void Stop()
        {
            stoppedByTest = true;
            Exit();
        }

        public void Fail(string message)
        {
            failure = failure ?? message;
            Stop();
        }
    }
}
