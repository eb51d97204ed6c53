// Stand-in for UnityEngine.Graphics and MaterialPropertyBlock (Unity engine): DrawMesh records the call in this
// frame's draw list (Graphics.DrawCalls, emptied at the start of every frame) instead of drawing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
    }

    public static class Graphics
    {
        public struct DrawCall
        {
            public Mesh mesh;
            public Matrix4x4 matrix;
            public Material material;
            public int layer;
            public Camera camera;
            public int submeshIndex;
        }

        // The draw calls made during the current (last stepped) frame.
        public static readonly List<DrawCall> DrawCalls = new List<DrawCall>();

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex,
            MaterialPropertyBlock properties, bool castShadows, bool receiveShadows)
        {
            DrawCalls.Add(new DrawCall { mesh = mesh, matrix = matrix, material = material, layer = layer, camera = camera, submeshIndex = submeshIndex });
        }
    }
}
