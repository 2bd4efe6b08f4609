/*
 * Simulates and draws a patch of grass blades that bend when a round collider moves through them.
 * The constructor cuts blade images from the texture's lower row and lays them out 16 px apart.
 * Update tests each blade's tip against the collider, feeds the collider's velocity into
 * spring-like rotation and squish values, then clamps and damps them. Draw renders each blade with
 * those values. The shared pos field is the patch's top-left corner, and both Update and
 * DrawBackGrass rewrite it; DrawBackGrass also paints the static top band behind the blades.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace VertexShader_Test
{
    class DynamicGrass
    {
        GraphicsDevice gpu;

        SpriteBatch spriteBatch;
        Texture2D texture;

        static Random rnd;

        int screenW;
        int screenH;

        /// <summary>
        /// The constructor fills this array, and Update and Draw walk only the first num_grass_bits
        /// entries.
        /// </summary>
        Sprite[] grassBits;
        int num_grass_bits;

        float grass_length;

        public Rectangle bigGrass;
        public Rectangle gras1;
        public Rectangle gras2;
        public Rectangle gras3;

        public Vector2 pos;

        public float radius;
        public float spacing;


        // Init
        public DynamicGrass(GraphicsDevice device, SpriteBatch _spriteBatch, Texture2D _texture)
        {
            spriteBatch = _spriteBatch;

            texture = _texture;

            gpu = device;
            screenW = gpu.Viewport.Width;
            screenH = gpu.Viewport.Height;

            // Starts the patch centred horizontally: the patch is 384 wide, so half of it is 192.
            pos = new Vector2((screenW / 2) - 192, screenH / 2);

            bigGrass = new Rectangle(0, 0, 384, 128);
            Rectangle piece = new Rectangle(0, 128, 48, 128);

            // Three 48-wide blade images come from the texture's second row, 64 px apart, at X =
            // 0, 64 and 128.
            gras1 = piece;
            piece.X += 64;
            gras2 = piece;
            piece.X += 64;
            gras3 = piece;


            rnd = new Random();

            // Half a blade width, 24, which Update adds to the collider radius for the tip hit
            // test.
            radius = piece.Width / 2;

            spacing = 16;

            // (384 - 64) / 16 = 20 blades. The do-loop below also places exactly 20, with X
            // running from 16 to 320 before it reaches endpoint 336.
            num_grass_bits = (bigGrass.Width - (int)spacing * 4) / (int)spacing;

            grassBits = new Sprite[num_grass_bits + 1];

            int i = 0;

            int shift;

            Vector2 spawnPoint = Vector2.Zero;

            spawnPoint.X += spacing;
            spawnPoint.Y -= 16;



            float endpoint;

            endpoint = bigGrass.Width - (spacing * 3);

            Rectangle usePiece;

            int mod;

            int randomPos;

            bool flip;

            do
            {
                // Cycles the three blade images so that neighbouring blades differ.
                mod = i % 3;

                usePiece = gras1;

                if (mod == 1)
                    usePiece = gras2;

                if (mod == 2)
                    usePiece = gras3;


                // Next(0, 10) returns 0 to 9, so values 6 to 9 flip a blade, four times in ten.
                // Flipped blades also move 16 px left.
                randomPos = rnd.Next(0, 10);

                flip = false;

                shift = 0;
                if (randomPos > 5)
                {
                    flip = true;
                    shift = -16;
                }
                // Next(-4, 4) jitters each blade by -4 to 3 px on both axes.
                grassBits[i] = new Sprite(usePiece, new Vector2(spawnPoint.X + rnd.Next(-4, 4) + shift, spawnPoint.Y + rnd.Next(-4, 4)), flip);
                // Moves the pivot to two thirds of the height, 128 / 3 * 2 = 84 with integer
                // division, so blades sway about a point low on the image.
                grassBits[i].origin.Y = grassBits[i].rect.Height / 3 * 2;


                spawnPoint.X += spacing;
                i++;


            } while (spawnPoint.X < endpoint);

            grass_length = 35;
        }

        /// <summary>
        /// Only a collider inside the patch rectangle can bend blades, but every blade still
        /// integrates, clamps and damps its motion on each call.
        /// </summary>
        public void Update(Vector2 grass_pos, Vector2 collider_pos, float collider_radius, Vector2 vel)
        {
            bool dynamix = true;



            // This bounds test uses pos from before the line below replaces it with grass_pos.
            if (collider_pos.X < pos.X) dynamix = false;
            else if (collider_pos.X > pos.X + bigGrass.Width) dynamix = false;
            else if (collider_pos.Y < pos.Y) dynamix = false;
            else if (collider_pos.Y > pos.Y + bigGrass.Height) dynamix = false;


            pos = grass_pos;

            int i = 0;

            Vector2 n, os, tipposition;

            float min_distance, distance, newrot;

            do
            {
                grassBits[i].col = Color.White;

                if (dynamix == true)
                {
                    // spring grass tolerance

                    os = pos + grassBits[i].pos + grassBits[i].origin;

                    // Adding a quarter turn makes rot 0 point straight up: cos is 0 and sin is 1,
                    // so the tip sits grass_length (35) px above the pivot.
                    newrot = grassBits[i].rot + (float)(Math.PI / 2);

                    tipposition.X = os.X + (grass_length * fCos(newrot));
                    tipposition.Y = os.Y - (grass_length * fSin(newrot));


                    n = tipposition - collider_pos;

                    // Squared lengths are compared to avoid a square root. With collider_radius
                    // 20, the threshold is (20 + 24)^2 = 1936.
                    distance = n.LengthSquared();

                    min_distance = collider_radius + this.radius;

                    min_distance *= min_distance;

                    if (distance <= min_distance)
                    {
                        grassBits[i].col = Color.Red;

                        // Horizontal speed drives the spin: vel.X of 6 adds 0.02 radians per call.
                        grassBits[i].rot_vel += vel.X / 300;

                        // Only downward speed above 2 squashes the blade.
                        if (vel.Y > 2)
                            grassBits[i].squish_vel += vel.Y / 16;
                    }
                }

                grassBits[i].rot += grassBits[i].rot_vel;
                grassBits[i].squish_amount += grassBits[i].squish_vel;

                // Rotation is held within ±1.2 radians and the spin is reversed, so the blade
                // bounces off the limit.
                if (grassBits[i].rot > 1.2f)
                {
                    grassBits[i].rot = 1.2f;
                    grassBits[i].rot_vel *= -1;
                }
                if (grassBits[i].rot < -1.2f)
                {
                    grassBits[i].rot = -1.2f;
                    grassBits[i].rot_vel *= -1;
                }

                // Squish has only an upper limit of 20 px.
                if (grassBits[i].squish_amount > 20)
                {
                    grassBits[i].squish_amount = 20;
                    grassBits[i].squish_vel *= -1;
                }


                // Per-call damping lets every blade settle back upright and at full height once
                // hits stop. The right-hand neighbour is read before this call updates it, so 3%
                // of its previous rotation leaks in; the last blade gets none.
                grassBits[i].rot *= .95f;
                grassBits[i].squish_amount *= .92f;
                grassBits[i].rot_vel *= .8f;
                grassBits[i].squish_vel *= .75f;

                // spread the bending
                if (i + 1 < num_grass_bits)
                    grassBits[i].rot += grassBits[i + 1].rot * .03f;

                i++;
            } while (i < num_grass_bits);


        }

        /// <summary>
        /// Float wrappers over Math.Cos and Math.Sin, in radians, used for the tip position.
        /// </summary>
        public static float fCos(float angle)
        {

            return (float)Math.Cos(angle);

        }


        public static float fSin(float angle)
        {

            return (float)Math.Sin(angle);

        }

        /// <summary>
        /// Paints the 384 by 128 top band as four 96 px wide strips side by side at (px, py). The
        /// final subtraction of 288 leaves pos equal to (px, py), which is where Draw then places
        /// the blades.
        /// </summary>
        public void DrawBackGrass(float px, float py)
        {
            pos = new Vector2(px, py);

            int stripWidth = bigGrass.Width / 4;

            int stripHeight = bigGrass.Height;

            int sourceX = 0;
            int sourceY = 0;

            spriteBatch.Draw(texture, pos, new Rectangle(sourceX, sourceY, stripWidth, stripHeight), Color.White);
            sourceX += stripWidth;
            pos.X += stripWidth;
            spriteBatch.Draw(texture, pos, new Rectangle(sourceX, sourceY, stripWidth, stripHeight), Color.White);
            sourceX += stripWidth;
            pos.X += stripWidth;
            spriteBatch.Draw(texture, pos, new Rectangle(sourceX, sourceY, stripWidth, stripHeight), Color.White);
            sourceX += stripWidth;
            pos.X += stripWidth;
            spriteBatch.Draw(texture, pos, new Rectangle(sourceX, sourceY, stripWidth, stripHeight), Color.White);

            pos.X -= stripWidth * 3;

        }

        public void Draw()
        {

            Vector2 pos2 = this.pos;

            Rectangle location;

            Sprite bit;

            int i = 0;
            do
            {
                bit = grassBits[i];

                // The blade pivot lands at pos + bit.pos + origin. Squish moves the top edge down
                // and shortens the destination height; for example, squish 10 gives height 118,
                // compressing the image vertically before rotation about origin.
                pos2 = pos + bit.pos;

                location = (new Rectangle(
                    (int)(pos2.X + bit.origin.X),
                    (int)(pos2.Y + bit.origin.Y + bit.squish_amount),
                    bit.rect.Width,
                    bit.rect.Height - (int)bit.squish_amount));

                // col is red for blades hit during the last Update and white otherwise.
                spriteBatch.Draw(
                    texture,
                    location,
                    bit.rect,
                    bit.col,
                    bit.rot,
                    bit.origin,
                    SpriteEffects.None,
                    0);

                i++;
            } while (i < num_grass_bits);
        }


    }
}
