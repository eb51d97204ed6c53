/*
 * Draws a particle's trail as a ribbon along a smoothed path of the particle's recent positions. A
 * snapshot list keeps a live head at index 0 and newer recorded samples from index 1 onward.
 * Samples are taken at a fixed rate, capped by a maximum element count, and entries dropped from
 * the tail go back to a pool. Each recorded sample copies the snapshot positions into spline
 * control points, resamples the spline at Granularity evenly spaced lengths, and writes two
 * vertices per sample into a shared mesh segment. Initialize must run first, because it reserves
 * that segment and writes the fixed triangle indices; OnRebirth resets the path.
 */
using System.Collections.Generic;
using UnityEngine;
using PP;

namespace PP
{
    public class PPShrinkTrailRenderer : PPRenderer
    {
        /// <summary>
        /// One sampled trail point. Its Width is stored when it is recorded, but each vertex pair's
        /// width is computed from the node's current scale.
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

        /// <summary>
        /// Recycles Element instances dropped from the tail, so steady sampling does not allocate
        /// new ones. Its size is the spline granularity.
        /// </summary>
        protected PPObjectPool<Element> _elementPool;

        /// <summary>
        /// Index 0 is the head, moved to the node's position on every update. Index 1 is the newest
        /// recorded sample and the last entry is the oldest. The list never holds more than
        /// _MaxElement entries.
        /// </summary>
        protected List<Element> _snapshotList = new List<Element>();

        protected PPSpline _spline = new PPSpline();

        /// <summary>
        /// Upper bound on snapshots and the number of spline control points. Below 3, OnUpdate does
        /// nothing after the base update.
        /// </summary>
        protected int _MaxElement = 10;

        /// <summary>
        /// Seconds between recorded samples; for example, ShrinkTrailFPS of 20 gives 0.05 s.
        /// </summary>
        public float UpdateInterval { get { return 1f / _data.ShrinkTrailFPS; } }

        protected float _elapsedTime;

        /// <summary>
        /// Emitter position at the last rebirth or sync, used to measure how far the emitter has
        /// moved since.
        /// </summary>
        protected Vector3 _lastClientPos;

        /// <summary>
        /// Base trail width sampled at rebirth. For each vertex pair it is multiplied by the node
        /// scales and, optionally, by the width curve.
        /// </summary>
        protected float _oriTrailWidth;

        public PPShrinkTrailRenderer(PPRendererData data) : base(data)
        {
        }

        /// <summary>
        /// Fills the spline with _MaxElement control points, all at one position, so the trail
        /// starts collapsed. Control points beyond the current snapshot count keep this position
        /// until a later snapshot overwrites them.
        /// </summary>
        private void InitSpline(Vector3 oriPos)
        {
            _spline.Granularity = _data.ShrinkTrailGranularity;
            _spline.Clear();
            for (int i = 0; i < _MaxElement; i++)
            {
                _spline.AddControlPoint(oriPos, Vector3.up);
            }
        }

        /// <summary>
        /// Copies snapshot i into control point i, so there must be at least as many control points
        /// as snapshots; OnUpdate checks this before calling.
        /// </summary>
        private void RefreshSpline()
        {
            for (int i = 0; i < _snapshotList.Count; i++)
            {
                _spline.ControlPoints[i].Position = _snapshotList[i].Position;
            }

            _spline.RefreshSpline();
        }

        public override void Initialize(PPNode node)
        {
            base.Initialize(node);
            _elementPool = new PPObjectPool<Element>(_data.ShrinkTrailGranularity);
            _elapsedTime = 0;
            // Reserves 2 vertices per spline sample and 6 indices per gap between samples; for
            // example, granularity 10 gives 20 vertices and 54 indices.
            _vertSegment = node.ParticleMesh.GetVertices(_data.ShrinkTrailGranularity * 2, (_data.ShrinkTrailGranularity - 1) * 3 * 2);

            // The max element count comes from a curve sampled at the emitter's elapsed time,
            // truncated to an int.
            _MaxElement = (int)_data.ShrinkTrailMaxElement.GetValue(_node.EmitterElapsedTime, _node);
            InitSpline(node.ClientPos);
            _snapshotList.Clear();
            InitIndices();
        }

        /// <summary>
        /// Collapses every snapshot onto the emitter's position and redraws with a fully
        /// transparent color, hiding the dead trail. With fewer than two snapshots, no vertices are
        /// rewritten.
        /// </summary>
        public override void OnDead()
        {
            for (int i = 0; i < _snapshotList.Count; i++)
            {
                _snapshotList[i].Position = _node.Emitter.ClientPos;
            }
            RefreshSpline();
            UpdateVertices(Color.clear);
        }

        public override void OnRebirth()
        {
            base.OnRebirth();

            _oriTrailWidth = _data.ShrinkTrailWidth.GetValue(_node.EmitterElapsedTime, _node);

            Vector3 startPos = _node.GetScaledPos(_node.Position);

            // In local simulation the node position is relative to the emitter, so the emitter
            // position is added before scaling.
            if (_node.Layer.SimulationSpace == ESimulationSpace.Local)
            {
                startPos = _node.GetScaledPos(_node.Position + _node.Emitter.ClientPos);
            }

            _MaxElement = (int)_data.ShrinkTrailMaxElement.GetValue(_node.EmitterElapsedTime, _node);
            InitSpline(startPos);
            // Clearing after InitSpline leaves every control point at startPos, so RefreshSpline
            // rebuilds a zero-length spline.
            _snapshotList.Clear();
            RefreshSpline();

            _lastClientPos = _node.Emitter.ClientPos;
        }

        public override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);
            if (_MaxElement < 3)
            {
                return;
            }

            // The head follows the node on every frame, even when no sample is recorded, so the
            // trail tip does not lag behind the particle.
            UpdateHeadElem();
            _elapsedTime += deltaTime;
            if (_elapsedTime < UpdateInterval)
            {
                return;
            }
            // Resets to zero instead of subtracting the interval, so leftover time is dropped and
            // the real sample rate can fall slightly below ShrinkTrailFPS.
            _elapsedTime = 0;

            RecordCurElem();

            if (_spline.ControlPoints.Count >= _snapshotList.Count)
            {
                RefreshSpline();
                UpdateVertices(_node.Color);
            }
        }

        /// <summary>
        /// Shifts every snapshot except the head by the emitter's movement since the last call,
        /// dragging the recorded trail along with the emitter.
        /// </summary>
        private void CheckUpdateSync()
        {
            Vector3 delta = _node.Emitter.ClientPos - _lastClientPos;
            _lastClientPos = _node.Emitter.ClientPos;
            for (int i = 1; i < _snapshotList.Count; i++)
            {
                _snapshotList[i].Position += delta;
            }
        }

        /// <summary>
        /// The first element becomes the head; later ones are inserted right behind it at index 1.
        /// Once the list holds _MaxElement entries, the oldest entry at the end goes back to the
        /// pool first, so the count stays at the cap. For example, with cap 5 and list [H,a,b,c,d],
        /// recording e gives [H,e,a,b,c].
        /// </summary>
        private void RecordCurElem()
        {
            Element elem = _elementPool.Get();

            if (_snapshotList.Count < 1)
            {
                // Only the position is set for the head; its Width keeps whatever value the pooled
                // object already had.
                elem.Position = _node.Position;
                _snapshotList.Add(elem);
                return;
            }

            elem.Position = _node.Position;
            elem.Width = _oriTrailWidth * _node.OriScaleX * _node.ScaleX;

            if (_snapshotList.Count < _MaxElement)
            {
                _snapshotList.Insert(1, elem);
            }
            else                            // release floating elements
            {
                Element float_elem = _snapshotList[_snapshotList.Count - 1];
                _snapshotList.RemoveAt(_snapshotList.Count - 1);
                _elementPool.Release(float_elem);

                _snapshotList.Insert(1, elem);
            }
        }

        private void UpdateHeadElem()
        {
            if (_snapshotList.Count < 1)
            {
                return;
            }

            _snapshotList[0].Position = _node.Position;
        }

        /// <summary>
        /// Walks the spline at evenly spaced fractions of its length, with progress = i/(G-1). For
        /// G=5, the samples sit at 0, 0.25, 0.5, 0.75 and 1.
        /// </summary>
        private void UpdateVertices(Color color)
        {
            if (_snapshotList.Count < 2)
            {
                return;
            }

            PPMesh mesh = _vertSegment.Pool;
            for (int i = 0; i < _data.ShrinkTrailGranularity; i++)
            {
                int vertStart = _vertSegment.VertStart + i * 2;
                Vector3 dir = Vector3.zero;
                float progress = (float)i / (float)(_data.ShrinkTrailGranularity - 1);

                Vector3 pos = _spline.InterpolateByLen(progress);
                // The tangent uses the next sample at the start, the previous one at the end, and
                // both neighbors in between. Neighbors are taken at (i±1)/G, which is a slightly
                // different spacing from progress.
                if (i == 0)
                {
                    float p = (float)(i + 1) / (float)(_data.ShrinkTrailGranularity);
                    Vector3 preElem = _spline.InterpolateByLen(p);
                    dir = preElem - pos;
                }
                else if (i == _data.ShrinkTrailGranularity - 1)
                {
                    float p = (float)(i - 1) / (float)(_data.ShrinkTrailGranularity);
                    Vector3 afterElem = _spline.InterpolateByLen(p);
                    dir = pos - afterElem;
                }
                else
                {
                    float p1 = (float)(i + 1) / (float)(_data.ShrinkTrailGranularity);
                    Vector3 afterElem = _spline.InterpolateByLen(p1);
                    float p2 = (float)(i - 1) / (float)(_data.ShrinkTrailGranularity);
                    Vector3 preElem = _spline.InterpolateByLen(p2);

                    dir = afterElem - preElem;
                }

                // With ShrinkTrailControlElement, the width curve and gradient are evaluated at
                // progress, and the gradient tints the node color. Otherwise width and color stay
                // constant along the ribbon.
                float widthFactor = 1;
                Color c = color;
                if (_data.ShrinkTrailControlElement)
                {
                    widthFactor = _data.ShrinkTrailWidthAdjust.EvaluateByT(progress);
                    c = _data.ShrinkTrailGradient.Evaluate(progress) * color;
                }

                // The side vector is the cross product of the tangent and this view vector.
                // Without camera facing, it is perpendicular to the configured normal. With camera
                // facing, the vector points from the sample, scaled by the manager scale, to the
                // camera.
                Vector3 faceCamera = -_data.ShrinkTrailNormal;
                if (_data.ShrinkTrailFaceCamera)
                {
                    Vector3 centerV2LookAtPosV = Vector3.one * _node.Layer.Manager.Scale;
                    faceCamera = _node.Layer.MyCamera.transform.position - Vector3.Scale(pos, centerV2LookAtPosV);
                }

                Vector3 offsetNor = Vector3.Cross(dir, faceCamera);
                offsetNor.Normalize();
                // Half the width goes on each side; for example, base width 2, node scales 1 and
                // factor 0.5 put the vertices 0.5 from the center line.
                offsetNor *= widthFactor * _oriTrailWidth * _node.OriScaleX * _node.ScaleX * 0.5f;

                Vector3 v1 = pos - offsetNor;
                Vector3 v2 = pos + offsetNor;

                Vector2 uv = Vector2.zero;

                mesh.Vertices[vertStart] = v1;
                mesh.Colors[vertStart] = c;
                // U spans the atlas cell across the ribbon. V runs from the top of the cell at
                // progress 0 to its bottom at progress 1.
                uv.x = _node.UVStart.x;
                float uvOffset = _node.UVDimension.y * progress;
                uv.y = _node.UVStart.y + _node.UVDimension.y - uvOffset;
                mesh.UVs[vertStart] = uv;

                mesh.Vertices[vertStart + 1] = v2;
                mesh.Colors[vertStart + 1] = c;
                uv.x = _node.UVStart.x + _node.UVDimension.x;
                uv.y = _node.UVStart.y + _node.UVDimension.y - uvOffset;
                mesh.UVs[vertStart + 1] = uv;
            }

            _vertSegment.Pool.UVChanged = true;
            _vertSegment.Pool.ColorChanged = true;
        }

        /// <summary>
        /// Builds two triangles for each adjacent pair of samples: vertices 2i and 2i+1 form one
        /// cross-section, and 2i+2 and 2i+3 form the next. The indices never change, so this runs
        /// only in Initialize.
        /// </summary>
        private void InitIndices()
        {
            PPMesh mesh = _vertSegment.Pool;
            for (int i = 0; i < _data.ShrinkTrailGranularity - 1; i++)
            {
                int vertStart = _vertSegment.VertStart + i * 2;
                int vertStart2 = _vertSegment.VertStart + (i + 1) * 2;
                int indexStart = _vertSegment.IndexStart + i * 6;
                mesh.Indices[indexStart] = vertStart2;
                mesh.Indices[indexStart + 1] = vertStart2 + 1;
                mesh.Indices[indexStart + 2] = vertStart;

                mesh.Indices[indexStart + 3] = vertStart2 + 1;
                mesh.Indices[indexStart + 4] = vertStart + 1;
                mesh.Indices[indexStart + 5] = vertStart;

            }

            mesh.IndiceChanged = true;
        }
    }
}
