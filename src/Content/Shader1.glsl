// Shader1: the effect Game1 draws the grass with through SpriteBatch, in the GLSL that MonoGame's
// OpenGL backend runs. stubs/mgfxc turns it into Shader1.xnb: the declarations above the first
// #pragma are shared, "#pragma vertex_shader" and "#pragma pixel_shader" start the two shaders, and
// each attribute is named after the VertexElementUsage and usage index it reads.

// Pixels to clip space, as mul(position, MatrixTransform).
uniform mat4 MatrixTransform;
// Phase of the sway, 0 to 2 pi.
uniform float fTimer;
// Height of the grass and the y of its top, as fractions of the 768-pixel screen.
uniform float height;
uniform float top_y;
uniform sampler2D Texture;

varying vec4 color;
varying vec2 texCoord;

#pragma vertex_shader

attribute vec4 position0;
attribute vec4 color0;
attribute vec2 textureCoordinate0;

void main()
{
    vec4 position = position0;

    // The full sway at top_y, fading to none at top_y + height, so the tops move and the bases stay.
    float sway = clamp(1.0 - (position.y / 768.0 - top_y) / height, 0.0, 1.0);
    position.x += sin(fTimer) * 8.0 * sway;

    gl_Position = position * MatrixTransform;
    color = color0;
    texCoord = textureCoordinate0;
}

#pragma pixel_shader

void main()
{
    gl_FragColor = texture2D(Texture, texCoord) * color;
}
