/*
 * Renders each particle as a copy of a configured mesh placed in a shared PPMesh. Initialize
 * reserves a range sized to the mesh and keeps its vertex positions as a local template. It also
 * copies the mesh's indices, UVs, colors and normals once. OnUpdate transforms the template every
 * frame by a rotation, a per-axis scale and the node position, while SetUV and SetColor restyle
 * the reserved range. OnDead clears positions and colors so the particle vanishes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PP
{
    public class PPCustomMeshRenderer : PPRenderer
    {
        protected Mesh _mesh;
        /// <summary>
        /// Untransformed template positions; every OnUpdate reads from here, so transforms never
        /// build up in the mesh range.
        /// </summary>
        protected Vector3[] _meshVerts;
        protected Matrix4x4 _localMat; 
        protected Matrix4x4 _worldMat;
        /// <summary>
        /// Source UVs, kept so SetUV can remap them into a sub-rectangle of the texture.
        /// </summary>
        protected Vector2[] _oriUvs;
        protected float _meshScale = 1;

        public PPCustomMeshRenderer(PPRendererData data) : base(data)
        {
        }

        public override void Initialize(PPNode node)
        {
            base.Initialize(node);

            _mesh = _data.CustomMesh;
            // Reserves one vertex per mesh vertex and one index slot per triangle index.
            _vertSegment = node.ParticleMesh.GetVertices(_mesh.vertices.Length, _mesh.triangles.Length);

            _meshVerts = new Vector3[_mesh.vertices.Length];
            _mesh.vertices.CopyTo(_meshVerts, 0);

            _meshScale = _data.CustomMeshScale.GetValue(node.EmitterElapsedTime, node);

            InitSegment();
        }

        public void InitSegment()
        {
            PPMesh mesh = _vertSegment.Pool;
            int segmentStart = _vertSegment.IndexStart;
            int vertexStart = _vertSegment.VertStart;

            for (int i = 0; i < _meshVerts.Length; i++)
            {
                mesh.Vertices[vertexStart + i] = _meshVerts[i];
            }

            int[] indices = _mesh.triangles;
            for (int i = 0; i < _vertSegment.IndexCount; i++)
            {
                // Mesh indices are local to the mesh, so each is offset by the start of this
                // particle's vertices in the shared buffer.
                mesh.Indices[i + segmentStart] = indices[i] + vertexStart;
            }

            _oriUvs = _mesh.uv;
            for (int i = 0; i < _oriUvs.Length; i++)
            {
                mesh.UVs[i + vertexStart] = _oriUvs[i];
            }

            // Colors and normals are copied only as far as the mesh provides them; a mesh without
            // them leaves those slots as they were.
            Color[] colors = _mesh.colors;
            for (int i = 0; i < colors.Length; i++)
            {
                mesh.Colors[i + vertexStart] = colors[i];
            }

            Vector3[] normals = _mesh.normals;
            for (int i = 0; i < normals.Length; i++)
            {
                mesh.Normals[i + vertexStart] = normals[i];
            }

            mesh.NormalChanged = true;
        }

        protected void ResetSegment()
        {
            PPMesh mesh = _vertSegment.Pool;
            int vertexStart = _vertSegment.VertStart;

            for (int i = 0; i < _vertSegment.VertCount; i++)
            {
                mesh.Vertices[vertexStart + i] = Vector3.zero;
                // Zero positions collapse every triangle, and clear colors make any remnant
                // transparent.
                mesh.Colors[vertexStart + i] = Color.clear;
            }

            _vertSegment.Pool.ColorChanged = true;
        }

        public override void OnRebirth()
        {
            base.OnRebirth();

            _meshScale = _data.CustomMeshScale.GetValue(_node.EmitterElapsedTime, _node);
        }

        public override void OnDead()
        {
            ResetSegment();
        }

        public override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);

            Quaternion rot = Quaternion.identity;

            // Turns the mesh's up axis toward the travel direction. World simulation uses the
            // world-space direction; otherwise the local direction is used, rotated by the
            // emitter's client rotation.
            if (_data.CustomMeshInheritDirection) 
            {
                if (_node.Layer.SimulationSpace == PPLayer.ESimulationSpace.World) {
                    rot = Quaternion.FromToRotation(Vector3.up, _node.TransformedDirection);
                } else {
                    rot = _node.Emitter.ClientRot * Quaternion.FromToRotation(Vector3.up, _node.Direction);
                }
            } 

            // respect client parent node absolute rotation mode
            if (_node.Layer.SimulationSpace == PPLayer.ESimulationSpace.World && _data.CustomMeshInheritRotation) {
                // With world simulation and inherit rotation, the client's rotation is applied
                // outermost, after the direction turn.
                rot = _node.Emitter.ClientRotAlways * rot;
            }

            // Spin by the node's rotation about the configured axis is applied innermost, before
            // the direction turn.
            Quaternion angleAxis = Quaternion.AngleAxis(_node.Rotation, _data.CustomMeshRotationAxis);
            Vector3 scale = Vector3.one;
            // x and z share the horizontal scale, and y takes the vertical scale; all three are
            // then multiplied by _meshScale.
            scale.x = scale.z = _node.OriScaleX * _node.ScaleX;
            scale.y = _node.OriScaleY * _node.ScaleY;
            _localMat.SetTRS(Vector3.zero, rot * angleAxis, scale * _meshScale);
            _worldMat.SetTRS(_node.Position, Quaternion.identity, Vector3.one);

            // Local rotation and scale are applied first, then the translation to the node
            // position.
            Matrix4x4 mat = _worldMat * _localMat;

            PPMesh mesh = _vertSegment.Pool;
            for (int i = _vertSegment.VertStart; i < _vertSegment.VertStart + _vertSegment.VertCount; i++)
            {
                mesh.Vertices[i] = mat.MultiplyPoint3x4(_meshVerts[i - _vertSegment.VertStart]);
            }
        }

        public override void SetColor(Color color)
        {
            PPMesh mesh = _vertSegment.Pool;
            int vertexStart = _vertSegment.VertStart;

            for (int i = 0; i < _vertSegment.VertCount; i++)
            {
                mesh.Colors[vertexStart + i] = color;
            }

            (_vertSegment.Pool).ColorChanged = true;
        }

        public override void SetUV(Vector2 start, Vector2 dm)
        {
            PPMesh mesh = _vertSegment.Pool;
            int vertexStart = _vertSegment.VertStart;

            for (int i = 0; i < _oriUvs.Length; i++)
            {
                // Maps each source UV into the rectangle at start with size dm; for example, uv
                // (0.5, 1), start (0.25, 0) and dm (0.25, 0.5) give (0.375, 0.5).
                Vector2 mappedUV = start + Vector2.Scale(_oriUvs[i], dm);
                mesh.UVs[i + vertexStart] = mappedUV;
            }

            (_vertSegment.Pool).UVChanged = true;
        }
    }
} // namespace PP
