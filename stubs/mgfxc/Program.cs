// Stand-in for MonoGame's effect compiler (mgfxc), which needs Wine and Windows DLLs and cannot run
// here. Usage: mgfxc <source.glsl> <output.xnb>
// It reads an effect in the GLSL that MonoGame's OpenGL backend runs and writes the .xnb that
// MonoGame 3.8.3 DesktopGL's Content.Load<Effect> reads. After the declarations both shaders share,
// "#pragma vertex_shader" and "#pragma pixel_shader" start the two shaders. Each uniform is an effect
// parameter of its name: float, vec2-vec4 and mat4 ones are packed into one vec4 array a shader, its
// constant buffer; a sampler2D reads a Texture2D parameter. Attributes are named after the
// VertexElementUsage and usage index they read, e.g. color0.
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Mgfxc
{
    class Parameter
    {
        public string name;
        public EffectParameterClass parameterClass;
        public int rows = 1;
        public int columns = 1;
        public int sampler = -1;
    }

    class Shader
    {
        public bool vertex;
        public string glsl;
        public string buffer;
        public int registers;
        public List<(int parameter, int register)> parameters = new List<(int, int)>();
        public List<int> samplers = new List<int>();
        public List<(string name, VertexElementUsage usage, int index)> attributes = new List<(string, VertexElementUsage, int)>();
    }

    static class Program
    {
        static readonly Regex declaration = new Regex(@"^[ \t]*(uniform|attribute)[ \t]+(\w+)[ \t]+(\w+)[ \t]*;[^\n]*\n?", RegexOptions.Multiline);

        static void Main(string[] args)
        {
            string source = File.ReadAllText(args[0]).Replace("\r\n", "\n");
            string[] parts = Regex.Split(source, @"^[ \t]*#pragma[ \t]+(vertex_shader|pixel_shader)[ \t]*$", RegexOptions.Multiline);

            var parameters = new List<Parameter>();
            foreach (Match m in declaration.Matches(source))
                if (m.Groups[1].Value == "uniform" && !parameters.Exists(p => p.name == m.Groups[3].Value))
                    parameters.Add(ParameterOf(m.Groups[2].Value, m.Groups[3].Value, parameters.FindAll(p => p.sampler >= 0).Count));

            var shaders = new List<Shader>();
            for (int s = 1; s < parts.Length; s += 2)
                shaders.Add(ShaderOf(parts[s] == "vertex_shader", parts[0] + parts[s + 1], parameters));

            // The real mgfxc writes only the bare MGFX data, which MonoGame's content pipeline
            // then wraps in an .xnb; this stub wraps that data in an .xnb header itself, in Xnb.
            File.WriteAllBytes(args[1], Xnb(Mgfx(source, Path.GetFileNameWithoutExtension(args[0]), parameters, shaders)));
        }

        static Parameter ParameterOf(string type, string name, int samplers)
        {
            var p = new Parameter { name = name };
            if (type == "float")
                p.parameterClass = EffectParameterClass.Scalar;
            else if (type == "vec2" || type == "vec3" || type == "vec4")
            {
                p.parameterClass = EffectParameterClass.Vector;
                p.columns = type[3] - '0';
            }
            else if (type == "mat4")
            {
                p.parameterClass = EffectParameterClass.Matrix;
                p.rows = p.columns = 4;
            }
            else if (type == "sampler2D")
            {
                p.parameterClass = EffectParameterClass.Object;
                p.rows = p.columns = 0;
                p.sampler = samplers;
            }
            else
                throw new FormatException("uniform " + name + ": type " + type + " is not supported");
            return p;
        }

        static Shader ShaderOf(bool vertex, string text, List<Parameter> parameters)
        {
            var shader = new Shader { vertex = vertex, buffer = vertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4" };
            // What the shader's own code reads, without its declarations and comments.
            string code = Regex.Replace(declaration.Replace(text, ""), @"//[^\n]*|/\*.*?\*/", "", RegexOptions.Singleline);
            var defines = new StringBuilder();

            foreach (Match m in declaration.Matches(text))
            {
                string name = m.Groups[3].Value;
                if (m.Groups[1].Value == "attribute")
                {
                    Match usage = Regex.Match(name, @"^([A-Za-z]+)(\d+)$");
                    if (!usage.Success || !Enum.TryParse(usage.Groups[1].Value, true, out VertexElementUsage u))
                        throw new FormatException("attribute " + name + ": expected a VertexElementUsage and an index");
                    shader.attributes.Add((name, u, int.Parse(usage.Groups[2].Value)));
                    continue;
                }
                int index = parameters.FindIndex(p => p.name == name);
                Parameter parameter = parameters[index];
                if (!Regex.IsMatch(code, @"\b" + name + @"\b"))
                    continue;
                if (parameter.sampler >= 0)
                {
                    shader.samplers.Add(index);
                    continue;
                }
                // A parameter takes whole registers of the buffer, a matrix one a column.
                var registers = new List<string>();
                for (int r = 0; r < parameter.rows; r++)
                    registers.Add(shader.buffer + "[" + (shader.registers + r) + "]");
                string value = parameter.rows == 4 ? "mat4(" + string.Join(", ", registers) + ")" : registers[0];
                if (parameter.columns < 4)
                    value += "." + "xyz".Substring(0, parameter.columns);
                defines.Append("#define " + name + " " + value + "\n");
                shader.parameters.Add((index, shader.registers));
                shader.registers += parameter.rows;
            }

            // Numeric uniforms are read from the buffer now; samplers and attributes stay declared.
            shader.glsl = (shader.registers > 0 ? "uniform vec4 " + shader.buffer + "[" + shader.registers + "];\n" + defines : "")
                + declaration.Replace(text, m => m.Groups[1].Value == "uniform" && m.Groups[2].Value != "sampler2D" ? "" : m.Value);
            return shader;
        }

        static byte[] Mgfx(string source, string name, List<Parameter> parameters, List<Shader> shaders)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(Encoding.ASCII.GetBytes("MGFX"));
            w.Write((byte)10);
            w.Write((byte)0);
            // The runtime caches effects by this key.
            w.Write(BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(source)), 0));

            List<Shader> buffers = shaders.FindAll(s => s.registers > 0);
            w.Write(buffers.Count);
            foreach (Shader buffer in buffers)
            {
                w.Write(buffer.buffer);
                w.Write((short)(buffer.registers * 16));
                w.Write(buffer.parameters.Count);
                foreach (var (parameter, register) in buffer.parameters)
                {
                    w.Write(parameter);
                    w.Write((ushort)(register * 16));
                }
            }

            w.Write(shaders.Count);
            foreach (Shader shader in shaders)
            {
                w.Write(shader.vertex);
                w.Write(shader.glsl.Length);
                w.Write(Encoding.ASCII.GetBytes(shader.glsl));
                w.Write((byte)shader.samplers.Count);
                foreach (int index in shader.samplers)
                {
                    w.Write((byte)0);
                    w.Write((byte)parameters[index].sampler);
                    w.Write((byte)parameters[index].sampler);
                    // Each sampler is written with no sampler state, whereas the real compiler
                    // writes the filter and address state when the effect source declares one for
                    // that sampler.
                    w.Write(false);
                    w.Write(parameters[index].name);
                    w.Write((byte)index);
                }
                w.Write((byte)(shader.registers > 0 ? 1 : 0));
                if (shader.registers > 0)
                    w.Write((byte)buffers.IndexOf(shader));
                w.Write((byte)shader.attributes.Count);
                foreach (var (attribute, usage, index) in shader.attributes)
                {
                    w.Write(attribute);
                    w.Write((byte)usage);
                    w.Write((byte)index);
                    w.Write((short)0);
                }
            }

            w.Write(parameters.Count);
            foreach (Parameter p in parameters)
            {
                w.Write((byte)p.parameterClass);
                w.Write((byte)(p.sampler >= 0 ? EffectParameterType.Texture2D : EffectParameterType.Single));
                w.Write(p.name);
                // Every parameter gets an empty semantic, no annotations and all-zero default
                // values here, whereas the real compiler writes the semantic, annotations and
                // initial values given in the effect source.
                w.Write("");
                w.Write(0);
                w.Write((byte)p.rows);
                w.Write((byte)p.columns);
                w.Write(0);
                w.Write(0);
                for (int i = 0; i < p.rows * p.columns; i++)
                    w.Write(0f);
            }

            // One technique of one pass: the vertex shader, then the pixel shader.
            w.Write(1);
            w.Write(name);
            w.Write(0);
            w.Write(1);
            w.Write("P0");
            w.Write(0);
            w.Write(shaders.FindIndex(s => s.vertex));
            w.Write(shaders.FindIndex(s => !s.vertex));
            // These three false flags give the pass no blend, depth-stencil or rasterizer state,
            // whereas the real compiler writes each technique and pass of the source together with
            // any render states its passes set.
            w.Write(new byte[3]);
            w.Write(Encoding.ASCII.GetBytes("MGFX"));
            return stream.ToArray();
        }

        static byte[] Xnb(byte[] mgfx)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(Encoding.ASCII.GetBytes("XNBd"));
            w.Write((byte)5);
            w.Write((byte)0);
            w.Write(0);
            w.Write7BitEncodedInt(1);
            w.Write("Microsoft.Xna.Framework.Content.EffectReader");
            w.Write(0);
            w.Write7BitEncodedInt(0);
            w.Write7BitEncodedInt(1);
            w.Write(mgfx.Length);
            w.Write(mgfx);
            // The file's length, after the six header bytes.
            w.Seek(6, SeekOrigin.Begin);
            w.Write((int)stream.Length);
            return stream.ToArray();
        }
    }
}
