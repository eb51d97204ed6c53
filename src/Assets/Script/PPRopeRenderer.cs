/*
 * Builds a camera-facing ribbon for a rope-shaped particle node inside a shared PPMesh. Each of
 * the RopeElementCount points writes three vertices (left edge, centre, right edge) into a
 * reserved slice of that mesh, and each pair of neighbouring points is joined by four triangles.
 * Initialize must run first: it reserves the slice, creates the points and writes the index
 * pattern once. OnRebirth then samples the rope's width, length, normal and wave speed. OnUpdate
 * re-places the points along the node's direction with a sideways offset and rewrites positions,
 * colours and UVs, while OnDead collapses the rope to one invisible point.
 */
using System.Collections.Generic;
using UnityEngine;
using PP;

namespace PP
{
    public class PPRopeRenderer : PPRenderer
    {
        /// <summary>
        /// One point on the rope; instances are created once and their fields are overwritten in
        /// place on every update.
        /// </summary>
        public class Element
        {
            public Vector3 Position;
            public float Width;

            public Element(Vector3 position, float width)
            {
                Position = position;
                Width = width;
            }

            public Element()
            {

            }
        }

        protected List<Element> _ElementList;

        public List<Element> ElementList { get { return _ElementList; } }

        protected float _elemWidth;

        protected float _ropeLen;

        protected Vector3 _normal;

        protected float _waveSpeed;

        private float _elapsedTime;

        public PPRopeRenderer(PPRendererData data) : base(data)
        {
        }

        public override void Initialize(PPNode node)
        {
            base.Initialize(node);
            // Reserves three vertices per element and twelve indices per segment; for 5 elements
            // that is 15 vertices and 4 * 12 = 48 indices. InitElements and InitIndices both rely
            // on this slice and on _node, so base.Initialize and this call must come first.
            _vertSegment = node.ParticleMesh.GetVertices((_data.RopeElementCount) * 3, (_data.RopeElementCount - 1) * 4 * 3);
            // Widths take whatever _elemWidth holds at this point; OnRebirth samples it and writes
            // it into every element.
            InitElements();
            InitIndices();
        }

        public override void OnDead()
        {
            // Stacking every point on one position gives zero-length tangents, so the ribbon has
            // no area, and the clear colour hides it as well.
            for (int i = 0; i < _data.RopeElementCount; i++)
            {
                _ElementList[i].Position = _node.ClientPos;
            }
            UpdateVertices(Color.clear);
        }

        public override void OnRebirth()
        {
            base.OnRebirth();
            // Each value is sampled once at the emitter's current time, so it stays fixed for the
            // node's whole life until the next rebirth.
            _elemWidth = _data.RopeWidth.GetValue(_node.EmitterElapsedTime, null);
            _ropeLen = _data.RopeLength.GetValue(_node.EmitterElapsedTime, null);
            _normal = _data.RopeNormal.GetValue(_node.EmitterElapsedTime);
            _waveSpeed = _data.RopeWaveSpeed.GetValue(_node.EmitterElapsedTime, null);
            for (int i = 0; i < _data.RopeElementCount; i++)
            {
                _ElementList[i].Position = _node.Position;
                _ElementList[i].Width = _elemWidth;
            }
            _elapsedTime = 0;
        }

        public override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);
            UpdateElements(deltaTime);
            UpdateVertices(_node.Color);
        }

        private void InitElements()
        {
            _ElementList = new List<Element>(_data.RopeElementCount);
            for (int i = 0; i < _data.RopeElementCount; i++)
            {
                _ElementList.Add(new Element(_node.Position, _elemWidth));
            }
        }

        /// <summary>
        /// The sideways direction is the cross product of the travel direction and the
        /// emitter-rotated normal, so it is perpendicular to both.
        /// </summary>
        private Vector3 GetOffset(int index, float deltaTime)
        {
            Vector3 dirNormalized = _node.TransformedDirection;
            Vector3 nomalVec = Vector3.Cross(dirNormalized, _node.Emitter.ClientRotAlways * _normal);

            // This is the element's fraction along the rope; index 2 of 5 elements gives 2 / 4 =
            // 0.5.
            float percentage = (float)index / (float)(_data.RopeElementCount - 1);

            Vector3 offset = Vector3.zero;
            if (_data.RopeType == PPRendererData.ERopeType.Swing)
            {
                // Subtracting waveSpeed times elapsed time slides the curve along the rope. With
                // speed 2 after 0.25 s, the element at 0.5 samples the curve at 0, which makes the
                // wave appear to travel.
                offset = nomalVec.normalized * _data.RopeSwing.Evaluate((percentage - _waveSpeed * _node.ElapsedTime), _node) * _data.RopeAmplitude.GetValue(_node);
            }
            else
            {
                offset = nomalVec.normalized * _data.RopeAmplitude.GetValue(_node) * _data.RopeOffsetAdjust.Evaluate(percentage);
            }

            float factor = 1;
            // When per-element control is on, RopeSwingAdjust also scales the offset by position
            // along the rope, for example to damp one end.
            if (_data.RopeControlElement)
            {
                float t = (float)index / (float)(_ElementList.Count - 1);
                factor = _data.RopeSwingAdjust.EvaluateByT(t);
            }

            return offset * factor;
        }

        private void UpdateElements(float deltaTime)
        {
            Vector3 dirNormalized = _node.TransformedDirection;
            // This is the spacing between neighbouring elements: a length of 4 at unit scales over
            // 5 elements gives 4 / 4 = 1 per segment.
            float distance = _ropeLen * _node.OriScaleY * _node.ScaleY / (_ElementList.Count - 1);

            // Pinned ends are skipped by the loops and placed separately below, so they receive no
            // offset.
            int start = _data.RopeFixStartElement ? 1 : 0;
            int end = _data.RopeFixEndElement ? _ElementList.Count - 1 : _ElementList.Count;

            if (_data.RopeType == PPRendererData.ERopeType.Noise)
            {

                _elapsedTime += deltaTime;
                // Noise mode recomputes positions only after more than 1 / RopeNoiseFPS seconds
                // have built up (0.1 s at 10 FPS). In between, the rope holds still, which gives a
                // stepped look, and the reset to zero discards any leftover time.
                if (_elapsedTime > 1.0f / _data.RopeNoiseFPS.GetValue(_node))
                {

                    for (int i = start; i < end; i++)
                    {
                        _ElementList[i].Position = _node.Position + dirNormalized.normalized * distance * i + GetOffset(i, deltaTime);
                    }

                    _elapsedTime = 0;
                }
            }
            else
            {
                for (int i = start; i < end; i++)
                {
                    _ElementList[i].Position = _node.Position + dirNormalized.normalized * distance * i + GetOffset(i, deltaTime);
                }
            }

            if (_data.RopeFixStartElement)
            {
                Element startElem = _ElementList[0];
                startElem.Position = _node.Position;
            }

            if (_data.RopeFixEndElement)
            {
                Element endElem = _ElementList[_ElementList.Count - 1];
                // The pinned end sits at the full scaled rope length along the direction, matching
                // where an unoffset last element would lie.
                endElem.Position = _node.Position + dirNormalized.normalized * _ropeLen * _node.OriScaleY * _node.ScaleY;

            }
        }

        private void UpdateVertices(Color color)
        {
            PPMesh mesh = _vertSegment.Pool;
            for (int i = 0; i < _data.RopeElementCount; i++)
            {
                int vertStart = _vertSegment.VertStart + i * 3;
                Vector3 dir = Vector3.zero;
                float progress = (float)i / (float)(_data.RopeElementCount - 1);

                Element elem = _ElementList[i];
                Vector3 pos = elem.Position;


                // The tangent uses a one-sided difference at the two ends and a central difference
                // for interior points.
                if (i == 0)
                {
                    Vector3 preElem = _ElementList[i + 1].Position;
                    dir = preElem - pos;
                }
                else if (i == _data.RopeElementCount - 1)
                {
                    Vector3 afterElem = _ElementList[i - 1].Position;
                    dir = pos - afterElem;
                }
                else
                {
                    Vector3 afterElem = _ElementList[i + 1].Position;
                    Vector3 preElem = _ElementList[i - 1].Position;
                    dir = afterElem - preElem;
                }

                float widthFactor = 1;
                Color c = color;
                if (_data.RopeControlElement)
                {
                    widthFactor = _data.RopeWidthAdjust.EvaluateByT(progress);
                    c = _data.RopeGradient.Evaluate(progress) * color;
                }

                // Element positions are scaled by the manager's scale before the camera vector is
                // taken.
                Vector3 centerV2LookAtPosV = Vector3.one * _node.Layer.Manager.Scale;

                Vector3 centerV2Cam = _node.Layer.MyCamera.transform.position - Vector3.Scale(pos, centerV2LookAtPosV);
                // Crossing the tangent with the view vector gives a width direction perpendicular
                // to both, which keeps the ribbon facing the camera.
                Vector3 offsetNor = Vector3.Cross(dir, centerV2Cam);
                offsetNor.Normalize();
                // The width is halved because it is applied once on each side of the centre.
                offsetNor *= widthFactor * elem.Width * _node.OriScaleX * _node.ScaleX * 0.5f;

                Vector3 v1 = pos - offsetNor;
                Vector3 v2 = pos + offsetNor;

                Vector2 uv = Vector2.zero;

                // The three vertices take u at 0, 0.5 and 1 of UVDimension.x; v grows with
                // progress so the texture stretches along the rope.
                mesh.Vertices[vertStart] = v1;
                mesh.Colors[vertStart] = c;
                uv.x = _node.UVStart.x;
                float uvOffset = _node.UVDimension.y * progress;
                uv.y = _node.UVStart.y + uvOffset;
                mesh.UVs[vertStart] = uv;

                mesh.Vertices[vertStart + 1] = pos;
                mesh.Colors[vertStart + 1] = c;
                uv.x = _node.UVStart.x + _node.UVDimension.x * 0.5f;
                uv.y = _node.UVStart.y + uvOffset;
                mesh.UVs[vertStart + 1] = uv;

                mesh.Vertices[vertStart + 2] = v2;
                mesh.Colors[vertStart + 2] = c;
                uv.x = _node.UVStart.x + _node.UVDimension.x;
                uv.y = _node.UVStart.y + uvOffset;
                mesh.UVs[vertStart + 2] = uv;
            }

            // The UV and colour flags are raised because those arrays are rewritten on every call.
            _vertSegment.Pool.UVChanged = true;
            _vertSegment.Pool.ColorChanged = true;
        }

        /// <summary>
        /// The topology never changes, so these indices are written once at initialisation rather
        /// than every frame.
        /// </summary>
        private void InitIndices()
        {
            PPMesh mesh = _vertSegment.Pool;
            for (int i = 0; i < _data.RopeElementCount - 1; i++)
            {
                int vertStart = _vertSegment.VertStart + i * 3;
                int vertStart2 = _vertSegment.VertStart + (i + 1) * 3;
                // Each segment is two quads, left edge to centre and centre to right edge, and
                // each quad is two triangles, which gives 12 indices per segment.
                int indexStart = _vertSegment.IndexStart + i * 12;
                mesh.Indices[indexStart] = vertStart2;
                mesh.Indices[indexStart + 1] = vertStart2 + 1;
                mesh.Indices[indexStart + 2] = vertStart;

                mesh.Indices[indexStart + 3] = vertStart2 + 1;
                mesh.Indices[indexStart + 4] = vertStart + 1;
                mesh.Indices[indexStart + 5] = vertStart;

                mesh.Indices[indexStart + 6] = vertStart2 + 1;
                mesh.Indices[indexStart + 7] = vertStart2 + 2;
                mesh.Indices[indexStart + 8] = vertStart + 1;

                mesh.Indices[indexStart + 9] = vertStart2 + 2;
                mesh.Indices[indexStart + 10] = vertStart + 2;
                mesh.Indices[indexStart + 11] = vertStart + 1;

            }

            mesh.IndiceChanged = true;
        }

    }
}
