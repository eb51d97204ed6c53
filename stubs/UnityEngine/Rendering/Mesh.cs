// Stand-in for UnityEngine.Mesh (Unity engine): a plain data container of vertex streams and triangles.
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        Vector4[] _tangents = new Vector4[0];
        Vector2[] _uv = new Vector2[0];
        Color[] _colors = new Color[0];
        int[] _triangles = new int[0];

        public Mesh() { name = ""; }

        // Setters copy the caller's array (as Unity does); getters hand out the stored array.
        public Vector3[] vertices { get { return _vertices; } set { _vertices = Copy(value); } }
        public Vector3[] normals { get { return _normals; } set { _normals = Copy(value); } }
        public Vector4[] tangents { get { return _tangents; } set { _tangents = Copy(value); } }
        public Vector2[] uv { get { return _uv; } set { _uv = Copy(value); } }
        public Color[] colors { get { return _colors; } set { _colors = Copy(value); } }
        /// <summary>
        /// Any triangle array is stored as given, while Unity rejects one whose length is not a
        /// multiple of three or whose indices pass the vertex count.
        /// </summary>
        public int[] triangles { get { return _triangles; } set { _triangles = Copy(value); } }
        public int vertexCount { get { return _vertices.Length; } }
        public Bounds bounds { get; set; }
        public bool isDynamic { get; private set; }

        public void MarkDynamic() { isDynamic = true; }

        public void Clear()
        {
            _vertices = new Vector3[0]; _normals = new Vector3[0]; _tangents = new Vector4[0];
            _uv = new Vector2[0]; _colors = new Color[0]; _triangles = new int[0];
            bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        internal void CopyFrom(Mesh m)
        {
            vertices = m._vertices; normals = m._normals; tangents = m._tangents;
            uv = m._uv; colors = m._colors; triangles = m._triangles; bounds = m.bounds;
        }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
    }
}
