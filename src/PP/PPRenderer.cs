/*
 * Base for per-particle renderers: it holds the owning node, the shared renderer settings and the
 * range of a PPMesh the particle draws into. Subclasses reserve that range in Initialize and fill
 * it. The base re-applies the node's original UV and color on rebirth, and its current ones during
 * updates, through the virtual SetUV and SetColor.
 */
using UnityEngine;

namespace PP
{
    public class PPRenderer
    {
        protected PPNode _node;
        protected PPRendererData _data;

        public PPRenderer(PPRendererData data)
        {
            _data = data;
        }

        /// <summary>
        /// Range inside a shared PPMesh; it stays unset until a subclass's Initialize reserves one.
        /// </summary>
        protected PPMesh.VertexSegment _vertSegment;
        public PPMesh.VertexSegment VertSegment
        {
            get { return _vertSegment; }
            set { _vertSegment = value; }
        }

        public PPRendererData Data
        {
            get { return _data; }
        }

        public virtual void Initialize(PPNode node)
        {
            _node = node;
        }

        public virtual void OnDead()
        {
        }

        public virtual void OnRebirth()
        {
            // Restores the node's starting UV rectangle and color so a recycled particle does not
            // keep the previous life's values.
            SetUV(_node.OriUVStart, _node.OriUVDimension);
            SetColor(_node.OriColor);
        }

        public virtual void OnUpdate(float deltaTime)
        {
            // UV and color are rewritten only when a modifier can change them or the node has a
            // kill callback; otherwise the rebirth values stay.
            if (_node.Layer.GetModifier(NodeModifierData.EType.UV) != null
                || _node._killCallback != null)
            {
                SetUV(_node.UVStart, _node.UVDimension);
            }

            if (_node.Layer.GetModifier(NodeModifierData.EType.Color) != null
                || _node._killCallback != null)
            {
                SetColor(_node.Color);
            }
        }

        public virtual void SetUV(Vector2 start, Vector2 dm)
        {

        }

        public virtual void SetColor(Color color)
        {

        }

        public virtual void SetTangents(Vector4 tangents)
        {
            PPMesh mesh = _vertSegment.Pool;
            // Tangents and normals are written only when the mesh uses the advanced shader.
            if (!mesh.UseAdvanceShader)
            {
                return;
            }

            int vertexStart = _vertSegment.VertStart;
            int vertexCount = _vertSegment.VertCount;
            for (int i = vertexStart; i < vertexStart + vertexCount; i++)
            {
                mesh.Tangents[i] = tangents;
            }

            mesh.TangentsChanged = true;
        }

        public virtual void SetNormal(Vector3 normal)
        {
            PPMesh mesh = _vertSegment.Pool;
            if (!mesh.UseAdvanceShader)
            {
                return;
            }

            int vertexStart = _vertSegment.VertStart;
            int vertexCount = _vertSegment.VertCount;
            for (int i = vertexStart; i < vertexStart + vertexCount; i++)
            {
                mesh.Normals[i] = normal;
            }

            mesh.NormalChanged = true;
        }
    }
} // namespace PP
