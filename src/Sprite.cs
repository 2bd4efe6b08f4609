/*
 * Holds one grass blade's source rectangle, offset, rotation, squish and their velocities, which
 * DynamicGrass updates each frame and reads when drawing.
 */
using Microsoft.Xna.Framework;

namespace VertexShader_Test
{
    class Sprite
    {

        public Rectangle rect;
        public Vector2 pos;
        public float rot;

        public float rot_vel;

        public Vector2 origin;
        public Color col;

        public float squish_vel;
        public float squish_amount;
        public bool flip;

        public Sprite(Rectangle rectangle, Vector2 position, bool flipped, float rotate = 0)
        {
            rect = rectangle;
            pos = position;
            rot = rotate;
            rot_vel = 0;
            // The pivot defaults to the rectangle's centre, using integer halves.
            origin = new Vector2(rect.Width / 2, rect.Height / 2);
            col = Color.White;
            squish_vel = 0;
            squish_amount = 0;
            flip = flipped;
        }
    }
}
