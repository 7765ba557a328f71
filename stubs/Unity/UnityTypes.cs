// Stand-in for the Unity engine's values, renderers, compute shaders, input and attributes (UnityEngine), as the scripts
// call them. Nothing is drawn and there is no GPU: renderers keep what they are given and Dispatch runs nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Quaternion
    {
        /// <summary>
        /// Gives the default all-zero value whatever the angles, unlike Unity, which returns the
        /// rotation those Euler angles describe.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => default;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color red => new Color(1, 0, 0);
        public static Color blue => new Color(0, 0, 1);
        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Abs(float f) => Math.Abs(f);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Clamp01(float f) => Math.Clamp(f, 0, 1);
        public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material() { }
        public Material(Material source) => color = source.color;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public int[] triangles;
        public Vector2[] uv;
        /// <summary>
        /// Both recalculations do nothing here, unlike Unity, which computes normals and bounds
        /// from the vertices and triangles.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        Material own;
        public Material sharedMaterial;
        // As in Unity, material is this renderer's own copy of the shared material.
        public Material material => own ??= sharedMaterial != null ? new Material(sharedMaterial) : new Material();

        internal override Component Copy()
        {
            var r = (Renderer)base.Copy();
            r.own = null;
            return r;
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        /// <summary>
        /// The position is dropped here, unlike Unity, which stores it as that point of the line.
        /// </summary>
        public void SetPosition(int index, Vector3 position) { }
    }

    public class ComputeShader : Object
    {
        readonly List<string> kernels;
        readonly Dictionary<string, ComputeBuffer> buffers = new Dictionary<string, ComputeBuffer>();

        // Not Unity's API: Unity loads the asset; here the host hands in the .compute file's text.
        public ComputeShader(string source) =>
            kernels = Regex.Matches(source, @"#pragma\s+kernel\s+(\w+)").Select(m => m.Groups[1].Value).ToList();

        public int FindKernel(string name) =>
            kernels.Contains(name) ? kernels.IndexOf(name) : throw new ArgumentException($"Kernel '{name}' not found.");

        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) =>
            buffers[name] = buffer ?? throw new ArgumentNullException(nameof(buffer));

        /// <summary>
        /// The value is ignored here, unlike Unity, which sets the shader's integer variable.
        /// </summary>
        public void SetInt(string name, int value) { }
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }

    public class ComputeBuffer
    {
        readonly byte[] data;
        bool released;

        public ComputeBuffer(int count, int stride) => data = new byte[count * stride];

        public void SetData(Array values) => Buffer.BlockCopy(values, 0, Live(), 0, Buffer.ByteLength(values));
        public void SetData<T>(List<T> values) => SetData(values.ToArray());
        public void GetData(Array values) => Buffer.BlockCopy(Live(), 0, values, 0, Buffer.ByteLength(values));
        public void Release() => released = true;

        byte[] Live() => released ? throw new InvalidOperationException("The ComputeBuffer has been released.") : data;
    }

    public class Camera : Component
    {
        // The camera made last stands for the one tagged MainCamera.
        public static Camera main { get; private set; }
        public Camera() => main = this;
    }

    public static class Input
    {
        /// <summary>
        /// An axis not in Engine.axes gives 0 here, unlike Unity, which throws for an axis that is
        /// not set up.
        /// </summary>
        public static float GetAxis(string axisName) => Engine.axes.TryGetValue(axisName, out var v) ? v : 0;
    }

    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "Assets", "StreamingAssets");
    }

    public class TextAsset : Object { }

    public class AudioSource : Component
    {
        // No audio here: nothing plays.
        public bool isPlaying => false;
    }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class Space : Attribute { }
    public class Header : Attribute { public Header(string header) { } }
    public class Range : Attribute { public Range(float min, float max) { } }
}
