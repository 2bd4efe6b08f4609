/*
 * Draws a grass scene through a custom shader effect, with one layer of grass that is fed the
 * mouse position. LoadContent creates the grass object and sets the effect's transform and texture
 * once. Update reads keyboard and mouse state, passes the cursor and its movement since the last
 * frame to the grass, and advances a wrapping timer. Draw passes the timer and height fractions to
 * the effect, then draws the background grass and the interactive grass inside one sprite batch.
 * LoadContent must run before Update or Draw, because both use the grass object it creates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;

namespace VertexShader_Test
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        private const int SCREENWIDTH = 1024;
        private const int SCREENHEIGHT = 768;
        private const bool FULLSCREEN = false;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        Matrix MatrixTransform;

        Texture2D texture;

        KeyboardState kb, old_kb;
        MouseState ms, old_ms;
        Vector2 mp, old_mp;

        Effect fx = null;

        DynamicGrass grass;

        float fTimer = 0f;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this)
            {
                PreferredBackBufferWidth = SCREENWIDTH,
                PreferredBackBufferHeight = SCREENHEIGHT,
                IsFullScreen = FULLSCREEN
            };
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            IsMouseVisible = true;
            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            texture = Content.Load<Texture2D>("grass");

            grass = new DynamicGrass(GraphicsDevice, spriteBatch, texture);

            fx = Content.Load<Effect>("Shader1");

            Matrix View = Matrix.Identity;
            // Orthographic projection with the origin at the top-left and y growing downward, so
            // vertex positions are in pixels; any z between -2000 and 2000 is kept.
            Matrix Projection = Matrix.CreateOrthographicOffCenter(0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, 0, -2000, 2000);
            // Half-pixel problem
            Matrix halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);
            // Multiplying the offset first applies it before projection, so every vertex shifts
            // half a pixel up and left.
            Projection = halfPixelOffset * Projection;

            Matrix World = Matrix.Identity;
            // View and World are identity, so the result is just the offset projection.
            MatrixTransform = View * World * Projection;

            fx.Parameters["MatrixTransform"].SetValue(MatrixTransform);
            fx.Parameters["Texture"].SetValue(texture);
        }

        protected override void UnloadContent()
        {

        }

        protected override void Update(GameTime gameTime)
        {
            // The previous states are saved before new ones are read so Keypress can compare them;
            // on the first frame the saved states are defaults.
            old_kb = kb;
            old_ms = ms;
            old_mp = mp;
            kb = Keyboard.GetState();
            ms = Mouse.GetState();

            mp = new Vector2(ms.X, ms.Y);

            if (Keypress(Keys.Escape)) this.Exit();

            // On the first frame old_mp is zero, so d equals the full cursor position.
            Vector2 d = mp - old_mp;
            float mouseRadius = 16f;

            grass.Update(grass.pos, mp, mouseRadius, d);

            // Adds 0.04 radians per update and wraps at 2π, e.g. 6.28 + 0.04 = 6.32 becomes about
            // 0.037.
            fTimer = (fTimer + 0.04f) % MathHelper.TwoPi;

            base.Update(gameTime);
        }

        private bool Keypress(Keys k)
        {
            // True only on the frame the key goes from up to down, so holding Escape counts once.
            if ((kb.IsKeyDown(k)) && (old_kb.IsKeyUp(k))) return true;
            return false;
        }
        private bool Keydown(Keys k)
        {
            if (kb.IsKeyDown(k)) return true;
            return false;
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, fx);

            fx.Parameters["fTimer"].SetValue(fTimer);
            // Heights are passed as fractions of the screen height; top_y is 240 / 768 = 0.3125.
            fx.Parameters["height"].SetValue(grass.bigGrass.Height * (1f / SCREENHEIGHT));
            fx.Parameters["top_y"].SetValue(240f / SCREENHEIGHT);

            // Background grass
            grass.DrawBackGrass(200f, 240f);

            // The height fraction now comes from the interactive grass texture.
            fx.Parameters["height"].SetValue(grass.gras1.Height * (1f / SCREENHEIGHT));
            // Interactive grass
            grass.Draw();

            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
