// Stand-ins for the engine's renderer (a plain transform and a flat or textured colour, with the parameters,
// techniques and pass names the engine sets), not a rebuild of it. MGFX 10 for OpenGL, GLSL 1.10.
// Post effects have no vertex shader: SpriteBatch's own stays bound (its varyings are vTexCoord0, vFrontColor).
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace GriffonContent
{
    internal static class Shaders
    {
        // class: Scalar 0, Vector 1, Matrix 2, Object 3; type: Int32 2, Single 3, Texture2D 7; Count = array elements (0 = none)
        record Param(string Name, byte Class, byte Type, byte Rows, byte Cols, int Count, float[] Def);
        record Tech(string Name, string Pass, int Vs, int Ps);

        static Param Mat(string n, int count = 0) => new Param(n, 2, 3, 4, 4, count, new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
        static Param Vec(string n, params float[] d) => new Param(n, 1, 3, 1, (byte)d.Length, 0, d);
        static Param Flt(string n, float d, int count = 0) => new Param(n, 0, 3, 1, 1, count, new[] { d });
        static Param Tex(string n) => new Param(n, 3, 7, 0, 0, 0, null);

        const string Fixup = "gl_Position.y = gl_Position.y * posFixup.y;\ngl_Position.xy += posFixup.zw * gl_Position.ww;\ngl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n";
        const string Lit = "varying vec4 vNormal;\nfloat shade() { float l = dot(vNormal.xyz, vNormal.xyz); return l > 0.0 ? 0.6 + 0.4 * max(dot(vNormal.xyz * inversesqrt(l), vec3(0.36, 0.86, 0.36)), 0.0) : 1.0; }\n";
        const string Depth = "varying float vDepth;\nvoid main() { gl_FragData[0] = vec4(vDepth, 0.0, 0.0, 1.0); }\n";
        const string Alpha = "clamp(U[R_AlphaIntensity].x + U[R_AlphaAdd].x, 0.0, 1.0)";

        public static byte[] Mgfx(string name)
        {
            switch (name)
            {
                case "Post/MotionBlur":
                    return Post(name, new[] { Vec("halfPixel", 0, 0), Vec("motionDimension", 1, 1) },
                        new Tech("MotionBlur", "Pass1", -1, 0), "c = texture2D(ps_s0, uv);");
                case "Post/GaussianBlur":
                    return Post(name, new[] { Vec("halfPixel", 0, 0), Flt("SampleWeights", 0, 15), new Param("SampleOffsets", 1, 3, 1, 2, 15, new float[] { 0, 0 }) },
                        new Tech("GaussianBlur", "Pass1", -1, 0),
                        "c = vec4(0.0);\nfor (int i = 0; i < 15; i++) c += texture2D(ps_s0, uv + U[R_SampleOffsets + i].xy) * U[R_SampleWeights + i].x;");
                case "Post/Glow":
                    return Post(name, new[] { Vec("halfPixel", 0, 0), Vec("bloomTolerance", 1, 1, 1), Vec("bloomFactor", 1, 1, 1) },
                        new Tech("Glow", "Pass1", -1, 0),
                        "c = vec4(max(texture2D(ps_s0, uv).rgb - U[R_bloomTolerance].xyz, 0.0) * U[R_bloomFactor].xyz, 1.0);");
                case "Post/ShadowFilter":
                    return Post(name, new[] { new Param("Size", 0, 2, 1, 1, 0, new float[] { 2000 }) },
                        new Tech("ShadowFilter", "Pass1", -1, 0), "c = vec4(texture2D(ps_s0, uv).rrr, 1.0);");
                case "Post/Combine":
                    return Post(name, new[] { Vec("halfPixel", 0, 0), Flt("BloomIntensity", 1.5f), Flt("BloomSaturation", 1), Flt("BaseIntensity", 1), Flt("BaseSaturation", 1), Flt("GammaCorrection", 1) },
                        new Tech("combineGlow", "Pass1", -1, 0), "c = texture2D(ps_s0, uv);",
                        new Tech("combineFinal", "Pass1", -1, 1),
                        "c = texture2D(ps_s0, uv);\nc.rgb = mix(vec3(dot(c.rgb, vec3(0.3, 0.59, 0.11))), c.rgb, U[R_BaseSaturation].x) * U[R_BaseIntensity].x;\nc.rgb = pow(max(c.rgb, 0.0), vec3(1.0 / U[R_GammaCorrection].x));");
                case "Static":
                    return Model(name, false,
                        new[] { Mat("World"), Mat("ViewProj"), Mat("world_shadowViewProj"), Vec("eyePosition", 0, 0, 0), Vec("oldEyePosition", 0, 0, 0), Vec("MainColor", 1, 1, 1),
                            Flt("AlphaAdd", 0), Flt("AlphaIntensity", 1), Vec("FinalTeint", 1, 1, 1), Tex("Texture"), Tex("ShadowMap"), Tex("NormalMap0") },
                        new[] { new Tech("Technique1", "StaticModelPass1", 0, 0), new Tech("NoLighting", "StaticModelPass1", 0, 1), new Tech("NoLighting2", "StaticModelPass1", 0, 2),
                            new Tech("DrawWithShadow", "StaticModelPass1", 0, 0), new Tech("emitShadowMap", "StaticModelPass1", 0, 3) },
                        Lit + "void main() { gl_FragData[0] = vec4(0.5 * U[R_MainColor].xyz * shade(), " + Alpha + "); gl_FragData[1] = vec4(0.0); }\n",
                        "void main() { gl_FragData[0] = vec4(0.5 * U[R_MainColor].xyz, " + Alpha + "); gl_FragData[1] = vec4(0.0); }\n",
                        "uniform sampler2D ps_s0;\nvarying vec4 vTexCoord0;\nvoid main() { gl_FragData[0] = vec4(texture2D(ps_s0, vTexCoord0.xy).rgb * U[R_MainColor].xyz, " + Alpha + "); gl_FragData[1] = vec4(0.0); }\n",
                        Depth);
                case "Skinned":
                    return Model(name, true,
                        new[] { Mat("Bones", 8), Mat("ViewProj"), Mat("world_shadowViewProj"), Vec("eyePosition", 0, 0, 0), Vec("oldEyePosition", 0, 0, 0),
                            Flt("AlphaAdd", 0), Flt("AlphaIntensity", 1), Vec("light1Color", 0.4f, 0.4f, 0.4f), Vec("light2Color", 0, 0, 0), Tex("ShadowMap"), Tex("ShadowMapColor"), Tex("NormalMap0") },
                        new[] { new Tech("Technique1", "SkinnedModelPass1", 0, 0), new Tech("Technique1Simple", "SkinnedModelPass1", 0, 0),
                            new Tech("Technique1SimpleShadow", "SkinnedModelPass1", 0, 0), new Tech("emitShadowMap", "SkinnedModelPass1", 0, 1) },
                        Lit + "void main() { gl_FragData[0] = vec4(vec3(0.85, 0.65, 0.5) * (0.6 + U[R_light1Color].xyz + U[R_light2Color].xyz) * shade(), " + Alpha + "); gl_FragData[1] = vec4(0.0); }\n",
                        Depth);
                case "Interior":
                    return Model(name, false,
                        new[] { Mat("World"), Mat("ViewProj"), Mat("ShadowViewProj"), Vec("eyePosition", 0, 0, 0), Vec("oldEyePosition", 0, 0, 0),
                            Tex("ShadowMap"), Tex("ShadowMapColor"), Tex("LightMapTexture") },
                        new[] { new Tech("Technique1", "LightMapPass1", 0, 0), new Tech("DrawWithShadow", "LightMapPass1", 0, 0), new Tech("emitShadowMap", "LightMapPass1", 0, 1) },
                        Lit + "void main() { gl_FragData[0] = vec4(vec3(0.75, 0.72, 0.66) * shade(), 1.0); gl_FragData[1] = vec4(0.0); }\n",
                        Depth);
            }
            throw new ArgumentException("no stand-in shader " + name);
        }

        // Techniques alternate with their pixel shader bodies (reading uv, writing c); the texture parameter only feeds sampler s0
        static byte[] Post(string name, Param[] ps, params object[] techs)
        {
            ps = ps.Append(Tex("SpriteTexture")).ToArray();
            // Each string in techs becomes one pixel shader, numbered in order, and each Tech's Ps
            // indexes into that numbering. The sampler index ps.Length - 1 points at the appended
            // SpriteTexture.
            var shaders = techs.Where(t => t is string).Select(b => (false, "uniform sampler2D ps_s0;\nvarying vec4 vTexCoord0;\nvoid main()\n{\nvec2 uv = vTexCoord0.xy;\nvec4 c;\n" + b + "\ngl_FragColor = vec4(c.rgb, 1.0);\n}\n", ps.Length - 1, false, 0)).ToArray();
            return Write(name, ps, new[] { "ps_uniforms_vec4" }, shaders, techs.OfType<Tech>().ToArray());
        }

        static byte[] Model(string name, bool skinned, Param[] ps, Tech[] techs, params string[] psBodies)
        {
            string world = skinned ? "M(R_Bones + 4 * int(vs_v3.x + 0.5)) * vs_v4.x + M(R_Bones + 4 * int(vs_v3.y + 0.5)) * vs_v4.y + M(R_Bones + 4 * int(vs_v3.z + 0.5)) * vs_v4.z + M(R_Bones + 4 * int(vs_v3.w + 0.5)) * vs_v4.w" : "M(R_World)";
            string vs = "uniform vec4 posFixup;\nattribute vec4 vs_v0;\nattribute vec4 vs_v1;\nattribute vec4 vs_v2;\n" + (skinned ? "attribute vec4 vs_v3;\nattribute vec4 vs_v4;\n" : "")
                + "varying vec4 vTexCoord0;\nvarying vec4 vNormal;\nvarying float vDepth;\nmat4 M(int r) { return mat4(U[r], U[r + 1], U[r + 2], U[r + 3]); }\n"
                + "void main()\n{\nmat4 world = " + world + ";\ngl_Position = (vec4(vs_v0.xyz, 1.0) * world) * M(R_ViewProj);\nvNormal = vec4(vs_v1.xyz, 0.0) * world;\nvTexCoord0 = vs_v2;\nvDepth = gl_Position.z / gl_Position.w;\n" + Fixup + "}\n";
            int tex = Array.FindIndex(ps, p => p.Name == "Texture");
            // Only bodies that mention ps_s0 get a sampler, bound to the Texture parameter. If
            // there is no such parameter, FindIndex gives -1 and no sampler is written.
            var shaders = new[] { (true, vs, -1, skinned, 0) }.Concat(psBodies.Select(b => (false, b, b.Contains("ps_s0") ? tex : -1, false, 1))).ToArray();
            // Pixel shader indices are shifted by one because shader 0 is the shared vertex
            // shader.
            return Write(name, ps, new[] { "vs_uniforms_vec4", "ps_uniforms_vec4" }, shaders, techs.Select(t => t with { Ps = t.Ps + 1 }).ToArray());
        }

        /// <summary>
        /// A matrix takes Cols registers per element. Mat("Bones", 8) therefore reserves 8 × 4 =
        /// 32, Flt("SampleWeights", 0, 15) reserves 15, and a plain vector reserves 1.
        /// </summary>
        static int Registers(Param p) => Math.Max(1, p.Count) * (p.Class == 2 ? p.Cols : 1);

        // shaders: (is vertex shader, GLSL body, texture parameter of sampler ps_s0 or -1, skinned attributes, cbuffer)
        static byte[] Write(string name, Param[] ps, string[] cbuffers, (bool Vs, string Body, int Sampler, bool Skinned, int Cb)[] shaders, Tech[] techs)
        {
            var uniforms = ps.Where(p => p.Class != 3).ToArray();
            int[] offsets = new int[uniforms.Length];
            // Offsets pack the non-texture parameters back to back. For Static this gives World 0,
            // ViewProj 4, world_shadowViewProj 8, eyePosition 12, and so on. size is the total
            // register count, which is also the length of the declared uniform array.
            for (int i = 1; i < uniforms.Length; i++)
                offsets[i] = offsets[i - 1] + Registers(uniforms[i - 1]);
            int size = offsets[^1] + Registers(uniforms[^1]);
            string defines = string.Concat(uniforms.Select((p, i) => "#define R_" + p.Name + " " + offsets[i] + "\n"));

            var body = new MemoryStream();
            var w = new BinaryWriter(body);
            w.Write(cbuffers.Length);
            foreach (string cb in cbuffers)
            {
                w.Write(cb);
                w.Write((short)(size * 16));
                w.Write(uniforms.Length);
                for (int i = 0; i < uniforms.Length; i++)
                {
                    w.Write(Array.IndexOf(ps, uniforms[i]));
                    w.Write((ushort)(offsets[i] * 16));
                }
            }
            w.Write(shaders.Length);
            for (int s = 0; s < shaders.Length; s++)
            {
                var sh = shaders[s];
                string cb = cbuffers[sh.Cb];
                w.Write(sh.Vs);
                byte[] code = Encoding.ASCII.GetBytes("// Griffon stand-in " + name + " shader " + s + "\nuniform vec4 " + cb + "[" + size + "];\n#define U " + cb + "\n" + defines + sh.Body);
                w.Write(code.Length);
                w.Write(code);
                w.Write((byte)(sh.Sampler < 0 ? 0 : 1));
                if (sh.Sampler >= 0)
                {
                    w.Write(new byte[] { 0, 0, 0, 0 });
                    w.Write("ps_s0");
                    w.Write((byte)sh.Sampler);
                }
                w.Write((byte)1);
                w.Write((byte)sh.Cb);
                // Position0, Normal0, TextureCoordinate0 (+ BlendIndices0, BlendWeight0)
                byte[] usages = !sh.Vs ? new byte[0] : sh.Skinned ? new byte[] { 0, 3, 2, 6, 7 } : new byte[] { 0, 3, 2 };
                w.Write((byte)usages.Length);
                for (int a = 0; a < usages.Length; a++)
                {
                    w.Write("vs_v" + a);
                    w.Write(usages[a]);
                    w.Write((byte)0);
                    w.Write((short)0);
                }
            }
            w.Write(ps.Length);
            foreach (Param p in ps)
                WriteParam(w, p, p.Name);
            w.Write(techs.Length);
            foreach (Tech t in techs)
            {
                w.Write(t.Name);
                w.Write(0);
                w.Write(1);
                w.Write(t.Pass);
                w.Write(0);
                w.Write(t.Vs);
                w.Write(t.Ps);
                w.Write(new byte[3]);
            }
            byte[] bytes = body.ToArray();

            uint key = 2166136261;
            foreach (byte b in bytes)
                key = (key ^ b) * 16777619;
            var file = new MemoryStream();
            var f = new BinaryWriter(file);
            f.Write(Encoding.ASCII.GetBytes("MGFX"));
            f.Write((byte)10);
            f.Write((byte)0);
            f.Write(key);
            f.Write(bytes);
            f.Write(Encoding.ASCII.GetBytes("MGFX"));
            return file.ToArray();
        }

        static void WriteParam(BinaryWriter w, Param p, string name)
        {
            w.Write(p.Class);
            w.Write(p.Type);
            w.Write(name);
            w.Write("");
            w.Write(0);
            w.Write(p.Rows);
            w.Write(p.Cols);
            w.Write(p.Count);
            for (int i = 0; i < p.Count; i++)
                WriteParam(w, p with { Count = 0 }, "");
            w.Write(0);
            if (p.Count == 0 && p.Class != 3)
                foreach (float d in p.Def)
                    w.Write(d);
        }
    }
}
