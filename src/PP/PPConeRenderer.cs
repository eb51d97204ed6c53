/*
 * Builds a cone-shaped band for one particle inside a shared PPMesh: a base ring and a top ring of
 * ConeSegment + 1 vertices each, joined by two triangles per segment. Initialize reserves the
 * vertex and index range and writes the fixed indices once. OnRebirth samples direction, size and
 * flare angle from the emitter time. Each OnUpdate rebuilds the local rings, then scales, rotates
 * and translates them into the node's place. OnDead collapses every vertex to the origin so the
 * band draws nothing until rebirth.
 */
using UnityEngine;

namespace PP
{
    public class PPConeRenderer : PPRenderer
    {
        /// <summary>
        /// Total vertices in both rings, (ConeSegment + 1) * 2; for example, 4 segments give 10.
        /// </summary>
        protected int _numVerts;
        /// <summary>
        /// Degrees between neighbouring ring vertices, 360 / ConeSegment; 4 segments give 90.
        /// </summary>
        protected float _segmentAngle;

        /// <summary>
        /// Local-space ring positions before scale, rotation and translation; _vertsTemp holds the
        /// transformed copy that is written into the mesh.
        /// </summary>
        protected Vector3[] _verts;
        protected Vector3[] _vertsTemp;

        protected Vector3 _coneDirection;
        protected Vector2 _coneSize;
        protected float _coneAngle;

        public PPConeRenderer(PPRendererData data) : base(data)
        {
        }

        public override void Initialize(PPNode node)
        {
            base.Initialize(node);

            // One extra vertex per ring closes the seam at 360° with its own UV, and each segment
            // needs six indices for its two triangles.
            _vertSegment = node.ParticleMesh.GetVertices((_data.ConeSegment + 1) * 2, _data.ConeSegment * 6);

            InitVerts();
        }

        public override void OnRebirth()
        {
            base.OnRebirth();

            // Sampled once per life; only a curve-type ConeAngle is re-evaluated per vertex in
            // UpdateVerts.
            _coneDirection = _data.ConeDirection.GetValue(_node.Emitter.ElapsedTime);
            _coneSize = _data.ConeSize.GetValue(_node.EmitterElapsedTime);
            _coneAngle = _data.ConeAngle.GetValue(_node.EmitterElapsedTime);
        }

        public override void OnDead()
        {
            // Zeroed vertices make every triangle degenerate, which hides the dead particle
            // without releasing its mesh range.
            ResetVerts();
        }

        public override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);

            Transform();
        }

        public override void SetColor(Color color)
        {
            PPMesh mesh = _vertSegment.Pool;
            int vertexStart = _vertSegment.VertStart;

            for (int i = 0; i < _numVerts; i++)
            {
                mesh.Colors[vertexStart + i] = color;
            }

            (_vertSegment.Pool).ColorChanged = true;
        }

        public override void SetUV(Vector2 start, Vector2 dm)
        {
            PPMesh mesh = _vertSegment.Pool;
            int vertexStart = _vertSegment.VertStart;

            // u advances evenly per segment; with dm.x 1 and 4 segments the ring vertices get u 0,
            // 0.25, 0.5, 0.75 and 1.
            float dmx = dm.x / _data.ConeSegment;

            for (int i = 0; i < (_data.ConeSegment + 1); i++)
            {
                mesh.UVs[vertexStart + i] = start;
                mesh.UVs[vertexStart + i].x += i * dmx;
            }

            // The top ring repeats the base ring's u values, shifted by dm.y in v.
            for (int i = (_data.ConeSegment + 1); i < _numVerts; i++)
            {
                mesh.UVs[vertexStart + i] = start + Vector2.up * dm.y;
                mesh.UVs[vertexStart + i].x += (i - _data.ConeSegment - 1) * dmx;
            }

            (_vertSegment.Pool).UVChanged = true;
        }

        public void Transform()
        {
            UpdateVerts();
            
            // Local rings are built around +Y, so this turns the cone's axis onto _coneDirection.
            Quaternion rot = Quaternion.FromToRotation(Vector3.up, _coneDirection);

            if (_data.ConeInheritDirection)
            {
                Quaternion worldRot = Quaternion.FromToRotation(Vector3.up, _node.TransformedDirection);

                // _coneDirection is first turned by the node's heading, so the cone follows the
                // particle's travel direction.
                rot = Quaternion.FromToRotation(Vector3.up, worldRot * _coneDirection);
            }

            for (int i = 0; i < (_data.ConeSegment + 1); i++)
            {
                _vertsTemp[i] = _verts[i] * _node.ScaleX;
                _vertsTemp[i] = rot * _vertsTemp[i];
                _vertsTemp[i] = _vertsTemp[i] + _node.Position;
            }

            // On the top ring, ScaleX widens the ring while ScaleY alone sets its height.
            for (int i = (_data.ConeSegment + 1); i < _numVerts; i++)
            {
                _vertsTemp[i] = _verts[i] * _node.ScaleX;
                _vertsTemp[i].y = _verts[i].y * _node.ScaleY;
                _vertsTemp[i] = rot * _vertsTemp[i];
                _vertsTemp[i] = _vertsTemp[i] + _node.Position;
            }

            PPMesh mesh = _vertSegment.Pool;
            int vertexStart = _vertSegment.VertStart;

            for (int i = 0; i < _numVerts; i++)
            {
                mesh.Vertices[vertexStart + i] = _vertsTemp[i];
            }
        }

        void UpdateVerts()
        {
            Vector3 forward = Vector3.forward * _coneSize.x;

            // Base ring: a forward vector of length _coneSize.x, turned about Y by the node's
            // rotation plus i segment steps.
            for (int i = 0; i < _numVerts / 2; i++)
            {
                _verts[i] = Quaternion.Euler(0, (_node.Rotation + _segmentAngle * i), 0) * forward;
            }

            for (int i = _numVerts / 2; i < _numVerts; i++)
            {
                // Each top vertex starts directly above its base vertex, at height _coneSize.y.
                _verts[i] = _verts[i - _numVerts / 2] + Vector3.up * _coneSize.y;

                float coneAngle = _coneAngle;

                if (_data.ConeAngle.Type == DFloat.ETypes.Curve)
                {
                    coneAngle = _data.ConeAngle.GetValue(_node);
                }

                // Turns the top vertex's direction toward its base vertex by coneAngle degrees
                // while keeping its length, which tilts the top ring to form the flare.
                _verts[(i)] = Vector3.RotateTowards(_verts[i], _verts[(i - _numVerts / 2)], coneAngle * Mathf.Deg2Rad, 0);
            }

        }

        void InitVerts()
        {
            _numVerts = (_data.ConeSegment + 1) * 2;
            _segmentAngle = 360f / _data.ConeSegment;

            _verts = new Vector3[_numVerts];
            _vertsTemp = new Vector3[_numVerts];

            UpdateVerts();

            PPMesh mesh = _vertSegment.Pool;
            int segmentStart = _vertSegment.IndexStart;
            int vertexStart = _vertSegment.VertStart;

            // Segment i gets triangles (top i, top i+1, base i) and (top i+1, base i+1, base i);
            // top i sits ConeSegment + 1 slots after base i.
            for (int i = 0; i < _data.ConeSegment; i++)
            {
                int indice = segmentStart + i * 6;
                int vi = vertexStart + i;

                mesh.Indices[indice + 0] = vi + _data.ConeSegment + 1;
                mesh.Indices[indice + 1] = vi + _data.ConeSegment + 2;
                mesh.Indices[indice + 2] = vi + 0;

                mesh.Indices[indice + 3] = vi + _data.ConeSegment + 2;
                mesh.Indices[indice + 4] = vi + 1;
                mesh.Indices[indice + 5] = vi + 0;

                // The range starts zeroed, so nothing shows before the first Transform.
                mesh.Vertices[vi + _data.ConeSegment + 1] = Vector3.zero;
                mesh.Vertices[vi + _data.ConeSegment + 2] = Vector3.zero;
                mesh.Vertices[vi + 0] = Vector3.zero;
                mesh.Vertices[vi + 1] = Vector3.zero;
            }
        }

        void ResetVerts()
        {
            PPMesh mesh = _vertSegment.Pool;
            int vertexStart = _vertSegment.VertStart;

            for (int i = 0; i < _data.ConeSegment; i++)
            {
                int vi = vertexStart + i;

                mesh.Vertices[vi + _data.ConeSegment + 1] = Vector3.zero;
                mesh.Vertices[vi + _data.ConeSegment + 2] = Vector3.zero;
                mesh.Vertices[vi + 0] = Vector3.zero;
                mesh.Vertices[vi + 1] = Vector3.zero;
            }
        }
    }
} // namespace PP
